/*
 * Walks one profile through the configuration manager's whole life cycle. It adds the profile,
 * attaches a device and a satellite antenna, and links them with an antenna config. It then reads
 * each back, renames and clones the profile, and deletes everything again. Handlers on the three
 * change events record each notification as a kind and an action. The final assertion therefore
 * checks both that each change raised an event and the order the events came in. The test joins
 * the Tuner collection because it works on the process-wide manager.
 */
using System.Collections.Generic;
using System.Linq;
using Interop.TaldeVel;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;
using Xunit;

namespace Tests.Configuration
{
    [Collection("Tuner")]
    public class ConfigurationManagerTests
    {
        [Fact]
        public void AProfileWithADeviceAndAnAntennaIsCreatedReadBackAndDeleted()
        {
            var cm = Config.Manager;
            var events = new List<string>();
            // Builds a handler that tags each event's action with the kind of object, so all three
            // events feed one ordered list.
            DataChangedEventHandler log(string what) => (s, e) => events.Add(what + " " + e.Action);
            cm.ConfigurationsChanged += log("profile");
            cm.DevicesChanged += log("device");
            cm.AntennasChanged += log("antenna");

            cm.ConfigAdd(new WELTETIX.TV.Configuration.Configuration("LivingRoom"));
            var profiles = new List<IConfiguration>();
            cm.ConfigsGet(profiles, typeof(WELTETIX.TV.Configuration.Configuration));
            var profile = profiles.Single(p => p.DisplayName == "LivingRoom");
            var device = new DeviceConfig { DisplayName = "Tuner", PvrId = "Dev.0#Tuner", State = DeviceState.Enabled };
            cm.DeviceAdd(device);
            var antenna = new Antenna(profile.Name, _AntennaType.BDA_DVBS, "Dish");
            antenna.Lnbs = new List<ILnb> { new Lnb(0, 192, 1, 9750000, 10600000, 11700000) };
            cm.AntennaAdd(antenna);
            profile.AntennaConfigManager.Add(new AntennaConfig { DeviceConfigId = device.Id, AntennaId = antenna.Id, AntennaType = antenna.Type,
                TunerType = _TunerType.tunerDvbS, PvrSourceName = "Dev.0", PvrConnectorId = "SHF" });

            Assert.Equal("Tuner", cm.DeviceGet("Dev.0#Tuner", typeof(DeviceConfig)).DisplayName);
            var back = cm.AntennaGet(antenna.Id, typeof(Antenna));
            Assert.Equal(new object[] { "Dish", profile.Name, 192, 9750000 }, new object[] { back.DisplayName, back.ConfigurationName, back.Lnbs[0].SatelliteId, back.Lnbs[0].LowFrequency });
            var ac = new List<IAntennaConfig>();
            profile.AntennaConfigManager.Get(ac, typeof(AntennaConfig), null);
            Assert.Equal(new object[] { antenna.Id, "SHF" }, new object[] { ac.Single().AntennaId, ac.Single().PvrConnectorId });

            profile.DisplayName = "Lounge";
            cm.ConfigUpdate(profile);
            // The clone must carry the antenna config too, which the PvrConnectorId check on the
            // cloned list confirms.
            var clone = cm.ConfigClone(profile);
            Assert.Equal("Lounge", cm.ConfigGet(profile.Id, typeof(WELTETIX.TV.Configuration.Configuration)).DisplayName);
            var cloned = new List<IAntennaConfig>();
            clone.AntennaConfigManager.Get(cloned, typeof(AntennaConfig), null);
            Assert.Equal("SHF", cloned.Single().PvrConnectorId);

            // Deleting the device also takes away the profile's antenna config that refers to it,
            // so the list read back afterwards is empty.
            cm.DeviceDelete(device.Id);
            ac.Clear();
            profile.AntennaConfigManager.Get(ac, typeof(AntennaConfig), null);
            Assert.Empty(ac);
            cm.AntennaDelete(antenna.Id);
            Assert.Null(cm.AntennaGet(antenna.Id, typeof(Antenna)));
            cm.ConfigDelete(clone.Id);
            cm.ConfigDelete(profile.Id);
            profiles.Clear();
            cm.ConfigsGet(profiles, typeof(WELTETIX.TV.Configuration.Configuration));
            Assert.DoesNotContain(profiles, p => p.Id == profile.Id);
            DataChangedAction add = DataChangedAction.Add, update = DataChangedAction.Update, delete = DataChangedAction.Delete;
            // ConfigClone shows up as a second profile Add. The antenna config added through
            // AntennaConfigManager and dropped with the device leaves no entry here, since only
            // the manager's three events are hooked.
            Assert.Equal(new[] { "profile " + add, "device " + add, "antenna " + add, "profile " + update, "profile " + add,
                "device " + delete, "antenna " + delete, "profile " + delete, "profile " + delete }, events);
        }
    }
}
