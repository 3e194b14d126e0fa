/*
 * Provides three device services built on a PVR source. An EPG decoder tunes a channel, starts a
 * decoder extension and watches its progress on a worker thread. A VBI decoder only starts and
 * stops a teletext decoder extension. A recorder configures a record mode, its file destination
 * and its codec parameters. In each one, OnPrepare sets up the source and the mode or extension
 * and reports failure through a Result, and OnRun starts the work; the two decoders also stop
 * their extension in OnStop. The EPG worker and OnStop share the ThreadRun flag, which is guarded
 * by the object's own monitor.
 */
using System;
using System.Drawing;

using WELTETIX.QUASL;
using WELTETIX.Misc.DirectShow;

using Interop.TaldeVel;

namespace WELTETIX.TV.PvrManager
{
  #region internal class EpgDecoder

  /// <summary>
  /// Decodes EPG data for the preset channel and reports new events through DataReceived while its
  /// worker thread runs.
  /// </summary>
  internal class EpgDecoder : PvrMgrObj, IEpgDecoder
  {
    public EpgDecoder() { }

    public WELTETIX.TV.Channels.IChannelBase CurrentChannel
    {
      get { return m_Channel; }
    }

    private WELTETIX.Misc.Util.EventHandlerT<IEpgDecoder> m_DataReceived;
    public event WELTETIX.Misc.Util.EventHandlerT<IEpgDecoder> DataReceived
    {
      // The synchronized add and remove take the instance lock, the same lock that ThreadRun uses.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { m_DataReceived = (WELTETIX.Misc.Util.EventHandlerT<IEpgDecoder>)Delegate.Combine(m_DataReceived, value); }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { m_DataReceived = (WELTETIX.Misc.Util.EventHandlerT<IEpgDecoder>)Delegate.Remove(m_DataReceived, value); }
    }

    public string ConnectionString { get; set; }
    public EpgContent Content { get; set; }
    public bool IsDecoding { get; private set; }

    public int Progress
    {
      get
      {
        if (m_Decoder == null ||
            m_Decoder.Status == null ||
            m_Decoder.Status.EventsEstimated == 0)
          return 0;

        // Integer percentage: for example, 37 received of 150 estimated gives 3700 / 150 = 24. A
        // missing decoder, a missing status or a zero estimate yields 0. The value is not clamped
        // if received exceeds the estimate.
        return m_Decoder.Status.EventsReceived * 100 / m_Decoder.Status.EventsEstimated;
      }
    }

    internal override DeviceInfo.Service GetServiceType()
    {
      return DeviceInfo.Service.EpgDecoder;
    }

    internal override void Initialize(PvrManager mgr, ISource src, 
                                      int inputIndex, WELTETIX.TV.Channels.IChannelBase presetChannel)
    {
      base.Initialize(mgr, src, inputIndex, presetChannel);
      // The preset channel is kept so that OnPrepare can tune it; it is also what CurrentChannel
      // returns.
      m_Channel = presetChannel;
    }

    /// <summary>
    /// Order matters here: the source must exist before a mode is chosen, and the channel is tuned
    /// only when a capture mode was found. The decoder extension is looked up afterwards and must
    /// expose the COM EPG decoder interface, or eNoDecoder is returned.
    /// </summary>
    protected override Result OnPrepare()
    {
      SetupSource();
      if (Pvr.Source == null)
        return Result.eSourceOffline;

      Pvr.Mode = PvrUtil.GetModeByName(Pvr, "capture");
      if (Pvr.Mode != null)
      {
        _SetChannel(m_Channel as WELTETIX.TV.Channels.IDeviceChannel);
      }

      // Retrieve EpgDecoder interface from PvrManager COM object.
      if (Pvr.Source.Extensions.Count == 0)
        return Result.eNoDecoder;

      IExtension ext = Pvr.Source.Extensions["EpgDecoder"];
      if (ext == null)
        return Result.eNoDecoder;

      m_Decoder = ext.Value as Interop.PcleEpgDecoderLib.IEpgDecoder;
      if (m_Decoder == null)
        return Result.eNoDecoder;

      // Setup the parameters.
      m_Decoder.ConnectionString = this.ConnectionString;

      return Result.eOK;
    }

