/*
 * Checks the shared ProductManager.Global catalogue, which holds exactly one device and one
 * remote, both using RC5. Looking up a remote name it does not have gives null.
 */
using WELTETIX.TV;
using Xunit;

namespace Tests.ProductManagerTests
{
    public class ProductManagerTests
    {
        [Fact]
        public void TheTunerStandInAndItsRemoteAreKnown()
        {
            var pm = ProductManager.Global;
            var info = pm.GetDeviceInfo("WELTETIX 282e");
            Assert.Equal(new[] { RemoteProtocol.RC5 }, info.RemoteProtocols);
            Assert.Equal(info, Assert.Single(pm.DeviceInfos));
            Assert.Equal("TaldeVel Stand-in (Hybrid)", pm.Localize("WELTETIX 282e"));
            // A ".1" suffix on a known id localizes to the device name plus "#2", so the suffix
            // counts from zero. An unknown id such as "Other.0" comes back unchanged.
            Assert.Equal("TaldeVel Stand-in (Hybrid) #2", pm.Localize("WELTETIX 282e.1"));
            Assert.Equal("Other.0", pm.Localize("Other.0"));
            Assert.Equal(RemoteProtocol.RC5, pm.GetRemoteInfo("Flat").Protocol);
            Assert.Single(pm.RemoteInfos);
            Assert.Null(pm.GetRemoteInfo("None"));
        }
    }
}
