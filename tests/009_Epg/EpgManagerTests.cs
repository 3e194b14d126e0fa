/*
 * Tests EpgManager in two ways. One plays a scanned channel on a PVR player, runs an EPG decoder
 * into PvrEpg.mdb in a per-test folder, and reads the current and next entries and the guide's
 * time range for a channel with events and one without. The other sets channel-to-provider
 * mappings, terminates the manager, and checks that a new manager on the same folder reads them
 * back. Each test instance creates its own temporary folder in the constructor and deletes it in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Tests.Configuration;
using TvApp;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using Xunit;
using Scanned = Tests.Configuration.ChannelMapperTests;

namespace Tests.Epg
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel, so tests in the Tuner
    /// collection never use the tuner at once.
    /// </summary>
    [Collection("Tuner")]
    public class EpgManagerTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-epg-" + Guid.NewGuid().ToString("N"));
        public EpgManagerTests() { Directory.CreateDirectory(m_Dir); }
        /// <summary>
        /// An IOException while deleting is swallowed so cleanup cannot fail a test that passed.
        /// </summary>
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        // A service of the stand-in tuner's first transport stream as its scan stores it.
        static DeviceChannel Tuned(string name, int serviceId)
        {
            var channel = Scanned.Scanned(name, serviceId, Scanned.Source);
            // Sets the network and transport stream IDs so the channel matches the guide's
            // transport stream; the EPG channel names checked below begin with these two values.
            channel.OriginalNetworkId = 8468;
            channel.TransportStreamId = 1;
            return channel;
        }

        // As App.SetupComponents: the manager is initialised, then the broadcast provider registered.
        EpgManager Start(WELTETIX.TV.Configuration.IConfiguration profile, InitData init)
        {
            var epg = new EpgManager(profile);
            epg.Initialize(init);
            epg.Register(new EpgProviderBroadcast(profile));
            return epg;
        }

        // The guide the decoder writes for the playing channel's transport stream (stubs/TaldeVel/TunerGuide.txt) is what the
        // TV window's OSD shows: the running and the next title; a service the guide has no events for shows none.
        [Fact]
        public void TheGuideTheDecoderWritesGivesThePlayingChannelItsCurrentAndNextTitle()
        {
            // Device setup from the assistant tests and global licensing both run before any
            // player is allocated.
            Tests.Assistant.DeviceManagerTests.Synced();
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            var profile = Config.Manager.ConfigClone(Config.Default());
            ((IInitializable)profile).Initialize(Config.Init);
            var cm = (ChannelManager)profile.ChannelManager;
            DeviceChannel ard = Tuned("Das Erste", 1), radio = Tuned("Radio Eins", 3);
            int ardId = cm.DeviceChannelAdd(ard), radioId = cm.DeviceChannelAdd(radio);
            // Both settings folders point at the test folder, so the manager's files stay inside
            // it.
            var init = new InitData { AppSettingsFolder = m_Dir, UserSettingsFolder = m_Dir, Settings = Config.Init.Settings };
            var epg = Start(profile, init);
            // Made the global IEpgManager for this test and unregistered in finally so it does not
            // reach other tests.
            PublicInterface.Register<IEpgManager>(epg);
            IPlayer player = PlayerHelper.AllocPvrPlayer(profile.PvrManager, new List<IChannelBase> { ard }, PlayerAllocFlags.DefaultApp);
            try
            {
                player.PvrControl = new Interop.TaldeVel.PvrControl3Class();
                Assert.True(player.Run(null).AsyncWaitHandle.WaitOne(10000) && player.SetChannel(ard, null).AsyncWaitHandle.WaitOne(10000));

                // as EpgUpdater.StartEpgDecoder
                IEpgDecoder decoder = profile.PvrManager.GetEpgDecoders(new List<IDeviceChannel> { ard }, 1, GetObjFlags.GetOne | GetObjFlags.RejectNonTv).Single();
                // StateChanged is subscribed before Run so the move to Idle cannot be missed; the
                // wait allows 30 seconds.
                var idle = new ManualResetEvent(false);
                decoder.Acquire();
                decoder.Content = EpgContent.Booked | EpgContent.Running;
                decoder.ConnectionString = Path.Combine(m_Dir, "PvrEpg.mdb");
                decoder.StateChanged += d => { if (d.State == WorkState.Idle) idle.Set(); };
                decoder.Run(null);
                Assert.True(idle.WaitOne(30000));
                decoder.Dispose();

                // Only services 1 and 2 appear, so the radio channel on service 3 gets no guide
                // entries.
                Assert.Equal(new[] { "8468.1.1", "8468.1.2" }, epg.EpgChannels.Select(c => c.DisplayName));
                IEpgEntry current, next;
                Assert.True(EpgHelper.GetNearEpg(ardId, DateTime.UtcNow, out current, out next));
                Assert.Equal(new[] { "Tagesschau", "Nachrichten", "Tatort" }, new[] { current.Title, current.ShortDescription, next.Title });
                Range<DateTime> range = epg.GetTimeRange(ardId); // from the first event's start to the third's end
                Assert.Equal(new[] { current.StartTime, current.StartTime.AddMinutes(165) }, new[] { range.Start, range.End });
                Assert.False(EpgHelper.GetNearEpg(radioId, DateTime.UtcNow, out current, out next));
                Assert.Null(current);
                // A channel without events yields an empty range rather than an exception.
                Assert.True(epg.GetTimeRange(radioId).IsEmpty);
            }
            finally
            {
                // Runs whatever the assertions did: waits up to 10 seconds for the stop, then
                // releases the player.
                player.Stop(null).AsyncWaitHandle.WaitOne(10000);
                player.Release();
                PublicInterface.Unregister<IEpgManager>();
            }
        }

        [Fact]
        public void TheChannelMappingIsKeptInEpgManagerXml()
        {
            var profile = Config.Manager.ConfigClone(Config.Default());
            ((IInitializable)profile).Initialize(Config.Init);
            var cm = (ChannelManager)profile.ChannelManager;
            int ard = cm.DeviceChannelAdd(Scanned.Scanned("Das Erste", 1, Scanned.Source));
            var init = new InitData { AppSettingsFolder = m_Dir, UserSettingsFolder = m_Dir, Settings = Config.Init.Settings };
            var epg = Start(profile, init);
            // A new device channel defaults to mapping 1, the ID the broadcast provider is fetched
            // by below.
            Assert.Equal(1, epg.GetMapping(ard));
            int zdf = cm.DeviceChannelAdd(Scanned.Scanned("ZDF", 2, Scanned.Source));
            Assert.Equal(1, epg.GetMapping(zdf));
            epg.SetMapping(zdf, 7);
            Assert.True(epg.GetTimeRange(ard).IsEmpty); // no PvrEpg.mdb yet: no guide, no exception

            var broadcast = epg.GetEpgProvider(1);
            // Terminate gets the same init data, and GetEpgProvider(1) returning null confirms the
            // unregistration.
            epg.Terminate(init);
            epg.Unregister(broadcast);
            Assert.Null(epg.GetEpgProvider(1));
            // A second manager on the same folders, with no provider registered, must return both
            // mappings, so they came from what the first one saved.
            var again = new EpgManager(profile);
            again.Initialize(init);
            Assert.Equal(new[] { 1, 7 }, new[] { again.GetMapping(ard), again.GetMapping(zdf) });
        }
    }
}
