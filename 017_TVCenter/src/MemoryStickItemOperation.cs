/*
 * Memory stick actions: none, sync data read or write, install backup or restore.
 */
namespace TvApp
{
	public enum MemoryStickItemOperation
	{
		None,
		WriteSyncData,
		ReadSyncData,
		RestoreInstall,
		BackupInstall
	}
}
