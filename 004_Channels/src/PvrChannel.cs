/*
 * Translates tuner channel data in both directions between the program's IDeviceChannel model and
 * a COM parameter object whose properties are addressed by integer channel-property indexes. The
 * constructor fills the inherited m_Params slots from a device channel and wraps the LNB and the
 * stream list in PvrLnb and PvrMediaStreams objects. CreateDeviceChannel reads an existing COM
 * channel back into a new DeviceChannel through IGetSetParamDispWrapper, picking fields by tuner
 * type and then refining the ATSC service type from a stream's media super type.
 * CopyDeviceChannelToPvrChannel writes a device channel into an existing COM channel with the same
 * tuner-type split, handing nested LNB and stream objects to private helpers that update them in
 * place.
 */
using System;
using System.Runtime.InteropServices;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Configuration;

using WELTETIX.QUASL;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.PvrManager
{
	/// <summary>
	/// Exposed to COM; values live in the inherited m_Params array, indexed by the integer value of
	/// each channel-property enum member.
	/// </summary>
	[ComVisible(true)]
	public class PvrChannel :
		PvrObject<Interop.TaldeVel._ChannelProperty>
	{
		/// <summary>
		/// Fills the property slots from the device channel; CHN_DBKEY is always 0 here, whatever
		/// the source channel holds.
		/// </summary>
		public PvrChannel(IDeviceChannel channel)
		{
			m_Params[(int)Interop.TaldeVel._ChannelProperty.CHN_ID] = channel.Id;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.CHN_DBKEY] = 0;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.CHN_NAME] = channel.DisplayName;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.CHN_TUNER_TYPE] = channel.TunerType;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.TUNING_FREQ] = channel.Frequency;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION] = channel.Polarisation;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE] = channel.SymbolRate;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.FEC_RATE] = channel.OuterFecRate;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.MODULATION] = channel.Modulation;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.FEC_METHOD] = channel.OuterFecMethod;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.BANDWIDTH] = channel.Bandwidth;
			// Only satellite tuner types, as judged by TunerHelper.IsSat, get an LNB object; for
			// all other tuners this constructor leaves the DVB_LNB slot unassigned.
			if (TunerHelper.IsSat(channel.TunerType))
			{
				m_Params[(int)Interop.TaldeVel._ChannelProperty.DVB_LNB] = new PvrLnb(channel.Antenna);
			}
			m_Params[(int)Interop.TaldeVel._ChannelProperty.SERVICE_ID] = channel.ServiceId;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.ORIG_ID] = channel.OriginalNetworkId;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.TS_ID] = channel.TransportStreamId;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.SOURCE_ID] = channel.SourceId;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.PMT_ID] = channel.PmtPid;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.PCR_ID] = channel.PcrPid;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE] = channel.ServiceType;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.TUNING_INFO_TELETEXT_CACHE] = channel.TeletextCache;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.COUNTRYCODE] = channel.CountryCode;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.ATSC_CHANNEL_NUMBER] = channel.MajorChannelNo;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.ATSC_PROGRAM_NUMBER] = channel.MinorChannelNo;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.SCRAMBLED] = channel.Scrambled;
			m_Params[(int)Interop.TaldeVel._ChannelProperty.VIDEO_STANDARD] = channel.VideoStandard;
			// The stream collection slot gets a new PvrMediaStreams built from the same device
			// channel, not a copy of any existing collection.
			m_Params[(int)Interop.TaldeVel._ChannelProperty.STREAM_COLLECTION] = new PvrMediaStreams(channel);
		}

		/// <summary>
		/// Maps an analog video standard to a service type. NTSC variants and 525Lines give
		/// AnalogTelevisionNtsc, SECAM variants give AnalogTelevisionSecam, and any other value
		/// keeps the Television default; for example SECAM_L yields AnalogTelevisionSecam.
		/// </summary>
		static ServiceType GetTypeOfVideoStandard(Interop.TaldeVel.tagAnalogVideoStandard vs)
		{
			ServiceType type = ServiceType.Television;
			switch (vs)
			{
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_NTSC_M:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_NTSC_M_J:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_NTSC_433:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_525Lines:
					type = ServiceType.AnalogTelevisionNtsc;
					break;
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_B:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_D:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_G:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_H:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_K:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_K1:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_L:
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_L1:
				// A switch matches exact values, so SECAM_Mask is only hit when passed as that
				// value itself; combined flag values fall through to Television.
				case Interop.TaldeVel.tagAnalogVideoStandard.KSAnalogVideoStandard_SECAM_Mask:
					type = ServiceType.AnalogTelevisionSecam;
					break;
			}
			return type;
		}

		/// <summary>
		/// Builds a new DeviceChannel from a COM channel. It returns null when pvrChannel is null,
		/// and also when any read throws, after logging the message with PTrace.DERR. Name, tuner
		/// type, frequency, country code and teletext cache are read for every tuner; the rest
		/// depends on the tuner type.
		/// </summary>
		public static IDeviceChannel CreateDeviceChannel (Interop.TaldeVel.IGetSetParamDisp pvrChannel, IAntennaConfig antennaConfig)
		{
			if (null == pvrChannel)
			{
				return null;
			}
			try
			{
				// The wrapper gives typed reads (GetString, GetLong, GetObject) by property index
				// over the raw parameter interface.
				IGetSetParamDispWrapper pvrchwrap = new IGetSetParamDispWrapper(pvrChannel);

				DeviceChannel deviceChannel = new DeviceChannel();

				deviceChannel.DisplayName = pvrchwrap.GetString((int)Interop.TaldeVel._ChannelProperty.CHN_NAME);
				deviceChannel.TunerType = (Interop.TaldeVel._TunerType)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.CHN_TUNER_TYPE);
				deviceChannel.Frequency = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.TUNING_FREQ);
				deviceChannel.CountryCode = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.COUNTRYCODE);
				deviceChannel.TeletextCache = pvrchwrap.GetString((int)Interop.TaldeVel._ChannelProperty.TUNING_INFO_TELETEXT_CACHE);

				// With an antenna config, Antenna is serialized from the antenna type with both
				// other arguments 0; for satellite tuners this value is later overwritten when the
				// channel carries an LNB object.
				if (null != antennaConfig)
				{
					deviceChannel.AntennaConfig = antennaConfig;
					deviceChannel.Antenna = AntennaHelper.SerializeAntennaConfig(antennaConfig.AntennaType, 0, 0);
					deviceChannel.Device = antennaConfig.PvrSourceName;
				}

				// streams stays null for analog, analog radio and unlisted tuner types, which
				// keeps the ATSC refinement further down from running for them.
				Interop.TaldeVel.IMediaStreams3 streams = null;

				switch (deviceChannel.TunerType)
				{
					// Analog tuners have signal strength and quality set to -1 instead of being
					// read from the COM object.
					case Interop.TaldeVel._TunerType.TUNER_ANALOG:
						deviceChannel.VideoStandard = (Interop.TaldeVel.tagAnalogVideoStandard)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.VIDEO_STANDARD);
						deviceChannel.ServiceType = GetTypeOfVideoStandard(deviceChannel.VideoStandard);
						deviceChannel.SignalStrength = -1;
						deviceChannel.SignalQuality = -1;
						break;
					case Interop.TaldeVel._TunerType.TUNER_RADIO_ANALOG:
						deviceChannel.ServiceType = ServiceType.AnalogRadio;
						deviceChannel.SignalStrength = -1;
						deviceChannel.SignalQuality = -1;
						break;
					// Cable and terrestrial DVB read exactly the same fields as the ATSC case
					// below, so a change to one list usually needs the same change in the other.
					case Interop.TaldeVel._TunerType.TUNER_DVB_C:
					case Interop.TaldeVel._TunerType.TUNER_DVB_T:
						deviceChannel.Polarisation = (Polarisation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION);
						deviceChannel.SymbolRate = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE);
						deviceChannel.OuterFecRate = (BinaryConvolutionCodeRate)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_RATE);
						deviceChannel.Modulation = (Modulation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.MODULATION);
						deviceChannel.OuterFecMethod = (FecMethod)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD);
						deviceChannel.Bandwidth = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.BANDWIDTH);
						deviceChannel.SignalStrength = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_STRENGTH);
						deviceChannel.SignalQuality = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_QUALITY);
						deviceChannel.ServiceId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID);
						deviceChannel.OriginalNetworkId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ORIG_ID);
						deviceChannel.TransportStreamId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.TS_ID);
						deviceChannel.SourceId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SOURCE_ID);
						deviceChannel.PmtPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PMT_ID);
						deviceChannel.PcrPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PCR_ID);
						deviceChannel.ServiceType = (ServiceType)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE);
						// The as cast yields null when the object is not an IMediaStreams3, and
						// reading Count on it then throws into the catch block, so the whole call
						// returns null.
						streams = pvrchwrap.GetObject((int)Interop.TaldeVel._ChannelProperty.STREAM_COLLECTION) as Interop.TaldeVel.IMediaStreams3;
						deviceChannel.StreamCount = streams.Count;
						// StreamCount and StreamInfo both come from the same collection;
						// StreamInfo is its serialized form from PvrMediaStreams.Serialize.
						deviceChannel.StreamInfo = PvrMediaStreams.Serialize(streams);
						deviceChannel.Scrambled = (ScrambleMode)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED);
						deviceChannel.MajorChannelNo = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ATSC_CHANNEL_NUMBER);
						deviceChannel.MinorChannelNo = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ATSC_PROGRAM_NUMBER);
						break;
					case Interop.TaldeVel._TunerType.TUNER_ATSC_TERR:
						deviceChannel.Polarisation = (Polarisation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION);
						deviceChannel.SymbolRate = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE);
						deviceChannel.OuterFecRate = (BinaryConvolutionCodeRate)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_RATE);
						deviceChannel.Modulation = (Modulation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.MODULATION);
						deviceChannel.OuterFecMethod = (FecMethod)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD);
						deviceChannel.Bandwidth = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.BANDWIDTH);
						deviceChannel.SignalStrength = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_STRENGTH);
						deviceChannel.SignalQuality = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_QUALITY);
						deviceChannel.ServiceId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID);
						deviceChannel.OriginalNetworkId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ORIG_ID);
						deviceChannel.TransportStreamId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.TS_ID);
						deviceChannel.SourceId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SOURCE_ID);
						deviceChannel.PmtPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PMT_ID);
						deviceChannel.PcrPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PCR_ID);
						deviceChannel.ServiceType = (ServiceType)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE);
						streams = pvrchwrap.GetObject((int)Interop.TaldeVel._ChannelProperty.STREAM_COLLECTION) as Interop.TaldeVel.IMediaStreams3;
						deviceChannel.StreamCount = streams.Count;
						deviceChannel.StreamInfo = PvrMediaStreams.Serialize(streams);
						deviceChannel.Scrambled = (ScrambleMode)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED);
						deviceChannel.MajorChannelNo = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ATSC_CHANNEL_NUMBER);
						deviceChannel.MinorChannelNo = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ATSC_PROGRAM_NUMBER);
						break;
					// Satellite channels serialize their LNB object into Antenna, replacing the
					// value set from antennaConfig. Unlike cable, terrestrial and ATSC, they read
					// no bandwidth, source id or ATSC channel numbers.
					case Interop.TaldeVel._TunerType.TUNER_DVB_S:
					case Interop.TaldeVel._TunerType.TUNER_DVB_S2:
					{
						Interop.TaldeVel.IGetSetParamDisp antPvr = pvrchwrap.GetObject((int)Interop.TaldeVel._ChannelProperty.DVB_LNB) as Interop.TaldeVel.IGetSetParamDisp;
						if (null != antPvr)
						{
							deviceChannel.Antenna = PvrLnb.Serialize(antPvr);
						}
						deviceChannel.Polarisation = (Polarisation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION);
						deviceChannel.SymbolRate = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE);
						deviceChannel.OuterFecRate = (BinaryConvolutionCodeRate)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_RATE);
						deviceChannel.Modulation = (Modulation)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.MODULATION);
						deviceChannel.OuterFecMethod = (FecMethod)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD);
						deviceChannel.SignalStrength = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_STRENGTH);
						deviceChannel.SignalQuality = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SIGNAL_QUALITY);
						deviceChannel.ServiceId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID);
						deviceChannel.OriginalNetworkId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.ORIG_ID);
						deviceChannel.TransportStreamId = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.TS_ID);
						deviceChannel.PmtPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PMT_ID);
						deviceChannel.PcrPid = pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.PCR_ID);
						deviceChannel.ServiceType = (ServiceType)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE);
						streams = pvrchwrap.GetObject((int)Interop.TaldeVel._ChannelProperty.STREAM_COLLECTION) as Interop.TaldeVel.IMediaStreams3;
						deviceChannel.StreamCount = streams.Count;
						deviceChannel.StreamInfo = PvrMediaStreams.Serialize(streams);
						deviceChannel.Scrambled = (ScrambleMode)pvrchwrap.GetLong((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED);
						break;
					}
					// Unlisted tuner types keep only the common fields read above.
					default:
						break;
				}

				// When the stored service type is Atsc and the channel has at least one stream,
				// the media super type of the element at index 1 picks a finer service type.
				// mediaParam starts at -1, so a value the switch does not list leaves the type as
				// Atsc. For example, 10 gives Radio, 11 or 12 give Data, and 13, 14 or 18 give
				// AnalogTelevision.
				if (deviceChannel.ServiceType == ServiceType.Atsc && (streams != null && streams.Count > 0))
				{
					int mediaParam = -1;
					Interop.TaldeVel.IGetSetParamDisp streamDisp = streams[1] as Interop.TaldeVel.IGetSetParamDisp;
					streamDisp.GetLongParam((int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE, ref mediaParam);
					switch (mediaParam)
					{
						case 0:
							deviceChannel.ServiceType = ServiceType.Television;
							break;
						case 10:
							deviceChannel.ServiceType = ServiceType.Radio;
							break;
						case 11:
						case 12:
							deviceChannel.ServiceType = ServiceType.Data;
							break;
						case 1:
							deviceChannel.ServiceType = ServiceType.AnalogRadio;
							break;
						case 13:
						case 14:
						case 18:
							deviceChannel.ServiceType = ServiceType.AnalogTelevision;
							break;
					}
				}

				// The returned DeviceChannel has no Id set here; only the fields read above are
				// filled.
				return deviceChannel;
			}
			catch (Exception e)
			{
				PTrace.DERR(e.Message);
				// Any exception, including COM failures during a read, ends in a null result
				// rather than a partly filled channel.
				return null;
			}
		}

		/// <summary>
		/// Writes a device channel into an existing COM channel, with no null checks and no try
		/// block, so failures reach the caller. The tuner type only picks which fields to write and
		/// is not written itself. Signal strength and quality are never written. Analog radio and
		/// unlisted tuner types get only the four common fields.
		/// </summary>
		public static void CopyDeviceChannelToPvrChannel (IDeviceChannel devch, Interop.TaldeVel.IGetSetParamDisp pvrch)
		{
			pvrch.SetStringParam((int)Interop.TaldeVel._ChannelProperty.CHN_NAME, devch.DisplayName);
			pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.TUNING_FREQ, devch.Frequency);
			pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.COUNTRYCODE, devch.CountryCode);
			pvrch.SetStringParam((int)Interop.TaldeVel._ChannelProperty.TUNING_INFO_TELETEXT_CACHE, devch.TeletextCache);
			switch (devch.TunerType)
			{
				case Interop.TaldeVel._TunerType.TUNER_ANALOG:
					// Analog channels write just the video standard beyond the common fields.
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.VIDEO_STANDARD, (int)devch.VideoStandard);
					break;
				case Interop.TaldeVel._TunerType.TUNER_DVB_C:
				case Interop.TaldeVel._TunerType.TUNER_DVB_T:
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION, (int)devch.Polarisation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE, devch.SymbolRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_RATE, (int)devch.OuterFecRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.MODULATION, (int)devch.Modulation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD, (int)devch.OuterFecMethod);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.BANDWIDTH, devch.Bandwidth);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID, devch.ServiceId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ORIG_ID, devch.OriginalNetworkId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.TS_ID, devch.TransportStreamId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SOURCE_ID, devch.SourceId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PMT_ID, devch.PmtPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PCR_ID, devch.PcrPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE, (int)devch.ServiceType);
					// Streams are written between SERVICE_TYPE and SCRAMBLED, the same position
					// they take in the read path.
					CopyMediaStreamsToPvrChannel(devch, pvrch);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED, (int)devch.Scrambled);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ATSC_CHANNEL_NUMBER, devch.MajorChannelNo);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ATSC_PROGRAM_NUMBER, devch.MinorChannelNo);
					break;
				// ATSC writes the same list as cable and terrestrial DVB above.
				case Interop.TaldeVel._TunerType.TUNER_ATSC_TERR:
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION, (int)devch.Polarisation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE, devch.SymbolRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_RATE, (int)devch.OuterFecRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.MODULATION, (int)devch.Modulation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD, (int)devch.OuterFecMethod);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.BANDWIDTH, devch.Bandwidth);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID, devch.ServiceId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ORIG_ID, devch.OriginalNetworkId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.TS_ID, devch.TransportStreamId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SOURCE_ID, devch.SourceId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PMT_ID, devch.PmtPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PCR_ID, devch.PcrPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE, (int)devch.ServiceType);
					CopyMediaStreamsToPvrChannel(devch, pvrch);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED, (int)devch.Scrambled);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ATSC_CHANNEL_NUMBER, devch.MajorChannelNo);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ATSC_PROGRAM_NUMBER, devch.MinorChannelNo);
					break;
				case Interop.TaldeVel._TunerType.TUNER_DVB_S:
				case Interop.TaldeVel._TunerType.TUNER_DVB_S2:
					// Satellite channels first update the existing LNB sub-object from the
					// serialized Antenna string. Like the read path, they write no bandwidth,
					// source id or ATSC channel numbers.
					CopyAntennaToPvrChannel(devch, pvrch);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.DVB_POLARISATION, (int)devch.Polarisation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SYMBOL_RATE, devch.SymbolRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_RATE, (int)devch.OuterFecRate);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.MODULATION, (int)devch.Modulation);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.FEC_METHOD, (int)devch.OuterFecMethod);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_ID, devch.ServiceId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.ORIG_ID, devch.OriginalNetworkId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.TS_ID, devch.TransportStreamId);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PMT_ID, devch.PmtPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.PCR_ID, devch.PcrPid);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SERVICE_TYPE, (int)devch.ServiceType);
					CopyMediaStreamsToPvrChannel(devch, pvrch);
					pvrch.SetLongParam((int)Interop.TaldeVel._ChannelProperty.SCRAMBLED, (int)devch.Scrambled);
					break;
			}
		}

		/// <summary>
		/// Fetches the channel's existing LNB object and updates it in place from devch.Antenna. If
		/// no LNB object is stored, nothing is copied. The direct cast throws rather than yielding
		/// null when the stored object has another type.
		/// </summary>
		private static void CopyAntennaToPvrChannel(IDeviceChannel devch, Interop.TaldeVel.IGetSetParamDisp pvrch)
		{
			IGetSetParamDispWrapper wrap = new IGetSetParamDispWrapper(pvrch);
			Interop.TaldeVel.IGetSetParamDisp antPvr = (Interop.TaldeVel.IGetSetParamDisp)wrap.GetObject((int)Interop.TaldeVel._ChannelProperty.DVB_LNB);
			if (null != antPvr)
			{
				PvrLnb.CopyAntennaConfigToPvrChannel(devch.Antenna, antPvr);
			}
		}

		/// <summary>
		/// Same pattern as the antenna helper: the existing stream collection is updated in place
		/// by PvrMediaStreams, and it is skipped when the slot holds null.
		/// </summary>
		private static void CopyMediaStreamsToPvrChannel(IDeviceChannel devch, Interop.TaldeVel.IGetSetParamDisp pvrch)
		{
			IGetSetParamDispWrapper wrap = new IGetSetParamDispWrapper(pvrch);
			Interop.TaldeVel.IMediaStreams3 streams = (Interop.TaldeVel.IMediaStreams3)wrap.GetObject((int)Interop.TaldeVel._ChannelProperty.STREAM_COLLECTION);
			if (null != streams)
			{
				PvrMediaStreams.CopyDeviceChannelToPvrMediaStreams(devch, streams);
			}
		}

		/// <summary>
		/// s is pre-filled with base.ToString() and passed by ref to read the channel name, so
		/// whatever that read leaves in s is returned.
		/// </summary>
		public override string ToString()
		{
			string s = base.ToString();
			GetStringParam((int)Interop.TaldeVel._ChannelProperty.CHN_NAME, ref s);
			return s;
		}
	}
}
