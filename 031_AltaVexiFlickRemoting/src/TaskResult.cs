/*
 * Outcomes that a recording task reports through its Result property.
 */
namespace WELTETIX.TV.Remoting
{
	public enum TaskResult
	{
		Succeeded,
		Failed,
		Aborted,
		Missed,
	}
}
