/*
 * Runs the TV settings page, tying an EPG updater to a button, a progress bar and a status text,
 * and filling the aspect-ratio and controller-mode combo boxes in the current language. When the
 * updater's IsRunning or CurrentChannel changes, the page raises its own EpgStatus notification.
 * The status text then shows either the transponder being updated or the date the EPG data is
 * valid until. Two sliders edit display-time settings through a converter that works in seconds
 * and clamps to 1–10. Leaving the page by Cancel or Finish stops an update that is still running,
 * and double-clicking the EPG header lists each device channel's EPG time range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using WELTETIX.Translation;
using System.Windows.Data;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using Window = WELTETIX.WPFCore.Window;
using ScrollViewer = WELTETIX.WPFCore.ScrollViewer;
using MessageBox = WELTETIX.WPFCore.MessageBox;
using Slider = System.Windows.Controls.Slider;

namespace TvApp
{
  /// <summary>
  /// General settings for user interface.
  /// </summary>
  [SettingsPageInfo(Name = "Settings.Tv", MinWidth = 400, MinHeight = 460, ImagePackURI = "pack://application:,,,/Images/SettingsTv.png")]
  public partial class SettingsPageTv : UserControl, INotifyPropertyChanged
  {
#region Variables

    /// <summary>
    /// One updater per page instance, shared as DataContext by the EPG button and the progress bar;
    /// its PropertyChanged events drive both the status text and the button label.
    /// </summary>
    EpgUpdater m_EpgUpdater = new EpgUpdater();

    #endregion

    #region ctor
    public SettingsPageTv(ISettingsNavigation settingsNavigation)
    {
      InitializeComponent();

      // Handle exit page notification (Cancel/OK)
      settingsNavigation.ExecuteCancel += new System.EventHandler(OnExitSettings);
      // Cancel and Finish both go to the same handler, so either way out of the page stops a
      // running update.
      settingsNavigation.ExecuteFinish += new System.EventHandler(OnExitSettings);

      Translator.Global.CultureChanged += new WELTETIX.Translation.CultureChangedEventHandler(OnLocalize);
      // Called once right away so the combo boxes and the button label are filled for the current
      // culture before any culture change happens.
      OnLocalize(Translator.Global.CurrentCulture);

      m_EpgButton.DataContext = m_EpgUpdater;
      m_EpgProgress.DataContext = m_EpgUpdater;
      // The status text binds to the page rather than the updater because EpgStatus is computed
      // here and announced through this class's PropertyChanged.
      m_EpgStatus.DataContext = this;
      m_EpgUpdater.PropertyChanged += new PropertyChangedEventHandler(OnEpgUpdater_PropertyChanged);
      m_EpgHeader.MouseDown += new MouseButtonEventHandler(OnEpgHeader_MouseDown);

      // The settings hold TimeSpans while the slider works in seconds; the converter maps between
      // them, e.g. a stored 4 s shows as slider value 4.
      Binding binding = new Binding("TvWindowTCDisplayTimeSpan");
      binding.Source = App.Current.SettingsBag;
      binding.Converter = new OsdDisplayTimeConverter();
      m_SliderTCDisplayTime.SetBinding(Slider.ValueProperty, binding);

      binding = new Binding("TvWindowOsdDisplayTimeSpan");
      binding.Source = App.Current.SettingsBag;
      binding.Converter = new OsdDisplayTimeConverter();
      m_SliderOsdDisplayTime.SetBinding(Slider.ValueProperty, binding);
    }
    #endregion

    #region Accessors
    public string EpgStatus
    {
      get
      {
        // While running, the text reads e.g. "Transponder 1051 (Channel A)"; it stays empty until
        // the updater reports a channel.
        if (m_EpgUpdater.IsRunning) //update in progress, show the channel that is currently being updated
        {
          var currentChannel = m_EpgUpdater.CurrentChannel;
          if (currentChannel == null)
          {
            return string.Empty;
          }
          return string.Format("Transponder {0} ({1})", currentChannel.TransportStreamId, currentChannel.DisplayName);
        }
        //no update in progress --> query for valid until date
        IEpgManager epg = PublicInterface.Get<IEpgManager>();
        // A missing manager, a missing provider or an empty range each give an empty status
        // instead of a date.
        if (epg == null)
        {
          return string.Empty;
        }
        var epgProvider = epg.GetEpgProvider(1);
        if (epgProvider == null)
        {
          return string.Empty;
        }
        var range = epgProvider.GetTimeRange(-1);
        if (range.Equals(Range<DateTime>.Empty))
        {
          return string.Empty;
        }
        // The localized prefix is followed by the range end in the current culture's short date
        // format.
        return Translator.Global.Localize("Settings.Tv.EPG.ValidUntil") + range.End.ToShortDateString();
      }
    }
    #endregion

    #region Events

    private void OnExitSettings(object sender, System.EventArgs e)
    {
      if (m_EpgUpdater.IsRunning)
      {
        m_EpgUpdater.Stop();
      }
    }

    private void OnEpgUpdater_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A start or stop changes both the status and the button label, while a channel change only
      // affects the status.
      if (e.PropertyName == "IsRunning")
      {
        OnPropertyChanged("EpgStatus");
        UpdateEpgButton();
      }
      else if (e.PropertyName == "CurrentChannel")
      {
        OnPropertyChanged("EpgStatus");
      }
    }

    private void OnLocalize(CultureInfo culture)
    {
      // Update localized comboboxes
      m_ComboBoxAspectRatio.ItemsSource = LocalizedEnumList<WPFPlayerWindowResizeBehavior>.Create();
      // Setting a new ItemsSource drops the selection, so the stored setting is selected again
      // after each relocalization.
      m_ComboBoxAspectRatio.SelectedValue = App.Current.SettingsBag.TvWindowResizeBehavior;
      m_ComboBoxControllerMode.ItemsSource = LocalizedEnumList<TvWindowControllerMode>.Create();
      m_ComboBoxControllerMode.SelectedValue = App.Current.SettingsBag.TvWindowControllerMode;

      UpdateEpgButton();
    }

    private void OnEpgHeader_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // debug feature to show the epg data ranges
      if (e.ClickCount == 2)
      {
        // The wait cursor covers the channel query and the range lookups, and it is reset before
        // the modal window opens.
        Mouse.OverrideCursor = Cursors.Wait;
        IChannelFilter filter = null;
        IList<IDeviceChannel> channels = new List<IDeviceChannel>();
        App.Current.TvContext.ChannelManager.DeviceChannelsGet(channels, typeof(DeviceChannel), filter);
        string Text = string.Empty;
        IEpgManager epg = PublicInterface.Get<IEpgManager>();
        foreach (IDeviceChannel channel in channels)
        {
          var range = epg.GetTimeRange(channel.Id);
          // Fixed padding (name 25 characters, tuner type 16) together with the monospaced font
          // keeps the columns aligned.
          Text += string.Format("{0,-25} {1,-16} {2} - {3}\r\n",
            channel.DisplayName,
            channel.TunerType.ToString(),
            range.Start.ToString("ddd, dd.MMM.yyyy, HH:mm"),
            range.End.ToString("ddd, dd.MMM.yyyy, HH:mm"));
        }
        Mouse.OverrideCursor = null;
        new Window
        {
          Content = new ScrollViewer
          {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(10),
            Content =
              new TextBlock { FontFamily = new FontFamily("Courier New"), Margin = new Thickness(10), Text = Text }
          },
          Width = 400,
          Height = 600,
          Title = "EPG data ranges",
          SizeToContent = SizeToContent.Width
        }.ShowDialog();
      }
    }

    /// <summary>
    /// Handles three cases: stop a running update, start one if manual runs are allowed, or
    /// otherwise explain that the EPG updates automatically. In every case the label is refreshed
    /// afterwards.
    /// </summary>
    private void OnEpgButton_Click(object sender, RoutedEventArgs e)
    {
      if (m_EpgUpdater.IsRunning)
      {
        m_EpgUpdater.Stop();
      }
      else if (m_EpgUpdater.CanRun)
      {
        m_EpgUpdater.Run();
      }
      else
      {
        // Epg is updated automatically (can't be updated manually)
        MessageBox.Show(Window.GetWindow(this), Translator.Global.Localize("Settings.Tv.EPG.UpdateHint"), Translator.Global.Localize("App.Caption"));
      }
      UpdateEpgButton();
    }

    private void UpdateEpgButton()
    {
      if (m_EpgUpdater.IsRunning)
      {
        m_EpgButton.Content = Translator.Global.Localize("Settings.Tv.EPG.StopUpdateNow");
      }
      else
      {
        m_EpgButton.Content = Translator.Global.Localize("Settings.Tv.EPG.UpdateNow");
      }
    }

    private void OnVideoOutputButton_Click(object sender, RoutedEventArgs e)
    {
      // Opens the video output page as a modal OK/Cancel dialog; its result is not used here.
      var dlg = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.Tv.VideoOutput"),
        new VideoOutputPage(), Window.GetWindow(this));
      dlg.CustomWindowStyle = CustomWindowStyle.FixedDialog;
      dlg.StandardDialogButtons = StandardDialogButtons.OkCancel;
      dlg.ShowDialog();
    }

    private void OnAudioOutputButton_Click(object sender, RoutedEventArgs e)
    {
      var dlg = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.Tv.AudioOutput"),
        new AudioOutputPage(), Window.GetWindow(this));
      dlg.CustomWindowStyle = CustomWindowStyle.FixedDialog;
      dlg.StandardDialogButtons = StandardDialogButtons.OkCancel;
      dlg.ShowDialog();
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    #endregion // INotifyPropertyChanged Members
  }

  /// <summary>
  /// Convert turns a TimeSpan into seconds clamped to 1–10, so 15 s shows as 10 and 0.5 s as 1.
  /// ConvertBack does not clamp: slider value 3.5 becomes 3.5 s. Convert requires a TimeSpan, since
  /// the cast throws on anything else.
  /// </summary>
  class OsdDisplayTimeConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var dispTime = ((TimeSpan) value).TotalSeconds;
      return Math.Max(1, Math.Min(10, dispTime));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return TimeSpan.FromSeconds((double) value);
    }

    #endregion
  }
}
