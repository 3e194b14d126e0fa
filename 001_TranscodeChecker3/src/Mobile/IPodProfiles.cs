/*
 * Decides whether a media item can be used on a device as it is, and registers that device's
 * compression profiles. TranscodeCheckerIPOD implements the instance interfaces by forwarding
 * every member to StaticTranscodeCheckerIPOD, so the same checks can be run without an instance.
 * IsSupported accepts only local, accessible video files whose stream meets one of two codec
 * conditions. HandleProfileRegistration keys the group by the GroupID string and rebuilds it only
 * when the stored version is older than ProfilesVersion. It fills three sub-groups with profiles
 * from CreateMPEG4 and CreateH264.
 */
using System;
using System.Drawing;

using WELTETIX.BaseMedia;
using WELTETIX.Transcode;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
	/// <summary>
	/// Holds no state; each member forwards to StaticTranscodeCheckerIPOD, so the instance and
	/// static paths always give the same answers.
	/// </summary>
	public class TranscodeCheckerIPOD : IDeviceTranscodeCheck, IProfileRegistrationHandler
	{
		#region IDeviceTranscodeCheck Members

		public ProfileFlags ProfileFlags
		{
			get { return StaticTranscodeCheckerIPOD.ProfileFlags; }
		}

		public Version Version
		{
			get { return StaticTranscodeCheckerIPOD.Version; }
		}

		public string DisplayName
		{
			get { return StaticTranscodeCheckerIPOD.DisplayName; }
		}

		public Guid GroupID
		{
			get { return StaticTranscodeCheckerIPOD.GroupID; }
		}

		public bool IsSupported(MediaTypes mt)
		{
			return StaticTranscodeCheckerIPOD.IsSupported(mt);
		}

		public bool IsSupported(IPMediaItem Item)
		{
			return StaticTranscodeCheckerIPOD.IsSupported(Item);
		}

		#endregion

		#region IProfileRegistrationHandler Members

		public Version ProfilesVersion
		{
			get {return StaticTranscodeCheckerIPOD.ProfilesVersion; }
		}

		public void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			StaticTranscodeCheckerIPOD.HandleProfileRegistration(manager,flags);
		}

		#endregion
	}

	/// <summary>
	/// Use this for static evaluations, such as those made in Winutilpack.
	/// </summary>
	public class StaticTranscodeCheckerIPOD
	{
		public static ProfileFlags ProfileFlags
		{
			get	{return DeviceProfileFlags.AppleIPod;	}
		}

		public static Version Version
		{
			get { return DeviceCheckerVersion.AppleIPod;		}
		}

		public static string DisplayName
		{
			get	{	return DeviceNames.AppleIPod;	}
		}

		public static Guid GroupID
		{
			get	{	return DeviceGroupIDs.AppleIPod;	}
		}
		
		public static bool IsSupported(MediaTypes IT)
		{
			// Only video is accepted by media type; audio and image items return false.
			return IT == MediaTypes.VIDEO;
		}

		public static bool IsSupported(IPMediaItem Item)
		{
			// The storage checks run before any media-type test, so a non-file or inaccessible
			// item is rejected whatever its codec.
			IPPropertiesStorage PS = Item as IPPropertiesStorage;
			
			// Is there a local file?
			if(PS.StorageType != StorageTypes.FILE)
				return false;

			// Is the file accessible?
			if((PS.StorageFlags & StorageFlags.FILE_INACCESSIBLE) != 0)
				return false;

			if(Item.MediaType == MediaTypes.VIDEO)
			{
				IPPropertiesVideo PV = Item as IPPropertiesVideo;
				Guid vCodec = PV.vStreamSubtype;

				// This subtype is accepted at any frame size, with no further checks.
				if(vCodec == MediaSubType.TBONE_MPEG4_SP)
					return true;

				// A generic MPEG4 stream must also have a compression-type FourCC equal to "4GPM"
				// and a frame of exactly 320x240 or 480x480. For example, 320x240 passes, while
				// 640x480 falls through to false.
				if(vCodec == MediaSubType.MPEG4_Video && DirectShowHelper.GetFCC(PV.vCompressionType) == "4GPM")
				{
					if( (PV.vWidth == 320 && PV.vHeight == 240) ||
						(PV.vWidth == 480 && PV.vHeight == 480))
					{
						return true;
					}
				}
			}

			return false;
		}

		public static Version ProfilesVersion
		{
			// A new Version is built on each read; raising it triggers a rebuild of an already
			// registered group.
			get	{return new Version(1,0,0,6);	}
		}

		public static void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			// IPOD
			// (http://www.videohelp.com/tools)

			// IPOD profiles are stored behind CompressionProfiles with their own
			// IDs. The DynAssemCheckerManager does not handle the details of it

			string sIPOD = GroupID.ToString();

			Version IpodProfilesVersion = ProfilesVersion;
			bool bRegistered = manager.IsGroupRegistered(sIPOD);

			// Unregister takes precedence here as well: an existing group is removed and no
			// profiles are registered.
			if((flags & HandleProfileRegistrationFlags.Unregister) != 0)
			{
				if(bRegistered)
					manager.UnregisterGroup(sIPOD,true);

				return;
			}
			else
			{
				CompressionProfileGroup cpGroup;

				if(bRegistered)
				{
					cpGroup = manager.GetGroup(sIPOD);

					if(cpGroup.Version >= IpodProfilesVersion)
						return;

					manager.UnregisterGroup(sIPOD,true);
				}

				// (Re-)register the group

				// WinUtilCheckerFrameDetails.cs uses the Winutilpack's version of this string
				// WinUtilCheckerFrameTranscodeData0.cs uses that for analyzing transcoding data

				manager.RegisterGroup(sIPOD,DisplayName,IpodProfilesVersion);

				// Sub-Groups

				CompressionHelper.RegisterGroup(manager,sIPOD,CompressionHelper.Video,"MPEG4",			"MPEG4");
				// These sub-group keys must match the last argument of the Link calls below, or
				// the profiles cannot be attached to them.
				CompressionHelper.RegisterGroup(manager,sIPOD,CompressionHelper.Video,"MPEG4_HIGH",	"MPEG4 High");
				CompressionHelper.RegisterGroup(manager,sIPOD,CompressionHelper.Video,"H264",		"H264");

				// MPEG4

				Guid GroupMPEG4			= new Guid(0x5AC681A2,0x78FE,0x46ab,0xB8,0x09,0x5D,0xE0,0xB0,0x37,0x5E,0x5B);
				Guid GroupMPEG4High		= new Guid(0x2B78C48F,0x86DB,0x4e43,0x94,0x23,0x57,0x61,0x6A,0x3E,0x8B,0x66);

				// The arguments after the size are the video bit rate, maximum video bit rate,
				// audio sample rate and audio bit rate: here 768E3, 1000E3, 48E3 and 64E3.
				manager.RegisterProfile(CreateMPEG4(GroupMPEG4,				"iPod® MPEG4",					new AspectRatio(4,3),	320,240,	768E3,1000E3,	48E3,64E3));
				CompressionHelper.Link(manager,GroupMPEG4,			sIPOD,CompressionHelper.Video,"MPEG4");
				
				// The high-resolution profile differs from the first one only in its 480x352 size
				// and its higher rates: 1000E3 and 1500E3 for video, 128E3 for audio.
				manager.RegisterProfile(CreateMPEG4(GroupMPEG4High,			"iPod® MPEG4 High Resolution",	new AspectRatio(4,3),	480,352,	1000E3,1500E3,	48E3,128E3));
				CompressionHelper.Link(manager,GroupMPEG4High,		sIPOD,CompressionHelper.Video,"MPEG4_HIGH");

				// H264

				Guid GroupH264			= new Guid(0xC5DF1549,0xABC6,0x435c,0x86,0x49,0x34,0x56,0x4A,0x7A,0x3F,0xAE);

				// The H264 profile takes no rate arguments, because CreateH264 sets its rates
				// itself.
				manager.RegisterProfile(CreateH264(GroupH264,				"iPod® H.264",					new AspectRatio(4,3),	320,240));
				CompressionHelper.Link(manager,GroupH264,			sIPOD,CompressionHelper.Video,"H264");
			}
		}

		public static CompressionProfile CreateMPEG4(	Guid ID,string BaseName,
														AspectRatio Ratio,
														double Width,double Height,
														double VBitRate,double VMaxBitRate,
														double ASampleRate,double ABitRate)
		{
			string xsName = String.Format("{0} {1}:{2}",BaseName,Ratio.Divident,Ratio.Divisor);
			CompressionProfile cpProfile = new SmartCompressionProfile(ID,MediaTypes.VIDEO,new Version(1,0),xsName,"mp4");

			// Video

			cpProfile.Add(CompressionProfile.Param_VCodec,MediaSubType.TBONE_MPEG4_SP);
			// This builder also sets a maximum video bit rate, while the default bit rate takes
			// the VBitRate value.
			cpProfile.Add(CompressionProfile.Param_VBitRate,VBitRate);			cpProfile.Add(CompressionProfile.Param_VMaxBitRate,VMaxBitRate);		cpProfile.Add(CompressionProfile.Param_VBitRateDefault,VBitRate);

			// The frame rate 0.0 is the value, the default and the first entry of the allowed list
			// below.
			cpProfile.Add(CompressionProfile.Param_VFrameRate,0.0);				cpProfile.Add(CompressionProfile.Param_VFrameRateDefault,0.0);

			cpProfile.Add(CompressionProfile.Param_VAspectRatio,Ratio);
			cpProfile.Add(CompressionProfile.Param_VWidth,Width);				cpProfile.Add(CompressionProfile.Param_VWidthDefault,Width);
			cpProfile.Add(CompressionProfile.Param_VHeight,Height);				cpProfile.Add(CompressionProfile.Param_VHeightDefault,Height);

				cpProfile.Add(CompressionProfile.Param_VFrameRateRanges,new object[] {0.0, 25.0, 29.97});
				cpProfile.Add(CompressionProfile.Param_VBitRateRanges,new object[] {new ParamRange(384E3,1280E3,128E3)});

				// The allowed sizes are the profile's own size plus 480x480; the (int) casts drop
				// any fraction, so 320.0 by 240.0 becomes Size(320,240).
				cpProfile.Add(CompressionProfile.Param_VSizeRanges,new object[]{new Size((int)Width,(int)Height),new Size(480,480)});

			// Audio

			cpProfile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG4_Audio);
			// Of the builders in this class, only CreateMPEG4 sets an audio sample rate.
			cpProfile.Add(CompressionProfile.Param_ASampleRate,ASampleRate);

			cpProfile.Add(CompressionProfile.Param_ABitRate,ABitRate);				cpProfile.Add(CompressionProfile.Param_ABitRateDefault,ABitRate);

			return cpProfile;

		}

		public static CompressionProfile CreateH264(	Guid ID,string BaseName,
														AspectRatio Ratio,
														double Width,double Height)
		{
			string xsName = String.Format("{0} {1}:{2}",BaseName,Ratio.Divident,Ratio.Divisor);
			CompressionProfile cpProfile = new SmartCompressionProfile(ID,MediaTypes.VIDEO,new Version(1,0),xsName,"mp4");

			// Video

			cpProfile.Add(CompressionProfile.Param_VCodec,MediaSubType.TBONE_H264_IPOD);
			// The video rate is fixed at 512E3 here, and the audio rate at 128E3 below; the
			// allowed video range starts at 256E3 rather than the 384E3 used by CreateMPEG4.
			cpProfile.Add(CompressionProfile.Param_VBitRate,512E3);				cpProfile.Add(CompressionProfile.Param_VBitRateDefault,512E3);

			cpProfile.Add(CompressionProfile.Param_VFrameRate,0.0);				cpProfile.Add(CompressionProfile.Param_VFrameRateDefault,0.0);

			cpProfile.Add(CompressionProfile.Param_VAspectRatio,Ratio);
			cpProfile.Add(CompressionProfile.Param_VWidth,Width);				cpProfile.Add(CompressionProfile.Param_VWidthDefault,Width);
			cpProfile.Add(CompressionProfile.Param_VHeight,Height);				cpProfile.Add(CompressionProfile.Param_VHeightDefault,Height);

				cpProfile.Add(CompressionProfile.Param_VFrameRateRanges,new object[] {0.0, 25.0, 29.97});
				cpProfile.Add(CompressionProfile.Param_VBitRateRanges,new object[] {new ParamRange(256E3,1280E3,128E3)});

				// Same size list as CreateMPEG4: the given size plus 480x480.
				cpProfile.Add(CompressionProfile.Param_VSizeRanges,new object[]{new Size((int)Width,(int)Height),new Size(480,480)});

			// Audio

			cpProfile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG4_Audio);

			cpProfile.Add(CompressionProfile.Param_ABitRate,128E3);					cpProfile.Add(CompressionProfile.Param_ABitRateDefault,128E3);

			return cpProfile;
		}
	}
}
