using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tests.Configuration;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using IConfiguration = WELTETIX.TV.Configuration.IConfiguration;
using WELTETIX.TV.PvrManager;
using Xunit;

namespace Tests.Assistant
{
    [Collection("Tuner")]
    public class AssistantTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-assist-" + Guid.NewGuid().ToString("N"));
        public AssistantTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        static string[] Names(IEnumerable<IChannelBase> channels) { return channels.Select(c => c.DisplayName).OrderBy(n => n).ToArray(); }

        // Two channels on the stand-in tuner and a list holding them in reverse order, in the given profile.
        static void Fill(IConfiguration profile)
        {
            var cm = (ChannelManager)profile.ChannelManager;
            int a = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source));
            int b = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("ZDF", 2, ChannelMapperTests.Source));
            var list = new ChannelList(null, "Favourites");
            cm.ChannelListAdd(list);
            cm.ChannelListChannelsAdd(list.Id, new[] { b, a }, 0);
        }

        static string[] DeviceChannels(IConfiguration profile)
        {
            var l = new List<IDeviceChannel>();
            profile.ChannelManager.DeviceChannelsGet(l, typeof(DeviceChannel), null);
            return Names(l);
        }

        static string[] List(IConfiguration profile, string name)
        {
            var lists = new List<IChannelList>();
            profile.ChannelManager.ChannelListsGet(lists, typeof(ChannelList), null);
            return lists.Single(l => l.DisplayName == name).Cast<IChannelBase>().Select(c => c.DisplayName).ToArray();
        }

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
            ar.Configuration = Copy(profile);
            Assert.True(RestoreChannelXml.ReadDeviceChannelsAndLists(ar, file, 0, 1));
            Assert.Equal(DeviceChannels(profile), DeviceChannels(ar.Configuration));
            Assert.Equal(new[] { "ZDF", "Das Erste" }, List(ar.Configuration, "Favourites"));
        }

        [Fact]
        public void MemoryStickSyncDataIsWrittenToAFolderAndReadBack()
        {
            var dm = DeviceManagerTests.Synced();
            var profile = Config.Default();
            Fill(profile);
            string stick = MemoryStickHelper.GetDefaultBasePathFromDriveLetter(m_Dir);
            Assert.Equal(DateTime.MinValue, MemoryStickHelper.GetConfigurationDate(stick));
            Assert.True(MemoryStickHelper.EndWriteSyncData(MemoryStickHelper.BeginWriteSyncData(dm, Config.Manager, profile, stick, null, null, null)));
            Assert.True(MemoryStickHelper.CanReadSync(stick));
            Assert.NotEqual(DateTime.MinValue, MemoryStickHelper.GetConfigurationDate(stick));
            var copy = Copy(profile);
            Assert.True(MemoryStickHelper.EndReadSyncData(MemoryStickHelper.BeginReadSyncData(Config.Manager, copy, stick, null, null, null)));
            Assert.Equal(DeviceChannels(profile), DeviceChannels(copy));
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
            Assert.False(check.IsAcquired);
            IRecorder rec = RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.SuspendCards | RecorderAllocFlags.ForInitialization);
            Assert.True(rec.IsAcquired);
            try
            {
                Assert.Null(RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.ForInitialization));
                Assert.Equal(player.DeviceName, PlayerHelper.GetAssociatedRecorder(pvr, player).DeviceName);
            }
            finally { rec.Release(); player.Release(); }
            Assert.NotNull(RecorderHelper.AllocPvrRecorder(pvr, ard, RecorderAllocFlags.ForInitialization | RecorderAllocFlags.NoAcquire));
        }
    }
}
