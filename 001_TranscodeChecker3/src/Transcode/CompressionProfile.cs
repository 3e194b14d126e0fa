/*
 * Describes an output format as a serializable, cloneable profile. It has fixed identity fields
 * (ID, media type, version, names, extension, flags) and a parameter dictionary inherited from
 * ParamDictionaryBase. The dictionary is addressed by the Param_ key strings. The copy constructor
 * carries the description and every dictionary entry into a new profile, and Clone goes through
 * that constructor. Equality, hashing and the == and != operators all rest on the ID alone. So two
 * profiles with the same ID compare equal even when their parameters differ. GetEstimatedSize
 * turns the stored bit rates and a duration into a byte count.
 */
using System;
using System.Drawing;

using WELTETIX.Misc.Util;
using WELTETIX.BaseMedia;

namespace WELTETIX.Transcode
{
	[Serializable]
	public class CompressionProfile : ParamDictionaryBase, System.ICloneable
	{
		/// <summary>
		/// The "Default" keys hold values that SmartCompressionProfile.Reset copies back into the
		/// live keys. The "Ranges" keys hold object arrays of allowed values that its validated
		/// setters check against.
		/// </summary>
		public static string Param_ACodec					= "Audio.Codec";
		public static string Param_ABitsPerSample			= "Audio.BitsPerSample";
		public static string Param_ASampleRate				= "Audio.SampleRate";
		public static string Param_AChannels				= "Audio.Channels";
		public static string Param_ABitRate					= "Audio.BitRate";
		public static string Param_ABitRateDefault			= "Audio.BitRateDefault";
		public static string Param_ABitRateRanges			= "Audio.BitRateRanges";

		public static string Param_VCodec					= "Video.Codec";
		public static string Param_VBitRate					= "Video.BitRate";
		public static string Param_VMaxBitRate				= "Video.MaxBitRate";
		public static string Param_VBitRateDefault			= "Video.BitRateDefault";
		public static string Param_VBitRateRanges			= "Video.BitRateRanges";
		public static string Param_VFrameRate				= "Video.FrameRate";
		public static string Param_VFrameRateDefault		= "Video.FrameRateDefault";
		public static string Param_VFrameRateRanges			= "Video.FrameRateRanges";
		public static string Param_VWidth					= "Video.Width";
		public static string Param_VWidthDefault			= "Video.WidthDefault";
		public static string Param_VHeight					= "Video.Height";
		public static string Param_VHeightDefault			= "Video.HeightDefault";
		public static string Param_VWidthRanges				= "Video.WidthRanges";
		public static string Param_VHeightRanges			= "Video.HeightRanges";
		public static string Param_VSizeRanges				= "Video.SizeRanges";
		public static string Param_VAspectRatio				= "Video.AspectRatio";
		public static string Param_VPixelAspectRatio		= "Video.PixelAspectRatio";

		public static string Param_ICodec					= "Image.Codec";
		public static string Param_ICompressionRatio		= "Image.CompressionRatio";
		public static string Param_IWidth					= "Image.Width";
		public static string Param_IWidthDefault			= "Image.WidthDefault";
		public static string Param_IHeight					= "Image.Height";
		public static string Param_IHeightDefault			= "Image.HeightDefault";
		public static string Param_ISizeRanges				= "Image.SizeRanges";
		public static string Param_IRotation				= "Image.Rotation";
		public static string Param_IAspectRatio				= "Image.AspectRatio";
		public static string Param_IPixelAspectRatio		= "Image.PixelAscpectRatio";


		/// <summary>
		/// Built on the first call to GetParameterInfos and then shared by every profile instance.
		/// </summary>
		private static ParameterInfo[] s_Infos;

		private System.Guid m_ID;
		private MediaTypes m_MediaType;
		private System.Version m_Version;
		private string m_DisplayName;
		private string m_Description;
		private string m_DefaultExtension;
		private CompressionProfileFlags m_Flags;

		/// <summary>
		/// Chains to the main constructor for the identity fields, then copies Description. Finally
		/// it copies every key present in Src through the indexer.
		/// </summary>
		public CompressionProfile(CompressionProfile Src) 
    		:this(Src.ID, Src.MediaType, Src.Version, Src.DisplayName, Src.DefaultExtension)
		{
			m_Description = Src.Description;

			foreach(string Param in Src.Dictionary.Keys)
				this[Param] = Src[Param];
		}

		public CompressionProfile(System.Guid id, MediaTypes mediaType, System.Version version, string displayName, string defaultExtension)
		{
			m_ID = id;
			m_MediaType = mediaType;
			m_Version = version;
			m_DisplayName = displayName;
			m_DefaultExtension = defaultExtension;
		}

		public System.Guid ID						{ get { return m_ID; } }
		public System.Version Version				{ get { return m_Version; } }
    
