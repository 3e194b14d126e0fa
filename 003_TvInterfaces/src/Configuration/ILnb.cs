namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// ILnb interface into NPCTV LNB property collection.
  /// </summary>
  public interface ILnb
  {
    /// <summary>
    /// Gets or sets the low frequency.
    /// </summary>
    int LowFrequency { get; set; }

    /// <summary>
    /// Gets or sets the high frequency.
    /// </summary>
    int HighFrequency { get; set; }

    /// <summary>
    /// Gets or sets the switch frequency.
    /// </summary>
    int SwitchFrequency { get; set; }

    /// <summary>
    /// Gets or sets the satellite Id.
    /// </summary>
    int SatelliteId { get; set; }

    /// <summary>
    /// Gets or sets the DiSEqC Id.
    /// </summary>
    int DiseqcId { get; set; }
  }
}
