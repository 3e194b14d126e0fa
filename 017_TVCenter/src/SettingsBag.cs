using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.TV;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Tasks;
using WELTETIX.Translation;
using WELTETIX.WPFCoreMedia;

namespace TvApp
{
  /// <summary>
  /// A typed layer over ISettings. Getters return a default when a key is absent. Setters write and
  /// raise PropertyChanged only when the value differs from what the getter returns. Initialize
  /// must run first, because m_Settings is null until then.
  /// </summary>
  public class SettingsBag : INotifyPropertyChanged, IInitializable
  {
    #region variables
    ISettings m_Settings;
    #endregion

    #region implementation
    #region properties
    /// <summary>
    /// The setters below store values without checking them against these limits.
    /// </summary>
    static public TimeSpan TimeshiftMaxDurationMin = TimeSpan.FromMinutes(10.0);
    static public TimeSpan TimeshiftMaxDurationMax = TimeSpan.FromHours(12.0);
    static public TimeSpan RecordingTaskDurationMin = TimeSpan.FromMinutes(1.0);
    static public TimeSpan RecordingTaskDurationMax = TimeSpan.FromHours(12.0);
    static public TimeSpan RecordingTaskOffsetMax = TimeSpan.FromMinutes(59.0);

    /// <summary>
    /// Gets all TV Center settings.
    /// </summary>
    /// <value>The settings.</value>
    public ISettings Settings
    {
      get { return m_Settings; }
    }

    /// <summary>
    /// Gets or sets the TV window resize behavior.
    /// </summary>
    /// <value>The TV window resize behavior.</value>
    public WPFPlayerWindowResizeBehavior TvWindowResizeBehavior
    {
      // Enums are stored as int. The default 0 is the first member of the enum.
      get { return (WPFPlayerWindowResizeBehavior)m_Settings.Get("TvWindowResizeBehavior", 0); }
      set { if (TvWindowResizeBehavior != value) { m_Settings.Set("TvWindowResizeBehavior", (int)value); OnPropertyChanged("TvWindowResizeBehavior"); } }
    }

    public TvWindowControllerMode TvWindowControllerMode
    {
      get { return (TvWindowControllerMode)m_Settings.Get("TvWindowControllerMode", 1); }
      set { if (TvWindowControllerMode != value) { m_Settings.Set("TvWindowControllerMode", (int)value); OnPropertyChanged("TvWindowControllerMode"); } }
    }

    /// <summary>
    /// Gets or sets the TVWindow OSD display timespan.
    /// </summary>
    /// <value>The TVWindow OSD display timespan.</value>
    public TimeSpan TvWindowOsdDisplayTimeSpan
    {
      // Durations are stored as whole seconds. The setter truncates, so 2.9 s is saved as 2 s and
      // reads back as 2 s.
      get { return TimeSpan.FromSeconds(m_Settings.Get("TvWindowOsdDisplayTimeSpan", 2)); }
      set { if (TvWindowOsdDisplayTimeSpan != value) { m_Settings.Set("TvWindowOsdDisplayTimeSpan", (int)value.TotalSeconds); OnPropertyChanged("TvWindowOsdDisplayTimeSpan"); } }
    }

    /// <summary>
    /// Gets or sets the TVWindow TC display timespan.
    /// </summary>
    /// <value>The TVWindow TC display timespan.</value>
    public TimeSpan TvWindowTCDisplayTimeSpan
    {
      get { return TimeSpan.FromSeconds(m_Settings.Get("TvWindowTCDisplayTimeSpan", 3)); }
      set { if (TvWindowTCDisplayTimeSpan != value) { m_Settings.Set("TvWindowTCDisplayTimeSpan", (int)value.TotalSeconds); OnPropertyChanged("TvWindowTCDisplayTimeSpan"); } }
    }

    /// <summary>
    /// Gets or sets the step backward TimeSpan.
    /// </summary>
    /// <value>The step backward TimeSpan.</value>
    public TimeSpan StepBackwardTimeSpan
    {
      get { return TimeSpan.FromSeconds(m_Settings.Get("StepBackwardTimeSpan", 10)); }
      set { if (StepBackwardTimeSpan != value) { m_Settings.Set("StepBackwardTimeSpan", (int)value.TotalSeconds); OnPropertyChanged("StepBackwardTimeSpan"); } }
    }

