/*
 * Checks the TV helper classes against fixed inputs: channel keys and numbers, the XML round trip
 * of a channel, the shipped country and language table, satellite lookup by region, and device ids
 * built from a source name and a board id. Every test calls only static helpers or the shared
 * Global instance, so none needs any setup.
 */
using System.Globalization;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Helper;
using Xunit;

namespace Tests.TvHelper
{
    public class TvHelperTests
    {
        [Fact]
        public void ChannelKeysFollowTheNormalisedNameAndTheTunerKind()
        {
            // A DVB-T channel whose display name is a short form; frequency, network, transport
            // stream and service ids make up its unique key.
            var t = new DeviceChannel { DisplayName = "ARD", TunerType = _TunerType.tunerDvbT, Frequency = 482000, OriginalNetworkId = 8468, TransportStreamId = 769, ServiceId = 14, ServiceType = ServiceType.DTV, Antenna = "1;0;0" };
            string key = ChannelHelper.GetVirtualKey(t);
            // The virtual key is the channel type, an underscore and the normalised name, so both
            // the short name and the HD name below map to the same key.
            Assert.Equal(t.ChannelType + "_Das Erste", key);
            Assert.Equal(key, ChannelHelper.GetVirtualKey(new DeviceChannel { DisplayName = "Das Erste HD", ServiceType = ServiceType.DTV }));
            // The unique key appends frequency, original network id, transport stream id and
            // service id, each separated by a bar.
            Assert.Equal(key + "|482000|8468|769|14", ChannelHelper.GetUniqueKey(t));
            t.TunerType = _TunerType.tunerDvbS;
            // For DVB-S, the antenna string and one more bar-separated part are added, so the key
            // also depends on the antenna setting.
            Assert.StartsWith(key + "|482000|8468|769|14|1;0;0|", ChannelHelper.GetUniqueKey(t));
            Assert.Equal("Unknown Name", ChannelHelper.GetNormalizedName("Unknown Name"));
            // GetShortChannelName maps the normalised name back to its short form.
            Assert.Equal("ARD", ChannelHelper.GetShortChannelName("Das Erste"));

            Assert.Equal("5", ChannelHelper.ChannelNo2String(5, 0));
            Assert.Equal("5.2", ChannelHelper.ChannelNo2String(5, 2));
            // A minor of 0 drops the dotted part; a major of 0 gives an empty string whatever the
            // minor.
            Assert.Equal(string.Empty, ChannelHelper.ChannelNo2String(0, 2));
            int major, minor;
            Assert.True(ChannelHelper.String2ChannelNo("12.3", out major, out minor));
            Assert.Equal(12, major);
            Assert.Equal(3, minor);
            // Text without a number is rejected.
            Assert.False(ChannelHelper.String2ChannelNo("x", out major, out minor));

            var xml = new System.Text.StringBuilder();
            // The writer is disposed before the builder is read, which flushes everything it has
            // buffered.
            using (var w = System.Xml.XmlWriter.Create(xml)) { ChannelHelper.SerializeDeviceChannel(w, t); }
            using (var r = System.Xml.XmlReader.Create(new System.IO.StringReader(xml.ToString())))
            {
                Assert.True(ChannelHelper.IsSerializedDeviceChannel(r));
                // The key rebuilt after deserialising equals the original's, so the DVB-S antenna
                // value survives the XML.
                Assert.Equal(ChannelHelper.GetUniqueKey(t), ChannelHelper.GetUniqueKey(ChannelHelper.DeserializeDeviceChannel(r)));
            }
        }

        [Fact]
        public void CountryHelperReadsTheShippedTable()
        {
            // Global reads the country table shipped with the program; countries are looked up by
            // two-letter code.
            CountryInfo de = CountryHelper.Global.GetCountryInfo("DE");
            Assert.Equal(49, de.CountryCode);
            Assert.Equal(tagAnalogVideoStandard.AnalogVideo_PAL_B, de.VideoStandard);
            // The tuning strategy depends on the tuner type: exact for DVB-T and coarse for DVB-C
            // in the same country.
            Assert.Equal(tagTuningStrategy.tsExact, CountryHelper.Global.GetTuningStrategy(_TunerType.tunerDvbT, "DE"));
            Assert.Equal(tagTuningStrategy.tsCoarse, CountryHelper.Global.GetTuningStrategy(_TunerType.tunerDvbC, "DE"));
            Assert.False(CountryHelper.Global.IsTunerTypeCountry(_TunerType.tunerDvbC, "GB"));
            Assert.True(CountryHelper.Global.GetCountryInfo("US").UseMajorMinorChannelIds);
            // An unknown code yields null rather than an exception.
            Assert.Null(CountryHelper.Global.GetCountryInfo("XX"));
            // Stream languages are looked up by three-letter code.
            Assert.Equal("de-DE", CountryHelper.Global.GetStreamLanguageName("ger"));
            Assert.Equal("English", CountryHelper.Global.GetStreamLanguageNameNative("eng"));
            Assert.Equal("fr", CountryHelper.Global.GetStreamLanguage("fra").TwoLetterISOLanguageName);
            // Country values can also be found from a Windows locale id; 0x0407 is German
            // (Germany).
            Assert.Equal(49, CountryHelper.GetCountryCode(0x0407));
            Assert.Equal("Germany", CountryHelper.GetCountryName(0x0407));
        }

        [Fact]
        public void SatelliteForARegionIsItsDefaultElseTheNearest()
        {
            // The satellite lookups return nullable values, hence .Value; an unknown id gives
            // null.
            Assert.Equal(282, AntennaHelper.GetDefaultSatelliteInfoForRegion(new RegionInfo("GB")).Value.Id);
            Assert.Equal(130, AntennaHelper.GetNearestSatelliteInfoForRegion(new RegionInfo("IT")).Value.Id);
            Assert.Equal(30, AntennaHelper.GetDefaultSatelliteInfoForRegion(new RegionInfo("PT")).Value.Id);
            Assert.Equal("Hot Bird", AntennaHelper.GetSatelliteInfoFromId(130).Value.DisplayName);
            Assert.Null(AntennaHelper.GetSatelliteInfoFromId(1));
        }

        [Fact]
        public void PvrIdIsBuiltFromSourceAndBoardAndParsedBack()
        {
            // The trailing .1 device index is cut from the source name. The board id keeps its
            // first seven characters and the remaining four are replaced by x.
            string id = PvrDeviceHelper.GetPvrId("Cinergy 2000i Satellite.1", "PCI12345678");
            Assert.Equal("Cinergy 2000i Satellite [PCI1234xxxx]", id);
            Assert.Equal("Cinergy 2000i Satellite", PvrDeviceHelper.GetSourceName(id));
            Assert.Equal("[PCI1234xxxx]", PvrDeviceHelper.GetBoardName(id));
            // A short board id stays as it is; for this source, the model name in the id differs
            // from the one in the source name.
            Assert.Equal("Cinergy 7010i Terra [B1]", PvrDeviceHelper.GetPvrId("Cinergy 7010i Satellite.0", "B1"));
            // The device index is the number after the dot of the source name.
            Assert.Equal(1, PvrDeviceHelper.GetDeviceIndex("Cinergy 2000i Satellite.1"));
        }
    }
}
