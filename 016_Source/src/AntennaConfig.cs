/*
 * Describes how one antenna is attached to a device configuration: the antenna and device
 * configuration ids, the antenna and tuner types, the PVR source, connector id and connector
 * flags, plus an optional LNB. Most setters raise PropertyChanged only when the value actually
 * changes. AntennaCfg is a serialized string built on demand from the antenna type and the LNB's
 * SatelliteId and DiseqcId. It stays cached until AntennaType, Lnb or a copy resets it. CopyFrom
 * routes through the virtual OnCopyFrom so that subclasses can copy extra state before one change
 * notification is raised.
 */
using System.ComponentModel;

using Interop.TaldeVel;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.Configuration
{
  public class AntennaConfig : IAntennaConfig, INotifyPropertyChanged
  {
    private int m_Id;
    private int m_DeviceConfigId;
    private int m_AntennaId;
    private _AntennaType m_AntennaType;
    private string m_AntennaCfg;
    private _TunerType m_TunerType = _TunerType.TunerType_Auto; // TP-Config
    private string m_PvrSourceName = string.Empty; // AS-Config
    private string m_PvrConnectorId = string.Empty; // AS-Config
    private DeviceFlags m_PvrConnectorFlags; // AS-Config
    private ILnb m_Lnb;

    public AntennaConfig()
    { }

    #region IAntennaConfig Member

    public int Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }

    public int DeviceConfigId
    {
      get { return m_DeviceConfigId; }
      set
      {
        if (m_DeviceConfigId != value)
        {
          m_DeviceConfigId = value;
          OnPropertyChanged("DeviceConfigId");
        }
      }
    }

    public int AntennaId
    {
      get { return m_AntennaId; }
      set
      {
        if (m_AntennaId != value)
        {
          m_AntennaId = value;
          OnPropertyChanged("AntennaId");
        }
      }
    }

    public _AntennaType AntennaType
    {
      get { return m_AntennaType; }
      set
      {
        if (m_AntennaType != value)
        {
          m_AntennaType = value;
          // Clearing the cached string makes the next AntennaCfg read serialize the new type
          // instead of returning text built for the old one.
          m_AntennaCfg = null;
          OnPropertyChanged("AntennaType");
        }
      }
    }

    public string AntennaCfg
    {
      get
      {
        // Null and empty both count as not cached, so the value is rebuilt lazily. Without an LNB,
        // the satellite id and DiseqcId are passed as 0, 0.
        if (string.IsNullOrEmpty(m_AntennaCfg))
        {
          m_AntennaCfg = (m_Lnb == null)
                       ? AntennaHelper.SerializeAntennaConfig(m_AntennaType, 0, 0)
                       : AntennaHelper.SerializeAntennaConfig(m_AntennaType, m_Lnb.SatelliteId, m_Lnb.DiseqcId);
        }
        return m_AntennaCfg;
      }
    }

    public _TunerType TunerType
    {
      get { return m_TunerType; }
      set
      {
        if (m_TunerType != value)
        {
          m_TunerType = value;
          OnPropertyChanged("TunerType");
        }
      }
    }

    public string PvrSourceName
    {
      get { return m_PvrSourceName; }
      set
      {
        if (m_PvrSourceName != value)
        {
          m_PvrSourceName = value;
          OnPropertyChanged("PvrSourceName");
        }
      }
    }

    public string PvrConnectorId
    {
      get { return m_PvrConnectorId; }
      set
      {
        if (m_PvrConnectorId != value)
        {
          m_PvrConnectorId = value;
          OnPropertyChanged("PvrConnectorId");
        }
      }
    }

    public DeviceFlags PvrConnectorFlags
    {
      get { return m_PvrConnectorFlags; }
      set
      {
        if (m_PvrConnectorFlags != value)
        {
          m_PvrConnectorFlags = value;
          OnPropertyChanged("PvrConnectorFlags");
        }
      }
    }

    /// <summary>
    /// Amplifier and AntennaPower are views over single bits of PvrConnectorFlags. Setting one goes
    /// through the PvrConnectorFlags setter, so the notification names PvrConnectorFlags and the
    /// other bits are kept. For example, with AntennaPower set, Amplifier = true leaves both bits
    /// set.
    /// </summary>
    public bool Amplifier
    {
      get
      {
        return ((PvrConnectorFlags & DeviceFlags.AntennaPowerAmplifier) != 0);
      }

      set
      {
        if (value)
          PvrConnectorFlags |= DeviceFlags.AntennaPowerAmplifier;
        else
          PvrConnectorFlags &= ~DeviceFlags.AntennaPowerAmplifier;
      }
    }

    public bool AntennaPower
    {
      get
      {
        return ((PvrConnectorFlags & DeviceFlags.AntennaPower) != 0);
      }

      set
      {
        if (value)
          PvrConnectorFlags |= DeviceFlags.AntennaPower;
        else
          PvrConnectorFlags &= ~DeviceFlags.AntennaPower;
      }
    }

    public ILnb Lnb
    {
      get { return m_Lnb; }
      // Changing the LNB raises no notification but drops the cached AntennaCfg, since that string
      // embeds the LNB's satellite id and DiseqcId.
      set { m_Lnb = value; m_AntennaCfg = null; }
    }

    public void CopyFrom(IAntennaConfig antennaConfig)
    {
      OnCopyFrom(antennaConfig);
      // An empty property name tells listeners that all properties may have changed, which covers
      // every field OnCopyFrom assigned directly without per-property events.
      OnPropertyChanged(string.Empty);
    }

    public bool PropertiesEqual(IAntennaConfig antennaConfig)
    {
      // Id, Lnb and the cached AntennaCfg are left out, so two rows with different ids but the
      // same settings compare equal.
      return (m_DeviceConfigId == antennaConfig.DeviceConfigId)
          && (m_AntennaId == antennaConfig.AntennaId)
          && (m_AntennaType == antennaConfig.AntennaType)
          && (m_TunerType == antennaConfig.TunerType)
          && (m_PvrSourceName == antennaConfig.PvrSourceName)
          && (m_PvrConnectorId == antennaConfig.PvrConnectorId)
          && (m_PvrConnectorFlags == antennaConfig.PvrConnectorFlags);
    }

    public override string ToString()
    {
      return string.Format("{0} @ {1} [{2}, {3}]", TunerType, AntennaType, PvrConnectorId, PvrConnectorFlags);
    }

    #endregion

    #region INotifyPropertyChanged Member

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(name));
    }

    #endregion

    /// <summary>
    /// Does not copy the LNB, so the target keeps its own Lnb, and its AntennaCfg is rebuilt from
    /// that Lnb on the next read.
    /// </summary>
    protected virtual void OnCopyFrom(IAntennaConfig antennaConfig)
    {
      m_Id = antennaConfig.Id;
      m_DeviceConfigId = antennaConfig.DeviceConfigId;
      m_AntennaId = antennaConfig.AntennaId;
      m_AntennaType = antennaConfig.AntennaType;
      m_AntennaCfg = null;
      // AntennaCfg is a calculated property, so that you cannot copy 
      // it. It will be calculated on demand - so not copied is OK!
      m_TunerType = antennaConfig.TunerType;
      m_PvrSourceName = antennaConfig.PvrSourceName;
      m_PvrConnectorId = antennaConfig.PvrConnectorId;
      m_PvrConnectorFlags = antennaConfig.PvrConnectorFlags;
    }
  }
}
