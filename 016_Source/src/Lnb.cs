/*
 * Plain data holder for an LNB: three frequencies, a satellite id, a DiSEqC id and the owning
 * antenna id, all settable without validation or change notification.
 */
namespace WELTETIX.TV.Configuration
{
	/// <summary>
	/// When the mapper builds its antenna-config list, a satellite config is duplicated once for
	/// each Lnb of its antenna, so every Lnb ends up with its own config entry.
	/// </summary>
	public class Lnb : ILnb
	{
		private int m_LowFrequency;

		private int m_HighFrequency;

		private int m_SwitchFrequency;

		private int m_SatelliteId;

		private int m_DiseqcId;

		private int m_AntennaId;

		/// <summary>
		/// Chains with -1 as the antenna id; all the other fields stay zero.
		/// </summary>
		public Lnb()
			: this(-1)
		{
		}

		public Lnb(int antennaId)
		{
			m_AntennaId = antennaId;
		}

		public Lnb(int antennaId, int satelliteId, int diseqcId, int lowFrequency, int highFrequency, int switchFrequency)
			: this(antennaId)
		{
			m_SatelliteId = satelliteId;
			m_DiseqcId = diseqcId;
			m_LowFrequency = lowFrequency;
			m_HighFrequency = highFrequency;
			m_SwitchFrequency = switchFrequency;
		}

		/// <summary>
		/// Supplies the frequency triple 9750000, 10600000 and 11700000 as low, high and switch
		/// values through the full constructor.
		/// </summary>
		public Lnb(int antennaId, int satelliteId, int diseqcId)
			: this(antennaId, satelliteId, diseqcId, 9750000, 10600000, 11700000)
		{
		}

		public int LowFrequency
		{
			get
			{
				return m_LowFrequency;
			}
			set
			{
				m_LowFrequency = value;
			}
		}

		public int HighFrequency
		{
			get
			{
				return m_HighFrequency;
			}
			set
			{
				m_HighFrequency = value;
			}
		}

		public int SwitchFrequency
		{
			get
			{
				return m_SwitchFrequency;
			}
			set
			{
				m_SwitchFrequency = value;
			}
		}

		public int SatelliteId
		{
			get
			{
				return m_SatelliteId;
			}
			set
			{
				m_SatelliteId = value;
			}
		}

		public int DiseqcId
		{
			get
			{
				return m_DiseqcId;
			}
			set
			{
				m_DiseqcId = value;
			}
		}

		public int AntennaId
		{
			get
			{
				return m_AntennaId;
			}
			set
			{
				m_AntennaId = value;
			}
		}
	}
}