    /// <summary>
    /// Gets or sets the step forward TimeSpan.
    /// </summary>
    /// <value>The step forward TimeSpan.</value>
    public TimeSpan StepForwardTimeSpan
    {
      get { return TimeSpan.FromSeconds(m_Settings.Get("StepForwardTimeSpan", 60)); }
      set { if (StepForwardTimeSpan != value) { m_Settings.Set("StepForwardTimeSpan", (int)value.TotalSeconds); OnPropertyChanged("StepForwardTimeSpan"); } }
    }


    /// <summary>
    /// Gets or sets the indication, whether the Windows screen saver shoud be
    /// disabled during playback or recording.
    /// </summary>
    /// <value>
    /// <c>true</c> if the screen saver should be disabled; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>Disabling the screen saver does not work for remote solutions (i.e. RDP) sessions.</remarks>
    public bool DisableScreenSaver
    {
      get { return m_Settings.Get("DisableScreenSaver", true); }
      set { if (DisableScreenSaver != value) { m_Settings.Set("DisableScreenSaver", value); OnPropertyChanged("DisableScreenSaver"); } }
    }

    /// <summary>
    /// Gets or sets the video renderer to be used for <see cref="TVWindow"/>.
    /// </summary>
    /// <value>The video renderer to be used for <see cref="TVWindow"/>.</value>
    public VideoRendererMode VideoRendererMode
    {
      get
      {
        // [Workaround] Fix VMR9 initialization failure
        VideoRendererMode result = (VideoRendererMode)m_Settings.Get("VideoRendererMode", VideoRendererMode.VMR9Windowed);
        if (result == VideoRendererMode.VMR9Windowless)
          result = VideoRendererMode.VMR9Windowed;
        return result;
      }
      set { if (VideoRendererMode != value) { m_Settings.Set("VideoRendererMode", (int)value); OnPropertyChanged("VideoRendererMode"); } }
    }

    /// <summary>
    /// Gets or sets the indication, whether the DXAV (DXVA - DirectX Video Acceleration) shoud be used, if supported.
    /// </summary>
    /// <value><c>true</c> if the DXVA (DirectX Video Acceleration) shoud be used; <c>false</c> otherwise; if supported.</value>
    public bool PreferDXVA
    {
      get { return m_Settings.Get("PreferDXVA", false); }
      set { if (PreferDXVA != value) { m_Settings.Set("PreferDXVA", value); OnPropertyChanged("PreferDXVA"); } }
    }

    public bool FullResolution
    {
      get { return m_Settings.Get("FullResolution", true); }
      set { if (FullResolution != value) { m_Settings.Set("FullResolution", value); OnPropertyChanged("FullResolution"); } }
    }
    
    public bool Deinterlace
    {
      get { return m_Settings.Get("Deinterlace", true); }
      set { if (Deinterlace != value) { m_Settings.Set("Deinterlace", value); OnPropertyChanged("Deinterlace"); } }
    }

    
    public bool PreferSPDIF
    {
      get { return m_Settings.Get("PreferSPDIF", false); }
      set { if (PreferSPDIF != value) { m_Settings.Set("PreferSPDIF", value);  OnPropertyChanged("PreferSPDIF"); } }
    }

    /// <summary>
    /// Gets or sets the indication, whether the EPG should be grabbed from any
    /// stream (<value>true</value>) or from the TS stream only (<value>false</value>).
    /// </summary>
    /// <value>
    /// <c>true</c> if EPG should be grabbed from any stream; otherwise from the TS stream only, <c>false</c>.
    /// </value>
    public bool EpgDecodeFar
    {
      get { return m_Settings.Get("EpgDecodeFar", false); }
      set { if (EpgDecodeFar != value) { m_Settings.Set("EpgDecodeFar", value); OnPropertyChanged("EpgDecodeFar"); } }
    }

    /// <summary>
    /// Gets or sets the indication, whether the timeshifting should start
    /// automatically when a TV tuner becomes available.
    /// </summary>
    /// <value>
    /// <c>true</c> if the timeshifting should be started automatically; otherwise, <c>false</c>.
    /// </value>
    public bool TimeshiftAutostart
    {
      get { return m_Settings.Get("TimeshiftAutostart", false); }
      set { if (TimeshiftAutostart != value) { m_Settings.Set("TimeshiftAutostart", value); OnPropertyChanged("TimeshiftAutostart"); } }
    }

