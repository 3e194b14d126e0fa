/*
 * Hosts a native video window inside a WPF panel and keeps its source (zoom) and destination
 * rectangles matched to the chosen display mode, the zoom factor and the panel size. Video size
 * and aspect ratio come from a lazily created video renderer or, failing that, from the attached
 * media player's current video information. UpdateVideoParams is the central step: it derives both
 * rectangles and pushes any changes to whichever sink is attached, which is an ActiveX-hosted
 * window, a DirectShow video window or the renderer. Arrange passes, player property changes,
 * graph events, commands, mouse input, touch gestures and an optional one-second idle timer all
 * funnel into that method. The rectangles are only pushed once the control is loaded.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using WELTETIX.WPFCore;
using WELTETIX.WPFCore.MultiTouch;
using WELTETIX.QUASL;
using WELTETIX.Misc.ActiveX;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;

using Rectangle = System.Drawing.Rectangle;

namespace WELTETIX.WPFCoreMedia {
  /// <summary>
  /// The WPF video view control.
  /// </summary>
  /// <remarks>
  /// <para>Display video and manage the different displaying modi like displaying in its original apsect ratio, in fillscreen apsect ratio and so on. Video zooming also is managed by this control. This control supports two operation schemes:
  /// <list type="bullet">
  /// <item><description>Attaching a IMediaPlayer object for controlling a play session.</description></item>
  /// <item><description>Attaching an arbitrary component which exports an ActiveX object. Since the common WPF hosting implementation is not used, some systems with D3D hardware acceleration might not support some modes.</description></item>
  /// </list>
  /// </para>
  /// </remarks>
  public class WPFVideoView : Panel, IVideoView, INotifyPropertyChanged
  {
    #region Constants
    /// <summary>
    /// Zoom is clamped to the range 1.0 to 8.0 by the Zoom setter and by the gesture handler.
    /// </summary>
    private const double c_ZoomMin = 1.0;
    /// <summary>
    /// The default zoom crops slightly: a 720 pixel wide source shows 720 / 1.05, about 686 pixels.
    /// </summary>
    private const double c_ZoomDefault = 1.05;
    private const double c_ZoomMax = 8.0;
    /// <summary>
    /// Zoom commands use the small step at or below zoom 3 and the large step above it, so 1.05
    /// goes to 1.10 but 3.2 goes to 3.5.
    /// </summary>
    private const double c_ZoomStepSmall = 0.05;
    private const double c_ZoomStepLarge = 0.3;
    /// <summary>
    /// Threshold for gesture zoom: below it pinch factors are damped by half, at or above it they
    /// apply in full.
    /// </summary>
    private const double c_ZoomStepValue = 3.0;
    #endregion

    #region Commands
    /// <summary>
    /// Created in the static constructor and bound to handlers on each Loaded event.
    /// </summary>
    public static RoutedCommand CmdIterateDisplayMode;
    public static RoutedCommand CmdSetDisplayMode;
    public static RoutedCommand CmdZoomIn;
    public static RoutedCommand CmdZoomOut;
    public static RoutedCommand CmdZoomReset;
    #endregion

    #region Private Members
    /// <summary>
    /// Subscribed to for PropertyChanged and, for DirectShow players, GraphNotify while attached.
    /// </summary>
    private IMediaPlayer m_MediaPlayer;
    /// <summary>
    /// Either an IVideoWindow or an IPvrVideoWindow; other objects are stored but not wired up.
    /// </summary>
    private object m_PlayerVideoWindow;
    /// <summary>
    /// Created on first access of VideoRenderer, disposed and cleared on Unloaded.
    /// </summary>
    private IVideoRenderer m_VideoRenderer;
    /// <summary>
    /// The child that owns the native window handle; ArrangeOverride positions it at the
    /// destination rectangle.
    /// </summary>
    private WPFVideoHost m_VideoHost;
    /// <summary>
    /// Taken from an IPvrVideoWindow and attached to the host handle whenever both exist.
    /// </summary>
    private NativeAxHost m_AxHost;
    private DisplayMode m_DisplayMode;
    /// <summary>
    /// Centre of the visible part of the video in source-pixel coordinates; panning moves it and
    /// UpdateVideoParams keeps it inside the range that leaves the zoom rectangle within the
    /// source.
    /// </summary>
    private Point m_ZoomCenter;
    private bool m_IsZoomDrag;
    /// <summary>
    /// Last pointer position in panel coordinates, used to turn pointer motion into incremental
    /// pans.
    /// </summary>
    private Point m_ZoomDragStart;
    /// <summary>
    /// Zoom at the start of a pinch gesture; every later gesture step scales from this value, not
    /// from the current zoom.
    /// </summary>
    private double m_InitialZoom;
    private DispatcherTimer m_VideoParamUpdateTimer;
    /// <summary>
    /// When false, no timer is created and VideoUpdateTimerEnable does nothing.
    /// </summary>
    private bool m_IsUpdateTimerEnabled;
    private VideoRendererMode m_VideoRendererMode = VideoRendererMode.DsVmr9;
    /// <summary>
    /// Cached rectangles: a push to the sink only happens when a freshly computed value differs
    /// from these.
    /// </summary>
    private Rect m_ZoomRect = Rect.Empty;
    private Rect m_SourceRect = Rect.Empty;
    private Rect m_DestRect = Rect.Empty;
    /// <summary>
    /// Set by ArrangeOverride; UpdateVideoParams sizes the destination rectangle from it.
    /// </summary>
    private Size m_ViewSize = Size.Empty;
    private System.Drawing.Size m_VideoSize = System.Drawing.Size.Empty;
    /// <summary>
    /// Aspect ratio the current display mode actually applies, not necessarily the source's own
    /// ratio.
    /// </summary>
    private Fraction m_ViewAspectRatio = Fraction.Empty;
    private double m_Zoom = c_ZoomDefault;
    #endregion

    #region Events
    /// <summary>
    /// Is raised when the final size of the video has changed.
    /// </summary>
    public event EventHandler FinalVideoSizeChanged;

    /// <summary>
    /// Is raised when a property has changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Constructors
    //==========================================================================
    /// <summary>
    /// Initializes the static members of the WPFVideoView class.
    /// </summary>
    static WPFVideoView()
    {
      // Commands are shared by all instances; the gesture class handlers below forward to the
      // instance that raised the event.
      CmdIterateDisplayMode = new RoutedCommand();
      CmdSetDisplayMode = new RoutedCommand();
      CmdZoomIn = new RoutedCommand();
      CmdZoomOut = new RoutedCommand();
      CmdZoomReset = new RoutedCommand();
      // Class handlers run for every instance, so gestures need no per-instance subscription.
      EventManager.RegisterClassHandler(typeof(WPFVideoView), MultiTouchManager.GestureTwoFingerTapEvent, new GestureTwoFingerTapEventHandler(OnGestureTwoFingerTap));
      EventManager.RegisterClassHandler(typeof(WPFVideoView), MultiTouchManager.GestureZoomEvent, new GestureZoomEventHandler(OnGestureZoom));
      EventManager.RegisterClassHandler(typeof(WPFVideoView), MultiTouchManager.GesturePanEvent, new GesturePanEventHandler(OnGesturePan));
    }

    //==========================================================================
    /// <summary>
    /// Initializes a new instance of the WPFVideoView class.
    /// </summary>
    public WPFVideoView()
    {
      // A non-null background makes the whole panel rect hit-testable, so mouse and gesture input
      // reach it even where no video is drawn.
      this.Background = Brushes.Transparent;
      this.IsHitTestVisible = true;
      this.Focusable = true;
      this.Loaded += new RoutedEventHandler(OnLoaded);
      this.Unloaded += new RoutedEventHandler(OnUnloaded);
      // The host is created up front so its Handle can be given to the renderer and to player
      // windows.
      m_VideoHost = new WPFVideoHost();
      Children.Add(m_VideoHost);
    }
    #endregion
    #region Public Members

    //========================================================================
    /// <summary>
    /// Sets the video renderer mode.
    /// </summary>
    public VideoRendererMode VideoRendererMode
    {
      get { return m_VideoRendererMode; }
      set { m_VideoRendererMode = value; }
    }

    //========================================================================
    /// <summary>
    /// Retrieves the video renderer object.
    /// </summary>
    public IVideoRenderer VideoRenderer
    {
      get
      {
        if (m_VideoRenderer == null)
        {
          This.Module.D1("VideoRendererMode={0}", VideoRendererMode);
          // The renderer is built lazily with whatever mode is set at first access, so
          // VideoRendererMode must be set before this getter is first read; later changes have no
          // effect until Unloaded clears the renderer.
          m_VideoRenderer = WELTETIX.Misc.Media.VideoRenderer.Create (VideoRendererMode);
          // The renderer draws into the host window, and the host keeps a reference back to it.
          m_VideoRenderer.SetVideoWindow (m_VideoHost.Handle);
          m_VideoHost.SetVideoRenderer (m_VideoRenderer);
        }
        return m_VideoRenderer;
      }
    }

    //========================================================================
    /// <summary>
    /// Gets/Sets the currently used Media Player.
    /// </summary>
    public IMediaPlayer MediaPlayer
    {
      get { return m_MediaPlayer; }
      set
      {
        // Detach from the old player first so it no longer drives this view, then attach and
        // refresh state for the new one.
        if (m_MediaPlayer != value)
        {
          if (m_MediaPlayer != null)
          {
            IMediaPlayerDShow dshowMediaPlayer = m_MediaPlayer as IMediaPlayerDShow;
            if (dshowMediaPlayer != null)
              dshowMediaPlayer.GraphNotify -= OnGraphNotify;
            m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
            UpdateTimerStop ();
          }
          // The stored player window is released and set up again, so it is rebound around the
          // player switch.
          ReleasePlayerVideoView (m_PlayerVideoWindow);
          m_MediaPlayer = value;
          SetupPlayerVideoView (m_PlayerVideoWindow);
          if (m_MediaPlayer != null)
          {
            IMediaPlayerDShow dshowMediaPlayer = m_MediaPlayer as IMediaPlayerDShow;
            if (dshowMediaPlayer != null)
              dshowMediaPlayer.GraphNotify += OnGraphNotify;
            m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
            // Starts or stops the idle timer according to whether the new player is running.
            UpdateMediaPlayerWorkState ();
            // Clears cached rectangles so the next UpdateVideoParams pushes them to the sink even
            // if unchanged.
            InternalForceUpdateRects ();
            UpdateTimerStart ();
          }
        }
      }
    }

    //==========================================================================
    /// <summary>
    /// Gets/Sets the rendering display mode.
    /// </summary>
    public DisplayMode DisplayMode
    {
      get { return m_DisplayMode; }
      set
      {
        // Changing mode recomputes both rectangles at once and notifies listeners.
        if (m_DisplayMode != value)
        {
          m_DisplayMode = value;
          UpdateVideoParams();
          OnPropertyChanged ("DisplayMode");
        }
      }
    }

    //==========================================================================
    /// <summary>
    /// Gets the apsectratio of the view.
    /// </summary>
    public Fraction ViewAspectRatio
    {
      get { return m_ViewAspectRatio; }
    }

    //==========================================================================
    /// <summary>
    /// Gets/Sets the zooming factor.
    /// </summary>
    public double Zoom
    {
      get { return m_Zoom; }
      set
      {
        // Equality is checked against the raw value before clamping, so setting 9 stores 8 and
        // recomputes; setting 9 again recomputes once more since 9 still differs from 8.
        if (m_Zoom != value)
        {
          m_Zoom = Math.Min (c_ZoomMax, Math.Max (c_ZoomMin, value));
          UpdateVideoParams();
        }
      }
    }

    //==========================================================================
    /// <summary>
    /// Gets the currently used dest rectangle.
    /// </summary>
    public Rect DestRect
    {
      get { return m_DestRect; }
    }

    //==========================================================================
    /// <summary>
    /// Gets the currently used zoom rectangle.
    /// </summary>
    public Rect ZoomRect
    {
      get { return m_ZoomRect; }
    }

    //==========================================================================
    /// <summary>
    /// Gets the final size of the video within this control.
    /// </summary>
    /// <param name="width">serves as a hint, works only if width or height are given</param>
    /// <param name="height">serves as a hint, works only if width or height are given</param>
    /// <returns></returns>
    public System.Drawing.Size GetFinalVideoSize (int width, int height)
    {
      // Returns Size.Empty until a player is attached and UpdateVideoParams has set a non-zero
      // view aspect ratio.
      if (m_MediaPlayer == null)
        return System.Drawing.Size.Empty;
      if (m_ViewAspectRatio.Ratio == 0.0)
        return System.Drawing.Size.Empty;

      IVideoInformation videoInformation = m_MediaPlayer.CurrentVideoInformation;
      if (videoInformation == null)
        return System.Drawing.Size.Empty;
      // With both hints zero, the native video size is returned without aspect correction.
      System.Drawing.Size size = videoInformation.Size;
      if (width != 0 || height != 0)
      {
        // Only height given: width follows the view ratio, so height 720 at 16:9 gives width 1280.
        if (width == 0)
        {
          size.Width = (int)(height * m_ViewAspectRatio.Ratio);
          size.Height = height;
        }
        else
        {
          // Width takes priority when both hints are given; width 1280 at 16:9 gives height 720
          // and the height hint is ignored.
          size.Width = width;
          size.Height = (int)(width / m_ViewAspectRatio.Ratio);
        }
      }
      return size;
    }

    /// <summary>
    /// Sets whether the internal update timer shall be enabled or not.
    /// </summary>
    public bool EnableUpdateTimer
    {
      // Toggling stops and discards any timer, then creates a new one if enabled; the new timer
      // does not tick until VideoUpdateTimerEnable enables it.
      get { return m_IsUpdateTimerEnabled; }
      set
      {
        if (m_IsUpdateTimerEnabled != value)
        {
          m_IsUpdateTimerEnabled = value;
          UpdateTimerStop();
          UpdateTimerStart();
        }
      }
    }

    //==========================================================================
    /// <summary>
    /// Raises the PropertyChanged event.
    /// </summary>
    protected virtual void OnPropertyChanged (string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
    }

    //==========================================================================
    /// <summary>
    /// Raises the FinalVideoSizeChanged event.
    /// </summary>
    protected virtual void OnFinalVideoSizeChanged ()
    {
      if (FinalVideoSizeChanged != null)
        FinalVideoSizeChanged (this, EventArgs.Empty);
    }


    //==========================================================================
    private void OnLoaded (object sender, RoutedEventArgs e)
    {
      // The host window handle may not be usable before load, so an AxHost set up earlier is
      // attached here.
      if (m_AxHost != null &&
          m_VideoHost != null)
      {
        This.Module.D1 ("AxHost.Attach (0x{0:x})", m_VideoHost.Handle);
        m_AxHost.Attach (m_VideoHost.Handle);
      }
      // Command bindings are added on each Loaded event.
      CommandBindingCollection commandBindings = this.CommandBindings;
      commandBindings.Add (new CommandBinding (CmdIterateDisplayMode, ExecuteIterateDisplayMode));
      commandBindings.Add (new CommandBinding (CmdSetDisplayMode, ExecuteSetDisplayMode));
      commandBindings.Add (new CommandBinding (CmdZoomIn, ExecuteZoomIn, CanExecuteZoomIn));
      commandBindings.Add (new CommandBinding (CmdZoomOut, ExecuteZoomOut, CanExecuteZoomOut));
      commandBindings.Add (new CommandBinding (CmdZoomReset, ExecuteZoomReset, CanExecuteZoomReset));

      if (m_VideoHost != null)
        m_VideoHost.IsEnabled = false;
    }

    //==========================================================================
    private void OnUnloaded (object sender, RoutedEventArgs e)
    {
      // Detaches the ActiveX host from the window but keeps the reference, so OnLoaded can
      // reattach it.
      if (m_AxHost != null &&
          m_VideoHost != null)
      {
        This.Module.D1 ("AxHost.Attach (null)");
        m_AxHost.Attach (IntPtr.Zero);
      }
      // Disposing the renderer here means the VideoRenderer getter will build a fresh one, bound
      // to the current host handle, on its next access.
      if (m_VideoRenderer != null)
      {
        (m_VideoRenderer as IDisposable).Dispose ();
        m_VideoRenderer = null;
      }
    }

    //==========================================================================
    /// <summary>
    /// Is called when the control is about to be arranged.
    /// </summary>
    /// <param name="finalSize">Size that the control passed to by its container.</param>
    /// <returns>Size that the control designates as its final size.</returns>
    protected override Size ArrangeOverride (Size finalSize)
    {
      Size size = base.ArrangeOverride (finalSize);
      // The view size must be stored before UpdateVideoParams, which sizes the destination
      // rectangle from it.
      m_ViewSize = finalSize;

      // Before load nothing can be pushed to the sink, so only the size is remembered.
      if (IsLoaded)
      {
        UpdateVideoParams();

        Rect rect = m_DestRect;
        // Until a video size is known the host fills the whole panel.
        if (rect.IsEmpty)
          rect = new Rect (finalSize);
        // The host is placed at the destination rectangle, so the sink itself only needs a
        // rectangle at 0,0 of that size.
        m_VideoHost.Arrange (rect);
      }
      return size;
    }
    #endregion

    #region IVideoView Members

    //==========================================================================
    /// <summary>
    /// Sets/retrieves the video view object which shall be used.
    /// </summary>
    /// <remarks>
    /// <para>It shall support the following interface: IVideoWindow, IPvrVideoWindow. The object must already use this views handle.</para>
    /// </remarks>
    public object PlayerVideoWindow
    {
      get { return m_PlayerVideoWindow; }
      set
      {
        // Reassigning the same object is ignored, so setup and rect refresh are not repeated.
        if (m_PlayerVideoWindow == value)
          return;
        if (m_PlayerVideoWindow != null)
        {
          ReleasePlayerVideoView (m_PlayerVideoWindow);
          m_PlayerVideoWindow = null;
        }
        // A null value just clears the window without setting anything up.
        m_PlayerVideoWindow = value;
        if (m_PlayerVideoWindow != null)
        {
          SetupPlayerVideoView (m_PlayerVideoWindow);
          // Forcing the cached rects empty makes the next UpdateVideoParams push fresh positions
          // to the new window.
          InternalForceUpdateRects ();
          UpdateMediaPlayerWorkState ();
        }
      }
    }
    #endregion

    //==========================================================================
    /// <summary>
    /// Initializes the player set video view.
    /// </summary>
    private void SetupPlayerVideoView(object playerVideoView)
    {
      // A DirectShow video window is made a child of the host and receives the host's messages, so
      // it moves and clips with the panel.
      IVideoWindow videoWindow = m_PlayerVideoWindow as IVideoWindow;
      if (videoWindow != null)
      {
        videoWindow.put_Owner(m_VideoHost.Handle);
        videoWindow.put_MessageDrain(m_VideoHost.Handle);
        // WS_CHILD | WS_CLIPSIBLINGS | WS_CLIPCHILDREN
        videoWindow.put_WindowStyle(0x46000000);
        // OATRUE
        videoWindow.put_Visible(-1);
        return;
      }
      IPvrVideoWindow pvrVideoWindow = playerVideoView as IPvrVideoWindow;
      if (pvrVideoWindow != null)
      {
        // The first AxHost obtained is kept; a later IPvrVideoWindow does not replace it until
        // ReleasePlayerVideoView clears it.
        if (m_AxHost == null)
          m_AxHost = pvrVideoWindow.AxHost;
        if (m_AxHost != null &&
            m_VideoHost != null)
        {
          This.Module.D1 ("AxHost.Attach (0x{0:x})", m_VideoHost.Handle);
          m_AxHost.Attach(m_VideoHost.Handle);
        }
        return;
      }
    }

    //==========================================================================
    private void ReleasePlayerVideoView(object playerVideoView)
    {
      // Hides and unparents a DirectShow window before it is dropped.
      IVideoWindow videoWindow = playerVideoView as IVideoWindow;
      if (videoWindow != null)
      {
        // OAFALSE
        videoWindow.put_Visible(0);
        videoWindow.put_Owner(IntPtr.Zero);
        return;
      }
      IPvrVideoWindow pvrVideoWindow = playerVideoView as IPvrVideoWindow;
      if (pvrVideoWindow != null)
      {
        // Detaches and forgets the ActiveX host so the next IPvrVideoWindow can supply its own.
        if (m_AxHost != null)
        {
          This.Module.D1 ("AxHost.Attach (null)");
          m_AxHost.Attach(IntPtr.Zero);
          m_AxHost = null;
        }
        return;
      }
    }

    //==========================================================================
    private void OnGraphNotify (object sender, EventCode code, int param1, int param2)
    {
      This.Module.D1 ("code={0} param1={1} param2={2}", code, param1, param2);
      switch (code)
      {
        // With the EVR renderer the rectangles are recomputed on pause.
        case EventCode.Paused:
          if (m_VideoRendererMode == VideoRendererMode.DsEvr)
            UpdateVideoParams();
          break;
        case EventCode.VMRRenderDeviceSet:
          // After the renderer reports a new render device, the host window is set on it again.
          if (m_VideoRenderer != null)
            m_VideoRenderer.SetVideoWindow(m_VideoHost.Handle);
          break;
      }
    }

    //==========================================================================
    private void OnMediaPlayerPropertyChanged (object sender, PropertyChangedEventArgs e)
    {
      // An empty property name stands for all properties having changed, as in the usual
      // INotifyPropertyChanged convention.
      if (e.PropertyName == "WorkState" ||
          e.PropertyName == "CurrentVideoInformation" ||
          e.PropertyName == "")
      {
        // The player may raise this from another thread; the same handler is queued on the UI
        // thread with the same arguments and does the work there.
        if (!CheckAccess())
        {
          Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                                  new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged),
                                  sender,
                                  e);
          return;
        }
        else
        {
          This.Module.D1("OnMediaPlayerPropertyChanged ({0})", e.PropertyName);
          switch (e.PropertyName)
          {
            case "":
              // On a full refresh the cached rects are cleared first so every value is pushed
              // again.
              InternalForceUpdateRects();
              UpdateMediaPlayerWorkState();
              UpdateVideoParams();
              break;
            case "WorkState":
              UpdateMediaPlayerWorkState();
              break;
            case "CurrentVideoInformation":
              UpdateVideoParams();
              break;
          }
        }
      }
    }

    //==========================================================================
    private void UpdateMediaPlayerWorkState()
    {
      if (m_MediaPlayer == null)
        return;
      var workState = m_MediaPlayer.WorkState;
      // The update timer only runs while the player is in the Run state.
      VideoUpdateTimerEnable (workState == WorkState.Run);
    }

    //==========================================================================
    private void GetVideoInfo (out System.Drawing.Size videoSize, out Fraction videoAspectRatio)
    {
      // The renderer's report wins when it yields a non-empty size; otherwise the player's video
      // information is used.
      if (m_VideoRenderer != null)
      {
        m_VideoRenderer.GetVideoInfo (out videoSize, out videoAspectRatio);
        if (!videoSize.IsEmpty)
          return;
      }

      videoSize = System.Drawing.Size.Empty;
      // If no source has a ratio, Unknown is returned and UpdateVideoParams will do nothing.
      videoAspectRatio = AspectRatio.Unknown;
      if (m_MediaPlayer != null)
      {
        IVideoInformation videoInformation = m_MediaPlayer.CurrentVideoInformation;
        if (videoInformation != null)
        {
          videoSize = videoInformation.Size;
          if (!videoInformation.AspectRatio.IsEmpty)
            videoAspectRatio = videoInformation.AspectRatio;
        }
      }
    }

    //==========================================================================
    private void UpdateVideoParams ()
    {
      // get source video size and aspectratio
      System.Drawing.Size size;
      Fraction aspectRatio;
      GetVideoInfo (out size, out aspectRatio);
      // Without a known size and aspect ratio nothing is changed, so the previous rectangles stay
      // in effect.
      if (size.IsEmpty)
        return;

      if (aspectRatio == AspectRatio.Unknown)
        return;
      Size sourceSize = new Size (size.Width, size.Height);

      // update rectangles and keep video aspect ratio when possible
      m_VideoSize = size;
      // By default the whole decoded frame is the source; the fill modes below crop it.
      Rect adjustedSourceRect = new Rect (sourceSize);
      Rect destRect = Rect.Empty;
      switch (m_DisplayMode)
      {
        case DisplayMode.FullDisplay:
          // Widens the logical size to the display ratio: 720x576 at 16:9 becomes 1024x576 before
          // fitting to the view.
          if (aspectRatio != Fraction.Empty)
            sourceSize.Width = sourceSize.Height * aspectRatio.Ratio;
          destRect = VisualObjectAlign.FillWithRatio (sourceSize, new Rect(m_ViewSize));
          // A fitted size within 2 pixels of the view is snapped to the full view width or height
          // so no thin border remains.
          if (Math.Abs (m_ViewSize.Width - destRect.Width) <= 2)
          {
            destRect.Width = m_ViewSize.Width;
            destRect.X = 0;
          }
          if (Math.Abs (m_ViewSize.Height - destRect.Height) <= 2)
          {
            destRect.Height = m_ViewSize.Height;
            destRect.Y = 0;
          }
          break;
        case DisplayMode.FitInHeight:
          // This mode and FitInWidth ignore the source ratio and force 4:3 and 16:9 respectively.
          aspectRatio = AspectRatio._4_3;
          sourceSize.Width = sourceSize.Height * aspectRatio.Ratio;
          destRect = VisualObjectAlign.FillWithRatio (sourceSize, new Rect(m_ViewSize));
          break;
        case DisplayMode.FitInWidth:
          aspectRatio = AspectRatio._16_9;
          sourceSize.Width = sourceSize.Height * aspectRatio.Ratio;
          destRect = VisualObjectAlign.FillWithRatio (sourceSize, new Rect(m_ViewSize));
          break;
        case DisplayMode.FillScreen:
          aspectRatio = AspectRatio._16_9;
          // Fill modes keep the width and shrink the height: 720 wide at 16:9 gives height 405,
          // and the source rect is cropped to that ratio before being fitted into the view.
          sourceSize.Height = sourceSize.Width / aspectRatio.Ratio;
          adjustedSourceRect = VisualObjectAlign.FillWithRatio (sourceSize, adjustedSourceRect);
          destRect = VisualObjectAlign.FillWithRatio (sourceSize, new Rect(m_ViewSize));
          break;
        case DisplayMode.UW:
          aspectRatio = AspectRatio._21_9;
          sourceSize.Height = sourceSize.Width / aspectRatio.Ratio;
          adjustedSourceRect = VisualObjectAlign.FillWithRatio (sourceSize, adjustedSourceRect);
          destRect = VisualObjectAlign.FillWithRatio (sourceSize, new Rect(m_ViewSize));
          break;
        default:
          // Any other mode shows the video at half the view size, centred in the view.
          destRect =  VisualObjectAlign.CenterOverPoint(new Size(m_ViewSize.Width / 2, m_ViewSize.Height / 2),
                                                        VisualObjectAlign.CenterPoint(m_ViewSize));
          break;
      }
      // A NaN result, such as from a zero-sized view, aborts the update and keeps the previous
      // rectangles.
      if (double.IsNaN (destRect.X) ||
          double.IsNaN (destRect.Y)  ||
          double.IsNaN (destRect.Width) ||
          double.IsNaN (destRect.Height))
        return;

      // video zoom handling
      if (m_SourceRect != adjustedSourceRect)
      {
        m_SourceRect = adjustedSourceRect;
        m_ZoomCenter = VisualObjectAlign.CenterPoint(m_SourceRect);
      }

      Rect zoomRect = m_SourceRect;
      if (m_Zoom > 1.0)
      {
        // The zoom rect is the source divided by the zoom factor: a 720x576 source at zoom 2 shows
        // 360x288.
        zoomRect = new Rect (
          0,
          0,
          m_SourceRect.Width / m_Zoom,
          m_SourceRect.Height / m_Zoom);
        Point center = VisualObjectAlign.CenterPoint (m_SourceRect);
        // In that example restWidth is 360, so the centre may range over 180 to 540 horizontally;
        // clamping the centre into this rect keeps the zoom rect inside the source.
        double restWidth = m_SourceRect.Width - zoomRect.Width;
        double restHeight = m_SourceRect.Height - zoomRect.Height;
        Rect moveableRect = new Rect (center.X - restWidth / 2, center.Y - restHeight / 2, restWidth, restHeight);
        m_ZoomCenter = VisualObjectAlign.MoveInto (m_ZoomCenter, moveableRect);
        zoomRect = VisualObjectAlign.CenterOverPoint (zoomRect, m_ZoomCenter);
      }
      else
        m_ZoomCenter = VisualObjectAlign.CenterPoint(m_SourceRect);

      // set new display parameters
      if (m_ZoomRect != zoomRect)
      {
        m_ZoomRect = zoomRect;
        InternalSetSourceRect();
      }
      if (m_DestRect != destRect)
      {
        m_DestRect = destRect;
        InternalSetDestinationRect ();
      }
      // Listeners of FinalVideoSizeChanged are told only when the applied ratio changes, which
      // also affects GetFinalVideoSize.
      if (m_ViewAspectRatio != aspectRatio)
      {
        m_ViewAspectRatio = aspectRatio;
        OnFinalVideoSizeChanged ();
      }
    }

    //==========================================================================
    private void InternalSetSourceRect ()
    {
      if (!IsLoaded)
        return;

      // The zoom rect is truncated to whole source pixels for the native interfaces.
      Rectangle rect = new Rectangle ((int)m_ZoomRect.Left, (int)m_ZoomRect.Top, (int)m_ZoomRect.Width, (int)m_ZoomRect.Height);
      if (m_ZoomRect.Width == 0 || m_ZoomRect.Height == 0)
      {
        return;
      }

      IPvrVideoWindow pvrVideoWindow = PlayerVideoWindow as IPvrVideoWindow;
      if (pvrVideoWindow != null)
      {
        // Unhooking around the call means any PropertyChanged the player raises while applying the
        // rect is not handled here, so this update does not re-enter itself.
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
        pvrVideoWindow.ZoomRect = rect;
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
        return;
      }

      // Both the renderer and a DirectShow window get the rect; only an IPvrVideoWindow ends the
      // method early.
      if (m_VideoRenderer != null)
        m_VideoRenderer.SetVideoPosition (rect, Rectangle.Empty);

      IVideoWindow videoWindow = PlayerVideoWindow as IVideoWindow;
      if (videoWindow != null)
      {
        // Cropping on a DirectShow window goes through IBasicVideo on the same object.
        IBasicVideo basicVideo = videoWindow as IBasicVideo;
        if (basicVideo != null)
        {
          if (m_MediaPlayer != null)
            m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
          basicVideo.SetSourcePosition (rect.Left, rect.Top, rect.Width, rect.Height);
          if (m_MediaPlayer != null)
            m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
        }
      }
    }

    //==========================================================================
    private void InternalSetDestinationRect()
    {
      if (!IsLoaded)
        return;

      // The destination is converted to device pixels, and the origin is 0,0 because the host
      // window itself is already placed at the destination in ArrangeOverride.
      Rect rectReal = VisualObjectAlign.ConvertToDevicePixels(PresentationSource.FromVisual(this), m_DestRect);
      Rectangle destRect = new Rectangle(0, 0, (int)rectReal.Width, (int)rectReal.Height);
      if (m_DestRect.Width == 0 || m_DestRect.Height == 0)
      {
        return;
      }

      This.Module.D1 ("[{0}] DestSize={1},{2} DestPos={3},{4} ViewSize={5},{6}",
        VideoRendererMode,
        (int)m_DestRect.Size.Width,
        (int)m_DestRect.Size.Height,
        (int)m_DestRect.Location.X,
        (int)m_DestRect.Location.Y,
        (int)m_ViewSize.Width,
        (int)m_ViewSize.Height);
      IPvrVideoWindow pvrVideoWindow = PlayerVideoWindow as IPvrVideoWindow;
      if (pvrVideoWindow != null)
      {
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
        pvrVideoWindow.DestRect = destRect;
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
        return;
      }

      if (m_VideoRenderer != null)
        m_VideoRenderer.SetVideoPosition (Rectangle.Empty, destRect);

      IVideoWindow videoWindow = PlayerVideoWindow as IVideoWindow;
      if (videoWindow != null)
      {
        Size renderSize = RenderSize;
        // No position is applied while the panel has no rendered size.
        if (renderSize.Width == 0 || renderSize.Height == 0)
          return;
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
        This.Module.D1 ("IVideoWindow.SetWindowPosition ({0})", destRect);
        videoWindow.SetWindowPosition (destRect.Left, destRect.Top, destRect.Width, destRect.Height);
        if (m_MediaPlayer != null)
          m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
      }
    }

    //==========================================================================
    private void InternalForceUpdateRects ()
    {
      if (!IsLoaded)
        return;

      This.Module.D1 ("[{0}]", VideoRendererMode);
      // Clearing these makes every comparison in UpdateVideoParams see a change, so rects are
      // pushed and FinalVideoSizeChanged is raised on the next update.
      m_DestRect = Rect.Empty;
      m_SourceRect = Rect.Empty;
      m_ViewAspectRatio = Fraction.Empty;
    }

    //==========================================================================
    private void ExecuteIterateDisplayMode(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      // Steps to the next underlying value and wraps when it reaches the number of members: with
      // four members valued 0 to 3, mode 3 gives 4, which equals the length, so the first member's
      // value is used.
      Array arr = DisplayMode.GetValues (typeof (DisplayMode));
      int newModeIndex = (int)DisplayMode + 1;
      if (newModeIndex == arr.Length)
        newModeIndex = (int)(arr as DisplayMode[])[0];
      DisplayMode = (DisplayMode)newModeIndex;
    }

    //==========================================================================
    private void ExecuteSetDisplayMode(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      // The command parameter must be a boxed DisplayMode; the cast throws otherwise.
      DisplayMode = (DisplayMode)e.Parameter;
    }

    //==========================================================================
    private void CanExecuteZoomIn(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (Zoom < c_ZoomMax);
    }

    //==========================================================================
    private void ExecuteZoomIn(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      // Zoom is re-clamped by its setter, so stepping past 8 or below 1 stops at the limit.
      double step = (Zoom > 3) ? c_ZoomStepLarge : c_ZoomStepSmall;
      Zoom += step;
    }

    //==========================================================================
    private void CanExecuteZoomOut(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (Zoom > c_ZoomMin);
    }

    //==========================================================================
    private void ExecuteZoomOut(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      double step = (Zoom > 3) ? c_ZoomStepLarge : c_ZoomStepSmall;
      Zoom -= step;
    }

    //==========================================================================
    private void CanExecuteZoomReset(object sender, CanExecuteRoutedEventArgs e)
    {
      // Reset is offered whenever zoom differs exactly from the default.
      e.CanExecute = (Zoom != c_ZoomDefault);
    }

    //==========================================================================
    private void ExecuteZoomReset(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      Zoom = c_ZoomDefault;
    }

    //==========================================================================
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // Plain double click toggles fullscreen; Ctrl plus click starts a pan drag, but only when
      // zoomed in, since at zoom 1 there is nothing to pan.
      if (Keyboard.Modifiers == ModifierKeys.None)
      {
        if (e.ClickCount == 2)
        {
          if (Commands.CmdToggleFullscreen.CanExecute(null, this))
          {
            Commands.CmdToggleFullscreen.Execute(null, this);
            e.Handled = true;
          }
        }
      }
      else if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        if (Zoom > c_ZoomMin)
        {
          CaptureMouse();
          // The cursor override is global and stays until the button is released.
          Mouse.OverrideCursor = Cursors.ScrollAll;
          m_ZoomDragStart = e.GetPosition(this);
          m_IsZoomDrag = true;
          e.Handled = true;
        }
      }
      base.OnMouseLeftButtonDown(e);
    }

    //==========================================================================
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      if (m_IsZoomDrag)
      {
        // Releasing capture and the cursor override ends the drag started in
        // OnMouseLeftButtonDown.
        ReleaseMouseCapture();
        m_IsZoomDrag = false;
        Mouse.OverrideCursor = null;
      }
      base.OnMouseLeftButtonUp(e);
    }

    //==========================================================================
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      // Clicking focuses the panel so keyboard-bound commands reach it.
      Focus();
      if (e.ChangedButton == MouseButton.Middle && Keyboard.Modifiers == ModifierKeys.Control)
      {
        RoutedCommand cmd = CmdZoomReset;
        if (cmd.CanExecute(null, this))
          cmd.Execute(null, this);
        e.Handled = true;
      }
      base.OnMouseDown(e);
    }

    //==========================================================================
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (m_IsZoomDrag)
      {
        System.Windows.Point posDif = e.GetPosition(this);
        // Pointer movement is divided by the zoom times the destination-to-source scale to get
        // source pixels; with dest 1280, source 720 and zoom 2 the divisor is about 3.56, so a 100
        // pixel drag right moves the centre about 28 source pixels left and the image follows the
        // pointer.
        m_ZoomCenter.X -= (posDif.X - m_ZoomDragStart.X) / (m_Zoom * (m_DestRect.Width / m_SourceRect.Width));
        m_ZoomCenter.Y -= (posDif.Y - m_ZoomDragStart.Y) / (m_Zoom * (m_DestRect.Height / m_SourceRect.Height));
        // Resetting the start point makes each move event apply only the motion since the previous
        // one.
        m_ZoomDragStart = posDif;
        UpdateVideoParams();
      }
    }

    //==========================================================================
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      base.OnMouseWheel(e);
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        // Wheel down zooms out and wheel up zooms in, one step per event.
        RoutedCommand cmd = (e.Delta < 0) ? CmdZoomOut : CmdZoomIn;
        if (cmd.CanExecute(null, this))
          cmd.Execute(null, this);
      }
    }

    /// <summary>
    /// Multi touch two finger tap.
    /// </summary>
    private static void OnGestureTwoFingerTap(object sender, GestureTwoFingerTapEventArgs e)
    {
      WPFVideoView videoView = sender as WPFVideoView;
      if (videoView != null)
      {
        // Two-finger tap toggles fullscreen, like a plain double click.
        if (Commands.CmdToggleFullscreen.CanExecute(null, videoView))
        {
          Commands.CmdToggleFullscreen.Execute(null, videoView);
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Multi touch zoom.
    /// </summary>
    private static void OnGestureZoom(object sender, GestureZoomEventArgs e)
    {
      WPFVideoView videoView = sender as WPFVideoView;
      if (videoView != null)
        videoView.OnHandleGestureZoom(sender, e);
    }

    private void OnHandleGestureZoom(object sender, GestureZoomEventArgs e)
    {
      if (e.IsBegin)
      {
        // The begin event records the zoom and pointer position that the rest of the gesture is
        // measured against.
        m_InitialZoom = Zoom;
        m_ZoomDragStart = e.GetPosition(this);
      }

      double tmpZoom;
      // Below zoom 3 the pinch is damped by half: from 1.05 with factor 1.4 the result is 1.05 ×
      // 1.2 = 1.26; from 4 the same pinch gives 5.6.
      if (m_InitialZoom < c_ZoomStepValue)
        tmpZoom = m_InitialZoom * (1.0 + ((e.ZoomFactor - 1) * 0.5));
      else
        tmpZoom = m_InitialZoom * e.ZoomFactor;
      // Writes the field directly with its own clamping, so UpdateVideoParams below runs even when
      // the value did not change.
      m_Zoom = Math.Min (c_ZoomMax, Math.Max (c_ZoomMin, tmpZoom));

      Point posDif = e.GetPosition(this);

      // The pinch position also pans, using the same conversion to source pixels as mouse
      // dragging.
      m_ZoomCenter.X -= (posDif.X - m_ZoomDragStart.X) / (m_Zoom * (m_DestRect.Width / m_SourceRect.Width));
      m_ZoomCenter.Y -= (posDif.Y - m_ZoomDragStart.Y) / (m_Zoom * (m_DestRect.Height / m_SourceRect.Height));
      m_ZoomDragStart = posDif;
      UpdateVideoParams();
    }

    /// <summary>
    /// Multi touch pan.
    /// </summary>
    private static void OnGesturePan(object sender, GesturePanEventArgs e)
    {
      WPFVideoView videoView = sender as WPFVideoView;
      if (videoView != null)
        videoView.OnHandleGesturePan(sender, e);
    }

    private void OnHandleGesturePan(object sender, GesturePanEventArgs e)
    {
      // On the first pan event start and current positions are equal, so the centre does not move.
      if (e.IsBegin)
        m_ZoomDragStart = e.GetPosition(this);

      Point posDif = e.GetPosition(this);
      m_ZoomCenter.X -= (posDif.X - m_ZoomDragStart.X) / (m_Zoom * (m_DestRect.Width / m_SourceRect.Width));
      m_ZoomCenter.Y -= (posDif.Y - m_ZoomDragStart.Y) / (m_Zoom * (m_DestRect.Height / m_SourceRect.Height));
      m_ZoomDragStart = posDif;
      UpdateVideoParams();
    }


    //==========================================================================
    private void UpdateTimerStop()
    {
      if (m_VideoParamUpdateTimer != null)
      {
        // The timer is discarded, not just stopped, so UpdateTimerStart builds a fresh one.
        m_VideoParamUpdateTimer.Stop();
        m_VideoParamUpdateTimer = null;
      }
    }

    //==========================================================================
    private void UpdateTimerStart()
    {
      if (!m_IsUpdateTimerEnabled)
        return;
      if (m_VideoParamUpdateTimer == null)
      {
        // Idle priority keeps these checks behind input and rendering; the timer is created
        // disabled and only runs once VideoUpdateTimerEnable turns it on.
        m_VideoParamUpdateTimer = new DispatcherTimer (DispatcherPriority.ApplicationIdle);
        m_VideoParamUpdateTimer.Interval = TimeSpan.FromMilliseconds (1000);
        m_VideoParamUpdateTimer.Tick += OnUpdateTimerTick;
      }
    }

    //==========================================================================
    private void VideoUpdateTimerEnable (bool enable)
    {
      if (!m_IsUpdateTimerEnabled)
        return;
      if (m_VideoParamUpdateTimer == null)
        UpdateTimerStart();
      // Enabling the timer starts ticking; disabling it pauses it without discarding it.
      m_VideoParamUpdateTimer.IsEnabled = enable;
    }

    //==========================================================================
    private void OnUpdateTimerTick (object sender, EventArgs e)
    {
      // Stopped during the check so a slow call cannot queue another tick, and restarted
      // afterwards even if the check threw.
      m_VideoParamUpdateTimer.Stop ();
      try
      {
        // get source video size and aspectratio
        System.Drawing.Size size;
        Fraction aspectRatio;
        GetVideoInfo(out size, out aspectRatio);
        // Detects source size or ratio changes that arrive without a property notification;
        // comparing the source ratio with the mode-applied ratio means fill modes may recompute on
        // every tick.
        if (m_VideoSize != size ||
            m_ViewAspectRatio != aspectRatio)
          UpdateVideoParams();
      }
      catch (System.Exception ex)
      {
        PTrace.DERR ("update timer failed with Exception: {0}", ex.Message);
      }
      m_VideoParamUpdateTimer.Start ();
    }
  }
}
