using System;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.PvrManager
{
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
    Default                = (AvailableOnly | DeviceInUse | DeviceNotInUse)
  }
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
    event EventHandlerT<int, Object, Object> MediaEvent;
    event EventHandlerT<IPvrMgrObj, string> ParameterChanged;
  }
}
