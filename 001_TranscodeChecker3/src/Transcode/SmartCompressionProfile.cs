/*
 * Adds validated accessors on top of the profile's parameter dictionary. Setters check a value
 * against the matching "Ranges" entry before writing the plain key. That entry is an object[] that
 * may mix single doubles, ParamRange spans, Size values and FramerateSize pairs, and each check
 * reads only the element types it knows. Audio bit rate is snapped to the nearest allowed value,
 * while frame rate and size must match exactly. Setting a frame rate also sets width and height
 * from a FramerateSize entry with that rate. Min/Max getters derive bounds from the ranges, or
 * fall back to the current value when none exist. Reset restores the "Default" keys.
 */
using System;
using System.Drawing;

using WELTETIX.Misc.Util;
using WELTETIX.BaseMedia;

namespace WELTETIX.Transcode
{
	[Serializable]
	public class SmartCompressionProfile : CompressionProfile
	{
		public SmartCompressionProfile(SmartCompressionProfile Src)
			: base(Src)
		{
		}

		public SmartCompressionProfile(System.Guid id, MediaTypes mediaType, System.Version version, string displayName, string defaultExtension)
			: base(id, mediaType, version, displayName, defaultExtension)
		{
		}

		/// <summary>
		/// Overridden so a clone stays a SmartCompressionProfile, which keeps these accessors
		/// available.
		/// </summary>
		public override object Clone()
		{
			return new SmartCompressionProfile(this);	
		}


		// smart audio interface

		public double SmartAudioBitrate
		{
			// Allowed for audio and video profiles. The stored value must be a boxed double, or
			// the unboxing cast throws InvalidCastException.
			get
			{
				if (MediaType != MediaTypes.Audio && MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				return (double)this[CompressionProfile.Param_ABitRate];
			}
			set
			{
				if (MediaType != MediaTypes.Audio && MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double newBitRate = value;

				// An out-of-range value is replaced by the nearest allowed one rather than
				// rejected. It throws only when the ranges key is missing or holds no usable
				// entry, so a profile without Audio.BitRateRanges rejects every assignment.
				if (!ValueValid(value, CompressionProfile.Param_ABitRateRanges))
					if (!NearestValid(value, CompressionProfile.Param_ABitRateRanges, out newBitRate))
						throw new ArgumentOutOfRangeException("SmartAudioBitrate");
     
				this[CompressionProfile.Param_ABitRate] = newBitRate;
			}
		}

		public double SmartAudioBitrateMin
		{
			get
			{
				if (MediaType != MediaTypes.Audio && MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double min;
				if (this.ValueMin(CompressionProfile.Param_ABitRateRanges, out min))
					return min;

				// Without a ranges key, or with no double or ParamRange in it, the current bit
				// rate serves as the minimum.
				return (double)this[CompressionProfile.Param_ABitRate];
			}
		}

		public double SmartAudioBitrateMax
		{
			get
			{
				if (MediaType != MediaTypes.Audio && MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double max;
				if (this.ValueMax(CompressionProfile.Param_ABitRateRanges, out max))
					return max;

				// Same fallback as the minimum: the current bit rate.
				return (double)this[CompressionProfile.Param_ABitRate];
			}
		}
      
		// smart video interface
      
		public double SmartVideoBitrate
		{
			get
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				return (double)this[CompressionProfile.Param_VBitRate];
			}
			// Same snapping rule as SmartAudioBitrate, but only video profiles are accepted.
			set
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double newBitRate = value;

				if (!ValueValid(value, CompressionProfile.Param_VBitRateRanges))
					if (!NearestValid(value, CompressionProfile.Param_VBitRateRanges, out newBitRate))
						throw new ArgumentOutOfRangeException("SmartVideoBitrate");
  
				this[CompressionProfile.Param_VBitRate] = newBitRate;
			}
		}
      
		public double SmartVideoBitrateMin
		{
			get
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double min;
				if (this.ValueMin(CompressionProfile.Param_VBitRateRanges, out min))
					return min;

				return (double)this[CompressionProfile.Param_VBitRate];
			}
		}

		public double SmartVideoBitrateMax
		{
			get
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				double max;
				if (this.ValueMax(CompressionProfile.Param_VBitRateRanges, out max))
					return max;

				return (double)this[CompressionProfile.Param_VBitRate];
			}
		}

