namespace WELTETIX.TV.Tasks
{
  public enum TaskState 
  {
    Any = 0,
    Idle,
    Prepared,
    Running,
    Done
	}
}
