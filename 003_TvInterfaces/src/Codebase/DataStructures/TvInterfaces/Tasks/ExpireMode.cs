namespace WELTETIX.TV.Tasks
{
  public enum ExpireMode
  {
    NoExpire,
    ByDate,
    ByOccurrence
  }
}
