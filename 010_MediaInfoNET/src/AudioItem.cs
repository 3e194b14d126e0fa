/*
 * Holds the audio-stream properties of a media item behind change-notifying setters, always
 * reports its media type as audio, and can copy those properties from any other item that exposes
 * the audio property interface. Each setter raises OnPropertyChanged with its own property name
 * only when the value actually differs, so assigning the current value again is silent.
 * aStreamDescription is not stored; it is worked out on every read from the stream subtype and the
 * two compression fields.
 */
using System;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.BaseMedia
{
	[Serializable]
	public class AudioItem : MediaItemBase, IPPropertiesAudio
	{
		#region Members

		/// <summary>
		/// Backing fields for the audio properties; they start at zero or Guid.Empty and are never
		/// range-checked.
		/// </summary>
		private int m_aAverageLevel;
		private int m_aBitsPerSample;
		private int m_aBitRate;
		private int m_aBeatsPerMinute;
		private int m_aChannels;
		private int m_aCompressionType;
		private int m_aCompressionSubtype;
		/// <summary>
		/// Tick count, in the units DurationConverter reads and writes through TimeSpan.FromTicks
		/// and TimeSpan.Ticks.
		/// </summary>
		private long m_aDuration;
		private int m_aLanguage;
		private int m_aPeakLevel;
		private Guid m_aPreferredCodec;
		private int m_aSampleRate;
		private int m_aStreamCount;
		private int m_aStreamIndex;
		private Guid m_aStreamSubtype;

		#endregion

		#region IPMediaItem Members

		public override MediaTypes MediaType
		{
			get { return MediaTypes.Audio; }
		}

		/// <summary>
		/// Copies the base members first, then the audio fields. If the source does not implement
		/// IPPropertiesAudio, only the base copy takes place.
		/// </summary>
		public override void CopyFrom(IPMediaItem MediaItem)
		{
			base.CopyFrom(MediaItem);

			IPPropertiesAudio Src = MediaItem as IPPropertiesAudio;
			if (Src != null)
			{
				// Fields are assigned directly instead of through the setters, so the audio fields
				// raise no OnPropertyChanged during a copy.
				m_aAverageLevel = Src.aAverageLevel;
				m_aBitsPerSample = Src.aBitsPerSample;
				m_aBitRate = Src.aBitRate;
				m_aBeatsPerMinute = Src.aBeatsPerMinute;
				m_aChannels = Src.aChannels;
				m_aCompressionType = Src.aCompressionType;
				m_aCompressionSubtype = Src.aCompressionSubtype;
				m_aDuration = Src.aDuration;
				m_aLanguage = Src.aLanguage;
				m_aPeakLevel = Src.aPeakLevel;
				m_aPreferredCodec = Src.aPreferredCodec;
				m_aSampleRate = Src.aSampleRate;
				m_aStreamCount = Src.aStreamCount;
				m_aStreamIndex = Src.aStreamIndex;
				m_aStreamSubtype = Src.aStreamSubtype;
			}
		}

		#endregion

		#region IPPropertiesAudio Members

		[GUIProperty(true)]
		public int aAverageLevel
		{
			get { return m_aAverageLevel; }
			set
			{
				// Equality guard: a repeated assignment raises no change notification, which keeps
				// bound views from refreshing needlessly.
				if (m_aAverageLevel != value)
				{
					m_aAverageLevel = value;
					OnPropertyChanged("aAverageLevel");
				}
			}
		}

		[GUIProperty(true)]
		public int aBitsPerSample
		{
			get { return m_aBitsPerSample; }
			set
			{
				if (m_aBitsPerSample != value)
				{
					m_aBitsPerSample = value;
					OnPropertyChanged("aBitsPerSample");
				}
			}
		}

		[GUIProperty(true)]
		public int aBitRate
		{
			get { return m_aBitRate; }
			set
			{
				if (m_aBitRate != value)
				{
					m_aBitRate = value;
					OnPropertyChanged("aBitRate");
				}
			}
		}

		[GUIProperty(true)]
		public int aBeatsPerMinute
		{
			get { return m_aBeatsPerMinute; }
			set
			{
				if (m_aBeatsPerMinute != value)
				{
					m_aBeatsPerMinute = value;
					OnPropertyChanged("aBeatsPerMinute");
				}
			}
		}

		[GUIProperty(true)]
		public int aChannels
		{
			get { return m_aChannels; }
			set
			{
				if (m_aChannels != value)
				{
					m_aChannels = value;
					OnPropertyChanged("aChannels");
				}
			}
		}

		[GUIProperty(true)]
		public int aCompressionType
		{
			get { return m_aCompressionType; }
			set
			{
				if (m_aCompressionType != value)
				{
					m_aCompressionType = value;
					OnPropertyChanged("aCompressionType");
				}
			}
		}

		[GUIProperty(true)]
		public int aCompressionSubtype
		{
			get { return m_aCompressionSubtype; }
			set
			{
				if (m_aCompressionSubtype != value)
				{
					m_aCompressionSubtype = value;
					OnPropertyChanged("aCompressionSubtype");
				}
			}
		}

		/// <summary>
		/// Shown through DurationConverter, so 1,250,000,000 ticks (125 s) displays as "2:05".
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(DurationConverter))]
		[GUIProperty(true)]
		public long aDuration
		{
			get { return m_aDuration; }
			set
			{
				if (m_aDuration != value)
				{
					m_aDuration = value;
					OnPropertyChanged("aDuration");
				}
			}
		}

		[GUIProperty(true)]
		public int aLanguage
		{
			get { return m_aLanguage; }
			set
			{
				if (m_aLanguage != value)
				{
					m_aLanguage = value;
					OnPropertyChanged("aLanguage");
				}
			}
		}

		[GUIProperty(true)]
		public int aPeakLevel
		{
			get { return m_aPeakLevel; }
			set
			{
				if (m_aPeakLevel != value)
				{
					m_aPeakLevel = value;
					OnPropertyChanged("aPeakLevel");
				}
			}
		}

		[GUIProperty(true)]
		public Guid aPreferredCodec
		{
			get { return m_aPreferredCodec; }
			set
			{
				if (m_aPreferredCodec != value)
				{
					m_aPreferredCodec = value;
					OnPropertyChanged("aPreferredCodec");
				}
			}
		}

		[GUIProperty(true)]
		public int aSampleRate
		{
			get { return m_aSampleRate; }
			set
			{
				if (m_aSampleRate != value)
				{
					m_aSampleRate = value;
					OnPropertyChanged("aSampleRate");
				}
			}
		}

		[GUIProperty(true)]
		public int aStreamCount
		{
			get { return m_aStreamCount; }
			set
			{
				if (m_aStreamCount != value)
				{
					m_aStreamCount = value;
					OnPropertyChanged("aStreamCount");
				}
			}
		}

		[GUIProperty(true)]
		public int aStreamIndex
		{
			get { return m_aStreamIndex; }
			set
			{
				if (m_aStreamIndex != value)
				{
					m_aStreamIndex = value;
					OnPropertyChanged("aStreamIndex");
				}
			}
		}

		/// <summary>
		/// DisplayNameConverter turns the subtype Guid into a readable name for display.
		/// </summary>
		[GUIProperty(true)]
		[System.ComponentModel.TypeConverter(typeof(DisplayNameConverter))]
		public Guid aStreamSubtype
		{
			get { return m_aStreamSubtype; }
			set
			{
				if (m_aStreamSubtype != value)
				{
					m_aStreamSubtype = value;
					OnPropertyChanged("aStreamSubtype");
				}
			}
		}

		[GUIProperty(true)]
		public string aStreamDescription
		{
			get { 
				// An MPEG-1 audio payload carrying exactly compression type 0x50 and subtype 0x4
				// is shown under the MP3 subtype's name; every other stream shows the display name
				// of its own subtype. A new converter is created on each read.
				if((aStreamSubtype == MediaSubType.MPEG1AudioPayload) 
					&& (aCompressionType == 0x50) 
					&& (aCompressionSubtype == 0x4))
					return new DisplayNameConverter().ConvertToString(MediaSubType.MP3);			
				return new DisplayNameConverter().ConvertToString(aStreamSubtype); }
		}

		#endregion
	}
}