    /// <summary>
    /// Gets or sets the timeshifting folder path.
    /// </summary>
    /// <value>The full path to timeshifting folder.</value>
    public string TimeshiftFolderPath
    {
      get 
      {
        string path = m_Settings.Get("TimeshiftFolderPath", string.Empty);
        // A blank or missing folder falls back to the temp path with its trailing separator
        // removed. The setter compares against this effective path, so setting it to the temp
        // folder while unset stores nothing.
        if (!Directory.Exists(path))
          path = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
        return path; 
      }
      set { if (TimeshiftFolderPath != value) { m_Settings.Set("TimeshiftFolderPath", value); OnPropertyChanged("TimeshiftFolderPath"); } }
    }

    /// <summary>
    /// Gets or sets the maximum available timeshifting duration for one channel. The minimum supported timespan is <see cref="TimeshiftMaxDurationMin"/>, the maximum supported duration is <see cref="TimeshiftMaxDurationMax"/>.
    /// </summary>
    /// <value>The maximum duration.</value>
    public TimeSpan TimeshiftMaxDuration
    {
      // The default is 7200 s, which is 2 hours.
      get { return TimeSpan.FromSeconds(m_Settings.Get("TimeshiftMaxDuration", 7200)); }
      set { if (TimeshiftMaxDuration != value) { m_Settings.Set("TimeshiftMaxDuration", (int)value.TotalSeconds); OnPropertyChanged("TimeshiftMaxDuration"); } }
    }

    /// <summary>
    /// Gets or sets the video recording folder path.
    /// </summary>
    /// <value>The full path to recording folder.</value>
    public string VideoRecordingFolderPath
    {
      get
      {
        string path = m_Settings.Get("VideoRecordingFolderPath", string.Empty);
        // A blank or missing folder falls back to My Videos. Setting that same folder while unset
        // stores nothing.
        if (!Directory.Exists(path))
          path = Shell.GetSpecialFolderPath(Shell.SpecialFolderEx.MyVideos);
        return path; 
      }
      set { if (VideoRecordingFolderPath != value) { m_Settings.Set("VideoRecordingFolderPath", value); OnPropertyChanged("VideoRecordingFolderPath"); } }
    }

    /// <summary>
    /// Gets or sets the audio recording folder path.
    /// </summary>
    /// <value>The full path to recording folder.</value>
    public string AudioRecordingFolderPath
    {
      get
      {
        string path = m_Settings.Get("AudioRecordingFolderPath", string.Empty);
        if (!Directory.Exists(path))
          path = Shell.GetSpecialFolderPath(Shell.SpecialFolderEx.MyMusic);
        return path; 
      }
      set { if (AudioRecordingFolderPath != value) { m_Settings.Set("AudioRecordingFolderPath", value); OnPropertyChanged("AudioRecordingFolderPath"); } }
    }

    /// <summary>
    /// Gets or sets the photo recording folder path.
    /// </summary>
    /// <value>The full path to recording folder.</value>
    public string PhotoRecordingFolderPath
    {
      get
      {
        string path = m_Settings.Get("PhotoRecordingFolderPath", string.Empty);
        if (!Directory.Exists(path))
          path = Shell.GetSpecialFolderPath(Shell.SpecialFolderEx.MyPictures);
        return path;
      }
      set { if (PhotoRecordingFolderPath != value) { m_Settings.Set("PhotoRecordingFolderPath", value); OnPropertyChanged("PhotoRecordingFolderPath"); } }
    }

    /// <summary>
    /// Gets or sets the transcoding output folder path.
    /// </summary>
    /// <value>The transcoding output folder path.</value>
    public string VideoTranscodingFolderPath
    {
      get
      {
        string path = m_Settings.Get("VideoTranscodingFolderPath", string.Empty);
        if (!Directory.Exists(path))
          path = Shell.GetSpecialFolderPath(Shell.SpecialFolderEx.MyVideos);
        return path; 
      }
      set { if (VideoTranscodingFolderPath != value) { m_Settings.Set("VideoTranscodingFolderPath", value); OnPropertyChanged("VideoTranscodingFolderPath"); } }
    }

