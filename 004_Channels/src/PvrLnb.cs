/*
 * Builds the antenna parameter set for a channel, either from an ILnb or from a serialized antenna
 * string, and converts between that string and a parameter object. Only the satellite and DiSEqC
 * indices travel through the string. The three frequency parameters are not serialized and are
 * restored as the same fixed constants, so a round trip through Serialize does not keep
 * frequencies that came from an ILnb.
 */
using System.Runtime.InteropServices;
using WELTETIX.TV.Helper;
using Interop.TaldeVel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.PvrManager
{
	[ComVisible(true)]
	public class PvrLnb : 
		PvrObject<Interop.TaldeVel._ChannelProperty>
	{
		#region constructors

		public PvrLnb(ILnb lnb)
		{
			m_Params[(int)_ChannelProperty.CHN_ID] = 0;
			m_Params[(int)_ChannelProperty.CHN_DBKEY] = 0;
			m_Params[(int)_ChannelProperty.LNB_LO_FREQ] = lnb.LowFrequency;
			m_Params[(int)_ChannelProperty.LNB_HI_FREQ] = lnb.HighFrequency;
			m_Params[(int)_ChannelProperty.LNB_SWITCH] = lnb.SwitchFrequency;
			m_Params[(int)_ChannelProperty.DVB_SAT_ID] = lnb.SatelliteId;
			m_Params[(int)_ChannelProperty.DVB_DISEQC_ID] = lnb.DiseqcId;
		}

		#endregion

		public PvrLnb(string antenna)
		{
			_AntennaType antennaType;
			int satelliteIndex, diseqcIndex;
			// The deserialized antenna type is read but ignored; only the two indices are used.
			AntennaHelper.DeserializeAntennaConfig(antenna, out antennaType, out satelliteIndex, out diseqcIndex);
			m_Params[(int)_ChannelProperty.CHN_ID] = 0;
			m_Params[(int)_ChannelProperty.CHN_DBKEY] = 0;
			m_Params[(int)_ChannelProperty.LNB_LO_FREQ] = 9750000;
			m_Params[(int)_ChannelProperty.LNB_HI_FREQ] = 10600000;
			m_Params[(int)_ChannelProperty.LNB_SWITCH] = 11700000;
			m_Params[(int)_ChannelProperty.DVB_SAT_ID] = satelliteIndex;
			m_Params[(int)_ChannelProperty.DVB_DISEQC_ID] = diseqcIndex;
		}

		#region static methods

		public static string Serialize(IGetSetParamDisp lnb)
		{
			int satelliteIndex = -1;
			lnb.GetLongParam((int)_ChannelProperty.DVB_SAT_ID, ref satelliteIndex);
			int diseqcIndex = -1;
			lnb.GetLongParam((int)_ChannelProperty.DVB_DISEQC_ID, ref diseqcIndex);

			// The antenna type written is always ANT_DISEQC_LNB, whatever the parameter object
			// holds.
			return AntennaHelper.SerializeAntennaConfig(
				_AntennaType.ANT_DISEQC_LNB,
				satelliteIndex,
				diseqcIndex
			);
		}

		public static void CopyAntennaConfigToPvrChannel(string antenna, IGetSetParamDisp pvrLnb)
		{
			_AntennaType antennaType;
			int satelliteIndex, diseqcIndex;
			AntennaHelper.DeserializeAntennaConfig(antenna, out antennaType, out satelliteIndex, out diseqcIndex);
			// Writes the same fixed values as the string constructor, so both restore paths give
			// the same parameters.
			pvrLnb.SetLongParam((int)_ChannelProperty.LNB_LO_FREQ, 9750000);
			pvrLnb.SetLongParam((int)_ChannelProperty.LNB_HI_FREQ, 10600000);
			pvrLnb.SetLongParam((int)_ChannelProperty.LNB_SWITCH, 11700000);
			pvrLnb.SetLongParam((int)_ChannelProperty.DVB_SAT_ID, satelliteIndex);
			pvrLnb.SetLongParam((int)_ChannelProperty.DVB_DISEQC_ID, diseqcIndex);
		}

		#endregion
	}
}
