/*
 * Runs a PvrManager through the calls the program makes. Each test starts licensing and the
 * manager with Start, finds channels with Scan, and shuts the manager down in finally so that a
 * failed assertion does not leave the device held. Asynchronous operations return an IAsyncResult
 * that Wait blocks on for up to ten seconds, and its AsyncState carries the Result that the tests
 * compare. The Tuner collection keeps these tests from running in parallel with other tests in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using Xunit;

namespace Tests.Channels
{
    // The PVR manager as the program makes it, on the tuner stand-in (stubs/TaldeVel, services in TunerServices.txt).
    [Collection("Tuner")]
    public class PvrManagerTests
    {
        /// <summary>
        /// Minimal antenna configuration: DVB-T over the air on the tested device's RF connector.
        /// Tests override TunerType where a scanner needs another one.
        /// </summary>
        class Antenna : IAntennaConfig
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public int Id { get; set; }
            public int AntennaId { get; set; }
            public _AntennaType AntennaType { get; set; } = _AntennaType.Air;
            public _TunerType TunerType { get; set; } = _TunerType.tunerDvbT;
            public ILnb Lnb { get; set; }
            public int DeviceConfigId { get; set; }
            public string PvrSourceName { get; set; } = Device;
            public string PvrConnectorId { get; set; } = "RF";
            public DeviceFlags PvrConnectorFlags { get; set; }
        }

        /// <summary>
        /// Shared with ChannelMapperTests, so both test classes name the same source.
        /// </summary>
        const string Device = Tests.Configuration.ChannelMapperTests.Source;

        /// <summary>
        /// Fails the test if the operation has not completed within 10 s.
        /// </summary>
        static object Wait(IAsyncResult r) { Assert.True(r.AsyncWaitHandle.WaitOne(10000)); return r.AsyncState; }

        // As the program: licensing first (the recorder sets its encoder from it), then the manager.
        static PvrManager Start() { WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null); var m = new PvrManager(); m.Initialize(); return m; }

        // Scans UHF channels 21..23 and returns what it found.
        static List<IDeviceChannel> Scan(PvrManager m, List<IScanInfo> infos = null)
        {
            // Single() asserts that exactly one DVB-T scanner is offered.
            var scanner = m.GetScanners(new PvrMgrObjDesc((int)_TunerType.tunerDvbT), 1, GetObjFlags.Default).Single();
            var found = new List<IDeviceChannel>();
            var end = new ManualResetEvent(false);
            scanner.Config = new Antenna();
            scanner.StartPos = 1;
            scanner.EndPos = 3;
            // Handlers are attached before Run so that no early result is missed.
            scanner.ChannelFound += (s, c) => found.Add(c);
            scanner.ScanInfoUpdate += (s, i) => infos?.Add(i);
            scanner.ChannelScanEnd += s => end.Set();
            // Run's result and the end of the scan are awaited separately; both are needed before
            // Stop and Dispose.
            Assert.Equal(Result.Success, Wait(scanner.Run(null)));
            Assert.True(end.WaitOne(10000));
            Wait(scanner.Stop(null));
            scanner.Dispose();
            return found;
        }

        [Fact]
        public void EnumeratesTheDeviceAndItsInputs()
        {
            var m = Start();
            try
            {
                // TryLock succeeding within a second shows that Initialize left the manager
                // unheld.
                Assert.True(m.TryLock(1000));
                m.Unlock();
                // Select is lazy: scanners are fetched and disposed only while Assert.Equal
                // enumerates the names. Each name is read after Dispose, so DeviceName and
                // InputName must stay readable then.
                var names = new[] { _TunerType.tunerDvbT, _TunerType.tunerAnalogTv, _TunerType.tunerAnalogRadio }
                    .Select(t => m.GetScanners(new PvrMgrObjDesc((int)t), 1, GetObjFlags.Default).Single())
                    .Select(s => { s.Dispose(); return s.DeviceName + "/" + s.InputName; });
                Assert.Equal(new[] { Device + "/DVBTTuner", Device + ".1/AnalogTvTuner", Device + ".1/FMRadioTuner" }, names);   // the analog tuners: a source of their own
                var svideo = m.GetPlayers(new InputChannel { DeviceName = Device + ".1", InputName = "SVideo Input" }, 1, GetObjFlags.Default).Single();
                Assert.Equal("SVideo Input", svideo.InputName);
                svideo.Dispose();
            }
            finally { m.Shutdown(); }
            // After Shutdown, any request throws, even one with a null channel.
            Assert.Throws<PvrMgrException>(() => m.GetPlayers(null, 1, GetObjFlags.Default));
        }

        [Fact]
        public void ScansABandIntoDeviceChannels()
        {
            var m = Start();
            try
            {
                var infos = new List<IScanInfo>();
                var found = Scan(m, infos);
                Assert.Equal(new[] { "Das Erste", "ZDF", "Radio Eins", "Arte HD" }, found.Select(c => c.DisplayName));
                // Three updates, as many as there are positions from StartPos 1 to EndPos 3.
                Assert.Equal(3, infos.Count);
                IDeviceChannel ard = found[0];
                // The first service found: ServiceId 1 with five streams.
                Assert.Equal(474000, ard.Frequency);
                Assert.Equal(_TunerType.tunerDvbT, ard.TunerType);
                Assert.Equal(1, ard.ServiceId);
                Assert.Equal(Device, ard.Device);
                Assert.Equal(5, ard.StreamCount);
            }
            finally { m.Shutdown(); }
        }

        // The setup wizard scans the device's DVB-T and analog tuners at once (017 ChannelScanModel): each scanner acquired, then
        // both run; each time both find their channels.
        [Fact]
        public void ScansTheDigitalAndTheAnalogTunerAtOnce()
        {
            var m = Start();
            try
            {
                // Three rounds check that acquiring, running, releasing and disposing can repeat
                // on the same manager.
                for (int round = 0; round < 3; round++)
                {
                    var scanners = new[] { _TunerType.tunerDvbT, _TunerType.tunerAnalogTv }.Select(t => m.GetScanners(new PvrMgrObjDesc((int)t), 1, GetObjFlags.Default).Single()).ToList();
                    var found = new[] { new List<string>(), new List<string>() };
                    var ends = new[] { new ManualResetEvent(false), new ManualResetEvent(false) };
                    for (int i = 0; i < 2; i++)
                    {
                        // k is a copy per iteration. Without it, the lambdas below would all
                        // capture i, which is 2 once the loop ends.
                        int k = i;
                        scanners[k].Acquire();
                        scanners[k].Config = new Antenna { TunerType = scanners[k].TunerType };
                        scanners[k].ChannelFound += (s, c) => found[k].Add(c.DisplayName);
                        scanners[k].ChannelScanEnd += s => ends[k].Set();
                    }
                    // Run results are not awaited here; completion is judged by both
                    // ChannelScanEnd events within 30 s.
                    scanners.ForEach(s => s.Run(null));
                    Assert.True(WaitHandle.WaitAll(ends, 30000));
                    scanners.ForEach(s => { s.Release(); s.Dispose(); });
                    Assert.Equal(new[] { "Das Erste", "ZDF", "Radio Eins", "Arte HD" }, found[0]);
                    Assert.Equal(new[] { "Analog 1" }, found[1]);
                }
            }
            finally { m.Shutdown(); }
        }

        [Fact]
        public void PlaysAChannel()
        {
            var m = Start();
            try
            {
                var found = Scan(m);
                var ard = found[0];
                var player = m.GetPlayers(ard, 1, GetObjFlags.Default).Single();
                var states = new List<WorkState>();
                player.StateChanged += o => states.Add(o.State);
                // Without a PvrControl, Run fails at once, and states later shows that this
                // failure raised no StateChanged.
                Assert.Equal(Result.PvrControlNotSet, Wait(player.Run(null)));
                player.PvrControl = new PvrControl3Class();
                Assert.Equal(Result.Success, Wait(player.Run(null)));
                Wait(player.SetChannel(ard, null));
                Assert.Equal("Das Erste", player.CurrentChannelOfRunningDevice.DisplayName);
                Assert.Equal(87, player.SignalStrength);
                var audio = player.AudioStreams;
                Assert.Equal(new[] { "deu", "eng" }, audio.Select(s => s.LanguageCode));
                Assert.Equal(258, audio.CurrentStream.Pid);
                audio.CurrentStream = audio.First(); // the stream that plays: it stays
                Assert.Equal(258, player.AudioStreams.CurrentStream.Pid);
                // Choosing the other stream switches the PID from 258 to 259.
                audio.CurrentStream = audio.Last();
                Assert.Equal(259, player.AudioStreams.CurrentStream.Pid);
                player.Volume = 40;
                Assert.Equal(0L, player.MinPosition);
                Assert.Equal(Result.Success, Wait(player.Stop(null)));
                Assert.Equal(new[] { WorkState.Run, WorkState.Stop }, states.ToArray());
                player.VideoRendererMode = VideoRendererMode.Network; // the preview mode then needs a destination
                Assert.Equal(Result.Pvr_MissingParameter, Wait(player.SetChannel(found[1], null)));
                player.Dispose();
            }
            finally { m.Shutdown(); }
        }

        [Fact]
        public void RecordsTwoSecondsToAFile()
        {
            var m = Start();
            // Unique name per run; File.Delete in finally does not throw if no recording was made.
            string file = Path.Combine(Path.GetTempPath(), "pvr-" + Guid.NewGuid() + ".ts");
            try
            {
                var zdf = Scan(m)[1];
                var rec = m.GetRecorders(zdf, 1, GetObjFlags.Default).Single();
                rec.DestinationPath = file;
                rec.RecordingFormat = RecordingFormat.mpeg_ts;
                Wait(rec.SetChannel(zdf, null));
                Assert.Equal(Result.Success, Wait(rec.Run(null)));
                Thread.Sleep(2000);
                Assert.Equal(Result.Success, Wait(rec.Stop(null)));
                rec.Dispose();
                var ts = File.ReadAllBytes(file);
                // MPEG-TS packets are 188 bytes long and start with sync byte 0x47. The check asks
                // for more than 20 whole packets, that is, more than 3760 bytes with no partial
                // packet.
                Assert.True(ts.Length > 188 * 20 && ts.Length % 188 == 0);
                Assert.Equal(0x47, ts[0]);
            }
            finally { m.Shutdown(); File.Delete(file); }
        }

        [Fact]
        public void BusyDeviceIsOfferedAsTheFlagsSay()
        {
            var m = Start();
            try
            {
                var ard = Scan(m)[0];
                var rec = m.GetRecorders(ard, 1, GetObjFlags.Default).Single();
                // While the recorder holds the device, Free yields nothing, InUse yields the
                // recorder, an EPG decoder is still given, and a player may only play.
                rec.Acquire();
                Assert.Empty(m.GetRecorders(ard, 1, GetObjFlags.Free));
                Assert.Single(m.GetRecorders(ard, 1, GetObjFlags.InUse));
                Assert.Single(m.GetEpgDecoders(ard, 1, GetObjFlags.GetOne | GetObjFlags.RejectNonTv));
                var player = m.GetPlayers(ard, 1, GetObjFlags.Default).Single();
                Assert.Equal(PvrMgrObjCaps.CanPlay, player.Capabilities);
                // A second Acquire on the held recorder throws.
                Assert.Throws<PvrMgrException>(() => rec.Acquire());
                rec.Release();
                // After Release, the recorder is free again and the player regains mapping,
                // frequency and input changes.
                Assert.Single(m.GetRecorders(ard, 1, GetObjFlags.Free));
                Assert.Equal(PvrMgrObjCaps.CanPlay | PvrMgrObjCaps.CanChangeMapping | PvrMgrObjCaps.CanChangeFrequency | PvrMgrObjCaps.CanChangeInput, player.Capabilities);
            }
            finally { m.Shutdown(); }
        }

        [Fact]
        public void DecodesEpgAndTeletext()
        {
            var m = Start();
            try
            {
                var ard = Scan(m)[0];
                var epg = m.GetEpgDecoders(ard, 1, GetObjFlags.Default).Single();
                // Unique database path, deleted after Stop.
                epg.ConnectionString = Path.Combine(Path.GetTempPath(), "tvc-epg-" + Guid.NewGuid().ToString("N") + ".mdb");
                var received = new ManualResetEvent(false);
                epg.DataReceived += e => received.Set();
                Assert.Equal(Result.Success, Wait(epg.Run(null)));
                Assert.True(received.WaitOne(10000));
                // Progress stands at 100 once data has arrived.
                Assert.Equal(100, epg.Progress);
                Wait(epg.Stop(null));
                File.Delete(epg.ConnectionString);
                var vbi = m.GetVbiDecoders(ard, 1, GetObjFlags.Default).Single();
                Assert.Equal(Result.Success, Wait(vbi.Run(null)));
                Assert.IsAssignableFrom<Interop.PcleVbiDecoderLib.ITeletextCache>(vbi.GetTeletextCache(ard));
                Assert.Equal(Result.Success, Wait(vbi.Stop(null)));
            }
            finally { m.Shutdown(); }
        }

        [Fact]
        public void PvrChannelRoundTrip()
        {
            var m = Start();
            try
            {
                var arte = Scan(m)[3];
                var pvr = new PvrChannel(arte);
                // Comparing two object arrays reports all six fields in one assertion. StreamInfo
                // is compared with Equals against the scanned channel's value.
                var back = (DeviceChannel)PvrChannel.CreateDeviceChannel(pvr, new Antenna());
                Assert.Equal(new object[] { "Arte HD", 490000, 10, 1024, arte.StreamInfo, _TunerType.tunerDvbT },
                    new object[] { back.DisplayName, back.Frequency, back.ServiceId, back.PmtPid, back.StreamInfo, back.TunerType });
                back.DisplayName = "arte";
                back.Frequency = 498000;
                // Edits to the device channel go back into the PvrChannel, and a device channel
                // made from it without an antenna configuration still carries them.
                PvrChannel.CopyDeviceChannelToPvrChannel(back, pvr);
                var again = PvrChannel.CreateDeviceChannel(pvr, null);
                Assert.Equal("arte", again.DisplayName);
                Assert.Equal(498000, again.Frequency);
            }
            finally { m.Shutdown(); }
        }
    }
}
