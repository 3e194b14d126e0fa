/*
 * Manages the input configs of one named configuration by passing a table or map name to
 * ConfigurationManager's InputConfig methods. Setting ConfigurationName derives that map name, so
 * both it and the ConfigurationManager must be set before any call; the parameterless constructor
 * leaves both null. Each add, update or delete raises InputConfigChanged after the
 * ConfigurationManager call returns. Reads follow the same pattern as ConfigurationManager: open a
 * data reader, create the requested InputConfig class through Activator, fill it with
 * InputConfigRead, then close the reader.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Configuration
{
  //
  // InputConfigManager
  //

  public class InputConfigManager : IInputConfigManager
  {
    public InputConfigManager()
    {
    }

    public InputConfigManager(
      IConfigurationManager cm,
      string configName
    )
    {
      // The as-cast leaves the field null when cm is some other IConfigurationManager
      // implementation.
      m_ConfigManager = cm as ConfigurationManager;
      ConfigurationName = configName;
    }

    public event Events.DataChangedEventHandler InputConfigChanged;

    protected void OnInputConfigChanged(
      object sender,
      Events.DataChangedEventArgs e
    )
    {
      if (InputConfigChanged != null)
        InputConfigChanged(sender, e);
    }

    public void Add(
      IInputConfig ic
    )
    {
      if (ic == null)
        throw new System.ArgumentNullException();

      // Every write goes through m_InputsDevicesMap, which ties the input config to this
      // configuration.
      m_ConfigManager.InputConfigAdd(m_InputsDevicesMap, ic);

      OnInputConfigChanged(this, new Events.DataChangedEventArgs(Events.DataChangedAction.Add, ic));
    }

    public void Update(
      IInputConfig ic
    )
    {
      if (ic == null)
        throw new System.ArgumentNullException();

      m_ConfigManager.InputConfigUpdate(m_InputsDevicesMap, ic);

      OnInputConfigChanged(this, new Events.DataChangedEventArgs(Events.DataChangedAction.Update, ic));
    }

    public void Delete(
      int icId
    )
    {
      // Id 0 is reserved because the list read passes 0 to fetch all rows.
      if (icId == 0)
        throw new System.ArgumentException();

      m_ConfigManager.InputConfigDelete(m_InputsDevicesMap, icId);

      OnInputConfigChanged(this, new Events.DataChangedEventArgs(Events.DataChangedAction.Delete, icId));
    }

    public IInputConfig Get(
      int icId,
      System.Type inputConfigClass
    )
    {
      if (icId == 0)
        throw new System.ArgumentException();

      if (typeof(InputConfig).IsAssignableFrom(inputConfigClass) == false)
        throw new System.ArgumentException();

      InputConfig ic = null;

      System.Data.SqlServerCe.SqlCeDataReader dataReader = m_ConfigManager.InputConfigsGet(m_InputsDevicesMap, icId);

      if (dataReader != null)
      {
        // Only the first row is used; returns null when nothing is found.
        if (dataReader.Read())
        {
          ic = System.Activator.CreateInstance(inputConfigClass) as InputConfig;

          m_ConfigManager.InputConfigRead(ic, dataReader);
        }

        dataReader.Close();
      }

      return ic;
    }

    public void Get(
      IList<IInputConfig> icList,
      System.Type inputConfigClass,
      IInputConfigFilter filter
    )
    {
      if (icList == null)
        throw new System.ArgumentNullException();

      if (typeof(InputConfig).IsAssignableFrom(inputConfigClass) == false)
        throw new System.ArgumentException();

      // Every row is read from the database and the filter is applied in memory; a null filter
      // keeps every row. Results are appended to icList without clearing it.
      System.Data.SqlServerCe.SqlCeDataReader dataReader = m_ConfigManager.InputConfigsGet(m_InputsDevicesMap, 0);

      if (dataReader != null)
      {
        while (dataReader.Read())
        {
          InputConfig ic = System.Activator.CreateInstance(inputConfigClass) as InputConfig;

          m_ConfigManager.InputConfigRead(ic, dataReader);

          if ((filter == null) || filter.Match(ic))
            icList.Add(ic);
        }

        dataReader.Close();
      }
    }

    public string ConfigurationName
    {
      get { return m_ConfigName; }
      set 
      { 
        m_ConfigName = value;
        // Example: configName "Home" gives "InputsDevicesMap_Home"; a null name gives
        // "InputsDevicesMap_", because concatenating null adds nothing.
        m_InputsDevicesMap = "InputsDevicesMap_" + m_ConfigName;
      }
    }

    //
    // Attributes
    //

    public ConfigurationManager ConfigurationManager
    {
      get { return m_ConfigManager; }
      // A ConfigurationManager set here replaces the one given to the constructor for all later
      // calls.
      set { m_ConfigManager = value; }
    }

    private string m_ConfigName;
    private string m_InputsDevicesMap;
    private ConfigurationManager m_ConfigManager;
  }
}
