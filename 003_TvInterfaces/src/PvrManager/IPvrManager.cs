/*
 * The entry point for device objects. Besides Initialize and Shutdown, it offers a lock with Lock,
 * TryLock and Unlock. Five factory methods return players, recorders, scanners, EPG decoders and
 * VBI decoders, filtered by criteria, maxcount and GetObjFlags.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.PvrManager
{
  public delegate void ParameterChangedEventHandler (object sender, string parameter);

  /// <summary>
  /// Keep this interface in sync with the AvTuner1 interface defined in AvTuner1.cpp
  /// </summary>
  public interface IPvrManager
  {
    void    Initialize();
    void    Shutdown();

    // sync
    void    Lock();
    /// <summary>
    /// TryLock takes a timeout in milliseconds and returns a bool. Lock has no timeout, and each
    /// successful lock pairs with Unlock.
    /// </summary>
    bool    TryLock(int msTimeout);
    void    Unlock();

    // factories
    IList<IPlayer>      GetPlayers(Object criteria, uint maxcount, GetObjFlags flags);
    IList<IRecorder>    GetRecorders(Object criteria, uint maxcount, GetObjFlags flags);
    IList<IScanner>     GetScanners(Object criteria, uint maxcount, GetObjFlags flags);
    IList<IEpgDecoder>  GetEpgDecoders(Object criteria, uint maxcount, GetObjFlags flags);
    IList<IVbiDecoder>  GetVbiDecoders(Object criteria, uint maxcount, GetObjFlags flags);

    event EventHandler DeviceListChanged;
    event  EventHandlerT<IPvrMgrObj, AcquisitionReason> AcquisitionStateChanged;
  }
}
