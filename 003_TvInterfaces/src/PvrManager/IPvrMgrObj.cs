/*
 * The base contract for the device objects that the manager's factories return. It covers
 * identification, capability flags, acquiring and releasing the device, and Run, Pause and Stop.
 * It also raises events for state, media and parameter changes. GetObjFlags steers the factory
 * queries, and PvrMgrObjCaps describes what an object can do.
 */
using System;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// Default ORs AvailableOnly, DeviceInUse and DeviceNotInUse into 0x07.
  /// </summary>
  [Flags()]
  public enum GetObjFlags
  {
    None                   = 0,
    AvailableOnly          = 0x01,
    DeviceInUse            = 0x02,
    DeviceNotInUse         = 0x04,
    OrderByChannels        = 0x08,
    DeviceInUseByService   = 0x10,
    DeviceNotInUseByService= 0x20,
    Default                = (AvailableOnly | DeviceInUse | DeviceNotInUse),
    // the PvrManager keeps a device when the flag for its state is set: in use (OnlyAvailable) or free (OnlyUnAvailable)
    OnlyAvailable = DeviceInUse, Running = DeviceInUse, InUse = DeviceInUse, Acquired = DeviceInUse, Aquired = DeviceInUse, GETOBJ_USED = DeviceInUse,
    OnlyUnAvailable = DeviceNotInUse, Free = DeviceNotInUse, NotAquired = DeviceNotInUse, GETOBJ_AVAIL = DeviceNotInUse, Capabilities = DeviceNotInUse,
    /// <summary>
    /// NoStateCheck is 0x06, both state bits together. Enabled and IfAvailable both equal 0x01.
    /// </summary>
    NoStateCheck = DeviceInUse | DeviceNotInUse, Enabled = AvailableOnly, IfAvailable = AvailableOnly,   // in use or free (the teletext of the channel playing)
    ComplementaryOnly = DeviceInUseByService, NonComplementaryOnly = DeviceNotInUseByService,
    /// <summary>
    /// Each flag from 0x40 up to 0x400000 has its own single bit, so these combine freely with the
    /// lower bits.
    /// </summary>
    MultipleObjects = 0x40, Unconditional = 0x80, Alternative = 0x100, SelectWELTETIXChannelCapability = 0x200, Preview = 0x400, LinkedOnly = 0x800,
    WasOpened = 0x1000, NoTunerCheck = 0x2000, GetOne = 0x4000, RejectNonTv = 0x8000, OrderByFreeDevice = 0x10000, AvoidConflict = 0x20000,
    CreateObject = 0x40000, CompatibleRecording = 0x80000, PreInstalled = 0x100000, GETOBJ_BYNAME = 0x200000, GETOBJ_BYTYPE = 0x400000
  }
  /// <summary>
  /// Operation bits sit at 0x01 to 0x10 and configuration bits start at 0x10000. 0x40000 is
  /// skipped, and PreferAnalog onward use 0x100000 to 0x800000.
  /// </summary>
  [Flags()]
  public enum PvrMgrObjCaps
  {
    Nothing                = 0,
    CanPlay                = 0x00000001,
    CanRecord              = 0x00000002,
    CanScan                = 0x00000004,
    CanDecodeEpg           = 0x00000008,
    CanDecodeVbi           = 0x00000010,
    CanChangeMapping       = 0x00010000,
    CanChangeFrequency     = 0x00020000,
    CanChangeInput         = 0x00080000,
    /// <summary>
    /// These aliases reuse existing bits; for example, VTune is the same bit as CanPlay.
    /// </summary>
    VTune = CanPlay, PvrMgrObjCap_Playback = CanPlay, PvrMgrObjCap_PlaybackLive = CanPlay, DShow = CanRecord, BDA = CanScan,
    EpgDecoder = CanDecodeEpg, PvrMgrObjCap_EpgDecoding = CanDecodeEpg, VbiDecoder = CanDecodeVbi,
    Master = CanChangeMapping, Filter = CanChangeFrequency, IpTv = CanChangeInput,
    PreferAnalog = 0x00100000, InputSelector = 0x00200000, SupportsVideoWindow = 0x00400000, SelectWELTETIXChannel = 0x00800000
  }

  /// <summary>
  /// Keep this interface in sync with the AvTuner1 interface defined in AvTuner1.cpp
  /// </summary>
  public interface IPvrMgrObj : IDisposable
  {
    // device identification
    string              DeviceName { get; }
    string              InputName { get; }
    _TunerType          TunerType { get; }
    PvrMgrObjCaps       Capabilities { get; }

    // resource management
    void                Acquire();
    void                Release();
    Boolean             IsAcquired { get; }

    // control
    IAsyncResult        Run(EventHandlerT<Object, Object> finished);
    IAsyncResult        Pause(EventHandlerT<Object, Object> finished);
    IAsyncResult        Stop(EventHandlerT<Object, Object> finished);
    WorkState           State { get; }

    event EventHandlerT<IPvrMgrObj> StateChanged;
    /// <summary>
    /// MediaEvent carries an int code and two Object parameters.
    /// </summary>
    event EventHandlerT<int, Object, Object> MediaEvent;
    event EventHandlerT<IPvrMgrObj, string> ParameterChanged;
  }
}
