using System;
using Interop.TaldeVel;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// Keep this interface in sync with the AvTuner1 interface defined in AvTuner1.cpp
  /// </summary>
  public interface IScanner : IPvrMgrObj, IDisposable
  {
    // Digital Antenna Input (Video Standard)
    Int32       CountryCode { get; set; }
    // Analog Antenna Input (Video Standard)
    tagAnalogVideoStandard VideoStandard { get;  set; }
    // Source LNB
    ILnb Lnb { get; set; }
    // Scan range (a part of the full freq band)
    Int32       StartPos { get; set; }
    /// <summary>
    /// Available*Pos are read-only bounds. StartPos and EndPos choose the part of the band to scan.
    /// </summary>
    Int32       EndPos { get; set; }
    Int32       AvailableStartPos { get; }
    Int32       AvailableEndPos { get; }

    /// <summary>
    /// Each band carries a Pos, a display Name and a Frequency; none can be changed.
    /// </summary>
    IScannerBand[] AvailableBands { get;  }

    // Tuning Strategy (default: STRATEGY_NETWORK_SCAN)
    tagTuningStrategy       Strategy { get; set; }

    // Source Transponders
    IAntennaConfig   Config          { get; set; }

    // Scanning Progress
    event       EventHandlerT<IScanner> ChannelScanBegin;
    /// <summary>
    /// ChannelScanBegin and ChannelScanEnd bracket a scan. Each find is passed on as an
    /// IDeviceChannel through ChannelFound.
    /// </summary>
    event       EventHandlerT<IScanner> ChannelScanEnd;
    event       EventHandlerT<IScanner, IScanInfo> ScanInfoUpdate;
    event       EventHandlerT<IScanner, IDeviceChannel> ChannelFound;
  }

  /// <summary>
  /// Read-only description of one band; callers cannot alter bands.
  /// </summary>
  public interface IScannerBand
  {
    Int32  Pos       { get; }
    String Name      { get; }
    Int32  Frequency { get; }
  }
}
