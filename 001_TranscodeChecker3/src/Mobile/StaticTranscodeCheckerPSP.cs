/*
 * Describes a handheld device whose video is handled as MPEG-4 in an mp4 container, using the same
 * static property and IsSupported pattern as the other device checkers. IsSupported accepts
 * native-subtype video, or generic MPEG-4 video whose FOURCC and exact frame size match.
 * HandleProfileRegistration registers the group with two video sub-groups and makes MPEG4 the
 * default. It builds both video profiles through the private CreateMPEG4, which fixes codec,
 * bitrate, frame rate, size and audio settings. A 4:3 profile is linked into both video
 * sub-groups, while the 16:9 one goes only into MPEG4.
 */
using System;
using System.Drawing;

using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
    public class StaticTranscodeCheckerPSP
    {
		// public methods

		public static ProfileFlags ProfileFlags
		{
			get { return DeviceProfileFlags.SonyPSP; }
		}

		public static Version Version
		{
			get { return DeviceCheckerVersion.SonyPSP; }
		}

		public static string DisplayName
		{
			get { return DeviceNames.SonyPSP; }
		}

		public static Guid GroupID
		{
			get { return DeviceGroupIDs.SonyPSP; }
		}

		/// <summary>
		/// Accepts Audio, Video and Image; any other media type returns false.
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
			IPPropertiesStorage storage = Item as IPPropertiesStorage;
			// Non-Deterministic or offline storage rejects the item before its properties are
			// read.
			if (storage.StorageType != StorageTypes.Deterministic)
				return false;
			if ((storage.StorageFlags & StorageFlags.IsOffline) != 0)
				return false;
            if (Item.MediaType == MediaTypes.Audio)
            {
                IPPropertiesAudio pAudio = Item as IPPropertiesAudio;

                // Only MPEG-1 audio payload counts as playable audio.
                if (pAudio.aStreamSubtype == MediaSubType.MPEG1AudioPayload)
                    return true;
            }
			else if (Item.MediaType == MediaTypes.Video)
            {
                IPPropertiesVideo pVideo = Item as IPPropertiesVideo;
                Guid subtype = pVideo.vStreamSubtype;

                // A video stream already in the subtype that CreateMPEG4 produces is accepted
                // without any size check.
                if (subtype == MediaSubType.TBONE_MPEG4_PSP_SP) // native PSP mp4s
                    return true;

                // Generic MPEG-4 video also needs the FOURCC string from vCompressionType to equal
                // the literal, plus an exact frame of 320x240 or 368x208. These are the two sizes
                // the video profiles below produce, so a file at 352x240 fails.
                if (subtype == MediaSubType.MPEG4_Video && // most other MPEG4 files (based on FOURCC & size)
                    DirectShowHelper.GetFCC(pVideo.vCompressionType) == "4GPM" &&
                    ((pVideo.vWidth == 320 && pVideo.vHeight == 240) || (pVideo.vWidth == 368 && pVideo.vHeight == 208)))
                    return true;
            }
			else if (Item.MediaType == MediaTypes.Image)
			{
				IPPropertiesImage pImage = Item as IPPropertiesImage;
				// Image support uses the same fixed compression codes as the other device
				// checkers.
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
            get { return new Version(1, 0, 0, 3); }
        }

        public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            string groupId = DeviceGroupIDs.SonyPSP.ToString();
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

            manager.RegisterGroup(groupId, DeviceNames.SonyPSP, version);
            
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
            // Two video sub-groups are registered under different keys, MPEG4 and MPEG4OLDFW, each
            // with its own display name.
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Video, "MPEG4", "MPEG4");
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Video, "MPEG4OLDFW", "MPEG4 (FW 1.5)");
            CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

            // The video sub-group ID is built as the group ID, a dot and the video key. Its MPEG4
            // sub-group is made the default only after both video sub-groups were registered
            // above.
            string videoGroupId = groupId + "." + CompressionHelper.Video;
            manager.SetDefaultProfileGroup(videoGroupId, videoGroupId + ".MPEG4");

            // fixed guids

            Guid UID_MP3 = new Guid(0x4fed221d, 0xf69d, 0x4e26, 0xb1, 0x42, 0x36, 0x13, 0xb7, 0x8a, 0x01, 0xed);
            Guid UID_MPEG4 = new Guid(0x2e25a431, 0xb80f, 0x4f6d, 0x85, 0x8d, 0xfc, 0x16, 0x14, 0x87, 0xf2, 0x37);
            Guid UID_MPEG4_16_9 = new Guid(0xb25a37e7, 0x30d5, 0x48e7, 0x96, 0xba, 0xd6, 0x4f, 0xba, 0x06, 0x46, 0x8d);
            Guid UID_JPEG = new Guid(0x43f71fe8, 0x2b7e, 0x4348, 0x99, 0x2c, 0x34, 0x65, 0xa1, 0xec, 0x48, 0x54);

            // mp3 profile

            manager.RegisterProfile(CompressionHelper.CreateMP3(UID_MP3, "PSP " + CompressionHelper.MP3));
            CompressionHelper.Link(manager, UID_MP3, groupId, CompressionHelper.Audio, "MP3");

            // mpeg4 profile

            manager.RegisterProfile(CreateMPEG4(UID_MPEG4, "PSP MPEG4", new AspectRatio(4.0, 3.0), 320, 240));
            CompressionHelper.Link(manager, UID_MPEG4, groupId, CompressionHelper.Video, "MPEG4");
            // The 4:3 profile is linked into both video sub-groups. The 16:9 profile below is
            // linked only into MPEG4, so MPEG4OLDFW offers just 4:3.
            CompressionHelper.Link(manager, UID_MPEG4, groupId, CompressionHelper.Video, "MPEG4OLDFW");

            // Both video profiles pass the same base name, and CreateMPEG4 appends the ratio to
            // keep their names distinct.
            manager.RegisterProfile(CreateMPEG4(UID_MPEG4_16_9, "PSP MPEG4", new AspectRatio(16.0, 9.0), 368, 208));
            CompressionHelper.Link(manager, UID_MPEG4_16_9, groupId, CompressionHelper.Video, "MPEG4");

            // jpeg profile
            object[] sizes = new object[] { new Size(480, 272), new Size(960, 544), new Size(int.MaxValue, int.MaxValue) };
            manager.RegisterProfile(CompressionHelper.CreateJPEG(UID_JPEG, "PSP " + CompressionHelper.JPEG, 960, 544, sizes));
            CompressionHelper.Link(manager, UID_JPEG, groupId, CompressionHelper.Image, "JPEG");
        }

        /// <summary>
        /// Builds a video profile with fixed codec, bitrate, frame rate and audio settings. Only
        /// the ID, name, aspect ratio and frame size vary between calls.
        /// </summary>
        static CompressionProfile CreateMPEG4(Guid ID, string BaseName, AspectRatio Ratio, double Width, double Height)
        {
            // Appends the ratio's Divident and Divisor to the base name, giving the base name
            // followed by 4:3 or 16:9 for the two calls above.
            string name = string.Format("{0} {1}:{2}", BaseName, Ratio.Divident, Ratio.Divisor);
            // The profile is created for Video with its own version 1.0, and mp4 is passed as its
            // extension.
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video, new Version(1, 0), name, "mp4");

            // video

            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.TBONE_MPEG4_PSP_SP);
            // The current value and the default are set to the same number, 768000.
            profile.Add(CompressionProfile.Param_VBitRate, 768000.0d);
            profile.Add(CompressionProfile.Param_VBitRateDefault, 768000.0d);
            profile.Add(CompressionProfile.Param_VFrameRate, 29.97);
            profile.Add(CompressionProfile.Param_VFrameRateDefault, 29.97);
            profile.Add(CompressionProfile.Param_VAspectRatio, Ratio);
            profile.Add(CompressionProfile.Param_VWidth, Width);
            profile.Add(CompressionProfile.Param_VWidthDefault, Width);
            profile.Add(CompressionProfile.Param_VHeight, Height);
            profile.Add(CompressionProfile.Param_VHeightDefault, Height);
            // The frame-rate list holds a single value, leaving 29.97 as the only rate on offer.
            profile.Add(CompressionProfile.Param_VFrameRateRanges, new object[] { 29.97 });
            // The bitrate range is built from 384000 (128000 × 3), 1280000 and 128000. The 768000
            // default is 384000 plus three steps of 128000.
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { new ParamRange(128000.0d * 3, 1280000.0d, 128000.0d) });
            // The size list holds only the requested size, converted from double to int. For
            // example, 368.0 by 208.0 becomes Size(368, 208).
            profile.Add(CompressionProfile.Param_VSizeRanges, new object[] { new Size((int)Width, (int)Height)}); // otherwise you can only get to 640 sized streams

            // audio

            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG4_Audio);
            // Audio uses MPEG-4 audio at 64000, set as both the current value and the default.
            profile.Add(CompressionProfile.Param_ABitRate, 64000.0d);
            profile.Add(CompressionProfile.Param_ABitRateDefault, 64000.0d);

            return profile;
        }
    }
}
