/*
 * The power action stored on a task, 0 to 3. NoShutdown equals None.
 */
namespace WELTETIX.TV.Tasks
{
  public enum ShutdownType
  {
    None,
    Shutdown,
    Standby,
    Hibernate,
    NoShutdown = None
  }
}