    /// <summary>
    /// Gets or sets the recording task duration. The smallest supported timespan is <see cref="RecordingTaskDurationMin"/>, the maximum supported duration is <see cref="RecordingTaskDurationMax"/>.
    /// </summary>
    /// <value>The recording task duration.</value>
    public TimeSpan RecordingTaskDuration
    {
      get { return TimeSpan.FromSeconds(m_Settings.Get("RecordingTaskDuration", 7200)); }
      set { if (RecordingTaskDuration != value) { m_Settings.Set("RecordingTaskDuration", (int)value.TotalSeconds); OnPropertyChanged("RecordingTaskDuration"); } }
    }

    /// <summary>
    /// Gets or sets the recording task start offset. This ammount of time will be subtracted from the scheduled start time of a recording task. Maximum timespan is <see cref="RecordingTaskOffsetMax"/>.
    /// </summary>
    /// <value>The recording task start offset.</value>
    public TimeSpan RecordingTaskStartOffset
    {
      get
      {
        // The default is 300 s, which is 5 minutes.
        return TimeSpan.FromSeconds(m_Settings.Get("RecordingTaskStartOffset", 300));
      }
      set
      {
        if (RecordingTaskStartOffset != value)
        {
          m_Settings.Set("RecordingTaskStartOffset", (int)value.TotalSeconds);
          OnPropertyChanged("RecordingTaskStartOffset");
        }
      }
    }

    /// <summary>
    /// Gets or sets the recording task end offset. This ammount of time will be added to the scheduled end time of a recording task. Maximum timespan is <see cref="RecordingTaskOffsetMax"/>.
    /// </summary>
    /// <value>The recording task end offset.</value>
    public TimeSpan RecordingTaskEndOffset
    {
      get
      {
        return TimeSpan.FromSeconds(m_Settings.Get("RecordingTaskEndOffset", 300));
      }
      set
      {
        if (RecordingTaskEndOffset != value)
        {
          m_Settings.Set("RecordingTaskEndOffset", (int)value.TotalSeconds);
          OnPropertyChanged("RecordingTaskEndOffset");
        }
      }
    }

    /// <summary>
    /// Gets or sets the shutdown type when recording tasks are complete.
    /// </summary>
    /// <value>The shutdown type that should be used when all recording tasks are complete.</value>
    public ShutdownType RecordingTaskShutdownType
    {
      get
      {
        return (ShutdownType)m_Settings.Get("RecordingTaskShutdownType", 0);
      }
      set
      {
        if (RecordingTaskShutdownType != value)
        {
          m_Settings.Set("RecordingTaskShutdownType", (int)value);
          OnPropertyChanged("RecordingTaskShutdownType");
        }
      }
    }

    /// <summary>
    /// Gets or sets the region code.
    /// </summary>
    /// <value>The region code (two-letter ISO code).</value>
    public string RegionCode
    {
      // The default follows the current location. Setting null or the current location removes the
      // key, so the region follows the location again later.
      get { return m_Settings.Get("RegionCode", CountryHelper.CurrentLocation.TwoLetterISORegionName); }
      set
      {
        if (RegionCode != value)
        {
          // Setting null when the getter already returns a non-null value removes the key and
          // still raises the event.
          if ((value == null) || (value == CountryHelper.CurrentLocation.TwoLetterISORegionName))
            m_Settings.Remove("RegionCode");
          else
            m_Settings.Set("RegionCode", value);
          OnPropertyChanged("RegionCode");
        }
      }
    }

    /// <summary>
    /// Gets or sets the preferred audio language.
    /// </summary>
    /// <value>The two-letter ISO language name.</value>
    public string PreferredAudioLanguage
    {
      // The same pattern as RegionCode: with no stored value, the language follows the UI culture.
      get { return m_Settings.Get("PreferredAudioLanguage", Translator.Global.CurrentCulture.TwoLetterISOLanguageName); }
      set
      {
        if (PreferredAudioLanguage != value)
        {
          if ((value == null) || (value == Translator.Global.CurrentCulture.TwoLetterISOLanguageName))
            m_Settings.Remove("PreferredAudioLanguage");
          else
            m_Settings.Set("PreferredAudioLanguage", value);
          OnPropertyChanged("PreferredAudioLanguage");
        }
      }
    }

