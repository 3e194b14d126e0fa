/*
 * Adds argument checks and change events on top of ConfigDatabase for antennas, devices and
 * configurations. Each write calls the base database method first and raises its event only after
 * that call returns, so a failed write raises no event. Each read opens a SqlCe data reader from a
 * base query. It creates an instance of the caller's class through Activator (the class must be,
 * or derive from, Antenna, DeviceConfig or Configuration), fills it with a base Read method and
 * closes the reader. Satellite antennas also get their LNB rows loaded, and deleting a device also
 * deletes the antenna and input configs that use it in every configuration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Interop.TaldeVel;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.Configuration
{
  //
  // Configuration Manager
  //

  public class ConfigurationManager : ConfigDatabase, IConfigurationManager, IInitializable
  {
    //
    // events
    //

    public event DataChangedEventHandler AntennasChanged;

    protected void OnAntennasChanged(
      object sender,
      DataChangedEventArgs e
    )
    {
      if (AntennasChanged != null)
        AntennasChanged(sender, e);
    }

    //
    // Antennas
    //

    public override void AntennaAdd(
      IAntenna antenna
    )
    {
      // Only null is rejected here; any further checks on the antenna are left to the base class.
      if (antenna == null)
        throw new System.ArgumentNullException();

      base.AntennaAdd(antenna);

      // LNB rows are written after the antenna row and are keyed by antenna.Id; a null Lnbs list
      // writes no LNB rows.
      if (antenna.Lnbs != null)
      {
        foreach (ILnb lnb in antenna.Lnbs)
          base.AntennaAddLnb(antenna.Id, lnb);
      }

      OnAntennasChanged(this, new DataChangedEventArgs(DataChangedAction.Add, antenna));
    }

    public override void AntennaUpdate(
      IAntenna antenna
    )
    {
      if (antenna == null)
        throw new System.ArgumentNullException();

      // Updating rewrites the LNB set: the stored LNB rows are cleared and the current
      // antenna.Lnbs are written again, so LNBs removed from the object disappear from the
      // database.
      base.AntennaUpdate(antenna);

      AntennaDeleteLnb(antenna.Id, -1);

      if (antenna.Lnbs != null)
      {
        foreach (ILnb lnb in antenna.Lnbs)
          base.AntennaAddLnb(antenna.Id, lnb);
      }

      OnAntennasChanged(this, new DataChangedEventArgs(DataChangedAction.Update, antenna));
    }

    public override void AntennaDelete(
      int antennaId
    )
    {
      // Id 0 is reserved: the list queries below pass 0 to fetch all rows.
      if (antennaId == 0)
        throw new System.ArgumentException();

      base.AntennaDelete(antennaId);

      OnAntennasChanged(this, new DataChangedEventArgs(DataChangedAction.Delete, antennaId));
    }

    public IAntenna AntennaGet(
      int antennaId,
      System.Type antennaClass
    )
    {
      if (antennaId == 0)
        throw new System.ArgumentException();

      // IsAssignableFrom returns false for a null Type, so a null antennaClass is also rejected
      // here.
      if (typeof(Antenna).IsAssignableFrom(antennaClass) == false)
        throw new System.ArgumentException();

      Antenna antenna = null;

      System.Data.SqlServerCe.SqlCeDataReader dataReader = AntennasGet(antennaId, string.Empty);

      if (dataReader != null)
      {
        // Only the first row is used; if there is no row the method returns null.
        if (dataReader.Read())
        {
          antenna = System.Activator.CreateInstance(antennaClass) as Antenna;
          
          ReadAntenna(antenna, dataReader);
        }

        // The reader is closed before __AddLnbs opens its own reader for the LNB query.
        dataReader.Close();
      }

      // Only BDA_DVBS antennas carry LNBs; other types keep whatever Lnbs the created instance
      // has.
      if (antenna != null && antenna.Type == _AntennaType.BDA_DVBS)
        __AddLnbs(antenna);

      return antenna;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it.
    /// </summary>
    public void AntennasGet(
      IList<IAntenna> antennaList,
      System.Type antennaClass,
      string configName
    )
    {
      if (antennaList == null)
        throw new System.ArgumentNullException();

      // An empty configName is rejected too, and it raises ArgumentNullException, not
      // ArgumentException.
      if (string.IsNullOrEmpty(configName))
        throw new System.ArgumentNullException();

      if (typeof(Antenna).IsAssignableFrom(antennaClass) == false)
        throw new System.ArgumentException();

      System.Data.SqlServerCe.SqlCeDataReader dataReader = AntennasGet(0, configName);

      if (dataReader != null)
      {
        while (dataReader.Read())
        {
          Antenna antenna = System.Activator.CreateInstance(antennaClass) as Antenna;

          ReadAntenna(antenna, dataReader);

          antennaList.Add(antenna);
        }

        dataReader.Close();
      }

      // LNBs are loaded in a second pass, after the antenna reader is closed, and this pass covers
      // every entry in the list, including entries that were there before the call.
      foreach (Antenna antenna in antennaList)
      {
        if (antenna.Type == _AntennaType.BDA_DVBS)
          __AddLnbs(antenna);
      }
    }

    //PRIVATE
    private void __AddLnbs(
      Antenna antenna
    )
    {
      System.Data.SqlServerCe.SqlCeDataReader dataReader = AntennasGetLnbs(antenna.Id);

      if (dataReader != null)
      {
        // Lnbs is replaced with a fresh list only when the LNB query returned a reader; otherwise
        // the antenna's existing Lnbs stay as they were.
        antenna.Lnbs = new List<ILnb>();

        while (dataReader.Read())
        {
          // Each Lnb is created with the owning antenna's id before ReadAntennaLnb fills in the
          // rest from the row.
          Lnb lnb = new Lnb(antenna.Id);
          
          ReadAntennaLnb(lnb, dataReader);

          antenna.Lnbs.Add(lnb);
        }

        dataReader.Close();
      }
    }

    //
    // devices
    //

    public event DataChangedEventHandler DevicesChanged;

    protected void OnDevicesChanged(
      object sender,
      DataChangedEventArgs e
    )
    {
      if (DevicesChanged != null)
        DevicesChanged(sender, e);
    }

    public override void DeviceAdd(
      IDeviceConfig device
    )
    {
      if (device == null)
        throw new System.ArgumentNullException();

      base.DeviceAdd(device);

      OnDevicesChanged(this, new DataChangedEventArgs(DataChangedAction.Add, device));
    }

    public override void DeviceUpdate(
      IDeviceConfig device
    )
    {
      if (device == null)
        throw new System.ArgumentNullException();

      base.DeviceUpdate(device);

      OnDevicesChanged(this, new DataChangedEventArgs(DataChangedAction.Update, device));
    }

    public override void DeviceDelete(
      int deviceId
    )
    {
      // Dependent rows are deleted before the device row. Every configuration is scanned, and its
      // antenna configs and input configs whose DeviceConfigId equals deviceId are deleted through
      // that configuration's own managers, so their change events fire as well.
      if (deviceId == 0)
        throw new System.ArgumentException();

      //
      // delete sub-entity Input and Antenna Configs
      //

      List<IConfiguration> configList = new List<IConfiguration>();

      // ConfigsGet creates and stores the default configuration if none exist, so a device delete
      // can add a configuration.
      ConfigsGet(configList, typeof(Configuration));

      foreach (IConfiguration ic in configList)
      {
        IAntennaConfigManager acm = ic.AntennaConfigManager;

        List<IAntennaConfig> antennaConfigList = new List<IAntennaConfig>();

        // A null filter returns all antenna configs, and the device id is matched here in memory.
        acm.Get(antennaConfigList, typeof(AntennaConfig), null);

        foreach (IAntennaConfig ac in antennaConfigList)
        {
          if (deviceId == ac.DeviceConfigId)
            acm.Delete(ac.Id);
        }

        IInputConfigManager icm = ic.InputConfigManager;

        List<IInputConfig> inputConfigList = new List<IInputConfig>();

        icm.Get(inputConfigList, typeof(InputConfig), null);

        foreach (IInputConfig inc in inputConfigList)
        {
          if (deviceId == inc.DeviceConfigId)
            icm.Delete(inc.Id);
        }
      }

      // The device row is deleted last, once nothing refers to it, and DevicesChanged is raised
      // after that.
      base.DeviceDelete(deviceId);

      OnDevicesChanged(this, new DataChangedEventArgs(DataChangedAction.Delete, deviceId));
    }

    public IDeviceConfig DeviceGet(
      string pvrDeviceId,
      System.Type deviceClass
    )
    {
      if (string.IsNullOrEmpty(pvrDeviceId))
        throw new System.ArgumentException();

      if (typeof(DeviceConfig).IsAssignableFrom(deviceClass) == false)
        throw new System.ArgumentException();

      DeviceConfig device = null;

      System.Data.SqlServerCe.SqlCeDataReader dataReader = DevicesGet(pvrDeviceId);

      if (dataReader != null)
      {
        // Returns the first matching device or null; pvrDeviceId must be non-empty.
        if (dataReader.Read())
        {
          device = System.Activator.CreateInstance(deviceClass) as DeviceConfig;

          ReadDevice(device, dataReader);
        }

        dataReader.Close();
      }

      return device;
    }

    public void DevicesGet(
      IList<IDeviceConfig> deviceList,
      System.Type deviceClass
    )
    {
      if (deviceList == null)
        throw new System.ArgumentNullException();

      if (typeof(DeviceConfig).IsAssignableFrom(deviceClass) == false)
        throw new System.ArgumentException();

      // 0 fetches all devices. The results are appended to deviceList without clearing it.
      System.Data.SqlServerCe.SqlCeDataReader dataReader = DevicesGet(0);

      if (dataReader != null)
      {
        while (dataReader.Read())
        {
          DeviceConfig device = System.Activator.CreateInstance(deviceClass) as DeviceConfig;

          ReadDevice(device, dataReader);

          deviceList.Add(device);
        }

        dataReader.Close();
      }
    }


    //
    // Global
    //

    public static IConfigurationManager Global
    {
      get 
      {
        // The shared instance is created on first access and reused afterwards; Initialize is not
        // called here.
        if (s_Global == null)
          s_Global = new ConfigurationManager();

        return s_Global;
      }
    }

    private static ConfigurationManager s_Global;

    //
    // IConfigurationManager events
    //

    public event DataChangedEventHandler ConfigurationsChanged;

    protected void OnConfigurationsChanged(
      object sender,
      DataChangedEventArgs e
    )
    {
      if (ConfigurationsChanged != null)
        ConfigurationsChanged(sender, e);
    }

    //
    // Configurations
    //

    public override void ConfigAdd(
      IConfiguration configuration
    )
    {
      if (configuration == null)
        throw new System.ArgumentNullException();

      base.ConfigAdd(configuration);

      OnConfigurationsChanged(this, new DataChangedEventArgs(DataChangedAction.Add, configuration));
    }

    public IConfiguration ConfigClone(
      IConfiguration configuration
    )
    {
      if (configuration == null)
        throw new System.ArgumentNullException();

      // Picks the first free suffix starting at 2. Example: cloning "Home" when "Home_2" exists
      // but "Home_3" does not gives the name "Home_3" and the display name "<DisplayName> 3".
      List<IConfiguration> configs = new List<IConfiguration>();
      ConfigsGet(configs, typeof(Configuration));
      int n = 2;
      while (configs.Exists(c => c.Name == configuration.Name + "_" + n))
        n++;
      Configuration clone = new Configuration(configuration.Name + "_" + n);
      clone.DisplayName = configuration.DisplayName + " " + n;
      // ConfigAdd stores the clone and raises ConfigurationsChanged before the maps are copied
      // from the source name to the clone name.
      ConfigAdd(clone);
      ConfigCopyMaps(configuration.Name, clone.Name);
      // The list is read again so the caller gets the instance as read back from the database
      // rather than the local clone; Find returns null if no name matches.
      configs.Clear();
      ConfigsGet(configs, typeof(Configuration));
      return configs.Find(c => c.Name == clone.Name);
    }

    public override void ConfigUpdate(
      IConfiguration configuration
    )
    {
      if (configuration == null)
        throw new System.ArgumentNullException();

      base.ConfigUpdate(configuration);

      OnConfigurationsChanged(this, new DataChangedEventArgs(DataChangedAction.Update, configuration));
    }

    public void ConfigDelete(
      int configId
    )
    {
      if (configId == 0)
        throw new System.ArgumentException();

      // The base delete needs the configuration's name as well as its id, so the row is looked up
      // first.
      IConfiguration config = ConfigGet(configId, typeof(Configuration));

      ConfigDelete(config.Id, config.Name);

      OnConfigurationsChanged(this, new DataChangedEventArgs(DataChangedAction.Delete, configId));
    }

    public IConfiguration ConfigGet(
      int configId,
      System.Type configClass
    )
    {
      if (configId == 0)
        throw new System.ArgumentException();

      if (typeof(Configuration).IsAssignableFrom(configClass) == false)
        throw new System.ArgumentException();

      Configuration config = null;

      System.Data.SqlServerCe.SqlCeDataReader dataReader = ConfigsGet(configId);

      if (dataReader != null)
      {
        if (dataReader.Read())
        {
          config = System.Activator.CreateInstance(configClass) as Configuration;

          ReadConfig(config, dataReader);
        }

        dataReader.Close();
      }

      return config;
    }

    public void ConfigsGet(
      IList<IConfiguration> configList,
      System.Type configClass
    )
    {
      if (configList == null)
        throw new System.ArgumentNullException();

      if (typeof(Configuration).IsAssignableFrom(configClass) == false)
        throw new System.ArgumentException();

      System.Data.SqlServerCe.SqlCeDataReader dataReader = ConfigsGet(0);

      if (dataReader != null)
      {
        while (dataReader.Read())
        {
          Configuration config = System.Activator.CreateInstance(configClass) as Configuration;

          ReadConfig(config, dataReader);

          configList.Add(config);
        }

        dataReader.Close();
      }

      // An empty result triggers creation of the default configuration, which is then read back by
      // a second call. The Count check includes any entries the caller put in the list beforehand.
      if (configList.Count == 0)
      {
        ConfigAdd(new Configuration(ConfigurationManager.DefaultConfigurationName));

        ConfigsGet(configList, configClass);
      }
    }

    //
    // IInitializable methods
    //
    private IInitializationData m_InitData;

    public override void Initialize(WELTETIX.TV.IInitializationData config)
    {
      // The initialization data is kept in m_InitData before the base class is initialized with
      // it.
      m_InitData = config;
      base.Initialize(m_InitData);
    }
  }
}
