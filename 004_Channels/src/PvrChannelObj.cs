/*
 * Drives a device source's tuner for a PVR manager object: it tunes channels, keeps the last known
 * channel, raises channel and tune events, switches audio inputs and outputs, and lists or selects
 * media streams. Public calls such as CanSetChannel, SetChannel, the stream queries and
 * SelectStream wrap a double-underscore worker in a Cmd and pass it to AddCommand or
 * AddCommandSync. Most stream and channel workers take DeviceAutoLock and check the state again,
 * because it may change while the command waits in the queue. m_Channel, m_AntennaConfig and
 * m_VideoStandard are set by Initialize, updated by _SetChannel and the change-end callback, and
 * rebuilt from the device after a resync. SetupSource applies the video standard first, then
 * configures the capturer, then forces the cached channel back onto the tuner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Licensing;
using Interop.TaldeVel;


namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// Abstract base; derived classes may override _SetChannel to change how tuning is done, and they
  /// reach the stored video standard through VideoStandard.
  /// </summary>
  abstract class PvrChannelObj : PvrMgrObj, IPvrChannelObj
  {
    #region priv' vars

    /// <summary>
    /// Backing delegates for the public events. The matching On*3 callbacks raise them, except that
    /// OnRun and _SetChannel also raise begin and end directly for input channels and for devices
    /// without the Setget3 capability.
    /// </summary>
    private EventHandlerT<IPvrChannelObj, IChannelBase> m_ChannelChangeBegin;
    private EventHandlerT<IPvrChannelObj, IChannelBase> m_ChannelChangeEnd;
    private EventHandlerT<IPvrChannelObj, IChannelBase> m_ChannelChangeFailed;
    private EventHandlerT<IPvrChannelObj, IDeviceChannel> m_Tuned;
    private EventHandlerT<IPvrChannelObj, IDeviceChannel> m_TuneFailed;
    /// <summary>
    /// Last channel known to be set. Initialize sets it from the preset, _SetChannel sets it after
    /// a successful tune, OnChannelChangeEnd3 sets it when the unique key changes, and _OnResyncEnd
    /// rebuilds it from the device.
    /// </summary>
    IChannelBase m_Channel;
    /// <summary>
    /// Input channel for which OnRun already raised begin and end. It is compared by reference, so
    /// running again on the same instance raises nothing.
    /// </summary>
    IChannelBase m_InputChannelSet;
    /// <summary>
    /// Filled from the preset device channel, or else from the first non-null channel given to
    /// _SetChannel. It is passed to every conversion of a raw device channel into an
    /// IDeviceChannel.
    /// </summary>
    Configuration.IAntennaConfig m_AntennaConfig;
    tagAnalogVideoStandard m_VideoStandard;
    /// <summary>
    /// Exists only for analog inputs. It is dropped at resync start and recreated at resync end
    /// only when the device reports an input-type channel.
    /// </summary>
    AnalogInput m_AnalogInput;

    /// <summary>
    /// Identifiers passed to the device's get and set parameter calls. The ALT pid is read only
    /// when the primary pid yields zero or less.
    /// </summary>
    const int PARAM_CODEC_STREAMS = 0;
    const int PARAM_CHANNEL_STREAMS = 8196;
    const int PARAM_STREAM_TYPE = 12289;
    const int PARAM_STREAM_OBJECT = 12291;
    const int PARAM_STREAM_PID = 12304;
    const int PARAM_STREAM_PID_ALT = 12320;
    const int PARAM_INPUT_STREAMS = 16385;
    const int PARAM_VIDEO_STANDARD = 16416;

    #endregion

    #region IPvrChannelObj

    public event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeBegin
    {
      // Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe calls
      // don't overwrite each other's combined delegate.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_ChannelChangeBegin += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_ChannelChangeBegin -= value; }
    }

    public event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeEnd
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_ChannelChangeEnd += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_ChannelChangeEnd -= value; }
    }

    public event EventHandlerT<IPvrChannelObj, IChannelBase> ChannelChangeFailed
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_ChannelChangeFailed += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_ChannelChangeFailed -= value; }
    }

    public event EventHandlerT<IPvrChannelObj, IDeviceChannel> Tuned
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_Tuned += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_Tuned -= value; }
    }

    public event EventHandlerT<IPvrChannelObj, IDeviceChannel> TuneFailed
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_TuneFailed += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_TuneFailed -= value; }
    }

    /// <summary>
    /// The three timeshift settings are read only by _SetTimeshiftParameters; an empty directory
    /// and zero values count as unset there.
    /// </summary>
    public string TimeshiftDirectory { get; set; }

    public int TimeshiftBufferSize { get; set; }

    public int TimeshiftDuration { get; set; }

    /// <summary>
    /// <see cref="IPvrChannelObj.CanSetChannel"/>
    /// </summary>
    public bool CanSetChannel(IDeviceChannel channel)
    {
      // Runs __CanSetChannel synchronously on the command queue and unboxes its Result. Fail,
      // PluginInputNotReady, NullArgument and InvalidArgument all give false.
      return Result.Success == (Result)AddCommandSync(
        new Cmd<IDeviceChannel>(this, new Cmd<IDeviceChannel>.FnType(__CanSetChannel), channel));
    }

    /// <summary>
    /// <see cref="IPvrChannelObj.SetChannel"/>
    /// </summary>
    public IAsyncResult SetChannel(IDeviceChannel channel, EventHandlerT<object, object> finished)
    {
      // Queues a non-forced tune. Passing the same instance that is already cached returns Success
      // without touching the tuner; finished is handed to AddCommand for completion.
      return AddCommand(new Cmd<IDeviceChannel>(this, new Cmd<IDeviceChannel>.FnType(__SetChannel), channel), finished);
    }

    /// <summary>
    /// <see cref="IMediaSource.CurrentChannel"/>
    /// </summary>
    public IChannelBase CurrentChannelOfRunningDevice
    {
      get
      {
        // Asks the device for its channel instead of using the cache. A tuner input converts its
        // current channel. Any other input becomes an InputChannel with the stored standard when
        // its name counts as analog, and otherwise the result is null.
        IInput input = Source.CurrentInput;
        if(null == input)
          return null;
        ITuner3 tuner3 = input as ITuner3;
        if(null != tuner3)
        {
          IGetSetParamDisp channel = tuner3.GetChannel3() as IGetSetParamDisp;
          return PvrChannel.CreateDeviceChannel(channel, m_AntennaConfig);
        }
        string inputName = input.Name;
        if(!PvrUtil.IsAnalogInputName(inputName))
          return null;
        return new InputChannel(Source.Name, inputName, m_VideoStandard);
      }
    }

    /// <summary>
    /// <see cref="IMediaSource.CurrentChannel"/>
    /// </summary>
    public IChannelBase CurrentChannel
    {
      // Returns the cached value, which can differ from CurrentChannelOfRunningDevice until a
      // change-end callback or a resync refreshes it.
      get { return m_Channel; }
    }

    /// <summary>
    /// <see cref="IPvrChannelObj.AudioStreams"/>
    /// </summary>
    public IStreams<IAudioStream> AudioStreams
    {
      // Null unless the object is Running or Stopped. The info object decides which stream kinds
      // are built from the channel's stream list.
      get { return __GetStreams<IAudioStream>(new AudioStreamInfo()); }
    }

    /// <summary>
    /// <see cref="IPvrChannelObj.SubtitleStreams"/>
    /// </summary>
    public IStreams<ISubtitleStream> SubtitleStreams
    {
      get { return __GetStreams<ISubtitleStream>(new SubtitleStreamInfo()); }
    }

    public IAnalogInput AnalogInput
    {
      get { return m_AnalogInput; }
    }

    public string[] AudioOutputs
    {
      get
      {
        // A destination with fewer than two outputs is listed by its own name; otherwise each
        // output is listed as "output @ destination". For example, destination D with outputs A
        // and B gives "A @ D" and "B @ D". A non-device destination gives an empty array.
        List<string> outputs = new List<string>();

        IDeviceDestination devDst = Destination as IDeviceDestination;
        if (null == devDst)
          return outputs.ToArray();
        foreach (IAudioDestination d in devDst.CurrentOutput.AudioDestinations)
        {
          if (d.Outputs.Count < 2)
            outputs.Add(d.Name);
          else
          {
            foreach (IAudioOutput output in d.Outputs)
              outputs.Add(output.Name + " @ " + d.Name);
          }
        }

        // Writes each entry to the trace so the available names can be read in logs.
        foreach (string audio in outputs)
        {
          PTrace.D1(audio);
        }

        return outputs.ToArray();
      }
    }

    public string AudioOutput
    {
      get
      {
        // Builds the same "output @ destination" form that AudioOutputs lists, so a value read
        // here can be assigned back to the setter.
        IDeviceDestination devDst = Destination as IDeviceDestination;
        if (null == devDst)
          return null;
        IAudioDestination audio = devDst.CurrentOutput.CurrentAudioDestination;
        if (null == audio)
          return null;
        if (audio.Outputs.Count < 2)
          return audio.Name;
        IAudioOutput output = audio.CurrentOutput;
        if (null == output)
          return null;
        return output.Name + " @ " + audio.Name;
      }
      set
      {
        IDeviceDestination devDst = Destination as IDeviceDestination;
        if (null == devDst)
          return;
        // With one destination there is nothing to switch, so the value is ignored.
        if (1 == devDst.CurrentOutput.AudioDestinations.Count)
        {
          PTrace.DW("There is only a single audio destination!");
          return;
        }

        // Splitting "A @ D" gives "A " and " D", so audioName becomes D and outputName becomes A.
        // A plain "D" gives audioName D and a null outputName. Only the first two pieces are used.
        string[] vals = value.Split('@');
        string audioName = (vals.Length > 1) ? vals[1].Trim() : vals[0].Trim();
        string outputName = (vals.Length > 1) ? vals[0].Trim() : null;

        foreach (IAudioDestination aDst in devDst.CurrentOutput.AudioDestinations)
        {
          if(aDst.Name == audioName)
          {
            // The output is chosen on the destination before the destination is made current. If
            // no output name matches, the destination still switches with its existing output; an
            // unknown destination name changes nothing.
            if(null != outputName)
            {
              foreach (IAudioOutput o in aDst.Outputs)
              {
                if(o.Name == outputName)
                {
                  aDst.SetOutput(o);
                  break;
                }
              }
            }
            devDst.CurrentOutput.SetAudioDestination(aDst);
            break;
          }
        }
      }
    }

    public string[] AudioInputs
    {
      get
      {
        // Same naming as AudioOutputs, except that the threshold is zero: a source with one or
        // more inputs is always listed per input.
        List<string> audioInputs = new List<string>();
        foreach (IAudioSource audioSource in CurrentInput.AudioSources)
        {
          if (audioSource.Inputs.Count == 0)
            audioInputs.Add(audioSource.Name);
          else
          {
            foreach (IAudioInput input in audioSource.Inputs)
              audioInputs.Add(input.Name + " @ " + audioSource.Name);
          }
        }
        return audioInputs.ToArray();
      }
    }

    public string AudioInput
    {
      get 
      {
        // Mirrors the AudioInputs format so the result can be fed back to the setter.
        IAudioSource audio = CurrentInput.CurrentAudioSource;
        if (null == audio)
          return null;
        if(audio.Inputs.Count == 0)
          return audio.Name;
        IAudioInput input = audio.CurrentInput;
        if (null == input)
          return null;
        return input.Name + " @ " + audio.Name;
      }
      set 
      {
        // Refused while the capturer runs and ignored when there is only one source. Otherwise the
        // change is queued without a completion callback, so it takes effect later on the command
        // thread.
        if(IsCapturerRunning)
        {
          PTrace.DERR("Cannot set audio source while capturer is running!");
          return;
        }
        if (1 == CurrentInput.AudioSources.Count)
        {
          PTrace.DW("There is only a single audio source!");
          return;
        }
        AddCommand(new Cmd<string>(this, new Cmd<string>.FnType(__SetAudioInput), value));
      }
    }

    /// <summary>
    /// Parses the value as the AudioOutput setter does, choosing the inner input before switching
    /// the source. The source switch runs under a CapturerLock on _Capturer. Names that match
    /// nothing leave everything unchanged, and the null return is the command result.
    /// </summary>
    object __SetAudioInput(string value)
    {
      string[] vals = value.Split('@');
      string audioName = (vals.Length > 1) ? vals[1].Trim() : vals[0].Trim();
      string inputName = (vals.Length > 1) ? vals[0].Trim() : null;

      foreach (IAudioSource aSrc in CurrentInput.AudioSources)
      {
        if (aSrc.Name == audioName)
        {
          if (null != inputName)
          {
            foreach (IAudioInput inp in aSrc.Inputs)
            {
              if (inp.Name == inputName)
              {
                aSrc.SetInput(inp);
                break;
              }
            }
          }
          using(CapturerLock cap = new CapturerLock(_Capturer))
            CurrentInput.SetAudioSource(aSrc);
          break;
        }
      }
      return null;
    }

    /// <summary>
    /// <see cref="PvrMgrObj.OnChannelChangeBegin3"/>
    /// </summary>
    public override void OnChannelChangeBegin3(object Channel)
    {
      // The raw channel is converted only when a handler is subscribed. Exceptions from the
      // conversion or the handlers are traced rather than thrown back into the device callback.
      if(null != m_ChannelChangeBegin)
      {
        try
        {
          IDeviceChannel channel = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, m_AntennaConfig);
          m_ChannelChangeBegin(this, channel);
        }
        catch(Exception e)
        {
          PTrace.DERR(e.Message);
        }
      }
    }

    /// <summary>
    /// <see cref="PvrMgrObj.OnChannelChangeEnd3"/>
    /// </summary>
    public override void OnChannelChangeEnd3(object Channel)
    {
      // Also refreshes the cache, but only when a handler is subscribed and the raw channel is
      // non-null. A new unique key replaces m_Channel, while an equal key keeps the old instance
      // so reference checks in _SetChannel still match. If the conversion yields null, handlers
      // receive the cached channel.
      if(null != m_ChannelChangeEnd && null != Channel)
      {
        try
        {
          IChannelBase channel = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, 
            m_AntennaConfig);
          if(null != channel)
          {
            string channelID = ChannelHelper.GetUniqueKey(channel as IDeviceChannel);
            string cachedID = ChannelHelper.GetUniqueKey(m_Channel as IDeviceChannel);
            if(channelID != cachedID)
              m_Channel = channel;
          }
          else
          {
            channel = m_Channel;
          }
          m_ChannelChangeEnd(this, channel);
        }
        catch(Exception e)
        {
          PTrace.DERR(e.Message);
        }
      }
    }

    /// <summary>
    /// <see cref="PvrMgrObj.OnTuned3"/>
    /// </summary>
    public override void OnTuned3(object Channel)
    {
      // Same guard and tracing pattern as the change-begin callback; the cache is not touched.
      if(null != m_Tuned)
      {
        try
        {
          IDeviceChannel channel = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, m_AntennaConfig);
          m_Tuned(this, channel);
        }
        catch(Exception e)
        {
          PTrace.DERR(e.Message);
        }
      }
    }

    /// <summary>
    /// <see cref="PvrMgrObj.OnChannelChangeFailed3"/>
    /// </summary>
    public override void OnChannelChangeFailed3(object Channel)
    {
      // Failure is only reported; m_Channel keeps its previous value.
      if(null != m_ChannelChangeFailed)
      {
        try
        {
          IDeviceChannel channel = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, m_AntennaConfig);
          m_ChannelChangeFailed(this, channel);
        }
        catch(Exception e)
        {
          PTrace.DERR(e.Message);
        }
      }
    }

    /// <summary>
    /// <see cref="PvrMgrObj.OnTuneFailed3"/>
    /// </summary>
    public override void OnTuneFailed3(object Channel)
    {
      // Converts the raw channel and notifies subscribers; exceptions are traced and the cache is
      // left as it was.
      if(null != m_TuneFailed)
      {
        try
        {
          IDeviceChannel channel = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, m_AntennaConfig);
          m_TuneFailed(this, channel);
        }
        catch(Exception e)
        {
          PTrace.DERR(e.Message);
        }
      }
    }

    /// <summary>
    /// <see cref="PvrMgrObj"/>
    /// </summary>
    protected override void OnRun()
    {
      // After the base run, analog settings are applied again. Input channels get no tuner
      // callbacks, so begin and end are raised here once per channel instance, tracked through
      // m_InputChannelSet.
      base.OnRun();

      if(null != m_AnalogInput)
        m_AnalogInput.Apply();

      if (m_Channel is IInputChannel && m_InputChannelSet != m_Channel)
      {
        m_InputChannelSet = m_Channel;
        if(null != m_ChannelChangeBegin)
          m_ChannelChangeBegin(this, m_Channel);

        if(null != m_ChannelChangeEnd)
          m_ChannelChangeEnd(this, m_Channel);
      }
    }

    #endregion

    #region prot' int' props'

    /// <summary>
    /// Lets derived classes and Initialize(mgr, obj) read the standard that was copied from the
    /// preset or source object.
    /// </summary>
    protected tagAnalogVideoStandard VideoStandard { get { return m_VideoStandard; } }
    
    #endregion

    #region prot' virtuals

    /// <summary>
    /// <see cref="PvrMgrObj"/>
    /// </summary>
    protected override void SetupSource()
    {
      // The video standard must be on the input and source before the capturer and tuning are set
      // up. bForce makes _SetChannel tune even though m_Channel already equals the channel; an
      // input channel casts to null and is skipped.
      base.SetupSource();
      SetupVideoStandard();
      SetupCapturer();
      _SetChannel(m_Channel as IDeviceChannel, true);
    }

    /// <summary>
    /// Returns early when the directory is empty and both numbers are zero, leaving the buffer
    /// defaults. Otherwise, for example with only a directory set, Size takes element 2 of its own
    /// Range and MaxDuration stays unchanged. A duration of 60 is stored as 60000.
    /// </summary>
    protected void _SetTimeshiftParameters()
    {
      ICapturer3 dvrCapturer = _Capturer;
      if(null == dvrCapturer)
        return;

      if(string.IsNullOrEmpty(TimeshiftDirectory) && 0 == TimeshiftDuration && 0 == TimeshiftBufferSize)
        return;

      IBuffer buffer = dvrCapturer.Buffer;
      if(null == buffer)
        return;
      IParameters parameters = buffer.Parameters;
      if(null == parameters)
        return;

      if(!string.IsNullOrEmpty(TimeshiftDirectory))
        parameters["Directory"].Value = TimeshiftDirectory;

      if(0 != TimeshiftBufferSize)
        parameters["Size"].Value = TimeshiftBufferSize;
      else
        parameters["Size"].Value = parameters["Size"].Range[2];

      if(0 != TimeshiftDuration)
        parameters["MaxDuration"].Value = TimeshiftDuration * 1000;
    }

    /// <summary>
    /// A null channel succeeds without doing anything, and the first channel seen supplies the
    /// antenna config when none is known. A non-forced call with the cached instance succeeds
    /// without tuning. A non-tuner input gives PluginInputNotReady.
    /// </summary>
    protected virtual Result _SetChannel(IDeviceChannel channel, bool bForce)
    {
      if(null == channel)
        return Result.Success;

      if (null == m_AntennaConfig)
        m_AntennaConfig = channel.AntennaConfig;

      if(!bForce && m_Channel == channel)
        return Result.Success;

      ITuner3 tuner = Source.CurrentInput as ITuner3;
      if(null == tuner)
        return Result.PluginInputNotReady;


      // Without the Setget3 capability, the requested channel is not sent to the tuner. The
      // tuner's present channel is read, cached and reported through begin and end as if a change
      // had happened, and the call returns Success.
      if(0 == (Capabilities & VendorCapabilities.Setget3Interface))
      {
        object param = tuner.GetChannel3();
        m_Channel = PvrChannel.CreateDeviceChannel(param as IGetSetParamDisp, m_AntennaConfig);
        OnChannelChangeBegin3(param);
        OnChannelChangeEnd3(param);

        return Result.Success;
      }

      try
      {
        // The capturer stays locked while the antenna and channel are set, and finally always
        // unlocks it. A thrown exception returns ChannelTuneFailed and leaves m_Channel unchanged.
        _Capturer.Lock();
        SetAntenna(tuner as IAntennaConfig4, channel.AntennaConfig);
        tuner.SetChannel3(new PvrChannel(channel));
      }
      catch(Exception e)
      {
        PTrace.DERR("Channel={0} - Ex={1}", channel.DisplayName, e.Message);
        return Result.ChannelTuneFailed;
      }
      finally
      { 
        _Capturer.Unlock();
      }
      // The cache is updated only after the tuner accepted the channel.
      m_Channel = channel;
      return Result.Success;
    }

    

    /// <summary>
    /// <see cref="PvrMgrObj"/>
    /// </summary>
    /// <param name="src"></param>
    internal override void Initialize(PvrManager mgr, ISource src, int inputIndex, IChannelBase presetChannel)
    {
      // A preset device channel supplies both antenna config and video standard, an input channel
      // only the standard, and anything else leaves the defaults. The analog input helper is
      // created only when TunerHelper reports the input name as analog.
      base.Initialize(mgr, src, inputIndex, presetChannel);

      m_Channel = presetChannel;
      
      IDeviceChannel deviceChannel = presetChannel as IDeviceChannel;
      if(null != deviceChannel)
      {
        m_AntennaConfig = deviceChannel.AntennaConfig;
        m_VideoStandard = deviceChannel.VideoStandard;
      }
      else
      {
        IInputChannel inputChannel = presetChannel as IInputChannel;
        if(null != inputChannel)
          m_VideoStandard = inputChannel.VideoStandard;
      }

      if(TunerHelper.IsAnalog(InputName))
        m_AnalogInput = new AnalogInput(this);
    }

    /// <summary>
    /// <see cref="PvrMgrObj"/>
    /// </summary>
    /// <param name="obj"></param>
    internal override void Initialize(PvrManager mgr, PvrMgrObj obj)
    {
      // Copies the other object's cached channel and standard, and its antenna config only when
      // that channel is a device channel. If obj is not a PvrChannelObj, only the base state is
      // copied.
      base.Initialize(mgr, obj);
      PvrChannelObj channelObj = obj as PvrChannelObj;
      if(null != channelObj)
      {
        m_Channel = channelObj.CurrentChannel;
        m_VideoStandard = channelObj.VideoStandard;
        IDeviceChannel deviceObj = m_Channel as IDeviceChannel;
        if(null != deviceObj)
          m_AntennaConfig = deviceObj.AntennaConfig;
      }
    }

    protected override Result _OnResyncStart(ModeNotification notification)
    {
      // State events stay off until _OnResyncEnd turns them back on. The PVR and analog helper are
      // released only when stopping succeeded or returned ResourceNotAvailable; other results keep
      // them and are passed back.
      StateEventsEnabled = false;
      Result result = (Result)_Stop();
      if (Result.Success == result || Result.ResourceNotAvailable == result)
      {
        _ReleasePvr();
        m_AnalogInput = null;
      }
      return result;
    }

    protected override Result _OnResyncEnd(ModeNotification notification)
    {
      // The cache is rebuilt from what the device reports, not from the pre-resync value. Events
      // are enabled again whatever _Run returns.
      m_Channel = CurrentChannelOfRunningDevice;
      if (null != m_Channel && ChannelType.Input == m_Channel.ChannelType)
        m_AnalogInput = new AnalogInput(this);
      Result result = (Result)_Run();
      StateEventsEnabled = true;
      return result;
    }

    #endregion

    #region internal methods

    /// <summary>
    /// Returns 0 outside Running or Stopped without queueing anything; the worker checks the state
    /// again under the device lock.
    /// </summary>
    internal int GetCurrentStreamPid(MediaStream.LogicalType type)
    {
      if (WorkState.Running != State && WorkState.Stopped != State)
        return 0;

      return (int)AddCommandSync(new Cmd<MediaStream.LogicalType>(this, new Cmd<MediaStream.LogicalType>.FnType(__GetCurrentStreamPid), type));
    }

    /// <summary>
    /// Cmd carries one argument, so the stream and its logical type travel together in this struct.
    /// </summary>
    private struct __selstream_t
    {
      public IMediaStream stream;
      public MediaStream.LogicalType logtype;
    }

    object __GetCurrentStreamPid(MediaStream.LogicalType type)
    {
      using (MutexAutoLock xlck = DeviceAutoLock)
      {
        if (WorkState.Running != State && WorkState.Stopped != State)
          return 0;

        IMediaStreams3 tvInputStreams = GetDstStreams();
        if(null == tvInputStreams)
          return 0;

        // The collection is indexed from 1 to Count. The first stream whose logical type matches
        // gives the pid; if reading it throws, the error is traced and the search goes on. No
        // match gives 0.
        for (int i = 1, c = tvInputStreams.Count; i <= c; i++)
        {
          IGetSetParamDisp param = tvInputStreams[i] as IGetSetParamDisp;
          if (null == param)
            continue;
          int streamTypeRaw = -1;
          param.GetLongParam(PARAM_STREAM_TYPE, ref streamTypeRaw);
          MediaStream.LogicalType streamType = MediaStream.GetLogicalType((_MediaStreamType)streamTypeRaw);
          if (streamType == type)
          {
            try { return GetStreamPid(param); }
            catch (Exception e) { PTrace.DERR(e.Message); }
          }
        }

        return 0;
      }
    }

    /// <summary>
    /// Returns ResourceNotAvailable outside Running or Stopped; otherwise it waits for the queued
    /// worker's result.
    /// </summary>
    internal Result SelectStream(IMediaStream stream, MediaStream.LogicalType logtype)
    {
      if (WorkState.Running != State && WorkState.Stopped != State)
        return Result.ResourceNotAvailable;

      __selstream_t selstr;
      selstr.stream = stream;
      selstr.logtype = logtype;

      return (Result)AddCommandSync(new Cmd<__selstream_t>(this, new Cmd<__selstream_t>.FnType(__SelectStream), selstr));
    }

    /// <summary>
    /// Compares the channel's available streams with the active destination streams. For a wanted
    /// pid of 258 with channel audio pids 257 and 258 and 257 active, 258 is missing so its object
    /// is fetched, and 257 has a similar type so it is removed. 258 is then added.
    /// </summary>
    object __SelectStream(__selstream_t s)
    {
      using (MutexAutoLock xlck = DeviceAutoLock)
      {
        if (WorkState.Running != State && WorkState.Stopped != State)
          return Result.ResourceNotAvailable;

        IMediaStreams3 channelStreams = GetMediaStreamsFromChannel();
        if (null == channelStreams)
          return Result.NotAvailable;

        IMediaStreams3 tvInputStreams = GetDstStreams();
        if (null == tvInputStreams)
          return Result.NotAvailable;

        DumpStreams(channelStreams, "Channel Streams:");
        DumpStreams(tvInputStreams, "Codec Streams before selection:");

        int desiredPid = 0;
        _MediaStreamType streamType = 0;

        // A null stream leaves pid and type at 0, so every similar-type stream is removed and
        // nothing is added, unless a channel stream reports pid 0 and type 0.
        if (null != s.stream)
        {
          desiredPid = s.stream.Pid;
          streamType = s.stream.Type;
        }

        object stream = null;

        // Channel streams are walked from last to first. Each destination index is looked up again
        // before removal, so earlier removals don't leave stale indices.
        for (int irev = channelStreams.Count; irev > 0; irev--)
        {
          try
          {
            IGetSetParamDisp param = channelStreams[irev] as IGetSetParamDisp;
            if (null == param)
              continue;

            int pid = GetStreamPid(param);

            int channelStreamType = -1;
            param.GetLongParam(PARAM_STREAM_TYPE, ref channelStreamType);

            if (pid == desiredPid && channelStreamType == (int)streamType)
            {
              int index = GetStreamIndex(tvInputStreams, pid, channelStreamType);
              // A negative index means the wanted stream is not active yet, so its object is
              // fetched for adding.
              if (0 > index)
              {
                param.GetObjectParam(PARAM_STREAM_OBJECT, ref stream);
              }
            }

            if (MediaStream.IsSimilarType(s.logtype, param) && !(pid == desiredPid && channelStreamType == (int)streamType))
            {
              int index = GetStreamIndex(tvInputStreams, pid, channelStreamType);
              if (0 <= index)
                tvInputStreams.Remove(index);
            }
          }
          catch(Exception e)
          {
            PTrace.DERR(e.Message);
          }
        }

        // The chosen stream is added once, after all removals. Success is returned even when
        // nothing matched or the add failed.
        if (null != stream)
        {
          try { tvInputStreams.Add(stream); }
          catch(Exception e) { PTrace.DERR(e.Message); }
        }

        DumpStreams(tvInputStreams, "Codec Streams after selection:");

        return Result.Success;
      }
    }

    /// <summary>
    /// Prefers the stream collection of the current PVR mode's codec and falls back to the input's
    /// collection when that is null.
    /// </summary>
    IMediaStreams3 GetDstStreams()
    { 
      IMediaStreams3 streams = GetMediaStreamsFromCodec();
      if (null == streams)
        return GetMediaStreamsFromInput();
      return streams;
    }

    /// <summary>
    /// Any exception along the Pvr, mode and codec chain is traced and turns into null.
    /// </summary>
    IMediaStreams3 GetMediaStreamsFromCodec()
    {
      try
      {
        IPvr3 pvr3 = Pvr;
        if (null == pvr3)
          return null;

        IPvrMode mode = pvr3.Mode;
        if (null == mode)
          return null;

        IGetSetParamDisp param = mode.Codec as IGetSetParamDisp;
        if(null == param)
          return null;

        object o = null;
        param.GetObjectParam(PARAM_CODEC_STREAMS, ref o);

        return o as IMediaStreams3;
      }
      catch(Exception e)
      {
        PTrace.DERR("Get codec parameter failed. {0} ", e.Message);
      }
      return null;
    }

    /// <summary>
    /// Unlike the codec path, this one has no try block, so parameter call exceptions reach the
    /// caller.
    /// </summary>
    IMediaStreams3 GetMediaStreamsFromInput()
    {
      IGetSetParamDisp input = Source.CurrentInput as IGetSetParamDisp;
      if (null == input)
        return null;

      object o = null;
      input.GetObjectParam(PARAM_INPUT_STREAMS, ref o);

      return o as IMediaStreams3;
    }

    /// <summary>
    /// Reads the streams listed by the tuner's current channel; a non-tuner input or a channel
    /// without the parameter interface gives null.
    /// </summary>
    IMediaStreams3 GetMediaStreamsFromChannel()
    {
      ITuner3 tuner = Source.CurrentInput as ITuner3;
      if(null == tuner)
        return null;

      IGetSetParamDisp channel = tuner.GetChannel3() as IGetSetParamDisp;
      if(null == channel)
        return null;

      object o = null;
      channel.GetObjectParam(PARAM_CHANNEL_STREAMS, ref o);
      return o as IMediaStreams3;
    }

    /// <summary>
    /// Starts at -1 and reads the primary pid. A result of zero or less, such as 0, causes the
    /// alternate parameter to be read into the same variable.
    /// </summary>
    static int GetStreamPid(IGetSetParamDisp stream)
    {
      int pid = -1;
      // obtain pid (audio/video pid)

      stream.GetLongParam(PARAM_STREAM_PID, ref pid);
      if (0 >= pid)
        stream.GetLongParam(PARAM_STREAM_PID_ALT, ref pid);

      return pid;
    }
    
    /// <summary>
    /// Searches from last to first and returns the 1-based index of a stream with the same pid and
    /// raw type, or -1. With duplicates, the highest index wins.
    /// </summary>
    static int GetStreamIndex(IMediaStreams3 streams, int desiredPid, int desiredType)
    {
      for (int i = streams.Count; i > 0; i--)
      {
        IGetSetParamDisp stream = streams[i] as IGetSetParamDisp;
        if (null != stream)
        {
          int pid = GetStreamPid(stream);
          if (pid == desiredPid)
          {
            int type = -1;
            stream.GetLongParam(PARAM_STREAM_TYPE, ref type);
            if (type == desiredType)
              return i;
          }
        }
      }
      return -1;
    }
   
    static void DumpStreams(IMediaStreams3 streams, string caption)
    {
    }

    #endregion

    #region priv' methods

    /// <summary>
    /// Non-forced, so queued SetChannel calls with the cached instance are skipped.
    /// </summary>
    object __SetChannel(IDeviceChannel channel)
    {
      return _SetChannel(channel, false);
    }

    /// <summary>
    /// Runs only for inputs that PvrUtil says support a standard. The standard goes to the input
    /// parameter when that interface exists, and its derived width, height and frame rate always go
    /// to the source parameters.
    /// </summary>
    void SetupVideoStandard()
    {
      IInput input = Source.CurrentInput;
      if(PvrUtil.SupportsVideoStandard(input))
      {
        tagAnalogVideoStandard videoStd = VideoStandard;
        IGetSetParamDisp paramDisp = input as IGetSetParamDisp;
        if(null != paramDisp)
        {
          paramDisp.SetLongParam(PARAM_VIDEO_STANDARD, (int)videoStd);
        }

        //Need to set video standard and media type on source parameters for individual channel formats 
        //until the next DS filter release.
        IParameters srcParams = Source.Parameters;
        int width, height, frameRate;
        PvrUtil.GetAnalogVideoStandardParams(videoStd, out width, out height, out frameRate);
        srcParams["Video.Width"].Value = width;
        srcParams["Video.Height"].Value = height;
        srcParams["Video.FrameRate"].Value = frameRate; 
      }
    }

    /// <summary>
    /// FM, analog and the digital family each use their own tuner interface, and all digital kinds
    /// go through IDVBTTuner. VMR and DV succeed without action. An input that lacks the expected
    /// interface still returns Success; unknown types return PluginInputNotReady.
    /// </summary>
    private Result __SetTunerCountryCode(int countryCode)
    {
      IInput input = Source.CurrentInput;
      switch(TunerType)
      {
        case _TunerType.TunerType_FMRadio:
          {
            IFMRadioTuner FMRadioTuner = input as IFMRadioTuner;
            if(null != FMRadioTuner)
              FMRadioTuner.SetCountryCode(countryCode);
          }
          break;
        case _TunerType.TunerType_Analog:
          {
            IAnalogTvTuner atvTuner = input as IAnalogTvTuner;
            if(null != atvTuner)
              atvTuner.SetCountryCode(countryCode);
          }
          break;
        case _TunerType.TunerType_DvbT:
        case _TunerType.TunerType_Digital:
        case _TunerType.TunerType_DvbC:
        case _TunerType.TunerType_ATSC:
          {
            IDVBTTuner DVBTTuner = input as IDVBTTuner;
            if(null != DVBTTuner)
              DVBTTuner.SetCountryCode(countryCode);
          }
          break;
        case _TunerType.TunerType_VMR:
        case _TunerType.TunerType_DV:
          break;
        default:
          PTrace.DERR("__SetTunerCountryCode on invalid Tuner");
          return Result.PluginInputNotReady;// invalid tuner type   
      }//switch

      return Result.Success;
    }

    /// <summary>
    /// Skipped when there is no capturer or compressor, or when the compressor exposes no
    /// parameters; otherwise the fixed encoder settings below are written.
    /// </summary>
    private void SetupCapturer()
    {
      ICapturer3 dvrCapturer = Pvr.Capturer;
      if (null == dvrCapturer)
        return;

      IController compressor = dvrCapturer.Compressor;
      if (null == compressor)
        return;

      IParameters videoParams = compressor.Parameters;
      if (0 == videoParams.Count)
        return;

      ExpirationType expiration = LicensingManager.Global.GetExpirationType(Features.VideoRecordingFunc);
      // Only Ok or Invalid expiration gives type 1; any other expiration value gives 2, which also
      // sets GopClosed to false below.
      int type = ((ExpirationType.Ok == expiration || ExpirationType.Invalid == expiration) ? 1 : 2);

      videoParams["Video.Type"].Value = type;            //1-DVBS SD, 2-DVBS HD;

      videoParams["Video.GopSize"].Value = 12;           //Should pass one of below values for DVD compatibility
      videoParams["Video.IPDistance"].Value = 3;         //12 for NTSC; 15 for PAL and SECAM

      videoParams["Video.Interlaced"].Value = false;
      videoParams["Video.MinQuant"].Value = 2;       //MinQuant: This value determines the minimum quantization allowed. 
      videoParams["Video.Quality"].Value = 1;        //Quantization:The value could be 1, 2, 3, 4 and 5, 5 for most detailed.
      videoParams["Video.VBR"].Value = true;         //true -- VBR, false -- CBR

      videoParams["Video.AverageBitRate"].Value = 6000000;
      videoParams["Video.MaximumBitRate"].Value = 8300000;
      videoParams["Video.LimiterBits"].Value = 3929800;
      videoParams["Video.LimiterLength"].Value = 401;

      //Only valid for SD.
      if (1 == type)
      {
        videoParams["Video.GopClosed"].Value = true;
      }
      else
      {
        videoParams["Video.GopClosed"].Value = false;
      }
    }

    /// <summary>
    /// Under the device lock, a missing source gives NullArgument, a non-tuner input
    /// PluginInputNotReady, and an incompatible tuner type or another device Fail. Any exception,
    /// for example from a null channel, gives InvalidArgument.
    /// </summary>
    object __CanSetChannel(IDeviceChannel channel)
    {
      try
      {
        using (MutexAutoLock xdt = DeviceAutoLock)
        {
          IDeviceSource devSrc = Source;
          if (null == devSrc)
            return Result.NullArgument;

          ITuner3 tuner = devSrc.CurrentInput as ITuner3;

          if (null == tuner)
            return Result.PluginInputNotReady;

          if (!TunerHelper.IsCompatible(TunerType, channel.TunerType) || channel.Device != DeviceName)
            return Result.Fail;

          // An analog channel is accepted only when the cached channel is a device channel with
          // the same video standard; an input or null cache gives Fail.
          if(_TunerType.TunerType_Analog == channel.TunerType)
          {
            IDeviceChannel currentChannel = CurrentChannel as IDeviceChannel;
            if (null == currentChannel || channel.VideoStandard != currentChannel.VideoStandard)
              return Result.Fail;
          }

          return Result.Success;
        }
      }
      catch
      {
      }
      return Result.InvalidArgument;
    }

    #region streams

    /// <summary>
    /// Outside Running or Stopped this returns null. Otherwise the worker's list is cast to
    /// IStreams&lt;TStream&gt;, so the info object's collection must implement that interface.
    /// </summary>
    IStreams<TStream> __GetStreams<TStream>(IStreamInfo info)
    {
      if (WorkState.Running != State && WorkState.Stopped != State)
        return null;
      return (IStreams<TStream>)AddCommandSync(new Cmd<IStreamInfo>(this, new Cmd<IStreamInfo>.FnType(__GetStreams), info));
    }

    /// <summary>
    /// The info object creates the collection and decides per stream whether an object is built;
    /// null results are skipped. With no channel streams, the empty collection is returned.
    /// </summary>
    object __GetStreams(IStreamInfo streaminfo)
    {
      if (WorkState.Running != State && WorkState.Stopped != State)
        return null;

      IDeviceSource devSrc;

      using (MutexAutoLock xdt = DeviceAutoLock)
      {
        devSrc = Source;
        // The state is checked again under the lock, because it may change between queueing and
        // execution.
        if (null == devSrc || WorkState.Running != State && WorkState.Stopped != State)
          return null;

        IList streamList = streaminfo.CreateStreamCollection(this);

        IMediaStreams3 streams = GetMediaStreamsFromChannel();
        if (null != streams)
        {
          for (int i = 1, c = streams.Count; i <= c; i++)
          {
            IGetSetParamDisp param = streams[i] as IGetSetParamDisp;
            if(null == param)
              continue;
            IGetSetParamDispWrapper isParam = new IGetSetParamDispWrapper(param);
            _MediaStreamType type = (_MediaStreamType)isParam.GetLong(PARAM_STREAM_TYPE);
            IMediaStream stream = streaminfo.CreateStream(isParam, type);
            if(null != stream)
              streamList.Add(stream);
          }
        }

        return streamList;
      }
    }
    #endregion

    #endregion

    /// <summary>
    /// The protected constructor does no setup; the fields are filled by one of the Initialize
    /// overloads.
    /// </summary>
    protected PvrChannelObj()
    { }
  }
}
