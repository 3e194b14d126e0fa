using System.ComponentModel;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IInputConfig interface into NPCTV input property collection.
  /// </summary>
  public interface IInputConfig : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets the unique Id of the input.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the input.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets the PVR source name.
    /// </summary>
    string PvrSourceName { get; }

    /// <summary>
    /// Gets the PVR input name.
    /// </summary>
    string PvrInputName { get; }

    /// <summary>
    /// Gets the device's configuration Id.
    /// </summary>
    int DeviceConfigId { get; }

    /// <summary>
    /// Gets the device name.
    /// </summary>
    string DeviceName { get; }

    /// <summary>
    /// Gets the device's PVR Id.
    /// </summary>
    string DevicePvrId { get; }

    /// <summary>
    /// Gets the DeviceState.
    /// </summary>
    DeviceState DeviceState { get; }

    /// <summary>
    /// Gets or sets the analog video standard.
    /// </summary>
    tagAnalogVideoStandard VideoStandard { get; set; }

    /// <summary>
    /// Gets or sets the brightness.
    /// </summary>
    int Brightness { get; set; }

    /// <summary>
    /// Gets or sets the contrast.
    /// </summary>
    int Contrast { get; set; }

    /// <summary>
    /// Gets or sets the saturation.
    /// </summary>
    int Saturation { get; set; }

    /// <summary>
    /// Gets or sets the hue.
    /// </summary>
    int Hue { get; set; }

    /// <summary>
    /// Gets or sets the audio input.
    /// </summary>
    string AudioInput { get; set; }

    /// <summary>
    /// Gets or sets the audio level.
    /// </summary>
    int AudioLevel { get; set; }
  }
}
