using System.ComponentModel;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IAntennaConfig interface into NPCTV antenna object property collection.
  /// </summary>
  public interface IAntennaConfig : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the unique Id of the antenna.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the antenna id.
    /// </summary>
    int AntennaId { get; set; }

    /// <summary>
    /// Gets or sets the antenna type.
    /// </summary>
    _AntennaType AntennaType { get; set; }

    /// <summary>
    /// Gets or sets the tuner type.
    /// </summary>
    _TunerType TunerType { get; set; }

    /// <summary>
    /// Gets or sets the Lnb instance.
    /// </summary>
    ILnb Lnb { get; set; }

    /// <summary>
    /// Gets or sets the device's configuration Id.
    /// </summary>
    int DeviceConfigId { get; set; }

    /// <summary>
    /// Gets or sets the URI source name of the PVR source.
    /// </summary>
    string PvrSourceName { get; set; }

    /// <summary>
    /// Gets or sets the PVR URI source connector Id.
    /// </summary>
    string PvrConnectorId { get; set; }

    /// <summary>
    /// Gets or sets a set of flags affecting the configuration.
    /// </summary>
    DeviceFlags PvrConnectorFlags { get; set; }
  }
}
