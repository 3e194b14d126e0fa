namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannelBase interface into NPCTV properties shared by all channels.
  /// </summary>
  public interface IChannelBase
  {
    /// <summary>
    /// Gets the unique Id of the channel.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the channel.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets the ChannelType.
    /// </summary>
    ChannelType ChannelType { get; }

    /// <summary>
    /// Gets the major channel number.
    /// </summary>
    int MajorChannelNo { get; }

    /// <summary>
    /// Gets the minor channel number.
    /// </summary>
    int MinorChannelNo { get; }

    /// <summary>
    /// Gets or sets the index of the channel within its channel list.
    /// </summary>
    int ChannelListIndex { get; set; }

    /// <summary>
    /// Gets the availability of the channel.
    /// </summary>
    int Available { get; }

    /// <summary>
    /// Copies the properties of the specified channel into this instance.
    /// </summary>
    /// <param name="channel">The channel to copy from.</param>
    void CopyFrom(IChannelBase channel);
  }
}
