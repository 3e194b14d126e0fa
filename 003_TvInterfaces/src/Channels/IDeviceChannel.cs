using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IDeviceChannel interface into NPCTV device channel property collection.
  /// </summary>
  public interface IDeviceChannel : IChannelBase
  {
    /// <summary>
    /// Gets the tuner type.
    /// </summary>
    _TunerType TunerType { get; }

    /// <summary>
    /// Gets or sets the DeviceChannelState.
    /// </summary>
    DeviceChannelState State { get; set; }

    /// <summary>
    /// Gets the frequency.
    /// </summary>
    int Frequency { get; }

    /// <summary>
    /// Gets the analog video standard.
    /// </summary>
    tagAnalogVideoStandard VideoStandard { get; }

    /// <summary>
    /// Gets the polarisation.
    /// </summary>
    Polarisation Polarisation { get; }

    /// <summary>
    /// Gets the symbol rate.
    /// </summary>
    int SymbolRate { get; }

    /// <summary>
    /// Gets the outer FEC rate.
    /// </summary>
    BinaryConvolutionCodeRate OuterFecRate { get; }

    /// <summary>
    /// Gets the modulation.
    /// </summary>
    Modulation Modulation { get; }

    /// <summary>
    /// Gets the outer FEC method.
    /// </summary>
    FecMethod OuterFecMethod { get; }

    /// <summary>
    /// Gets the bandwidth.
    /// </summary>
    int Bandwidth { get; }

    /// <summary>
    /// Gets or sets the signal strength.
    /// </summary>
    int SignalStrength { get; set; }

    /// <summary>
    /// Gets or sets the signal quality.
    /// </summary>
    int SignalQuality { get; set; }

    /// <summary>
    /// Gets the antenna.
    /// </summary>
    string Antenna { get; }

    /// <summary>
    /// Gets the device.
    /// </summary>
    string Device { get; }

    /// <summary>
    /// Gets the service Id.
    /// </summary>
    int ServiceId { get; }

    /// <summary>
    /// Gets the original network Id.
    /// </summary>
    int OriginalNetworkId { get; }

    /// <summary>
    /// Gets the transport stream Id.
    /// </summary>
    int TransportStreamId { get; }

    /// <summary>
    /// Gets the source Id.
    /// </summary>
    int SourceId { get; }

    /// <summary>
    /// Gets the PMT PID.
    /// </summary>
    int PmtPid { get; }

    /// <summary>
    /// Gets the PCR PID.
    /// </summary>
    int PcrPid { get; }

    /// <summary>
    /// Gets the service type.
    /// </summary>
    ServiceType ServiceType { get; }

    /// <summary>
    /// Gets the teletext cache.
    /// </summary>
    string TeletextCache { get; }

    /// <summary>
    /// Gets the number of streams.
    /// </summary>
    int StreamCount { get; }

    /// <summary>
    /// Gets the stream info.
    /// </summary>
    string StreamInfo { get; }

    /// <summary>
    /// Gets the country code.
    /// </summary>
    int CountryCode { get; }

    /// <summary>
    /// Gets the ScrambleMode.
    /// </summary>
    ScrambleMode Scrambled { get; }

    /// <summary>
    /// Gets the virtual channel Id.
    /// </summary>
    int VirtualChannelId { get; }

    /// <summary>
    /// Gets or sets the antenna configuration.
    /// </summary>
    IAntennaConfig AntennaConfig { get; set; }
  }
}
