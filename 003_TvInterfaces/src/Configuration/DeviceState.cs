using System;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// DeviceState bitmask.
  /// </summary>
  [Flags]
  public enum DeviceState
  {
    /// <summary>
    /// Device cleared.
    /// </summary>
    Clear = 0,

    /// <summary>
    /// Device enabled.
    /// </summary>
    Enabled = 1,

    /// <summary>
    /// Device available.
    /// </summary>
    Available = 2,

    /// <summary>
    /// Device can be used.
    /// </summary>
    CanUse = 3,
    /// <summary>
    /// CanUse (3) is Enabled | Available, so a HasFlag test needs both bits. Disabled, Sleepy,
    /// Added and InUse take the free bits 4 to 32.
    /// </summary>
    Unknown = Clear, Active = Enabled, Succeeded = Enabled, DeviceStateEnabled = Enabled,
    Connected = Available, DeviceStateCable = Available,
    Disabled = 4, Sleepy = 8, Added = 16, InUse = 32
  }
}
