/*
 * Describes one handheld device to the transcoding layer. Static properties return the device's
 * flags, checker version, display name and group ID from shared tables. IsSupported decides
 * whether a media item already fits the device, first from its storage properties and then from
 * the audio, video or image properties matching its MediaType. HandleProfileRegistration builds
 * the device's compression profile group in the manager: one MP3, one AVI video and one JPEG
 * profile. It rebuilds the group only when ProfilesVersion is newer than the version already
 * stored.
 */
using System;
using System.Drawing;

using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
    public class StaticTranscodeCheckerArchosGmini402
    {
		// public methods
		public static ProfileFlags ProfileFlags
		{
			get { return DeviceProfileFlags.ArchosGmini402; }
		}
		public static Version Version
		{
			get { return DeviceCheckerVersion.ArchosGmini402; }
		}
		public static string DisplayName
		{
			get { return DeviceNames.ArchosGmini402; }
		}
		public static Guid GroupID
		{
			get { return DeviceGroupIDs.ArchosGmini402; }
		}
		/// <summary>
		/// Only Audio, Video and Image return true; every other MediaTypes value falls out of the
		/// switch to false.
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
			// Items whose storage is not Deterministic, or that carry the IsOffline flag, are
			// rejected before any media property is read.
			IPPropertiesStorage storage = Item as IPPropertiesStorage;
			if (storage.StorageType != StorageTypes.Deterministic)
				return false;
			if ((storage.StorageFlags & StorageFlags.IsOffline) != 0)
				return false;
            // Audio passes only as MPEG-1 audio payload; any other audio subtype falls through to
            // the closing false.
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

                // All three conditions must hold: a listed MPEG-4 family video subtype, MP3 or
                // MPEG-1 audio, and a frame within 720 by 576. For example, 720x576 passes, while
                // 768x576 or 720x578 fails.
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
				// Image compression types are compared with fixed numeric codes, and any other
				// code returns false.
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
            // The stored group version is compared with this value, so it must be raised for
            // changed profiles to replace an already registered group.
            get { return new Version(1, 0, 0, 2); }
        }

        public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            string groupId = DeviceGroupIDs.ArchosGmini402.ToString();
            Version version = ProfilesVersion;

            // With the Unregister flag, the method only removes an existing group and never
            // registers anything, even if no group existed.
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

            manager.RegisterGroup(groupId, DeviceNames.ArchosGmini402, version);
            
            // The sub-group keys MP3, DIVXAVI and JPEG registered here are the same keys the Link
            // calls below use to attach each profile, so the two must change together.
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // fixed guids

            Guid UID_MP3 = new Guid(0x535b3b35, 0x7f6c, 0x4411, 0x95, 0xb7, 0x9a, 0x60, 0x6a, 0x66, 0x8a, 0x46);
            Guid UID_DIVXAVI = new Guid(0x474c6a27, 0x70a9, 0x4e92, 0x95, 0x38, 0x54, 0x60, 0xbd, 0xe1, 0xf0, 0xca);
            Guid UID_JPEG = new Guid(0x122ee20a, 0x80c8, 0x456d, 0x90, 0x91, 0xa5, 0x9f, 0x6e, 0x7f, 0xad, 0x4b);

            // mp3 profile

            manager.RegisterProfile(CompressionHelper.CreateMP3(UID_MP3, "Gmini 402 " + CompressionHelper.MP3));
            CompressionHelper.Link(manager, UID_MP3, groupId, CompressionHelper.Audio, "MP3");

            // divxavi profile
            manager.RegisterProfile(CompressionHelper.CreateDivXAvi(UID_DIVXAVI, "Gmini 402 " + CompressionHelper.DivXAvi,
                new AspectRatio(4.0, 3.0), 220, 176, null, 0, null, 512000, null, 0, 0));
            CompressionHelper.Link(manager, UID_DIVXAVI, groupId, CompressionHelper.Video, "DIVXAVI");

			// jpeg profile
			object[] sizes = new object[] { new Size(220, 176), new Size(440, 352), new Size(int.MaxValue, int.MaxValue) };
            // The JPEG profile gets 440 by 352 as its width and height. Its size list runs
            // 220x176, then 440x352 at double each side, then an int.MaxValue pair.
            manager.RegisterProfile(CompressionHelper.CreateJPEG(UID_JPEG, "Gmini 402 " + CompressionHelper.JPEG, 440, 352, sizes));
            // Each profile is registered with the manager first and only then linked into its
            // sub-group by its fixed ID.
            CompressionHelper.Link(manager, UID_JPEG, groupId, CompressionHelper.Image, "JPEG");
        }
    }
}
