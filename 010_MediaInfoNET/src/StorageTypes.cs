/*
 * Storage kinds numbered 0 to 7 in order, with Deterministic and FILE as aliases of File; TS is 8
 * and WMP9 is 9.
 */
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
		iTunes,
		Deterministic = File, FILE = File, TS = iTunes + 1, WMP9
	}
}
