/*
 * Models one device with its names, PVR id, LNB flag and availability, plus its antenna and
 * audio/video inputs. Both input collections are built on first access through virtual factory
 * methods, so a subclass can supply its own collection types. DisplayName, IsAvailable and
 * DeviceConfig raise PropertyChanged for bound views. Devices sort by Name.
 */
using System;
using System.Text;
using System.ComponentModel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
	public class Device : IDevice, INotifyPropertyChanged, IComparable<IDevice>
	{
		#region private fields
		private string m_Name;
		private string m_DisplayName;
		private string m_PvrId;
		private bool m_HasLNB;
		private bool m_IsAvailable;
		private IAntennaInputCollection m_AntennaInputs;
		private IAvInputCollection m_AvInputs;
		private IDeviceConfig m_DeviceConfig;
		#endregion

		#region public properties
		public event PropertyChangedEventHandler PropertyChanged;
		public string DisplayName
		{
			get { return m_DisplayName; }
			set
			{
				m_DisplayName = value;
				OnPropertyChanged("DisplayName");
			}
		}
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		public string PvrId
		{
			get { return m_PvrId; }
			set { m_PvrId = value; }
		}
		public bool HasLNB
		{
			get { return m_HasLNB; }
			set { m_HasLNB = value; }
		}
		public bool IsAvailable
		{
			get { return m_IsAvailable; }
			set
			{
				// The event fires only on a real change, so repeated availability reports with the
				// same value stay silent.
				if (m_IsAvailable != value)
				{
					m_IsAvailable = value;
					OnPropertyChanged("IsAvailable");
				}
			}
		}
		public IAntennaInputCollection AntennaInputs
		{
			get
			{
				// The collection is built on first read and reused afterwards, so callers always
				// get a non-null collection.
				if (m_AntennaInputs == null)
				{
					m_AntennaInputs = CreateAntennaInputList();
				}
				return m_AntennaInputs;
			}
		}
		public IAvInputCollection AvInputs
		{
			get
			{
				if (m_AvInputs == null)
				{
					m_AvInputs = CreateAvInputList();
				}
				return m_AvInputs;
			}
		}
		public IDeviceConfig DeviceConfig
		{
			get { return m_DeviceConfig; }
			set
			{
				// Reference comparison; reassigning the same config object raises no event.
				if ((m_DeviceConfig != value))
				{
					m_DeviceConfig = value;
					OnPropertyChanged("DeviceConfig");
				}
			}
		}
		#endregion

		#region protected methodes
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region IComparable Members
		public int CompareTo(IDevice other)
		{
			return string.Compare(Name, other.Name);
		}
		#endregion

		#region System.Object override's
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("Device ");
			sb.AppendFormat("DisplayName: {0}  Name: {1}\nPvrId: {2}  IsAvailable: {3}\n",
				m_DisplayName, m_Name, m_PvrId, m_IsAvailable);

			// Going through the properties rather than the fields creates both collections if they
			// do not exist yet, so calling ToString has that side effect.
			foreach(IAvInput input in AvInputs)
			{
				sb.AppendLine(input.ToString());
			}
			foreach(IAntennaInput input in AntennaInputs)
			{
				sb.AppendLine(input.ToString());
			}

			return sb.ToString();
		}
		#endregion

		#region Creatable virtuals
		/// <summary>
		/// Subclasses override this to supply their own antenna input collection type; it is called
		/// once, at first access of AntennaInputs.
		/// </summary>
		protected virtual IAntennaInputCollection CreateAntennaInputList()
		{
			return new AntennaInputCollection();
		}

		protected virtual IAvInputCollection CreateAvInputList()
		{
			return new AvInputCollection();
		}
		#endregion
	}
}
