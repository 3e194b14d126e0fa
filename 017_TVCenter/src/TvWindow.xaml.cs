/*
 * Hosts a TV media player in a window and connects commands, keyboard and mouse input, settings
 * changes and player notifications to on-screen displays (OSD) and to a transport control. The
 * transport control can be docked, overlaid or floating. Setting ChannelMediaPlayerContext derives
 * MainMediaPlayer, whose change handler hands the player the video view and subscribes to its
 * PropertyChanged. Those notifications then drive the video visibility, the window title and the
 * volume and channel-info OSDs. OnLoaded creates the transport control, the timers and the
 * settings subscription, and OnVideoViewLoaded starts the player. OnClosing sets m_IsClosing first
 * so late handlers return early, and OnClosed finally terminates and disposes the player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using WELTETIX.TV.Channels;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using WELTETIX.QUASL;
using WELTETIX.Misc.Media;
using WPFCore = WELTETIX.WPFCore;

namespace TvApp
{
    public partial class TvWindow :
        WPFPlayerWindow
    {
        #region member variables
        /// <summary>
        /// Last non-null channel given to MainMediaPlayerSource; it is kept even when it is not
        /// forwarded to the player because a recording is running.
        /// </summary>
        IChannelBase m_MediaPlayerSource;
        TeletextWindow m_TeletextWindow;
        TransportControl m_TransportControl;
        /// <summary>
        /// Mode currently applied to the layout; it stays null until UpdateTransportControllerMode
        /// first runs with a transport control, which lets that first call skip tearing down a
        /// previous mode.
        /// </summary>
        TvWindowControllerMode? m_CurrentControllerMode;
        TransportControlWindow m_TransportControlWindow;
        /// <summary>
        /// Auto-hide is off by default; IsAutoHideEnabled changes it and starts or stops
        /// m_TransportControllerTimer to match.
        /// </summary>
        bool m_IsTransportControllerAutoHide;
        /// <summary>
        /// Set by HideTransportController and cleared by ShowTransportController; OnMouseMove reads
        /// it to decide whether to reveal the controller.
        /// </summary>
        bool m_IsTransportControllerHidden;
        /// <summary>
        /// Created in OnLoaded and set to null in OnClosing, so every user checks it for null
        /// first.
        /// </summary>
        DispatcherTimer m_TransportControllerTimer;
        DispatcherTimer m_OsdTimer;
        /// <summary>
        /// Created before any activation so OnActivated can point it at this window; OnClosing
        /// detaches it and sets it to null.
        /// </summary>
        InputCommandHandler m_InputCommandHandler;
        Rect m_RestoreRect;
        /// <summary>
        /// Set at the very start of OnClosing; the input, player and settings handlers return early
        /// once it is true.
        /// </summary>
        bool m_IsClosing;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public TvWindow()
        {
            // Created before InitializeComponent, so the handler exists whenever OnActivated runs.
            m_InputCommandHandler = new InputCommandHandler();
            m_RestoreRect = Rect.Empty;

            InitializeComponent();

            // Bindings without an explicit source resolve against this window's own properties.
            DataContext = this;
            // MeasureOverride compares the available width with this value; for example a width of
            // 400 is below 440, so IsTooSmall becomes true and the transport controller and OSD
            // are hidden.
            TooSmallLimit = 440;

            // connect event handler to video view
            m_VideoView.Loaded += OnVideoViewLoaded;

            // local commands
            CommandBindingCollection cbc = CommandBindings;
            // Registered in the constructor so they already exist when
            // UpdateTransportControllerMode copies this collection into a floating controller
            // window.
            cbc.Add(new CommandBinding(CmdShowTeletext, ExecuteShowTeletext));
            cbc.Add(new CommandBinding(CmdSetWindowControllerMode, ExecuteSetWindowControllerMode));
            cbc.Add(new CommandBinding(CmdIterateControllerMode, ExecuteCmdIterateControllerMode));
            cbc.Add(new CommandBinding(Commands.CmdToggleFullscreen,
                                       Commands.ExecuteToggleFullscreen,
                                       Commands.CanExecuteFullscreen));
            // Native video size is handled by the base window's own handler.
            cbc.Add(new CommandBinding(WPFPlayerWindow.CmdSetNativeVideoSize, base.ExecuteCmdSetNativeVideoSize));
            cbc.Add(new CommandBinding(CmdChannelInfo, ExecuteChannelInfo, CanExecuteChannelInfo));

            // Add command bindings of context menu helper
            ContextMenuHelper.AddBindings(cbc);

            // localization
            Translator.Global.CultureChanged += OnLocalize;
            // Called once directly so the context menu exists right away in the current culture;
            // after that it is rebuilt on each culture change.
            OnLocalize(Translator.Global.CurrentCulture);
        }

        #region dependency properties
        /// <summary>
        /// Dependency property for ChannelMediaPlayerContext
        /// </summary>
        public static readonly DependencyProperty ChannelMediaPlayerContextProperty =
            DependencyProperty.Register("ChannelMediaPlayerContext", typeof(ChannelMediaPlayerContext), typeof(TvWindow),
                new FrameworkPropertyMetadata(null, OnChannelMediaPlayerContextChanged));

        /// <summary>
        /// Get or set the ChannelMediaPlayerContext attached to the control
        /// </summary>
        public ChannelMediaPlayerContext ChannelMediaPlayerContext
        {
            get
            {
                return (ChannelMediaPlayerContext)GetValue(ChannelMediaPlayerContextProperty);
            }
            set
            {
                // Setting a value raises OnChannelMediaPlayerContextChanged, which takes
                // MainMediaPlayer from the context's MediaPlayer or clears it.
                SetValue(ChannelMediaPlayerContextProperty, value);
            }
        }

        /// <summary>
        /// DependencyProperty for MainMediaPlayer
        /// </summary>
        public static readonly DependencyProperty MainMediaPlayerProperty =
            DependencyProperty.Register("MainMediaPlayer", typeof(IMediaPlayer), typeof(TvWindow),
                new FrameworkPropertyMetadata(null, OnMainMediaPlayerChanged));

        /// <summary>
        /// Get or set the main IMediaPlayer
        /// </summary>
        public IMediaPlayer MainMediaPlayer
        {
            get
            {
                return (IMediaPlayer)GetValue(MainMediaPlayerProperty);
            }
            set
            {
                // Setting a value raises OnMainMediaPlayerChanged, which moves the video view and
                // the PropertyChanged subscription from the old player to the new one.
                SetValue(MainMediaPlayerProperty, value);
            }
        }

        /// <summary>
        /// Dependency property for TooSmallLimit.
        /// </summary>
        public static readonly DependencyProperty TooSmallLimitProperty =
            DependencyProperty.Register("TooSmallLimit", typeof(double), typeof(TvWindow), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Get or set the limit of width under which the window is considered too small
        /// </summary>
        public double TooSmallLimit
        {
            get
            {
                return (double)GetValue(TooSmallLimitProperty);
            }
            set
            {
                // The metadata registers no change callback, so IsTooSmall is only recomputed on
                // the next MeasureOverride pass.
                SetValue(TooSmallLimitProperty, value);
            }
        }

        /// <summary>
        /// DependencyProperty for IsTooSmall
        /// </summary>
        public static readonly DependencyProperty IsTooSmallProperty =
            DependencyProperty.Register("IsTooSmall", typeof(bool), typeof(TvWindow),
                new UIPropertyMetadata(false, OnIsTooSmallChanged));

        /// <summary>
        /// Get if the window is too small
        /// </summary>
        public bool IsTooSmall
        {
            get
            {
                return (bool)GetValue(IsTooSmallProperty);
            }
            set
            {
                // Written by MeasureOverride; a change to true runs OnIsTooSmallChanged, which
                // hides the transport controller and the OSD, while a change back to false shows
                // nothing by itself.
                SetValue(IsTooSmallProperty, value);
            }
        }
        #endregion

        #region private properties
        /// <summary>
        /// Get or set the main channel
        /// </summary>
        internal IChannelBase MainMediaPlayerSource
        {
            get
            {
                return m_MediaPlayerSource;
            }
            set
            {
                // A null value is ignored, so the previous channel stays stored.
                if (value != null)
                {
                    m_MediaPlayerSource = value;
                    // The channel reaches the player only after OnLoaded has created the transport
                    // control and only while no recording runs. For example, switching channel
                    // during a recording updates m_MediaPlayerSource, but the player keeps playing
                    // its current source.
                    if ((MainMediaPlayer != null) &&
                        (m_TransportControl != null) &&
                        (m_TransportControl.IsRecording == false))
                    {
                        MainMediaPlayer.Source = value;
                    }
                }
            }
        }

        /// <summary>
        /// Implement the abstract member MediaPlayer of WPFPlayerWindow
        /// </summary>
        protected override IMediaPlayer MediaPlayer
        {
            get
            {
                // The base window reaches the player through this property, so it is null whenever
                // MainMediaPlayer is.
                return MainMediaPlayer;
            }
        }

        /// <summary>
        /// Implement the abstract member VideoView of WPFPlayerWindow
        /// </summary>
        protected override IVideoView VideoView
        {
            get
            {
                return m_VideoView;
            }
        }

        /// <summary>
        /// Get or set if the auto-hide is enabled
        /// </summary>
        public bool IsAutoHideEnabled
        {
            get
            {
                return m_IsTransportControllerAutoHide;
            }
            set
            {
                // Acting only on a real change avoids restarting or stopping the timer for a
                // repeated value.
                if (m_IsTransportControllerAutoHide != value)
                {
                    m_IsTransportControllerAutoHide = value;

                    // The timer is null before OnLoaded and after closing; if the flag was set
                    // earlier, OnLoaded starts the timer itself.
                    if (m_TransportControllerTimer != null)
                    {
                        if (m_IsTransportControllerAutoHide)
                        {
                            m_TransportControllerTimer.Start();
                        }
                        else
                        {
                            m_TransportControllerTimer.Stop();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Get if the window is closing
        /// </summary>
        private bool IsClosing
        {
            get
            {
                return m_IsClosing;
            }
        }
        #endregion

        #region commands
        /// <summary>
        /// Command CmdShowTeletext
        /// </summary>
        public static RoutedCommand CmdShowTeletext = new RoutedCommand();

        void ExecuteShowTeletext(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the event handled stops the routed command from travelling further.
            e.Handled = true;

            // Only one teletext window exists at a time; invoking the command again brings the
            // existing one to the front.
            if (m_TeletextWindow == null)
            {
                m_TeletextWindow = new TeletextWindow(this);
                // The Closed handler clears the field, so the next invocation creates a fresh
                // window.
                m_TeletextWindow.Closed += OnTeletextWindowClosed;
                m_TeletextWindow.Show();
            }
            else
            {
                m_TeletextWindow.Activate();
            }
        }

        /// <summary>
        /// Command CmdSetWindowControllerMode
        /// </summary>
        public static RoutedCommand CmdSetWindowControllerMode = new RoutedCommand();

        void ExecuteSetWindowControllerMode(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // The parameter must be a TvWindowControllerMode, or the cast throws. The window does
            // not change its layout here; that happens when the settings bag reports the change
            // and OnSettingsBagPropertyChanged calls UpdateTransportControllerMode.
            App.Current.SettingsBag.TvWindowControllerMode = (TvWindowControllerMode)e.Parameter;
        }

        /// <summary>
        /// Command CmdIterateControllerMode
        /// </summary>
        public static RoutedCommand CmdIterateControllerMode = new RoutedCommand();

        void ExecuteCmdIterateControllerMode(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Cycles Docked to Floating, Floating to Overlay and Overlay to Docked; any other
            // value is left unchanged.
            switch (App.Current.SettingsBag.TvWindowControllerMode)
            {
                case TvWindowControllerMode.Docked:
                    App.Current.SettingsBag.TvWindowControllerMode = TvWindowControllerMode.Floating;
                    break;
                case TvWindowControllerMode.Floating:
                    App.Current.SettingsBag.TvWindowControllerMode = TvWindowControllerMode.Overlay;
                    break;
                case TvWindowControllerMode.Overlay:
                    App.Current.SettingsBag.TvWindowControllerMode = TvWindowControllerMode.Docked;
                    break;
            }
        }

        /// <summary>
        /// Command CmdChannelInfo
        /// </summary>
        public static RoutedCommand CmdChannelInfo = new RoutedCommand();

        void CanExecuteChannelInfo(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled until a player exists and has a source.
            e.CanExecute = this.MainMediaPlayer != null && this.MainMediaPlayer.Source != null;
        }

        void ExecuteChannelInfo(object sender, ExecutedRoutedEventArgs e)
        {
            // While the channel-info OSD is hidden, the command shows it in its current mode
            // through HandleOsdChannelInfo, which also starts the OSD timer. While it is visible,
            // each press steps Normal to ExtendedCurrent, then to ExtendedNext, and then back to
            // Normal and hidden.
            if (m_OsdChannelInfo.IsVisible)
            {
                switch (m_OsdChannelInfo.OsdChannelInfoMode)
                {
                    case OsdChannelInfoMode.Normal:
                        m_OsdChannelInfo.OsdChannelInfoMode = OsdChannelInfoMode.ExtendedCurrent;
                        // Extended modes span the root width minus the left margin on both sides;
                        // for example a root of 800 with a margin of 20 gives 760. MeasureOverride
                        // keeps this width in step while the OSD is extended.
                        m_OsdChannelInfo.Width = m_Root.ActualWidth - 2 * m_OsdChannelInfo.Margin.Left;
                        break;
                    case OsdChannelInfoMode.ExtendedCurrent:
                        m_OsdChannelInfo.OsdChannelInfoMode = OsdChannelInfoMode.ExtendedNext;
                        m_OsdChannelInfo.Width = m_Root.ActualWidth - 2 * m_OsdChannelInfo.Margin.Left;
                        break;
                    case OsdChannelInfoMode.ExtendedNext:
                        m_OsdChannelInfo.OsdChannelInfoMode = OsdChannelInfoMode.Normal;
                        m_OsdChannelInfo.Visibility = Visibility.Collapsed;
                        // Returning to Normal restores the fixed compact width of 290.
                        m_OsdChannelInfo.Width = 290;
                        break;
                }
            }
            else
            {
                HandleOsdChannelInfo();
            }
        }
        #endregion
        #region event handlers
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A middle click sends CmdMute to the transport control so that its bindings toggle
            // mute; every other button goes to the base handler.
            if (e.ChangedButton == MouseButton.Middle)
            {
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    RoutedCommand command = TransportControl.CmdMute;
                    if (command.CanExecute(null, m_TransportControl))
                    {
                        command.Execute(null, m_TransportControl);
                    }
                    e.Handled = true;
                    return;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Moving the mouse reveals a hidden controller unless the window is too small. It also
            // restarts the auto-hide countdown, so the controller stays up while the mouse keeps
            // moving.
            if ((m_IsTransportControllerHidden) && (!IsTooSmall))
            {
                ShowTransportController();
            }
            RetriggerTransportControllerAutoHide();
        }

        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only a plain wheel changes the volume. A negative delta (rolling toward the user)
            // lowers it. With any modifier key held, the event is left unhandled.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                RoutedCommand command = (e.Delta < 0) ? TransportControl.CmdVolumeDown : TransportControl.CmdVolumeUp;
                if (command.CanExecute(null, m_TransportControl))
                {
                    command.Execute(null, m_TransportControl);
                }
                e.Handled = true;
            }
        }

        void OnLocalize(CultureInfo culture)
        {
            // The whole context menu is built again on each culture change.
            BuildContextMenu();
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;
            // Without an App instance nothing is set up: no transport control, no timers and no
            // settings subscription. Later code checks these for null.
            if (app == null)
            {
                return;
            }
            // The window's DisableScreenSaver property follows the setting of the same name in the
            // settings bag.
            ControlHelper.SetBinding(app.SettingsBag, "DisableScreenSaver", this, WPFCore.Window.DisableScreenSaverProperty);
            app.AttachCommandAndInputBindings(this);

            InputBindingCollection ibc = InputBindings;
            // local input bindings
            ibc.Add(new InputBinding(WPFPlayerWindow.CmdSetNativeVideoSize, new WPFCore.KeyGesture(Key.N, ModifierKeys.Alt)));
            ibc.Add(new InputBinding(Commands.CmdToggleFullscreen, new WPFCore.KeyGesture(Key.Return, ModifierKeys.Alt)));
            ibc.Add(new InputBinding(Commands.CmdToggleFullscreen, new WPFCore.KeyGesture(Key.F)));
            ibc.Add(new InputBinding(CmdChannelInfo, new WPFCore.KeyGesture(Key.I)));
            ibc.Add(new InputBinding(CmdShowTeletext, new WPFCore.KeyGesture(Key.F6)));
            ibc.Add(new InputBinding(CmdShowTeletext, new WPFCore.KeyGesture(Key.V, ModifierKeys.Shift)));
            // VideoView input bindings
            ibc = m_VideoView.InputBindings;
            // A on the video view steps through its display modes.
            ibc.Add(new InputBinding(WPFVideoView.CmdIterateDisplayMode, new WPFCore.KeyGesture(Key.A)));

            // setup binding for settingsbag
            SettingsBag settingsBag = app.SettingsBag;
            // This handler is removed again in OnUnloaded.
            settingsBag.PropertyChanged += new PropertyChangedEventHandler(OnSettingsBagPropertyChanged);

            // setup transport control
            m_TransportControl = new TransportControl(this);
            // The transport control only exists from this point on. MainMediaPlayerSource
            // forwarding and controller mode changes have no effect before it.
            m_TransportControl.MediaPlayer = MainMediaPlayer;
            m_TransportControl.PropertyChanged += new PropertyChangedEventHandler(OnTransportControlPropertyChanged);

            // now update transport controller mode
            UpdateTransportControllerMode();

            // update window behavior / size
            OnTVWindowResizeBehaviorChanged();

            // transport controller auto hide timer
            m_TransportControllerTimer = new DispatcherTimer();
            m_TransportControllerTimer.Interval = settingsBag.TvWindowTCDisplayTimeSpan;
            m_TransportControllerTimer.Tick += new EventHandler(OnTransportControllerTimerTick);
            // If IsAutoHideEnabled was set before loading, the timer starts now instead of in the
            // setter.
            if (m_IsTransportControllerAutoHide == true)
            {
                m_TransportControllerTimer.Start();
            }

            // setup osd timer
            m_OsdTimer = new DispatcherTimer();
            // The OSD timer is not started here; ShowOsd restarts it each time an OSD element
            // appears.
            m_OsdTimer.Interval = settingsBag.TvWindowOsdDisplayTimeSpan;
            m_OsdTimer.Tick += new EventHandler(OnOsdTimerTick);

            // This subscription is removed in OnClosing.
            m_InputCommandHandler.PropertyChanged += new PropertyChangedEventHandler(OnInputCommandPropertyChanged);

            // OsdRecordInfo visibility handler
            Binding vb = new Binding("IsRecording");
            vb.Source = m_TransportControl;
            vb.Mode = BindingMode.OneWay;
            vb.Converter = new BooleanToVisibilityConverter();
            m_OsdRecordInfo.SetBinding(UIElement.VisibilityProperty, vb);
        }

        void OnVideoViewLoaded(object sender, RoutedEventArgs e)
        {
            PTrace.D1("MainMediaPlayer.Run()");
            // setup video view, must not be in OnLoaded, but OnVideoViewLoaded
            if (MainMediaPlayer != null)
            {
                // The player is started only once the video view has loaded;
                // OnMainMediaPlayerChanged has already handed it the view.
                MainMediaPlayer.Run();
            }
        }

        void OnTransportControlPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // When the transport control switches to its too-small layout, the channel-info OSD is
            // raised by adding 30 to its bottom margin, and it is lowered by the same amount on
            // the way back. Because the change is relative, it relies on the two notifications
            // alternating.
            if (e.PropertyName == "IsTooSmall")
            {
                if (m_OsdChannelInfo != null)
                {
                    Thickness m = m_OsdChannelInfo.Margin;
                    if (m_TransportControl.IsTooSmall)
                    {
                        m_OsdChannelInfo.Margin = new Thickness(m.Left, m.Top, m.Right, m.Bottom + 30);
                    }
                    else
                    {
                        m_OsdChannelInfo.Margin = new Thickness(m.Left, m.Top, m.Right, m.Bottom - 30);
                    }
                }
            }
        }

        void OnWindowCaption_ToolTipOpening(System.Object sender, ToolTipEventArgs e)
        {
            // The caption tooltip shows the player's destination rectangle size, for example "720
            // x 576". This only happens for a PvrMediaPlayer with a non-empty rectangle; otherwise
            // the tooltip keeps its previous content.
            PvrMediaPlayer player = MainMediaPlayer as PvrMediaPlayer;
            if (player != null)
            {
                if (player.Player != null)
                {
                    System.Drawing.Rectangle r = player.Player.DestRect;
                    if (!r.IsEmpty)
                    {
                        base.WindowCaption.ToolTip = String.Format("{0} x {1}", player.Player.DestRect.Width, player.Player.DestRect.Height);
                    }
                }
            }
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;
            if (app == null)
            {
                return;
            }
            // remove SettingsBag event binding
            app.SettingsBag.PropertyChanged -= new PropertyChangedEventHandler(OnSettingsBagPropertyChanged);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (m_InputCommandHandler != null)
            {
                // Each activation points the input handler at this window and records it as the
                // application's last active element.
                m_InputCommandHandler.SetDestination(this);
            }
            App.Current.LastActiveUIEmement = (UIElement)this;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Clears the hidden-cursor override that HideTransportController sets while maximized,
            // so the cursor shows again outside this window.
            Mouse.OverrideCursor = null;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Set first so that handlers arriving during shutdown, including ones queued through
            // BeginInvoke, return early.
            m_IsClosing = true;

            if (m_InputCommandHandler != null)
            {
                m_InputCommandHandler.PropertyChanged -= new PropertyChangedEventHandler(OnInputCommandPropertyChanged);
                // Detaching the destination and then dropping the handler stops further input
                // notifications from reaching this window.
                m_InputCommandHandler.SetDestination(null);
                m_InputCommandHandler = null;
            }

            // Both timers are stopped and cleared; the code that uses them checks for null.
            if (m_OsdTimer != null)
            {
                m_OsdTimer.Stop();
                m_OsdTimer = null;
            }

            if (m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Stop();
                m_TransportControllerTimer = null;
            }

            // check if recording is active
            if ((m_TransportControl != null) &&
                (m_TransportControl.IsRecording == true))
            {
                // stop recording ?
                RoutedCommand command = TransportControl.CmdStopRecord;
                // With a recording running, the user is asked whether to stop it, and No is the
                // default. Neither answer cancels the close in this method; No only leaves the
                // recording running.
                if (command.CanExecute(null, this))
                {
                    if (WELTETIX.WPFCore.MessageBox.Show(this,
                        Translator.Global.Localize("TV.StopRecording"),
                        Translator.Global.Localize("App.Caption"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                        MessageBoxResult.Yes)
                    {
                        command.Execute(null, this);
                    }
                }
            }

            // close transport controller if open
            if (m_TransportControlWindow != null)
            {
                // The floating controller window is closed explicitly along with this one.
                m_TransportControlWindow.Close();
                m_TransportControlWindow = null;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // After the base close, the player is terminated through App and disposed. Assigning
            // null then runs OnMainMediaPlayerChanged, which detaches the video view and the
            // notification handler from the old player.
            base.OnClosed(e);

            // dispose media player
            if (MainMediaPlayer != null)
            {
                App.Current.TerminateComponent(MainMediaPlayer);
                MainMediaPlayer.Dispose();
                MainMediaPlayer = null;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // An extended channel-info OSD follows the available width on every measure pass.
            // IsTooSmall is derived from the same width; for example 430 is below 440, so it
            // becomes true.
            if (m_OsdChannelInfo.IsExtended)
            {
                m_OsdChannelInfo.Width = availableSize.Width - 2 * m_OsdChannelInfo.Margin.Left;
            }
            this.IsTooSmall = (availableSize.Width < TooSmallLimit);
            return base.MeasureOverride(availableSize);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Minimizing, maximizing or restoring clears the cursor override and hides the
            // controller; the next mouse move shows it again.
            Mouse.OverrideCursor = null;
            HideTransportController();
        }

        void OnInputCommandPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Notifications can arrive on another thread; they are posted back to this window's
            // dispatcher at Background priority with the same arguments.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new PropertyChangedEventHandler(OnInputCommandPropertyChanged), sender, e);
                return;
            }
            if (IsClosing)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IntermediateInputCommand":
                case "InputCommand":
                    // A change of either input property refreshes the input OSD.
                    HandleOsdInputInfo();
                    break;
            }
        }

        void OnMediaPlayerPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged), sender, e);
                return;
            }
            if (IsClosing)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "WorkState":
                    {
                        // A missing player counts as Idle. Starting or Running shows the video
                        // view, except that a radio channel hides it. Stopped or Idle hides it.
                        // Any other state leaves the visibility as it is.
                        WorkState ws = (MainMediaPlayer != null) ? MainMediaPlayer.WorkState : WorkState.Idle;
                        if ((ws == WorkState.Starting) || (ws == WorkState.Running))
                        {
                            // change visibility of video view
                            m_VideoView.Visibility = Visibility.Visible;

                            IChannelBase channel = MainMediaPlayer.Source as IChannelBase;
                            if ((channel != null) && channel.ChannelType == ChannelType.Radio)
                            {
                                m_VideoView.Visibility = Visibility.Hidden;
                            }
                        }
                        else if ((ws == WorkState.Stopped) || (ws == WorkState.Idle))
                        {
                            // change visibility of video view
                            m_VideoView.Visibility = Visibility.Hidden;
                        }
                    }
                    break;
                case "CurrentSource":
                    {
                        // The title becomes "<channel name> - <caption>". Without a channel source
                        // it stays the plain caption and the video view is hidden.
                        string Caption = Translator.Global.Localize("App.Caption");
                        IChannelBase source = MainMediaPlayer.CurrentSource as IChannelBase;
                        if (source != null)
                        {
                            Caption = source.DisplayName + " - " + Caption;
                        }
                        else
                        {
                            // change visibility of video view
                            m_VideoView.Visibility = Visibility.Hidden;
                        }
                        this.Title = Caption;
                    }
                    break;
                case "Volume":
                    // A volume change shows the volume OSD.
                    HandleOsdVolume();
                    break;
                case "IsMuted":
                    // A mute change switches between the muted indicator and the volume OSD.
                    HandleOsdVolumeMute();
                    break;
                case "EpgEntryCurrent":
                case "EpgEntryNext":
                    // New programme guide entries refresh and show the channel-info OSD.
                    HandleOsdChannelInfo();
                    break;
            }
        }

        void OnSettingsBagPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Unlike the player and input handlers, this one does not re-dispatch to the UI
            // thread.
            if (IsClosing)
            {
                return;
            }

            SettingsBag sb = (SettingsBag)sender;
            switch (e.PropertyName)
            {
                case "TvWindowResizeBehavior":
                    OnTVWindowResizeBehaviorChanged();
                    break;
                case "TvWindowControllerMode":
                    UpdateTransportControllerMode();
                    break;
                case "TvWindowTCDisplayTimeSpan":
                    if (m_TransportControllerTimer != null)
                    {
                        // Display durations are read again from the bag whenever they change.
                        m_TransportControllerTimer.Interval = sb.TvWindowTCDisplayTimeSpan;
                    }
                    break;
                case "TvWindowOsdDisplayTimeSpan":
                    if (m_OsdTimer != null)
                    {
                        m_OsdTimer.Interval = sb.TvWindowOsdDisplayTimeSpan;
                    }
                    break;
                case "FullResolution":
                    {
                        IMediaPlayerExt mp = MainMediaPlayer as IMediaPlayerExt;
                        // FullResolution true selects Full and false selects Half.
                        mp.Resolution =
                            (sb.FullResolution) ? DVResolution.Full : DVResolution.Half;
                    }
                    break;
                case "Deinterlace":
                    {
                        IMediaPlayerExt mp = MainMediaPlayer as IMediaPlayerExt;
                        // Deinterlace true selects ProgressiveNoLumaSmoothing and false selects
                        // InterlacedField1.
                        mp.Interlacing =
                            (sb.Deinterlace) ? Interlace.ProgressiveNoLumaSmoothing : Interlace.InterlacedField1;
                    }
                    break;
                case "EpgDecodeFar":
                    {
                        INearEpgProvider mp = MainMediaPlayer as INearEpgProvider;
                        mp.EpgDecodeFar = ((SettingsBag)sender).EpgDecodeFar;
                    }
                    break;
            }
        }

        static void OnChannelMediaPlayerContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            TvWindow window = sender as TvWindow;
            // Any value that is not a ChannelMediaPlayerContext, including null, clears
            // MainMediaPlayer.
            MediaPlayerContext context = e.NewValue as ChannelMediaPlayerContext;
            if (context != null)
            {
                window.MainMediaPlayer = context.MediaPlayer;
            }
            else
            {
                window.MainMediaPlayer = null;
            }
        }

        static void OnMainMediaPlayerChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            TvWindow window = sender as TvWindow;

            // unbind event handler for property changed
            IMediaPlayer oldmp = e.OldValue as IMediaPlayer;
            // The old player is detached first, so it no longer renders into this view or notifies
            // this window.
            if (oldmp != null)
            {
                oldmp.VideoView = null;
                oldmp.PropertyChanged -= new PropertyChangedEventHandler(window.OnMediaPlayerPropertyChanged);
            }

            // bind event handler for property changed
            IMediaPlayer newmp = e.NewValue as IMediaPlayer;
            if (newmp != null)
            {
                if (newmp != null)
                {
                    // configure media player
                    newmp.VideoView = window.VideoView;

                    // bind event handler for property changed
                    newmp.PropertyChanged += new PropertyChangedEventHandler(window.OnMediaPlayerPropertyChanged);
                }
            }
        }

        void OnTVWindowResizeBehaviorChanged()
        {
            // ResizeBehavior is taken straight from the settings bag; OnLoaded calls this once and
            // the settings handler calls it again on each change.
            ResizeBehavior = App.Current.SettingsBag.TvWindowResizeBehavior;
        }

        static void OnIsTooSmallChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            TvWindow window = sender as TvWindow;
            // Only the change to true acts; becoming large enough again leaves the controller and
            // the OSD hidden until they are shown again.
            if ((bool)e.NewValue)
            {
                window.HideTransportController();
                window.HideOsd();
            }
        }

        void OnTransportControllerTimerTick(object sender, EventArgs e)
        {
            // The timer fires only once per start; RetriggerTransportControllerAutoHide restarts
            // it.
            m_TransportControllerTimer.Stop();
            HideTransportController();
        }

        void OnOsdTimerTick(object sender, EventArgs e)
        {
            // Like the controller timer, the OSD timer runs once per start; ShowOsd restarts it.
            m_OsdTimer.Stop();
            HideOsd();
        }
        #endregion

        #region private methods
        void BuildContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            // build own context menu items
            ItemCollection ic = cm.Items;
            // The menu holds the view options first, then the tool commands, then settings, then
            // help and exit, with separators between the groups.
            ic.Add(ContextMenuHelper.BuildMenuWindowAspectRatio(ContextMenuHelper.CmdSetWindowAspectRatio));
            ic.Add(ContextMenuHelper.BuildMenuDisplayMode(WPFVideoView.CmdSetDisplayMode, this.VideoView));
            ic.Add(BuildAlwaysOnTop());
            ic.Add(new Separator());
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.ChannelInfo", MasterControl.CmdShowChannelInfo, this));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.EPG", MasterControl.CmdShowEpg));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Teletext", TvWindow.CmdShowTeletext));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.RecordingTasks", MasterControl.CmdShowRecordingTasks, this));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Gallery", MasterControl.CmdShowGallery));
            ic.Add(new Separator());
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Settings", MasterControl.CmdShowSettings));
            ic.Add(new Separator());
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Help", MasterControl.CmdShowHelp));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.HelpAbout", MasterControl.CmdShowAbout));
            ic.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Exit", MasterControl.CmdExitAppUI));
            ContextMenu = cm;
        }

        MenuItem BuildMenuWindowControllerMode()
        {
            // Builds a submenu with one item per TvWindowControllerMode. Each item sends
            // CmdSetWindowControllerMode with its mode as parameter. Its check mark is bound to
            // the settings bag's mode through IntEqualValueConverter with that mode as parameter.
            MenuItem miMode = ContextMenuHelper.BuildMenuItem("TvMenu.WindowControllerMode", null);
            foreach (TvWindowControllerMode mode in Enum.GetValues(typeof(TvWindowControllerMode)))
            {
                MenuItem miC = ContextMenuHelper.BuildMenuItem("TvWindowControllerMode." + Enum.GetName(typeof(TvWindowControllerMode), mode), CmdSetWindowControllerMode, mode);
                Binding ib = new Binding("TvWindowControllerMode");
                ib.Source = App.Current.SettingsBag;
                ib.Converter = new WPFCore.IntEqualValueConverter();
                ib.ConverterParameter = mode;
                miC.SetBinding(MenuItem.IsCheckedProperty, ib);
                miMode.Items.Add(miC);
            }
            return miMode;
        }

        MenuItem BuildAlwaysOnTop()
        {
            MenuItem mi = ContextMenuHelper.BuildMenuItem("TvMenu.AlwaysOnTop", null);
            mi.IsCheckable = true;
            // The menu item's check state is bound to the window's Topmost property.
            ControlHelper.SetBinding(this, "Topmost", mi, MenuItem.IsCheckedProperty);
            return mi;
        }

        void UpdateTransportControllerMode()
        {
            // Nothing can be arranged before OnLoaded has created the transport control.
            if (m_TransportControl == null)
            {
                return;
            }

            TvWindowControllerMode mode =
                App.Current.SettingsBag.TvWindowControllerMode;

            // handle docked and overlay mode
            if (m_CurrentControllerMode != null)
            {
                // If the mode is unchanged, nothing is rebuilt and the auto-hide timer is not
                // retriggered.
                if (mode == m_CurrentControllerMode)
                {
                    // nothing has changed
                    return;
                }
                // The previous mode is torn down first: the control is removed from the grid, or
                // it is reclaimed from the floating window by clearing that window's Content
                // before closing it.
                switch (m_CurrentControllerMode)
                {
                    case TvWindowControllerMode.Docked:
                    case TvWindowControllerMode.Overlay:
                        // m_TransportControl relocations seems to cause some senseless conditions,
                        // the easy thing is to remove m_TransportControl from m_Root.Children
                        m_Root.Children.Remove(m_TransportControl);
                        break;
                    case TvWindowControllerMode.Floating:
                        // the floating window hands m_TransportControl back
                        m_TransportControlWindow.Content = null;
                        m_TransportControlWindow.Close();
                        m_TransportControlWindow = null;
                        break;
                    default:
                        break;
                }
            }

            m_CurrentControllerMode = mode;

            switch (m_CurrentControllerMode)
            {
                case TvWindowControllerMode.Docked:
                    // this cannot be set as m_TransportControl must be added to m_Root.Children in the right order
                    // (which does not match the visible order) here
                    m_TransportControl.TransportControlUsage = TransportControlUsage.Window;
                    m_TransportControl.Margin = new Thickness(0);
                    m_TransportControl.SetValue(WPFCore.Window.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                    m_TransportControl.SetValue(WPFCore.Window.VerticalAlignmentProperty, VerticalAlignment.Bottom);
                    m_TransportControl.Visibility = Visibility.Visible;
                    Grid.SetRow(m_TransportControl, 2);
                    // Docked: visible, no margin, stretched along the bottom of grid row 2.
                    m_Root.Children.Insert(0, m_TransportControl);
                    break;
                case TvWindowControllerMode.Overlay:
                    m_TransportControl.TransportControlUsage = TransportControlUsage.Overlay;
                    // setup transport controller layout
                    m_TransportControl.Margin = new Thickness(10);
                    m_TransportControl.SetValue(WPFCore.Window.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                    m_TransportControl.SetValue(WPFCore.Window.VerticalAlignmentProperty, VerticalAlignment.Bottom);
                    Grid.SetRow(m_TransportControl, 2);
                    // Overlay: a margin of 10 and a Z index of 1, so the controller sits above the
                    // video in the same row; it starts hidden until the mouse moves.
                    Panel.SetZIndex(m_TransportControl, 1);
                    m_Root.Children.Insert(0, m_TransportControl);
                    HideTransportController();
                    break;
                case TvWindowControllerMode.Floating:
                    m_TransportControl.TransportControlUsage = TransportControlUsage.Floating;
                    m_TransportControl.Margin = new Thickness(0);
                    m_TransportControl.Visibility = Visibility.Visible;
                    // A new owned window is created each time Floating mode is entered; it starts
                    // hidden and appears on the next mouse move.
                    m_TransportControlWindow = new TransportControlWindow();
                    m_TransportControlWindow.Owner = this;
                    // the floating window is not below this one: its buttons' commands reach this window's bindings
                    m_TransportControlWindow.CommandBindings.AddRange(CommandBindings);
                    m_TransportControlWindow.Content = m_TransportControl;
                    HideTransportController();
                    break;
                default:
                    break;
            }

            // re-trigger the auto-hide 
            RetriggerTransportControllerAutoHide();

            // resizeBehavior may need an update
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (WELTETIX.WPFCore.MethodNoParam)delegate() { base.UpdateWindowSize(); });
        }

        void RetriggerTransportControllerAutoHide()
        {
            // Stopping and starting restarts the countdown from the full interval; with a 3-second
            // interval, a mouse move at 2 seconds pushes hiding out to 5 seconds.
            if (m_IsTransportControllerAutoHide && m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Stop();
                m_TransportControllerTimer.Start();
            }
        }

        void ShowTransportController()
        {
            m_IsTransportControllerHidden = false;

            // check window state
            if (this.WindowState == WindowState.Maximized)
            {
                m_CaptionFullscreen.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
            }
            else
            {
                m_CaptionFullscreen.Visibility = Visibility.Collapsed;
            }

            // depending on mode handle differently
            if (m_CurrentControllerMode == null)
            {
                return;
            }
            switch (m_CurrentControllerMode)
            {
                case TvWindowControllerMode.Docked:
                    // In Docked mode the controller is only toggled while maximized; in a normal
                    // window it stays visible.
                    if (this.WindowState == WindowState.Maximized)
                    {
                        m_TransportControl.Visibility = Visibility.Visible;
                    }
                    break;
                case TvWindowControllerMode.Overlay:
                    // In Overlay mode the controller is not shown while the window is too small.
                    if (!IsTooSmall)
                    {
                        m_TransportControl.Visibility = Visibility.Visible;
                    }
                    break;
                case TvWindowControllerMode.Floating:
                    if (m_TransportControlWindow != null)
                    {
                        m_TransportControlWindow.Show();
                    }
                    break;
            }
        }

        void HideTransportController()
        {
            m_IsTransportControllerHidden = true;

            m_CaptionFullscreen.Visibility = Visibility.Collapsed;

            // depending on mode handle differently
            if (m_CurrentControllerMode != null)
            {
                switch (m_CurrentControllerMode)
                {
                    case TvWindowControllerMode.Docked:
                        if (this.WindowState == WindowState.Maximized)
                        {
                            m_TransportControl.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case TvWindowControllerMode.Overlay:
                        m_TransportControl.Visibility = Visibility.Collapsed;
                        break;
                    case TvWindowControllerMode.Floating:
                        if (m_TransportControlWindow != null)
                        {
                            m_TransportControlWindow.Hide();
                        }
                        break;
                }
            }
            // While maximized with the mouse over the window, the cursor is hidden too.
            // ShowTransportController, OnDeactivated and OnStateChanged clear this override.
            if (this.WindowState == WindowState.Maximized && IsMouseOver)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
            }
        }

        void ShowOsd(UIElement element)
        {
            // In a too-small window no OSD element is shown.
            if (IsTooSmall)
            {
                return;
            }
            // Only one OSD element shows at a time: the others are hidden first, then the timer
            // restarts so the new one gets the full display time.
            HideOsd();
            element.Visibility = Visibility.Visible;
            if (m_OsdTimer != null)
            {
                m_OsdTimer.Stop();
                m_OsdTimer.Start();
            }
        }

        void HideOsd()
        {
            if (IsTooSmall)
            {
                // In a too-small window the channel info is reset to Normal so that it collapses
                // below.
                m_OsdChannelInfo.OsdChannelInfoMode = OsdChannelInfoMode.Normal;
            }
            // An extended channel-info OSD survives timer ticks and stays until the channel-info
            // command cycles it off. The muted indicator is not touched here.
            if (!m_OsdChannelInfo.IsExtended)
            {
                m_OsdChannelInfo.Visibility = Visibility.Collapsed;
            }
            m_OsdInputInfo.Visibility = Visibility.Collapsed;
            m_OsdVolumeInfo.Visibility = Visibility.Collapsed;
        }

        void HandleOsdVolume()
        {
            if (m_OsdVolumeInfo != null)
            {
                // The OSD is bound to the player that is current at the time it is shown.
                m_OsdVolumeInfo.DataContext = MainMediaPlayer;
            }

            ShowOsd(m_OsdVolumeInfo);
        }

        void HandleOsdVolumeMute()
        {
            if (MainMediaPlayer != null)
            {
                if (MainMediaPlayer.IsMuted)
                {
                    // The muted indicator is not on a timer; it stays until the player reports
                    // unmuted.
                    m_OsdVolumeMutedInfo.Visibility = Visibility.Visible;
                    // hide the OsdVolumeInfo
                    m_OsdVolumeInfo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_OsdVolumeMutedInfo.Visibility = Visibility.Collapsed;
                    HandleOsdVolume();
                }
            }
        }

        void HandleOsdChannelInfo()
        {
            if (m_OsdChannelInfo != null)
            {
                m_OsdChannelInfo.DataContext = MainMediaPlayer;
            }

            ShowOsd(m_OsdChannelInfo);
        }

        void HandleOsdInputInfo()
        {
            if (m_OsdInputInfo != null)
            {
                m_OsdInputInfo.DataContext = m_InputCommandHandler;
            }

            // The input OSD is suppressed while a recording runs.
            if (!m_TransportControl.IsRecording)
            {
                ShowOsd(m_OsdInputInfo);
            }
        }

        void OnTeletextWindowClosed(Object sender, EventArgs e)
        {
            m_TeletextWindow.Closed += new EventHandler(OnTeletextWindowClosed);
            // Clearing the field lets the next CmdShowTeletext create a new teletext window.
            m_TeletextWindow = null;
        }
        #endregion
    }
}
