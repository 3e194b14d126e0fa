/*
 * Drives one PVR-manager recorder for a single recording. It allocates a device recorder for the
 * channel in Settings.Source and sets the format, codec and analog input. It writes to a unique
 * file derived from Settings.Destination. Each asynchronous start, pause or stop is waited on, so
 * these calls are synchronous. The allocated recorder lives in m_PvrRecorder from a successful
 * Prepare until Unprepare, Dispose or the next Prepare releases it, and its state changes are
 * republished as a WorkState property change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Assistant;

namespace WELTETIX.TV.Record
{
  #region Recorder

  public class Recorder : IRecorder
  //-----
  {
    private IInitializationData m_Config = null;
    private IConfiguration m_Configuration = null;
    private IRecordingSettings m_Settings = new RecordingSettings();

    /// <summary>
    /// Non-null only between a successful Prepare (recorder allocated and paused) and its release
    /// in DisposePvrRecorder; Run, Stop and WorkState all key off this field.
    /// </summary>
    private PvrManager.IRecorder m_PvrRecorder = null;

    #region construion/destruction

    public Recorder(IConfiguration configuration)
    {
      m_Configuration = configuration;
    }

    ~Recorder()
    //---------
    {
      Dispose(false);
      GC.SuppressFinalize(this);
      return;
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
    }

    private void Dispose(bool isDisposing)
    {
      // Both the explicit and the finalizer path only release the PVR recorder; isDisposing does
      // not change what happens.
      DisposePvrRecorder();
    }
    #endregion

    #region IInitialization

    public void Initialize(IInitializationData config)
    {
      // The first configuration is kept; later Initialize calls are ignored until Terminate clears
      // it.
      if (m_Config != null) { return; }
      m_Config = config;
    }

    public void Terminate(IInitializationData config)
    {
      if (m_Config == null) { return; }
      m_Config = null;
      return;
    }
    #endregion

    #region IRecorder Members

    public IList<IRecordingProfile> Profiles
    {
      get { return null; }
    }

    //-----------------------
    public IRecordingSettings Settings
    //-----------------------
    {
      get { return m_Settings; }
      set { m_Settings = value; }
    }

    //---------------------------
    public bool CanRecord
    /// <summary>
    /// Checks, whether recording would be possible
    /// </summary>
    //---------------------------
    {
      get
      {
        // CheckTuning is requested here but not in AllocRecorder, so this probe asks for more than
        // the allocation Prepare performs.
        RecorderAllocFlags allocFlags =
          RecorderAllocFlags.CheckTuning |
          RecorderAllocFlags.SuspendCards |
          RecorderAllocFlags.ForInitialization;

        // The probe recorder is local and never stored in m_PvrRecorder, so checking does not
        // disturb a prepared recording.
        PvrManager.IRecorder recorder = RecorderHelper.AllocPvrRecorder(
          m_Configuration.PvrManager, Channels, allocFlags);

        if (recorder == null)
          return false;
        if (recorder.IsAcquired)
        {
          recorder.Release();
        }
        // A successful allocation is released and disposed at once; true only means a recorder
        // could be obtained at this moment.
        recorder.Dispose();
        return true;
      }
    }

    /// <summary>
    /// Maps a format to its output file extension, e.g. Ts gives ".ts", Avi gives ".divx" and Pcm
    /// gives ".mpa"; formats not listed fall through to an empty string.
    /// </summary>
    public static string GetDestinationFilenameExtension(RecordingFormat format)
    {
      switch (format)
      {
        case RecordingFormat.Mpeg:
          return ".mpg";
        case RecordingFormat.Mpeg1:
          return ".mpg";
        case RecordingFormat.Ts:
          return ".ts";
        case RecordingFormat.Avi:
          return ".divx";
        case RecordingFormat.Mpg:
          return ".mpg";
        case RecordingFormat.Mp4:
          return ".mp4";
        case RecordingFormat.Pcm:
          return ".mpa";
      }

      return string.Empty;
    }

    /// <summary>
    /// Prepares recording or restarts recording after it is stopped.
    /// Note: recorder will be "paused" or stopped after function returns
    /// </summary>
    public void Prepare()
    {
      // AllocRecorder disposes any recorder left from an earlier Prepare, so a repeated Prepare
      // starts from a fresh allocation.
      AllocRecorder();
      if (m_PvrRecorder == null)
      {
        PTrace.DERR("Unable to acquire recorder!");
        return;
      }
      if (m_PvrRecorder.CurrentChannel == null)
      {
        PTrace.DERR("Acquired recorder has no CurrentChannel!");
        // Released here so that a recorder without a channel is never left in m_PvrRecorder.
        DisposePvrRecorder();
        return;
      }

      if (m_PvrRecorder.AnalogInput != null)
      {
        // Looks up stored picture and audio settings for exactly this device and input (And
        // operand); only the first match is applied, and with no match the input keeps its current
        // values.
        InputConfigFilter cfgFilter = new InputConfigFilter();
        cfgFilter.Operand = FilterOperand.And;
        cfgFilter.PvrSourceName = m_PvrRecorder.DeviceName;
        cfgFilter.PvrInputName = m_PvrRecorder.InputName;

        List<IInputConfig> inputConfigs = new List<IInputConfig>();
        m_Configuration.InputConfigManager.Get(inputConfigs, typeof(InputConfig), cfgFilter);
        if (inputConfigs.Count > 0)
        {
          IInputConfig inputConfig = inputConfigs[0];
          m_PvrRecorder.AnalogInput.Brightness = inputConfig.Brightness;
          m_PvrRecorder.AnalogInput.Contrast = inputConfig.Contrast;
          m_PvrRecorder.AnalogInput.Hue = inputConfig.Hue;
          m_PvrRecorder.AnalogInput.Saturation = inputConfig.Saturation;
          m_PvrRecorder.AnalogInput.AudioInput = inputConfig.AudioInput;
          m_PvrRecorder.AnalogInput.AudioLevel = inputConfig.AudioLevel;
        }
      }

      // A channel that is not an IDeviceChannel records as Mpeg, a radio device channel as Pcm, a
      // DVB tuner as Ts, and any other device channel as Mpeg.
      IDeviceChannel myChannel = m_PvrRecorder.CurrentChannel as IDeviceChannel;

      if (myChannel == null) //DeviceChannel
      {
        m_PvrRecorder.RecordingFormat = RecordingFormat.Mpeg;
      }
      else if (myChannel.ChannelType == ChannelType.Radio) //Audio Recording
      {
        m_PvrRecorder.RecordingFormat = RecordingFormat.Pcm;
      }
      else
      {
        m_PvrRecorder.RecordingFormat =
          TunerHelper.IsDvb(myChannel.TunerType) ?
          RecordingFormat.Ts :
          RecordingFormat.Mpeg;
      }
      PrepareCodecParameter(m_PvrRecorder);

      // Destination must hold a string path; its extension is replaced to match the format, so
      // "rec/show.tmp" recorded as Ts becomes "rec/show.ts".
      string sFilename = (string)m_Settings.Destination;
      sFilename = Path.ChangeExtension(sFilename, GetDestinationFilenameExtension(m_PvrRecorder.RecordingFormat));

      string sPath = Path.GetDirectoryName(sFilename);
      if (!Directory.Exists(sPath))
      {
        Directory.CreateDirectory(sPath);
      }
      m_PvrRecorder.DestinationPath = GetUniqueFilePath(sFilename);

      PTrace.D1("Prepare recording '{0}' @ {1} - {2}", new object[]{
        m_PvrRecorder.CurrentChannel.DisplayName,
        m_PvrRecorder.DeviceName,
        m_PvrRecorder.InputName});

      // Pausing leaves the recorder prepared but not yet writing; the wait makes Prepare return
      // only after the recorder has answered, and AsyncState carries that answer.
      IAsyncResult ar = m_PvrRecorder.Pause(null);
      ar.AsyncWaitHandle.WaitOne();
      if ((PvrManager.Result)ar.AsyncState != PvrManager.Result.Success)
      {
        // On failure the recorder is released, so WorkState reports Halted and a later Run
        // attempts a new Prepare.
        DisposePvrRecorder();
      }
    }

    /// <summary>
    /// Returns the path unchanged when no file exists there. Otherwise it appends _1, _2 and so on
    /// until a name is free, e.g. show.ts becomes show_1.ts, or show_2.ts when that is taken too.
    /// Each candidate is built from the original stem, so suffixes do not pile up.
    /// </summary>
    private string GetUniqueFilePath(string filePath)
    {
      if (!File.Exists(filePath))
      {
        return filePath;
      }

      String dirName = Path.GetDirectoryName(filePath);
      String fileNameWithOutExt = Path.GetFileNameWithoutExtension(filePath);
      String ext = Path.GetExtension(filePath);

      int count = 1;

      while (File.Exists(filePath))
      {
        filePath = Path.Combine(dirName, string.Format("{0}_{1}{2}", fileNameWithOutExt, count.ToString(), ext));
        count++;
      }

      return filePath;
    }

    //#########################################
    private void PrepareCodecParameter(PvrManager.IRecorder pvrRecorder)
    //#########################################
    {
      // the recorder type PS is used in case mpeg recording
      if (pvrRecorder.RecordingFormat != RecordingFormat.Mpeg)
      { return; }

      // Mode 1 is used when the advanced codec feature has no licence or an expired one, mode 2
      // otherwise; the comment below calls mode 1 PS.
      Licensing.ExpirationType expirationType = Licensing.LicensingManager.Global.GetExpirationType(Licensing.Features.MpegAdvancedCodec);

      int myMode = 
        expirationType== Licensing.ExpirationType.None ||
        expirationType == Licensing.ExpirationType.Expired ? 
        1 : 
        2;
      pvrRecorder.Type = myMode;

      // These encoder values are fixed for every Mpeg recording and are not read from Settings or
      // a profile.
      pvrRecorder.GopSize = 12;
      pvrRecorder.IPDistance = 3;
      pvrRecorder.Interlaced = false;
      pvrRecorder.MinQuant = 2;
      pvrRecorder.Quality = 1;

      #region Constrained vs Variable bit rate
      pvrRecorder.VariableBitRate = true; // VBR

      pvrRecorder.AverageBitRate = 6000000;
      pvrRecorder.MaximumBitRate = 8300000;

      pvrRecorder.LimiterBits = 3929800;
      pvrRecorder.LimiterLength = 401;
      #endregion

      #region Constant vs Not Constant
      // Closed GOPs are used only in mode 1.
      if (myMode == 1) // PS
      {
        pvrRecorder.GopClosed = true;
      }
      else
      {
        pvrRecorder.GopClosed = false;
      }
      #endregion
    }

    /// <summary>
    /// After this, WorkState reports Halted until the next Prepare.
    /// </summary>
    public void Unprepare()
    {
      DisposePvrRecorder();
    }

    /// <summary>
    /// Prepares and starts recording
    /// </summary>
    public void Run()
    {
      // If Prepare fails, m_PvrRecorder stays null and Run returns without starting anything;
      // callers see this through WorkState.
      if (m_PvrRecorder == null)
      {// Recording needs to be prepared first
        Prepare();
      }

      if (m_PvrRecorder != null)
      {
        PTrace.D1("Start recording '{0}' @ {1} - {2}", new object[]{
          m_PvrRecorder.CurrentChannel.DisplayName,
          m_PvrRecorder.DeviceName,
          m_PvrRecorder.InputName});

        // Blocks until the recorder has answered the run request; the result in AsyncState is not
        // checked here.
        IAsyncResult ar = m_PvrRecorder.Run(null);
        ar.AsyncWaitHandle.WaitOne();
      }
    }

    /// <summary>
    /// Stops recording, but keeps the recorder prepared 
    /// </summary>
    public void Stop()
    {
      // Does nothing without a prepared recorder; the recorder stays allocated, so Unprepare is
      // still needed to release it.
      if (m_PvrRecorder != null)
      {
        PTrace.D1("Stop recording '{0}' @ {1} - {2}", new object[]{
          m_PvrRecorder.CurrentChannel.DisplayName,
          m_PvrRecorder.DeviceName,
          m_PvrRecorder.InputName});

        IAsyncResult ar = m_PvrRecorder.Stop(null);
        ar.AsyncWaitHandle.WaitOne();
      }
    }

    public WorkState WorkState
    {
      get
      {
        // Having no recorder is reported as Halted, which covers both a recorder that was never
        // prepared and a failed preparation.
        if (m_PvrRecorder == null)
        {
          return WorkState.Halted;
        }
        return m_PvrRecorder.State;
      }
    }

    public int Result
    {
      get { return 0; }
    }
    #endregion

    #region INotifyPropertyChangeed Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    #region helper
    //#################################
    private void OnRecorderStateChanged(IPvrMgrObj sender)
    //#################################
    {
      OnPropertyChanged("WorkState");
    }

    /// <summary>
    /// A logical IChannel is expanded by the channel mapper into its device channels; any other
    /// Source is passed as a one-element list.
    /// </summary>
    private IList<IChannelBase> Channels
    {
      get
      {
        IList<IChannelBase> channels;
        if (m_Settings.Source is IChannel)
        {
          channels = m_Configuration.ChannelMapper.Channel2DeviceChannels(m_Settings.Source as IChannel);
        }
        else
        {
          channels = new List<IChannelBase>();
          channels.Add(m_Settings.Source as IChannelBase);
        }
        return channels;
      }
    }

    private void AllocRecorder()
    {
      if (m_PvrRecorder != null)
      {
        DisposePvrRecorder();
      }

      RecorderAllocFlags allocFlags =
        RecorderAllocFlags.SuspendCards |
        RecorderAllocFlags.ForInitialization;

      PvrManager.IRecorder recorder = RecorderHelper.AllocPvrRecorder(
        m_Configuration.PvrManager, Channels, allocFlags);

      // A failed allocation only logs and leaves m_PvrRecorder null.
      if (recorder != null)
      {
        recorder.StateChanged += OnRecorderStateChanged;
        m_PvrRecorder = recorder;
      }
      else
      {
        PTrace.DERR("No recorder found!");
      }
    }

    /// <summary>
    /// Does nothing when no recorder is held. Otherwise it unhooks the state handler first so the
    /// disposed recorder raises no more WorkState notifications. It then releases the recorder only
    /// if it is acquired, disposes it and clears the field.
    /// </summary>
    private void DisposePvrRecorder()
    {
      if (m_PvrRecorder != null)
      {
        m_PvrRecorder.StateChanged -= OnRecorderStateChanged;
        if (m_PvrRecorder.IsAcquired)
        {
          m_PvrRecorder.Release();
        }
        m_PvrRecorder.Dispose();
        m_PvrRecorder = null;
      }
    }
    #endregion
  }

  #endregion
}
