using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IChannelChecker interface to check the availability of channels and devices.
  /// </summary>
  public interface IChannelChecker
  {
    /// <summary>
    /// Checks whether the specified channel is available on the specified player.
    /// </summary>
    /// <param name="channelBase">The channel to check.</param>
    /// <param name="player">The player to check.</param>
    /// <returns>Returns true if available, else false.</returns>
    bool IsAvailable(IChannelBase channelBase, IPlayer player);

    /// <summary>
    /// Checks whether a player is available for the specified channel type.
    /// </summary>
    /// <param name="type">The channel type.</param>
    /// <returns>Returns true if available, else false.</returns>
    bool IsPlayerAvailable(ChannelType type);

    /// <summary>
    /// Checks whether an EPG decoder is available.
    /// </summary>
    /// <returns>Returns true if available, else false.</returns>
    bool IsEpgDecoderAvailable();

    /// <summary>
    /// Gets the number of available devices for the specified channel type.
    /// </summary>
    /// <param name="type">The channel type.</param>
    /// <returns>The number of available devices.</returns>
    int GetAvailableDevices(ChannelType type);

    /// <summary>
    /// Gets the number of available devices per channel type.
    /// </summary>
    /// <param name="tvTypeCount">Number of devices for TV.</param>
    /// <param name="radioTypeCount">Number of devices for radio.</param>
    /// <param name="totalCount">Total number of devices.</param>
    void GetAvailableDevices(out int tvTypeCount, out int radioTypeCount, out int totalCount);
  }
}
