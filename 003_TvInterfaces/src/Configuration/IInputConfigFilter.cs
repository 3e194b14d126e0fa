using System.Collections.Generic;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IInputConfigFilter interface into NPCTV input configuration filter property collection.
  /// </summary>
  public interface IInputConfigFilter
  {
    /// <summary>
    /// Gets the FilterOperand.
    /// </summary>
    FilterOperand Operand { get; }

    /// <summary>
    /// Gets the device configuration Id.
    /// </summary>
    int DeviceConfigId { get; }

    /// <summary>
    /// Gets the PVR source name.
    /// </summary>
    string PvrSourceName { get; }

    /// <summary>
    /// Gets the PVR input name.
    /// </summary>
    string PvrInputName { get; }

    /// <summary>
    /// Gets the SubFilter.
    /// </summary>
    List<IInputConfigFilter> SubFilter { get; }

    /// <summary>
    /// Matches the specified IInputConfig instance with the InputConfigFilter.
    /// </summary>
    /// <param name="inputConfig">An instance of IInputConfig interface.</param>
    /// <returns>Returns true if successful, else false.</returns>
    bool Match(IInputConfig inputConfig);
  }
}