    /// <summary>
    /// Gets or sets the preferred audio format.
    /// </summary>
    /// <value>The preferred audio format.</value>
    public AudioFormat PreferredAudioFormat
    {
      get { return (AudioFormat)m_Settings.Get("PreferredAudioFormat", AudioFormat.Stereo); }
      set { if (PreferredAudioFormat != value) { m_Settings.Set("PreferredAudioFormat", (int)value); OnPropertyChanged("PreferredAudioFormat"); } }
    }

    /// <summary>
    /// Gets or sets the indication, whether the scrambled channels are visible to the user.
    /// </summary>
    /// <value>
    /// <c>true</c> if the scrambled channels should be disabled (not visible to the user); otherwise, <c>false</c>.
    /// </value>
    public bool DisableScrambledChannels
    {
      get { return m_Settings.Get("DisableScrambledChannels", true); }
      set { if (DisableScrambledChannels != value) { m_Settings.Set("DisableScrambledChannels", value); OnPropertyChanged("DisableScrambledChannels"); } }
    }

    /// <summary>
    /// Gets or sets the indication, whether the Major/Minor channel presentation and/or selection should be used.
    /// </summary>
    /// <value>
    /// <c>true</c> if the Major/Minor number channel presentation and/or selection should be used; otherwise, <c>false</c>.
    /// </value>
    public bool UseMajorMinorChannelIds
    {
      get { return m_Settings.Get("UseMajorMinorChannelIds", false); }
      set { if (UseMajorMinorChannelIds != value) { m_Settings.Set("UseMajorMinorChannelIds", value); OnPropertyChanged("UseMajorMinorChannelIds"); } }
    }

    /// <summary>
    /// Gets or sets the channel selection initialize delay in milliseconds.
    /// </summary>
    /// <value>The channel selection initialize delay in milliseconds.</value>
    public int InputDefaultInterval
    {
      // The default is 1750 ms.
      get { return m_Settings.Get("InputDefaultInterval", 1750); }
      set { if (InputDefaultInterval != value) { m_Settings.Set("InputDefaultInterval", value); OnPropertyChanged("InputDefaultInterval"); } }
    }

    #endregion

    #region methods
    public void Reset()
    {
      // Only default-type settings are removed. Every writable property is then announced. The
      // RegionCode notice re-derives UseMajorMinorChannelIds, which writes that setting again if
      // the country info differs from the default false.
      m_Settings.RemoveAll(SettingsType.Default);
      foreach (PropertyInfo pi in this.GetType().GetProperties())
      {
        if (pi.CanWrite)
          OnPropertyChanged(pi.Name);
      }
    }
    #endregion

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region IInitializable Members
    public void Initialize(IInitializationData config)
    {
      m_Settings = config.Settings;
      // The preferred audio language depends on the culture, so it must be re-checked whenever the
      // culture changes.
      Translator.Global.CultureChanged += OnLocalize;
    }
    public void Terminate(IInitializationData config)
    {
      m_Settings = null;
    }
    #endregion

    #region misc. private methods
    private void OnLocalize(CultureInfo culture)
    {
      // A stored language equal to the new culture is dropped so it keeps following the culture.
      // The event is always raised, since the default itself may have changed.
      if (PreferredAudioLanguage == Translator.Global.CurrentCulture.TwoLetterISOLanguageName)
        m_Settings.Remove("PreferredAudioLanguage");
      OnPropertyChanged("PreferredAudioLanguage");
    }

    private void OnPropertyChanged(string propertyName)
    {
      #region Trigger PropertyChanged event
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      #endregion

      #region Additional procssing
      // Listeners get the RegionCode notice before UseMajorMinorChannelIds is updated. That update
      // raises its own notice only if the value changes.
      switch (propertyName)
      {
        case "RegionCode":
          {
            CountryInfo info = CountryHelper.Global.GetCountryInfo(RegionCode);
            UseMajorMinorChannelIds = info.UseMajorMinorChannelIds;
            break;
          }
        default:
          break;
      }
      #endregion
    }
    #endregion
    #endregion
  }
}
