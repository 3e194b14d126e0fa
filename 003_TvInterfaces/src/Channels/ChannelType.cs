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
    /// <summary>
    /// These aliases share the numbers of the members above. Device, Epg, Favourite, Terrestrial
    /// and Satellite take their own values 5, 6, 8, 10 and 11. For a shared value, which name
    /// ToString reports is not defined.
    /// </summary>
    TV = Tv, Television = Tv, Analog = Tv, Audio = Radio, TYPE_RADIO = Radio, Input = Video, AvInput = Video,
    None = Unknown, NotSet = Unknown, Null = Unknown,
    // kinds by tuner, source or channel list; TVCenter's TV window takes DVB_T/DVB_S (TV and AV inputs), its radio DVB_C,
    // and the EPG of a list's (virtual) channel is a TV channel's
    TVTuner = Video, DVB_T = Tv, DVB_S = Video, DVB_C = Radio, Device = 8, Virtual = Tv, Epg = 10, Favourite = 11, Terrestrial = 5, Satellite = 6
  }
}
