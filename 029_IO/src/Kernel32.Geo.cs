using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX.Misc.IO
{
    /// <summary>kernel32's geo and locale calls. Off Windows they are answered from RegionInfo and a table of the
    /// countries' dialing codes and longitudes (degrees east of the country's centre).</summary>
    public static partial class Kernel32
    {
        /// <summary>
        /// Each row is "ISO2 dialing-code longitude", so Country's field 1 is the dialing code and
        /// field 2 the longitude. US and CA both dial 1.
        /// </summary>
        const string c_Countries = "DE 49 10.4|AT 43 14.6|CH 41 8.2|FR 33 2.2|IT 39 12.6|ES 34 -3.7|PT 351 -8.2|GB 44 -3.4|" +
            "IE 353 -8.2|NL 31 5.3|BE 32 4.5|LU 352 6.1|DK 45 9.5|SE 46 18.6|NO 47 8.5|FI 358 25.7|PL 48 19.1|CZ 420 15.5|" +
            "SK 421 19.7|HU 36 19.5|SI 386 14.9|HR 385 15.2|RS 381 21.0|RO 40 25.0|BG 359 25.5|GR 30 21.8|TR 90 35.2|UA 380 31.2|" +
            "RU 7 105.3|US 1 -95.7|CA 1 -106.3|BR 55 -51.9|AU 61 133.8|JP 81 138.3|CN 86 104.2|IN 91 78.9";
        static Dictionary<string, string[]> s_Countries;
        static Dictionary<int, RegionInfo> s_Regions;

        public static int GetUserGeoID(int geoClass)
        {
            // Off Windows geoClass is ignored and the current region's GeoId is returned.
            return IsWindows ? GetUserGeoIDWin(geoClass) : RegionInfo.CurrentRegion.GeoId;
        }

        public static int GetGeoInfo(int geoId, GeoType geoType, IntPtr data, int size, int langId)
        {
            if (IsWindows) return GetGeoInfoWin(geoId, geoType, data, size, langId);
            // Built on first use. Cultures whose name RegionInfo rejects are skipped, and cultures
            // of the same region overwrite one another under one GeoId.
            if (s_Regions == null)
            {
                var regions = new Dictionary<int, RegionInfo>();
                foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    try { RegionInfo r = new RegionInfo(c.Name); regions[r.GeoId] = r; } catch (ArgumentException) { }
                }
                s_Regions = regions;
            }
            RegionInfo region;
            // An unknown geoId, like an unhandled geoType, writes nothing and returns 0.
            if (!s_Regions.TryGetValue(geoId, out region)) return 0;
            switch (geoType)
            {
                case GeoType.GeoIso2: return WriteAnsi(region.TwoLetterISORegionName, data, size);
                case GeoType.GeoIso3: return WriteAnsi(region.ThreeLetterISORegionName, data, size);
                case GeoType.GeoFriendlyName: case GeoType.GeoOfficialName: return WriteAnsi(region.EnglishName, data, size);
                // Only countries in the table have a longitude. For the rest Country returns null
                // and WriteAnsi returns 0.
                case GeoType.GeoLongitude: return WriteAnsi(Country(region, 2), data, size);
                default: return 0;
            }
        }

        public static int GetLocaleInfo(int locale, uint lcType, IntPtr data, int size)
        {
            if (IsWindows) return GetLocaleInfoWin(locale, lcType, data, size);
            RegionInfo region;
            try { region = new RegionInfo(locale); } catch (ArgumentException) { return 0; }
            if (lcType == LOCALE_SENGCOUNTRY) return WriteAnsi(region.EnglishName, data, size);
            string code = Country(region, 1);
            // Off Windows only the numeric country-code query is answered, and it needs room for a
            // 4-byte int.
            if (lcType != 0x20000005 /* LOCALE_RETURN_NUMBER | LOCALE_ICOUNTRY */ || code == null || size < 4) return 0;
            // The dialing code is written as a number, e.g. "351" for PT becomes 351.
            Marshal.WriteInt32(data, int.Parse(code));
            return 2;
        }

        static string Country(RegionInfo region, int field)
        {
            if (s_Countries == null)
            {
                var countries = new Dictionary<string, string[]>();
                foreach (string row in c_Countries.Split('|')) countries[row.Substring(0, 2)] = row.Split(' ');
                s_Countries = countries;
            }
            string[] fields;
            return s_Countries.TryGetValue(region.TwoLetterISORegionName, out fields) ? fields[field] : null;
        }

        static int WriteAnsi(string value, IntPtr data, int size)
        {
            if (value == null) return 0;
            // The NUL is counted, so "DE" takes 3 bytes. If the buffer is too small, nothing is
            // written and 0 is returned.
            byte[] bytes = Encoding.Default.GetBytes(value + "\0");
            if (bytes.Length > size) return 0;
            Marshal.Copy(bytes, 0, data, bytes.Length);
            return bytes.Length;
        }
    }
}