		public double SmartFramerate
		{
			get
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				return (double)this[CompressionProfile.Param_VFrameRate];
			}
			set
			{
				if (MediaType != MediaTypes.Video)
					throw new System.ArgumentException("Not supported for this type of profile");

				// Unlike the bit-rate setters, a frame rate is not snapped; it must match an
				// allowed value or range exactly.
				if (!ValueValid(value, CompressionProfile.Param_VFrameRateRanges))
					throw new ArgumentOutOfRangeException("SmartFramerate");
  
				this[CompressionProfile.Param_VFrameRate] = value;
      
				// smart size range
				if (this.Contains(CompressionProfile.Param_VSizeRanges))
				{
					object[] Array = this[CompressionProfile.Param_VSizeRanges] as object[];
					foreach(Object obj in Array)
					{
						if (obj is FramerateSize)
						{
							FramerateSize fs = (FramerateSize)obj;

							// Exact double equality is required. If several entries share the
							// rate, the last one wins because each match overwrites width and
							// height.
							if (fs.Framerate == value)
							{
								this[CompressionProfile.Param_VWidth] = fs.Width;
								this[CompressionProfile.Param_VHeight] = fs.Height;
							}
						}
					}
				}
			}
		}
  
		public System.Drawing.Size SmartSize
		{
			get
			{
				// Widths and heights are stored as boxed doubles, so they are unboxed first and
				// then truncated to int; 720.9 becomes 720.
				if (MediaType == MediaTypes.Image)
					return new Size((int)(double)this[CompressionProfile.Param_IWidth], 
						(int)(double)this[CompressionProfile.Param_IHeight]);
				else if (MediaType == MediaTypes.Video)
					return new Size((int)(double)this[CompressionProfile.Param_VWidth], 
						(int)(double)this[CompressionProfile.Param_VHeight]);
				else
					throw new System.ArgumentException("Not supported for this type of profile");
			}
			set
			{
				if (MediaType == MediaTypes.Image)
				{
					// Only Size entries in the ranges count, and the width and height must both
					// match. ParamRange spans are not consulted for sizes.
					if (!this.ValueValid(value, CompressionProfile.Param_ISizeRanges))
						throw new ArgumentOutOfRangeException("SmartSize");
			
					this[CompressionProfile.Param_IWidth] = (double)value.Width;
					this[CompressionProfile.Param_IHeight] = (double)value.Height;
				}
				else if (MediaType == MediaTypes.Video)
				{
					if (!this.ValueValid(value, CompressionProfile.Param_VSizeRanges))
						throw new ArgumentOutOfRangeException("SmartSize");
			
					this[CompressionProfile.Param_VWidth] = (double)value.Width;
					this[CompressionProfile.Param_VHeight] = (double)value.Height;
				}
				else
					throw new System.ArgumentException("Not supported for this type of profile");
			}
		}

		/// <summary>
		/// Copies each present Default key into its live key in a fixed order: audio bit rate,
		/// video bit rate, frame rate, video size, image size. The values are not re-validated
		/// against the ranges.
		/// </summary>
		public void Reset()
		{
			// Any exception is swallowed, so a failure partway leaves the earlier keys reset and
			// the later ones untouched.
			try
			{
				if (this.Contains(CompressionProfile.Param_ABitRateDefault))
					this[CompressionProfile.Param_ABitRate] = this[CompressionProfile.Param_ABitRateDefault];

				if (this.Contains(CompressionProfile.Param_VBitRateDefault))
					this[CompressionProfile.Param_VBitRate] = this[CompressionProfile.Param_VBitRateDefault];

				if (this.Contains(CompressionProfile.Param_VFrameRateDefault))
					this[CompressionProfile.Param_VFrameRate] = this[CompressionProfile.Param_VFrameRateDefault];

				if (this.Contains(CompressionProfile.Param_VWidthDefault))
					this[CompressionProfile.Param_VWidth] = this[CompressionProfile.Param_VWidthDefault];

				if (this.Contains(CompressionProfile.Param_VHeightDefault))
					this[CompressionProfile.Param_VHeight] = this[CompressionProfile.Param_VHeightDefault];

				if (this.Contains(CompressionProfile.Param_IWidthDefault))
					this[CompressionProfile.Param_IWidth] = this[CompressionProfile.Param_IWidthDefault];

				if (this.Contains(CompressionProfile.Param_IHeightDefault))
					this[CompressionProfile.Param_IHeight] = this[CompressionProfile.Param_IHeightDefault];
			}
			catch{}
		}


