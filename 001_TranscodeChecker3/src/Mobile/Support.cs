/*
 * Decides whether a media item can be played unchanged on a given device, and registers that
 * device's compression profile groups with a CompressionProfileManager. Each static checker class
 * reads its identity from shared tables and tests an item's storage flags and stream properties.
 * The instance class forwards every member to its static twin, so the same logic serves both an
 * interface and static calls. HandleProfileRegistration follows one pattern throughout: remove the
 * group when asked, skip when the stored group version is already current, otherwise rebuild. A
 * rebuild creates the group, then its format slots, then registers each profile under a fixed GUID
 * and links it to a slot. CdDVD applies the same pattern to a general CD / DVD group and adds a
 * helper for its many DIVXAVI variants.
 */
using System;

using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Transcode;
using System.Drawing;

namespace WELTETIX.Mobile
{
    /// <summary>
    /// Static checker for the AV 500 group. Flags, version, name and group id are taken from the
    /// shared Device* tables, while the playback rules and profile sizes are defined here.
    /// </summary>
    public class StaticTranscodeCheckerArchosAV500
    {
        public static ProfileFlags ProfileFlags
        {
            get { return DeviceProfileFlags.ArchosAV500; }
        }
        public static Version Version { get { return DeviceCheckerVersion.ArchosAV500; } }
        public static string DisplayName { get { return DeviceNames.ArchosAV500; } }
        public static Guid GroupID { get { return DeviceGroupIDs.ArchosAV500; } }
        /// <summary>
        /// Any media type other than Audio, Video or Image falls through the switch to false.
        /// </summary>
        public static bool IsSupported(MediaTypes mt)
        {
            switch (mt)
            {
                case MediaTypes.Audio:
                case MediaTypes.Video:
                case MediaTypes.Image:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// An item passes only if it is a file without the Absent flag and its streams fit the
        /// rules for its media type. Any media type without a branch below returns false. The item
        /// is reached through its property interfaces by casting.
        /// </summary>
        public static bool IsSupported(IPMediaItem Item)
        {
            IPPropertiesStorage Is = Item as IPPropertiesStorage;
            if (Is.StorageType != StorageTypes.File)
                return false;
            // Any set Absent bit rejects the item, even when its storage type is File.
            if ((Is.StorageFlags & StorageFlags.Absent) != 0)
                return false;
            if (Item.MediaType == MediaTypes.Audio)
            {
                IPPropertiesAudio Ia = Item as IPPropertiesAudio;
                // The channel limit applies only to MPEG1 payload audio: a 6-channel MPEG1 item
                // fails, while a 6-channel WMA_V9 or WAVE item passes.
                if ((Ia.aStreamSubtype == MediaSubType.MPEG1AudioPayload && Ia.aChannels <= 2) ||
                    Ia.aStreamSubtype == MediaSubType.WMA_V9 ||
                    Ia.aStreamSubtype == MediaSubType.WAVE)
                    return true;
            }
            else if (Item.MediaType == MediaTypes.Video)
            {
                IPPropertiesVideo Iv = Item as IPPropertiesVideo;
                // The audio subtype is read through a direct cast, so a video item must also
                // implement IPPropertiesAudio. The check below needs both streams.
                Guid ga = ((IPPropertiesAudio)Item).aStreamSubtype;
                Guid gv = Iv.vStreamSubtype;
                // Passing requires one of the five listed video subtypes, MP3 audio, and a frame
                // no larger than 720x576. For example, 720x480 XVid with MP3 passes, the same
                // video with WMA audio fails, and 1280x720 fails on size.
                if ((gv == MediaSubType.MPEG4_Video || gv == MediaSubType.DivX ||
                    gv == MediaSubType.DivX4 || gv == MediaSubType.DivX5 || gv == MediaSubType.XVid)
                    && ga == MediaSubType.MP3)
                    if (Iv.vWidth <= 720 && Iv.vHeight <= 576)
                        return true;
            }
            else if (Item.MediaType == MediaTypes.Image)
            {
                IPPropertiesImage Ii = Item as IPPropertiesImage;
                // Only these four iCompressionType values are accepted. Every other value returns
                // false.
                if (Ii.iCompressionType == 4L ||
                    Ii.iCompressionType == 5L ||
                    Ii.iCompressionType == 944130375L ||
                    Ii.iCompressionType == 0L
                    )
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A new Version is built on each read and compared with the stored group's version.
        /// Raising it makes the next registration rebuild the group.
        /// </summary>
        public static Version ProfilesVersion { get { return new Version(1, 0, 0, 2); } }
        /// <summary>
        /// Registers, refreshes or removes this device's profile group, depending on flags and on
        /// the version already stored in the manager.
        /// </summary>
        public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            Guid g = GroupID;
            string GroupIDS = g.ToString();
            Version CheckerVersion = ProfilesVersion;
            // Computed once, before the flag test, so that both the unregister path and the
            // refresh path use the same answer.
            bool isRegistered = manager.IsGroupRegistered(GroupIDS);
            // Unregister takes precedence. The group is removed only if present, and the method
            // returns without registering anything.
            if ((flags & HandleProfileRegistrationFlags.Unregister) != 0)
            {
                if (isRegistered)
                    manager.UnregisterGroup(GroupIDS, true);
                return;
            }
            if (isRegistered)
            {
                CompressionProfileGroup cpg = manager.GetGroup(GroupIDS);
                if (cpg.Version >= CheckerVersion)
                    return;
                manager.UnregisterGroup(GroupIDS, true);
            }
            // The group is created first, then three slots (audio "MP3", video "DIVXAVI", image
            // "JPEG"). The Link calls below must repeat these same media kinds and id strings.
            manager.RegisterGroup(GroupIDS, DisplayName, CheckerVersion);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // Literal GUIDs give each profile the same id on every rebuild.
            Guid audio_mp3 = new Guid("2DF41E51-373D-44fe-8724-F412463B3595");
            Guid video_divxavi = new Guid("62C21023-0B67-421e-B26F-5E39696D94C8");
            Guid video_divxavi_wide = new Guid("56AC6A4F-FA17-4ed9-9D4D-6444BB09EFB0");
            Guid image_jpeg = new Guid("CD3731CE-AAF4-499f-B4F1-36FF947B755C");

            // Each profile is registered first and then linked to the slot matching its media kind
            // and id string. The name carries the device prefix "AV 500 ".
            manager.RegisterProfile(
                CompressionHelper.CreateMP3(audio_mp3, "AV 500 " + CompressionHelper.MP3)
            );
            CompressionHelper.Link(manager, audio_mp3, GroupIDS, CompressionHelper.Audio, "MP3");

            // Both DIVXAVI profiles link to the same slot. The 4:3 profile uses 368x272 and the
            // 16:9 one uses 480x272, with the same 768000 value in the same argument position.
            manager.RegisterProfile(
                CompressionHelper.CreateDivXAvi(video_divxavi, "AV 500 " + CompressionHelper.DivXAvi,
                    new AspectRatio(4,3), (double)368, (double)272, null, 0, null, (double)768000, null, 0, 0)
            );
            CompressionHelper.Link(manager, video_divxavi, GroupIDS, CompressionHelper.Video, "DIVXAVI");

            manager.RegisterProfile(
                CompressionHelper.CreateDivXAvi(video_divxavi_wide, "AV 500 " + CompressionHelper.DivXAvi,
                    new AspectRatio(16, 9), (double)480, (double)272, null, 0, null, (double)768000, null, 0, 0)
            );
            CompressionHelper.Link(manager, video_divxavi_wide, GroupIDS, CompressionHelper.Video, "DIVXAVI");

            // The sizes ascend from 480x272 to its double, 960x544, which matches the 960 and 544
            // passed alongside. The list ends with int.MaxValue in both dimensions.
            object[] res = new object[] {
				new Size(480, 272),
				new Size(960, 544),
				new Size(int.MaxValue, int.MaxValue)
			};
            manager.RegisterProfile(
                CompressionHelper.CreateJPEG(image_jpeg, "AV 500 " + CompressionHelper.JPEG, (double)960, (double)544, res)
            );
            CompressionHelper.Link(manager, image_jpeg, GroupIDS, CompressionHelper.Image, "JPEG");
        }
    }

    /// <summary>
    /// A stateless instance adapter that satisfies IDeviceTranscodeCheck and
    /// IProfileRegistrationHandler by forwarding each member to
    /// StaticTranscodeCheckerArchosAV700TV. Any number of instances therefore behave identically.
    /// </summary>
    public class TranscodeCheckerArchosAV700TV : IDeviceTranscodeCheck, IProfileRegistrationHandler
    {
        public ProfileFlags ProfileFlags
        {
            get { return StaticTranscodeCheckerArchosAV700TV.ProfileFlags; }
        }
        public Version Version { get { return StaticTranscodeCheckerArchosAV700TV.Version; } }
        public string DisplayName { get { return StaticTranscodeCheckerArchosAV700TV.DisplayName; } }
        public Guid GroupID { get { return StaticTranscodeCheckerArchosAV700TV.GroupID; } }
        public bool IsSupported(MediaTypes mt)
        {
            return StaticTranscodeCheckerArchosAV700TV.IsSupported(mt);
        }
        public bool IsSupported(IPMediaItem Item)
        {
            return StaticTranscodeCheckerArchosAV700TV.IsSupported(Item);
        }
        public Version ProfilesVersion { get { return StaticTranscodeCheckerArchosAV700TV.ProfilesVersion; } }
        public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            StaticTranscodeCheckerArchosAV700TV.HandleProfileRegistration(manager, flags);
        }
    }
    /// <summary>
    /// Static checker for the AV 700 TV group. Its item rules repeat the AV 500 class line for
    /// line, so a change to one is not reflected in the other. Only the identity tables, profile
    /// GUIDs, name prefix and sizes differ.
    /// </summary>
    public class StaticTranscodeCheckerArchosAV700TV
    {
        public static ProfileFlags ProfileFlags
        {
            get { return DeviceProfileFlags.ArchosAV700TV; }
        }
        public static Version Version { get { return DeviceCheckerVersion.ArchosAV700TV; } }
        public static string DisplayName { get { return DeviceNames.ArchosAV700TV; } }
        public static Guid GroupID { get { return DeviceGroupIDs.ArchosAV700TV; } }
        public static bool IsSupported(MediaTypes mt)
        {
            switch (mt)
            {
                case MediaTypes.Audio:
                case MediaTypes.Video:
                case MediaTypes.Image:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Same rules as the AV 500 check: a file that is not Absent, then per-type stream tests,
        /// with the video cap at 720x576.
        /// </summary>
        public static bool IsSupported(IPMediaItem Item)
        {
            IPPropertiesStorage Is = Item as IPPropertiesStorage;
            if (Is.StorageType != StorageTypes.File)
                return false;
            if ((Is.StorageFlags & StorageFlags.Absent) != 0)
                return false;
            if (Item.MediaType == MediaTypes.Audio)
            {
                IPPropertiesAudio Ia = Item as IPPropertiesAudio;
                if ((Ia.aStreamSubtype == MediaSubType.MPEG1AudioPayload && Ia.aChannels <= 2) ||
                    Ia.aStreamSubtype == MediaSubType.WMA_V9 ||
                    Ia.aStreamSubtype == MediaSubType.WAVE)
                    return true;
            }
            else if (Item.MediaType == MediaTypes.Video)
            {
                IPPropertiesVideo Iv = Item as IPPropertiesVideo;
                // Direct cast: video items must also expose IPPropertiesAudio so that the MP3
                // audio requirement can be tested.
                Guid ga = ((IPPropertiesAudio)Item).aStreamSubtype;
                Guid gv = Iv.vStreamSubtype;
                if ((gv == MediaSubType.MPEG4_Video || gv == MediaSubType.DivX ||
                    gv == MediaSubType.DivX4 || gv == MediaSubType.DivX5 || gv == MediaSubType.XVid)
                    && ga == MediaSubType.MP3)
                    if (Iv.vWidth <= 720 && Iv.vHeight <= 576)
                        return true;
            }
            else if (Item.MediaType == MediaTypes.Image)
            {
                IPPropertiesImage Ii = Item as IPPropertiesImage;
                if (Ii.iCompressionType == 4L ||
                    Ii.iCompressionType == 5L ||
                    Ii.iCompressionType == 944130375L ||
                    Ii.iCompressionType == 0L
                    )
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Compared against the stored group version. Because it is kept separate from the AV 500
        /// value, the two groups can be refreshed independently.
        /// </summary>
        public static Version ProfilesVersion { get { return new Version(1, 0, 0, 2); } }
        /// <summary>
        /// Same remove, skip-if-current, rebuild sequence as the AV 500 handler, applied to this
        /// class's GroupID.
        /// </summary>
        public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            Guid g = GroupID;
            string GroupIDS = g.ToString();
            Version CheckerVersion = ProfilesVersion;
            bool isRegistered = manager.IsGroupRegistered(GroupIDS);
            if ((flags & HandleProfileRegistrationFlags.Unregister) != 0)
            {
                if (isRegistered)
                    manager.UnregisterGroup(GroupIDS, true);
                return;
            }
            if (isRegistered)
            {
                CompressionProfileGroup cpg = manager.GetGroup(GroupIDS);
                // A stored version equal to or newer than ProfilesVersion stops here. An older one
                // is removed before the rebuild.
                if (cpg.Version >= CheckerVersion)
                    return;
                manager.UnregisterGroup(GroupIDS, true);
            }
            manager.RegisterGroup(GroupIDS, DisplayName, CheckerVersion);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // Distinct literal GUIDs keep these profiles apart from the AV 500 ones, even though
            // the slot names match.
            Guid audio_mp3 = new Guid("A08B59A6-BF2B-4970-A7AA-7A53A2A89377");
            Guid video_divxavi = new Guid("43764480-CDF1-4bd9-AB54-E112842CC166");
            Guid video_divxavi_wide = new Guid("39CB1318-809E-41f7-9066-FF9A2EDDD812");
            Guid image_jpeg = new Guid("F77D3154-C2F4-485c-9225-F875805B5FDD");

            manager.RegisterProfile(
                CompressionHelper.CreateMP3(audio_mp3, "AV 700 TV " + CompressionHelper.MP3)
            );
            CompressionHelper.Link(manager, audio_mp3, GroupIDS, CompressionHelper.Audio, "MP3");

            // 4:3 at 320x240 and 16:9 at 480x240. Both pass 768000 and link to the single
            // "DIVXAVI" slot.
            manager.RegisterProfile(
                CompressionHelper.CreateDivXAvi(video_divxavi, "AV 700 TV " + CompressionHelper.DivXAvi,
                    new AspectRatio(4, 3), (double)320, (double)240, null, 0, null, (double)768000, null, 0, 0)
            );
            CompressionHelper.Link(manager, video_divxavi, GroupIDS, CompressionHelper.Video, "DIVXAVI");

            manager.RegisterProfile(
                CompressionHelper.CreateDivXAvi(video_divxavi_wide, "AV 700 TV " + CompressionHelper.DivXAvi,
                    new AspectRatio(16, 9), (double)480, (double)240, null, 0, null, (double)768000, null, 0, 0)
            );
            CompressionHelper.Link(manager, video_divxavi_wide, GroupIDS, CompressionHelper.Video, "DIVXAVI");

            // Steps of 480x234 and 960x468, the latter matching the JPEG dimensions passed below,
            // followed by the int.MaxValue entry.
            object[] res = new object[] {
				new Size(480, 234),
				new Size(960, 468),
				new Size(int.MaxValue, int.MaxValue)
			};
            manager.RegisterProfile(
                CompressionHelper.CreateJPEG(image_jpeg, "AV 700 TV " + CompressionHelper.JPEG, (double)960, (double)468, res)
            );
            CompressionHelper.Link(manager, image_jpeg, GroupIDS, CompressionHelper.Image, "JPEG");
        }
    }

    /// <summary>
    /// A registration handler for the CD / DVD group only. It has no IsSupported checks, and its
    /// version is held in an instance field.
    /// </summary>
    public class CdDVD : IProfileRegistrationHandler
    {
        /// <summary>
        /// Read only through ProfilesVersion. Raising it forces the next registration to rebuild
        /// the CD / DVD group.
        /// </summary>
        private Version m_ProfileVersion = new Version(1, 0, 0, 2);
        public Version ProfilesVersion { get { return m_ProfileVersion; } }
        public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            // The group id is the string GroupIDs.CD_DVD, not a Guid turned into text as in the
            // device classes.
            string GroupIDS = GroupIDs.CD_DVD;
            Version CheckerVersion = ProfilesVersion;
            bool isRegistered = manager.IsGroupRegistered(GroupIDS);
            if ((flags & HandleProfileRegistrationFlags.Unregister) != 0)
            {
                if (isRegistered)
                    manager.UnregisterGroup(GroupIDS, true);
                return;
            }
            if (isRegistered)
            {
                CompressionProfileGroup cpg = manager.GetGroup(GroupIDS);
                if (cpg.Version >= CheckerVersion)
                    return;
                manager.UnregisterGroup(GroupIDS, true);
            }
            // Ten slots in total: one audio, eight video and one image. Each id string must match
            // a later Link or RegisterDivX profileId.
            manager.RegisterGroup(GroupIDS, "CD / DVD", CheckerVersion);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "VCD", "VCD");
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "SVCD", "SVCD");
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DVD", "DVD");
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DVDLP", "DVD Long Play");
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI_HOME_THEATER", CompressionHelper.DivXAviHomeTheater);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI_PORTABLE", CompressionHelper.DivXAviPortable);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Video, "DIVXAVI_HANDHELD", CompressionHelper.DivXAviHandheld);
            CompressionHelper.RegisterGroup(manager, GroupIDS, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // Fourteen fixed profile ids. Each of the four DIVXAVI slots receives a 4:3 and a 16:9
            // profile.
            Guid audio_mp3 = new Guid("74691DE5-650E-413a-8E46-1CE8844198C3");
            Guid video_cd_vcd = new Guid("D2257593-BD2E-4905-AC2E-988B5DA807E5");
            Guid video_cd_svcd = new Guid("110DAF48-A8E5-4bda-95FB-FDDD0E8D88EE");
            Guid video_dvd = new Guid("FD7CED18-D72C-4c4f-8FA4-BC8647128358");
            Guid video_dvd_lp = new Guid("BE0805EF-FAC5-4639-A7E6-D0A5ED3E81E2");
            Guid image_jpeg = new Guid("0067BDF9-CCD9-4057-B8F1-412DE6CF3430");
            Guid video_divxavi = new Guid("D8196382-7C22-4a24-A53D-F26A31BEE583");
            Guid video_divxavi_wide = new Guid("1A064F01-3A4C-446a-960A-DF7C030691F6");
            Guid video_divxavi_ht = new Guid("CAEA6811-DFBA-4e54-B150-9A1D111108CC");
            Guid video_divxavi_ht_wide = new Guid("186B9919-F4AA-434d-9F51-1A4E2A0EB548");
            Guid video_divxavi_p = new Guid("C33928DC-1BB1-4188-A9AD-90A3F5E92B5E");
            Guid video_divxavi_p_wide = new Guid("FB96A632-D2DE-4a69-89CE-75BD6DED9007");
            Guid video_divxavi_h = new Guid("CBC64195-02CF-4cb8-933D-06B0C0393FE4");
            Guid video_divxavi_h_wide = new Guid("7702AA78-A090-46da-92C0-7CF4829D7182");

            // No device prefix here: the profile names are the plain format names.
            manager.RegisterProfile(
                CompressionHelper.CreateMP3(audio_mp3, CompressionHelper.MP3)
            );
            CompressionHelper.Link(manager, audio_mp3, GroupIDS, CompressionHelper.Audio, "MP3");


            manager.RegisterProfile(
                CompressionHelper.CreateVCD(video_cd_vcd, "VCD")
            );
            CompressionHelper.Link(manager, video_cd_vcd, GroupIDS, CompressionHelper.Video, "VCD");


            manager.RegisterProfile(
                CompressionHelper.CreateSVCD(video_cd_svcd, "SVCD")
            );
            CompressionHelper.Link(manager, video_cd_svcd, GroupIDS, CompressionHelper.Video, "SVCD");

            // DVD Long Play is registered before DVD. Each links to its own slot, so the order
            // does not change what either slot holds.
            manager.RegisterProfile(
                CompressionHelper.CreateDVDLP(video_dvd_lp, "DVD Long Play")
            );
            CompressionHelper.Link(manager, video_dvd_lp, GroupIDS, CompressionHelper.Video, "DVDLP");

            manager.RegisterProfile(
                CompressionHelper.CreateDVD(video_dvd, "DVD")
            );
            CompressionHelper.Link(manager, video_dvd, GroupIDS, CompressionHelper.Video, "DVD");

            // Each line registers and links one profile. Sizes run from 512x384 and 624x352 for
            // DIVXAVI down to 176x144 and 176x100 for handheld, with vBitRate, aSampleRate and
            // aBitRate falling per tier: 4000000/48000/256000 for home theater,
            // 128000/24000/128000 for handheld.
            RegisterDivX(manager, video_divxavi, "DivX® AVI", "DIVXAVI", GroupIDS, AspectRatio.R4_3, 512, 384, 1024000, 48000, 256000);
            RegisterDivX(manager, video_divxavi_wide, "DivX® AVI", "DIVXAVI", GroupIDS, AspectRatio.R16_9, 624, 352, 1024000, 48000, 256000);
            RegisterDivX(manager, video_divxavi_ht, "DivX® AVI Home Theater", "DIVXAVI_HOME_THEATER", GroupIDS, AspectRatio.R4_3, 720, 576, 4000000, 48000, 256000);
            RegisterDivX(manager, video_divxavi_ht_wide, "DivX® AVI Home Theater", "DIVXAVI_HOME_THEATER", GroupIDS, AspectRatio.R16_9, 720, 408, 4000000, 48000, 256000);
            RegisterDivX(manager, video_divxavi_p, "DivX® AVI Portable", "DIVXAVI_PORTABLE", GroupIDS, AspectRatio.R4_3, 352, 264, 768000, 44100, 192000);
            RegisterDivX(manager, video_divxavi_p_wide, "DivX® AVI Portable", "DIVXAVI_PORTABLE", GroupIDS, AspectRatio.R16_9, 352, 200, 768000, 44100, 192000);
            RegisterDivX(manager, video_divxavi_h, "DivX® AVI Handheld", "DIVXAVI_HANDHELD", GroupIDS, AspectRatio.R4_3, 176, 144, 128000, 24000, 128000);
            RegisterDivX(manager, video_divxavi_h_wide, "DivX® AVI Handheld", "DIVXAVI_HANDHELD", GroupIDS, AspectRatio.R16_9, 176, 100, 128000, 24000, 128000);

            // A single unbounded size, with int.MaxValue also passed as the JPEG dimensions, so
            // this profile sets no finite size.
            object[] res = new object[] {
				new Size(int.MaxValue, int.MaxValue)
			};
            manager.RegisterProfile(
                CompressionHelper.CreateJPEG(image_jpeg, CompressionHelper.JPEG, (double)int.MaxValue, (double)int.MaxValue, res)
            );
            CompressionHelper.Link(manager, image_jpeg, GroupIDS, CompressionHelper.Image, "JPEG");
        }
        /// <summary>
        /// Registers one DIVXAVI-style profile and links it to profileId in groupID. The int sizes
        /// and rates go straight into CreateDivXAvi.
        /// </summary>
        private static void RegisterDivX(CompressionProfileManager mgr, Guid id, string name, string profileId, string groupID,
            AspectRatio ar, int w, int h, int vBitRate, int aSampleRate, int aBitRate)
        {
            // vf is 15 only when both w <= 176 and h <= 144, which is true of the two handheld
            // calls (176x144 and 176x100). Every other call passes 0.
            int vf = (w <= 176 && h <= 144) ? 15 : 0;
            mgr.RegisterProfile(
                CompressionHelper.CreateDivXAvi(id, name, ar, w, h, null, vf, null, vBitRate, null, aSampleRate, aBitRate)
            );
            CompressionHelper.Link(mgr, id, groupID, CompressionHelper.Video, profileId);
        }
    }


}