		public MediaTypes MediaType
		{
			get { return m_MediaType; }
			set { m_MediaType = value; }
		}

		public string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		public CompressionProfileFlags Flags
		{
			get { return m_Flags; }
			set { m_Flags = value; }
		}

		public string DefaultExtension				{ get { return m_DefaultExtension; } }


		/// <summary>
		/// Estimates the output size from the stored bit rates. Audio profiles use the audio rate,
		/// video profiles add audio and video, and any other media type yields 0.
		/// </summary>
		public long GetEstimatedSize(System.TimeSpan Duration)
		{
			if (this.MediaType == MediaTypes.Audio)
			{
				long AudioBitRate = System.Convert.ToInt64(this[Param_ABitRate]);
				// One second is 10,000,000 ticks, and eight bits make a byte, hence the divisor
				// 80,000,000. Example: 128000 × 600,000,000 ticks (60 s) / 80,000,000 = 960,000
				// bytes. The product bit rate × ticks must fit in a long.
				return (AudioBitRate * Duration.Ticks) / 80000000;
			}
			else if (this.MediaType == MediaTypes.Video)
			{
				long AudioBitRate = System.Convert.ToInt64(this[Param_ABitRate]);
				long VideoBitRate = System.Convert.ToInt64(this[Param_VBitRate]);										
				// Each stream is divided on its own, so each part is truncated separately before
				// the two are added.
				return ((AudioBitRate * Duration.Ticks) / 80000000) + ((VideoBitRate * Duration.Ticks) / 80000000);
			}
			else
				return 0;
		}

		#region ParamDictionaryBase
        
		/// <summary>
		/// Lists the typed plain-value keys only. The Default and Ranges keys, Video.MaxBitRate and
		/// Image.CompressionRatio have no entry here.
		/// </summary>
		public override ParameterInfo[] GetParameterInfos()
		{
			if (s_Infos == null)
			{
				s_Infos = new ParameterInfo[]
					{
						new ParameterInfo(Param_ACodec, typeof(System.Guid)),
						new ParameterInfo(Param_ABitsPerSample, typeof(double)),
						new ParameterInfo(Param_ASampleRate, typeof(double)),
						new ParameterInfo(Param_AChannels, typeof(double)),
						new ParameterInfo(Param_ABitRate, typeof(double)),
						new ParameterInfo(Param_VCodec, typeof(System.Guid)),
						new ParameterInfo(Param_VBitRate, typeof(double)),
						new ParameterInfo(Param_VFrameRate, typeof(double)),
						new ParameterInfo(Param_VWidth, typeof(double)),
						new ParameterInfo(Param_VHeight, typeof(double)),
						new ParameterInfo(Param_VAspectRatio, typeof(AspectRatio)),
						new ParameterInfo(Param_VPixelAspectRatio, typeof(AspectRatio)),
						new ParameterInfo(Param_ICodec, typeof(System.Guid)),
						new ParameterInfo(Param_IWidth, typeof(double)),
						new ParameterInfo(Param_IHeight, typeof(double)),
						new ParameterInfo(Param_IRotation, typeof(double)),
						new ParameterInfo(Param_IAspectRatio, typeof(AspectRatio)),
						new ParameterInfo(Param_IPixelAspectRatio, typeof(AspectRatio))
					};
			}

			return s_Infos;
		}

		#endregion

		public override object Clone()
		{
			// Subclasses override this to construct their own type, so a clone keeps the runtime
			// class.
			return new CompressionProfile(this);	
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CompressionProfile))
				return false;

			// Only the ID is compared; media type, names and parameters play no part. A
			// SmartCompressionProfile with the same ID equals a plain CompressionProfile.
			return this.ID == ((CompressionProfile)obj).ID;
		}

		/// <summary>
		/// Two nulls (or the same instance) are equal, and a null left side is unequal to any
		/// profile. A null right side reaches Equals, which returns false because null is not a
		/// CompressionProfile.
		/// </summary>
		public static bool operator==(CompressionProfile a, CompressionProfile b)
		{
			if (Object.ReferenceEquals(a, b))
				return true;

			if (Object.ReferenceEquals(a, null))
				return false;

			return a.Equals(b);
		}

		/// <summary>
		/// Exact negation of ==, with the same null handling.
		/// </summary>
		public static bool operator!=(CompressionProfile a, CompressionProfile b)
		{
			if (Object.ReferenceEquals(a, b))
				return false;

			if (Object.ReferenceEquals(a, null))
				return true;

			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Hashing the ID alone keeps the hash consistent with Equals, so profiles work as
			// dictionary keys.
			return this.ID.GetHashCode();
		}

		public override string ToString()
		{
			// Produces "DisplayName (guid)"; a null DisplayName gives just " (guid)".
			return this.DisplayName + " (" + this.ID.ToString() + ")";	
		}
	}
}
