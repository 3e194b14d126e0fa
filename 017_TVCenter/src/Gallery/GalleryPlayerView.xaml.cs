/*
 * Plays a gallery item's media in a DirectShow-based player and shows a transport control bar and
 * window caption while the mouse moves over the view, hiding them again after a delay taken from
 * the settings. When loaded it registers commands and key gestures, creates the hide timer, builds
 * the player and the TransportControlModel that becomes the DataContext, starts playback if an
 * item is already set, and builds the context menu; unloading stops and releases these. Each
 * change of video or audio format is mapped to licensing features and checked. Overlay, caption
 * and cursor visibility all follow from IsFullscreen and the private controller-visibility flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WELTETIX.WPFCore;
using System.Collections.Generic;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Licensing;
using System.Windows.Interop;
using WELTETIX.WPFCoreMedia;
using KeyGesture = WELTETIX.WPFCore.KeyGesture;
using Window = System.Windows.Window;

namespace TvApp.Gallery
{
    public partial class GalleryPlayerView : UserControl
    {
        #region Instance Variables

        /// <summary>
        /// Item whose MediaPath is played; it may be set before load, in which case OnLoaded starts
        /// playback.
        /// </summary>
        private GalleryItem m_GalleryItem;
        /// <summary>
        /// Set between OnLoaded and OnUnloaded; the mouse and wheel handlers send mute and volume
        /// commands through it.
        /// </summary>
        private TransportControlModel m_TCModel;
        /// <summary>
        /// A new player is created on each load and disposed on unload, so it is null outside that
        /// span, which GalleryItem and OnFeaturesChanged check.
        /// </summary>
        private PlayerDShow m_Player;
        /// <summary>
        /// One-shot hide timer: each tick stops it and hides the controller. It exists only when
        /// App.Current was available at load, so every use checks for null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_TransportControllerTimer;
        /// <summary>
        /// Backing field for IsTransportControllerVisible; write it only through that property so
        /// the cursor, caption and overlay updates run.
        /// </summary>
        private bool m_IsTransportControllerVisible;

        #endregion

        #region Object Creation

        public GalleryPlayerView()
        {
            InitializeComponent();

            // Both flags are false here, so the caption and the overlay start collapsed before the
            // first load.
            UpdateCaptionVisiblity();
            UpdateTransportControllerVisiblity();

            // Setup and teardown run on Loaded and Unloaded rather than here, so a view that is
            // reloaded gets a fresh player and timer.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region IsFullscreen

        /// <summary>
        /// Defaults to false; a change refreshes the caption and cursor through
        /// OnIsFullscreenChanged.
        /// </summary>
        public static readonly DependencyProperty IsFullscreenProperty =
            DependencyProperty.Register("IsFullscreen", typeof(bool), typeof(GalleryPlayerView),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsFullscreenChanged)));

        /// <summary>
        /// The overlay's own visibility does not depend on fullscreen, so only the caption and
        /// cursor are refreshed.
        /// </summary>
        private static void OnIsFullscreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GalleryPlayerView galleryPlayerView = (GalleryPlayerView)d;
            galleryPlayerView.UpdateCaptionVisiblity();
            galleryPlayerView.UpdateCursor();
        }

        public bool IsFullscreen
        {
            get { return (bool)GetValue(IsFullscreenProperty); }
            set { SetValue(IsFullscreenProperty, value); }
        }

        /// <summary>
        /// Once the player exists, assigning an item restarts playback: stop, swap the source, run.
        /// Before load only the field is stored.
        /// </summary>
        public GalleryItem GalleryItem
        {
            get
            {
                return m_GalleryItem;
            }

            set
            {
                m_GalleryItem = value;

                if (m_Player != null)
                {
                    m_Player.Stop();
                    m_Player.Source = m_GalleryItem.MediaPath;
                    m_Player.Run();
                }
            }
        }

        /// <summary>
        /// Null before the first load and after unload.
        /// </summary>
        public IMediaPlayer MediaPlayer
        {
            get
            {
                return m_Player;
            }
        }

        #endregion

        #region UIElement Member Overrides

        /// <summary>
        /// Shows the controller and starts the countdown, so it hides after the interval unless the
        /// mouse keeps moving.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            IsTransportControllerVisible = true;

            if (m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Start();
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Hides at once and clears the cursor override, so a cursor hidden in fullscreen is
        /// restored outside the view.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Stop();
            }

            IsTransportControllerVisible = false;

            Mouse.OverrideCursor = null;

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Each move restarts the countdown. While the pointer is over the overlay the timer stays
        /// stopped, so the controls remain visible while they are being used; for example, a mouse
        /// resting on the overlay never lets them hide until it moves off the overlay or leaves the
        /// view.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            IsTransportControllerVisible = true;

            if (m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Stop();

                if (m_TransportControlOverlay == null || !m_TransportControlOverlay.IsMouseOver)
                {
                    m_TransportControllerTimer.Start();
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            #region Toggle Mute

            // A middle-button press toggles mute through the model; Handled takes whatever the
            // model reports and base handling is skipped. Other buttons go to base.
            if (e.ChangedButton == MouseButton.Middle && e.MiddleButton == MouseButtonState.Pressed)
            {
                RoutedCommand command = TransportControlModel.CmdToggleMute;
                bool handled;

                if (m_TCModel.CanExecuteCommand(command, null, out handled))
                {
                    m_TCModel.ExecuteCommand(command, null, ref handled);
                }

                e.Handled = handled;
                return;
            }

            #endregion

            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            #region Adjust Volume

            // Only acts with no modifier keys held: a negative delta lowers the volume and any
            // other delta, zero included, raises it. With modifiers held the event is left
            // untouched.
            if (Keyboard.Modifiers == 0)
            {
                RoutedCommand command = e.Delta < 0 ? TransportControlModel.CmdVolumeDown : TransportControlModel.CmdVolumeUp;
                bool handled;

                if (m_TCModel.CanExecuteCommand(command, null, out handled))
                {
                    m_TCModel.ExecuteCommand(command, null, ref handled);
                }

                e.Handled = handled;
                return;
            }

            #endregion
        }

        #endregion

        #region Private Properties

        private bool IsTransportControllerVisible
        {
            get
            {
                return m_IsTransportControllerVisible;
            }

            set
            {
                // Runs the three updates only on a real change, so repeated mouse moves and ticks
                // do not reapply the cursor each time.
                if (m_IsTransportControllerVisible != value)
                {
                    m_IsTransportControllerVisible = value;

                    UpdateCursor();
                    UpdateCaptionVisiblity();
                    UpdateTransportControllerVisiblity();
                }
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// This is called when control has been loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // set up command bindings

            CommandBindingCollection commandBindings = CommandBindings;

            commandBindings.Add(new CommandBinding(Commands.CmdToggleFullscreen, Commands.ExecuteToggleFullscreen, Commands.CanExecuteFullscreen));

            ContextMenuHelper.AddBindings(commandBindings);

            // setup input gestures

            Focusable = true;

            // Focus is enabled before the gestures are added so key presses can reach these
            // bindings.
            InputBindingCollection inputBindings = InputBindings;

            inputBindings.Add(new InputBinding(TransportControlModel.CmdTogglePlayPause, new KeyGesture(Key.Space)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdTogglePlayPause, new KeyGesture(Key.MediaPlayPause)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdStop, new KeyGesture(Key.Space, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdStop, new KeyGesture(Key.MediaStop)));

            // Page Down (Key.Next) steps backward and Page Up (Key.Prior) steps forward.
            inputBindings.Add(new InputBinding(TransportControlModel.CmdStepBackward, new KeyGesture(Key.Next)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdStepForward, new KeyGesture(Key.Prior)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdJumpToStart, new KeyGesture(Key.Home)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdJumpToEnd, new KeyGesture(Key.End)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdVolumeDown, new KeyGesture(Key.OemMinus)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdVolumeDown, new KeyGesture(Key.Subtract)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdVolumeUp, new KeyGesture(Key.OemPlus)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdVolumeUp, new KeyGesture(Key.Add)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdToggleMute, new KeyGesture(Key.M)));

            // Alt+A cycles audio streams, while plain A, bound on the video view below, cycles the
            // display mode.
            inputBindings.Add(new InputBinding(TransportControlModel.CmdIterateAudio, new KeyGesture(Key.A, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(TransportControlModel.CmdIterateSubtitle, new KeyGesture(Key.T, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(WPFPlayerWindow.CmdSetNativeVideoSize, new KeyGesture(Key.N, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(Commands.CmdToggleFullscreen, new KeyGesture(Key.Return, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(Commands.CmdToggleFullscreen, new KeyGesture(Key.F)));

            // video view specific input gestures

            inputBindings = m_VideoView.InputBindings;

            inputBindings.Add(new InputBinding(WPFVideoView.CmdIterateDisplayMode, new KeyGesture(Key.A)));

            inputBindings.Add(new InputBinding(WPFVideoView.CmdZoomIn, new KeyGesture(Key.Right, ModifierKeys.Alt)));

            inputBindings.Add(new InputBinding(WPFVideoView.CmdZoomOut, new KeyGesture(Key.Left, ModifierKeys.Alt)));

            // create timers

            App app = App.Current;

            // The timer interval comes from the settings; later changes to it arrive through
            // OnSettingsBagPropertyChanged.
            if (app != null)
            {
                if (m_TransportControllerTimer == null)
                {
                    m_TransportControllerTimer = new System.Windows.Threading.DispatcherTimer();
                    m_TransportControllerTimer.Interval = app.SettingsBag.TvWindowTCDisplayTimeSpan;
                    m_TransportControllerTimer.Tick += new EventHandler(OnTransportControllerTimerTick);
                }

                app.SettingsBag.PropertyChanged += OnSettingsBagPropertyChanged;
            }

            // create player

            try
            {
                // The renderer mode is applied to the video view before the player is created and
                // given that view.
                m_VideoView.VideoRendererMode = app.SettingsBag.VideoRendererMode;

                m_Player = new PlayerDShow();
                m_Player.Initialize(app.SettingsBag.Settings);
                m_Player.UseTBoneForPlayback = true;
                m_Player.VideoView = m_VideoView;

                // Unloading nulls the model, so it is normally recreated here and made the
                // DataContext.
                if (m_TCModel == null)
                {
                    m_TCModel = new TransportControlModel();
                    DataContext = m_TCModel;
                }

                m_TCModel.MediaPlayer = m_Player;

                // Format changes reported by the player drive the license check in
                // OnPlayer_PropertyChanged.
                m_Player.PropertyChanged += OnPlayer_PropertyChanged;

                PvrPlayerInformation.SelectPreferredAudioStream(m_Player, App.Current.SettingsBag.PreferredAudioLanguage,
                    App.Current.SettingsBag.PreferredAudioFormat);

                // An item set before load starts here; after load the GalleryItem setter starts it
                // instead.
                if (m_GalleryItem != null)
                {
                    m_Player.Source = m_GalleryItem.MediaPath;
                    m_Player.Run();
                }

                BuildContextMenu();
            }
            catch (Exception ex)
            {
                // A failure during player setup is only traced; the view stays loaded, and
                // m_Player may already hold the instance created before the failure.
                WELTETIX.QUASL.PTrace.DERR(ex.ToString());
            }


            LicensingManager.Global.FeaturesChanged += OnFeaturesChanged;
        }

        /// <summary>
        /// This is called when control needs to be unloaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The cursor override is cleared at both the start and the end of teardown.
            Mouse.OverrideCursor = null;

            LicensingManager.Global.FeaturesChanged -= OnFeaturesChanged;

            App app = App.Current;

            if (app != null)
            {
                app.SettingsBag.PropertyChanged -= OnSettingsBagPropertyChanged;
            }

            // Stopping and dropping the timer keeps a pending tick from firing after unload.
            if (m_TransportControllerTimer != null)
            {
                m_TransportControllerTimer.Stop();
                m_TransportControllerTimer = null;
            }

            if (m_TCModel != null)
            {
                // The player is detached from the model before being stopped, detached from the
                // view and disposed.
                m_TCModel.MediaPlayer = null;

                m_TCModel = null;
            }

            if (m_Player != null)
            {
                m_Player.Stop();
                m_Player.VideoView = null;
                m_Player.Dispose();

                m_Player = null;
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// This is called when the value of a player's properties has changed.
        /// </summary>
        private void OnPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Builds the required features from the current formats on either change. For example,
            // AVC video with AAC audio needs DecodingAVC and AudioHEAAC; HD MPEG-2 video with
            // MPEG1L3 audio needs DecodingHD once, because the Contains check prevents a second
            // entry.
            if (e.PropertyName == "CurrentVideoInformation" || e.PropertyName == "CurrentAudioInformation")
            {
                WELTETIX.QUASL.PTrace.D1("Video: {0}, Audio: {1}", m_Player.CurrentVideoInformation.Format, m_Player.CurrentAudioInformation.Format);

                List<Features> requiredFeatures = new List<Features>();

                switch (m_Player.CurrentVideoInformation.Format)
                {
                    case PreviewFormat.MPEG2VideoHD:

                        requiredFeatures.Add(Features.DecodingHD);

                        break;

                    case PreviewFormat.MPEG4P10AVC:

                        requiredFeatures.Add(Features.DecodingAVC);

                        break;
                }

                switch (m_Player.CurrentAudioInformation.Format)
                {
                    case AudioFormat.MPEG1L3:

                        if (!requiredFeatures.Contains(Features.DecodingHD))
                        {
                            requiredFeatures.Add(Features.DecodingHD);
                        }

                        break;

                    case AudioFormat.MPEG1L2:

                        requiredFeatures.Add(Features.AudioLOAS);

                        break;

                    case AudioFormat.AAC:

                        requiredFeatures.Add(Features.AudioHEAAC);

                        break;
                }

                // Formats not listed in either switch add nothing, so the list passed here may be
                // empty.
                LicenseHandler.Global.CheckForAllFeaturesActivatedWithUI(requiredFeatures, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// This is called when the value of the SettingsBag's properties has changed.
        /// </summary>
        private void OnSettingsBagPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender is cast directly, so this handler expects to be subscribed only to a
            // SettingsBag.
            SettingsBag settingsBag = (SettingsBag)sender;

            switch (e.PropertyName)
            {
                case "TvWindowResizeBehavior":
                    WPFPlayerWindow playerWindow = Window.GetWindow(this) as WPFPlayerWindow;

                    if (playerWindow != null)
                    {
                        // The value is read from App.Current's settings rather than from the
                        // sender.
                        playerWindow.ResizeBehavior = App.Current.SettingsBag.TvWindowResizeBehavior;
                    }

                    break;

                case "TvWindowTCDisplayTimeSpan":
                    if (m_TransportControllerTimer != null)
                    {
                        // The timer can be null when App.Current was unavailable at load.
                        m_TransportControllerTimer.Interval = settingsBag.TvWindowTCDisplayTimeSpan;
                    }
                    break;
            }
        }

        /// <summary>
        /// This is called when new features are supported.
        /// </summary>
        protected virtual void OnFeaturesChanged(object sender, EventArgs e)
        {
            // Runs on every license feature change while a player exists.
            if (m_Player != null)
            {
                m_Player.ReallocatePlayer(0);
            }
        }

        /// <summary>
        /// This is called when a tick event occurred.
        /// </summary>
        private void OnTransportControllerTimerTick(object sender, EventArgs e)
        {
            // reset timer and control visibility

            m_TransportControllerTimer.Stop();

            // The tick stops the timer first, so it fires once per start.
            IsTransportControllerVisible = false;
        }

        #endregion

        #region Internal Methods

        private void UpdateCaptionVisiblity()
        {
            if (m_WindowCaption != null)
            {
                // The caption shows only in fullscreen while the controller is visible.
                m_WindowCaption.Visibility = IsFullscreen && IsTransportControllerVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void UpdateTransportControllerVisiblity()
        {
            if (m_TransportControlOverlay != null)
            {
                m_TransportControlOverlay.Visibility = IsTransportControllerVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void UpdateCursor()
        {
            // The cursor is hidden only in fullscreen with the controller hidden; null restores
            // the normal cursor.
            Mouse.OverrideCursor = IsFullscreen && !IsTransportControllerVisible ? Cursors.None : null;
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Builds a new menu and replaces ContextMenu, so each load installs a fresh one.
        /// </summary>
        private void BuildContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            ItemCollection items = contextMenu.Items;

            items.Add(ContextMenuHelper.BuildMenuWindowAspectRatio(ContextMenuHelper.CmdSetWindowAspectRatio));

            items.Add(ContextMenuHelper.BuildMenuDisplayMode(WPFVideoView.CmdSetDisplayMode, m_VideoView));

            items.Add(new Separator());

            items.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Settings", MasterControl.CmdShowSettings));

            items.Add(new Separator());

            items.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Help", MasterControl.CmdShowHelp));
            items.Add(ContextMenuHelper.BuildMenuItem("TvMenu.HelpAbout", MasterControl.CmdShowAbout));
            items.Add(ContextMenuHelper.BuildMenuItem("TvMenu.Exit", MasterControl.CmdExitAppUI));

            ContextMenu = contextMenu;
        }

        #endregion
    }
}
