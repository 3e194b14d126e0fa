/*
 * A video media item that extends AudioItem with the IPPropertiesVideo values, each kept in a
 * private backing field. Every setter compares against the stored value and calls
 * OnPropertyChanged only when it actually changes, so assigning the same value raises nothing.
 * CopyFrom runs the base copy first, then copies the video values when the source has them. It
 * writes the backing fields directly, so those copies raise no per-property events. MediaType is
 * fixed to Video, which sends the item down ThumbnailProvider's video path.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using WELTETIX.Misc.Util;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.BaseMedia
{
	/// <summary>
	/// Binary serialization stores the private m_v fields by name, so renaming them breaks data
	/// that was stored earlier.
	/// </summary>
	[Serializable]
	public class VideoItem : AudioItem, WELTETIX.BaseMedia.IPPropertiesVideo
	{

		#region overridden PMediaItem
		public override MediaTypes MediaType
		{
			get {return MediaTypes.Video;}
		}

		/// <summary>
		/// A source that does not implement IPPropertiesVideo leaves every video field unchanged
		/// after the base copy.
		/// </summary>
		public override void CopyFrom(IPMediaItem MediaItem)
		{
			base.CopyFrom(MediaItem);

			if (MediaItem is IPPropertiesVideo)
			{
				IPPropertiesVideo That = (IPPropertiesVideo)MediaItem;
				// vStreamDescription is not copied because it is derived from vStreamSubtype on
				// each read.
				this.m_vAspectRatio = That.vAspectRatio;
				this.m_vBitsPerPixel = That.vBitsPerPixel;
				this.m_vBitRate = That.vBitRate;
				this.m_vCompressionType = That.vCompressionType;
				this.m_vCompressionSubtype = That.vCompressionSubtype;
				this.m_vDisplayMode = That.vDisplayMode;
				this.m_vDuration = That.vDuration;
				this.m_vFramerate = That.vFrameRate;
				this.m_vHeight = That.vHeight;
				this.m_vPreferredCodec = That.vPreferredCodec;
				this.m_vStreamCount = That.vStreamCount;
				this.m_vStreamIndex = That.vStreamIndex;
				this.m_vStreamSubtype = That.vStreamSubtype;
				this.m_vWidth = That.vWidth;
			}
		}
		#endregion overridden PMediaItem


		#region IPPropertiesVideo
		/// <summary>
		/// Doubles are compared exactly, so even 1.7777 against 1.77778 counts as a change and
		/// raises the event.
		/// </summary>
		[GUIPropertyAttribute(true)] public double vAspectRatio
		{
			get {return m_vAspectRatio;}
			set
			{
				if (m_vAspectRatio != value)
				{
					m_vAspectRatio = value;
					OnPropertyChanged("vAspectRatio");
				}
			}
		}
		private double m_vAspectRatio;

		[GUIPropertyAttribute(true)] public int vBitsPerPixel
		{
			get {return m_vBitsPerPixel;}
			set
			{
				if (m_vBitsPerPixel != value)
				{
					m_vBitsPerPixel = value;
					OnPropertyChanged("vBitsPerPixel");
				}
			}
		}
		private int m_vBitsPerPixel;

		[GUIPropertyAttribute(true)] public int vBitRate
		{
			get {return m_vBitRate;}
			set
			{
				if (m_vBitRate != value)
				{
					m_vBitRate = value;
					OnPropertyChanged("vBitRate");
				}
			}
		}
		private int m_vBitRate;

		[GUIPropertyAttribute(true)] public int vCompressionType
		{
			get {return m_vCompressionType;}
			set
			{
				if (m_vCompressionType != value)
				{
					m_vCompressionType = value;
					OnPropertyChanged("vCompressionType");
				}
			}
		}
		private int m_vCompressionType;

		[GUIPropertyAttribute(true)] public int vCompressionSubtype
		{
			get {return m_vCompressionSubtype;}
			set
			{
				if (m_vCompressionSubtype != value)
				{
					m_vCompressionSubtype = value;
					OnPropertyChanged("vCompressionSubtype");
				}
			}
		}
		private int m_vCompressionSubtype;

		[GUIPropertyAttribute(true)] public DisplayModes vDisplayMode
		{
			get {return m_vDisplayMode;}
			set
			{
				if (m_vDisplayMode != value)
				{
					m_vDisplayMode = value;
					OnPropertyChanged("vDisplayMode");
				}
			}
		}
		private DisplayModes m_vDisplayMode;

		/// <summary>
		/// The converter changes only how the value is shown in designers and grids, not the long
		/// that is stored.
		/// </summary>
		[TypeConverter(typeof(WELTETIX.BaseMedia.DurationConverter))]
		[GUIPropertyAttribute(true)] public long vDuration
		{
			get {return m_vDuration;}
			set
			{
				if (m_vDuration != value)
				{
					m_vDuration = value;
					OnPropertyChanged("vDuration");
				}
			}
		}
		private long m_vDuration;

		[GUIPropertyAttribute(true)] public double vFrameRate
		{
			get {return m_vFramerate;}
			set
			{
				if (m_vFramerate != value)
				{
					m_vFramerate = value;
					OnPropertyChanged("vFramerate");
				}
			}
		}
		private double m_vFramerate;

		[GUIPropertyAttribute(true)] public int vHeight
		{
			get {return m_vHeight;}
			set
			{
				if (m_vHeight != value)
				{
					m_vHeight = value;
					OnPropertyChanged("vHeight");
				}
			}
		}
		private int m_vHeight;

		/// <summary>
		/// Guid equality compares values, so assigning an equal Guid raises nothing.
		/// </summary>
		[GUIPropertyAttribute(true)] public Guid vPreferredCodec
		{
			get {return m_vPreferredCodec;}
			set
			{
				if (m_vPreferredCodec != value)
				{
					m_vPreferredCodec = value;
					OnPropertyChanged("vPreferredCodec");
				}
			}
		}
		private Guid m_vPreferredCodec;

		/// <summary>
		/// Stream count and index are stored independently, and no check keeps the index below the
		/// count.
		/// </summary>
		[GUIPropertyAttribute(true)] public int vStreamCount
		{
			get {return m_vStreamCount;}
			set
			{
				if (m_vStreamCount != value)
				{
					m_vStreamCount = value;
					OnPropertyChanged("vStreamCount");
				}
			}
		}
		private int m_vStreamCount;

		[GUIPropertyAttribute(true)] public int vStreamIndex
		{
			get {return m_vStreamIndex;}
			set
			{
				if (m_vStreamIndex != value)
				{
					m_vStreamIndex = value;
					OnPropertyChanged("vStreamIndex");
				}
			}
		}
		private int m_vStreamIndex;

		[GUIPropertyAttribute(true)]
		[TypeConverter(typeof(WELTETIX.Misc.DirectShow.DisplayNameConverter))]
		public Guid vStreamSubtype
		{
			get {return m_vStreamSubtype;}
			set
			{
				if (m_vStreamSubtype != value)
				{
					m_vStreamSubtype = value;
					OnPropertyChanged("vStreamSubtype");
				}
			}
		}
		private Guid m_vStreamSubtype;

		/// <summary>
		/// Computed on every read with a new converter. It has no setter or field, and changing
		/// vStreamSubtype raises only the vStreamSubtype event, not one for this property.
		/// </summary>
		[GUIPropertyAttribute(true)] public string vStreamDescription
		{
			get
			{
				WELTETIX.Misc.DirectShow.DisplayNameConverter Converter = new WELTETIX.Misc.DirectShow.DisplayNameConverter();
				return Converter.ConvertToString(this.vStreamSubtype);
			}
		}
		/// <summary>
		/// Width and height are independent of vAspectRatio; setting them does not update the
		/// ratio.
		/// </summary>
		[GUIPropertyAttribute(true)] public int vWidth
		{
			get {return m_vWidth;}
			set
			{
				if (m_vWidth != value)
				{
					m_vWidth = value;
					OnPropertyChanged("vWidth");
				}
			}
		}
		private int m_vWidth;
		#endregion IPPropertiesVideo
	}
}
