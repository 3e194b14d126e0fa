namespace WELTETIX.BaseMedia
{
	public enum StorageTypes
	{
		Unknown,
		File,
		OfflineFile,
		URL,
		UPnP,
		Database,
		DVD,
		iTunes
	}
}
