/*
 * Checks on the default profile how the channel mapper copies a channel scanned on another device
 * onto the profile's tuner, and how the channel checker tells which channels a tuner receives.
 * Both tests call DeviceManagerTests.Synced first. Scanned builds the DVB-T device channels used
 * here and also by the preview and recording tests.
 */
using System.Collections.Generic;
using Interop.TaldeVel;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using Xunit;

namespace Tests.Configuration
{
    [Collection("Tuner")]
    public class ChannelMapperTests
    {
        /// <summary>
        /// Device name of the profile's tuner: a channel scanned on it is available, while the same
        /// channel on "Other Tuner" is not.
        /// </summary>
        internal const string Source = "WELTETIX 282e";

        // A DVB-T service as a scan on the given tuner, on the roof antenna, stores it.
        internal static DeviceChannel Scanned(string name, int serviceId, string device)
        {
            return new DeviceChannel { DisplayName = name, TunerType = _TunerType.tunerDvbT, Frequency = 474000, ServiceId = serviceId, ServiceType = WELTETIX.Misc.Media.ServiceType.DTV,
                Device = device, Antenna = "1;0;0", TeletextCache = "", StreamInfo = "", SignalQuality = 80 };
        }

        [Fact]
        public void AChannelScannedElsewhereIsClonedOntoTheCompatibleTuner()
        {
            Tests.Assistant.DeviceManagerTests.Synced();
            var mapper = Config.Default().ChannelMapper;
            var scanned = new List<IChannelBase> { Scanned("Das Erste", 1, "Other Tuner") };
            // With the flag true, a channel from a foreign device yields nothing. With false it
            // yields one clone on Source in state NotScanned. Passing that clone back with true
            // keeps it on Source.
            Assert.Empty(mapper.SetupDeviceChannels(scanned, true));
            var clone = (IDeviceChannel)Assert.Single(mapper.SetupDeviceChannels(scanned, false));
            Assert.Equal(new object[] { Source, "Das Erste", DeviceChannelState.NotScanned }, new object[] { clone.Device, clone.DisplayName, clone.State });
            Assert.Equal(Source, ((IDeviceChannel)Assert.Single(mapper.SetupDeviceChannels(new List<IChannelBase> { clone }, true))).Device);
        }

        [Fact]
        public void ChannelCheckerKnowsWhichChannelsATunerReceives()
        {
            Tests.Assistant.DeviceManagerTests.Synced();
            var checker = Config.Default().ChannelChecker;
            Assert.True(checker.IsAvailable(Scanned("ZDF", 2, Source), null));
            Assert.False(checker.IsAvailable(Scanned("ZDF", 2, "Other Tuner"), null));
            Assert.Equal(2, checker.GetAvailableDevices(ChannelType.TV));   // the DVB-T and the analog tuner
        }
    }
}
