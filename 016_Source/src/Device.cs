/*
 * Device record whose DisplayName, PvrId and State setters raise PropertyChanged only when the
 * value actually differs. Id is a plain field and raises no notification.
 */
using System.ComponentModel;

namespace WELTETIX.TV.Configuration
{
	public class DeviceConfig : IDeviceConfig, INotifyPropertyChanged
	{
		private int m_Id;

		private string m_DisplayName;

		private string m_PvrId;

		private DeviceState m_State;

		public DeviceConfig()
		{
		}

		public int Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return m_DisplayName;
			}
			set
			{
				if (m_DisplayName != value)
				{
					m_DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}

		public string PvrId
		{
			get
			{
				return m_PvrId;
			}
			set
			{
				if (m_PvrId != value)
				{
					m_PvrId = value;
					OnPropertyChanged("PvrId");
				}
			}
		}

		/// <summary>
		/// State is a flags value: the mapper's GetAvailableDeviceIds keeps a device only when both
		/// the Available and Active bits are set.
		/// </summary>
		public DeviceState State
		{
			get
			{
				return m_State;
			}
			set
			{
				if (m_State != value)
				{
					m_State = value;
					OnPropertyChanged("State");
				}
			}
		}

		/// <summary>
		/// Compares the three notifying properties but not Id, so two records with different ids
		/// and the same content count as equal; a null argument throws.
		/// </summary>
		public bool PropertiesEqual(IDeviceConfig deviceConfig)
		{
			return m_DisplayName == deviceConfig.DisplayName && m_PvrId == deviceConfig.PvrId && m_State == deviceConfig.State;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
