using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

using WELTETIX.Misc.Windows;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.IO;
using WELTETIX.QUASL;

using Interop.TaldeVel;

using WELTETIX.Translation;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Helper {
	/// <summary>
	/// Satellite information.
	/// Various identifiers for a satellite.
	/// </summary>
	public struct SatelliteInfo {
		/// <summary>
		/// Longitude is in degrees east within [0, 360). The one-argument constructor sets id -1
		/// and longitude -360 to mark them unknown.
		/// </summary>
		private int m_Id;
		private double m_Longitude;
		private string m_DisplayName;
		private string m_ExtendedName;

		/// <summary>
		/// Initialize from display name.
		/// Id and longitude are not set.
		/// </summary>
		/// <param name="displayName"></param>
		public SatelliteInfo(string displayName)
			: this(-1, -360, displayName, displayName) {
		}

		/// <summary>
		/// Initialize a structure.
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <param name="longitude">Satellite longitude</param>
		/// <param name="displayName">Name of satellite</param>
		/// <param name="extendedName">Description of satellite</param>
		public SatelliteInfo(int id, double longitude, string displayName, string extendedName) {
			m_Id = id;
			m_Longitude = longitude;
			m_DisplayName = displayName;
			m_ExtendedName = extendedName;
		}

		/// <summary>
		/// Identifier.
		/// </summary>
		public int Id { get { return m_Id; } }

		/// <summary>
		/// Satellite Longitude.
		/// </summary>
		public double Longitude { get { return m_Longitude; } }

		/// <summary>
		/// Satellite name.
		/// </summary>
		public string DisplayName { get { return m_DisplayName; } }

		/// <summary>
		/// Satellite description.
		/// </summary>
		public string ExtendedName { get { return m_ExtendedName; } }

		/// <summary>
		/// Return a displayable name for satellite.
		/// </summary>
		/// <returns>String representation of the object.</returns>
		public override string ToString() {
			return m_DisplayName;
		}
	}

	/// <summary>
	/// Diseqc position info.
	/// </summary>
	public struct DiseqcPositionInfo {
		private int m_Id;
		private string m_DisplayName;

		/// <summary>
		/// Initialize a structure.
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <param name="displayName">Name of position</param>
		public DiseqcPositionInfo(int id, string displayName) {
			m_Id = id;
			m_DisplayName = displayName;
		}

		/// <summary>
		/// Identifier.
		/// </summary>
		public int Id { get { return m_Id; } }

		/// <summary>
		/// Position name.
		/// </summary>
		public string DisplayName { get { return m_DisplayName; } }
	}


	/// <summary>
	/// Helper functions for antennas part of dvb sat tuner locations.
	/// </summary>
	public class AntennaHelper {
		public const int DefaultLnbSwitchFrequency = 11700000;
		public const int DefaultLnbLowFrequency = 9750000;
		public const int DefaultLnbHighFrequency = 10600000;

		private static IList<SatelliteInfo> s_SatelliteInfos;
		private static IList<DiseqcPositionInfo> s_DiseqcPositionInfos;

		/// <summary>
		/// Attempt to construct an readable antenna name.
		/// </summary>
		public static void UpdateDisplayName(IAntenna antenna) {
			var count = antenna.Lnbs.Count;

			string antennaName;
			if (count == 0) {
				antennaName = Translator.Global.Localize("Settings.Hardware.NoSatellite");
			} else {
				// The cast gives both operands the type SatelliteInfo?, so Value is always set. An
				// unknown id shows as its number, with longitude -360.
				var satellite = GetSatelliteInfoFromId(antenna.Lnbs[0].SatelliteId) ?? (SatelliteInfo?)new SatelliteInfo(antenna.Lnbs[0].SatelliteId.ToString());

				antennaName = satellite.Value.DisplayName;
				if (count == 1) {
					// Only a single LNB shows the longitude. Two show "first | second", and three
					// or more add "...".
					antennaName += string.Format(" ({0})", Longitude2String(satellite.Value.Longitude));
				}
				if (count > 1) {
					var satellite2 = GetSatelliteInfoFromId(antenna.Lnbs[1].SatelliteId) ?? (SatelliteInfo?)new SatelliteInfo(antenna.Lnbs[1].SatelliteId.ToString());
					antennaName += " | " + satellite2.Value.DisplayName;
				}
				if (count > 2) {
					antennaName += "...";
				}
			}
			antenna.DisplayName = antennaName;
		}

		/// <summary>
		/// Get longitude for region.
		/// </summary>
		/// <param name="region">Region</param>
		/// <returns>Longitude</returns>
		public static double GetLongitude(RegionInfo region) {
			const int strSize = 16;
			var geoData = Marshal.AllocCoTaskMem(strSize);
			Kernel32.GetGeoInfo(region.GeoId, GeoType.GeoLongitude, geoData, strSize, 0);
			var str = Marshal.PtrToStringAnsi(geoData);
			// The buffer is freed before parsing, so a parse failure does not leak it.
			Marshal.FreeCoTaskMem(geoData);
			// The result may be negative; callers map it into [0, 360).
			return double.Parse(str, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Convert longitude to readable string.
		/// </summary>
		/// <param name="longitude"></param>
		/// <returns></returns>
		public static string Longitude2String(double longitude) {
			// Negative values, including the -360 that marks an unknown longitude, yield an empty
			// string.
			if (longitude < 0) {
				return string.Empty;
			}
			var str = "";
			if (longitude <= 180) {
				str = Translator.Global.Localize("Settings.Hardware.LongitudeEast");
			} else {
				// Values above 180 count as west, so 355 is shown as 5 with the west format.
				longitude = 360 - longitude;
				str = Translator.Global.Localize("Settings.Hardware.LongitudeWest");
			}
			return string.Format(str, longitude);
		}

		/// <summary>
		/// Return an array of all possible positions of subscriber for diseqc 1.2
		/// </summary>
		public static IList<DiseqcPositionInfo> DiseqcPositionInfos {
			get {
				// This is not locked: concurrent first calls may each build a list, and the last
				// assignment wins with the same entries.
				if (s_DiseqcPositionInfos == null) {
					var positionInfos = new List<DiseqcPositionInfo>();
					// Ids are not consecutive, so look a position up by Id rather than by list
					// index.
					positionInfos.Add(new DiseqcPositionInfo(0, "A | 1"));
					positionInfos.Add(new DiseqcPositionInfo(1, "B | 2"));
					positionInfos.Add(new DiseqcPositionInfo(256, "C | 3"));
					positionInfos.Add(new DiseqcPositionInfo(257, "D | 4"));
					s_DiseqcPositionInfos = positionInfos;
				}
				return s_DiseqcPositionInfos;
			}
		}

		/// <summary>
		/// Return an array of all possible satellites.
		/// </summary>
		public static IList<SatelliteInfo> SatelliteInfos {
			get {
				if (s_SatelliteInfos == null) {
					InitSatelliteInfos();
				}
				return s_SatelliteInfos;
			}
		}

		/// <summary>
		/// Return an array of visible satellites for a region.
		/// </summary>
		/// <param name="region">Input region</param>
		/// <returns>Satellite info array</returns>
		public static IList<SatelliteInfo> GetSatellitesInfos(RegionInfo region) {
			var satInfos = new List<SatelliteInfo>();

			// This maps a region longitude into [0, 360), the range satellite longitudes use: -10
			// becomes 350.
			var longitude = (GetLongitude(region) + 360.0) % 360.0;
			foreach (var info in SatelliteInfos) {
				var angleDelta = GetAngleDelta(longitude, info.Longitude);
				// Satellites within 30 degrees either side are kept; region 350 and satellite 19
				// differ by 29 and pass.
				if (Math.Abs(angleDelta) <= 30) {
					satInfos.Add(info);
				}
			}

			return satInfos;
		}

		/// <summary>
		/// Return the nearest satellite for a region.
		/// </summary>
		/// <param name="region">Input region</param>
		/// <returns>Satellite info structure</returns>
		public static SatelliteInfo? GetNearestSatelliteInfoForRegion(RegionInfo region) {
			var longitude = (GetLongitude(region) + 360.0) % 360.0;
			SatelliteInfo? si = null;

			double validAngle = double.MaxValue;
			foreach (var info in SatelliteInfos) {
				var angle = Math.Abs(GetAngleDelta(longitude, info.Longitude));
				// The strict comparison keeps the earliest of equally distant satellites. An empty
				// list leaves the result null.
				if (angle < validAngle) {
					validAngle = angle;
					si = info;
				}
			}

			return si;
		}

		/// <summary>
		/// Return SatelliteInfo for a satellite identifier.
		/// </summary>
		/// <param name="satId">Satellite identifier</param>
		/// <returns>Satellite info structure</returns>
		public static SatelliteInfo? GetSatelliteInfoFromId(int satId) {
			foreach (var info in SatelliteInfos) {
				if (info.Id == satId) {
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Keys are upper-case two-letter region names, filled by OnReadSatInfo.
		/// </summary>
		private static Dictionary<string, int> s_DefaultSatellites = new Dictionary<string, int>();
		private static Version c_SatInfoXmlVersion = new Version(1, 0);
		/// <summary>
		/// Return the default satellite for a region.
		/// </summary>
		/// <param name="region">Input region</param>
		/// <returns>Satellite info structure</returns>
		public static SatelliteInfo? GetDefaultSatelliteInfoForRegion(RegionInfo region) {
			SatelliteInfo? defSat = null;

			//load the xml file first
			lock (s_DefaultSatellites) {
				// A missing or empty file leaves the map empty, so the load repeats on every call.
				if (s_DefaultSatellites.Count == 0) {
					XMLLoader.Load("SatelliteInfo.xml", OnReadSatInfo);
				}
			}

			var name = region.TwoLetterISORegionName.ToUpper();
			if (s_DefaultSatellites.ContainsKey(name)) {
				defSat = GetSatelliteInfoFromId(s_DefaultSatellites[name]);
			}
			//no information inside default sat file, search for the nearest one
			if (!defSat.HasValue) {
				defSat = GetNearestSatelliteInfoForRegion(region);
			}
			//completely no sat found, return the first satellite in the list.
			if (!defSat.HasValue) {
				// This is reached only when no satellite was found; with an empty list this index
				// throws ArgumentOutOfRangeException.
				defSat = SatelliteInfos[0];
			}
			return defSat;
		}

		/// <summary>
		/// Get a common string representation from an antenna type.
		/// </summary>
		public static string SerializeAntennaConfig(_AntennaType antennaType, int satId, int lnbId) {
			// The result is three integers separated by semicolons: type 2, satellite 19 and LNB 1
			// give "2;19;1". DeserializeAntennaConfig reads it back.
			return string.Format("{0};{1};{2}", (int)antennaType, satId, lnbId);
		}

		/// <summary>
		/// Get antenna type from string representation.
		/// </summary>
		public static void DeserializeAntennaConfig(string ac, out _AntennaType antennaType, out int satId, out int lnbId) {
			// Split always returns at least one element, so the first branch always runs. Fields
			// that fail to parse become 0, so "" gives type 0, satellite 0 and LNB 0. Extra fields
			// are ignored.
			var strArray = ac.Split(';');
			if (strArray.Length >= 1) {
				int value;
				int.TryParse(strArray[0], out value);
				antennaType = (_AntennaType)value;
			} else {
				antennaType = _AntennaType.AntennaType_None;
			}

			if (strArray.Length >= 2) {
				int.TryParse(strArray[1], out satId);
			} else {
				satId = 0;
			}

			if (strArray.Length >= 3) {
				int.TryParse(strArray[2], out lnbId);
			} else {
				lnbId = 0;
			}
		}

		/// <summary>
		/// Get internal input type from antennatype
		/// </summary>
		/// <param name="at">Antennatype</param>
		/// <returns>Input type</returns>
		public static tagAnalogTvInputType AntennaType2AnalogTvInputType(_AntennaType at) {
			switch (at) {
				case _AntennaType.AntennaType_Cable:
				case _AntennaType.AntennaType_DiseqcCable:
				case _AntennaType.AntennaType_Switch_Diseqc_1_2_DiseqcCable:
					return tagAnalogTvInputType.AnalogTvInput_Cable;
				default:
					// Every type that is not a cable variant, including none, maps to aerial.
					return tagAnalogTvInputType.AnalogTvInput_Aerial;
			}
		}

		/// <summary>
		/// Get power state from device flags.
		/// </summary>
		/// <param name="flags">Flags</param>
		/// <returns>Boolean</returns>
		public static bool AntennaPowerFromDeviceFlags(DeviceFlags flags) {
			const DeviceFlags state = DeviceFlags.AntennaPower;
			// This is true only when every bit of AntennaPower is set.
			return (flags & state) == state;
		}

		/// <summary>
		/// Get rf amplifier mode from device flags.
		/// </summary>
		/// <param name="flags">Flags</param>
		/// <returns>Amplifier mode</returns>
		public static AmplifierMode AmplifierModeFromDeviceFlags(DeviceFlags flags) {
			// AmplifierOn is tested first, so it wins when both flags are set. Only On and
			// Automatic survive a round trip through DeviceFlagsFromAmplifierMode; other modes
			// read back as Off.
			if ((flags & DeviceFlags.AmplifierOn) == DeviceFlags.AmplifierOn) {
				return AmplifierMode.On;
			}
			if ((flags & DeviceFlags.AmplifierPower) == DeviceFlags.AmplifierPower) {
				return AmplifierMode.Automatic;
			}
			return AmplifierMode.Off;
		}

		/// <summary>
		/// Get device flags from rf amplifier mode.
		/// </summary>
		/// <param name="mode">Amplifier mode</param>
		/// <returns>Flags</returns>
		public static DeviceFlags DeviceFlagsFromAmplifierMode(AmplifierMode mode) {
			switch (mode) {
				case AmplifierMode.On:
					return DeviceFlags.AmplifierOn;
				case AmplifierMode.Automatic:
					return DeviceFlags.AmplifierPower;
				default:
					// Modes other than On and Automatic set neither amplifier flag.
					return DeviceFlags.None;
			}
		}

		private static void InitSatelliteInfos() {
			var infoList = new List<SatelliteInfo>();
			try {
				string path = Path.Combine(InstallPath.PvrDir, "TuningTables", "DVBSTuner", "Index.xml");
				using (XmlReader doc = XmlReader.Create(path)) {
					doc.MoveToContent();
					if (doc.IsStartElement("DvbsSatellites")) {
						while (doc.Read()) {
							if (doc.IsStartElement("DvbsSatellite")) {
								string id = doc.GetAttribute("Id");
								string name = doc.GetAttribute("Name");
								string longitude = doc.GetAttribute("Longitude");
								string desc = doc.GetAttribute("Description");
								// Entries lacking Id or Longitude are skipped; Name and
								// Description may be null.
								if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(longitude)) {
									var tmpId = int.Parse(id);
									var tmpLong = double.Parse(longitude, CultureInfo.InvariantCulture);
									infoList.Add(new SatelliteInfo(tmpId, tmpLong, name, desc));
								}
							}
						}
					}
				}
			} catch (Exception e) {
				// A missing file or an unparsable number ends the read; the entries read before it
				// are kept.
				PTrace.DERR(e.ToString());
			}
			// This is assigned even after a failure, so SatelliteInfos is never null and the file
			// is not read again.
			s_SatelliteInfos = infoList;
		}

		private static void OnReadSatInfo(XmlReader reader) {
			if (!reader.IsStartElement("SatelliteInfo")) {
				PTrace.DERR("Invalid XML file {0}!", reader.BaseURI);
				return;
			}

			//check version of the xml file
			string verStr = reader.GetAttribute("Version");
			// A missing Version is accepted, but any version newer than 1.0 rejects the whole
			// file. A value that is not a version string makes the Version constructor throw.
			if (!string.IsNullOrEmpty(verStr) && c_SatInfoXmlVersion < new Version(verStr)) {
				PTrace.DERR("Invalid version in XML file {0}!", reader.BaseURI);
				return;
			}

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "DefaultSatellite") {
					// A DefaultSatellite without Region makes ToUpper throw. The first entry per
					// region wins; later duplicates are ignored.
					string region = reader.GetAttribute("Region").ToUpper();
					if (!s_DefaultSatellites.ContainsKey(region)) {
						var id = reader.GetAttribute("Id");
						var satId = -1;
						if (int.TryParse(id, out satId)) {
							s_DefaultSatellites[region] = satId;
						} else {
							PTrace.DERR("Convert satId for {0} from {1} failed!", region, id);
						}
					}
				}
			}

		}

		/// <summary>
		/// Get difference between angle2 - angle1. The signed value is in [-180.0, +180.0]
		/// Results outside this range should be adjusted accordingly
		/// </summary>
		/// <param name="angle1"></param>
		/// <param name="angle2"></param>
		/// <returns></returns>
		private static double GetAngleDelta(double angle1, double angle2) {
			// Both angles are expected in [0, 360), so the raw difference lies in (-360, 360) and
			// one correction suffices: angle1 = 350 and angle2 = 19 give -331, then 29.
			double diff = angle2 - angle1;
			// Normalize the angles to range bounded by [-180.0, +180.0] so 350 becomes -10
			if (diff < -180.0) {
				diff += 360.0;
			}
			if (diff > 180.0) {
				diff -= 360.0;
			}
			return diff;
		}
	}

	/// <summary>
	/// Helper functions for tuner features.
	/// </summary>
	public class TunerHelper {
		/// <summary>
		/// Return true if input is an analogvideo input.
		/// </summary>
		public static bool IsAnalogInput(string input) {
			// These are case-sensitive substring tests on the input name.
			return input.Contains("Composite") || input.Contains("SVideo");
		}
		/// <summary>
		/// Return true if input is a composite input.
		/// </summary>
		public static bool IsCompositeInput(string input) {
			return input.Contains("Composite");
		}
		/// <summary>
		/// Return true if input is an svideo input.
		/// </summary>
		public static bool IsSVideoInput(string input) {
			return input.Contains("SVideo");
		}
		/// <summary>
		/// Return true if input is analog.
		/// </summary>
		public static bool IsAnalog(string input) {
			return input.Contains("FMRadio") || input.Contains("AnalogTv") || IsAnalogInput(input);
		}
		/// <summary>
		/// Return true if input is DVB.
		/// </summary>
		public static bool IsDvb(string input) {
			// ATSC inputs count as DVB here.
			return input.Contains("DVB") || input.Contains("ATSC");
		}

		#region Tuner

		/// <summary>
		/// Return true if there is a analog tuner.
		/// </summary>
		public static bool IsAnalog(_TunerType type) {
			return (type == _TunerType.TunerType_FM_Radio) ||
				(type == _TunerType.TunerType_Analog);
		}
		/// <summary>
		/// Return true if there is a dvb-s tuner.
		/// </summary>
		public static bool IsSat(_TunerType type) {
			return (type == _TunerType.TunerType_DVBS) ||
				(type == _TunerType.TunerType_ProfileS);
		}
		/// <summary>
		/// Return true if there is a dvb-s,dvb-c,dvb-t, dvt-h, atsc tuner.
		/// </summary>
		public static bool IsDvb(_TunerType type) {
			return (type == _TunerType.TunerType_ATSC) ||
				(type == _TunerType.TunerType_DVBC) ||
				(type == _TunerType.TunerType_DVBT) ||
				(type == _TunerType.TunerType_DVBH) ||
				IsSat(type);
		}
		/// <summary>
		/// Return true if there is a tv tuner
		/// </summary>
		public static bool IsTv(_TunerType type) {
			return (type == _TunerType.TunerType_Analog) ||
				IsDvb(type);
		}
		/// <summary>
		/// Return true if there is a radio tuner
		/// </summary>
		public static bool IsRadio(_TunerType type) {
			// Every DVB type, including satellite, also counts as radio.
			return (type == _TunerType.TunerType_FM_Radio) ||
				IsDvb(type);
		}
		/// <summary>
		/// Return true if there is a compatible tuner.
		/// </summary>
		public static bool IsCompatible(_TunerType tuner, _TunerType channel) {
			// _TunerType_ProfileS can tune both _TunerType_ProfileS and _TunerType_DVBS
			if (tuner == _TunerType.TunerType_ProfileS && channel == _TunerType.TunerType_DVBS) {
				return true;
			}
			// Apart from ProfileS taking DVBS, the types must match exactly.
			return tuner == channel;
		}
		/// <summary>
		/// Return true if there is a compatible tuner.
		/// </summary>
		public static bool HasCompatible(_TunerType channel, ref _TunerType tuner) {
			// Only DVBS has an alternative tuner; on false, tuner is left unchanged.
			switch (channel) {
				case _TunerType.TunerType_DVBS:
					tuner = _TunerType.TunerType_ProfileS;
					return true;
				default:
					return false;
			}

		}

		#endregion Tuner
	}
}
