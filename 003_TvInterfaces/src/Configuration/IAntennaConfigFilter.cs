using System;
using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IAntennaConfigFilter interface into NPCTV antenna configuration filter property collection.
  /// </summary>
  public interface IAntennaConfigFilter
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
    /// Gets the PVR connector Id.
    /// </summary>
    string PvrConnectorId { get; }

    /// <summary>
    /// Gets the antenna Id.
    /// </summary>
    int AntennaId { get; }

    /// <summary>
    /// Gets the antenna type.
    /// </summary>
    _AntennaType Type { get; }

    /// <summary>
    /// Gets the SubFilter.
    /// </summary>
    List<IAntennaConfigFilter> SubFilter { get; }

    /// <summary>
    /// Matches the specified IAntennaConfig instance with the AntennaConfigFilter.
    /// </summary>
    /// <param name="antennaConfig">An instance of IAntennaConfig interface.</param>
    /// <returns>Returns true if successful, else false.</returns>
    bool Match(IAntennaConfig antennaConfig);
  }
}
