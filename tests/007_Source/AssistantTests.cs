/*
 * Tests the assistant's helpers. These cover exporting and re-importing channels and lists as XML,
 * reading the two older XML layouts, and backing up and restoring a stick installation. They also
 * cover writing and reading memory-stick sync data, describing a playing channel's audio and
 * subtitle streams, and allocating players and recorders by flags. Fill, DeviceChannels, List and
 * Copy build and inspect profiles for these tests. Each test uses its own temporary directory,
 * deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tests.Configuration;
using WELTETIX.Misc.Media;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using IConfiguration = WELTETIX.TV.Configuration.IConfiguration;
using WELTETIX.TV.PvrManager;
using Xunit;

namespace Tests.Assistant
{
    /// <summary>
    /// Shares the "Tuner" collection with DistanTvManagerTests, so xUnit never runs them in
    /// parallel with each other.
    /// </summary>
    [Collection("Tuner")]
    public class AssistantTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-assist-" + Guid.NewGuid().ToString("N"));
        public AssistantTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        /// <summary>
        /// Sorted, so that comparing two profiles' channels does not depend on their order.
        /// </summary>
        static string[] Names(IEnumerable<IChannelBase> channels) { return channels.Select(c => c.DisplayName).OrderBy(n => n).ToArray(); }

        // Two channels on the stand-in tuner and a list holding them in reverse order, in the given profile.
        static void Fill(IConfiguration profile)
        {
            var cm = (ChannelManager)profile.ChannelManager;
            int a = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source));
            int b = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("ZDF", 2, ChannelMapperTests.Source));
            var list = new ChannelList(null, "Favourites");
            cm.ChannelListAdd(list);
            // Position 0 with ZDF first gives the list order ZDF, Das Erste, which later asserts
            // check.
            cm.ChannelListChannelsAdd(list.Id, new[] { b, a }, 0);
        }

        static string[] DeviceChannels(IConfiguration profile)
        {
            var l = new List<IDeviceChannel>();
            profile.ChannelManager.DeviceChannelsGet(l, typeof(DeviceChannel), null);
            return Names(l);
        }

        /// <summary>
        /// Unlike Names, keeps the list's own order. Single throws unless exactly one list has that
        /// name.
        /// </summary>
        static string[] List(IConfiguration profile, string name)
        {
            var lists = new List<IChannelList>();
            profile.ChannelManager.ChannelListsGet(lists, typeof(ChannelList), null);
            return lists.Single(l => l.DisplayName == name).Cast<IChannelBase>().Select(c => c.DisplayName).ToArray();
        }

        /// <summary>
        /// A clone initialized as the program initializes profiles; the tests use it as the target
        /// of an import or sync read.
        /// </summary>
        static IConfiguration Copy(IConfiguration profile)
        {
            var copy = Config.Manager.ConfigClone(profile);
            ((IInitializable)copy).Initialize(Config.Init);
            return copy;
        }

        [Fact]
        public void ChannelsAndListsAreExportedToXmlAndImportedBack()
        {
            var dm = DeviceManagerTests.Synced();
            var profile = Config.Default();
            Fill(profile);
            var ar = new ReadWriteSyncAysncResult<bool>(null, null) { DeviceManager = dm, ConfigurationManager = Config.Manager, Configuration = profile };
            string file = Path.Combine(m_Dir, "Channels.xml");
            Assert.True(SaveRestoreChannel.WriteDeviceChannelsAndLists(ar, file, 0, 1));
            // The written file is then read into a new copy of the profile rather than into the
            // profile it came from.
            ar.Configuration = Copy(profile);
            Assert.True(RestoreChannelXml.ReadDeviceChannelsAndLists(ar, file, 0, 1));
            Assert.Equal(DeviceChannels(profile), DeviceChannels(ar.Configuration));
            Assert.Equal(new[] { "ZDF", "Das Erste" }, List(ar.Configuration, "Favourites"));
        }

        [Theory]
        [InlineData("<ChannelManager Version=\"1.0\"><Channel>{0}</Channel>{1}</ChannelManager>")]
        [InlineData("<DeviceSync Version=\"2.0\"><DeviceChannels>{0}</DeviceChannels><ChannelLists>{1}</ChannelLists></DeviceSync>")]
        public void ChannelsAndListsOfVersions1And2AreImported(string format)
        {
            DeviceManagerTests.Synced();
            // {0} is the channel name and {1} its service id; every other attribute is the same
            // for both channels.
            const string dc = "<DeviceChannel DisplayName=\"{0}\" TunerType=\"tunerDvbT\" Frequency=\"474000\" ServiceId=\"{1}\" ServiceType=\"DTV\" ChannelType=\"TV\" Device=\"WELTETIX 282e\" Antenna=\"1;0;0\"/>";
            string file = Path.Combine(m_Dir, "Channels.xml");
            // List entries refer to channels as "TV_" plus the display name, with ZDF listed
            // first.
            File.WriteAllText(file, string.Format(format, string.Format(dc, "Das Erste", 1) + string.Format(dc, "ZDF", 2),
                "<ChannelList DisplayName=\"Favourites\" ChannelType=\"TV\"><Channel Name=\"TV_ZDF\"/><Channel Name=\"TV_Das Erste\"/></ChannelList>"));
            var ar = new ReadWriteSyncAysncResult<bool>(null, null) { Configuration = Copy(Config.Default()) };
            Assert.True(RestoreChannelXml.ReadDeviceChannelsAndLists(ar, file, 0, 1));
            Assert.Equal(new[] { "Das Erste", "ZDF" }, DeviceChannels(ar.Configuration));
            // The import keeps the list's order from the file, not the order of the device
            // channels.
            Assert.Equal(new[] { "ZDF", "Das Erste" }, List(ar.Configuration, "Favourites"));
        }

        // The installation on a stick (as Deployment.xml lists it) is backed up to the recovery folder and restored onto a wiped stick.
        [Fact]
        public void AnInstallationIsBackedUpFromTheStickAndRestored()
        {
            string stick = Path.Combine(m_Dir, "stick"), setup = Path.Combine(stick, "TVCenter", "32 bit", "Setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(setup));
            // Any file with a version resource works as Setup.exe; this assembly gives it a
            // FileVersion to compare.
            File.Copy(typeof(MemoryStickHelper).Assembly.Location, setup);
            File.WriteAllText(Path.Combine(stick, "autorun.inf"), "[autorun]");
            File.WriteAllText(Path.Combine(stick, "Deployment.xml"),
                "<Deployment>\n<Content>\n<File>Deployment.xml</File>\n<File>autorun.inf</File>\n<Directory>TVCenter</Directory>\n</Content>\n</Deployment>");
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(setup).FileVersion;
            // The install version is Setup.exe's FileVersion, found under TVCenter/32 bit on the
            // stick.
            Assert.Equal(version, MemoryStickHelper.GetInstallVersion(stick));
            Assert.True(MemoryStickHelper.EndBackupInstall(MemoryStickHelper.BeginBackupInstall(stick, null, null)));
            Assert.True(MemoryStickHelper.CanRestoreInstall());
            Directory.Delete(stick, true);
            // Once the stick is wiped, there is no version to report.
            Assert.Null(MemoryStickHelper.GetInstallVersion(stick));
            Assert.True(MemoryStickHelper.EndRestoreInstall(MemoryStickHelper.BeginRestoreInstall(stick, null, null)));
            Assert.Equal(version, MemoryStickHelper.GetInstallVersion(stick));
            // The restore brings back what Deployment.xml listed, including autorun.inf with its
            // contents.
            Assert.Equal("[autorun]", File.ReadAllText(Path.Combine(stick, "autorun.inf")));
            // Removes the shared recovery folder under CommonApplicationData, so no backup stays
            // behind for later runs.
            WELTETIX.Misc.IO.FileHelper.DeleteDirectoryDeep(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems", "TVCenter Flash Recovery"));
        }

        // As the memory-stick view (017 MemoryStickItem) writes it: into the sync folder of the stick's folder, for the tuner the
        // stick belongs to (035 names it "<device> [<USB instance id>]").
        [Fact]
        public void MemoryStickSyncDataIsWrittenToTheStickOfTheTunerAndReadBack()
        {
            var dm = DeviceManagerTests.Synced();
            var profile = Config.Default();
            Fill(profile);
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);   // as the program, before the write (its trial features)
            // The device name follows the "<device> [<USB instance id>]" form, which ties the
            // stick to the WELTETIX 282e tuner.
            var disk = new WELTETIX.TV.MemoryStick.LogicalDisk(m_Dir, "TVCENTER", "WELTETIX 282e [282E0001]");
            string stick = MemoryStickHelper.GetDefaultBasePathFromDriveLetter(disk.Path + Path.DirectorySeparatorChar);
            // Before any write, the stick has no configuration date and reports DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, MemoryStickHelper.GetConfigurationDate(stick));
            Assert.True(MemoryStickHelper.EndWriteSyncData(MemoryStickHelper.BeginWriteSyncData(dm, Config.Manager, profile, stick, disk, null, null)));
            Assert.True(MemoryStickHelper.CanReadSync(stick));
            Assert.NotEqual(DateTime.MinValue, MemoryStickHelper.GetConfigurationDate(stick));
            var copy = Copy(profile);
            // Reads the sync data into a fresh copy, which must end up with the same device
            // channels as the source profile.
            Assert.True(MemoryStickHelper.EndReadSyncData(MemoryStickHelper.BeginReadSyncData(Config.Manager, copy, stick, null, null, null)));
            Assert.Equal(DeviceChannels(profile), DeviceChannels(copy));
        }

        // What the player's audio and subtitle choices (017's PvrPlayerInformation) are made of: the streams of the channel playing.
        [Fact]
        public void AudioAndTextInformationsDescribeTheStreamsOfThePlayingChannel()
        {
            DeviceManagerTests.Synced();
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            DeviceChannel zdf = ChannelMapperTests.Scanned("ZDF", 2, ChannelMapperTests.Source), ard = ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source);
            IPlayer player = PlayerHelper.AllocPvrPlayer(Config.Default().PvrManager, new List<IChannelBase> { zdf }, PlayerAllocFlags.DefaultApp);
            try
            {
                player.PvrControl = new Interop.TaldeVel.PvrControl3Class();
                // WaitOne returns false when 10 s pass. Because && short-circuits, SetChannel is
                // only called after Run has completed.
                Assert.True(player.Run(null).AsyncWaitHandle.WaitOne(10000) && player.SetChannel(zdf, null).AsyncWaitHandle.WaitOne(10000));
                var infos = player.AudioStreams.Select(s => new PvrAudioInformation(s)).ToList();
                // The playing ZDF channel has two streams in this order: MPEG-2 stereo and AC-3
                // with 6 channels, both in "deu".
                Assert.Equal(new object[] { AudioFormat.Mpeg2, 2, "deu", AudioFormat.Ac3, 6, "deu" }, infos.SelectMany(i => new object[] { i.Format, i.Channels, i.Language }));
                // An information built from the current stream must equal the list entry for that
                // stream, so equality compares the described stream.
                Assert.Equal(infos[0], new PvrAudioInformation(player.AudioStreams.CurrentStream));   // the list item a selection shows
                player.AudioStreams.CurrentStream = infos[1].AudioStream;
                Assert.Equal(infos[1], new PvrAudioInformation(player.AudioStreams.CurrentStream));
                Assert.True(player.SetChannel(ard, null).AsyncWaitHandle.WaitOne(10000));
                // Single also checks that Das Erste carries exactly one subtitle stream.
                Assert.Equal("deu", new PvrTextInformation(player.SubtitleStreams.Single()).Language);
            }
            finally { player.Stop(null).AsyncWaitHandle.WaitOne(10000); player.Release(); }
        }

        [Fact]
        public void PlayerAndRecorderAreAllocatedAsTheFlagsSay()
        {
            DeviceManagerTests.Synced();
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            IPvrManager pvr = Config.Default().PvrManager;
            var ard = new List<IChannelBase> { ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source) };
            IPlayer player = PlayerHelper.AllocPvrPlayer(pvr, ard, PlayerAllocFlags.DefaultApp);
            Assert.True(player.IsAcquired);
            // what Recorder.CanRecord asks: a recorder is there, none is taken
            IRecorder check = RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.CheckTuning | RecorderAllocFlags.SuspendCards | RecorderAllocFlags.ForInitialization);
            // With CheckTuning, the call only checks that a recorder is available and acquires
            // nothing.
            Assert.False(check.IsAcquired);
            IRecorder rec = RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.SuspendCards | RecorderAllocFlags.ForInitialization);
            Assert.True(rec.IsAcquired);
            try
            {
                // While rec holds the recorder, another allocation returns null.
                Assert.Null(RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.ForInitialization));
                Assert.Equal(player.DeviceName, PlayerHelper.GetAssociatedRecorder(pvr, player).DeviceName);
            }
            finally { rec.Release(); player.Release(); }
            // After both releases, NoAcquire still returns a recorder object.
            Assert.NotNull(RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.ForInitialization | RecorderAllocFlags.NoAcquire));
        }
    }
}
