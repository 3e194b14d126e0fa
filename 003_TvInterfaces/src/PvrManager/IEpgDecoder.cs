/*
 * A device object that decodes EPG data for its current channel. The EpgContent flags choose which
 * data it decodes. It reports progress and decoding state and raises DataReceived.
 */
using System;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// Bit flags 1, 2, 4 and 8. ServiceInformationOnly is 0, with no bit set, and OverlaList ORs all
  /// four into 15.
  /// </summary>
  [Flags()]
  public enum EpgContent
  {
    ServiceInformationOnly = 0,
    NearActualTS           = 1,
    NearOtherTS            = 2,
    FarActualTS            = 4,
    FarOtherTS             = 8,

    Near                   = NearActualTS,
    Far                    = FarActualTS,
    Running = NearActualTS, Booked = FarActualTS, OverlaList = NearActualTS | NearOtherTS | FarActualTS | FarOtherTS
  }

  public interface IEpgDecoder : IPvrMgrObj, IDisposable
  {
    IChannelBase        CurrentChannel { get; }
    String              ConnectionString { get; set; }
    EpgContent          Content { get; set; }
    Int32               Progress { get; }
    Boolean             IsDecoding { get; }

    event EventHandlerT<IEpgDecoder> DataReceived;
  }
}
