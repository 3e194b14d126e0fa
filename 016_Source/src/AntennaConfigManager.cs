/*
 * Stores, loads and deletes the antenna configs of one named configuration through the shared
 * ConfigurationManager, using a storage name derived from the configuration name. Every add,
 * update and delete is reported through AntennaConfigChanged. Antenna changes are also handled
 * here: an updated antenna causes the configs that reference it to be saved again, and a deleted
 * antenna is detached from the configs of every configuration by setting their AntennaId to 0.
 * Loads read rows with an SQL Server Compact data reader into instances of a caller-chosen
 * AntennaConfig type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

using WELTETIX.TV.Events;
using WELTETIX.QUASL;

namespace WELTETIX.TV.Configuration
{
  public class AntennaConfigManager : IAntennaConfigManager
  {
    private string m_ConfigName;
    private string m_AntennasDevicesMap;

    private ConfigurationManager m_ConfigManager;

    public AntennaConfigManager()
    { }

    public AntennaConfigManager(IConfigurationManager cm, string configName)
    {
      // cm must be a ConfigurationManager; with any other implementation the cast yields null and
      // the subscription below throws.
      m_ConfigManager = cm as ConfigurationManager;

      // setup database access name
      ConfigurationName = configName;

      m_ConfigManager.AntennasChanged += OnAntennasChanged;
    }

    #region IAntennaConfigManager Member

    #region ...Changed Handling

    /// <summary>
    /// Notification, when one configuration changes
    /// </summary>
    public event DataChangedEventHandler AntennaConfigChanged;

    /// <summary>
    /// An antenna config has been added, updated or deleted
    /// </summary>
    protected void OnAntennaConfigChanged(object sender, DataChangedEventArgs e)
    {
      if (AntennaConfigChanged != null)
        AntennaConfigChanged(sender, e);
    }

    /// <summary>
    /// Antenna changed (redirect)
    /// </summary>
    private void OnAntennasChanged(object sender, DataChangedEventArgs e)
    {
      try
      {
        // Reset and Add leave the configs untouched; an exception from any branch is logged and
        // swallowed.
        switch (e.Action)
        {
          case DataChangedAction.Reset:
            break;
          case DataChangedAction.Add:
            break;
          case DataChangedAction.Update:
            foreach (IAntenna antenna in e.NewItems)
            {
              // The old and new ids are the same, so each matching config is re-saved unchanged
              // and an Update is raised for it on this manager.
              __UpdateAntennaConfig(this, antenna.Id, antenna.Id);
            }
            break;
          case DataChangedAction.Delete:
            List<IConfiguration> configs = new List<IConfiguration>();
            // For Delete, NewItems holds plain antenna ids rather than antenna objects. Each
            // configuration's own manager is searched, so no config in any configuration keeps a
            // removed id.
            m_ConfigManager.ConfigsGet(configs, typeof(Configuration));
            foreach (IConfiguration config in configs)
            {
              foreach (int antennaId in e.NewItems)
              {
                __UpdateAntennaConfig(config.AntennaConfigManager, antennaId, 0);
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
    }

    private void __UpdateAntennaConfig(IAntennaConfigManager acm, int antennaId, int newAntennaId)
    {
      // Loads all configs of the given manager without a filter and writes back each one whose
      // AntennaId matches; the write goes through acm.Update, so that manager's
      // AntennaConfigChanged fires.
      List<IAntennaConfig> configs = new List<IAntennaConfig>();
      acm.Get(configs, typeof(AntennaConfig), null);
      foreach (IAntennaConfig ac in configs)
      {
        if (antennaId == ac.AntennaId)
        {
          ac.AntennaId = newAntennaId;

          acm.Update(ac);
        }
      }
    }
    #endregion

    /// <summary>
    /// Add an AntennaConfig to the Database
    /// </summary>
    /// <param name="ac"></param>
    public void Add(IAntennaConfig ac)
    {
      if (ac == null)
        throw new ArgumentNullException();

      m_ConfigManager.AntennaConfigAdd(m_AntennasDevicesMap, ac);

      OnAntennaConfigChanged(this, new DataChangedEventArgs(DataChangedAction.Add, ac));
    }

    /// <summary>
    /// Update an AntennaConfig in the Database
    /// </summary>
    public void Update(IAntennaConfig ac)
    {
      if (ac == null)
        throw new ArgumentNullException();

      m_ConfigManager.AntennaConfigUpdate(m_AntennasDevicesMap, ac);

      OnAntennaConfigChanged(this, new DataChangedEventArgs(DataChangedAction.Update, ac));
    }

    /// <summary>
    /// Delete a AntennaConfig from the Database
    /// </summary>
    public void Delete(int acId)
    {
      // 0 is rejected here and in Get because 0 is the id passed to AntennaConfigsGet to read all
      // rows.
      if (acId == 0)
        throw new ArgumentException();

      m_ConfigManager.AntennaConfigDelete(m_AntennasDevicesMap, acId);

      OnAntennaConfigChanged(this, new DataChangedEventArgs(DataChangedAction.Delete, acId));
    }

    /// <summary>
    /// Get an AntennaConfig of the Database
    /// </summary>
    public IAntennaConfig Get(int acId, Type antennaConfigClass)
    {
      if (acId == 0)
        throw new ArgumentException();
      // The requested type must derive from AntennaConfig and have a public parameterless
      // constructor for Activator.CreateInstance.
      if (!typeof(AntennaConfig).IsAssignableFrom(antennaConfigClass))
        throw new ArgumentException();

      AntennaConfig ac = null;

      SqlCeDataReader reader = m_ConfigManager.AntennaConfigsGet(m_AntennasDevicesMap, acId);
      // Returns null when the reader is null or has no row; only the first row is read.
      if (reader != null)
      {
        if (reader.Read())
        {
          ac = Activator.CreateInstance(antennaConfigClass) as AntennaConfig;
          m_ConfigManager.AntennaConfigRead(ac, reader);
        }
        reader.Close();
      }
      return ac;
    }

    /// <summary>
    /// Get all AntennaConfigs of the Database
    /// </summary>
    public void Get(IList<IAntennaConfig> acList, Type antennaConfigClass, IAntennaConfigFilter filter)
    {
      if (acList == null)
        throw new ArgumentNullException();
      if (!typeof(AntennaConfig).IsAssignableFrom(antennaConfigClass))
        throw new ArgumentException();

      // Results are appended to acList without clearing it. A null filter accepts every row, and
      // the filter sees fully read objects.
      SqlCeDataReader reader = m_ConfigManager.AntennaConfigsGet(m_AntennasDevicesMap, 0);
      if (reader != null)
      {
        while (reader.Read())
        {
          AntennaConfig ac = Activator.CreateInstance(antennaConfigClass) as AntennaConfig;
          m_ConfigManager.AntennaConfigRead(ac, reader);
          if ((filter == null) || (filter.Match(ac)))
            acList.Add(ac);
        }
        reader.Close();
      }
    }

    public string ConfigurationName
    {
      get { return m_ConfigName; }
      set
      {
        m_ConfigName = value;
        // The storage name is rebuilt whenever the name changes; for example, "Main" gives
        // "AntennasDevicesMap_Main", so later calls work on that configuration's rows.
        m_AntennasDevicesMap = "AntennasDevicesMap_" + m_ConfigName;
      }
    }

    public ConfigurationManager ConfigurationManager
    {
      get { return m_ConfigManager; }
      set { m_ConfigManager = value; }
    }

    #endregion
  }
}
