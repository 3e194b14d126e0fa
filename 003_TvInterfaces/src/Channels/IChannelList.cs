using System.Collections.Generic;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannelList interface into NPCTV channel list property collection.
  /// </summary>
  public interface IChannelList : IEnumerable<IChannelBase>
  {
    /// <summary>
    /// Gets the unique Id of the channel list.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the channel list.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets the ChannelType.
    /// </summary>
    ChannelType Type { get; }

    /// <summary>
    /// Gets the number of channels in the list.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Gets the channel at the specified index.
    /// </summary>
    /// <param name="Index">The index of the channel.</param>
    IChannelBase this[int Index] { get; }

    /// <summary>
    /// Gets the channels of the list.
    /// </summary>
    IList<IChannelBase> Channels { get; }

    /// <summary>
    /// Gets the index of the channel with the specified Id.
    /// </summary>
    /// <param name="channelId">The channel Id.</param>
    /// <returns>The index of the channel.</returns>
    int IndexOf(int channelId);

    /// <summary>
    /// Gets the index of the channel with the specified major and minor numbers.
    /// </summary>
    /// <param name="majorNo">The major channel number.</param>
    /// <param name="minorNo">The minor channel number.</param>
    /// <returns>The index of the channel.</returns>
    int IndexOf(int majorNo, int minorNo);

    /// <summary>
    /// Updates the list indexes of the channels in the specified range.
    /// </summary>
    /// <param name="from">First index.</param>
    /// <param name="to">Last index.</param>
    void UpdateListIndex(int from, int to);
  }
}
