/*
 * Checks licensing when the Pixie library refuses everything. LicensingManager.Global is
 * initialized again at the start of each test, and the product must stay unregistered with no
 * feature activated. The second test subscribes to the change events before asking for activation,
 * registration and key entry. That way it shows these calls are accepted but change nothing.
 */
using System.Collections.Generic;
using System.Threading;
using WELTETIX;
using WELTETIX.TV.Licensing;
using Xunit;

namespace Tests.Licensing
{
    // With the refusing Pixie stand-in (loaded as Pixie.dll beside the tests) the product is unregistered and unactivated.
    public class LicensingTests
    {
        static ILicensing Initialized()
        {
            LicensingManager.Global.Initialize(null);
            return LicensingManager.Global;
        }

        [Fact]
        public void InitializesAsUnregisteredUnactivatedProduct()
        {
            Assert.NotEqual((int)Pixie.ResultCodes.ErrorNotInitialized, new Pixie().PixieCommand(Pixie.CMD_CHECKFEATURE, "feature_id=999999", null));
            ILicensing lic = Initialized();
            Assert.False(lic.IsRegistered);
            Assert.Equal("", lic.SerialNumber);
            // Every feature checked here reports NOT_ACTIVATED for both activation and expiry, and
            // DateTime.MinValue as its expiry date.
            foreach (Features f in new[] { Features.MPEG2, Features.DOLBY, Features.DISTANTV, Features.DISTANTV_MOBILE })
            {
                Assert.Equal(ActivationType.NOT_ACTIVATED, lic.GetActivationType(f));
                Assert.Equal(ExpirationType.NOT_ACTIVATED, lic.GetExpirationType(f));
                Assert.Equal(System.DateTime.MinValue, lic.GetExpirationDate(f));
            }
        }

        [Fact]
        public void ActivateRegisterAndKeyEntryAreRefused()
        {
            ILicensing lic = Initialized();
            var changes = new List<string>();
            var activated = new ManualResetEvent(false);
            bool featuresChanged = false;
            lic.FeaturesChanged += delegate { featuresChanged = true; };
            // Property names go into a locked list, and the event is set once CanActivate reads
            // true again after Activate.
            lic.PropertyChanged += (s, e) => { lock (changes) changes.Add(e.PropertyName); if (e.PropertyName == "CanActivate" && lic.CanActivate) activated.Set(); };

            // Activate, Register and EnterActivationKeys all return true even though nothing ends
            // up activated or registered.
            Assert.True(lic.Activate(Features.DISTANTV));
            Assert.True(activated.WaitOne(5000));
            Assert.True(lic.Register(""));
            Assert.True(lic.EnterActivationKeys());
            // The pause leaves time for late events before checking that none of them touched
            // features or registration.
            Thread.Sleep(500);

            Assert.False(featuresChanged);
            lock (changes) Assert.DoesNotContain("IsRegistered", changes);
            Assert.False(lic.IsRegistered);
            Assert.Equal(ExpirationType.NOT_ACTIVATED, lic.GetExpirationType(Features.DISTANTV));
            // H264 was never requested and also stays NOT_ACTIVATED.
            Assert.Equal(ActivationType.NOT_ACTIVATED, lic.GetActivationType(Features.H264));
        }
    }
}
