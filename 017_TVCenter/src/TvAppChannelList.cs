/*
 * Keeps an observable channel list and the channel manager's stored list with the same Id in step
 * in both directions, each direction enabled by its own flag. Local Add, Remove and Move changes
 * are pushed to the manager in OnInternalCollectionChanged; manager notifications about list
 * content or single channels are applied to the local collection on the dispatcher captured when
 * the collection was created. m_IgnoreEvents is raised while either direction applies changes, so
 * the notifications this produces are not sent back the other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELTETIX.TV.Channels;
using WELTETIX.WPFCore;
using WELTETIX.TV.Events;
using WELTETIX.QUASL;
using System.Windows;
using System.Collections;
using System.Collections.Specialized;

namespace TvApp
{
    /// <summary>
    /// TvAppChannelList.
    /// </summary>
    public class AppChannelList : AppChannelListBase
    {
        #region Object Creation

        public AppChannelList()
            : base()
        {
        }

        public AppChannelList(IChannelManager channelManager)
            : base(channelManager)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Update FromChannelManager.
        /// </summary>
        public bool UpdateFromChannelManager
        {
            get
            {
                return m_UpdateFromChannelManager;
            }
            set
            {
                m_UpdateFromChannelManager = value;
            }
        }

        /// <summary>
        /// Update ToChannelManager.
        /// </summary>
        public bool UpdateToChannelManager
        {
            get
            {
                return m_UpdateToChannelManager;
            }
            set
            {
                m_UpdateToChannelManager = value;
            }
        }

        #endregion

        #region AppChannelListBase Member Overrides

        /// <summary>
        /// Channel type passed to the manager whenever the list is filled.
        /// </summary>
        protected override System.Type ChannelType
        {
            get
            {
                return typeof(AppChannel);
            }
        }

        protected override IList<IChannelBase> CreateChannelList()
        {
            var channelList = new ExtendedObservableCollection<IChannelBase>();

            // The thread that creates the list sets the dispatcher that later manager
            // notifications are marshalled to.
            m_OnCreationDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            IChannelManager channelManager = ChannelManager;

            // The list is filled only with a manager and a nonzero Id; otherwise it starts empty
            // but is still subscribed.
            if (channelManager != null &&
                Id != 0)
            {
                channelList.BeginUpdate();
                channelList.Clear();
                channelManager.ChannelListGetChannels(channelList, Id, ChannelType);
                channelList.EndUpdate();
            }

            // Subscribing after the fill keeps the initial load from being pushed back to the
            // manager.
            channelList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnInternalCollectionChanged);

            return channelList;
        }

        public override void UpdateListIndex(int from, int to)
        {
            // The cast expects Channels to be the collection built by CreateChannelList.
            ExtendedObservableCollection<IChannelBase> channelList = Channels as ExtendedObservableCollection<IChannelBase>;

            channelList.BeginUpdate();

            base.UpdateListIndex(from, to);

            channelList.EndUpdate();
        }

        #endregion

        #region Private

        private void OnInternalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Skips changes made while a manager update is being applied, and all changes when
            // pushing to the manager is off.
            if (m_IgnoreEvents || !m_UpdateToChannelManager)
            {
                return;
            }

            IChannelManager channelManager = ChannelManager;

            if (channelManager == null)
            {
                return;
            }

            // Notifications the manager raises in response to this call are then ignored by the
            // handlers below.
            m_IgnoreEvents = true;

            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:

                        channelManager.ChannelListChannelsAdd(Id, GetChannelIds(e.NewItems), e.NewStartingIndex);

                        break;

                    case NotifyCollectionChangedAction.Remove:

                        channelManager.ChannelListChannelsRemove(Id, GetChannelIds(e.OldItems));
                        break;

                    case NotifyCollectionChangedAction.Move:

                        // Only the single old index is sent; moving an item from 2 to 5 becomes
                        // Move(Id, [2], 5). Replace and Reset are not forwarded.
                        channelManager.ChannelListChannelsMove(Id, new int[] { e.OldStartingIndex }, e.NewStartingIndex);

                        break;
                }
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex.ToString());
            }

            // Cleared after the catch, so a failing manager call does not leave the flag set.
            m_IgnoreEvents = false;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Items are cast to IChannel; the ids keep the items' order.
        /// </summary>
        private int[] GetChannelIds(IList items)
        {
            int[] ids = new int[items.Count];

            for (int i = 0; i < items.Count; i++)
            {
                ids[i] = ((IChannel)items[i]).Id;
            }

            return ids;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// This is called when the content of a channel list changed.
        /// </summary>
        protected override void OnChannelListContentChanged(object sender, DataChangedEventArgs e)
        {
            // The base handler always runs before the filters below.
            base.OnChannelListContentChanged(sender, e);

            if (m_IgnoreEvents || !m_UpdateFromChannelManager)
            {
                return;
            }

            // A non-int OriginalSource gives -1, which is ignored unless this list's Id is -1.
            int channelListId = (e.OriginalSource is int) ? (int)e.OriginalSource : -1;

            if (channelListId != Id)
            {
                return;
            }

            if (InternalChannels == null)
            {
                return;
            }

            // Calls from another thread are re-queued at Background priority on the creation
            // dispatcher with the same arguments, where the checks run again.
            if (!m_OnCreationDispatcher.CheckAccess())
            {
                m_OnCreationDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new DataChangedEventHandler(OnChannelListContentChanged), sender, e);

                return;
            }

            // Invalidate, Move and Remove all reload the whole list from the manager; Add and any
            // other action are ignored.
            switch (e.Action)
            {
                case DataChangedAction.Invalidate:
                case DataChangedAction.Move:
                case DataChangedAction.Remove:

                    IChannelManager channelManager = ChannelManager;

                    if (channelManager != null)
                    {
                        m_IgnoreEvents = true;

                        ExtendedObservableCollection<IChannelBase> channelList = Channels as ExtendedObservableCollection<IChannelBase>;

                        channelList.BeginUpdate();

                        Channels.Clear();

                        channelManager.ChannelListGetChannels(channelList, Id, ChannelType);

                        // Reindexes the full range; an empty reload passes (0, -1).
                        base.UpdateListIndex(0, channelList.Count - 1);

                        channelList.EndUpdate();

                        m_IgnoreEvents = false;
                    }

                    break;
            }
        }

        /// <summary>
        /// This is called when the content of a channel changed.
        /// </summary>
        protected override void OnChannelsChanged(object sender, DataChangedEventArgs e)
        {
            base.OnChannelsChanged(sender, e);

            if (m_IgnoreEvents || !m_UpdateFromChannelManager)
            {
                return;
            }

            var channelList = InternalChannels;

            if (channelList == null)
            {
                return;
            }

            if (!m_OnCreationDispatcher.CheckAccess())
            {
                m_OnCreationDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new DataChangedEventHandler(OnChannelsChanged), sender, e);

                return;
            }

            switch (e.Action)
            {
                case DataChangedAction.Remove:

                    // An empty list has nothing to remove, so the event is dropped.
                    if (channelList.Count == 0)
                    {
                        return;
                    }

                    // OldItems carries channel ids here; ids not found in the list are skipped.
                    foreach (int id in e.OldItems)
                    {
                        int index = IndexOf(id);

                        if (index >= 0)
                        {
                            channelList.RemoveAt(index);
                        }
                    }

                    break;

                case DataChangedAction.Update:

                    if (channelList.Count == 0)
                    {
                        return;
                    }

                    // NewItems carries IChannel objects; each matching entry is updated in place
                    // by id rather than replaced.
                    foreach (WELTETIX.TV.Channels.IChannel channel in e.NewItems)
                    {
                        int index = IndexOf(channel.Id);

                        if (index >= 0)
                        {
                            this[index].CopyFrom(channel);
                        }
                    }

                    UpdateListIndex(0, 0);

                    break;
            }
        }

        #endregion

        #region Private Class Variables

        /// <summary>
        /// When false, manager notifications are not applied to the local list.
        /// </summary>
        private bool m_UpdateFromChannelManager;
        /// <summary>
        /// When false, local collection changes are not sent to the manager.
        /// </summary>
        private bool m_UpdateToChannelManager;
        /// <summary>
        /// Raised while one direction applies changes, so the other direction ignores the resulting
        /// events.
        /// </summary>
        private bool m_IgnoreEvents;
        /// <summary>
        /// Captured in CreateChannelList and used to marshal manager notifications.
        /// </summary>
        private System.Windows.Threading.Dispatcher m_OnCreationDispatcher;

        #endregion
    }
}
