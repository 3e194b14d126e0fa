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
            var info = pm.GetDeviceInfo("TaldeVel Hybrid Stand-in");
            Assert.Equal(new[] { RemoteProtocol.RC5 }, info.RemoteProtocols);
            Assert.Equal(info, Assert.Single(pm.DeviceInfos));
            Assert.Equal("TaldeVel Stand-in (Hybrid)", pm.Localize("TaldeVel Hybrid Stand-in"));
            Assert.Equal("TaldeVel Stand-in (Hybrid) #2", pm.Localize("TaldeVel Hybrid Stand-in.1"));
            Assert.Equal("Other.0", pm.Localize("Other.0"));
            Assert.Equal(RemoteProtocol.RC5, pm.GetRemoteInfo("Flat").Protocol);
            Assert.Single(pm.RemoteInfos);
            Assert.Null(pm.GetRemoteInfo("None"));
        }
    }
}
