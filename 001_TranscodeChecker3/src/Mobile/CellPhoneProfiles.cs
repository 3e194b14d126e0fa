/*
 * Registers a versioned group of compression profiles for phone video with a
 * CompressionProfileManager, or removes that group when the Unregister flag is set.
 * HandleProfileRegistration compares the stored group's version with ProfilesVersion and rebuilds
 * the group only when it is absent or older. It then registers two sub-groups and links one
 * profile into each. Create3GP and CreateMPEG4 build those profiles as SmartCompressionProfile
 * parameter sets, and each profile is passed to RegisterProfile before Link attaches its GUID to a
 * sub-group.
 */
using System;
using System.Drawing;

using WELTETIX.BaseMedia;
using WELTETIX.Transcode;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
	public class Cellphone : IProfileRegistrationHandler
	{
		/// <summary>
		/// Raising this version is what makes HandleProfileRegistration replace an already
		/// registered group; an equal or lower version leaves the stored profiles as they are.
		/// </summary>
		Version m_ProfileVersion = new Version(1,0,0,7);

		#region IProfileRegistrationHandler Members

		public Version ProfilesVersion
		{
			get {return m_ProfileVersion; }
		}

		public void HandleProfileRegistration(CompressionProfileManager manager,HandleProfileRegistrationFlags flags)
		{
			string sPrefix = GroupIDs.Cellphone;
			Version ProfilesVersion = this.ProfilesVersion;
			bool bRegistered = manager.IsGroupRegistered(sPrefix);

			// The Unregister bit takes precedence over any other flag bits: the group is dropped
			// if present, and nothing is registered again.
			if((flags&HandleProfileRegistrationFlags.Unregister) != 0)
			{
				if(bRegistered)
					manager.UnregisterGroup(sPrefix,true);

				return;
			}
			else
			{
				CompressionProfileGroup cpGroup;

				if(bRegistered)
				{
					cpGroup = manager.GetGroup(sPrefix);

					if(cpGroup.Version >= ProfilesVersion)
						return;

					// The whole group is removed before rebuilding, so profiles from an older
					// version do not remain next to the new ones.
					manager.UnregisterGroup(sPrefix,true);
				}

				// (Re-)register the group

				manager.RegisterGroup(sPrefix,"Cellphone",ProfilesVersion);

				// Sub-Groups

				CompressionHelper.RegisterGroup(manager,sPrefix,CompressionHelper.Video,"3GP","3GP");
				// Both sub-groups must exist before the Link calls below, which find them by the
				// keys passed here, "3GP" and "MPEG4".
				CompressionHelper.RegisterGroup(manager,sPrefix,CompressionHelper.Video,"MPEG4","MPEG4 SP");

				// 3GP

				Guid Group3GP = new Guid(0xEEA8ADBF,0xF035,0x468E,0x98,0x6B,0xB1,0x6A,0x50,0x4B,0x0D,0x83);
				Guid Group3GP_R43 = new Guid(0x1288B4FE,0xCADD,0x4436,0xAC,0x25,0x54,0xA0,0x17,0x2E,0x1C,0x91);

				// The profile is registered under its GUID first; Link then refers to it by that
				// same GUID.
				manager.RegisterProfile(Create3GP(Group3GP,"3GP",AspectRatio.R4_3,128,96));
				CompressionHelper.Link(manager,Group3GP,sPrefix,CompressionHelper.Video,"3GP");
				
				// MPEG4

				manager.RegisterProfile(CreateMPEG4(Group3GP_R43,"MPEG4 " + CompressionHelper.SP,AspectRatio.R4_3,176,144));
				CompressionHelper.Link(manager,Group3GP_R43,sPrefix,CompressionHelper.Video,"MPEG4");
			}
		}
		
		public static CompressionProfile Create3GP( Guid ID,string BaseName,
													AspectRatio Ratio,
													double Width,double Height)
		{
			// Name example: BaseName "3GP" with a 4:3 ratio gives "3GP 4:3".
			string xsName = String.Format("{0} {1}:{2}",BaseName,Ratio.Divident,Ratio.Divisor);
			CompressionProfile cpProfile = new SmartCompressionProfile(ID,MediaTypes.VIDEO,new Version(1,0),xsName,"3gp");

			// Video

			cpProfile.Add(CompressionProfile.Param_VCodec,MediaSubType.TBONE_3GPP);
			// Each value is set together with its Default twin, so the profile starts at 64E3 and
			// its default holds the same number.
			cpProfile.Add(CompressionProfile.Param_VBitRate,64E3);		cpProfile.Add(CompressionProfile.Param_VBitRateDefault,64E3);

			cpProfile.Add(CompressionProfile.Param_VFrameRate,10.0);	cpProfile.Add(CompressionProfile.Param_VFrameRateDefault,10.0);
			
			cpProfile.Add(CompressionProfile.Param_VAspectRatio,Ratio);
			cpProfile.Add(CompressionProfile.Param_VWidth,Width);		cpProfile.Add(CompressionProfile.Param_VWidthDefault,Width);
			cpProfile.Add(CompressionProfile.Param_VHeight,Height);		cpProfile.Add(CompressionProfile.Param_VHeightDefault,Height);

				cpProfile.Add(CompressionProfile.Param_VFrameRateRanges,new object[] {10.0, 15.0});
				// Bit-rate choices come from a single ParamRange, while frame rates and frame
				// sizes are given as fixed lists of allowed values.
				cpProfile.Add(CompressionProfile.Param_VBitRateRanges,new object[] {new ParamRange(64E3,512E3,64E3)});

				cpProfile.Add(	CompressionProfile.Param_VSizeRanges,
								new object[] {new Size(352,288), new Size(176,144), new Size(160,120), new Size(128,96)});

			// Audio

			cpProfile.Add(CompressionProfile.Param_ABitRate,12200.0);		cpProfile.Add(CompressionProfile.Param_ABitRateDefault,12200.0);

			return cpProfile;
		}

		public static CompressionProfile CreateMPEG4(	Guid ID,string BaseName,
														AspectRatio Ratio,
														double Width,double Height)
		{
			string xsName = String.Format("{0} {1}:{2}",BaseName,Ratio.Divident,Ratio.Divisor);
			CompressionProfile cpProfile = new SmartCompressionProfile(ID,MediaTypes.VIDEO,new Version(1,0),xsName,"mp4");

			// Video

			cpProfile.Add(CompressionProfile.Param_VCodec,MediaSubType.TBONE_MPEG4_SP_DICAS);
			cpProfile.Add(CompressionProfile.Param_VBitRate,128E3);			cpProfile.Add(CompressionProfile.Param_VBitRateDefault,128E3);

			cpProfile.Add(CompressionProfile.Param_VFrameRate,10.0);		cpProfile.Add(CompressionProfile.Param_VFrameRateDefault,10.0);

			cpProfile.Add(CompressionProfile.Param_VAspectRatio,Ratio);
			cpProfile.Add(CompressionProfile.Param_VWidth,Width);			cpProfile.Add(CompressionProfile.Param_VWidthDefault,Width);
			cpProfile.Add(CompressionProfile.Param_VHeight,Height);			cpProfile.Add(CompressionProfile.Param_VHeightDefault,Height);

				// Wider choices than Create3GP: five frame-rate entries and a bit-rate range
				// reaching 768E3, with the same four frame sizes.
				cpProfile.Add(CompressionProfile.Param_VFrameRateRanges,new object[] {0.0,10.0,15.0,25.0,29.97});
				cpProfile.Add(CompressionProfile.Param_VBitRateRanges,new object[] {new ParamRange(64E3,768E3,64E3)});

				cpProfile.Add(	CompressionProfile.Param_VSizeRanges,
					new object[] {new Size(352,288), new Size(176,144), new Size(160,120), new Size(128,96)});

			// Audio

			cpProfile.Add(CompressionProfile.Param_ACodec,MediaSubType.MPEG4_Audio);
			// Audio uses the MPEG4 audio subtype set above at 64E3, as both the value and the
			// default.
			cpProfile.Add(CompressionProfile.Param_ABitRate,64E3);			cpProfile.Add(CompressionProfile.Param_ABitRateDefault,64E3);

			return cpProfile;
		}

		#endregion
	}
}
