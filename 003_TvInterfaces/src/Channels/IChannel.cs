using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannel interface into NPCTV channel property collection.
  /// </summary>
  public interface IChannel : IChannelBase
  {
    /// <summary>
    /// Gets the name of the channel.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets or sets the rating of the channel.
    /// </summary>
    int Rating { get; set; }

    /// <summary>
    /// Gets or sets the statistics of the channel.
    /// </summary>
    string Statistics { get; set; }

    /// <summary>
    /// Gets or sets the parental control descriptor of the channel.
    /// </summary>
    ParentalControlDescriptor ParentalControlDescriptor { get; set; }
  }
}
