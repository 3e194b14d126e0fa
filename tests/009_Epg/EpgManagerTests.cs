using System;
using System.Collections.Generic;
using System.IO;
using Tests.Configuration;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Epg;
using Xunit;
using Scanned = Tests.Configuration.ChannelMapperTests;

namespace Tests.Epg
{
    [Collection("Tuner")]
    public class EpgManagerTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-epg-" + Guid.NewGuid().ToString("N"));
        public EpgManagerTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        static void AssertNoEpg(EpgManager epg, int channel)
        {
            var entries = new List<IEpgEntry>();
            epg.GetEpgEntries(entries, channel, new Range<DateTime>(DateTime.MinValue, DateTime.MaxValue), 10);
            Assert.Empty(entries);
            Assert.Empty(epg.EpgChannels);
            Assert.True(epg.GetTimeRange(channel).IsEmpty);
        }

        [Fact]
        public void TheBroadcastProviderIsRegisteredAndTheChannelMappingKeptInEpgManagerXml()
        {
            var profile = Config.Manager.ConfigClone(Config.Default());
            ((IInitializable)profile).Initialize(Config.Init);
            var cm = (WELTETIX.TV.Channels.ChannelManager)profile.ChannelManager;
            int ard = cm.DeviceChannelAdd(Scanned.Scanned("Das Erste", 1, Scanned.Source));
            var init = new InitData { AppSettingsFolder = m_Dir, UserSettingsFolder = m_Dir, Settings = Config.Init.Settings };

            // as App.SetupComponents: the manager is initialised, then the broadcast provider registered
            var epg = new EpgManager(profile);
            epg.Initialize(init);
            var broadcast = new EpgProviderBroadcast(profile);
            epg.Register(broadcast);
            Assert.Same(broadcast, epg.GetEpgProvider(1));
            Assert.Equal(1, epg.GetMapping(ard));
            int zdf = cm.DeviceChannelAdd(Scanned.Scanned("ZDF", 2, Scanned.Source));
            Assert.Equal(1, epg.GetMapping(zdf));
            epg.SetMapping(zdf, 7);

            // no PvrEpg.mdb, and one Mono cannot read (no OLE DB): no guide, no exception
            AssertNoEpg(epg, ard);
            File.WriteAllText(Path.Combine(m_Dir, EpgProviderBroadcast.EpgDatabaseFile), "");
            AssertNoEpg(epg, ard);

            epg.Terminate(init);
            epg.Unregister(broadcast);
            Assert.Null(epg.GetEpgProvider(1));
            var again = new EpgManager(profile);
            again.Initialize(init);
            Assert.Equal(new[] { 1, 7 }, new[] { again.GetMapping(ard), again.GetMapping(zdf) });
        }
    }
}
