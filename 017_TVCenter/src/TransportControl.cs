/*
 * Runs a templated WPF control for TV playback: transport buttons, two timeshift position sliders,
 * tooltips and the audio and subtitle selection menus. Assigning MediaPlayer moves this control's
 * PropertyChanged subscription to the new player and hands the player to a TransportHandler, which
 * also supplies recording state and the last channel. Player events are moved onto the UI thread,
 * where they update the timeshift flags, start or stop a one-second timer that polls positions
 * into the sliders, and rebuild tooltips. Moving a slider writes the position back through one
 * background thread that skips superseded values. The control only has template parts after
 * OnApplyTemplate, so tooltips and sliders are set up there.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WELTETIX.Misc.Media;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using Control = System.Windows.Controls.Control;
using MessageBox = WELTETIX.WPFCore.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Slider = WELTETIX.WPFCore.Slider;
using WorkState = WELTETIX.Misc.Media.WorkState;

namespace TvApp
{
    /// <summary>
    /// Every part lookup in OnApplyTemplate and SetupSlider uses "as" plus null checks, so a
    /// template may leave out any part and the matching feature is skipped.
    /// </summary>
    [TemplatePart(Name = "PART_ButtonChannel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ToggleButtonMute", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonAudioSelect", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonNextChannel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonPrevChannel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonLastChannel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonChannelInfo", Type = typeof(Button))]
    public class TransportControl : Control, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Raised for CurrentPositionTime, which is computed and has no dependency property, and
        /// for IsTooSmall.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public static Commands

        /// <summary>
        /// These static commands are shared by all instances, and this class registers no
        /// CommandBindings for them. CanExecute is requeried when player state changes.
        /// </summary>
        public static RoutedCommand CmdPlayPause = new RoutedCommand();
        public static RoutedCommand CmdStop = new RoutedCommand();

        public static RoutedCommand CmdStepBackward = new RoutedCommand();
        public static RoutedCommand CmdStepForward = new RoutedCommand();
        public static RoutedCommand CmdJumpStart = new RoutedCommand();
        public static RoutedCommand CmdJumpEnd = new RoutedCommand();

        public static RoutedCommand CmdVolume = new RoutedCommand();
        public static RoutedCommand CmdVolumeDown = new RoutedCommand();
        public static RoutedCommand CmdVolumeUp = new RoutedCommand();
        public static RoutedCommand CmdMute = new RoutedCommand();

        public static RoutedCommand CmdAudioSelect = new RoutedCommand();
        public static RoutedCommand CmdSubtitleSelect = new RoutedCommand();

        public static RoutedCommand CmdPreviousChannel = new RoutedCommand();
        public static RoutedCommand CmdNextChannel = new RoutedCommand();
        public static RoutedCommand CmdLastChannel = new RoutedCommand();
        public static RoutedCommand CmdChannelSelect = new RoutedCommand();
        public static RoutedCommand CmdSelectChannel = new RoutedCommand();
        public static RoutedCommand CmdChannelInfo = new RoutedCommand();

        public static RoutedCommand CmdSnapshot = new RoutedCommand();

        public static RoutedCommand CmdRecord = new RoutedCommand();
        public static RoutedCommand CmdStopRecord = new RoutedCommand();

        #endregion

        #region public static DependencyProperties

        /// <summary>
        /// A change triggers a new measure and arrange pass. The default is
        /// TransportControlUsage.Window.
        /// </summary>
        public static readonly DependencyProperty TransportControlUsageProperty =
            DependencyProperty.Register("TransportControlUsage", typeof (TransportControlUsage),
                                        typeof (TransportControl), new FrameworkPropertyMetadata(TransportControlUsage.Window,
                                                                                                 FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                 FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Changes go to OnMediaPlayerChanged, which moves the PropertyChanged subscription from
        /// the old player to the new one.
        /// </summary>
        public static readonly DependencyProperty MediaPlayerProperty =
            DependencyProperty.Register("MediaPlayer", typeof (IMediaPlayer), typeof (TransportControl), new UIPropertyMetadata(null, OnMediaPlayerChanged));

        /// <summary>
        /// Recomputed from the player on IsTimeshift and WorkState changes. It is true only when
        /// the player is in timeshift mode and paused.
        /// </summary>
        public static readonly DependencyProperty IsTimeshiftPausedProperty =
            DependencyProperty.Register("IsTimeshiftPaused", typeof (bool), typeof (TransportControl), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Mirrors the player's IsTimeshift flag after each IsTimeshift change notification.
        /// </summary>
        public static readonly DependencyProperty IsTimeshiftProperty =
            DependencyProperty.Register("IsTimeshift", typeof (bool), typeof (TransportControl), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Copied from the handler's IsRecording. Its change callback switches the record buttons'
        /// tooltip between start and edit.
        /// </summary>
        public static readonly DependencyProperty IsRecordingProperty =
            DependencyProperty.Register("IsRecording", typeof (bool), typeof (TransportControl), new FrameworkPropertyMetadata(false, OnIsRecordingChanged));

        /// <summary>
        /// Width threshold compared in MeasureOverride. At the default of 0 a control is never too
        /// small, because a measure width is never negative.
        /// </summary>
        public static readonly DependencyProperty TooSmallLimitProperty =
            DependencyProperty.Register("TooSmallLimit", typeof (double), typeof (TransportControl), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Set on every measure pass. A change is also raised through INotifyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsTooSmallProperty =
            DependencyProperty.Register("IsTooSmall", typeof (bool), typeof (TransportControl), new UIPropertyMetadata(false, OnIsTooSmallChanged));

        #endregion

        #region private fields

        /// <summary>
        /// Created only by the constructor that takes a TvWindow. With the parameterless
        /// constructor it stays null.
        /// </summary>
        private TransportHandler m_Handler;
        private TvWindow m_TvWindow;

        // Button members
        private FrameworkElement m_ButtonPrevChannel, m_ButtonNextChannel, m_ButtonLastChannel;
        /// <summary>
        /// Both record buttons get the same tooltip from OnIsRecordingChanged.
        /// </summary>
        private FrameworkElement m_ButtonRecord1, m_ButtonRecord2;
        private FrameworkElement m_ButtonAudioSelect, m_ButtonSubtitleSelect;

        // Sliders
        private Slider m_SliderPosition;
        /// <summary>
        /// Both sliders get the same range and value from UpdateSliderPos, and either one's
        /// ValueChanged seeks the player.
        /// </summary>
        private Slider m_SliderPosition1;

        // Timeshift members
        private DispatcherTimer m_PositionTimer;
        /// <summary>
        /// Player positions read by the timer. CurrentPositionTime treats their differences as
        /// TimeSpan ticks.
        /// </summary>
        private long m_PositionMin;
        private long m_PositionMax;
        /// <summary>
        /// Updated by both the timer tick and user slider moves, and read by CurrentPositionTime.
        /// </summary>
        private long m_PositionCurrent;

        /// <summary>
        /// True while code writes slider bounds or values, so that OnSliderPositionValueChanged
        /// does not send those changes back to the player.
        /// </summary>
        private bool m_DisablePositionSet;
        /// <summary>
        /// True between BeginDrag and EndDrag. During a drag the timer still updates the slider's
        /// range but leaves its value alone.
        /// </summary>
        private bool m_IsPositionDrag;
        /// <summary>
        /// Records whether the player was playing when a drag began, so that EndDrag resumes it
        /// only in that case.
        /// </summary>
        private bool m_WasPlaying;

        /// <summary>
        /// Non-null while a background writer is seeking the player. It is read and cleared only
        /// under lock(this), which ensures at most one writer exists.
        /// </summary>
        private Thread m_SetPositionThread;
        /// <summary>
        /// The newest position requested by the user. The writer thread always seeks to this value
        /// and loops until the value stops changing.
        /// </summary>
        private long m_PositionToSet;
        #endregion

        #region Construction

        static TransportControl()
        {
            // Lets the theme's style for TransportControl supply the control template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransportControl), new FrameworkPropertyMetadata(typeof(TransportControl)));
            // The control itself is left out of keyboard tab navigation.
            IsTabStopProperty.OverrideMetadata(typeof(TransportControl), new FrameworkPropertyMetadata(false));
        }

        public TransportControl()
        {}

        /// <summary>
        /// The OnLocalize call here finds no template parts and, until MediaPlayer is set, no
        /// player, so it changes nothing. OnApplyTemplate runs it again once the parts exist.
        /// </summary>
        public TransportControl(TvWindow tvWindow)
        {
            m_TvWindow = tvWindow;

            m_Handler = new TransportHandler(tvWindow);
            m_Handler.PropertyChanged += OnTransportHandlerPropertyChanged;

            Translator.Global.CultureChanged += OnLocalize;
            OnLocalize(Translator.Global.CurrentCulture);
        }

        #endregion

        #region Properties

        public TransportControlUsage TransportControlUsage
        {
            get { return (TransportControlUsage)GetValue(TransportControlUsageProperty); }
            set { SetValue(TransportControlUsageProperty, value); }
        }

        public IMediaPlayer MediaPlayer
        {
            get { return (IMediaPlayer)GetValue(MediaPlayerProperty); }
            set { SetValue(MediaPlayerProperty, value); }
        }

        public TvWindow TvWindow
        {
            get { return m_TvWindow; }
            set { m_TvWindow = value; }
        }

        public bool IsTimeshiftPaused
        {
            get { return (bool)GetValue(IsTimeshiftPausedProperty); }
            set { SetValue(IsTimeshiftPausedProperty, value); }
        }

        public bool IsTimeshift
        {
            get { return (bool)GetValue(IsTimeshiftProperty); }
            set { SetValue(IsTimeshiftProperty, value); }
        }

        /// <summary>
        /// Shows the wall-clock time of the current position, found as now minus how far the
        /// position is behind the maximum. Example: with max 600,000,000 and current 300,000,000
        /// (30 s behind) at 20:00:30, it yields 20:00:00. "T" is the culture's long time pattern.
        /// </summary>
        public string CurrentPositionTime
        {
            get
            {
                DateTime time = DateTime.Now.Subtract(TimeSpan.FromTicks(m_PositionMax - m_PositionCurrent));
                return time.ToString("T");
            }
        }

        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            set { SetValue(IsRecordingProperty, value); }
        }

        public double TooSmallLimit
        {
            get { return (double)GetValue(TooSmallLimitProperty); }
            set { SetValue(TooSmallLimitProperty, value); }
        }

        public bool IsTooSmall
        {
            get { return (bool)GetValue(IsTooSmallProperty); }
            set { SetValue(IsTooSmallProperty, value); }
        }

        /// <summary>
        /// Read through the window each time. It assumes m_TvWindow is set.
        /// </summary>
        private ChannelMediaPlayerContext ChannelMediaPlayerContext
        {
            get { return m_TvWindow.ChannelMediaPlayerContext; }
        }

        #endregion

        #region DependencyPropertyChanged handlers

        /// <summary>
        /// Uses localized text "edit" while recording and "start" otherwise. Buttons missing from
        /// the template are skipped.
        /// </summary>
        private static void OnIsRecordingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransportControl tc = (TransportControl) d;
            string recToolTip = Translator.Global.Localize(tc.IsRecording
                                                ? "ToolTip.Record.Edit"
                                                : "ToolTip.Record.Start");
            if (tc.m_ButtonRecord1 != null)
                tc.m_ButtonRecord1.ToolTip = recToolTip;
            if (tc.m_ButtonRecord2 != null)
                tc.m_ButtonRecord2.ToolTip = recToolTip;
        }

        private static void OnIsTooSmallChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransportControl)d).NotifyPropertyChanged("IsTooSmall");
        }

        #endregion

        #region Protected member overrides

        /// <summary>
        /// Recomputes IsTooSmall from the width offered by the parent. An infinite width never
        /// counts as too small.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            IsTooSmall = constraint.Width < TooSmallLimit;

            return base.MeasureOverride(constraint);
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Copies the delegate first, so a handler removed on another thread between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            var cl = PropertyChanged;
            if (cl != null)
                cl(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Lazily creates a single timer that is reused later. ApplicationIdle priority means ticks
        /// run only when the dispatcher has nothing more urgent. Outside timeshift the sliders go
        /// to range 0..0 with value 0 and polling stops.
        /// </summary>
        private void UpdateTimeshiftMode()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null && mediaPlayer.IsTimeshift)
            {
                if (m_PositionTimer == null)
                {
                    m_PositionTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
                    m_PositionTimer.Interval = TimeSpan.FromSeconds(1);
                    m_PositionTimer.Tick += OnPositionTimerTick;
                }
                m_PositionTimer.Start();
            }
            else
            {
                // reset slider
                UpdateSliderPos(0, 0, 0);

                if (m_PositionTimer != null)
                    m_PositionTimer.Stop();
            }
        }

        #endregion

        #region Events handlers

        private void OnLocalize(CultureInfo culture)
        {
            OnLocalizeDynamic(culture);
        }

        /// <summary>
        /// Rebuilds the tooltips that depend on player state. The audio and subtitle tooltips
        /// append the current track's localized name when it is non-empty. The channel tooltips
        /// append the neighbouring available channels' names, and the last-channel tooltip appends
        /// the handler's LastChannel name. The player-dependent parts are skipped when no player is
        /// set.
        /// </summary>
        private void OnLocalizeDynamic(CultureInfo culture)
        {
            // In the designer there is no translator or player state, so nothing is localized.
            if (DesignerProperties.GetIsInDesignMode(this)) 
                return;

            ITranslator translator = Translator.Global;
            IMediaPlayer mediaPlayer = MediaPlayer;

            if (mediaPlayer != null)
            {
                if (m_ButtonAudioSelect != null)
                {
                    String audioToolTip = translator.Localize("ToolTip.Audio.Select");
                    string audioInfoTip = LocalizeHelper.Localize(mediaPlayer.CurrentAudioInformation);
                    if (!string.IsNullOrEmpty(audioInfoTip))
                        audioToolTip += " - " + audioInfoTip;
                    m_ButtonAudioSelect.ToolTip = audioToolTip;
                }

                if (m_ButtonSubtitleSelect != null)
                {
                    String subtitleToolTip = translator.Localize("ToolTip.Subtitle.Select");
                    string subtitleInfoTip = LocalizeHelper.Localize(mediaPlayer.CurrentTextInformation);
                    if (!string.IsNullOrEmpty(subtitleInfoTip))
                        subtitleToolTip += " - " + subtitleInfoTip;
                    m_ButtonSubtitleSelect.ToolTip = subtitleToolTip;
                }
                if (m_ButtonPrevChannel != null || m_ButtonNextChannel != null)
                {
                    String prevToolTip = translator.Localize("ToolTip.Channel.Prev");
                    String nextToolTip = translator.Localize("ToolTip.Channel.Next");

                    // A device channel yields its virtual id, while other channel sources yield
                    // their own Id. It stays -1 when the source is neither, and any id of 0 or
                    // below skips the neighbour lookup.
                    int virtualChannelId = -1;
                    IDeviceChannel deviceChannel = mediaPlayer.Source as IDeviceChannel;
                    if (deviceChannel!=null)
                    {
                        virtualChannelId = deviceChannel.VirtualChannelId;
                    }
                    else
                    {
                        IChannelBase channelBase = mediaPlayer.Source as IChannelBase;
                        if (channelBase!=null)
                        {
                            virtualChannelId = channelBase.Id;
                        }
                    }

                    if (ChannelMediaPlayerContext != null
                        && virtualChannelId > 0)
                    {
                        int currentChannelIndex = -1;
                        IChannelList channelList = ChannelMediaPlayerContext.CurrentChannelList;
                        if (channelList != null)
                        {
                            currentChannelIndex = channelList.IndexOf(virtualChannelId);
                        }

                        // Example: if the current channel is at index 4 and ChannelHelper reports
                        // 3 as the previous available index and 6 as the next, the tooltips name
                        // those entries. A negative result leaves the plain text.
                        if (currentChannelIndex >= 0)
                        {
                            int prevChannelIndex = ChannelHelper.FindPrevAvailableChannelIndex(channelList,
                                                                                               currentChannelIndex);
                            if (prevChannelIndex >= 0)
                                prevToolTip += " - " + channelList[prevChannelIndex].DisplayName;
                            int nextChannelIndex = ChannelHelper.FindNextAvailableChannelIndex(channelList,
                                                                                               currentChannelIndex);
                            if (nextChannelIndex >= 0)
                                nextToolTip += " - " + channelList[nextChannelIndex].DisplayName;
                        }
                    }

                    if (m_ButtonPrevChannel != null)
                        m_ButtonPrevChannel.ToolTip = prevToolTip;

                    if (m_ButtonNextChannel != null)
                        m_ButtonNextChannel.ToolTip = nextToolTip;
                }
            }

            // Set even without a player, because the last channel comes from the handler rather
            // than the player.
            if (m_ButtonLastChannel != null)
            {
                String lastToolTip = translator.Localize("ToolTip.Channel.Last");
                IChannelBase lastChannel = m_Handler.LastChannel;
                if (lastChannel != null)
                    lastToolTip += " - " + lastChannel.DisplayName;
                m_ButtonLastChannel.ToolTip = lastToolTip;
            }
        }

        /// <summary>
        /// Polls the player once per second. The current position is clamped to at least the
        /// minimum, so a position that reads below the start of the buffer still lands on the
        /// slider.
        /// </summary>
        private void OnPositionTimerTick(object sender, EventArgs e)
        {
            try
            {
                IMediaPlayer mediaPlayer = MediaPlayer;
                if (mediaPlayer != null)
                {
                    m_PositionMin = mediaPlayer.MinPosition;
                    m_PositionMax = mediaPlayer.MaxPosition;
                    m_PositionCurrent = Math.Max(mediaPlayer.CurrentPosition, m_PositionMin);

                    // During a drag the slider value is left to the user, so -1 is passed and only
                    // the range moves. The displayed time is refreshed from the values just read.
                    if (m_IsPositionDrag)
                        NotifyPropertyChanged("CurrentPositionTime");

                    UpdateSliderPos(
                        m_PositionMin,
                        m_PositionMax,
                        m_IsPositionDrag ? -1 : m_PositionCurrent);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the timer keeps ticking and the next poll
                // can retry.
                PTrace.DERR("Get timeshift position failed. ({0})", ex.Message);
            }
        }

        private static void OnMediaPlayerChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            ((TransportControl)dependencyObject).OnMediaPlayerChanged(e);
        }

        /// <summary>
        /// Unsubscribing from the old player first keeps a replaced player from driving this
        /// control. The handler always receives the new value, including null.
        /// </summary>
        private void OnMediaPlayerChanged(DependencyPropertyChangedEventArgs e)
        {
            IMediaPlayer mediaOld = e.OldValue as IMediaPlayer;
            IMediaPlayer mediaNew = e.NewValue as IMediaPlayer;

            if (mediaOld != null)
            {
                mediaOld.PropertyChanged -=
                    OnMediaPlayerPropertyChanged;
            }
            if (mediaNew != null)
            {
                mediaNew.PropertyChanged +=
                    OnMediaPlayerPropertyChanged;
            }

            m_Handler.MediaPlayer = mediaNew;
        }

        /// <summary>
        /// Player notifications may arrive on other threads. They are reposted at Background
        /// priority onto the UI thread, then handled there because the dependency properties and
        /// tooltips require it.
        /// </summary>
        private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                       new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged),
                                       sender, e);
                return;
            }

            IMediaPlayer mediaPlayer = sender as IMediaPlayer;

            // Property names not listed here are ignored. Each handled case asks WPF to
            // re-evaluate command CanExecute, because button availability depends on player state.
            switch (e.PropertyName)
            {
                case "IsTimeshift":
                    {
                        IsTimeshift =
                            mediaPlayer != null
                            && mediaPlayer.IsTimeshift;

                        IsTimeshiftPaused =
                            mediaPlayer != null
                            && mediaPlayer.IsTimeshift
                            && mediaPlayer.WorkState == WorkState.Paused;

                        UpdateTimeshiftMode();
                        CommandManager.InvalidateRequerySuggested();
                    }
                    break;

                case "WorkState":
                    {
                        IsTimeshiftPaused =
                            mediaPlayer != null
                            && mediaPlayer.IsTimeshift
                            && mediaPlayer.WorkState == WorkState.Paused;
                        CommandManager.InvalidateRequerySuggested();
                    }
                    break;

                // A new source changes the neighbouring channels, and new track information
                // changes the audio and subtitle tooltips, so all dynamic tooltips are rebuilt.
                case "CurrentSource":
                case "CurrentAudioInformation":
                case "CurrentTextInformation":
                    {
                        OnLocalizeDynamic(Translator.Global.CurrentCulture);
                        CommandManager.InvalidateRequerySuggested();
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same UI-thread marshaling as the player handler. Only IsRecording is copied.
        /// </summary>
        private void OnTransportHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                       new PropertyChangedEventHandler(OnTransportHandlerPropertyChanged),
                                       sender, e);
                return;
            }

            if (e.PropertyName == "IsRecording")
                IsRecording = m_Handler.IsRecording;
        }

        /// <summary>
        /// Runs again whenever a template is applied, so fields are reassigned and new menus are
        /// created for the new parts. Sliders are hooked before localizing, and tooltips are built
        /// last, once the buttons exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_ButtonPrevChannel = GetTemplateChild("PART_ButtonPrevChannel") as FrameworkElement;
            m_ButtonNextChannel = GetTemplateChild("PART_ButtonNextChannel") as FrameworkElement;
            m_ButtonLastChannel = GetTemplateChild("PART_ButtonLastChannel") as FrameworkElement;

            m_ButtonRecord1 = GetTemplateChild("PART_ButtonRecord1") as FrameworkElement;
            m_ButtonRecord2 = GetTemplateChild("PART_ButtonRecord2") as FrameworkElement;

            m_ButtonAudioSelect = GetTemplateChild("PART_ButtonAudioSelect") as FrameworkElement;
            if (m_ButtonAudioSelect != null)
            {
                // The drop-down variant of the button shows this same menu instance, so the Opened
                // and Closed handlers serve both ways of opening it.
                m_ButtonAudioSelect.ContextMenu = new ContextMenu();
                m_ButtonAudioSelect.ContextMenu.Opened += OnAudioSelectContextMenuOpened;
                m_ButtonAudioSelect.ContextMenu.Closed += OnAudioSelectContextMenuClosed;

                var dropDownButton = m_ButtonAudioSelect as DropDownButton;
                if (dropDownButton != null)
                    dropDownButton.DropDownMenu = m_ButtonAudioSelect.ContextMenu;
            }

            m_ButtonSubtitleSelect = GetTemplateChild("PART_ButtonSubtitleSelect") as FrameworkElement;
            if (m_ButtonSubtitleSelect != null)
            {
                m_ButtonSubtitleSelect.ContextMenu = new ContextMenu();
                m_ButtonSubtitleSelect.ContextMenu.Opened += OnSubtitleSelectContextMenuOpened;
                m_ButtonSubtitleSelect.ContextMenu.Closed += OnSubtitleSelectContextMenuClosed;

                var dropDownButton = m_ButtonSubtitleSelect as DropDownButton;
                if (dropDownButton != null)
                    dropDownButton.DropDownMenu = m_ButtonSubtitleSelect.ContextMenu;
            }

            SetupSlider();

            OnLocalize(Translator.Global.CurrentCulture);
        }

        /// <summary>
        /// Auto-hide of the window is suspended while the menu is open. The items are rebuilt from
        /// the player's current tracks on every opening, and the track equal to the current one is
        /// checked.
        /// </summary>
        private void OnAudioSelectContextMenuOpened(object sender, RoutedEventArgs e)
        {
            m_TvWindow.IsAutoHideEnabled = false;

            ContextMenu contextMenu = (ContextMenu) sender;
            contextMenu.Items.Clear();
            foreach(IAudioInformation audioInformation in MediaPlayer.AudioInformations)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Click += OnAudioSelectContextMenuItemClick;
                menuItem.Header = LocalizeHelper.Localize(audioInformation);
                menuItem.Tag = audioInformation;
                if (audioInformation.Equals(MediaPlayer.CurrentAudioInformation))
                    menuItem.IsChecked = true;
                contextMenu.Items.Add(menuItem);
            }
        }

        private void OnAudioSelectContextMenuClosed(object sender, RoutedEventArgs e)
        {
            m_TvWindow.IsAutoHideEnabled = true;
        }

        /// <summary>
        /// Switches the audio track first. If the track's language name differs from the stored
        /// preference, the user is asked, with No as the default, whether to make it the preferred
        /// language. The preference is saved only on Yes.
        /// </summary>
        private void OnAudioSelectContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem) sender;
            IAudioInformation audioInformation = menuItem.Tag as IAudioInformation;
            MediaPlayer.CurrentAudioInformation = audioInformation;

            string newLanguage = WELTETIX.TV.Helper.CountryHelper.Global.GetStreamLanguageName(audioInformation.Language);
            if(App.Current.SettingsBag.PreferredAudioLanguage!=newLanguage)
            {
                MessageBoxResult result = MessageBox.Show("Tv.SetPreferredAudioLanguage",
                                                          ControlHelper.GetWindowForFocusedElement(),
                                                          Translator.Global.Localize("TV.SetPreferredAudioLanguage"),
                                                          Translator.Global.Localize("App.Caption"),
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Question,
                                                          MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                {
                    App.Current.SettingsBag.PreferredAudioLanguage = newLanguage;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The first entry has a null Tag and turns subtitles off. It is checked when no text track
        /// is current. Real tracks follow in the player's order.
        /// </summary>
        private void OnSubtitleSelectContextMenuOpened(object sender, RoutedEventArgs e)
        {
            m_TvWindow.IsAutoHideEnabled = false;

            ContextMenu contextMenu = (ContextMenu)sender;
            contextMenu.Items.Clear();

            MenuItem noSubtitleItem = new MenuItem();
            noSubtitleItem.Click += OnSubtitleSelectContextMenuItemClick;
            noSubtitleItem.Header = Translator.Global.Localize("TV.NoSubtitle");
            noSubtitleItem.Tag = null;
            if (MediaPlayer.CurrentTextInformation == null)
                noSubtitleItem.IsChecked = true;
            contextMenu.Items.Add(noSubtitleItem);

            foreach (ITextInformation textInformation in MediaPlayer.TextInformations)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Click += OnSubtitleSelectContextMenuItemClick;
                menuItem.Header = LocalizeHelper.Localize(textInformation);
                menuItem.Tag = textInformation;
                if (textInformation.Equals(MediaPlayer.CurrentTextInformation))
                    menuItem.IsChecked = true;
                contextMenu.Items.Add(menuItem);
            }
        }

        private void OnSubtitleSelectContextMenuClosed(object sender, RoutedEventArgs e)
        {
            m_TvWindow.IsAutoHideEnabled = true;
        }

        /// <summary>
        /// For the "no subtitle" entry the Tag is null, so null is assigned and subtitles are
        /// cleared.
        /// </summary>
        private void OnSubtitleSelectContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem) sender;
            ITextInformation textInformation = menuItem.Tag as ITextInformation;
            MediaPlayer.CurrentTextInformation = textInformation;

            e.Handled = true;
        }

        /// <summary>
        /// Ignores changes made by UpdateSliderPos. User moves update the displayed time at once,
        /// and the seek runs off the UI thread because setting CurrentPosition may block.
        /// </summary>
        private void OnSliderPositionValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_DisablePositionSet)
            {
                m_PositionCurrent = (long)e.NewValue;

                NotifyPropertyChanged("CurrentPositionTime");

                // Example: a worker is seeking to 100 while the user moves to 200 and then 300.
                // Each move only stores the value, and no new thread starts. When 100 finishes,
                // the worker sees 300, seeks there, then finds nothing newer, clears the field and
                // exits. The value 200 is never sent.
                lock (this)
                {
                    m_PositionToSet = m_PositionCurrent;
                    if (m_SetPositionThread == null)
                    {
                        m_SetPositionThread = new Thread(
                            data =>
                                {
                                    long positionToSet;
                                    bool done;
                                    do
                                    {
                                        lock (this)
                                        {
                                            positionToSet = m_PositionToSet;
                                        }
                                        ((IMediaPlayer) data).CurrentPosition = positionToSet;

                                        lock (this)
                                        {
                                            done = positionToSet == m_PositionToSet;
                                            if (done)
                                                m_SetPositionThread = null;
                                        }
                                    } while (!done);
                                });
                        // The player is passed at start. A running worker keeps seeking that
                        // player even if MediaPlayer changes meanwhile.
                        m_SetPositionThread.Start(MediaPlayer);
                    }
                }
            }
        }

        /// <summary>
        /// Pauses a playing player for the length of the drag so that the position stays put while
        /// the user seeks.
        /// </summary>
        private void OnBeginPositionDrag(object sender, EventArgs e)
        {
            NotifyPropertyChanged("CurrentPositionTime");

            m_IsPositionDrag = true;

            m_WasPlaying = MediaPlayer.WorkState == WorkState.Playing;
            if (m_WasPlaying)
                MediaPlayer.Pause();
        }

        /// <summary>
        /// Resumes only if playback was running when the drag began. A player paused beforehand
        /// stays paused.
        /// </summary>
        private void OnEndPositionDrag(object sender, EventArgs e)
        {
            if (m_WasPlaying)
                MediaPlayer.Run();

            m_IsPositionDrag = false;
        }

        /// <summary>
        /// The window's auto-hide is suspended while the pointer is over the controls. The null
        /// check covers instances made with the parameterless constructor.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (m_TvWindow != null)
                m_TvWindow.IsAutoHideEnabled = false;
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (m_TvWindow != null)
                m_TvWindow.IsAutoHideEnabled = true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Both slider parts are wired identically, and either may be absent from the template.
        /// </summary>
        private void SetupSlider()
        {
            SetupSlider(out m_SliderPosition, "PART_SliderTimeshift");
            SetupSlider(out m_SliderPosition1, "PART_SliderTimeshift1");
        }

        /// <summary>
        /// The out field is assigned even when the part is missing, leaving it null so that later
        /// updates skip it.
        /// </summary>
        private void SetupSlider(out Slider slider, string templateChildName)
        {
            slider = GetTemplateChild(templateChildName) as Slider;
            if (slider != null)
            {
                slider.IsMoveToPointEnabled = true;
                slider.ValueChanged += OnSliderPositionValueChanged;
                slider.BeginDrag += OnBeginPositionDrag;
                slider.EndDrag += OnEndPositionDrag;
            }
        }

        /// <summary>
        /// Holds m_DisablePositionSet for both sliders, so any ValueChanged raised while their
        /// bounds or values are written is not taken as a user seek. The flag is cleared only here,
        /// after both sliders are done.
        /// </summary>
        private void UpdateSliderPos(long positionMin, long positionMax, long positionCurrent)
        {
            m_DisablePositionSet = true;
            UpdateSliderPos(m_SliderPosition, positionMin, positionMax, positionCurrent);
            UpdateSliderPos(m_SliderPosition1, positionMin, positionMax, positionCurrent);
            m_DisablePositionSet = false;
        }

        /// <summary>
        /// A negative positionCurrent, which is -1 during a drag, updates only the bounds and
        /// leaves the thumb where the user holds it.
        /// </summary>
        private void UpdateSliderPos(Slider slider, long positionMin, long positionMax, long positionCurrent)
        {
            m_DisablePositionSet = true;
            if (slider != null)
            {
                slider.Minimum = positionMin;
                slider.Maximum = positionMax;

                if (positionCurrent >= 0)
                    slider.Value = positionCurrent;
            }
        }
        #endregion
    }
}