    protected override void OnRun()
    {
      if (Pvr.Mode != null)
        Pvr.Run();

      if (m_Decoder == null)
        return;

      // IsDecoding becomes true only when a decoder exists, and is set before the thread starts;
      // OnStop clears it.
      IsDecoding = true;

      m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(Worker));
      // The worker spends most of its time sleeping between polls, so it runs below normal
      // priority.
      m_Thread.Priority = System.Threading.ThreadPriority.BelowNormal;
      m_Thread.Start();
    }

    protected override void OnPause()
    {
    }

    protected override void OnStop()
    {
      PTrace.D1("");
      // Clearing ThreadRun makes the worker leave its polling loops within one 500 ms sleep. Join
      // then waits for the worker to stop the decoder before the PVR itself is stopped.
      if (m_Thread != null && m_Thread.IsAlive)
      {
        ThreadRun = false;
        m_Thread.Join();
        m_Thread = null;
      }

      if (Pvr.Mode != null)
        Pvr.Stop();

      IsDecoding = false;
    }

    /// <summary>
    /// A null channel is a successful no-op. Tuning needs the current input to be an ITuner3.
    /// Antenna settings are applied before the channel, and any exception is logged and reported as
    /// eUnknown.
    /// </summary>
    protected virtual Result _SetChannel(WELTETIX.TV.Channels.IDeviceChannel channel)
    {
      if (channel == null)
        return Result.eOK;

      // Program device (driver).
      ITuner3 tuner3 = Source.CurrentInput as ITuner3;
      if (tuner3 == null)
        return Result.eTunerNotAvailable;

      try
      {
        SetAntenna(tuner3 as IAntennaConfig4, channel.AntennaConfig);
        tuner3.SetChannel3(new PvrChannel(channel));
      }
      catch (Exception ex)
      {
        PTrace.DERR("Channel={0} - Ex={1}", channel.DisplayName, ex.Message);
        return Result.eUnknown;
      }
      return Result.eOK;
    }

    /// <summary>
    /// Runs in two phases, polling every 500 ms. First it waits up to 10 seconds for EPG to become
    /// available. Then it collects events until 3 seconds pass without new ones, or until 120
    /// seconds have passed since EPG became available. Either phase ends early when ThreadRun is
    /// cleared.
    /// </summary>
    private void Worker()
    {
      ThreadRun = true;
      try
      {
        Interop.PcleEpgDecoderLib.EpgServices GuideServices = new Interop.PcleEpgDecoderLib.EpgServicesClass();
        m_Decoder.Start(this.Content, GuideServices);

        DateTime dt;

        // Wait for EPG availbility.
        dt = DateTime.Now.AddSeconds(10d);
        while (!m_Decoder.Status.EpgAvailable)
        {
          if (!ThreadRun)
          {
            PTrace.D1("EPG decoding aborted");
            break;
          }

          if (DateTime.Now >= dt)
          {
            PTrace.D1("No EPG available");
            break;
          }

          System.Threading.Thread.Sleep(500);
        }

        if (m_Decoder.Status.EpgAvailable)
        {
          int oldEvents = 0;

          // Wait until no more events are received for 3 seconds or timeout.
          DateTime now = DateTime.Now;
          DateTime progressDt = now.AddSeconds(3d);
          DateTime timeout = now.AddSeconds(120d);

          while (DateTime.Now < progressDt)
          {
            if (!ThreadRun)
            {
              PTrace.D1("EPG decoding aborted");
              break;
            }

            if (DateTime.Now >= timeout)
            {
              PTrace.D1("EPG decoding timeout");
              break;
            }

            // Each rise in EventsReceived pushes the 3-second quiet deadline forward and raises
            // DataReceived once, however many events arrived. For example, counts of 0, 40, 40,
            // 40, 40, 40, 40 end the loop about 3 seconds after 40 was first seen.
            if (oldEvents < m_Decoder.Status.EventsReceived)
            {
              oldEvents = m_Decoder.Status.EventsReceived;
              now = DateTime.Now;
              progressDt = now.AddSeconds(3d);
              if (m_DataReceived != null)
                m_DataReceived(this);
            }

            PTrace.D1("Decoded {0,4} / {1,4}", m_Decoder.Status.EventsReceived, m_Decoder.Status.EventsEstimated);

            System.Threading.Thread.Sleep(500);
          }

          // Events that arrived during the last sleep get one final notification.
          if (oldEvents < m_Decoder.Status.EventsReceived && m_DataReceived != null)
            m_DataReceived(this);
        }

        // The decoder is stopped on every path that leaves the loops without an exception.
        // ThreadRun is still true afterwards unless OnStop cleared it, so the self-stop below also
        // runs after a missing EPG or the 120-second timeout.
        m_Decoder.Stop();

        // The users are notified only if the decoding process ends by itself, not if aborted.
        if (ThreadRun)
          Stop(null);
      }
      catch (Exception ex)
      {
        // Any exception is logged and ends the worker without the self-stop.
        PTrace.DERR(ex.ToString());
      }
      finally
      {
        ThreadRun = false;
      }
    }

