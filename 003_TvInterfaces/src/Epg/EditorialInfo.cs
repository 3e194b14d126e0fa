using System;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// EditorialInfo bitmask.
  /// </summary>
  [Flags]
  public enum EditorialInfo
  {
    /// <summary>
    /// No editorial info specified.
    /// </summary>
    None = 0,

    /// <summary>
    /// Tip of the day specified.
    /// </summary>
    TipOfTheDay = 1,

    /// <summary>
    /// Prime time specified.
    /// </summary>
    PrimeTime = 2
  }
}
