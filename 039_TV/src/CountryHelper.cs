using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;

using WELTETIX.QUASL;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.Misc.IO;
using WELTETIX.TV.Configuration;
using Interop.TaldeVel;

namespace WELTETIX.TV.Helper
{
    /// <summary>
    /// Lookup tables for countries, tuner settings and stream languages, filled once from
    /// CountryInfo.xml when the instance is created. If the file's root element or version is
    /// rejected, the tables stay empty and every lookup returns null, false or 0.
    /// </summary>
    public class CountryHelper
    {
        /// <summary>
        /// The instance is created on first access, so the first caller pays for reading the XML
        /// file.
        /// </summary>
        static public CountryHelper Global {
            get
            {
                if (s_Global == null)
                {
                    s_Global = new CountryHelper();
                }
                return s_Global;
            }
        }

        Dictionary<string, CountryInfo> m_CountryInfos = new Dictionary<string, CountryInfo>();
        Dictionary<string, string> m_RegionCodes = new Dictionary<string, string>();
        Dictionary<string, string> m_LanguageNames = new Dictionary<string, string>(); 

        static Version c_XmlVersion = new Version(2, 0);
        const string c_CountryInfoFile = "CountryInfo.xml";
        const uint c_LocaleICountryNumber = 0x20000005;    // LOCALE_RETURN_NUMBER | LOCALE_ICOUNTRY

        static CountryHelper s_Global = null;

        /// <summary>
        /// Use singleton pattern
        /// </summary>
        private CountryHelper()
        {
            XMLLoader.Load(c_CountryInfoFile, OnReadContent);
        }

        public CountryInfo GetCountryInfo(string regionCode)
        {
            if (!m_CountryInfos.ContainsKey(regionCode))
            {
                return null;
            }
            return m_CountryInfos[regionCode];
        }

        /// <summary>
        /// Builds a new array sorted by DisplayName on every call, so changes to the array do not
        /// affect the table.
        /// </summary>
        public CountryInfo[] CountryInfos
        {
            get
            {
                List<CountryInfo> ret = new List<CountryInfo>(m_CountryInfos.Values);
                ret.Sort(CompareCountryInfos);
                return ret.ToArray();
            }
        }

        /// <summary>
        /// A null first argument sorts before the second.
        /// </summary>
        static int CompareCountryInfos(CountryInfo ci1, CountryInfo ci2)
        {
            if (null == ci1) return -1;
            if (null == ci2) return 1;

            return ci1.DisplayName.CompareTo(ci2.DisplayName);
        }

        public bool IsTunerTypeCountry(_TunerType tunerType, string regionCode)
        {
            CountryInfo ci = GetCountryInfo(regionCode);

            if (null == ci)
            {
                return false;
            }

            return ci.TunerInfos.ContainsKey(tunerType);
        }

        /// <summary>
        /// Returns 0 when the region is unknown or has no entry for this tuner type.
        /// </summary>
        public tagTuningStrategy GetTuningStrategy(_TunerType tunerType, string regionCode)
        {
            CountryInfo ci = GetCountryInfo(regionCode);

            if (null == ci)
            {
                return 0;
            }
            if(ci.TunerInfos.ContainsKey(tunerType))
            {
                return ci.TunerInfos[tunerType].TuningStrategy;
            }
            return 0;
        }

        /// <summary>
        /// Replaces a RegionInfo Name with its Region value. Names without a mapping come back
        /// unchanged, and null or empty gives null.
        /// </summary>
        public string GetStreamLanguageName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (m_RegionCodes.ContainsKey(name))
            {
                name = m_RegionCodes[name];
            }
            return name;
        }

        /// <summary>
        /// Uses the same mapping as GetStreamLanguageName. Any name CultureInfo rejects yields null
        /// instead of an exception.
        /// </summary>
        public CultureInfo GetStreamLanguage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (m_RegionCodes.ContainsKey(name))
            {
                name = m_RegionCodes[name];
            }

