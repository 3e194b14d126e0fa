/*
 * States run from Any 0 to Done 4. Failed follows the alias DoneCanceled (4), so it is 5, the only
 * new value among the aliases.
 */
namespace WELTETIX.TV.Tasks
{
  public enum TaskState 
  {
    Any = 0,
    Idle,
    Prepared,
    Running,
    Done,
    Undefined = Any, Scheduled = Idle, Waiting = Idle, Prepare = Prepared, Pending = Prepared, Active = Running,
    Missed = Done, Finished = Done, DoneCanceled = Done, Failed
	}
}
