/*
 * Three ways a task expires, numbered 0 to 2, and the other names alias them.
 */
namespace WELTETIX.TV.Tasks
{
  public enum ExpireMode
  {
    NoExpire,
    ByDate,
    ByOccurrence,
    Always = NoExpire, ExpireDate = ByDate, Count = ByOccurrence, ExpireCount = ByOccurrence
  }
}
