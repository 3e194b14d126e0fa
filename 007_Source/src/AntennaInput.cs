/*
 * Models one antenna input of a device for binding and sorting, holding its names, amplifier and
 * antenna-power capabilities, its tuner sources and antenna types. Assigning a new antenna-config
 * list derives the current amplifier mode and antenna power from the connector flags of the first
 * config and then raises a change notification. Only DisplayName and AntennaConfigs notify
 * listeners; the other setters store silently. Inputs sort by Name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
	public class AntennaInput : IAntennaInput, INotifyPropertyChanged, IComparable<IAntennaInput>
	{
		#region private fields
		private string m_DisplayName;
		private string m_Name;
		private bool m_HasAmplifier;
		private bool m_HasAmplifierAutoMode;
		private bool m_HasAntennaPower;
		/// <summary>
		/// Starts null and is only set through AntennaConfigs, so readers must expect null until a
		/// config list has been assigned.
		/// </summary>
		private IList<WELTETIX.TV.Configuration.IAntennaConfig> m_AntennaConfigs = null;
		private TunerSourceCollection m_TunerSources = new TunerSourceCollection();
		private IList<Interop.TaldeVel._AntennaType> m_AntennaTypes = new List<Interop.TaldeVel._AntennaType>();
		#endregion

		#region public properties
		public event PropertyChangedEventHandler PropertyChanged;
		public string DisplayName
		{
			get { return m_DisplayName; }
			set
			{
				m_DisplayName = value;
				// Raises the event on every assignment, even when the value is unchanged.
				OnPropertyChanged("DisplayName");
			}
		}
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		public bool HasAmplifier
		{
			get { return m_HasAmplifier; }
			set { m_HasAmplifier = value; }
		}
		public bool HasAmplifierAutoMode
		{
			get { return m_HasAmplifierAutoMode; }
			set { m_HasAmplifierAutoMode = value; }
		}
		public bool HasAntennaPower
		{
			get { return m_HasAntennaPower; }
			set { m_HasAntennaPower = value; }
		}

		public AmplifierMode AmplifierMode { get; set; }

		public bool AntennaPower { get; set; }
		
		public IList<Interop.TaldeVel._AntennaType> AntennaTypes
		{
			get { return m_AntennaTypes; }
		}
		public TunerSourceCollection TunerSources
		{
			get { return m_TunerSources; }
		}
		public IList<WELTETIX.TV.Configuration.IAntennaConfig> AntennaConfigs
		{
			get { return m_AntennaConfigs; }
			set
			{
				// This is a reference comparison, so assigning the same list instance again does
				// nothing, even if its contents changed.
				if ((m_AntennaConfigs != value))
				{
					m_AntennaConfigs = value;
					// Only the flags of the first config are used; an empty list keeps the
					// previous AmplifierMode and AntennaPower but still raises the change event.
					if (m_AntennaConfigs.Count > 0)
					{
						DeviceFlags pvrConnectorFlags = m_AntennaConfigs[0].PvrConnectorFlags;

						AmplifierMode = Helper.AntennaHelper.AmplifierModeFromDeviceFlags(pvrConnectorFlags);
						AntennaPower = Helper.AntennaHelper.AntennaPowerFromDeviceFlags(pvrConnectorFlags);
					}
					OnPropertyChanged("AntennaConfigs");
				}
			}
		}
		#endregion

		#region protected methodes
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The check skips raising the event when nothing is subscribed.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region System.Object override's
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("AntennaInput ");
			// Tuner source names follow the header, each followed by " - ", so the text ends with
			// a trailing separator.
			sb.AppendFormat("DisplayName: {0} Name: {1}\n  HasAmplifier: {2}  HasAmplifierAutoMode: {3}  HasAntennaPower: {4}\n  TunerSources: ",
				m_DisplayName, m_Name, m_HasAmplifier, m_HasAmplifierAutoMode, m_HasAntennaPower);
			foreach (TunerSource tunerSource in m_TunerSources)
			{
				sb.AppendFormat("{0} - ", tunerSource.Name);
			}
			return sb.ToString();
		}
		#endregion

		#region IComparable<IAntennaInput> Members
		public int CompareTo(IAntennaInput other)
		{
			// Uses culture-sensitive string comparison, and a null Name sorts before any non-null
			// Name.
			return string.Compare(Name, other.Name);
		}
		#endregion
	}
}