    /// <summary>
    /// Guarded by the instance lock because OnStop writes it from another thread while the worker
    /// polls it.
    /// </summary>
    bool ThreadRun 
    {
      get
      {
        lock (this)
        {
          return m_ThreadRun;
        }
      }
      set
      {
        lock (this)
        {
          m_ThreadRun = value;
        }
      }
    }

    WELTETIX.TV.Channels.IChannelBase m_Channel;
    Interop.PcleEpgDecoderLib.IEpgDecoder m_Decoder;
    System.Threading.Thread m_Thread;
    bool m_ThreadRun;
  }

  #endregion // internal class EpgDecoder

  #region internal class VbiDecoder

  /// <summary>
  /// Exposes the teletext cache of a VBI decoder extension. OnRun and OnStop only start and stop
  /// that extension and rely on OnPrepare having set m_Decoder.
  /// </summary>
  internal class VbiDecoder : PvrMgrObj, IVbiDecoder
  {
    public VbiDecoder() { }

    public object GetTeletextCache(WELTETIX.TV.Channels.IDeviceChannel channel)
    {
      if (m_Decoder == null)
        return Result.eNoVbiDecoder;

      if (channel == null)
        return null;

      // The channel is wrapped in a PvrChannel, as it is for tuning, and passed to the cache
      // lookup with a null first argument.
      PvrChannel pvrchan = new PvrChannel(channel);

      return m_Decoder.GetTeletextCache(null, pvrchan);
    }

    internal override DeviceInfo.Service GetServiceType()
    {
      return DeviceInfo.Service.VbiDecoder;
    }

    protected override Result OnPrepare()
    {
      // Unlike the EPG decoder, no mode or channel is set here; only the source and the extension
      // are required.
      SetupSource();
      if (Pvr.Source == null)
        return Result.eSourceOffline;

      // Retrieve VbiDecoder interface from PvrManager COM object.
      IExtension ext = Pvr.Source.Extensions["VbiDecoder"];
      if (ext == null)
        return Result.eNoVbiDecoder;

      m_Decoder = ext.Value as Interop.PcleVbiDecoderLib.IVbiDecoder;
      if (m_Decoder == null)
        return Result.eNoVbiDecoder;

      return Result.eOK;
    }

    protected override void OnRun()
    {
      m_Decoder.Start();
    }

    protected override void OnPause()
    {
    }

    protected override void OnStop()
    {
      m_Decoder.Stop();
    }

    private Interop.PcleVbiDecoderLib.IVbiDecoder m_Decoder;
  }
  #endregion // internal class VbiDecoder

  #region internal class Recorder

  /// <summary>
  /// Records the channel to DestinationPath in the format chosen by RecordingFormat, applying the
  /// size and encoder parameters to the record mode during OnPrepare.
  /// </summary>
  internal class Recorder : PvrChannelObj, IRecorder
  {
    internal override DeviceInfo.Service GetServiceType()
    {
      return DeviceInfo.Service.Recorder;
    }

    protected override Result OnPrepare()
    {
      // A destination path is required before anything on the device is touched.
      if (DestinationPath == null)
        return Result.eNoRecordFile;

      // Lock capturer.
      ICapturer3 capturer = _Capturer;
      // The capturer stays locked for the whole configuration, covering the compressor, timeshift,
      // source and mode. The lock is released when the using block ends, including on an early
      // return or a thrown exception.
      using (new CapturerLock(capturer))
      {

        // Program the TV compression mode.
        PvrUtil.SetCompressor(capturer);

        _SetTimeshiftParameters();

        SetupSource();

        // The integer value of RecordingFormat indexes s_RecFmt, so a value of 2 gives
        // "record.mpeg.ts". A value outside 0 to 6 throws.
        string modeName = "record." + s_RecFmt[(int)RecordingFormat];
        IPvrMode pvrmode = PvrUtil.GetModeByName(Pvr, modeName);
        if (pvrmode == null)
          return Result.eNoDestinationMode;

        //
        // Set the destination file name
        //

        IFileDestination pvrdst = pvrmode.Destination as IFileDestination;
        if (pvrdst == null)
          throw new PvrMgrException(Result.eUnknown, "Pvr mode has no destination");

        // A missing file destination, or a path the destination rejects, throws PvrMgrException
        // instead of returning a Result.
        if (!pvrdst.SetFile(DestinationPath))
          throw new PvrMgrException(Result.eFileNotSet, string.Format("File '{0}' cannot be set.", DestinationPath));


        //
        // Set the parameters of the destination
        //

        IParameters destparam = null;
        if (pvrdst != null)
        {
          destparam = pvrdst.Parameters;
          // Size.Empty leaves width and height untouched; otherwise both are written together.
          if (m_Size != Size.Empty)
          {
            destparam["Video.Width"].Value = m_Size.Width;
            destparam["Video.Height"].Value = m_Size.Height;
          }
          // The two frame parameters go to the destination's parameters, while all the encoding
          // parameters below go to the codec's.
          this.m_TopField.InitialApply(destparam);
          this.m_Interlaced.InitialApply(destparam);
        }

        IController codec = pvrmode.Codec;
        // Without a codec controller the encoding parameters are not applied, but preparation
        // still succeeds.
        if (codec != null)
        {
          IParameters param = codec.Parameters;

          this.m_FrameRate.InitialApply(param);
          this.m_Type.InitialApply(param);
          this.m_GopSize.InitialApply(param);
          this.m_GopClosed.InitialApply(param);
          this.m_MinQuant.InitialApply(param);
          this.m_Quality.InitialApply(param);
          this.m_VariableBitRate.InitialApply(param);
          this.m_AverageBitRate.InitialApply(param);
          this.m_MaximumBitRate.InitialApply(param);
          this.m_LimiterBits.InitialApply(param);
          this.m_LimiterLength.InitialApply(param);
          this.m_IPDistance.InitialApply(param);
          this.m_AudioSampleRate.InitialApply(param);
          this.m_AudioBitPerSample.InitialApply(param);
          this.m_AudioBitRate.InitialApply(param);
          this.m_AudioCRC.InitialApply(param);
          this.m_AudioQuality.InitialApply(param);
          this.m_AudioMode.InitialApply(param);
          this.m_AudioFormat.InitialApply(param);
        }

        //
        // Set the new mode
        //

        // Note: The mode must be set last, because at this point
        //       the mode parameter may not yet be setup.
        Pvr.Mode = pvrmode;
      }

      return Result.eOK;
    }

    protected override void OnRun()
    {
      base.OnStop();      
      try
      {
        string path = DestinationPath;
        // For .ts, .mpg and .mpa destinations, compared case-insensitively, the .pmf file with the
        // same base name is deleted before recording, so show.ts removes show.pmf. Any I/O error
        // is ignored so that recording still starts.
        string ext = System.IO.Path.GetExtension(path);
        if ((string.Compare(ext, ".ts", true) == 0) ||
            (string.Compare(ext, ".mpg", true) == 0) ||
            (string.Compare(ext, ".mpa", true) == 0))
        {
          path = path.Substring(0, path.Length - ext.Length) + ".pmf";
          if (System.IO.File.Exists(path))
            System.IO.File.Delete(path);
        }
      }
      catch { }

      base.OnRun();
    }

    public RecordingFormat RecordingFormat { get; set; }
    public string DestinationPath { get; set; }

    public Size Size
    {
      get { return m_Size; }
      set
      {
        m_Size = value;
        // The size is stored at once for the next OnPrepare and is also queued as a command that
        // writes it to the current destination.
        AddCommand(new Cmd(this, __SetSize));
      }
    }

    public FrameFormat TopField
    {
      get { return GetPvrParam(m_TopField, Destination); }
      set { SetPvrParam(m_TopField, Destination, value); }
    }
    public bool Interlaced 
    {
      get { return GetPvrParam(m_Interlaced, Destination); }
      set { SetPvrParam(m_Interlaced, Destination, value); }
    }
    
    public int FrameRate 
    {
      get { return GetPvrParam(m_FrameRate, Destination); }
      set { SetPvrParam(m_FrameRate, Destination, value); }
    }
    public int Type
    {
      get { return GetPvrParam(m_Type, Destination); }
      set { SetPvrParam(m_Type, Destination, value); }
    }
    public int GopSize
    {
      get { return GetPvrParam(m_GopSize, Destination); }
      set { SetPvrParam(m_GopSize, Destination, value); }
    }
    public bool GopClosed 
    {
      get { return GetPvrParam(m_GopClosed, Destination); }
      set { SetPvrParam(m_GopClosed, Destination, value); }
    }
    public int MinQuant
    {
      get { return GetPvrParam(m_MinQuant, Destination); }
      set { SetPvrParam(m_MinQuant, Destination, value); }
    }
    public int Quality
    {
      get { return GetPvrParam(m_Quality, Destination); }
      set { SetPvrParam(m_Quality, Destination, value); }
    }
    public bool VariableBitRate
    {
      get { return GetPvrParam(m_VariableBitRate, Destination); }
      set { SetPvrParam(m_VariableBitRate, Destination, value); }
    }
    public int AverageBitRate
    {
      get { return GetPvrParam(m_AverageBitRate, Destination); }
      set { SetPvrParam(m_AverageBitRate, Destination, value); }
    }
    public int MaximumBitRate
    {
      get { return GetPvrParam(m_MaximumBitRate, Destination); }
      set { SetPvrParam(m_MaximumBitRate, Destination, value); }
    }
    public int LimiterBits
    {
      get { return GetPvrParam(m_LimiterBits, Destination); }
      set { SetPvrParam(m_LimiterBits, Destination, value); }
    }
    public int LimiterLength
    {
      get { return GetPvrParam(m_LimiterLength, Destination); }
      set { SetPvrParam(m_LimiterLength, Destination, value); }
    }
    public int IPDistance
    {
      get { return GetPvrParam(m_IPDistance, Destination); }
      set { SetPvrParam(m_IPDistance, Destination, value); }
    }
    public int AudioSampleRate
    {
      get { return GetPvrParam(m_AudioSampleRate, Destination); }
      set { SetPvrParam(m_AudioSampleRate, Destination, value); }
    }
    public int AudioBitPerSample
    {
      get { return GetPvrParam(m_AudioBitPerSample, Destination); }
      set { SetPvrParam(m_AudioBitPerSample, Destination, value); }
    }
    public int AudioBitRate
    {
      get { return GetPvrParam(m_AudioBitRate, Destination); }
      set { SetPvrParam(m_AudioBitRate, Destination, value); }
    }
    public bool AudioCRC 
    {
      get { return GetPvrParam(m_AudioCRC, Destination); }
      set { SetPvrParam(m_AudioCRC, Destination, value); }
    }
    public int AudioQuality
    {
      get { return GetPvrParam(m_AudioQuality, Destination); }
      set { SetPvrParam(m_AudioQuality, Destination, value); }
    }
    /// <summary>
    /// AudioMode and AudioFormat are exposed as int and cast to and from the ACM_MPEG and
    /// WAVE_FORMAT enums, so any int passes through.
    /// </summary>
    public int AudioMode
    {
      get { return (int)GetPvrParam(m_AudioMode, Destination); }
      set { SetPvrParam(m_AudioMode, Destination, (ACM_MPEG)value); }
    }
    public int AudioFormat
    {
      get { return (int)GetPvrParam(m_AudioFormat, Destination); }
      set { SetPvrParam(m_AudioFormat, Destination, (WAVE_FORMAT)value); }
    }

    /// <summary>
    /// Runs as a queued command. It does nothing when there is no destination or the size is
    /// Size.Empty, and it returns null as its command result.
    /// </summary>
    private object __SetSize()
    {
      IController dest = Destination;
      if (dest != null)
      {
        IParameters param = dest.Parameters;
        if (m_Size != Size.Empty)
        {
          param["Video.Width"].Value = m_Size.Width;
          param["Video.Height"].Value = m_Size.Height;
        }
      }
      return null;
    }

    private Size m_Size = Size.Empty;
    /// <summary>
    /// Each PvrParam names one parameter key. OnPrepare applies them through InitialApply, and the
    /// properties above read and write them through GetPvrParam and SetPvrParam.
    /// </summary>
    private PvrParam<FrameFormat> m_TopField = new PvrParam<FrameFormat>("Video.TopField");
    private PvrParam<bool> m_Interlaced = new PvrParam<bool>("Video.Interlaced");

    private PvrParam<int> m_FrameRate = new PvrParam<int>("Video.FrameRate");
    private PvrParam<int> m_Type = new PvrParam<int>("Video.Type");
    private PvrParam<int> m_GopSize = new PvrParam<int>("Video.GopSize");
    private PvrParam<bool> m_GopClosed = new PvrParam<bool>("Video.GopClosed");
    private PvrParam<int> m_MinQuant = new PvrParam<int>("Video.MinQuant");
    private PvrParam<int> m_Quality = new PvrParam<int>("Video.Quality");
    private PvrParam<bool> m_VariableBitRate = new PvrParam<bool>("Video.VBR");
    private PvrParam<int> m_AverageBitRate = new PvrParam<int>("Video.AverageBitRate");
    private PvrParam<int> m_MaximumBitRate = new PvrParam<int>("Video.MaximumBitRate");
    private PvrParam<int> m_LimiterBits = new PvrParam<int>("Video.LimiterBits");
    private PvrParam<int> m_LimiterLength = new PvrParam<int>("Video.LimiterLength");
    private PvrParam<int> m_IPDistance = new PvrParam<int>("Video.IPDistance");
    private PvrParam<int> m_AudioSampleRate = new PvrParam<int>("Audio.SampleRate");
    private PvrParam<int> m_AudioBitPerSample = new PvrParam<int>("Audio.BitPerSample");
    private PvrParam<int> m_AudioBitRate = new PvrParam<int>("Audio.BitRate");
    private PvrParam<bool> m_AudioCRC = new PvrParam<bool>("Audio.CRC");
    private PvrParam<int> m_AudioQuality = new PvrParam<int>("Audio.Quality");
    private PvrParam<ACM_MPEG> m_AudioMode = new PvrParam<ACM_MPEG>("Audio.Mode");
    private PvrParam<WAVE_FORMAT> m_AudioFormat = new PvrParam<WAVE_FORMAT>("Audio.Format");

    /// <summary>
    /// Mode name suffixes indexed by the integer value of RecordingFormat, so their order must
    /// match that enum.
    /// </summary>
    private static string[] s_RecFmt =
    {
      "mpeg.ps",
      "mpeg.ps.direct",
      "mpeg.ts",
      "divx",
      "dvd",
      "mp4",
      "mpa",
    };
  }
  #endregion // internal class Recorder
}
