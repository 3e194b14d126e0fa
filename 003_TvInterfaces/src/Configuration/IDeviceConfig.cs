using System.ComponentModel;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IDeviceConfig interface into NPCTV device property collection.
  /// </summary>
  public interface IDeviceConfig : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the unique Id of the device.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the device.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the PVR Id of the device.
    /// </summary>
    string PvrId { get; set; }

    /// <summary>
    /// Gets or sets the DeviceState.
    /// </summary>
    DeviceState State { get; set; }
  }
}
