using System;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// DeviceChannelState bitmask.
  /// Device can be queried about it's state, which can be - unknown, scanned(scanning in progress), tuned, copied or some combination of these values.
  /// </summary>
  [Flags]
  public enum DeviceChannelState
  {
    /// <summary>
    /// Unknown device state.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Scanned device state. Device was scaned since it's last state change.
    /// </summary>
    Scanned = 1,

    /// <summary>
    /// Tuned device state. Device was tuned since it's last state change.
    /// </summary>
    Tuned = 2,

    /// <summary>
    /// Copied device state. Device data was copied to primary data structures.
    /// </summary>
    Copied = 4,
    /// <summary>
    /// NotScanned is 0, so HasFlag(NotScanned) is always true and must be tested with ==.
    /// NotTunable and Watched add the bits 8 and 16.
    /// </summary>
    NotScanned = Unknown, ValidSignal = Tuned, NotTunable = 8, Watched = 16
  }
}
