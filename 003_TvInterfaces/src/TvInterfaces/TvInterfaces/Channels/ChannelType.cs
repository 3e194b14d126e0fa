using System.Linq;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// ChannelType enumeration.
  /// </summary>
  public enum ChannelType
  {
    /// <summary>
    /// Unknown channel type.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Radio channel - provides radio content.
    /// </summary>
    Radio = 1,

    /// <summary>
    /// TV channel - provides TV content.
    /// </summary>
    Tv = 2,

    /// <summary>
    /// Video channel - provides video content from various sources like componenet, composite, S-Video or IEEE1394 tuners.
    /// </summary>
    Video = 3,
    TV = Tv, Television = Tv, Analog = Tv, Audio = Radio, TYPE_RADIO = Radio, Input = Video, AvInput = Video,
    None = Unknown, NotSet = Unknown, Null = Unknown,
    // kinds by tuner, source or channel list
    TVTuner = 4, DVB_T = 5, DVB_S = 6, DVB_C = 7, Device = 8, Virtual = 9, Epg = 10, Favourite = 11, Terrestrial = DVB_T, Satellite = DVB_S
  }
}
