/*
 * Answers whether a media item can be used on a device directly, and registers compression
 * profiles for that device. Each TranscodeChecker class forwards all of its interface members to a
 * matching static class, which holds the logic. StaticTranscodeCheckerCreativeZenVision accepts
 * audio, video and image items from local, accessible files whose codecs, sizes or compression
 * types match fixed lists. Its HandleProfileRegistration rebuilds a GUID-keyed group with MP3,
 * video and JPEG sub-groups whenever the stored version is older. Profiles come from
 * CompressionHelper builders and are linked into their sub-groups after they are registered.
 */
using System;
using System.Drawing;

using WELTETIX.BaseMedia;
using WELTETIX.Transcode;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
	/// <summary>
	/// A stateless wrapper; every member returns the result of the matching static member.
	/// </summary>
	public class TranscodeCheckerCreativeZenVision : IDeviceTranscodeCheck, IProfileRegistrationHandler
	{
		#region IDeviceTranscodeCheck Members

		public ProfileFlags ProfileFlags
		{
			get { return StaticTranscodeCheckerCreativeZenVision.ProfileFlags; }
		}

		public Version Version
		{
			get { return StaticTranscodeCheckerCreativeZenVision.Version; }
		}

		public string DisplayName
		{
			get { return StaticTranscodeCheckerCreativeZenVision.DisplayName; }
		}

		public Guid GroupID
		{
			get { return StaticTranscodeCheckerCreativeZenVision.GroupID; }
		}

		public bool IsSupported(MediaTypes mt)
		{
			return StaticTranscodeCheckerCreativeZenVision.IsSupported(mt);
		}

		public bool IsSupported(IPMediaItem Item)
		{
			return StaticTranscodeCheckerCreativeZenVision.IsSupported(Item);
		}

		#endregion

		#region IProfileRegistrationHandler Members

		public Version ProfilesVersion
		{
			get {return StaticTranscodeCheckerCreativeZenVision.ProfilesVersion; }
		}

		public void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			StaticTranscodeCheckerCreativeZenVision.HandleProfileRegistration(manager,flags);
		}

		#endregion
	}
	/// <summary>
	/// Use this for static evaluations, such as those made in Winutilpack.
	/// </summary>
	public class StaticTranscodeCheckerCreativeZenVision
	{
		public static ProfileFlags ProfileFlags
		{
			get	{return DeviceProfileFlags.CreativeZenVision;	}
		}

		public static Version	Version
		{
			get { return DeviceCheckerVersion.CreativeZenVision	;	}
		}

		public static string DisplayName
		{
			get	{ return DeviceNames.CreativeZenVision; }
		}

		public static Guid GroupID
		{
			get	{ return DeviceGroupIDs.CreativeZenVision; }
		}

		public static bool IsSupported(MediaTypes mt)
		{
			switch(mt)
			{
				// Audio, video and image return true; every other media type falls through to
				// false.
				case MediaTypes.AUDIO:	case MediaTypes.VIDEO:	case MediaTypes.IMAGE: return true;
			}

			return false;
		}

		public static bool IsSupported(IPMediaItem Item)
		{
			// The storage checks come first, so a non-file or inaccessible item fails before its
			// media type is examined.
			IPPropertiesStorage PS = Item as IPPropertiesStorage;
			
			// Is there a local file?
			if(PS.StorageType != StorageTypes.FILE)
				return false;

			// Is the file accessible?
			if((PS.StorageFlags & StorageFlags.FILE_INACCESSIBLE) != 0)
				return false;

			// Is the media type correct?
			if(Item.MediaType == MediaTypes.AUDIO)
			{
				IPPropertiesAudio PA = Item as IPPropertiesAudio;
				
				// Audio passes only with the MPEG1 audio payload subtype; any other audio subtype
				// returns false.
				if(PA.aStreamSubtype == MediaSubType.MPEG1AudioPayload)
					return true;
			}
			else if(Item.MediaType == MediaTypes.VIDEO)
			{
				IPPropertiesVideo PV = Item as IPPropertiesVideo;
				// The audio subtype is read through the IPPropertiesAudio view of the same video
				// item, so a video qualifies only when both of its streams match.
				Guid aCodec = (Item as IPPropertiesAudio).aStreamSubtype;
				Guid vCodec = PV.vStreamSubtype;

				// All three conditions must hold: a listed video codec, MP3 or MPEG1 payload
				// audio, and a frame no larger than 720x576 in each dimension. For example,
				// 640x480 passes, while 1280x720 fails on width.
				if
				(
					(vCodec == MediaSubType.MPEG4_Video || vCodec == MediaSubType.DivX || vCodec == MediaSubType.DivX4 || vCodec == MediaSubType.DivX5 || vCodec == MediaSubType.XVid) &&
					(aCodec == MediaSubType.MP3 || aCodec == MediaSubType.MPEG1AudioPayload) &&
					(PV.vWidth <= 720 && PV.vHeight <= 576)
				)
					return true;
			}
			else if(Item.MediaType == MediaTypes.IMAGE)
			{
				IPPropertiesImage PI = Item as IPPropertiesImage;

				// Images pass only for the four listed compression-type values, one of which is 0.
				if( PI.iCompressionType == 4L || PI.iCompressionType == 5L ||
					PI.iCompressionType == 944130375L || PI.iCompressionType == 0)
					return true;
			}

			return false;
		}

		public static Version ProfilesVersion
		{
			// Raising this version forces the group to be rebuilt the next time
			// HandleProfileRegistration runs without the Unregister flag.
			get { return	new Version(1,0,0,2); }
		}

		public static void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			// The group is keyed by the GroupID string, so registration, lookup and removal all
			// use the same key.
			string			sID					= GroupID.ToString();
			Version			ProfilesVersion		= StaticTranscodeCheckerCreativeZenVision.ProfilesVersion;
			bool			bRegistered			= manager.IsGroupRegistered(sID);

			if((flags&HandleProfileRegistrationFlags.Unregister) != 0)
			{
				if(bRegistered)
					manager.UnregisterGroup(sID,true);

				return;
			}
			else
			{
				CompressionProfileGroup cpGroup;

				if(bRegistered)
				{
					cpGroup = manager.GetGroup(sID);

					if(cpGroup.Version >= ProfilesVersion)
						return;

					manager.UnregisterGroup(sID,true);
				}

				// (Re-)register the group

				manager.RegisterGroup(sID,DisplayName,ProfilesVersion);

				// Sub-Groups

				CompressionHelper.RegisterGroup(manager,sID,CompressionHelper.Audio,"MP3",	CompressionHelper.MP3);
				// Sub-groups span three categories, Audio, Video and Image; their keys must match
				// the Link calls below.
				CompressionHelper.RegisterGroup(manager,sID,CompressionHelper.Video,"DIVXAVI",	CompressionHelper.DivXAvi);
				CompressionHelper.RegisterGroup(manager,sID,CompressionHelper.Image,"JPEG",		CompressionHelper.JPEG);

				// MP3

				Guid GroupMP3		= new Guid(0xCDD9DA94,0x3BA0,0x4ecd,0x9C,0xD3,0x73,0x83,0x18,0xC8,0x23,0x53);
				// Registration comes before Link, since Link attaches the profile by its GUID.
				manager.RegisterProfile(CompressionHelper.CreateMP3(GroupMP3,"Zen Vision " + CompressionHelper.MP3));
				CompressionHelper.Link(manager,GroupMP3,sID,CompressionHelper.Audio,"MP3");
				
				// DIVXAVI

				Guid GroupDIVXAVI	= new Guid(0xA316F354,0xD75E,0x4f08,0xBF,0x98,0x59,0xA0,0x6B,0xA2,0x58,0x9E);
				// Besides the name, the ratio and the 640x480 size, only the 1024E3 argument is
				// non-zero; the other arguments are passed as null or 0.
				manager.RegisterProfile(CompressionHelper.CreateDivXAvi(GroupDIVXAVI,"Zen Vision " + CompressionHelper.DivXAvi,new AspectRatio(4,3),640,480,null,0,null,1024E3,null,0,0));
				CompressionHelper.Link(manager,GroupDIVXAVI,sID,CompressionHelper.Video,"DIVXAVI");

				// JPEG

				Guid GroupJPEG		= new Guid(0x62A30224,0x2293,0x41fb,0xA5,0x77,0xF0,0xA0,0x50,0xF9,0x95,0x8C);
				// The size list puts an int.MaxValue by int.MaxValue entry after 640x480 and
				// 1280x960, and the profile's own size is 1280x960.
				object[] vSizes		= new object[]{new Size(640,480),new Size(1280,960),new Size(int.MaxValue,int.MaxValue)};
				manager.RegisterProfile(CompressionHelper.CreateJPEG(GroupJPEG,"Zen Vision " + CompressionHelper.JPEG,1280,960,vSizes));
				CompressionHelper.Link(manager,GroupJPEG,sID,CompressionHelper.Image,"JPEG");
			}
		}
	}

	/// <summary>
	/// A second stateless wrapper that forwards every member to
	/// StaticTranscodeCheckerCreativeZenVisionM, in the same way as the wrapper above.
	/// </summary>
	public class TranscodeCheckerCreativeZenVisionM : IDeviceTranscodeCheck, IProfileRegistrationHandler
	{
		#region IDeviceTranscodeCheck Members

		public ProfileFlags ProfileFlags
		{
			get { return StaticTranscodeCheckerCreativeZenVisionM.ProfileFlags; }
		}

		public Version Version
		{
			get { return StaticTranscodeCheckerCreativeZenVisionM.Version; }
		}

		public string DisplayName
		{
			get { return StaticTranscodeCheckerCreativeZenVisionM.DisplayName; }
		}

		public Guid GroupID
		{
			get { return StaticTranscodeCheckerCreativeZenVisionM.GroupID; }
		}

		public bool IsSupported(MediaTypes mt)
		{
			return StaticTranscodeCheckerCreativeZenVisionM.IsSupported(mt);
		}

		public bool IsSupported(IPMediaItem Item)
		{
			return StaticTranscodeCheckerCreativeZenVisionM.IsSupported(Item);
		}

		#endregion

		#region IProfileRegistrationHandler Members

		public Version ProfilesVersion
		{
			get {return StaticTranscodeCheckerCreativeZenVisionM.ProfilesVersion; }
		}

		public void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			StaticTranscodeCheckerCreativeZenVisionM.HandleProfileRegistration(manager,flags);
		}

		#endregion
	}
}
