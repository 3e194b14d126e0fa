using System;
using System.Collections.Generic;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IAntennaConfigManager interface into the NPCTV antenna manager.
  /// </summary>
  public interface IAntennaConfigManager
  {
    /// <summary>
    /// Antenna changed event handler.
    /// </summary>
    event DataChangedEventHandler AntennaConfigChanged;

    /// <summary>
    /// Adds the specified antenna.
    /// </summary>
    /// <param name="antennaConfig"></param>
    void Add(IAntennaConfig antennaConfig);

    /// <summary>
    /// Updates the specified antenna.
    /// </summary>
    /// <param name="antenna">The antenna to update.</param>
    void Update(IAntennaConfig antenna);

    /// <summary>
    /// Deletes the antenna with the specified Id.
    /// </summary>
    /// <param name="antennaConfigId"></param>
    void Delete(int antennaConfigId);

    /// <summary>
    /// Gets the antenna with the specified Id.
    /// </summary>
    /// <param name="antennaConfigId">The Id of the antenna to retrieve.</param>
    /// <param name="antennaConfigClass">The type of the antenna config instance.</param>
    /// <returns>Returns an instance of IAntennaConfig interface.</returns>
    IAntennaConfig Get(int antennaConfigId, Type antennaConfigClass);

    /// <summary>
    /// Gets a list of all the configured antennas.
    /// Optionally a filter can be made to further specify the exact antennas to be retrieved.
    /// </summary>
    /// <param name="antennaConfigList">A populated list of IAntennaConfig instances.</param>
    /// <param name="antennaconfigClass">The type of the antenna config instance.</param>
    /// <param name="filter">The IAntennaConfigFilter instance.</param>
    void Get(IList<IAntennaConfig> antennaConfigList, Type antennaconfigClass,
             IAntennaConfigFilter filter);
  }
}
