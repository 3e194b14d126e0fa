/*
 * Tests the process-wide compression profile registry and the device transcode checkers. The tests
 * cover the registry's built-in device groups and its persistence to the settings directory. They
 * check how a clip's size is fitted into a profile's frame. They also check which media items a
 * device checker accepts. Every test shares one registry through ProfileStore. The media tests
 * make their own clips in temporary directories and delete them at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using WELTETIX.BaseMedia;
using WELTETIX.Mobile;
using WELTETIX.Transcode;
using Tests.MediaInfoNET;
using Xunit;

namespace Tests.TranscodeChecker3
{
    // The process-wide profile registry, kept in a directory of the tests' own (as TranscodeServer3 does with SettingsDir).
    public static class ProfileStore
    {
        /// <summary>
        /// A new directory name for each process, so the registry file never carries over from an
        /// earlier run.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "cpm" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static field initializers run before this body, so Dir is already set when the global
        /// instance is created. Because it is a static constructor, the instance is created once,
        /// on the first use of any ProfileStore member.
        /// </summary>
        static ProfileStore() { CompressionProfileManager.CreateGlobalInstance(Dir); }
        public static CompressionProfileManager Manager { get { return CompressionProfileManager.GlobalInstance; } }
        /// <summary>
        /// A profile group id is the device group's Guid followed by ".VIDEO.MPEG4".
        /// </summary>
        public static readonly string PspVideo = DeviceGroupIDs.SonyPSP.ToString() + ".VIDEO.MPEG4";
    }

    public class ProfileTests
    {
        [Fact]
        public void RegistryHoldsTheBuiltInGroupsAndReloadsThem()
        {
            CompressionProfileManager m = ProfileStore.Manager;
            foreach (Guid device in new[] { DeviceGroupIDs.SonyPSP, DeviceGroupIDs.AppleIPod, DeviceGroupIDs.CreativeZenVisionM, DeviceGroupIDs.ArchosAV500, DeviceGroupIDs.ArchosGmini402 })
                Assert.True(m.IsGroupRegistered(device.ToString()), device.ToString());
            Assert.True(m.IsGroupRegistered(GroupIDs.Cellphone));
            Assert.Equal(2, m.GetCompressionProfiles(ProfileStore.PspVideo).Length);

            Guid id = Guid.NewGuid();
            m.RegisterCustomProfile(CompressionHelper.CreateMP3(id, "Test MP3"));
            // Registering a custom profile writes the registry to CompressionProfileManager3.data
            // in the settings directory.
            Assert.True(File.Exists(Path.Combine(ProfileStore.Dir, "CompressionProfileManager3.data")));

            // a second process with the same settings directory (TranscodeServer3) sees the same registry
            var reloaded = (CompressionProfileManager)Activator.CreateInstance(typeof(CompressionProfileManager), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { ProfileStore.Dir }, null);
            // The instance above comes from the manager's non-public constructor, which takes the
            // settings directory; it reads back the custom profile registered through the global
            // instance.
            Assert.Equal("Test MP3", reloaded.GetCompressionProfile(id).DisplayName);
            // The group's profile ids must match in the same order, not just as a set.
            Assert.Equal(m.GetCompressionProfileIDs(ProfileStore.PspVideo), reloaded.GetCompressionProfileIDs(ProfileStore.PspVideo));
        }

        [Fact]
        public void BestFitLetterboxesA16To9ClipOnA4To3Profile()
        {
            var clip = new VideoItem { vWidth = 320, vHeight = 180, vFrameRate = 25 };
            CompressionProfile profile;
            Rectangle src, dst;
            // The old-firmware profile only gives Fit. The whole 320x180 clip is the source. In a
            // 4:3 frame 320 wide (320x240), the picture is placed (240 - 180) / 2 = 30 lines down,
            // leaving equal bars above and below.
            Assert.Equal(ProfileFitQuality.Fit, ProfileStore.Manager.GetBestFitProfile(clip, DeviceGroupIDs.SonyPSP + ".VIDEO.MPEG4OLDFW", out profile, out src, out dst));
            Assert.Equal(new Rectangle(0, 0, 320, 180), src);
            Assert.Equal(new Rectangle(0, 30, 320, 180), dst);

            Assert.Equal(ProfileFitQuality.ExactFit, ProfileStore.Manager.GetBestFitProfile(clip, ProfileStore.PspVideo, out profile, out src, out dst));
            // The current PSP profile fits exactly, and its video width parameter reads back as a
            // double, 368.0.
            Assert.Equal(368.0, profile[CompressionProfile.Param_VWidth]);
        }

        [Fact]
        public void DeviceCheckerAcceptsAndRefuses()
        {
            // Single throws unless exactly one checker has the PSP group id.
            IDeviceTranscodeCheck psp = TranscodeCheckerHelper.GetDeviceTranscodeChecker().Single(c => c.GroupID == DeviceGroupIDs.SonyPSP);
            string dir = Path.Combine(Path.GetTempPath(), "dc" + Guid.NewGuid().ToString("N"));
            // The arguments describe a 1-second 320x240, 25 fps MPEG-4 test pattern, which the PSP
            // checker must accept.
            IPMediaItem native = MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "psp.mp4", "-f lavfi -i testsrc=duration=1:size=320x240:rate=25 -c:v mpeg4"));
            Assert.True(psp.IsSupported(native));
            Assert.False(psp.IsSupported(MediaDetect.CreateMediaItemFromFile(Clips.Video(dir))));
            ((IPPropertiesStorage)native).StorageFlags |= StorageFlags.IsOffline;
            // The same item with the offline flag set is refused, so the offline state outweighs a
            // supported format.
            Assert.False(psp.IsSupported(native));
            Directory.Delete(dir, true);
        }

        // a stereo MP3, what the Archos' own MP3 profile makes, plays on it as it is
        [Fact]
        public void ArchosTakesAStereoMp3()
        {
            string dir = Path.Combine(Path.GetTempPath(), "da" + Guid.NewGuid().ToString("N"));
            IPMediaItem mp3 = MediaDetect.CreateMediaItemFromFile(Clips.Make(dir, "song.mp3", "-f lavfi -i sine=duration=1 -ac 2 -c:a libmp3lame"));
            Assert.True(TranscodeCheckerHelper.GetDeviceTranscodeChecker().Single(c => c.GroupID == DeviceGroupIDs.ArchosAV500).IsSupported(mp3));
            Assert.True(StaticTranscodeCheckerArchosAV700TV.IsSupported(mp3));
            Directory.Delete(dir, true);
        }
    }
}
