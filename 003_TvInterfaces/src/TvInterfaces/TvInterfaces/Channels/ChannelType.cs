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
    Video = 3
  }
}
