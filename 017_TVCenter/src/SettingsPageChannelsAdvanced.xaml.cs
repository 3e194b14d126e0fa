/*
 * Shows every device channel in a sortable list view and drives a channel info view beside it.
 * Each row groups the device channels that share a channel key, tuner type and antenna type.
 * UpdateChannels builds the AdvancedChannel rows and hooks the shared AdvancedChannelSorter into
 * the list's default view; Sort and header clicks only rewrite that sorter's descriptions and
 * refresh the view. A selection change attaches the info view to a running TV or radio player only
 * when that player already shows the selected channel, while a double click opens a player first.
 * Channel manager change events are copied into the rows in place, and AllowClose drops every
 * subscription when the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using WELTETIX.TV.PvrManager;

using WELTETIX.WPFCore;
using Window = System.Windows.Window;

namespace TvApp
{
    using WELTETIX.TV.Helper;

    /// <summary>
    /// Interaction logic for SettingsPageChannelsAdvanced.xaml
    /// </summary>
    public partial class SettingsPageChannelsAdvanced : UserControl, IStandardDialogClient
    {

        #region constructors 
        /// <summary>
        /// Construction order matters: UpdateChannels must set ItemsSource and the CustomSort
        /// before Sort runs, because Sort fetches the default view of ItemsSource and refreshes it.
        /// The initial order is by display name, ascending.
        /// </summary>
        internal SettingsPageChannelsAdvanced()
        {
            InitializeComponent();
            UpdateChannels();
            Sort("DisplayName", ListSortDirection.Ascending);
            m_ListView.SelectedIndex = 0;
            App.Current.TvContext.ChannelManager.DeviceChannelsChanged += OnDeviceChannelsChanged;
        }
        #endregion 

        #region public 
        #region Properties 
        #endregion 
        #region Event Consumers 

        /// <summary>
        /// Called when the hosting dialog closes. It undoes the subscriptions made in the
        /// constructor and in AttachToMediaPlayer, so neither the channel manager nor the player
        /// keeps calling into this page, and it never vetoes closing.
        /// </summary>
        public bool AllowClose(bool dialogResult)
        {
            App.Current.TvContext.ChannelManager.DeviceChannelsChanged -= OnDeviceChannelsChanged;
            if (m_ChannelInfoView.MediaPlayer != null)
            {
                ((INotifyPropertyChanged)m_ChannelInfoView.MediaPlayer).PropertyChanged -= OnMediaPlayerPropertyChanged;
                m_ChannelInfoView.MediaPlayer = null;
            }
            return true;
        }

        /// <summary>
        /// Only Change actions are handled. Each changed device channel is matched by Id against
        /// the device channels inside every row, and the first match is overwritten in place with
        /// CopyFrom. Channels with no matching row are ignored, so added channels appear only after
        /// UpdateChannels.
        /// </summary>
        private void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e)
        {
            if (e.Action == DataChangedAction.Change)
            {
                foreach (IDeviceChannel deviceChannel in e.NewItems)
                {
                    bool bFound = false;
                    foreach (AdvancedChannel channel in m_ListView.ItemsSource)
                    {
                        foreach (IDeviceChannel dc in channel)
                        {
                            if (dc.Id == deviceChannel.Id)
                            {
                                dc.CopyFrom(deviceChannel);
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound)
                        {
                            break;
                        }
                    }
                }
                // The rows are a plain List, so the view cannot see the copied values by itself;
                // the refresh re-runs the custom sort and redraws the rows.
                ICollectionView view = CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);
                view.Refresh();
            }

        }

        /// <summary>
        /// A plain selection change only attaches to a player that already exists and already shows
        /// the selected channel.
        /// </summary>
        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AttachToMediaPlayer(false);
        }

        /// <summary>
        /// A double click may open the TV or radio player at index 0 before attaching to it.
        /// </summary>
        private void OnListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AttachToMediaPlayer(true);
        }

        /// leave the media player on the first device channel in a virtual channel.
        private void AttachToMediaPlayer(bool bCreateNew)
        {
            // The previous player is always detached first, so at most one PropertyChanged
            // subscription is active at a time.
            if (m_ChannelInfoView.MediaPlayer != null)
            {
                ((INotifyPropertyChanged)m_ChannelInfoView.MediaPlayer).PropertyChanged -= OnMediaPlayerPropertyChanged;
                m_ChannelInfoView.MediaPlayer = null;
            }
            IDeviceChannel deviceChannel = null;
            // With no selected row or several selected rows, deviceChannel stays null and the info
            // view is cleared at the end.
            if (m_ListView.SelectedItems.Count == 1)
            {
                AdvancedChannel channel = m_ListView.SelectedItem as AdvancedChannel;
                // The row's first device channel is resolved through the configuration's channel
                // mapper; when that yields null, no player is touched.
                deviceChannel = App.Current.TvContext.Configuration.ChannelMapper.GetDeviceChannel(channel.Channel0.Id);
                if (deviceChannel != null)
                {
                    MasterControl mc = MasterControl.Global;
                    MediaPlayerContext mpc;
                    // Radio channels use the radio player at index 0 and every other type uses the
                    // TV player at index 0. With bCreateNew, the matching Show command opens the
                    // player when it is not present yet.
                    if (deviceChannel.ChannelType == WELTETIX.TV.Channels.ChannelType.Radio)
                    {
                        if (bCreateNew && !mc.HasRadio(0))
                        {
                            MasterControl.CmdShowRadio.Execute(0);
                        }
                        mpc = mc.GetRadio(0);
                    }
                    else
                    {
                        if (bCreateNew && !mc.HasTv(0))
                        {
                            MasterControl.CmdShowTv.Execute(0);
                        }
                        mpc = mc.GetTv(0);
                    }
                    if (mpc != null && mpc.MediaPlayer != null)
                    {
                        if (bCreateNew)
                        {
                            PvrMediaPlayer player = mpc.MediaPlayer as PvrMediaPlayer;
                            // If the player object's Capabilities lack the live playback flag
                            // ((caps & flag) != flag), the player is dropped and not attached. A
                            // player that is not a PvrMediaPlayer, or has no Player object, passes
                            // this check.
                            if (player != null && player.Player != null &&
                                ((player.Player.Capabilities & WELTETIX.TV.PvrManager.PvrMgrObjCaps.PvrMgrObjCap_PlaybackLive) != WELTETIX.TV.PvrManager.PvrMgrObjCaps.PvrMgrObjCap_PlaybackLive))
                            {
                                mpc = null;
                            }
                        }
                        if (mpc != null)
                        {
                            // Without a double click, the info view only follows a player whose
                            // current source is the same device channel as the selection, so
                            // browsing rows does not take over a player that is showing something
                            // else.
                            if (bCreateNew || WELTETIX.TV.Helper.ChannelHelper.IsSameDeviceChannel(mpc.MediaPlayer.CurrentSource as WELTETIX.TV.Channels.IDeviceChannel, deviceChannel))
                            {
                                m_ChannelInfoView.MediaPlayer = mpc.MediaPlayer;
                                ((INotifyPropertyChanged)m_ChannelInfoView.MediaPlayer).PropertyChanged += OnMediaPlayerPropertyChanged;
                            }
                        }
                    }
                }
            }
            // Set in every case, including null, so the info view reflects the current selection
            // even when no player was attached.
            m_ChannelInfoView.DeviceChannel = deviceChannel;
        }

        private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Player events can arrive on another thread, so the handler re-queues itself on this
            // control's dispatcher at Background priority and does its work only on the UI thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged), sender, e);
                return;
            }
            // Only changes of source or video view matter. When the info view's device channel no
            // longer matches the selected row's mapped channel, the player is detached and the
            // info view is pointed at the selected channel without a player.
            if (e.PropertyName == "CurrentSource" || e.PropertyName == "VideoView")
            {
                AdvancedChannel channel = m_ListView.SelectedItem as AdvancedChannel;
                if (channel == null)
                {
                    return;
                }
                IDeviceChannel deviceChannel = App.Current.TvContext.Configuration.ChannelMapper.GetDeviceChannel(channel.Channel0.Id);
                if (!WELTETIX.TV.Helper.ChannelHelper.IsSameDeviceChannel(m_ChannelInfoView.DeviceChannel, deviceChannel))
                {
                    if (m_ChannelInfoView.MediaPlayer != null)
                    {
                        ((INotifyPropertyChanged)m_ChannelInfoView.MediaPlayer).PropertyChanged -= OnMediaPlayerPropertyChanged;
                        m_ChannelInfoView.MediaPlayer = null;
                    }
                    m_ChannelInfoView.DeviceChannel = deviceChannel;
                }
            }
        }

        private void OnGridViewColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

            if (header == null)
            {
                return;
            }

            // The sort key is the column's binding path when DisplayMemberBinding is a Binding,
            // and the header text otherwise. Names the sorter does not know compare as equal,
            // which leaves the order to the fixed tie-breakers.
            string propertyName = header.Column.Header as string;
            Binding binding = header.Column.DisplayMemberBinding as Binding;
            if (binding != null)
            {
                propertyName = binding.Path.Path;
            }
            ListSortDirection direction = ListSortDirection.Ascending;
            // Clicking the column that is currently the primary key flips its direction, and any
            // other column starts ascending. Example: with DisplayName ascending as the primary
            // key, clicking DisplayName gives descending, and a third click gives ascending again.
            if (m_Sorter.Count > 0)
            {
                SortDescription desc = m_Sorter[0];
                if (desc.PropertyName == propertyName)
                {
                    direction = (m_Sorter[0].Direction == ListSortDirection.Ascending) ?
                                  ListSortDirection.Descending : ListSortDirection.Ascending;
                }
            }
            Sort(propertyName, direction);
        }

        /// <summary>
        /// The clicked property becomes the first description, followed by a fixed chain of
        /// tie-breakers that the sorter applies in order. When DisplayName is clicked it appears
        /// twice, which only repeats an equal comparison.
        /// </summary>
        private void Sort(string property, ListSortDirection direction)
        {
            m_Sorter.Clear();
            m_Sorter.Add(new SortDescription(property, direction));
            m_Sorter.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            m_Sorter.Add(new SortDescription("Channel0.ChannelType", ListSortDirection.Ascending));
            m_Sorter.Add(new SortDescription("Channel0.TunerType", ListSortDirection.Ascending));
            m_Sorter.Add(new SortDescription("AntennaConfig", ListSortDirection.Ascending));
            m_Sorter.Add(new SortDescription("Frequency", ListSortDirection.Ascending));
            m_Sorter.Add(new SortDescription("Channel0.SignalQuality", ListSortDirection.Ascending));
            // The view already holds m_Sorter as its CustomSort, so changing the descriptions is
            // not enough on its own. Refresh re-sorts with them, and the selected row is then
            // scrolled back into view.
            ICollectionView view = CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);
            view.Refresh();
            m_ListView.ScrollIntoView(m_ListView.SelectedItem);
        }

        private void OnChannelDelete(object sender, RoutedEventArgs e)
        {
            IList<AdvancedChannel> channels = m_ListView.ItemsSource as IList<AdvancedChannel>;
            // The selected items are copied first because removing rows from the source changes
            // SelectedItems while it would still be enumerated.
            System.Collections.ArrayList alist = new System.Collections.ArrayList(m_ListView.SelectedItems);
            List<int> ids = new List<int>();
            foreach (AdvancedChannel item in alist)
            {
                // The ids of every device channel in every selected row are collected, so the
                // channel manager receives a single delete call.
                item.DeviceChannelIds(ids);
                channels.Remove(item);
            }
            App.Current.TvContext.ChannelManager.DeviceChannelsDelete(ids.ToArray());
            // The source is a plain List, so the view is refreshed by hand to drop the removed
            // rows.
            ICollectionView view = CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);
            view.Refresh();
        }

        private void OnChannelNew(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the add dialog closes, and the list is then rebuilt whatever
            // the outcome. Because m_Sorter is reused, the current sort order survives the new
            // ItemsSource.
            StandardDialog dlg = StandardDialog.CreateForFixedContent(
                Translator.Global.Localize("Settings.ChannelsAdvanced.Add"),
                new SettingsPageChannelsAdvancedAdd(), Window.GetWindow(this));
            dlg.StandardDialogButtons = StandardDialogButtons.OK;
            dlg.ShowDialog();
            UpdateChannels();
        }

        #endregion 
        #region Event Publishers 
        #endregion 
        #endregion 



        #region protected 
        #endregion 




        #region private 
        private void UpdateChannels()
        {
            // All device channels of type DeviceChannel are fetched and grouped by
            // AdvancedChannel.GetUniqueKey. Each group becomes one row, and the first device
            // channel added to a group becomes its Channel0.
            List<IDeviceChannel> deviceChannelList = new List<IDeviceChannel>();
            App.Current.TvContext.ChannelManager.DeviceChannelsGet(deviceChannelList, typeof(DeviceChannel), null);
            Dictionary<string, AdvancedChannel> aclist = new Dictionary<string, AdvancedChannel>();
            foreach (IDeviceChannel deviceChannel in deviceChannelList)
            {
                string key = AdvancedChannel.GetUniqueKey(deviceChannel);
                if (!aclist.ContainsKey(key))
                {
                    aclist[key] = new AdvancedChannel();
                }
                aclist[key].Add(deviceChannel);
            }
            // Dictionary order is not a display order; the custom sort on the new default view
            // decides it. The default view of a List is a ListCollectionView, which is what allows
            // CustomSort.
            m_ListView.ItemsSource = new List<AdvancedChannel>(aclist.Values);
            System.Windows.Data.ListCollectionView view = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);
            view.CustomSort = m_Sorter; 
        }
        #endregion 

        /// <summary>
        /// Shared sort state: Sort rewrites its descriptions, the view reads them through
        /// CustomSort, and it persists across rebuilds of ItemsSource.
        /// </summary>
        private AdvancedChannelSorter m_Sorter = new AdvancedChannelSorter();
    }

    /// <summary>
    /// One row of the page: a group of device channels with the same key, where every displayed
    /// value comes from the first member, Channel0.
    /// </summary>
    class AdvancedChannel : List<IDeviceChannel>
    {
        /// <summary>
        /// The key joins ChannelHelper's channel key, the tuner type and the antenna type name with
        /// "|", giving "&lt;channel key&gt;|&lt;tuner type&gt;|&lt;antenna type&gt;". The two
        /// antenna values decoded alongside the type are not part of the key, so channels that
        /// differ only in those values land in the same row.
        /// </summary>
        public static string GetUniqueKey(WELTETIX.TV.Channels.IDeviceChannel deviceChannel)
        {
            Interop.TaldeVel._AntennaType antennaType;
            int antennaValue1, antennaValue2;
            WELTETIX.TV.Helper.AntennaHelper.DeserializeAntennaConfig(
                deviceChannel.Antenna, out antennaType, out antennaValue1, out antennaValue2);
            string key = WELTETIX.TV.Helper.ChannelHelper.GetUniqueKey(deviceChannel) + "|" +
                deviceChannel.TunerType + "|" +
                Enum.GetName(typeof(Interop.TaldeVel._AntennaType), antennaType);
            return key;
        }

        /// <summary>
        /// Throws on an empty group; UpdateChannels only creates a group together with its first
        /// member.
        /// </summary>
        public WELTETIX.TV.Channels.IDeviceChannel Channel0 { get { return this[0]; } }
        /// <summary>
        /// Looked up once from the channel manager by the virtual channel id and then cached,
        /// including an empty string when no channel is found. A later rename therefore shows only
        /// after the rows are rebuilt.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (m_DisplayName == null)
                {
                    var channel = App.Current.TvContext.ChannelManager.ChannelGet(Channel0.VirtualChannelId, typeof(WELTETIX.TV.Channels.Channel));
                    m_DisplayName = channel != null ? channel.DisplayName : string.Empty;
                }
                return m_DisplayName;
            }
        }
        /// <summary>
        /// Formatted through an antenna value converter in the translator's current culture, and
        /// recomputed on every read.
        /// </summary>
        public string AntennaConfig { get { return (string)m_acc.Convert(Channel0, typeof(String), null, Translator.Global.CurrentCulture); } }
        public string Frequency { get { return ChannelHelper.FrequencyToString(Channel0); } }
        public string SignalQuality 
        { 
            get 
            {
                // A negative quality is shown blank; otherwise the number is printed as a plain
                // integer, so 73 gives "73".
                return (Channel0.SignalQuality<0) ? string.Empty : Channel0.SignalQuality.ToString("d");
            } 
        }

        /// <summary>
        /// Deletes every device channel of this row in one channel manager call; the row itself
        /// stays in any list that holds it.
        /// </summary>
        public void Delete()
        {
            List<int> ids = new List<int>();
            DeviceChannelIds(ids);
            App.Current.TvContext.ChannelManager.DeviceChannelsDelete(ids.ToArray());
        }

        /// <summary>
        /// Appends to the caller's list rather than clearing it, so the ids from several rows can
        /// be collected into one list.
        /// </summary>
        public void DeviceChannelIds(List<int> ids)
        {
            foreach (var dc in this)
            {
                ids.Add(dc.Id);
            }
        }

        private string m_DisplayName;
        private DeviceChannel2AntennaValueConverter m_acc = new DeviceChannel2AntennaValueConverter();
    }

    public class AdvancedChannelSorter : ListViewCustomSorter
    {
        /// <summary>
        /// The descriptions are tried in order and the first nonzero result wins; zero means the
        /// items tie on every key. Descending order is produced by swapping the operands rather
        /// than negating the result.
        /// </summary>
        public override int Compare(object item1, object item2)
        {
            foreach (SortDescription sd in this)
            {
                AdvancedChannel cc1, cc2;
                if (sd.Direction == ListSortDirection.Ascending)
                {
                    cc1 = item1 as AdvancedChannel;
                    cc2 = item2 as AdvancedChannel;
                }
                else
                {
                    cc1 = item2 as AdvancedChannel;
                    cc2 = item1 as AdvancedChannel;
                }
                int result = 0;
                switch (sd.PropertyName)
                {
                    case "DisplayName":
                        result = WELTETIX.Misc.Util.DigitStringCompare.CompareStrings(cc1.DisplayName, cc2.DisplayName);
                        break;
                    case "Channel0.ChannelType":
                        result = cc1.Channel0.ChannelType.CompareTo(cc2.Channel0.ChannelType);
                        break;
                    case "Channel0.TunerType":
                        result = cc1.Channel0.TunerType.CompareTo(cc2.Channel0.TunerType);
                        break;
                    case "AntennaConfig":
                        // Antenna configuration and frequency are compared as their display
                        // strings, so "1000" sorts before "900" ascending. Signal quality below
                        // uses the raw number, which places -1 (shown blank) before 0.
                        result = cc1.AntennaConfig.CompareTo(cc2.AntennaConfig);
                        break;
                    case "Frequency":
                        result = cc1.Frequency.CompareTo(cc2.Frequency);
                        break;
                    case "Channel0.SignalQuality":
                        result = cc1.Channel0.SignalQuality.CompareTo(cc2.Channel0.SignalQuality);
                        break;
                    // Unknown property names compare equal, so the next description decides.
                    default:
                        result = 0;
                        break;
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

    }
}
