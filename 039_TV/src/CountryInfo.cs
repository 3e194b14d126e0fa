/*
 * Describes one country's tuning settings: region code, country code, analog video standard, flag,
 * whether major.minor channel numbers are used, and a TunerInfo per tuner type. Setters are
 * internal, so only code in this assembly fills them. Both name properties are built from
 * RegionInfo on first read and cached.
 */
using System.Collections.Generic;
using System.Globalization;

namespace WELTETIX.TV.Helper
{
    public class CountryInfo
    {
        public Dictionary<Interop.TaldeVel._TunerType, TunerInfo> TunerInfos { get { return m_TunerInfos; } }

        public string RegionCode { get; internal set; }

        public string DisplayName
        {
            get
            {
                if (m_DisplayName == null)
                {
                    try
                    {
                        // Yields the native name, " - " and the code. If RegionInfo throws for an
                        // unknown or invalid code, the plain code is used instead.
                        m_DisplayName = string.Format("{0} - {1}", new RegionInfo(RegionCode).NativeName, RegionCode);
                    }
                    catch
                    {
                        m_DisplayName = RegionCode;
                    }
                }

                return m_DisplayName;
            }
        }

        public string EnglishName
        {
            get
            {
                if (m_EnglishName == null)
                {
                    try
                    {
                        m_EnglishName = string.Format("{0} - {1}", new RegionInfo(RegionCode).EnglishName, RegionCode);
                    }
                    catch
                    {
                        m_EnglishName = RegionCode;
                    }
                }

                return m_EnglishName;
            }
        }

        public int CountryCode { get; internal set; }

        public Interop.TaldeVel.tagAnalogVideoStandard VideoStandard { get; internal set; }

        public string Flag { get; internal set; }

        public bool UseMajorMinorChannelIds { get; internal set; }

        #region public methods

        /// <summary>
        /// MemberwiseClone copies every field, including the cached names. The tuner dictionary is
        /// then copied, so adding or removing entries on the clone leaves the original unchanged,
        /// though both still share the same TunerInfo objects.
        /// </summary>
        public CountryInfo Clone()
        {
            CountryInfo theClone = this.MemberwiseClone() as CountryInfo;
            theClone.m_TunerInfos = new Dictionary<Interop.TaldeVel._TunerType, TunerInfo>(this.m_TunerInfos);
            return theClone;
        }

        public override string ToString()
        {
            return DisplayName;
        }
        #endregion public methods

        #region private members
        private string m_DisplayName;
        private string m_EnglishName;
        private Dictionary<Interop.TaldeVel._TunerType, TunerInfo> m_TunerInfos = new Dictionary<Interop.TaldeVel._TunerType,TunerInfo>();

        #endregion private members
    }
}
