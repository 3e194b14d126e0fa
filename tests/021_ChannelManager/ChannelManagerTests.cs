/*
 * Exercises a ChannelManager opened on a fresh temporary folder, covering several areas: merging
 * device channels into virtual channels, channel lists and their XML round trip, filtering by type
 * and availability, and the database version check. Open builds and initializes a manager on the
 * same folder each time, so a second Open in a test sees what the first one wrote. xUnit creates a
 * new instance for each test, so every test gets its own folder, which Dispose deletes again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;
using Xunit;

namespace Tests.ChannelManagerTests
{
    public class ChannelManagerTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-cm-" + Guid.NewGuid().ToString("N"));

        public ChannelManagerTests() { Directory.CreateDirectory(m_Dir); }
        /// <summary>
        /// An IOException while deleting is swallowed, so a file still held open doesn't turn a
        /// passed test into a failure.
        /// </summary>
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        ChannelManager Open()
        {
            var cm = new ChannelManager(m_Dir, "Default");
            cm.Initialize(new InitData { AppSettingsFolder = m_Dir, UserSettingsFolder = m_Dir });
            return cm;
        }

        static DeviceChannel Dc(string name, int frequency, ServiceType type, string device)
        {
            // The service id is the frequency divided by 1000: 482000 gives 482, so channels on
            // different frequencies also differ in service id.
            return new DeviceChannel { DisplayName = name, TunerType = Interop.TaldeVel._TunerType.tunerDvbT, Frequency = frequency, ServiceId = frequency / 1000,
                ServiceType = type, Device = device, Antenna = "0;0;0", TeletextCache = "", StreamInfo = "", SignalQuality = 80 };
        }

        static string[] Names(IEnumerable<IChannelBase> channels) { return channels.Select(c => c.DisplayName).ToArray(); }

        [Fact]
        public void TheSameChannelFromTwoDevicesIsOneVirtualChannel()
        {
            ChannelManager cm = Open();
            var events = new List<DataChangedAction>();
            cm.DeviceChannelsChanged += (s, e) => events.Add(e.Action);
            int id = cm.DeviceChannelAdd(Dc("ARD", 482000, ServiceType.DTV, "Dev1"));
            // A device channel on another device, with another name and frequency, joins the same
            // virtual channel and returns its id. Adding the first one again also returns that id
            // and raises no event, so only two Add events arrive.
            Assert.Equal(id, cm.DeviceChannelAdd(Dc("Das Erste HD", 522000, ServiceType.DTV, "Dev2")));
            Assert.Equal(id, cm.DeviceChannelAdd(Dc("ARD", 482000, ServiceType.DTV, "Dev1")));
            Assert.Equal(new[] { DataChangedAction.Add, DataChangedAction.Add }, events.ToArray());

            var channels = new List<IChannelBase>();
            cm.ChannelsGet(channels, typeof(Channel), null);
            // The merged channel is listed once, under the name Das Erste rather than either
            // device channel's name.
            Assert.Equal(new[] { "Das Erste" }, Names(channels));
            int[] deviceChannels = cm.ChannelGetDeviceChannels(id);
            Assert.Equal(2, deviceChannels.Length);
            Assert.Equal(522000, cm.DeviceChannelGet(deviceChannels[1], typeof(DeviceChannel)).Frequency);

            // Once all its device channels are deleted, the virtual channel is gone as well.
            cm.DeviceChannelsDelete(deviceChannels);
            channels.Clear();
            cm.ChannelsGet(channels, typeof(Channel), null);
            Assert.Empty(channels);
        }

        [Fact]
        public void AListIsCreatedFilledReorderedAndEmptied()
        {
            ChannelManager cm = Open();
            int a = cm.DeviceChannelAdd(Dc("A", 1000, ServiceType.DTV, "Dev1"));
            int b = cm.DeviceChannelAdd(Dc("B", 2000, ServiceType.DTV, "Dev1"));
            int c = cm.DeviceChannelAdd(Dc("C", 3000, ServiceType.DTV, "Dev1"));
            var list = new ChannelList(null, "Favourites");
            cm.ChannelListAdd(list);
            // The last argument is the insert position: A and C go in at 0, then B goes in at 1,
            // between them.
            cm.ChannelListChannelsAdd(list.Id, new[] { a, c }, 0);
            cm.ChannelListChannelsAdd(list.Id, new[] { b }, 1);
            Assert.Equal(new[] { "A", "B", "C" }, Names(cm.ChannelListGet(list.Id, typeof(ChannelList))));
            var xml = new System.Text.StringBuilder();
            // Writes the list as XML and reads it back; the copy must keep the list name, the
            // count and each channel's Name in order.
            using (var w = System.Xml.XmlWriter.Create(xml)) { ChannelListHelper.SerializeChannelList(w, cm.ChannelListGet(list.Id, typeof(ChannelList))); }
            using (var r = System.Xml.XmlReader.Create(new StringReader(xml.ToString())))
            {
                r.MoveToContent();
                IChannelList copy = ChannelListHelper.DeserializeChannelList(r);
                Assert.Equal("Favourites", copy.DisplayName);
                Assert.Equal(3, copy.Count);
                Assert.Equal(((Channel)cm.ChannelGet(b, typeof(Channel))).Name, ((Channel)copy[1]).Name);
            }

            // Moves the entry at index 0 (A) to position 2, turning A, B, C into B, C, A.
            cm.ChannelListChannelsMove(list.Id, new[] { 0 }, 2);
            Assert.Equal(new[] { "B", "C", "A" }, Names(cm.ChannelListGet(list.Id, typeof(ChannelList))));
            cm.ChannelListChannelsRemove(list.Id, new[] { c });
            Assert.Equal(new[] { "B", "A" }, Names(cm.ChannelListGet(list.Id, typeof(ChannelList))));
            cm.ChannelListChannelsRemove(list.Id, new[] { a, b });
            Assert.Equal(0, cm.ChannelListGet(list.Id, typeof(ChannelList)).Count);

            cm.ChannelListDelete(list.Id);
            var lists = new List<IChannelList>();
            cm.ChannelListsGet(lists, typeof(ChannelList), null);
            Assert.Empty(lists);
        }

        [Fact]
        public void ChannelsRemovedFromSeveralPlacesLeaveTheRestInOrder()
        {
            ChannelManager cm = Open();
            int[] ids = "ABCDEFGH".Select((n, i) => cm.DeviceChannelAdd(Dc(n.ToString(), 1000 * (i + 1), ServiceType.DTV, "Dev1"))).ToArray();
            var list = new ChannelList(null, "Favourites");
            cm.ChannelListAdd(list);
            cm.ChannelListChannelsAdd(list.Id, ids, 0);
            // Removing B, C and F, at indexes 1, 2 and 5, must leave A, D, E, G, H in order, with
            // gaps both together and apart.
            cm.ChannelListChannelsRemove(list.Id, new[] { ids[1], ids[2], ids[5] });
            Assert.Equal(new[] { "A", "D", "E", "G", "H" }, Names(cm.ChannelListGet(list.Id, typeof(ChannelList))));
        }

        [Fact]
        public void ChannelsAreFilteredByTypeAndSkippedWhenUnavailable()
        {
            ChannelManager cm = Open();
            int tv1 = cm.DeviceChannelAdd(Dc("TV1", 1000, ServiceType.DTV, "Dev1"));
            int radio = cm.DeviceChannelAdd(Dc("Radio", 2000, ServiceType.DTVAudio, "Dev1"));
            int tv2 = cm.DeviceChannelAdd(Dc("TV2", 3000, ServiceType.DTV, "Dev1"));
            var channels = new List<IChannelBase>();
            cm.ChannelsGet(channels, typeof(Channel), new ChannelFilter { Operand = FilterOperand.And, Type = ChannelType.Audio });
            Assert.Equal(new[] { "Radio" }, Names(channels));
            var devChannels = new List<IDeviceChannel>();
            cm.DeviceChannelsGet(devChannels, typeof(DeviceChannel), new ChannelFilter { Operand = FilterOperand.And, Type = ChannelType.Tv });
            Assert.Equal(new[] { "TV1", "TV2" }, Names(devChannels).OrderBy(n => n));

            // Marks the radio channel unavailable, giving the Available pattern 1, 0, 1 over TV1,
            // Radio and TV2.
            cm.ChannelsUpdateAvailable(new[] { radio }, 0);
            var list = new ChannelList(null, "All", new List<IChannelBase>());
            cm.ChannelsGet(list.Channels, typeof(Channel), null);
            Assert.Equal(new[] { 1, 0, 1 }, list.Channels.Select(ch => ch.Available).ToArray());
            // Going forward from index 0 skips Radio at 1 and lands on 2. Going back from 2 lands
            // on 0. Going forward from the last index, 2, wraps round to 0.
            Assert.Equal(2, ChannelHelper.FindNextAvailableChannelIndex(list, 0));
            Assert.Equal(0, ChannelHelper.FindPrevAvailableChannelIndex(list, 2));
            Assert.Equal(0, ChannelHelper.FindNextAvailableChannelIndex(list, 2));
        }

        [Fact]
        public void DatabaseIsMadeFromTheTemplateAndReplacedWhenItsMajorVersionIsOlder()
        {
            ChannelManager cm = Open();
            // The database file is named after the profile name given to the constructor.
            Assert.True(File.Exists(Path.Combine(m_Dir, "Default_MgrDatabase.sdf")));
            Assert.Equal(17, cm.DBVersionMajor);
            Assert.Equal(2, cm.DBVersionMinor);
            cm.DeviceChannelAdd(Dc("A", 1000, ServiceType.DTV, "Dev1"));

            // an older minor version is kept as it is (MgrDatabase has no upgrade step)
            new SqlCeCommand("UPDATE Version SET Minor=1;", cm.Connection).ExecuteNonQuery();
            // Reopening the folder reads the changed Version row, and the device channel added
            // earlier is still found under channel id 1.
            ChannelManager kept = Open();
            Assert.Equal(1, kept.DBVersionMinor);
            Assert.Single(kept.ChannelGetDeviceChannels(1));

            // an older major version is refused: the database is made anew from the template
            new SqlCeCommand("UPDATE Version SET Major=16;", kept.Connection).ExecuteNonQuery();
            // With Major at 16 the file is built again from the template, so the version is back
            // at 17 and the channel added earlier is gone.
            ChannelManager fresh = Open();
            Assert.Equal(17, fresh.DBVersionMajor);
            var channels = new List<IChannelBase>();
            fresh.ChannelsGet(channels, typeof(Channel), null);
            Assert.Empty(channels);
        }
    }
}
