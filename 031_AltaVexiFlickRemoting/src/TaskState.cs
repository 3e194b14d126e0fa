/*
 * Task lifecycle states; GetRecordingTasks also takes one as a filter.
 */
namespace WELTETIX.TV.Remoting
{
	public enum TaskState
	{
		Any,
		Idle,
		Prepared,
		Running,
		Done,
	}
}
