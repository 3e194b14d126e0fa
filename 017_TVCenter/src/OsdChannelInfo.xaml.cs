/*
 * Shows a clock and switches between a normal and an extended look for a channel info overlay.
 * While the control is loaded, a dispatcher timer refreshes the read-only Time text once a minute,
 * and unloading stops and drops that timer. Setting OsdChannelInfoMode updates the read-only
 * IsExtended flag through the property's change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TvApp
{
  /// <summary>
  /// Interaction logic for OsdChannelInfo.xaml
  /// </summary>
  public partial class OsdChannelInfo : UserControl
  {
    #region variables
    /// <summary>
    /// Exists only between Loaded and Unloaded, since OnUnloaded stops it and clears it.
    /// </summary>
    DispatcherTimer m_Timer;
    #endregion

    #region ctor
    public OsdChannelInfo()
    {
      InitializeComponent();

      #region Listen for loaded/unloaded events
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      #endregion
    }
    #endregion

    #region public properties
    #region OsdChannelInfoMode
    public OsdChannelInfoMode OsdChannelInfoMode
    {
      get { return (OsdChannelInfoMode)GetValue(OsdChannelInfoModeProperty); }
      set { SetValue(OsdChannelInfoModeProperty, value); }
    }

    /// <summary>
    /// The default is Normal, which matches IsExtended's default of false, so both agree before any
    /// mode is set.
    /// </summary>
    public static readonly DependencyProperty OsdChannelInfoModeProperty = DependencyProperty.Register(
      "OsdChannelInfoMode",
      typeof(OsdChannelInfoMode),
      typeof(OsdChannelInfo), new FrameworkPropertyMetadata(TvApp.OsdChannelInfoMode.Normal, OnOsdChannelInfoModeChanged)
      );
    #endregion

    #region IsExtended
    public bool IsExtended
    {
      get { return (bool)GetValue(IsExtendedProperty); }
      private set { SetValue(IsExtendedPropertyKey, value); }
    }

    /// <summary>
    /// Only this class can write the value, through this key; outside code reads and binds through
    /// IsExtendedProperty.
    /// </summary>
    static readonly DependencyPropertyKey IsExtendedPropertyKey = DependencyProperty.RegisterReadOnly(
      // Property name
      "IsExtended",
      // CLR property type
      typeof(bool),
      // Property owner
      typeof(OsdChannelInfo),
      // Property metadata (w. default value)
      new UIPropertyMetadata(false)
      );

    public static readonly DependencyProperty IsExtendedProperty = IsExtendedPropertyKey.DependencyProperty;
    #endregion

    #region Time
    public string Time
    {
      get { return (string)GetValue(TimeProperty); }
      private set { SetValue(TimePropertyKey, value); }
    }

    static readonly DependencyPropertyKey TimePropertyKey = DependencyProperty.RegisterReadOnly(
      // Property name
     "Time",
      // CLR property type
      typeof(string),
      // Property owner
      typeof(OsdChannelInfo),
      // Property metadata (w. default value)
      new UIPropertyMetadata(null)
      );

    public static readonly DependencyProperty TimeProperty = TimePropertyKey.DependencyProperty;
    #endregion
    #endregion

    #region private methods
    void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (m_Timer == null)
      {
        m_Timer = new DispatcherTimer();
        m_Timer.Interval = TimeSpan.FromMinutes(1.0);
        m_Timer.Tick += OnTimerTick;
      }
      m_Timer.Start();
      // Filling Time right away shows the clock at once, instead of leaving it null until the
      // first one-minute tick.
      OnTimerTick(m_Timer, EventArgs.Empty);
    }

    void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (m_Timer != null)
      {
        m_Timer.Stop();
        // Clearing the field makes the next Loaded build a new timer, so Tick is attached only to
        // that new timer.
        m_Timer = null;
      }
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
      // Ticks count from load and do not line up with clock minutes, so the shown time can trail
      // the real minute by up to one interval.
      Time = DateTime.Now.ToShortTimeString();
    }

    /// <summary>
    /// Any mode other than Normal counts as extended.
    /// </summary>
    static void OnOsdChannelInfoModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((OsdChannelInfo)sender).IsExtended = ((OsdChannelInfoMode)e.NewValue != OsdChannelInfoMode.Normal);
    }
    #endregion
  }
}
