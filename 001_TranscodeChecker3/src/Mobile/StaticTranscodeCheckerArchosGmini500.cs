/*
 * Describes another handheld device to the transcoding layer, with static properties drawn from
 * shared tables and the same storage, audio, video and image checks in IsSupported.
 * HandleProfileRegistration compares the stored group version with ProfilesVersion. When the
 * stored version is older or absent, it registers the group with three sub-groups and four
 * profiles: MP3, two AVI video profiles (4:3 and 16:9) that share one sub-group, and JPEG. The
 * Unregister flag only removes the group.
 */
using System;
using System.Drawing;

using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
    public class StaticTranscodeCheckerArchosGmini500
    {
		// public methods
		public static ProfileFlags ProfileFlags
		{
			get { return DeviceProfileFlags.ArchosGmini500; }
		}
		public static Version Version
		{
			get { return DeviceCheckerVersion.ArchosGmini500; }
		}
		public static string DisplayName
		{
			get { return DeviceNames.ArchosGmini500; }
		}
		public static Guid GroupID
		{
			get { return DeviceGroupIDs.ArchosGmini500; }
		}
		/// <summary>
		/// Audio, Video and Image are accepted, and any other media type returns false.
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
        public static bool IsSupported(IPMediaItem Item)
        {
			// Storage that is not Deterministic, or is marked offline, fails before media
			// properties are examined.
			IPPropertiesStorage storage = Item as IPPropertiesStorage;
			if (storage.StorageType != StorageTypes.Deterministic)
				return false;
			if ((storage.StorageFlags & StorageFlags.IsOffline) != 0)
				return false;
            // Audio must be MPEG-1 audio payload; other audio subtypes reach the final false.
            if (Item.MediaType == MediaTypes.Audio)
            {
                IPPropertiesAudio pAudio = Item as IPPropertiesAudio;

                if (pAudio.aStreamSubtype == MediaSubType.MPEG1AudioPayload)
                    return true;
            }
			else if (Item.MediaType == MediaTypes.Video)
			{
				IPPropertiesVideo pVideo = Item as IPPropertiesVideo;
				IPPropertiesAudio pAudio = Item as IPPropertiesAudio;
				Guid aSubtype = pAudio.aStreamSubtype;
				Guid vSubtype = pVideo.vStreamSubtype;

                // Video must have a listed MPEG-4 family subtype, MP3 or MPEG-1 audio, and width
                // and height no larger than 720 and 576. For example, 640x480 passes and 800x600
                // does not.
                if (
                   (vSubtype == MediaSubType.MPEG4_Video || vSubtype == MediaSubType.DivX || vSubtype == MediaSubType.DivX4 || vSubtype == MediaSubType.DivX5 || vSubtype == MediaSubType.XVid) &&
                   (aSubtype == MediaSubType.MP3 || aSubtype == MediaSubType.MPEG1AudioPayload) &&
                   (pVideo.vWidth <= 720 && pVideo.vHeight <= 576))
				{
					return true;
				}
			}
			else if (Item.MediaType == MediaTypes.Image)
			{
				IPPropertiesImage pImage = Item as IPPropertiesImage;
				// Only the fixed image compression codes listed here return true.
				if (pImage.iCompressionType == 4 || pImage.iCompressionType == 5 || // JPEG types
				   pImage.iCompressionType == 944130375 || pImage.iCompressionType == 0)
				{
					return true;
				}
			}
			return false;
        }

        public static Version ProfilesVersion
        {
            // This value is stored with the group and compared on each later call, so changes to
            // the profiles below need a higher version to take effect.
            get { return new Version(1, 0, 0, 2); }
        }

        public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            string groupId = DeviceGroupIDs.ArchosGmini500.ToString();
            Version version = ProfilesVersion;

            bool registered = manager.IsGroupRegistered(groupId);
            if ((flags & HandleProfileRegistrationFlags.Unregister) != 0)
            {
                if (registered)
                    manager.UnregisterGroup(groupId, true);
                return;
            }

            if (registered)
            {
                CompressionProfileGroup group = manager.GetGroup(groupId);
                if (group.Version >= version)
                    return; // do not register because already up-to-date
                manager.UnregisterGroup(groupId, true);
            }

            manager.RegisterGroup(groupId, DeviceNames.ArchosGmini500, version);
            
            // These sub-group keys must match the keys given to Link further down.
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // fixed guids

            Guid UID_MP3 = new Guid(0xe8fe0428, 0xd6de, 0x4665, 0x8e, 0x5d, 0x0e, 0xc0, 0x70, 0x22, 0xf1, 0x4e);
            Guid UID_DIVXAVI_4_3 = new Guid(0xcf56923a, 0xd8e0, 0x4add, 0x94, 0xb8, 0xf0, 0x81, 0x7d, 0xf2, 0xb7, 0x2c);
            Guid UID_DIVXAVI_16_9 = new Guid(0x6189161f, 0xd003, 0x460e, 0x80, 0x57, 0xef, 0xa1, 0x2b, 0x1c, 0x7c, 0x75);
            Guid UID_JPEG = new Guid(0x6f03359c, 0xd57f, 0x4525, 0x87, 0x03, 0x2c, 0x54, 0x54, 0xde, 0xfe, 0x74);

            // mp3 profile

            manager.RegisterProfile(CompressionHelper.CreateMP3(UID_MP3, "Gmini 500 " + CompressionHelper.MP3));
            CompressionHelper.Link(manager, UID_MP3, groupId, CompressionHelper.Audio, "MP3");

            // divxavi profile
            manager.RegisterProfile(CompressionHelper.CreateDivXAvi(UID_DIVXAVI_4_3, "Gmini 500 " + CompressionHelper.DivXAvi,
                new AspectRatio(4.0, 3.0), 368, 272, null, 0, null, 0xbb800, null, 0, 0));
            // Both aspect-ratio profiles link into the same DIVXAVI sub-group. They share a
            // display name and differ by ID, ratio and width: 368 for 4:3 and 480 for 16:9, both
            // at height 272. Each passes the same bitrate literal.
            CompressionHelper.Link(manager, UID_DIVXAVI_4_3, groupId, CompressionHelper.Video, "DIVXAVI");

            manager.RegisterProfile(CompressionHelper.CreateDivXAvi(UID_DIVXAVI_16_9, "Gmini 500 " + CompressionHelper.DivXAvi,
                new AspectRatio(16.0, 9.0), 480, 272, null, 0, null, 0xbb800, null, 0, 0));
            CompressionHelper.Link(manager, UID_DIVXAVI_16_9, groupId, CompressionHelper.Video, "DIVXAVI");

			// jpeg profile
			object[] sizes = new object[] { new Size(480, 272), new Size(960, 544), new Size(int.MaxValue, int.MaxValue) };
            // The JPEG width and height of 960 by 544 are double the first list entry of 480 by
            // 272. The list ends with an int.MaxValue pair.
            manager.RegisterProfile(CompressionHelper.CreateJPEG(UID_JPEG, "Gmini 500 " + CompressionHelper.JPEG, 960, 544, sizes));
            CompressionHelper.Link(manager, UID_JPEG, groupId, CompressionHelper.Image, "JPEG");
        }
    }
}
