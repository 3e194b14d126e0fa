/*
 * Holds one antenna's database id, configuration name, type, display name and LNB list. Only
 * DisplayName raises PropertyChanged, and only when the new value differs; the other setters
 * assign silently. Lnbs starts as an empty list for the two satellite types and stays null for any
 * other type until it is assigned.
 */
using System.ComponentModel;
using System.Collections.Generic;

using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  public class Antenna : IAntenna, INotifyPropertyChanged
  {
    private int m_Id;
    private _AntennaType m_Type;
    private string m_ConfigName = string.Empty;
    private string m_DisplayName = string.Empty;
    private IList<ILnb> m_Lnbs;

    public Antenna()
    { }

    public Antenna(string configName, _AntennaType type)
      : this(configName, type, string.Empty)
    { }

    /// <summary>
    /// For example, a terrestrial type leaves Lnbs null, so callers must check it before adding to
    /// it.
    /// </summary>
    public Antenna(string configName, _AntennaType type, string displayName)
    {
      m_ConfigName = configName;
      m_Type = type;
      m_DisplayName = displayName;

      // only for satellite cascades
      if (m_Type == _AntennaType.AntennaType_Satellite_Cascade || m_Type == _AntennaType.Satellite)
        m_Lnbs = new List<ILnb>();
    }

    /// <summary>
    /// Copies the name, type and display name only; Id stays 0, and the source's LNBs are not
    /// carried over, so a satellite antenna gets a fresh empty list.
    /// </summary>
    public Antenna(IAntenna source)
      : this(source.ConfigurationName, source.Type, source.DisplayName)
    { }

    public int Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }

    public string ConfigurationName
    {
      get { return m_ConfigName; }
      set { m_ConfigName = value; }
    }

    public virtual string DisplayName
    {
      get { return m_DisplayName; }
      set 
      { 
        if (m_DisplayName != value)
        {
          m_DisplayName = value;
          OnPropertyChanged("DisplayName");
        }
      }
    }

    public _AntennaType Type
    {
      get { return m_Type; }
      set { m_Type = value; }
    }

    public IList<ILnb> Lnbs
    {
      get { return m_Lnbs; }
      set { m_Lnbs = value; }
    }

    #region INotifyPropertyChanged Member

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null) 
        PropertyChanged(this, new PropertyChangedEventArgs(name));
    }

    #endregion
  }
}
