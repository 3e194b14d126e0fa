namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// AmplifierMode enumeration.
  /// </summary>
  public enum AmplifierMode
  {
    /// <summary>
    /// Signal amplifier turned off.
    /// </summary>
    Off = 0,

    /// <summary>
    /// Signal amplifier turned on.
    /// </summary>
    On = 1,

    /// <summary>
    /// Signal amplifier turned to auto.
    /// </summary>
    Auto = 2,
    /// <summary>
    /// Undefined is -1, outside the 0 to 2 range of the real modes. The other names are aliases.
    /// </summary>
    Disabled = Off, APP_IS_FORBIDDEN = Off, Enabled = On, APP_IN_USE = On, Automatic = Auto, Undefined = -1
  }
}
