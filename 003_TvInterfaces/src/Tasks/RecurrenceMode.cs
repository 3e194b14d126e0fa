/*
 * Daily, Weekly and Monthly are 0 to 2, and Weekdays is the same value as Weekly.
 */
namespace WELTETIX.TV.Tasks
{
  public enum RecurrenceMode
  {
    Daily,
    Weekly,
    Monthly,
    Weekdays = Weekly
  }
}
