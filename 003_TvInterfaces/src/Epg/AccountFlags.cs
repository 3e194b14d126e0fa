using System;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// AccountFlags bitmask.
  /// </summary>
  [Flags]
  public enum AccountFlags
  {
    /// <summary>
    /// Trial account flag.
    /// </summary>
    Trial = 1,

    /// <summary>
    /// Expired account flag.
    /// </summary>
    Expired = 2
  }
}