            try
            {
                return new CultureInfo(name);
            }
            catch
            {
            }

            return null;
        }

        public string GetStreamLanguageNameNative(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // An explicit Language attribute wins over the culture's native name. It is keyed by
            // the unmapped name.
            if(m_LanguageNames.ContainsKey(name))
            {
                return m_LanguageNames[name];
            }

            CultureInfo ci = GetStreamLanguage(name);
            if(null != ci)
            {
                return ci.NativeName;
            }

            return null;
        }

        public CultureInfo[] StreamLanguages
        {
            get
            {
                List<CultureInfo> cis = new List<CultureInfo>();

                // One culture per mapped value. Several names mapping to the same value give
                // repeated cultures, and values CultureInfo rejects are only traced.
                foreach(string name in m_RegionCodes.Values)
                {
                    try
                    {
                        CultureInfo ci = new CultureInfo(name);
                        cis.Add(ci);

                    }
                    catch(Exception ex)
                    {
                        PTrace.D1("Ignore unknown default language: {0} - {1}", 
                            name, ex.Message);
                    }
                }

                return cis.ToArray();
            }
        }

        /// <summary>
        /// Read content from xml stream.
        /// </summary>
        /// <param name="reader"></param>
        void OnReadContent(XmlReader reader)
        {
            if (!reader.IsStartElement("CountryInfo"))
            {
                PTrace.DERR("Invalid XML file {0}!", reader.BaseURI);
                return;
            }
            string version = reader.GetAttribute("Version");
            if (!string.IsNullOrEmpty(version))
            {
                // Only files newer than 2.0 are rejected. For example "2.1" is refused, while
                // "1.5" or a missing Version attribute is loaded.
                if (c_XmlVersion < new Version(version))
                {
                    PTrace.DERR("Invalid version in XML file {0}!", reader.BaseURI);
                    return;
                }
            }
            Dictionary<string, TunerInfo> tunerInfos = new Dictionary<string, TunerInfo>();
            // A tuner attribute with an empty value resolves to this default TunerInfo.
            tunerInfos[""] = new TunerInfo();       // default

            CountryInfo mci = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "TunerInfo")
                    {
                        TunerInfo ti = new TunerInfo();

                        ti.BandTableT = reader.GetAttribute("BandTableT");
                        ti.BandTableC = reader.GetAttribute("BandTableC");
                        ti.TuningStrategy = 0;
                        string m = reader.GetAttribute("TuningStrategy");
                        if(null != m)
                        {
                            // The attribute is prefixed with "ts" to form the enum member name. An
                            // unknown value throws out of OnReadContent.
                            ti.TuningStrategy = (tagTuningStrategy)Enum.Parse(typeof(tagTuningStrategy), "ts"+m);
                        }

                        m = reader.GetAttribute("Name");
                        // Add throws on a duplicate or missing Name. TunerInfo elements must come
                        // before the Group and Country elements that refer to them.
                        tunerInfos.Add(m, ti);
                    }
                    else if (reader.Name == "Group")
                    {
                        // A Group supplies defaults for the Country elements that follow it. Every
                        // Country needs a preceding Group, since it clones the latest one.
                        mci = new CountryInfo();
                        ReadOptionalAttributes(reader, mci, tunerInfos);
                    }
                    else if (reader.Name == "Country")
                    {
                        CountryInfo ci = mci.Clone();
                        ci.RegionCode = reader.GetAttribute("RegionCode");
                        // CountryCode is required; int.Parse throws if it is missing or not
                        // numeric.
                        ci.CountryCode = int.Parse(reader.GetAttribute("CountryCode"));
                        ci.Flag = reader.GetAttribute("Flag");
                        // Only the presence of the attribute matters, not its value.
                        ci.UseMajorMinorChannelIds = null != reader.GetAttribute("UseMajorMinorChannelIds");

                        // Applied after the clone, so a country's own attributes override its
                        // group's.
                        ReadOptionalAttributes(reader, ci, tunerInfos);
                        // A repeated RegionCode throws.
                        m_CountryInfos.Add(ci.RegionCode, ci);
                    }
                    else if (reader.Name == "RegionInfo")
                    {
                        string id = reader.GetAttribute("Name");
                        // The first RegionInfo with a given Name wins; later ones are ignored.
                        if (!m_RegionCodes.ContainsKey(id))
                        {
                            string region = reader.GetAttribute("Region");
                            m_RegionCodes[id] = region;
                            string lan = reader.GetAttribute("Language");

                            if (!string.IsNullOrEmpty(lan))
                            {
                                m_LanguageNames[id] = lan;
                            }
                        }
                    }
                }
            }
        }

        void ReadOptionalAttributes(XmlReader reader, CountryInfo countryInfo, Dictionary<string, TunerInfo> tunerInfos)
        {
            string a = reader.GetAttribute("VideoStandard");
            if (a != null)
            {
                // Attribute values name the enum member without its "AnalogVideo_" prefix.
                countryInfo.VideoStandard =
                  (tagAnalogVideoStandard)Enum.Parse(typeof(tagAnalogVideoStandard), "AnalogVideo_"+a);
            }

            // Handle the TunerInfo attributes
            foreach (string name in Enum.GetNames(typeof(_TunerType)))
            {
                if (!name.StartsWith("tuner")) continue;   // the interop names; the others are aliases
                _TunerType tunerType = (_TunerType)Enum.Parse(typeof(_TunerType), name);
                // The attribute name is the enum name without its five-character "tuner" prefix.
                a = reader.GetAttribute(name.Substring(5));
                if (a != null)
                {
                    // The named TunerInfo must already be defined, otherwise the indexer throws
                    // KeyNotFoundException. Countries naming the same TunerInfo share one
                    // instance.
                    countryInfo.TunerInfos[tunerType] = tunerInfos[a];
                }
            }
        }

        /// <summary>
        /// Two-letter code of the user's Windows geo location. If that fails, it uses the current
        /// culture's two-letter language code, which RegionInfo may reject with an
        /// ArgumentException.
        /// </summary>
        public static RegionInfo CurrentLocation
        {
            get
            {
                string found;
                int GeoId = 0;

                try
                {
                    GeoId = Kernel32.GetUserGeoID(Kernel32.GEOCLASS_NATION);
                    int needed = 16;
                    IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(needed);
                    Kernel32.GetGeoInfo(
                        GeoId,
                        Kernel32.GEO_ISO2,
                        buffer,
                        needed,
                        0);
                    // Reads exactly the two ANSI characters of the ISO code.
                    found = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(buffer, 2);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
                }
                catch(Exception ex)
                {
                    PTrace.DERR("Get location for geoId={0} failed. {1} ", GeoId, ex.Message);
                    found = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                }

                return new RegionInfo(found);
            }
        }

        /// <summary>
        /// LOCALE_RETURN_NUMBER makes GetLocaleInfo write the value as a binary integer rather than
        /// text, which is why ReadInt32 is used.
        /// </summary>
        public static int GetCountryCode(int lcid)
        {
            // get tuner country code
            int cch = 16;
            IntPtr pCountryCode = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(cch);
            Kernel32.GetLocaleInfo(lcid, c_LocaleICountryNumber, pCountryCode, cch);
            int tunerCountryCode = System.Runtime.InteropServices.Marshal.ReadInt32(pCountryCode);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pCountryCode);

            return tunerCountryCode;
        }

        public static string GetCountryName(int lcid)
        {
            // get english country name
            int cch = 80;
            IntPtr pName = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(cch);
            // The English country name comes back as a null-terminated ANSI string in an 80-byte
            // buffer.
            Kernel32.GetLocaleInfo(lcid, Kernel32.LOCALE_SENGCOUNTRY, pName, cch);
            string name = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pName);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pName);

            return name;
        }
    }
}
