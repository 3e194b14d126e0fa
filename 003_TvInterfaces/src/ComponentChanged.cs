using System;

namespace WELTETIX.TV
{
  /// <summary>
  /// A flag indicating the type of changed settings.
  /// </summary>
  [Flags]
  public enum ComponentChanged
  {
    /// <summary>
    /// Event indicates a change in the antenna configuration database.
    /// This happens, when filtering is performed on the Antenna table,
    /// and the filter criteria has been changed, or an antenna gets added/removed/modified.
    /// </summary>
    AntennaConfigDb = 1,

    /// <summary>
    /// Event indicates a change in the channel database.
    /// This happens, when filtering is performed on the Channel table,
    /// and the filter criteria has been changed, or a channel gets added/removed/modified.
    /// </summary>
    ChannelDb = 2,
    /// <summary>
    /// None, 0, means nothing changed. The aliases reuse the two bits, so the value 3 reports both
    /// databases changed.
    /// </summary>
    None = 0, eConfig = AntennaConfigDb, Channels = ChannelDb
  }
}
