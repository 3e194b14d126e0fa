using System;
using System.Collections.Generic;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IChannelMapper interface to map channels to device channels.
  /// </summary>
  public interface IChannelMapper
  {
    /// <summary>
    /// Gets the device channels of the specified channel.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <returns>A list of device channels.</returns>
    IList<IChannelBase> Channel2DeviceChannels(IChannel channel);

    /// <summary>
    /// Gets the device channels of the channel with the specified Id.
    /// </summary>
    /// <param name="channelId">The channel Id.</param>
    /// <returns>A list of device channels.</returns>
    IList<IChannelBase> ChannelId2DeviceChannels(int channelId);

    /// <summary>
    /// Gets the device channel with the specified Id.
    /// </summary>
    /// <param name="deviceChannelId">The device channel Id.</param>
    /// <returns>The device channel.</returns>
    IDeviceChannel GetDeviceChannel(int deviceChannelId);

    /// <summary>
    /// Gets the available antenna configurations.
    /// </summary>
    /// <param name="antennaConfigClass">The type of the antenna config instance.</param>
    /// <returns>A list of antenna configurations.</returns>
    IList<IAntennaConfig> GetAvailableAntennaConfigs(Type antennaConfigClass);

    /// <summary>
    /// Sets up the specified device channels.
    /// </summary>
    /// <param name="deviceChannels">The device channels to set up.</param>
    /// <param name="exactMatchesOnly">true to accept exact matches only.</param>
    /// <returns>A list of device channels.</returns>
    IList<IChannelBase> SetupDeviceChannels(IList<IChannelBase> deviceChannels, bool exactMatchesOnly);
  }
}
