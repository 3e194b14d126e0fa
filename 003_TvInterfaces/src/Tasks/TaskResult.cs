/*
 * Outcome codes 0 to 3. Succeeded is 0 and so is the default value.
 */
namespace WELTETIX.TV.Tasks
{
  public enum TaskResult
  {
    Succeeded,
    Failed,
    Aborted,
    Missed,
    Ok = Succeeded, Error = Failed, Failure = Failed, Skipped = Missed
  }
}
