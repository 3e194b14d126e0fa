using System;
using System.Collections.Generic;
using System.Linq;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannelManager interface into NPCTV channel manager.
  /// </summary>
  public interface IChannelManager
  {
    /// <summary>
    /// Device Channe lChanged event handler.
    /// </summary>
    event DataChangedEventHandler DeviceChannelsChanged;

    /// <summary>
    /// Channel changed event handler.
    /// </summary>
    event DataChangedEventHandler ChannelsChanged;

    /// <summary>
    /// Channel list changedd event handler.
    /// </summary>
    event DataChangedEventHandler ChannelListsChanged;

    /// <summary>
    /// Channel list content changed event handler.
    /// </summary>
    event DataChangedEventHandler ChannelListContentChanged;

    /// <summary>
    /// Adds the specified IDeviceChannel instance.
    /// </summary>
    /// <param name="channel">Device channel instance.</param>
    /// <returns>The Id of the added device channel.</returns>
    Int32 DeviceChannelAdd(IDeviceChannel channel);

    /// <summary>
    /// Adds a list (bulk insert) of device channels into DeviceChannel table.
    /// </summary>
    /// <param name="deviceChannels">A list of IChannelBase instances describing device channels to add.</param>
    void DeviceChannelsAdd(IList<IChannelBase> deviceChannels);

    /// <summary>
    /// Updates the specified IDeviceChannel instance.
    /// </summary>
    /// <param name="deviceChannel">Updated device channel.</param>
    void DeviceChannelUpdate(IDeviceChannel deviceChannel);

    /// <summary>
    /// Deletes the specified array of device channel Ids.
    /// </summary>
    /// <param name="deviceChannelIds">Array of device channel Ids
    ///  to be deleted.</param>
    void DeviceChannelsDelete(Int32[] deviceChannelIds);

    /// <summary>
    /// Gets the device channel.
    /// </summary>
    /// <param name="channelId">Requested channel Id.</param>
    /// <param name="channelClass">Requested channel class.</param>
    /// <returns></returns>
    IDeviceChannel DeviceChannelGet(Int32 channelId, Type channelClass);

    /// <summary>
    /// Gets the specified IDeviceChannel instance list.
    /// Optionally a filter can be made to further specify the exact device channels to be retrieved.
    /// </summary>
    /// <param name="deviceChannelList">List of channels to be populate.</param>
    /// <param name="deviceChannelClass">Requested class?</param>
    /// <param name="filter">Resulting device channel list should match this filter.</param>
    void DeviceChannelsGet(IList<IDeviceChannel> deviceChannelList, Type deviceChannelClass, IChannelFilter filter);

    /// <summary>
    /// Updates the specified IChannel instance.
    /// </summary>
    /// <param name="channel">Channel instance.</param>
    void ChannelUpdate(IChannel channel);

    /// <summary>
    /// Deletes the specified array of channel Ids.
    /// </summary>
    /// <param name="channelIds">Array of channel Ids to be deleted.</param>
    void ChannelsDelete(Int32[] channelIds);

    /// <summary>
    /// Gets an IChannel instance identified by the specified Id.
    /// </summary>
    /// <param name="channelId">The Id of the wanted IChannel instance.</param>
    /// <param name="channelClass">The Channel class.</param>
    /// <returns>Returns the IChannel instance corresponding to the requested Id.</returns>
    IChannel ChannelGet(Int32 channelId, Type channelClass);

    /// <summary>
    /// Gets an IChannel instance identified by the specified virtual name.
    /// </summary>
    /// <param name="virtualName">The channel's virtual name.</param>
    /// <param name="channelClass">The channel class.</param>
    /// <returns></returns>
    IChannel ChannelGet(string virtualName, Type channelClass);

    /// <summary>
    /// Gets the list IChannel instances.
    /// Optionally a filter can be made to further specify the exact channel(s) to be retrieved.
    /// </summary>
    /// <param name="channelList">A list of IChannel instances to be populated.</param>
    /// <param name="channelClass">Requested class?</param>
    /// <param name="filter">Resulting channel list should match this filter criteria.</param>
    void ChannelsGet(IList<IChannelBase> channelList, Type channelClass, IChannelFilter filter);

    /// <summary>
    /// Gets the set of IDeviceChannel instances associated with the specified channel Id.
    /// </summary>
    /// <param name="channelId">Channel Id to get the device channels for.</param>
    /// <returns>Returns a list of device Ids.</returns>
    Int32[] ChannelGetDeviceChannels(Int32 channelId);

    /// <summary>
    /// Gets the set of IChannelBaseBase instances associated with the specified channel Id.
    /// </summary>
    /// <param name="deviceChannelList">A list of IChannelBase insteances to be populated.</param>
    /// <param name="deviceChannelClass">The class?</param>
    /// <param name="channelId">The Channel Id.</param>
    /// <returns>A list of device channels IChannelBase instances.</returns>
    void ChannelGetDeviceChannels(IList<IChannelBase> deviceChannelList, Type deviceChannelClass, Int32 channelId);

    /// <summary>
    /// Adds IChannelList instance.
    /// </summary>
    /// <param name="channelList">IChannelList instance to be added.</param>
    void ChannelListAdd(IChannelList channelList);

    /// <summary>
    /// Updates the specified IChannelList instance.
    /// </summary>
    /// <param name="channelList">An IChannelList instance.</param>
    void ChannelListUpdate(IChannelList channelList);

    /// <summary>
    /// Deletes the specified channel list.
    /// </summary>
    /// <param name="channelListId">Channel list Id to be deleted.</param>
    void ChannelListDelete(Int32 channelListId);

    /// <summary>
    /// Gets an IChannerList instance identified with the specified channel list Id.
    /// </summary>
    /// <param name="channelListId">The channel list Id.</param>
    /// <param name="channelListClass">Requested class.</param>
    /// <returns>Returns an IChannelList instance corresponding to the specified Id.</returns>
    IChannelList ChannelListGet(Int32 channelListId, Type channelListClass);

    /// <summary>
    /// Gets a logical list of IChannerList instances.
    /// Optionally a filter can be made to further specify the exact instances to be retrieved.
    /// </summary>
    /// <param name="channelListInfoList">The result IChannelList instances.</param>
    /// <param name="channelListClass">The class type.</param>
    /// <param name="filter">The set of IChannelList instances is restricted by the filter specified here.</param>
    void ChannelListsGet(IList<IChannelList> channelListInfoList, Type channelListClass, IChannelListFilter filter);

    /// <summary>
    /// Gets the list of IChannelBase instances belonging to the specified channel list.
    /// </summary>
    /// <param name="channelListEntries">A list of IChannelBase instances.</param>
    /// <param name="channelListId">The Id of the requested channel list.</param>
    /// <param name="channelClass">The class type.</param>
    void ChannelListGetChannels(IList<IChannelBase> channelListEntries, Int32 channelListId, Type channelClass);

    /// <summary>
    /// Inserts channels from specified array into the specified channel list at the given index.
    /// </summary>
    /// <param name="channelListId">Channel list Id to insert channels into.</param>
    /// <param name="channelIds">Array of channels to insert.</param>
    /// <param name="atIndex">Index in to which to insert the specified channels.</param>
    void ChannelListChannelsAdd(Int32 channelListId, Int32[] channelIds, Int32 atIndex);

    /// <summary>
    /// Moves the specified channels from a list into another and inserts them at the specified index.
    /// </summary>
    /// <param name="channelListId">Channel list Id to insert channels into.</param>
    /// <param name="fromIndex">Array of indexes of channels to be moved.</param>
    /// <param name="toIndex">Index at which to move channels from specified list.</param>
    void ChannelListChannelsMove(Int32 channelListId, Int32[] fromIndex, Int32 toIndex);

    /// <summary>
    /// Removes channels in the specified channel list positions.
    /// </summary>
    /// <param name="channelListId">Channel list Id to remove channels from.</param>
    /// <param name="index">Array of indexes of channels to be removed.</param>
    void ChannelListChannelsRemove(Int32 channelListId, Int32[] index);

    /// <summary>
    /// Gets an array of channel Ids based on a device configuration and a antenna configuration
    /// </summary>
    /// <param name="deviceCfg">The device configuration name</param>
    /// <param name="antennaCfg">The antenna configuration name</param>
    /// <returns></returns>
    Int32[] GetChannelIds(String deviceCfg, String antennaCfg);

    /// <summary>
    /// Updates the availability of channels
    /// </summary>
    /// <param name="channelIds">the channels that should be updated with a new state</param>
    /// <param name="state">Indicates tuning state (Scanning|Tuned|Copied)</param>
    void ChannelsUpdateAvailable(Int32[] channelIds, Int32 state);
  }
}
