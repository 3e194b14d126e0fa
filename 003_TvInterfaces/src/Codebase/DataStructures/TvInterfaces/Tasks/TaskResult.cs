namespace WELTETIX.TV.Tasks
{
  public enum TaskResult
  {
    Succeeded,
    Failed,
    Aborted,
    Missed
  }
}
