using System.Linq;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// DeleteChannelListMode enumeraion.
  /// </summary>
  public enum DeleteChannelListMode
  {
    /// <summary>
    /// All channels from provided channel list are deleted.
    /// </summary>
    All,

    /// <summary>
    /// Non-free channels from provided channel list are deleted.
    /// </summary>
    NonFree,

    /// <summary>
    /// Not recommended channels from provided channel list are deleted.
    /// </summary>
    NotRecommended,
  }
}
