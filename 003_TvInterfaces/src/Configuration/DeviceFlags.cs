using System;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// DeviceFlags bitmask.
  /// </summary>
  [Flags]
  public enum DeviceFlags
  {
    /// <summary>
    /// Clear all flags.
    /// </summary>
    Clear = 0,

    /// <summary>
    /// Amplifier enabled.
    /// </summary>
    AmplifierEnable = 1,

    /// <summary>
    /// Amplifier automatic mode enabled.
    /// </summary>
    AmplifierAutoModeEnable = 4,

    /// <summary>
    /// Antenna power enabled.
    /// </summary>
    AntennaPowerEnable = 2,
    /// <summary>
    /// Every alias carries the bit of the member it names. A mask test on any alias tests that same
    /// bit, and None and NONE are 0.
    /// </summary>
    None = Clear, NONE = Clear,
    AmplifierOn = AmplifierEnable, AntennaPowerAmplifier = AmplifierEnable, LnbPowerDisabled = AmplifierEnable,
    AmplifierPower = AmplifierAutoModeEnable, ExternalLnbEnabled = AmplifierAutoModeEnable,
    AntennaPower = AntennaPowerEnable, EnableAntennaPower = AntennaPowerEnable
  }
}
