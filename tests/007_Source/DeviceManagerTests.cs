/*
 * Tests a DeviceManager that syncs tuner devices into the shared Config.Manager and the default
 * profile. Synced runs the initialize, device install, terminate sequence, so each test starts
 * from a synced configuration. The first test reads the device, input and antenna configs back and
 * syncs twice. The second marks the device disconnected and sends a device-change message so the
 * sync sets it connected again.
 */
using System.Collections.Generic;
using System.Linq;
using Interop.TaldeVel;
using Tests.Configuration;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using Xunit;

namespace Tests.Assistant
{
    [Collection("Tuner")]
    public class DeviceManagerTests
    {
        /// <summary>
        /// Input configs of the tuner are expected to carry this value followed by ".1" as their
        /// PvrSourceName.
        /// </summary>
        const string Source = Tests.Configuration.ChannelMapperTests.Source;

        // As the program starts it: DeviceInstall.exe (stand-in) runs, then the tuner stand-in's device gets its configurations.
        internal static DeviceManager Synced()
        {
            var dm = new DeviceManager(Config.Manager);
            dm.Initialize(Config.Init);
            // BeginDeviceInstall takes 10000 as its second argument, and EndDeviceInstall blocks
            // until the install ends and returns true on success.
            Assert.True(dm.EndDeviceInstall(dm.BeginDeviceInstall(null, 10000)));
            // Terminate runs after the install, so the returned manager is no longer initialized,
            // but the configurations it wrote stay in Config.Manager.
            dm.Terminate(Config.Init);
            return dm;
        }

        [Fact]
        public void DeviceSyncCreatesTheConfigurationsOfTheStandInTuner()
        {
            var dm = Synced();
            var profile = Config.Default();
            var devices = new DeviceCollection();
            // Fills devices with those that have configurations in Config.Manager and the profile,
            // and exactly one is expected.
            dm.GetDevicesWithConfigurations(devices, Config.Manager, profile);
            var device = (IDevice)Assert.Single(devices);
            Assert.Equal("TaldeVel Stand-in (Hybrid)", device.DisplayName);
            Assert.NotNull(Config.Manager.DeviceGet(device.PvrId, typeof(DeviceConfig)));
            var inputs = new List<IInputConfig>();
            // A null filter returns every input config of the profile.
            profile.InputConfigManager.Get(inputs, typeof(InputConfig), null);
            Assert.Contains(inputs, i => i.PvrInputName == "SVideo Input" && i.PvrSourceName == Source + ".1");
            var nested = new List<IInputConfig>(); // a filter made of sub-filters
            // An Or filter holding one And sub-filter on the input name must pick the same
            // configs, in the same order, as filtering the full list by name in memory.
            profile.InputConfigManager.Get(nested, typeof(InputConfig), new InputConfigFilter { Operand = FilterOperand.Or,
                SubFilter = new List<IInputConfigFilter> { new InputConfigFilter { Operand = FilterOperand.And, PvrInputName = "SVideo Input" } } });
            Assert.Equal(inputs.Where(i => i.PvrInputName == "SVideo Input").Select(i => i.Id), nested.Select(i => i.Id));
            var antennas = new List<IAntennaConfig>();
            profile.AntennaConfigManager.Get(antennas, typeof(AntennaConfig), null);
            // Single throws unless there is exactly one DVB-T antenna config.
            var dvbt = antennas.Single(a => a.TunerType == _TunerType.tunerDvbT);
            Assert.NotEqual(0, dvbt.AntennaId);
            Assert.Equal(_AntennaType.Terrestrial, Config.Manager.AntennaGet(dvbt.AntennaId, typeof(Antenna)).Type);
            // A second sync must add no configs, so the antenna count read afresh equals the count
            // before.
            Synced();
            Assert.Equal(antennas.Count, Count(profile)); // a second sync adds nothing
        }

        // Uninstalling a device's driver (the settings page offers it for devices no longer there) or plugging a device changes the
        // device nodes; the window procedure SystemHelper calls then re-syncs the devices and raises DeviceChanged.
        [Fact]
        public void ADeviceChangeSyncsTheDevicesAndRaisesDeviceChanged()
        {
            var dm = Synced();
            var devices = new DeviceCollection();
            dm.GetDevices(devices);
            string pvrId = ((IDevice)Assert.Single(devices)).PvrId;
            IDeviceConfig config = Config.Manager.DeviceGet(pvrId, typeof(DeviceConfig));
            config.State &= ~DeviceState.Connected;   // as a sync leaves it while the tuner is unplugged
            Config.Manager.DeviceUpdate(config);
            var changed = new System.Threading.ManualResetEvent(false);
            // Only Changed notifications set the event, and other kinds are ignored.
            dm.DeviceChanged += (s, e) => { if (e.DeviceChangedType == DeviceChangedType.Changed) changed.Set(); };
            dm.DeviceUninstall(config);
            // The re-sync runs after the message returns, so the test waits up to 15000 ms for
            // DeviceChanged.
            dm.DeviceChangedWndProc(System.IntPtr.Zero, WELTETIX.Misc.Windows.User32.WM_DEVICECHANGE, 7 /* DBT_DEVNODES_CHANGED */, 0);
            Assert.True(changed.WaitOne(15000));
            // The tuner is still present, so the re-sync must set Connected again.
            Assert.Equal(DeviceState.Connected, Config.Manager.DeviceGet(pvrId, typeof(DeviceConfig)).State & DeviceState.Connected);
        }

        /// <summary>
        /// Reads every antenna config of the profile on each call, so it sees what the latest sync
        /// wrote.
        /// </summary>
        static int Count(IConfiguration profile) { var l = new List<IAntennaConfig>(); profile.AntennaConfigManager.Get(l, typeof(AntennaConfig), null); return l.Count; }
    }
}