		#region Validation Utils
		/// <summary>
		/// Exact match against single doubles, or ParamRange.IsValid for spans. A missing key means
		/// no value is valid.
		/// </summary>
		private bool ValueValid(double Value, string ParamName)
		{
			if (!this.Contains(ParamName))
				return false;

			foreach(Object obj in (object[])this[ParamName])
			{
				if (obj is double)
				{
					double range = (double)obj;
					if (range == Value)
						return true;
				}
				else if (obj is ParamRange)
				{
					ParamRange range = (ParamRange)obj;
					if (range.IsValid(Value))
						return true;
				}
			}
     
			return false;		
		}

		/// <summary>
		/// Finds the allowed value closest to Value and returns false only when the key is missing
		/// or has no double or ParamRange entry. Example: entries {64000, 128000, 192000} and Value
		/// 150000 give 128000, since 22000 &lt; 42000.
		/// </summary>
		private bool NearestValid(double Value, string ParamName, out double nearest)
		{
			nearest = double.NaN;
			if (!this.Contains(ParamName))
				return false;
			
			// double.MaxValue serves as the "nothing found yet" sentinel that the final check
			// tests.
			double min = double.MaxValue;
			foreach(Object obj in (object[])this[ParamName])
			{
				if (obj is double)
				{
					double range = (double)obj;
					if (range == Value)
					{
						min = Value;
						break;
					}
					
					// The strict < keeps the earlier entry on a tie, so 96000 between 64000 and
					// 128000 yields 64000.
					if (System.Math.Abs(range - Value) < System.Math.Abs(min - Value))
						min = range;
				}
				else if (obj is ParamRange)
				{
					ParamRange range = (ParamRange)obj;
					// For a span, the candidate is the match in NextLower mode, which is then
					// compared by distance like a single value.
					double match = range.GetNearestMatch(Value, ParamRange.NearestMatchMode.NextLower);
					if (System.Math.Abs(match - Value) < System.Math.Abs(min - Value))
						min = match;
				}
			}
     
			if (min != double.MaxValue)
			{
				nearest = min;
				return true;
			}
			else
				return false;					
		}

		/// <summary>
		/// Smallest single value or span minimum. Example: {64000, ParamRange with Min 8000} gives
		/// 8000. The sentinel MaxValue surviving means no usable entry, so it returns false.
		/// </summary>
		private bool ValueMin(string ParamName, out double min)
		{
			min = double.MaxValue;
			if (!this.Contains(ParamName))
				return false;
			
			foreach(Object obj in (object[])this[ParamName])
			{
				if (obj is double)
					min = System.Math.Min(min, (double)obj);
				else if (obj is ParamRange)
				{
					ParamRange range = (ParamRange)obj;
					min = System.Math.Min(min, range.Min);
				}
			}
     
			return min != double.MaxValue;
		}
		
		/// <summary>
		/// Mirror of ValueMin: largest single value or span maximum, with MinValue as the "none
		/// found" sentinel.
		/// </summary>
		private bool ValueMax(string ParamName, out double max)
		{
			max = double.MinValue;
			if (!this.Contains(ParamName))
				return false;
			
			foreach(Object obj in (object[])this[ParamName])
			{
				if (obj is double)
					max = System.Math.Max(max, (double)obj);
				else if (obj is ParamRange)
				{
					ParamRange range = (ParamRange)obj;
					max = System.Math.Max(max, range.Max);
				}
			}
     
			return max != double.MinValue;
		}
		
		/// <summary>
		/// Sizes are checked only by exact equality with Size entries; other element types in the
		/// array are skipped.
		/// </summary>
		private bool ValueValid(System.Drawing.Size Value, string ParamName)
		{
			if (!this.Contains(ParamName))
				return false;

			foreach(Object obj in (object[])this[ParamName])
			{
				if (obj is System.Drawing.Size && (System.Drawing.Size)obj == Value)
					return true;
			}
     
			return false;		
		}
		#endregion
	}
}
