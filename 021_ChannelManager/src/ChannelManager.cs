/*
 * Turns requests about channel lists, channels and device channels into calls on the inherited
 * database layer. After each successful write it raises one of four change events. Readers are
 * built by creating instances of caller-supplied types with Activator, filling them through the
 * base class Read* helpers and closing each reader after use. Channel list membership is stored as
 * position-indexed entries. For that reason insert, move and remove first shift or rewrite
 * neighbouring positions so the list stays contiguous, and only then fire the content event.
 * Channel lookups by id collapse runs of consecutive ids into range conditions.
 */
using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using WELTETIX.TV;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Channels
{
    using DataChangedEventHandler = WELTETIX.TV.Events.DataChangedEventHandler;

    /// <summary>
    /// Channel Manager
    /// </summary>
    public class ChannelManager : MgrDatabase, IChannelManager, IInitializable
    {
        /// <summary>
        /// When a batch of device channels adds or updates more than this many entries (51 or
        /// more), listeners receive a single Reset instead of the full lists.
        /// </summary>
        public const int ResetOnAddThreshold = 50;

        #region Events (WELTETIX.TV.IDataListener - Implementation)

        /// <summary>Device Channels Changed</summary>
        public event DataChangedEventHandler DeviceChannelsChanged;

        /// <summary>Channels Changed</summary>
        public event DataChangedEventHandler ChannelsChanged;

        /// <summary>Channel Lists Changed</summary>
        public event DataChangedEventHandler ChannelListsChanged;

        /// <summary>Channel List Content Changed</summary>
        public event DataChangedEventHandler ChannelListContentChanged;

        #endregion

        #region Methods (WELTETIX.TV.Channels.IDataFunctions - Implementation)

        /// <summary>
        /// Add a new channel list.
        /// </summary>
        /// <param name="channelList"></param>
        public void ChannelListAdd(IChannelList channelList)
        {
            // The list is stored first and the Add event is raised only after the store call
            // returns, so listeners can read the new list back.
            if (channelList == null) { throw new ArgumentNullException(); }
            this.AddChannelList(channelList);
            this.OnChannelListsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, channelList));
        }
        public void ChannelListUpdate(IChannelList channelList)
        {
            if (channelList == null) { throw new ArgumentNullException(); }
            this.UpdateChannelList(channelList);
            this.OnChannelListsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, channelList));
        }
        public void ChannelListDelete(int channelListId)
        {
            // A channel list id of 0 is rejected here, as in every channel list method of this
            // class.
            if (channelListId == 0) { throw new ArgumentNullException(); }
            this.DeleteChannelList(channelListId);
            this.OnChannelListsChanged(this, new DataChangedEventArgs(DataChangedAction.Remove, channelListId));
        }
        public IChannelList ChannelListGet(int channelListId, Type channelListClass)
        {
            if (channelListId == 0) { throw new ArgumentException(); }
            // The requested class must derive from ChannelList, because the result is cast to
            // ChannelList and handed to ReadChannelList.
            if (!typeof(ChannelList).IsAssignableFrom(channelListClass)) { throw new ArgumentException(); }

            IChannelList channelList = null;
            SqlCeDataReader reader = this.GetChannelList( channelListId );
            if (reader != null)
            {
                if (reader.Read())
                {
                    // The manager reference is set before the row is read into the new object. If
                    // the query returns no row, the method returns null.
                    channelList = Activator.CreateInstance(channelListClass) as ChannelList;
                    (channelList as ChannelList).ChannelManager = this;
                    this.ReadChannelList(channelList as ChannelList, reader);
                }
                reader.Close();
            }
            return channelList;
        }
        /// <summary>
        /// Results are appended to the caller's list, which is never cleared. Each row is built as
        /// a full object first, so the optional filter is tested in memory on a populated
        /// ChannelList.
        /// </summary>
        public void ChannelListsGet(IList<IChannelList> channelLists, Type channelListClass, IChannelListFilter filter)
        {
            if (channelLists == null) { throw new ArgumentNullException(); }
            if (!typeof(ChannelList).IsAssignableFrom(channelListClass)) { throw new ArgumentException(); }

            // Populate the list with all channel lists
            SqlCeDataReader reader = this.GetChannelLists();
            if (reader != null)
            {
                while (reader.Read())
                {
                    ChannelList channelList = Activator.CreateInstance(channelListClass) as ChannelList;
                    channelList.ChannelManager = this;
                    this.ReadChannelList(channelList, reader);
                    if (filter == null || filter.Match(channelList))
                    {
                        channelLists.Add(channelList);
                    }
                }
                reader.Close();
            }
        }


        /// <summary>
        /// Results are appended in the order the reader returns them, and each row becomes an
        /// instance of channelClass.
        /// </summary>
        public void ChannelListGetChannels(IList<IChannelBase> channelList, int channelListId, Type channelClass)
        {
            if (channelList == null)  { throw new ArgumentNullException();  }
            if (channelListId == 0)   { throw new ArgumentException();      }
            if (!typeof(Channel).IsAssignableFrom(channelClass)) { throw new ArgumentException(); }

            // Populate the list with all channels of the channel list
            SqlCeDataReader reader = this.GetChannelListChannels(channelListId);
            if (reader != null)
            {
                while (reader.Read())
                {
                    Channel newChannel = Activator.CreateInstance(channelClass) as Channel;
                    this.ReadChannel( newChannel, reader );
                    channelList.Add(newChannel);
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Inserts channels into specified channel list at specified position.
        /// </summary>
        /// <param name="channelListId">Channel List Id</param>
        /// <param name="channelIds">Channels Ids of channels to add.</param>
        /// <param name="atIndex">Position to insert channels.</param>
        public void ChannelListChannelsAdd(int channelListId, int[] channelIds, int atIndex)
        {
            // Positions from atIndex onward are shifted by the number of new ids before the ids
            // are written into the gap. The two steps must stay in this order so existing entries
            // aren't overwritten. An empty id array returns before the index check and fires no
            // event.
            if (channelListId == 0) { throw new ArgumentException(); }
            if (channelIds == null) { throw new ArgumentNullException(); }
            if (channelIds.Length == 0) { return; }
            if (atIndex < 0)    { throw new ArgumentException(); }

            // Move channels after atIndex
            MoveIndex(channelListId, atIndex, -1, channelIds.Length);

            // Add new channels
            AddChannels(channelListId, atIndex, channelIds);

            // Firing Event
            OnChannelListContentChanged(this, new DataChangedEventArgs(channelListId, DataChangedAction.Add, channelIds, atIndex));
        }

        /// <summary>
        /// Moves channels in specified channel list from one position to another.
        /// </summary>
        /// <param name="channelListId">Channel List Id</param>
        /// <param name="fromIndex">Positions to move channels from.</param>
        /// <param name="toIndex">Position to move channels to.</param>
        public void ChannelListChannelsMove(int channelListId, int[] fromIndex, int toIndex)
        {
            if (channelListId == 0) { throw new ArgumentException(); }
            if (fromIndex == null) { throw new ArgumentNullException(); }
            if (fromIndex.Length == 0) { return; }

            // Figure out a range of entries to update
            List<int> index = new List<int>(fromIndex);
            // The moved positions are sorted so the affected window runs from the smallest of them
            // and toIndex up to the largest. For example, fromIndex [1,2] with toIndex 5 gives a
            // window from 1 to 5.
            index.Sort();
            int from = Math.Min(index[0], toIndex);
            int to = Math.Max(index[index.Count - 1], toIndex);

            // Get all channel ids in the update range
            Dictionary<int, int> entries = GetChannelListEntries(channelListId, from, to);

            // The window is rebuilt as a new sequence, and entries already copied are marked -1 so
            // they are not copied twice. This relies on stored channel ids never being negative.
            List<int> newEntries = new List<int>();
            if (toIndex > from)
            {
                // When moving down the list, untouched entries up to and including toIndex come
                // first. This loop stops at the first key past toIndex, so it expects keys in
                // ascending position order. In the example, positions 3, 4 and 5 are copied first.
                foreach (int index2 in new List<int>(entries.Keys))
                {
                    if (index2 > toIndex)
                    {
                        break;
                    }
                    if (!index.Contains(index2))
                    {
                        newEntries.Add(entries[index2]);
                        entries[index2] = -1;
                    }
                }
            }

            // The moved entries follow in the caller's fromIndex order. In the example the
            // sequence becomes e3, e4, e5, e1, e2.
            foreach (int index1 in fromIndex)
            {
                newEntries.Add(entries[index1]);
                entries[index1] = -1;
            }

            // When moving up the list, the remaining unmarked entries follow. For fromIndex [4]
            // and toIndex 1 the window is 1 to 4 and the result is e4, e1, e2, e3.
            if (toIndex < to)
            {
                foreach (int id in entries.Values)
                {
                    if (id >= 0)
                    {
                        newEntries.Add(id);
                    }
                }
            }

            // Insert the new sequence of channel ids into the update range
            SetChannelListEntries(channelListId, from, newEntries);

            // Firing Event
            OnChannelListContentChanged(this, new DataChangedEventArgs(channelListId, DataChangedAction.Move, fromIndex, toIndex, -1));
        }

        /// <summary>
        /// Removes channels in specified channel list at specified positions.
        /// </summary>
        /// <param name="channelListId">Channel List Id</param>
        /// <param name="channelIds">Ids of channels to remove.</param>
        public void ChannelListChannelsRemove(int channelListId, int[] channelIds)
        {
            if (channelListId == 0) { throw new ArgumentException(); }
            if (channelIds == null) { throw new ArgumentNullException(); }
            if (channelIds.Length == 0) { return; }

            // Get index for all given channel ids
            List<int> index = GetIndex(channelListId, channelIds);

            // Remove entries for all given channel ids
            RemoveEntries(channelListId, channelIds);

            int exprFromIndex = -1;
            int toIndex = -1;
            // Runs of removed positions are walked, and the entries between two runs are shifted
            // down by i, the number removed so far. For example, positions [2,3,6] shift the range
            // starting at 4 by -2 when 6 is reached, then everything from 6 onward by -3.
            for (int i = 0; i < index.Count; i++)
            {
                int thisIndex = index[i];
                if (exprFromIndex < 0)
                {
                    exprFromIndex = thisIndex;
                    toIndex = exprFromIndex;
                }
                else
                {
                    toIndex++;
                    if (thisIndex != toIndex)
                    {
                        MoveIndex(channelListId, toIndex, thisIndex, -i);
                        exprFromIndex = toIndex = thisIndex;
                    }
                }
            }
            if (exprFromIndex >= 0)
            {
                // The last run closes with an open-ended shift by the total number of removed
                // entries.
                MoveIndex(channelListId, exprFromIndex, -1, -index.Count);
            }

            // Firing Event
            OnChannelListContentChanged(this, new DataChangedEventArgs(channelListId, DataChangedAction.Remove, channelIds));
        }

    


        /// <summary>
        /// Insert or update device channel into channel storage.
        /// </summary>
        /// <param name="deviceChannel">Device channel object to insert or update.</param>
        /// <returns>Mapped channel id or 0 if no valid channel mapping exists.</returns>
        public int DeviceChannelAdd(IDeviceChannel deviceChannel)
        {
            if (deviceChannel == null) { throw new ArgumentNullException(); }

            // Try add device channel
            MgrDatabase.AddFlags flags = this.AddDeviceChannel(deviceChannel);
            // Added takes precedence over Updated when both flags are set, so a single device
            // channel raises at most one DeviceChannelsChanged event.
            if ((flags & MgrDatabase.AddFlags.DeviceChannelAdded) == MgrDatabase.AddFlags.DeviceChannelAdded)
            {
                this.OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, deviceChannel));
            }
            else if ((flags & MgrDatabase.AddFlags.DeviceChannelUpdated) == MgrDatabase.AddFlags.DeviceChannelUpdated)
            {
                this.OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, deviceChannel));
            }

            // Fire channel event
            int id = deviceChannel.VirtualChannelId;
            // The virtual channel id is read after AddDeviceChannel, which may have assigned it.
            // The channel is then reloaded so the event carries its stored state.
            if ((flags & MgrDatabase.AddFlags.VirtualChannelAdded) == MgrDatabase.AddFlags.VirtualChannelAdded)
            {
                this.OnChannelAdded(this.ChannelGet(id, typeof(Channel)));
            }
            else if ((flags & MgrDatabase.AddFlags.VirtualChannelUpdated) == MgrDatabase.AddFlags.VirtualChannelUpdated)
            {
                this.OnChannelUpdated(this.ChannelGet(id, typeof(Channel)));
            }
            // The returned value is the device channel's VirtualChannelId as it stands after the
            // add.
            return id;
        }
        public void DeviceChannelsAdd(IList<IChannelBase> deviceChannels)
        {
            if (deviceChannels == null) { throw new ArgumentNullException(); }
            if (deviceChannels.Count == 0) { return; }

            // Changes are collected across the whole batch so listeners get one event per kind
            // rather than one per channel.
            List<IDeviceChannel> addedDeviceChannel = new List<IDeviceChannel>();
            List<IDeviceChannel> updateDeviceChannel = new List<IDeviceChannel>();

            List<IChannel> addedChannels = new List<IChannel>();
            List<IChannel> updatedChannels = new List<IChannel>();

            MgrDatabase.AddFlags flags;
            // Each element must be an IDeviceChannel; the foreach cast throws on any other
            // IChannelBase.
            foreach (IDeviceChannel deviceChannel in  deviceChannels)
            {
                // Try add device channel
                flags = this.AddDeviceChannel(deviceChannel);
                if ((flags & MgrDatabase.AddFlags.DeviceChannelAdded) == MgrDatabase.AddFlags.DeviceChannelAdded)
                {
                    addedDeviceChannel.Add(deviceChannel);
                }
                else if ((flags & MgrDatabase.AddFlags.DeviceChannelUpdated) == MgrDatabase.AddFlags.DeviceChannelUpdated)
                {
                    updateDeviceChannel.Add(deviceChannel);
                }

                // Fire channel event
                int id = deviceChannel.VirtualChannelId;
                if ((flags & MgrDatabase.AddFlags.VirtualChannelAdded) == MgrDatabase.AddFlags.VirtualChannelAdded)
                {
                    addedChannels.Add(this.ChannelGet(id, typeof(Channel)));
                }
                else if ((flags & MgrDatabase.AddFlags.VirtualChannelUpdated) == MgrDatabase.AddFlags.VirtualChannelUpdated)
                {
                    updatedChannels.Add(this.ChannelGet(id, typeof(Channel)));
                }
            }

            // For example, 60 added device channels raise one Reset instead of an Add with 60
            // items. Channel add and update events below are still sent as lists, whatever the
            // count.
            if (addedDeviceChannel.Count>ResetOnAddThreshold || updateDeviceChannel.Count>ResetOnAddThreshold)
            {
                // Add huge number of channels to database, use re-read insted
                OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Reset));
            }
            else
            {
                // Firing device channel add event
                if (addedDeviceChannel.Count > 0)
                {
                    OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, addedDeviceChannel));
                }
                if (updateDeviceChannel.Count > 0)
                {
                    OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, updateDeviceChannel));
                }
            }

            // Fire channel event
            if (addedChannels.Count>0)
            {
                this.OnChannelAdded(addedChannels);
            }
            if (updatedChannels.Count>0)
            {
                this.OnChannelUpdated(updatedChannels);
            }

        }
        /// <summary>
        /// Update device channel in channel storage.
        /// </summary>
        /// <param name="deviceChannel">Device channel object to update.</param>
        public void DeviceChannelUpdate(IDeviceChannel deviceChannel)
        {
            if (deviceChannel == null) { throw new ArgumentNullException(); }

            // Try update device channel
            if (deviceChannel.Id ==0) throw new Exception("Try to update unknown deviceChannel Id=0");
            // The stored copy is loaded before the update, so the virtual keys of the old and new
            // state can be compared afterwards. If no stored copy exists, nothing is updated and
            // no event fires.
            DeviceChannel oldDeviceChannel = DeviceChannelGet(deviceChannel.Id, typeof(WELTETIX.TV.Helper.DeviceChannel)) as DeviceChannel;
            if (oldDeviceChannel != null && this.UpdateDeviceChannel(oldDeviceChannel, deviceChannel))
            {
                this.OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, deviceChannel));
                string newVirtualKey = ChannelHelper.GetVirtualKey(deviceChannel);
                string oldVirtualKey = ChannelHelper.GetVirtualKey(oldDeviceChannel);
                // A channel update event is raised only when the change alters the virtual key, so
                // edits that leave the key the same notify device channel listeners only.
                if (newVirtualKey != oldVirtualKey)
                {
                    this.OnChannelUpdated(this.ChannelGet(deviceChannel.VirtualChannelId, typeof(Channel)));
                }
            }
        }

        /// <summary>
        /// Delete device channels and channels from channel storage.
        /// </summary>
        /// <param name="deviceChannelIds">Device channel ids</param>
        public void DeviceChannelsDelete(int[] deviceChannelIds)
        {
            if (deviceChannelIds == null) { throw new ArgumentNullException(); }
            if (deviceChannelIds.Length == 0) { return; }
            this.DeleteDeviceChannels(deviceChannelIds);
            // Deletion always reports Reset rather than the removed ids, and raises no
            // ChannelsChanged event.
            this.OnDeviceChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Reset));
        }

        /// <summary>
        /// Get device channel for given id.
        /// </summary>
        /// <param name="deviceChannelId"></param>
        /// <param name="deviceChannelClass">Device channel implementation to use</param>
        /// <returns>Device channel object.</returns>
        public IDeviceChannel DeviceChannelGet(int deviceChannelId, Type deviceChannelClass)
        {
            // Unlike the other getters, id 0 raises a plain Exception here. A missing row returns
            // null.
            if (deviceChannelId== 0) { throw new Exception("Invalid deviceChannelId '0' "); }
            if (!typeof(DeviceChannel).IsAssignableFrom(deviceChannelClass))
            {
                throw new ArgumentException();
            }

            DeviceChannel deviceChannel = null;
            SqlCeDataReader reader = this.GetDeviceChannel(deviceChannelId);
            if (reader != null)
            {
                if (reader.Read())
                {
                    deviceChannel = Activator.CreateInstance(deviceChannelClass) as DeviceChannel;
                    this.ReadDeviceChannel(deviceChannel, reader);
                }
                reader.Close();
            }
            return deviceChannel;
        }

        /// <summary>
        /// Get device channel list object.
        /// </summary>
        /// <param name="deviceChannelList">Device channel list.</param>
        /// <param name="deviceChannelClass">Device channel implementation to use</param>
        /// <param name="filter">Channel filter.</param>
        public void DeviceChannelsGet(IList<IDeviceChannel> deviceChannelList, Type deviceChannelClass, IChannelFilter filter)
        {
            if (deviceChannelList == null) { throw new ArgumentNullException(); }
            if (!typeof(DeviceChannel).IsAssignableFrom(deviceChannelClass))
            {
                throw new ArgumentException();
            }

            // Rows are requested with the filter and then re-tested in memory with filter.Match,
            // so a device channel is added only if it passes both. With a null filter every row is
            // kept.
            SqlCeDataReader reader = this.GetDeviceChannels(filter, 0);
            if (reader != null)
            {
                while (reader.Read())
                {
                    DeviceChannel newDeviceChannel = Activator.CreateInstance(deviceChannelClass) as DeviceChannel;
                    this.ReadDeviceChannel(newDeviceChannel, reader);
                    if (filter == null || filter.Match(newDeviceChannel))
                    {
                        deviceChannelList.Add(newDeviceChannel);
                    }
                }
                reader.Close();
            }
        }

        /// <summary>Raises the ChannelsChanged event for an added channel.</summary>
        /// <param name="channel">Added channel.</param>
        private void OnChannelAdded(IChannel channel)
        {
            // A null channel, for example one whose reload returned nothing, raises no event.
            if (channel == null) { return; }
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, channel));
        }
        /// <summary>Raises the ChannelsChanged event for added channels.</summary>
        /// <param name="channels">Added channels.</param>
        private void OnChannelAdded(List<IChannel> channels)
        {
            if (channels == null || channels.Count == 0) { return; }
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, channels));
        }
        /// <summary>Raises the ChannelsChanged event for an updated channel.</summary>
        /// <param name="channel">Updated channel.</param>
        private void OnChannelUpdated(IChannel channel)
        {
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, channel));
        }
        /// <summary>Raises the ChannelsChanged event for updated channels.</summary>
        /// <param name="channels">Updated channels.</param>
        private void OnChannelUpdated(List<IChannel> channels)
        {
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, channels));
        }
        /// <summary>Raises the ChannelsChanged event with a reset.</summary>
        private void OnChannelReset()
        {
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Reset));
        }

        /// <summary>Raises the DeviceChannelsChanged event.</summary>
        /// <param name="e">A DataChangedEventArgs that contains the event data.</param>
        protected void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e)
        {
            // With no subscribers, each of these raisers does nothing.
            if (this.DeviceChannelsChanged != null) { this.DeviceChannelsChanged(sender, e); }
        }
        /// <summary>Raises the ChannelsChanged event.</summary>
        /// <param name="e">A DataChangedEventArgs that contains the event data.</param>
        protected void OnChannelsChanged(object sender, DataChangedEventArgs e)
        {
            if (this.ChannelsChanged != null ) { this.ChannelsChanged(sender,e); }
        }
        /// <summary>Raises the ChannelListsChanged event.</summary>
        /// <param name="e">A DataChangedEventArgs that contains the event data.</param>
        protected void OnChannelListsChanged(object sender, DataChangedEventArgs e)
        {
            if (this.ChannelListsChanged != null) { this.ChannelListsChanged(sender, e); }
        }
        /// <summary>Raises the ChannelListContentChanged event.</summary>
        /// <param name="e">A DataChangedEventArgs that contains the event data.</param>
        protected void OnChannelListContentChanged(object sender, DataChangedEventArgs e)
        {
            if (this.ChannelListContentChanged != null) { this.ChannelListContentChanged(sender, e); }
        }
        #endregion

        #region Constructor/Destructor

        /// <summary>Create Device Manager.</summary>
        public ChannelManager(string path, string configuration)
            : base(path, configuration)
        {
        }

        #endregion

        #region WELTETIX.TV.IInitializable - Implementation

        /// <summary>Initialize</summary>
        /// <param name="config">Opaque initialization data, usually device tree</param>
        public override void Initialize( IInitializationData config )
        {
            // Initialization and termination are passed straight to the database base class; the
            // manager keeps no extra state of its own.
            base.Initialize(config);

        }
        /// <summary>Terminate</summary>
        /// <param name="config">Opaque initialization data, usually device tree</param>
        public override void Terminate( IInitializationData config )
        {
            base.Terminate(config);

        }
        public int[] GetChannelIds(String deviceCfg, String antennaCfg)
        {
            List<int> ids = new List<int>();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = this.Connection;
            String subquery = "DeviceCfg=@deviceCfg and AntennaCfg=@antennaCfg";
            // A null config is matched as an empty string, so unlike ChannelFilter a null here
            // does not mean "all". DISTINCT returns each virtual channel once even when it has
            // several tuner mappings.
            cmd.Parameters.AddWithValue("@deviceCfg", (object)deviceCfg ?? String.Empty);
            cmd.Parameters.AddWithValue("@antennaCfg", (object)antennaCfg ?? String.Empty);
            cmd.CommandText = String.Format("SELECT DISTINCT VirtualChannelId FROM VirtualChannelTunerParamMap WHERE {0};", subquery);
            SqlCeDataReader reader = cmd.ExecuteReader();
            if (reader != null)
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
                reader.Close();
            }
            return ids.ToArray();
        }

        public void ChannelsUpdateAvailable(int[] channelIds, int state)
        {
            // An empty array returns without touching the database or raising an event; the array
            // itself must not be null.
            if (channelIds.Length == 0) return;

            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = this.Connection;
            String statement = String.Format("UPDATE VirtualChannels SET Available='{0}'", state);
            int start = channelIds[0];
            int end = start + 1;
            // Consecutive ids are merged into half-open ranges, and one UPDATE runs per run. For
            // example, ids [3,4,5,9] update Id>=3 AND Id<6, then Id>=9 AND Id<10.
            for (int i = 1; i < channelIds.Length; i++)
            {
                if (channelIds[i] == end)
                {
                    end++;
                    continue;
                }
                cmd.CommandText = statement + String.Format(" WHERE (Id>={0} AND Id<{1});", start, end);
                cmd.ExecuteNonQuery();
                start = channelIds[i];
                end = start + 1;
            }
            cmd.CommandText = statement + String.Format(" WHERE (Id>={0} AND Id<{1});", start, end);
            cmd.ExecuteNonQuery();

            // inform changes
            List<IChannelBase> channelList = new List<IChannelBase>();
            // The updated channels are reloaded, so the Update event carries their new Available
            // value.
            InternalChannelsGet(channelList, typeof(Channel), channelIds);
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, channelList.ToArray()));
        }
        #endregion

        #region WELTETIX.TV.Channels.IChannelFunctions - Implementation

        public override void ChannelUpdate(IChannel channel)
        {
            if (channel == null) { throw new ArgumentNullException(); }
            // The store is updated before the event fires, so listeners see the saved state.
            base.ChannelUpdate(channel);
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, channel));
        }

        public override void ChannelsDelete(int[] channelIds)
        {
            if (channelIds == null) { throw new ArgumentNullException(); }
            if (channelIds.Length == 0) { return; }
            base.ChannelsDelete(channelIds);
            this.OnChannelsChanged(this, new DataChangedEventArgs(DataChangedAction.Remove, channelIds));
        }

        /// <summary>
        /// Get channel for given id.
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="channelClass">Channel implementation to use.</param>
        /// <returns>Channel object.</returns>
        public IChannel ChannelGet(int channelId, Type channelClass)
        {
            if (channelId == 0) { throw new ArgumentException(); }
            if (!typeof(Channel).IsAssignableFrom(channelClass))
            {
                throw new ArgumentException();
            }

            // Both ChannelGet overloads share InternalChannelGet, which returns null when no row
            // is found.
            SqlCeDataReader reader = ChannelGet(channelId);
            return InternalChannelGet(reader, channelClass);
        }
        /// <summary>
        /// Get channel for given virtual name.
        /// </summary>
        /// <param name="virtualName"></param>
        /// <param name="channelClass">Channel implementation to use.</param>
        /// <returns>Channel object.</returns>
        public IChannel ChannelGet(string virtualName, Type channelClass)
        {
            if (string.IsNullOrEmpty(virtualName)) { throw new ArgumentException(); }
            if (!typeof(Channel).IsAssignableFrom(channelClass))
            {
                throw new ArgumentException();
            }

            SqlCeDataReader reader = ChannelGet(virtualName);
            return InternalChannelGet(reader, channelClass);
        }

        /// <summary>
        /// Only the first row is read, and the reader is closed whether or not a row was found.
        /// </summary>
        private IChannel InternalChannelGet(SqlCeDataReader reader, Type channelClass)
        {
            Channel channel = null;
            if (reader != null)
            {
                if (reader.Read())
                {
                    channel = Activator.CreateInstance(channelClass) as Channel;
                    this.ReadChannel(channel, reader);
                }
                reader.Close();
            }
            return channel;
        }

        /// <summary>
        /// Get channel list object.
        /// </summary>
        /// <param name="channelList">Channel list.</param>
        /// <param name="channelClass">Channel implementation to use.</param>
        /// <param name="filter">Channel filter.</param>
        public void ChannelsGet(IList<IChannelBase> channelList, Type channelClass, IChannelFilter filter)
        {
            if (channelList == null) { throw new ArgumentNullException(); }
            if (!typeof(Channel).IsAssignableFrom(channelClass))
            {
                throw new ArgumentException();
            }

            // When a filter is given, the matching virtual channel ids are gathered from the
            // device channels first, and then the channels are loaded by id.
            List<int> channelIds = new List<int>();
            if (filter != null)
            {
                // Parse DeviceChannel set for needed channel ids
                Dictionary<int, bool> addedIds = new Dictionary<int, bool>();

                SqlCeDataReader reader2 = this.GetDeviceChannels(filter, 0);
                if (reader2 != null)
                {
                    while (reader2.Read())
                    {
                        IChannelBase newDeviceChannel = new DeviceChannel();
                        this.ReadDeviceChannel((DeviceChannel)newDeviceChannel, reader2);
                        int id = ((DeviceChannel)newDeviceChannel).VirtualChannelId;
                        // Several device channels can map to one virtual channel. The dictionary
                        // makes sure each id is collected once, counting only its first matching
                        // device channel.
                        if (!addedIds.ContainsKey(id) && filter.Match(newDeviceChannel))
                        {
                            addedIds[id] = true;
                            channelIds.Add(id);
                            // Once 101 ids have been collected, they are loaded and the buffer
                            // cleared, which keeps each generated WHERE clause bounded.
                            if (channelIds.Count>100)        // To prevent maximum WHERE string length problem we limit child nodes
                            {                               // and make temporary query to fetch what we have collected so far
                                InternalChannelsGet(channelList, channelClass, channelIds.ToArray());
                                channelIds.Clear();
                            }
                        }
                    }
                    reader2.Close();
                }
                // Any ids left after the last full batch are loaded here. If nothing matched the
                // filter, no query runs and the list stays unchanged.
                if (channelIds.Count > 0)
                {
                    InternalChannelsGet(channelList, channelClass, channelIds.ToArray());
                }
            }
            else
            {
                // Without a filter an empty id array is passed, which InternalChannelsGet treats
                // as "all channels".
                InternalChannelsGet(channelList, channelClass, channelIds.ToArray());
            }
        }
        private void InternalChannelsGet(IList<IChannelBase> channelList, Type channelClass, int[] channelIds)
        {
            int start;
            int end;
            string whereClause = string.Empty;
            // Ids are merged into half-open ranges joined by OR. For example, [3,4,5,9] yields
            // (Id>=3 AND Id<6) OR (Id>=9 AND Id<10). Ids out of ascending order simply produce
            // more ranges.
            if (channelIds.Length > 0)
            {
                // Prepare optimized query
                start = channelIds[0];
                end = start + 1;
                for (int i = 1; i < channelIds.Length; i++)
                {
                    if (channelIds[i] == end)
                    {
                        end++;
                        continue;
                    }
                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        whereClause += " OR ";
                    }
                    // A range is written only when a run breaks; the last run is appended after
                    // the loop.
                    whereClause += string.Format("(Id>={0} AND Id<{1})", start, end);
                    start = channelIds[i];
                    end = start + 1;
                }
            }
            else
            {
                // Return all channels
                start = 0;
                // An empty id array selects the range 0 up to Int32.MaxValue, which is how
                // ChannelsGet loads every channel.
                end = Int32.MaxValue;
            }
            // The final range is always appended, so the clause is never empty.
            if (!string.IsNullOrEmpty(whereClause)) { whereClause += " OR "; }
            whereClause += string.Format("(Id>={0} AND Id<{1})", start, end);

            // Execute optimized query and populate received channels list
            ExecuteChannelsGet(channelList, channelClass, whereClause);

        }

        /// <summary>
        /// Returns list of matching deviceChannel ids.
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns>Device channel ids.</returns>
        public int[] ChannelGetDeviceChannels(int channelId)
        {
            if (channelId == 0) { throw new ArgumentException(); }

            List<int> lst = new List<int>();
            // Only the ids are read here, from the first column of each row; the second overload
            // loads full device channel objects.
            SqlCeDataReader reader = this.GetDeviceChannelIds(channelId);
            if (reader != null)
            {
                while (reader.Read())
                {
                    lst.Add(reader.GetInt32(0));
                }
                reader.Close();
            }
            return lst.ToArray();
        }

        public void ChannelGetDeviceChannels(IList<IChannelBase> deviceChannelList, Type deviceChannelClass, int channelId)
        {
            if (deviceChannelList == null) { throw new ArgumentNullException(); }
            if (!typeof(DeviceChannel).IsAssignableFrom(deviceChannelClass)) { throw new ArgumentException(); }
            if (channelId == 0) { throw new ArgumentException(); }

            // A null filter together with the channel id restricts the query to that channel's
            // device channels. Results are appended without further filtering.
            SqlCeDataReader reader = this.GetDeviceChannels(null, channelId);
            if (reader != null)
            {
                while (reader.Read())
                {
                    DeviceChannel newDeviceChannel = Activator.CreateInstance(deviceChannelClass) as DeviceChannel; ;
                    this.ReadDeviceChannel(newDeviceChannel, reader);
                    deviceChannelList.Add(newDeviceChannel);
                }
                reader.Close();
            }
        }
        #endregion
    }
}
