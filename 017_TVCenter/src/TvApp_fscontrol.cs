/*
 * Implements a WPF control that shows the tuning details of a device channel. Those details are
 * the tuner kind, device, frequency and signal values, and the control lets the user change the
 * channel type, the video standard or the frequency. The control is its own DataContext and gets
 * its channel from an attached media player or, without one, from a stored value. With a player
 * attached, it follows CurrentSource changes and polls signal strength and quality once a second
 * on a timer. Edits are saved through the ChannelManager and, while playing, sent to the player by
 * retuning. A value converter at the end turns video information into localised text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
using WELTETIX.WPFCoreMedia;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Configuration;
using System.Threading;
using System.Timers;

namespace TvApp
{
    public class ChannelInfoView : Control, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Declared but not referenced in the code shown.
        /// </summary>
        const string c_ChannelInfoWindowAdvanced = "ChannelInfoWindowAdvanced";
        /// <summary>
        /// Amount added to or subtracted from the channel frequency on each Frequency Up or Down
        /// command.
        /// </summary>
        const int c_FrequencyStep = 100;
        /// <summary>
        /// Signal polling period in milliseconds.
        /// </summary>
        const int c_UpdateTimerInterval = 1000;
        #endregion
        #region Commands
        public static RoutedCommand CmdSelectChannelType = new RoutedCommand();
        public static RoutedCommand CmdSelectVideoStandard = new RoutedCommand();
        public static RoutedCommand CmdFrequencyDown = new RoutedCommand();
        public static RoutedCommand CmdFrequencyUp = new RoutedCommand();
        #endregion
        #region Event members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Members
        Expander m_ChannelInfoExpander;
        /// <summary>
        /// Holds the expander state while no template part exists, so it survives unloading and
        /// re-templating.
        /// </summary>
        bool m_IsExpanded;
        /// <summary>
        /// Created once per control. It is enabled while a media player is attached and also serves
        /// as the lock object for the timer handlers.
        /// </summary>
        System.Timers.Timer m_UpdateTimer = new System.Timers.Timer();
        IMediaPlayer m_MediaPlayer;
        /// <summary>
        /// Used only while no media player is attached. With a player, the channel comes from
        /// CurrentSource.
        /// </summary>
        IDeviceChannel m_DeviceChannel;
        #endregion
        #region Constructors
        static ChannelInfoView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelInfoView), new FrameworkPropertyMetadata(typeof(ChannelInfoView)));
        }

        public ChannelInfoView()
        {
            CommandBindings.Add(new CommandBinding(CmdSelectChannelType, ExecuteSelectChannelType));
            CommandBindings.Add(new CommandBinding(CmdSelectVideoStandard, ExecuteSelectVideoStandard));
            CommandBindings.Add(new CommandBinding(CmdFrequencyDown, ExecuteFrequencyDown));
            CommandBindings.Add(new CommandBinding(CmdFrequencyUp, ExecuteFrequencyUp));
            // Bindings in the template resolve against the control's own properties.
            DataContext = this;
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }
        #endregion
        #region Overwritten methods
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_ChannelInfoExpander != null)
            {
                // Keeps the expander state so OnApplyTemplate can restore it if the control is
                // loaded again.
                m_IsExpanded = m_ChannelInfoExpander.IsExpanded;
                m_ChannelInfoExpander = null;
            }
            ReleaseUpdateTimer();
            // Detaching the player unsubscribes from its notifications, so an unloaded control is
            // no longer updated.
            MediaPlayer = null;
        }
        #endregion
        #region Properties

        public bool IsExpanded
        {
            get
            {
                if (m_ChannelInfoExpander != null)
                {
                    m_IsExpanded = m_ChannelInfoExpander.IsExpanded;
                }
                return m_IsExpanded;
            }
            set
            {
                m_IsExpanded = value;
                if (m_ChannelInfoExpander != null)
                {
                    m_ChannelInfoExpander.IsExpanded = m_IsExpanded;
                }
            }
        }

        public IMediaPlayer MediaPlayer
        {
            get { return m_MediaPlayer; }
            set
            {
                // The old player's timer and subscription are removed before switching. This way
                // the Elapsed handler is attached only once.
                if (m_MediaPlayer != null)
                {
                    ReleaseUpdateTimer();
                    m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
                }
                m_MediaPlayer = value;
                if (m_MediaPlayer != null)
                {
                    m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
                    AllocUpdateTimer();
                }
                Update();
                OnPropertyChanged("MediaPlayer");
            }
        }

        public IDeviceChannel DeviceChannel
        {
            get
            {
                if (m_MediaPlayer != null)
                {
                    // With a player attached, the live CurrentSource is shown instead of the
                    // stored channel.
                    return m_MediaPlayer.CurrentSource as IDeviceChannel;
                }
                else
                {
                    return m_DeviceChannel;
                }
            }
            set
            {
                if (m_MediaPlayer != null)
                {
                    // Assigning Source makes the player retune. The display refreshes later, when
                    // the player reports a CurrentSource change.
                    m_MediaPlayer.Source = value;
                }
                else
                {
                    m_DeviceChannel = value;
                    Update();
                }
                OnPropertyChanged("DeviceChannel");
            }
        }

        /// <summary>
        /// Set only by UpdateDynamicProperties, which raises the change notification itself.
        /// </summary>
        public int SignalStrength { get; set; }

        public int SignalQuality { get; set; }

        public bool IsScrambled
        {
            get { return DeviceChannel == null ? false : DeviceChannel.Scrambled != WELTETIX.Misc.Media.ScrambleMode.None; }
        }

        public bool IsAnalog
        {
            get { return DeviceChannel == null ? false : TunerHelper.IsAnalog(DeviceChannel.TunerType); }
        }

        public bool IsDvb
        {
            get { return DeviceChannel == null ? false : TunerHelper.IsDvb(DeviceChannel.TunerType); }
        }

        public bool IsSat
        {
            get { return DeviceChannel == null ? false : TunerHelper.IsSat(DeviceChannel.TunerType); }
        }

        public bool HasSourceId
        {
            get { return DeviceChannel == null ? false : DeviceChannel.SourceId != 0; }
        }

        public bool HasModulation
        {
            get { return DeviceChannel == null ? false : DeviceChannel.Modulation > 0; }
        }

        public bool HasVideoStandard
        {
            // True only for one particular tuner type, which is the only one offering a video
            // standard choice.
            get { return DeviceChannel == null ? false : DeviceChannel.TunerType == Interop.TaldeVel._TunerType.tagAnalogTVCDDA; }
        }

        public string DeviceName
        {
            get
            {
                if (DeviceChannel == null)
                {
                    return string.Empty;
                }
                // The device name is localised through the global product manager.
                return ProductManager.Global.Localize(DeviceChannel.Device);
            }
        }

        public string Frequency
        {
            get
            {
                return ChannelHelper.FrequencyToString(DeviceChannel);
            }
        }

        #endregion
        #region Event handlers

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_ChannelInfoExpander = GetTemplateChild("PART_ChannelInfoExpander") as Expander;
            if (m_ChannelInfoExpander != null)
            {
                m_ChannelInfoExpander.IsExpanded = m_IsExpanded;
            }
        }

        void ExecuteSelectChannelType(object sender, ExecutedRoutedEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem item;
            // Offers exactly three channel types, with the current one checked. Each item's Tag
            // carries its value for OnSelectChannelType.
            foreach (ChannelType channelType in 
                new ChannelType[] { ChannelType.Analog, ChannelType.Radio, ChannelType.None })
            {
                item = new MenuItem();
                item.Click += OnSelectChannelType;
                item.Header = string.Format(TranslatorHelper.EnumGetValue(typeof(ChannelType), channelType));
                item.IsChecked = DeviceChannel.ChannelType == channelType;
                item.Tag = channelType;
                contextMenu.Items.Add(item);
            }
            contextMenu.IsOpen = true;
        }

        void OnSelectChannelType(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            (DeviceChannel as DeviceChannel).ChannelType = (ChannelType)item.Tag;
            // The change is also written to the global channel mapped from the device channel, and
            // that global channel is saved through the ChannelManager.
            WELTETIX.TV.Channels.IChannel channel = App.Current.TvContext.Configuration.ChannelManager.ChannelGet(DeviceChannel.VirtualChannelId, typeof(Channel));
            (channel as Channel).ChannelType = (ChannelType)item.Tag;
            App.Current.TvContext.Configuration.ChannelManager.ChannelUpdate(channel);
        }

        void ExecuteSelectVideoStandard(object sender, ExecutedRoutedEventArgs e)
        {
            // Lists every video standard except those in the helper's blacklist.
            System.Collections.Generic.IList<Interop.TaldeVel.tagAnalogVideoStandard> excludes = VideoStandardHelper.EnumBlacklist;
            ContextMenu contextMenu = new ContextMenu();
            MenuItem item;
            foreach (Interop.TaldeVel.tagAnalogVideoStandard videoStandard in
                Enum.GetValues(typeof(Interop.TaldeVel.tagAnalogVideoStandard)))
            {
                if (!excludes.Contains(videoStandard))
                {
                    item = new MenuItem();
                    item.Click += OnSelectVideoStandard;
                    item.Header = string.Format(TranslatorHelper.EnumGetValue(typeof(Interop.TaldeVel.tagAnalogVideoStandard), videoStandard));
                    // Compared as unsigned integers because the channel's VideoStandard and the
                    // enum used in the menu are different types.
                    item.IsChecked = (uint)DeviceChannel.VideoStandard == (uint)videoStandard;
                    item.Tag = videoStandard;
                    contextMenu.Items.Add(item);
                }
            }
            contextMenu.IsOpen = true;
        }

        void OnSelectVideoStandard(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            (DeviceChannel as DeviceChannel).VideoStandard =
                (Interop.TaldeVel.tagAnalogVideoStandard)item.Tag;
            // The device channel is saved first. While playing, the channel object from the
            // ChannelMapper receives the same standard and the player is retuned with it, so the
            // change shows at once.
            App.Current.TvContext.Configuration.ChannelManager.DeviceChannelUpdate(DeviceChannel);
            if (MediaPlayer != null)
            {
                IDeviceChannel deviceChannel = App.Current.TvContext.Configuration.ChannelMapper.GetDeviceChannel(DeviceChannel.Id);
                (deviceChannel as DeviceChannel).VideoStandard = DeviceChannel.VideoStandard;
                (MediaPlayer as PvrMediaPlayer).Player.SetChannel(deviceChannel, null);
            }
        }

        void ExecuteFrequencyDown(object sender, ExecutedRoutedEventArgs e)
        {
            // Lowers the frequency by one step of 100.
            ExecuteFrequencyChange(-ChannelInfoView.c_FrequencyStep);
        }

        void ExecuteFrequencyUp(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteFrequencyChange(ChannelInfoView.c_FrequencyStep);
        }

        /// <summary>
        /// Shifts the frequency by delta, saves it and notifies the display. Example: 175250 + 100
        /// gives 175350. While playing, the mapped device channel receives the new value and the
        /// player is retuned.
        /// </summary>
        void ExecuteFrequencyChange(int delta)
        {
            (DeviceChannel as DeviceChannel).Frequency += delta;
            App.Current.TvContext.Configuration.ChannelManager.DeviceChannelUpdate(DeviceChannel);
            OnPropertyChanged("Frequency");
            if (MediaPlayer != null)
            {
                IDeviceChannel deviceChannel = App.Current.TvContext.Configuration.ChannelMapper.GetDeviceChannel(DeviceChannel.Id);
                (deviceChannel as DeviceChannel).Frequency = DeviceChannel.Frequency;
                (MediaPlayer as PvrMediaPlayer).Player.SetChannel(deviceChannel, null);
            }
        }

        void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Player notifications may arrive on other threads. They are moved to the UI thread at
            // Background priority.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                   new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged),
                    sender, e);
            }
            else
            {
                switch (e.PropertyName)
                {
                    case "CurrentSource":
                        Thread.Sleep(200); // We need to wait until frequency is set in the underlying device.
                        // Update runs after the wait, so the frequency and signal values shown
                        // match the new channel.
                        Update();
                        break;
                }
            }
        }

        void AllocUpdateTimer()
        {
            // All timer changes and the tick body lock the timer, so enabling or disabling does
            // not interleave with a running poll.
            lock (m_UpdateTimer)
            {
                m_UpdateTimer.Elapsed += new ElapsedEventHandler(OnUpdateTimerElapsed);
                m_UpdateTimer.Interval = c_UpdateTimerInterval;
                m_UpdateTimer.Enabled = true;
            }
        }

        void ReleaseUpdateTimer()
        {
            lock (m_UpdateTimer)
            {
                m_UpdateTimer.Enabled = false;
                // Removing a newly built delegate works because delegates for the same method and
                // target compare equal.
                m_UpdateTimer.Elapsed -= new ElapsedEventHandler(OnUpdateTimerElapsed);
            }
        }

        void OnUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_UpdateTimer)
            {
                // The timer is disabled while polling, so slow signal reads cannot overlap with
                // the next tick. It is enabled again afterwards.
                m_UpdateTimer.Enabled = false;
                UpdateDynamicProperties();
                m_UpdateTimer.Enabled = true;
            }
        }
        #endregion

        void Update()
        {
            // Refreshes the stored channel from the player so it matches CurrentSource.
            if (m_MediaPlayer != null)
            {
                m_DeviceChannel = m_MediaPlayer.CurrentSource as IDeviceChannel;
                OnPropertyChanged("DeviceChannel");
            }
            UpdateDynamicProperties();
            // Resetting the DataContext to null and back makes every binding in the template read
            // its value again, including the computed flags that raise no notifications of their
            // own.
            DataContext = null;
            DataContext = this;
            OnPropertyChanged("DisplayName");
        }

        void UpdateDynamicProperties()
        {
            try
            {
                // Signal values are read only from players that implement IMediaPlayerExt. Other
                // players, or no player, show 0.
                IMediaPlayerExt mediaPlayerExt = m_MediaPlayer as IMediaPlayerExt;
                if (mediaPlayerExt != null)
                {
                    SignalStrength = mediaPlayerExt.SignalStrength;
                    SignalQuality = mediaPlayerExt.SignalQuality;
                }
                else
                {
                    SignalStrength = 0;
                    SignalQuality = 0;
                }
            }
            catch (Exception exception)
            {
                PTrace.DERR(exception.ToString());
            }
            // Notifications are raised even after a failed read, so the display shows the values
            // now held.
            OnPropertyChanged("SignalStrength");
            OnPropertyChanged("SignalQuality");
        }
    }

    public class VideoInformationValueConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns the localised description of a video information object. It falls back to a
        /// localised "Unknown" when the value is not video information or the description is null
        /// or empty.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            WELTETIX.Misc.Media.IVideoInformation videoInformation = value as WELTETIX.Misc.Media.IVideoInformation;
            if (videoInformation != null)
            {
                string stringValue = LocalizeHelper.Localize(videoInformation);
                if (!string.IsNullOrEmpty(stringValue))
                {
                    return stringValue;
                }
            }
            return (WELTETIX.Translation.Translator.Global as WELTETIX.Translation.ITranslate).Localize("Unknown");

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
