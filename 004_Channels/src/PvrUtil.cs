/*
 * Manages one capture device for a PVR manager: static helpers over the TaldeVel interop
 * interfaces, plus an abstract base object that runs, pauses and stops a device mode. Public Run,
 * Pause and Stop only enqueue _Run, _Pause or _Stop on a per-object CommandQueue, and those hold
 * the per-device mutex while they call Prepare and the OnRun, OnPause or OnStop overrides.
 * SetState couples each state change to acquisition bookkeeping in the shared PvrManager. Before
 * and after a run or pause, __NotifyAction broadcasts a ModeNotification through SystemHelper.
 * Other acquired objects on the same device then stop conflicting services, or suspend themselves
 * and resume later through __ResyncStart and __ResyncEnd.
 */
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.PvrManager
{
  internal class PvrUtil
  {
    static internal System.Drawing.RectangleConverter RectConv = new System.Drawing.RectangleConverter();

    /// <summary>
    /// Linear search of the PVR's mode enumerator, comparing each mode's Id to name with
    /// case-sensitive string equality; returns the first match, or null when nothing matches or the
    /// enumerator is empty.
    /// </summary>
    static internal Interop.TaldeVel.IPvrMode GetModeByName(Interop.TaldeVel.IPvr3 pvr,string name)
    {
      Interop.TaldeVel.IPvrModes pvrmodes;
      pvr.GetModeEnumerator(out pvrmodes);
      // Indexes run from 1 through Count inclusive, and Count is read once into i_ before the loop
      // starts.
      for(int i=1,i_=pvrmodes.Count;i<=i_;++i)
      {
        Interop.TaldeVel.IPvrMode pvrmode=pvrmodes[i];
        if(pvrmode.Id==name)
        {
          return pvrmode;
        }
      }

      return null;
    }

    static internal void SetCompressor(Interop.TaldeVel.ICapturer3 cap)
    {
      // The compressor is replaced only while the capturer is not in Run state; a running capturer
      // keeps whatever compressor it has.
      if(cap.State!=Interop.TaldeVel.tagCapturerState.Run)
      {
        Interop.TaldeVel.ICompressors compressors;
        cap.GetCompressorEnumerator(out compressors);
        // Picks the entry at index 1, the same first index the 1-based loops in this file use.
        cap.Compressor=compressors[1];
      }
    }

    /// <summary>
    /// Reads propTunerType as a long parameter. When p is null it only traces and returns the enum
    /// value cast from 0, unlike the TunerType property, which throws.
    /// </summary>
    static internal Interop.TaldeVel._TunerType GetTunerType(Interop.TaldeVel.IGetSetParamDisp p)
    {
      int tunertype=0;
      if(p!=null)
      {
        p.GetLongParam((int)Interop.TaldeVel._TunerProperty.propTunerType,ref tunertype);
      }
      else
      {
        WELTETIX.QUASL.PTrace.DERR("Input does not support IGetSetParamDisp!");
      }
      return (Interop.TaldeVel._TunerType)tunertype;
    }

    /// <summary>
    /// Case-sensitive substring test: "Composite 1" and "SVideo" match, "composite" does not.
    /// </summary>
    static internal bool IsAnalogInputName(string name)
    {
      return name.Contains("Composite") || name.Contains("SVideo");
    }

    internal static bool SupportsVideoStandard(Interop.TaldeVel.IInput input)
    {
      // input must be non-null; names containing "AnalogTvTuner" also qualify besides the analog
      // input names.
      string name = input.Name;  
      return name.Contains("AnalogTvTuner") || IsAnalogInputName(name);
    }

    /// <summary>
    /// Width is always 720. Standards not listed keep 720x576 at 25000; NtscM, NtscM_Japan,
    /// Ntsc433, PalM and Pal60 give 720x480 at 29970.
    /// </summary>
    internal static void GetAnalogVideoStandardParams(Interop.TaldeVel.tagAnalogVideoStandard tagAnalogVideoStandard, out int width, out int height, out int framerate)
    {
      width = 720;
      height = 576;
      framerate = 25000;

      switch (tagAnalogVideoStandard)
      {
        case Interop.TaldeVel.tagAnalogVideoStandard.NtscM:
        case Interop.TaldeVel.tagAnalogVideoStandard.NtscM_Japan:
        case Interop.TaldeVel.tagAnalogVideoStandard.Ntsc433:
        case Interop.TaldeVel.tagAnalogVideoStandard.PalM:
          {
            height = 480;
            framerate = 29970;
            break;
          }
        case Interop.TaldeVel.tagAnalogVideoStandard.Pal60:
          {
            height = 480;
            framerate = 29970;
            break;
          }
        default:
          break;
      }
    }
  }

  internal abstract partial class PvrMgrObj: IPvrMgrObj, System.IDisposable, Interop.TaldeVel.ITunerEvents3
  {
    /// <summary>
    /// Static identifier passed by ref to FindConnectionPoint in SetupSource to locate the tuner
    /// event connection point.
    /// </summary>
    static System.Guid m_GuidITunerEvents3=new System.Guid("9ad2fa41-6719-4c55-963c-379edfad575d");
    // ctor.
    public PvrMgrObj()
    {
      StateEventsEnabled=true;
      // Dispose removes a new delegate for the same instance and method; delegate equality makes
      // that remove this subscription.
      WELTETIX.Misc.Windows.SystemHelper.Global.MessageReceived+=new WELTETIX.Misc.Windows.SystemHelper.MessageReceivedEventHandler(this.OnSystemHelperMessageReceived);
    }

    // IPvrMgrObj impl.
    // overrides.
    // ToString
    public override string ToString()
    {
      // Device name.
      string s=string.Format("{0} ({1})",GetServiceType(),State);
      if(m_Source!=null)
      {
        s=s+" - "+m_Source.Name;
        // Source name.
        Interop.TaldeVel.IInput input=CurrentInput;
        // Input object.
        if(input!=null)
        {
          s=s+" - "+input.Name;
        }
      }
      return(s);
    }

    public bool IsCapturerRunning
    {
      get
      {
        // Reads the field directly, so it never creates a capturer the way _Capturer does; false
        // until one has been obtained.
        return((m_Capturer!=null)&&(m_Capturer.State==Interop.TaldeVel.tagCapturerState.Run));
      }
    }

    // IDisposable impl.
    //  Dispose.
    public virtual void Dispose()
    {
      // Checks run under the manager-wide mutex so acquisition bookkeeping cannot interleave with
      // SetState, __Acquire or __Release on other threads.
      using(PvrMgrAutoLock)
      {
        if(m_State != WorkState.Stop)
        {
          // Dispose does not stop the object itself; callers must stop it and let the stop
          // complete first.
          throw new PvrMgrException(Result.Result_ModeAlreadyStarted,"Object must be stopped.");
        }
        if(IsAcquired)
        {
          this.m_PvrManager.RemoveFromAcquiredDevices(this);
          // The field is set directly, not through __SetAcquisitionState, so no acquisition-state
          // notification is fired here.
          this.m_AcquisitionState=AcquisitionState.None;
        }
      }

      WELTETIX.Misc.Windows.SystemHelper.Global.MessageReceived-=new WELTETIX.Misc.Windows.SystemHelper.MessageReceivedEventHandler(this.OnSystemHelperMessageReceived);

      __UnadviseTunerConnectionPoint();

      // _ReleasePvr runs through the queue and this call waits for it before the queue is
      // disposed. With no queue, nothing is released here.
      if(m_CommandQueue!=null)
      {
        AddCommandSync(new Cmd(this,new Cmd.FnType(_ReleasePvr)));
        m_CommandQueue.Dispose();
        m_CommandQueue=null;
      }
    }

    // PvrMgrObj attributes and events.
    public event WELTETIX.Misc.Util.EventHandlerT<IPvrMgrObj> StateChanged
    {
      // MethodImplOptions.Synchronized on instance accessors locks on this, the same monitor
      // AddCommand takes.
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      add
      {
        m_EventStateChanged+=value;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]  
      remove
      {
        m_EventStateChanged-=value;
      }
    }

    public event WELTETIX.Misc.Util.EventHandlerT<int,object,object> MediaEvent
    {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        m_EventMediaEvent+=value;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        m_EventMediaEvent-=value;
      }
    }

    public event WELTETIX.Misc.Util.EventHandlerT<IPvrMgrObj,string> ParameterChanged
    {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        m_EventParameterChanged+=value;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        m_EventParameterChanged-=value;
      } 
    }

    /*ITunerEvents3 Members*/
    public virtual void OnChannelChangeBegin3(object Channel)
    {
    }

    public virtual void OnChannelChangeEnd3(object Channel)
    {
    }

    public virtual void OnChannelChangeFailed3(object Channel)
    {
    }

    public virtual void OnTuned3(object TuneInfo)
    {
    }

    public virtual void OnTuneFailed3(object TuneInfo)
    {
    }

    public virtual void OnChannelFound3(object Channel)
    {
    }

    public virtual void OnChannelScanBegin3()
    {
    }

    public virtual void OnChannelScanEnd3()
    {
    }

    public virtual void OnScanInfoUpdate3(Interop.TaldeVel.IScanInfo scaninfo)
    {
    }

    // Auxiliary.
    // Fire ParameterChanged event to all listeners.
    protected void FireParameterChanged(string id)
    {
      // Handlers run on the caller's thread; the null check covers the case of no subscribers.
      if(m_EventParameterChanged!=null)
      {
        m_EventParameterChanged(this,id);
      }
    }

    protected System.IAsyncResult AddCommand(WELTETIX.Misc.Util.ICmd cmd,WELTETIX.Misc.Util.EventHandlerT<object,object> callback)
    {
      // The queue is created lazily under lock(this), so concurrent first callers share one queue;
      // enqueueing happens outside the lock.
      lock(this)
      {
        if(m_CommandQueue==null)
        {
          m_CommandQueue=new WELTETIX.Misc.Util.CommandQueue();
        }
      }
      return(m_CommandQueue.AddCommand(cmd,this,callback));
    }

    protected System.IAsyncResult AddCommand(WELTETIX.Misc.Util.ICmd cmd)
    {
      return(AddCommand(cmd,null));
    }

    /// <summary>
    /// Blocks the calling thread until the queued command signals completion, then returns the
    /// result's AsyncState as the command's value.
    /// </summary>
    protected object AddCommandSync(WELTETIX.Misc.Util.ICmd cmd)
    {
      System.IAsyncResult cmdRes=AddCommand(cmd);
      cmdRes.AsyncWaitHandle.WaitOne();
      return(cmdRes.AsyncState);
    }

    // Properties.
    // Pvr parameters.
    protected T GetPvrParam<T>(PvrParam<T> param,Interop.TaldeVel.IController c)
    {
      //  Perform a synchronous command.
      AddCommandSync(new GetPvrParamCmd<T>(param,c));

      // Return value.
      return(param.Get());
    }

    /// <summary>
    /// Returns at once; the IAsyncResult is discarded, so a caller cannot wait for or observe the
    /// set.
    /// </summary>
    protected void SetPvrParam<T>(PvrParam<T> param,Interop.TaldeVel.IController c,T value)
    {
      // Schedule asynchronous command.
      AddCommand(new SetPvrParamCmd<T>(param,c,value));
    }

    // Source accessor.
    internal Interop.TaldeVel.IDeviceSource Source
    {
      get
      {
        return(m_Source);
      }
    }

    // Destination accessor.
    protected Interop.TaldeVel.IController Destination
    {
      get
      {
         // Null when no PVR object is held or the PVR has no current mode.
         if(m_Pvr==null)
         {
           return(null);
         }
        // Get PVR mode.
        Interop.TaldeVel.IPvrMode mode=m_Pvr.Mode;
        if(mode==null)
        {
          return(null);
        }
        // Get PVR mode destination controller.
        return(mode.Destination);
      }
    }

    protected Interop.TaldeVel.IAudioDestination AudioDestination
    {
      get
      {
        // Each link (device destination, current output, audio destination) may be missing, and
        // the first missing one yields null.
        Interop.TaldeVel.IDeviceDestination destination=Destination as Interop.TaldeVel.IDeviceDestination;
        if(destination==null)
          return(null);
        Interop.TaldeVel.IOutput output=destination.CurrentOutput;
        if(output==null)
        {
          return(null);
        }
        return(output.CurrentAudioDestination);
      }
    }

    // Initialize
    // Initialize with PvrManager and source.
    internal virtual void Initialize(PvrManager mgr,Interop.TaldeVel.ISource src,int inputIndex,WELTETIX.TV.Channels.IChannelBase presetChannel)
    {
      // InitializeSourceData throws when src is not an IDeviceSource, because the cast then gives
      // null, or when the source has no name.
      m_PvrManager=mgr;
      m_Source=src as Interop.TaldeVel.IDeviceSource;
      m_InputIndex=inputIndex;
      InitializeSourceData(src as Interop.TaldeVel.IDeviceSource);
    }
    // Initialize with PvrManager and source from another PvrMgrObj object,
    // used when resuming manual mode.
    internal virtual void Initialize(PvrManager mgr,PvrMgrObj obj)
    {
      m_PvrManager=mgr;
      // _Capturer on the other object asks the manager for a capturer if that object had none yet,
      // so this object always receives one through that path.
      m_Capturer=obj._Capturer;
      m_InputIndex=obj.m_InputIndex;
      InitializeSourceData(obj.Source);
    }

    /// <summary>
    /// Gates the StateChanged event in SetState; the constructor turns it on.
    /// </summary>
    protected bool StateEventsEnabled
    {
      get;set;
    }

    protected virtual void SetupSource()
    {
      Interop.TaldeVel.IInput input=this.m_Source.CurrentInput;

      // m_Pvr must already be set, since it is dereferenced without a check.
      m_Pvr.Source=m_Source;
      // The connection is advised at most once, because m_TunerConnectionPoint stays set until
      // __UnadviseTunerConnectionPoint clears it. Inputs whose name contains "Input" are not
      // advised.
      if(m_TunerConnectionPoint==null && (input!=null) && !input.Name.Contains("Input"))
      {        
        // The current input is dereferenced as an IConnectionPointContainer without a null check,
        // so it must implement that interface.
        Interop.TaldeVel.IConnectionPointContainer cpc = Source.CurrentInput as Interop.TaldeVel.IConnectionPointContainer;

        cpc.FindConnectionPoint(ref m_GuidITunerEvents3,out m_TunerConnectionPoint);
        m_TunerConnectionPoint.Advise(this,out m_CookieTunerConnectionPoint);
      }      
    }

    protected Interop.TaldeVel.ICapturer3 _Capturer
    {
      get
      {
        // Fetched from the manager for m_Source on first use and cached in the field afterwards.
        if(m_Capturer==null)
        {
          m_Capturer=m_PvrManager.GetCapturer(m_Source);
        }
        return(m_Capturer);
      }
    }

    /// <summary>
    /// Default suspension stops this object's service; derived classes can override both resync
    /// hooks.
    /// </summary>
    protected virtual Result _OnResyncStart(ModeNotification m)
    {
      return(__StopService(m));
    }

    protected virtual Result _OnResyncEnd(ModeNotification m)
    {
      return Result.Success;
    }

    private Result __ResyncStart(ModeNotification m)
    {
      // Remembers the current source so __ResyncEnd can restore it and knows a resync is pending.
      m_ResyncSource=m_Source;
      return(_OnResyncStart(m));
    }

    private Result __ResyncEnd(ModeNotification m)
    {
      // No resync pending: a completed notification is accepted without doing anything.
      if(m_ResyncSource==null)
      {
        return(Result.Success);
      }

      m_Source=m_ResyncSource;
      // Takes over the input index of the object whose run or pause completed.
      m_InputIndex=m.Input;

      Result result=_OnResyncEnd(m);
      // Pending state is cleared only on success, so a failed resume is tried again on the next
      // completed notification.
      if(result==Result.Success)
      {
        m_ResyncSource=null;
      }

      return(result);
    }

    protected WELTETIX.Misc.Util.MutexAutoLock PvrMgrAutoLock
    {
      get
      {
        // Each get makes a new lock on the manager's shared mutex; used in a using block, it is
        // held for that block and released on dispose.
        return(new WELTETIX.Misc.Util.MutexAutoLock(m_PvrManager.Mutex));
      }
    }

    protected WELTETIX.Misc.Util.MutexAutoLock DeviceAutoLock
    {
      get
      {
        // m_DeviceMutex is created in InitializeSourceData and named after the device name, so
        // objects with the same device name lock the same mutex.
        return(new WELTETIX.Misc.Util.MutexAutoLock(m_DeviceMutex));
      }
    }

    // Methods.
    protected void SetAntenna(Interop.TaldeVel.IAntennaConfig4 pvrAntennaConfig,WELTETIX.TV.Configuration.IAntennaConfig antennaConfig)
    {
      // Either configuration missing means nothing is changed and no error is raised.
      if((pvrAntennaConfig==null) || (antennaConfig==null))
      {
        return;
      }

      // Every exception is swallowed, so a failure part-way can leave the connector chosen but its
      // type or flags unset.
      try
      {
        string connectorId=antennaConfig.PvrConnectorId;
        pvrAntennaConfig.SetCurrentConnector(connectorId);

        Interop.TaldeVel._AntennaType antennaType=antennaConfig.AntennaType;
        // AntennaAll only selects the connector; per-connector type and flags are left untouched.
        if(antennaType==Interop.TaldeVel._AntennaType.AntennaType_AntennaAll)
        {
          return;
        }

        for(int i=1,i_=pvrAntennaConfig.AntennaConnectors.Count;i<=i_;++i)
        {
          Interop.TaldeVel.IGetSetParamDisp antennaConnector=pvrAntennaConfig.AntennaConnectors[i] as Interop.TaldeVel.IGetSetParamDisp;
          if(antennaConnector==null)
          {
            continue;
          }

          string value=string.Empty;
          antennaConnector.GetStringParam((int)Interop.TaldeVel._ConnectorProperty.propConnectorDeviceConnector,ref value);
          // Only the connector whose device-connector string equals connectorId is configured; the
          // loop breaks after the first match.
          if(value!=connectorId)
          {
            continue;
          }

          antennaConnector.SetLongParam((int)Interop.TaldeVel._ConnectorProperty.propConnectorAntennaType,(int)antennaType);

          // Flag bits: AntennaPowerEnable sets bit 0 (1), AmplifierEnable bit 1 (2),
          // AmplifierAutoModeEnable bit 2 (4); power plus auto mode gives 5.
          int flags = 0;

          WELTETIX.TV.Configuration.DeviceFlags dflags = antennaConfig.PvrConnectorFlags;

          if ((dflags & WELTETIX.TV.Configuration.DeviceFlags.AmplifierEnable) != 0)
          {
            flags |= 1 << 1;
          }

          if ((dflags & WELTETIX.TV.Configuration.DeviceFlags.AntennaPowerEnable) != 0)
          {
            flags |= 1 << 0;
          }

          if ((dflags & WELTETIX.TV.Configuration.DeviceFlags.AmplifierAutoModeEnable) != 0)
          {
            flags |= 1 << 2;
          }

          antennaConnector.SetLongParam((int)Interop.TaldeVel._ConnectorProperty.propConnectorAmplified, flags);

          break;
        }
      }
      catch
      {}
    }

    // Private members.
    private void SetState(WorkState state)
    {
      // Repeating the current state does nothing, including no event. m_State is written before
      // the manager lock is taken.
      if(m_State!=state)
      {
        m_State=state;
        using(PvrMgrAutoLock)
        {
          switch(state)
          {
            case WorkState.Run:
            case WorkState.Pause:
              // Acquire device (negative), if not acquired.
              if(m_AcquisitionState==AcquisitionState.None)
              {
                this.m_PvrManager.AddToAcquiredDevices(this);
                __SetAcquisitionState(AcquisitionState.Automatic,AcquisitionReason.None);
              }
              break;
            case WorkState.Stop:
              // Release device (negative), if it was acquired automatically.
              if(m_AcquisitionState==AcquisitionState.Automatic)
              {
                this.m_PvrManager.RemoveFromAcquiredDevices(this);
                __SetAcquisitionState(AcquisitionState.None,AcquisitionReason.UserRelease);
              }
              break;
            default:
              // no-op
              break;
          }
        }
        // Fire state changed event.
        if((m_EventStateChanged!=null)&&(this.StateEventsEnabled==true))
        {
          m_EventStateChanged(this);
        }
      }
    }

    private void __Acquire(AcquisitionReason reason)
    {
      using(PvrMgrAutoLock)
      {
        // Object must not be acquired.
        if(m_AcquisitionState!=AcquisitionState.None)
        {
          // Throws for Automatic as well as Manual, so Acquire fails while the object runs under
          // an automatic acquisition.
          throw new PvrMgrException(Result.Result_ObjectAlreadyAcquired,"Object already acquired.");
        }
        // Acquire object.
        m_PvrManager.AddToAcquiredDevices(this);
        __SetAcquisitionState(AcquisitionState.Manual,reason);
      }
    }

    private void __Release(AcquisitionReason reason)
    {
      using(PvrMgrAutoLock)
      {
        // Object must be acquired.
        if(m_AcquisitionState!=AcquisitionState.Manual)
        {
          throw new PvrMgrException(Result.Result_ObjectNotAcquiredViaAcquire,"Object is not acquired via Acquire.");
        }
        // Object must be in stopped state.
        if((m_State!=WorkState.Stop)&&(m_State!=WorkState.Init))
        {
          throw new PvrMgrException(Result.Result_ModeAlreadyStarted,"Object must be stopped.");
        }
        // Release object.
        m_PvrManager.RemoveFromAcquiredDevices(this);
        __SetAcquisitionState(AcquisitionState.None,reason);
      }
    }

    private void InitializeSourceData(Interop.TaldeVel.IDeviceSource src)
    {
      if(src==null)
      {
        throw new PvrMgrException(Result.Result_SourceNotSpecified,"Source is not set");
      }
      m_Source=src;
      m_DeviceName=m_Source.Name;
      if(m_DeviceName==null)
      {
        throw new PvrMgrException(Result.Result_SourceNotSpecified,"Source has no name");
      }
      // Create Device Mutex object.
      m_DeviceMutex = new WELTETIX.Misc.Util.MutexLock("WELTETIX.TV.PvrMgrObj." + m_DeviceName);
    }

    private Result __StopService(ModeNotification m)
    {
      // The _Stop result is returned unchanged; only Success and ModeAlreadyStopped go on to
      // release.
      Result result=(Result)_Stop();
      if((result==Result.Success)||(result==Result.Result_ModeAlreadyStopped))
      {
        _ReleasePvr();
        // SetState drops an Automatic acquisition whenever the state becomes Stop, so here
        // IsAcquired means Manual, which __Release accepts.
        if( IsAcquired )
        {
          // The release reason comes from the other object's service, e.g. Recorder gives
          // Recording.
          __Release(__GetAcquisitionReason(m.Service));
        }
      }
      return(result);
    }

    private void PvrEvents_OnStop()
    {
      // only set the state if the stop events are not loks/channel change
      if( !m_bInCmd )
      {
        SetState(WorkState.Stop);
      }
    }

    private void PvrEvents_OnMediaEvent(int eventcode,object param1,object param2)
    {
      if(m_EventMediaEvent!=null)
      {
        // Forwarded synchronously on whatever thread raised the media event.
        m_EventMediaEvent(eventcode,param1,param2);
      }
    }

    private static AcquisitionReason __GetAcquisitionReason(DeviceInfo.Service service)
    {
      switch(service)
      {
        case DeviceInfo.Service.Scanner:
          return AcquisitionReason.Scanning;
        case DeviceInfo.Service.Recorder:
          return AcquisitionReason.Recording;
        case DeviceInfo.Service.Player:
          return AcquisitionReason.Playback;
        case DeviceInfo.Service.EpgDecoder:
          return AcquisitionReason.EpgDecoding;
        case DeviceInfo.Service.VbiDecoder:
          return AcquisitionReason.VbiDecoding;
        default:
          // Services not listed map to None.
          return AcquisitionReason.None;
      }
    }

    private void __SetAcquisitionState(AcquisitionState state,AcquisitionReason reason)
    {
      // The manager is notified only on an actual change.
      if(this.m_AcquisitionState!=state)
      {
        this.m_AcquisitionState=state;
        m_PvrManager.FireAcquisitionStateChanged(this,reason);
      }
    }

    #region Command abstraction.
    /// <summary>
    /// Locks the capturer when constructed and unlocks it on Dispose, bracketing a using block.
    /// </summary>
    protected class CapturerLock:System.IDisposable
    {
      Interop.TaldeVel.ICapturer3 m_Cap;

      public CapturerLock(Interop.TaldeVel.ICapturer3 cap)
      {
        m_Cap=cap;
        cap.Lock();
      }

      public void Dispose()
      {
        m_Cap.Unlock();
      }
    }

    // Block.
    enum Command
    {
      CmdStop=0
    }

    // Acquisition state of the device.
    private enum AcquisitionState
    {
      None=0,
      Manual=1,
      Automatic=2
    }

    #endregion

    // Data.
    // Mode.
    private WorkState m_State=WorkState.Stop;
    // TV mode stuff.
    // Pvr Mode.
    private PvrManager m_PvrManager=null;
    private Interop.TaldeVel.Pvr3 m_Pvr=null;
    private Interop.TaldeVel.ICapturer3 m_Capturer=null;
    // Reference to source.
    private Interop.TaldeVel.IDeviceSource m_Source=null;
    // Reference to source metadata.
    private int m_InputIndex=-1;
    // Flag that device is acquired, either manually by user or automatically
    // when starting mode.
    private AcquisitionState m_AcquisitionState=AcquisitionState.None;

    // Flag that we're executing a command.
    private bool m_bInCmd=false;

    // Members used to implement low priority resynchronization.
    private Interop.TaldeVel.IDeviceSource m_ResyncSource;

    // Other data.
    // Device name.
    private string m_DeviceName=null;
    // Track who sends a system helper message and do not answer it if self.
    private bool m_bSystemHelperMessageSentSelf=false;
    // Id of the command thread.
    private int m_CommandThreadId=0;
    private WELTETIX.Misc.Util.CommandQueue m_CommandQueue=null;
    private WELTETIX.Misc.Util.MutexLock m_DeviceMutex;

    private uint m_CookieTunerConnectionPoint=0;
    private Interop.TaldeVel.IConnectionPoint m_TunerConnectionPoint=null;

    #region Command abstraction
    private object __SetCommandThreadId()
    {
      // Records the managed id of whichever thread runs it; returns null to match the command
      // delegate shape.
      m_CommandThreadId=System.Threading.Thread.CurrentThread.ManagedThreadId;
      return(null);
    }

    private void __UnadviseTunerConnectionPoint()
    {
      // Repeated calls are harmless; clearing both fields lets SetupSource advise again.
      if(m_TunerConnectionPoint!=null)
      {
        m_TunerConnectionPoint.Unadvise(m_CookieTunerConnectionPoint);
        m_TunerConnectionPoint=null;
        m_CookieTunerConnectionPoint=0;
      }
    }

    // Device name.
    public string DeviceName
    {
      get
      {
        return(m_DeviceName);
      }
    }

    // Current input of the source, or the input selected by index.
    public Interop.TaldeVel.IInput CurrentInput
    {
      get
      {
        if(m_Source==null)
        {
          return(null);
        }
        Interop.TaldeVel.IInput input=m_Source.CurrentInput;
        // Falls back to Inputs[m_InputIndex] only for an index above 0; the default -1, or 0,
        // yields null.
        if((input==null)&&(m_InputIndex>0))
        {
          input=m_Source.Inputs[m_InputIndex];
        }
        return(input);
      }
    }

    public string InputName
    {
      get
      {
        Interop.TaldeVel.IInput input=CurrentInput;
        if(input==null)
        {
          return(null);
        }
        return(input.Name);
      }
    }

    public Interop.TaldeVel._TunerType TunerType
    {
      get
      {
        // Unlike PvrUtil.GetTunerType, this throws Result_NoTunerAvailable when there is no source
        // or the input lacks the parameter interface.
        if(m_Source!=null)
        {
          Interop.TaldeVel.IGetSetParamDisp p=CurrentInput as Interop.TaldeVel.IGetSetParamDisp;
          if(p!=null)
          {
            int tunertype=0;
            p.GetLongParam((int)Interop.TaldeVel._TunerProperty.propTunerType,ref tunertype);
            return((Interop.TaldeVel._TunerType)tunertype);
          }
        }
        throw new PvrMgrException(Result.Result_NoTunerAvailable,"No tuner available");
      }
    }

    public PvrMgrObjCaps Capabilities
    {
      get
      {
        // Asked of the manager on every read, not cached.
        return(m_PvrManager.GetObjectCapabilities(this));
      }
    }

    public Interop.TaldeVel.IPvr3 Pvr
    {
      get
      {
        return(m_Pvr);
      }
    }

    // Read the current state.
    public WorkState State
    {
      get
      {
        return(m_State);
      }
    }

    public void Acquire()
    {
      // Acquire and Release both use UserAcquire as the reason.
      __Acquire(AcquisitionReason.UserAcquire);
    }

    public void Release()
    {
      __Release(AcquisitionReason.UserAcquire);
    }

    // Get whether device is acquired either automatically OR manually.
    public bool IsAcquired
    {
      get
      {
        return(m_AcquisitionState!=AcquisitionState.None);
      }
    }

    protected object _Run()
    {
      // Broadcast before the device lock is taken, so acquired objects on the same device can stop
      // conflicting services first.
      __NotifyAction(ModeNotification.Run);

      // Prepare.
      Result result;
      // Explicit try/finally, so every early return still disposes the device lock.
      WELTETIX.Misc.Util.MutexAutoLock alock = DeviceAutoLock;
      try
      {
        if(m_State == WorkState.Run)
        {
          // Already running is reported without preparing again; RunCompleted is sent only on the
          // success path.
          return(Result.Result_ModeAlreadyStarted);
        }

        result=Prepare();
        if(result!=Result.Success)
        {
          return(result);
        }

        // Synchronous OnRun.
        m_bInCmd=true;
        try
        {
          this.OnRun();
        }
        catch(System.Exception e)
        {
          // Any OnRun exception is logged and reported as Result_TimedOut; state stays unchanged.
          WELTETIX.QUASL.PTrace.D1(e.Message);
          return(Result.Result_TimedOut);
        }
        finally
        {
          m_bInCmd=false;
        }

        // Set state.
        SetState(WorkState.Run);
      }
      finally
      {
        if(alock!=null)
        {
          alock.Dispose();
        }
      }

      __NotifyAction(ModeNotification.RunCompleted);
      return(Result.Success);
    }

    protected object _Pause()
    {
      __NotifyAction(ModeNotification.Pause);

      Result result;

      // Unlike _Run there is no already-paused check, and exceptions from OnPause are not logged.
      WELTETIX.Misc.Util.MutexAutoLock alock = DeviceAutoLock;
      try
      {
        // Prepare.
        result=Prepare();
        if(result!=Result.Success)
        {
          return(result);
        }

        // Synchronous OnPause.
        m_bInCmd=true;
        try
        {
          this.OnPause();
        }
        catch
        {
          return(Result.Result_TimedOut);
        }
        finally
        {
          m_bInCmd=false;
        }

        // Set state.
        SetState(WorkState.Pause);
      }
      finally
      {
        if(alock!=null)
        {
          alock.Dispose();
        }
      }

      __NotifyAction(ModeNotification.PauseCompleted);

      return(Result.Success);
    }

    protected object _Stop()
    {
      // No notification is broadcast for stop; ModeAlreadyStopped is what __StopService treats as
      // success.
      using(DeviceAutoLock)
      {
        if(m_State==WorkState.Stop)
        {
          return(Result.Result_ModeAlreadyStopped);
        }

        // Synchronous OnStop.
        m_bInCmd=true;
        try
        {
          this.OnStop();
        }
        catch
        {
          return(Result.Result_TimedOut);
        }
        finally
        {
          m_bInCmd=false;
        }

        // Change state.
        SetState(WorkState.Stop);
      }

      return(Result.Success);
    }

    public System.IAsyncResult Run(WELTETIX.Misc.Util.EventHandlerT<object,object> callback)
    {
      // Enqueues _Run and returns at once; the callback is passed to the queue with the command.
      return(this.AddCommand(new Cmd(this,new Cmd.FnType(_Run)),callback));
    }

    public System.IAsyncResult Pause(WELTETIX.Misc.Util.EventHandlerT<object,object> callback)
    {
      return this.AddCommand(new Cmd(this,new Cmd.FnType(_Pause)),callback);
    }

    public System.IAsyncResult Stop(WELTETIX.Misc.Util.EventHandlerT<object,object> callback)
    {
      return this.AddCommand(new Cmd(this,new Cmd.FnType(_Stop)),callback);
    }
    #endregion

    // Abstract methods.
    protected abstract Result OnPrepare();
    /// <summary>
    /// Used in notifications, in the ToString text and in the conflict checks against other
    /// services.
    /// </summary>
    internal abstract DeviceInfo.Service GetServiceType();
    // Methods.
    protected virtual void OnRun()
    {
      // m_Pvr must be set before running; the default overrides call it without null checks.
      m_Pvr.Run();
    }
    protected virtual void OnPause()
    {
      m_Pvr.Pause();
    }
    protected virtual void OnStop()
    {
      m_Pvr.Stop();
    }

    // Notify action via System.Message.
    private void __NotifyAction(string action)
    {
      // The flag brackets SendMessage so this object's own handler ignores the message.
      m_bSystemHelperMessageSentSelf=true;
      WELTETIX.Misc.Windows.SystemHelper.SendMessage("PvrManager",action,new ModeNotification(DeviceName,m_InputIndex,action,GetServiceType()));
      m_bSystemHelperMessageSentSelf=false;
    }

    // Low priority resynchronization.
    [System.Serializable]
    protected class ModeNotification
    {
      /// <summary>
      /// Carries device name, input index, action string and service type; the properties cannot
      /// change after construction.
      /// </summary>
      public ModeNotification(string devicename,int input,string notification,DeviceInfo.Service service)
      {
        this.DeviceName=devicename;
        this.Input=input;
        this.Notification=notification;
        Service=service;
      }

      public string DeviceName{get;private set;}
      public int Input{get;private set;}
      public string Notification{get;private set;}
      public DeviceInfo.Service Service{get;private set;}

      public const string Run="NotifyRun",RunCompleted="NotifyRunCompleted";
      public const string Pause="NotifyPause",PauseCompleted="NotifyPauseCompleted";
    }

    // Handle low priority resynchronization.
    private object OnSystemHelperMessageReceived(ModeNotification m)
    {
      switch(m.Notification)
      {
        case ModeNotification.Run:
        case ModeNotification.Pause:
        {
          // Stop on Pause or Run a conflicting service.
          if(DeviceInfo.MustStopService(GetServiceType(),m.Service))
          {
            return(__StopService(m));
          }
        }
        break;

        case ModeNotification.RunCompleted:
        case ModeNotification.PauseCompleted:
        {
          // Resynchronize on Run or Pause completed.
          return(__ResyncEnd(m));
        }

        default:
        return(Result.Success);
      }

      // Suspend any low-priority service on running a different tuner input profile.
      if((m.Input!=m_InputIndex)
        &&((((int)DeviceInfo.GetAvailableCaps(GetServiceType(),m.Service))&0x80000)!=0))
      {
        return(__ResyncStart(m));
      }
      return(Result.Success);
    }

    /// <summary>
    /// Ignores its own broadcasts, unacquired objects, other channels and other device names, then
    /// runs the typed handler on the command queue and waits, so handling is serialized with Run,
    /// Pause and Stop.
    /// </summary>
    private void OnSystemHelperMessageReceived(string channelName,string messageName,object messageData)
    {
      // Ignore the message if sent by myself.
      if(m_bSystemHelperMessageSentSelf==true)
      {
        return;
      }
      if(IsAcquired==false)
      {
        return;
      }

      if(channelName=="PvrManager")
      {
        ModeNotification m=messageData as ModeNotification;
        // Check destination.
        if((m!=null)&&(m.DeviceName==this.DeviceName))
        {
          // Wait on command completion.
          Cmd<ModeNotification> cmd;
          // Schedule command.
          cmd=new Cmd<ModeNotification>(this,new Cmd<ModeNotification>.FnType(OnSystemHelperMessageReceived),m);
          this.AddCommand(cmd,null).AsyncWaitHandle.WaitOne();
        }
      }
    }

    #region Notification of Event
    private WELTETIX.Misc.Util.EventHandlerT<IPvrMgrObj> m_EventStateChanged;
    private WELTETIX.Misc.Util.EventHandlerT<int,object,object> m_EventMediaEvent;
    private WELTETIX.Misc.Util.EventHandlerT<IPvrMgrObj,string> m_EventParameterChanged;
    #endregion
  }
}
