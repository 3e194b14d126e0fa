using System;
using System.Collections.Generic;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IConfigurationManager interface into the NPCTV configuration manager.
  /// </summary>
  public interface IConfigurationManager : IInitializable
  {
    /// <summary>
    /// Antennas changed event handler.
    /// </summary>
    event DataChangedEventHandler AntennasChanged;

    /// <summary>
    /// Configurations changed event handler.
    /// </summary>
    event DataChangedEventHandler ConfigurationsChanged;

    /// <summary>
    /// Devices changed event handler.
    /// </summary>
    event DataChangedEventHandler DevicesChanged;

    /// <summary>
    /// Adds the specified device.
    /// </summary>
    /// <param name="device">The device to add.</param>
    void DeviceAdd(IDeviceConfig device);

    /// <summary>
    /// Updates the specified device.
    /// </summary>
    /// <param name="device">The device to update.</param>
    void DeviceUpdate(IDeviceConfig device);

    /// <summary>
    /// Deletes the device with the specified Id.
    /// </summary>
    /// <param name="deviceConfigId">The device configuration Id.</param>
    void DeviceDelete(int deviceConfigId);

    /// <summary>
    /// Gets the device with the specified PVR Id.
    /// </summary>
    /// <param name="pvrDeviceId">The PVR device Id.</param>
    /// <param name="DeviceClass">The type of the device instance.</param>
    /// <returns>Returns an instance of IDeviceConfig interface.</returns>
    IDeviceConfig DeviceGet(string pvrDeviceId, Type DeviceClass);

    /// <summary>
    /// Gets a list of all devices.
    /// </summary>
    /// <param name="deviceList">A list of IDeviceConfig instances to be populated.</param>
    /// <param name="deviceClass">The type of the device instance.</param>
    void DevicesGet(IList<IDeviceConfig> deviceList, Type deviceClass);

    /// <summary>
    /// Adds the specified antenna.
    /// </summary>
    /// <param name="antenna">The antenna to add.</param>
    void AntennaAdd(IAntenna antenna);

    /// <summary>
    /// Updates the specified antenna.
    /// </summary>
    /// <param name="antenna">The antenna to update.</param>
    void AntennaUpdate(IAntenna antenna);

    /// <summary>
    /// Deletes the antenna with the specified Id.
    /// </summary>
    /// <param name="antennaConfigId">The antenna Id.</param>
    void AntennaDelete(int antennaConfigId);

    /// <summary>
    /// Gets the antenna with the specified Id.
    /// </summary>
    /// <param name="antennaId">The antenna Id.</param>
    /// <param name="antennaClass">The type of the antenna instance.</param>
    /// <returns>Returns an instance of IAntenna interface.</returns>
    IAntenna AntennaGet(int antennaId, Type antennaClass);

    /// <summary>
    /// Gets a list of antennas.
    /// </summary>
    /// <param name="antennaList">A list of IAntenna instances to be populated.</param>
    /// <param name="antennaClass">The type of the antenna instance.</param>
    /// <param name="configName">The configuration name.</param>
    void AntennasGet(IList<IAntenna> antennaList, Type antennaClass, string configName);

    /// <summary>
    /// Adds the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration to add.</param>
    void ConfigAdd(IConfiguration configuration);

    /// <summary>
    /// Clones the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration to clone.</param>
    /// <returns>The cloned configuration.</returns>
    IConfiguration ConfigClone(IConfiguration configuration);

    /// <summary>
    /// Updates the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration to update.</param>
    void ConfigUpdate(IConfiguration configuration);

    /// <summary>
    /// Deletes the configuration with the specified Id.
    /// </summary>
    /// <param name="configId">The configuration Id.</param>
    void ConfigDelete(int configId);

    /// <summary>
    /// Gets the configuration with the specified Id.
    /// </summary>
    /// <param name="configId">The configuration Id.</param>
    /// <param name="configClass">The type of the configuration instance.</param>
    /// <returns>Returns an instance of IConfiguration interface.</returns>
    IConfiguration ConfigGet(int configId, Type configClass);

    /// <summary>
    /// Gets a list of all configurations.
    /// </summary>
    /// <param name="configList">A list of IConfiguration instances to be populated.</param>
    /// <param name="configClass">The type of the configuration instance.</param>
    void ConfigsGet(IList<IConfiguration> configList, Type configClass);
  }
}
