/*
 * Outcome codes carried in IRemoteEditInfo.Result after adding or updating tasks.
 */
namespace WELTETIX.TV.Remoting
{
	public enum EditResult
	{
		Ok,
		OverlappingOffsets,
		OverlappingTasks,
	}
}
