/*
 * Extends the base channel with a name, rating, statistics text and parental control descriptor.
 * Setters other than Name raise PropertyChanged only when the value differs. OnCopyFrom fills
 * these fields directly, without events, so CopyFrom raises a single notification after the base
 * copy.
 */
using System;

using WELTETIX.TV.Helper;
using WELTETIX.QUASL;

namespace WELTETIX.TV.Channels
{
	public class Channel : ChannelBase, IChannel
	{
		public Channel()
		{
		}


		public Channel(IChannelBase channel)
				: base(channel)
		{
		}


		public override string DisplayName
		{
			get
			{
				return base.DisplayName;
			}

			set
			{
				// Comparing first means assigning the current name again raises no event.
				if (base.DisplayName != value)
				{
					base.DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}


		public string Name
		{
			get
			{
				return m_Name;
			}

			set
			{
				m_Name = value;
			}
		}


		public int Rating
		{
			get
			{
				return m_Rating;
			}

			set
			{
				if (m_Rating != value)
				{
					m_Rating = value;
					OnPropertyChanged("Rating");
				}
			}
		}

		public string Statistics
		{
			get
			{
				return m_Statistics;
			}

			set
			{
				if (m_Statistics != value)
				{
					m_Statistics = value;
					OnPropertyChanged("Statistics");
				}
			}
		}


		public Misc.Media.ParentalControlDescriptor ParentalControlDescriptor
		{
			get
			{
				return m_ParentalControl;
			}

			set
			{
				// Compares type and value, not references, and copies both into the held
				// descriptor instead of keeping the caller's object.
				if ((m_ParentalControl.Value != value.Value) || (m_ParentalControl.Type != value.Type))
				{
					m_ParentalControl.Type = value.Type;
					m_ParentalControl.Value = value.Value;
					OnPropertyChanged("ParentalControl");
				}
			}
		}
		
		
		
		public override void CopyFrom(IChannelBase channelBase)
		{
			base.CopyFrom(channelBase);
			
			// One notification covers the whole copy, since the field assignments in OnCopyFrom
			// raise none.
			OnPropertyChanged(String.Empty);
		}



		protected override void OnCopyFrom(IChannelBase channelBase)
		{
			base.OnCopyFrom(channelBase);

			// A source that is only IChannelBase leaves these extra fields unchanged.
			if (!(channelBase is IChannel))
			{
				return;
			}

			IChannel channel = (IChannel)channelBase;
			m_Name = channel.Name;
			m_Rating = channel.Rating;
			m_Statistics = channel.Statistics;
			m_ParentalControl = new Misc.Media.ParentalControlDescriptor(channel.ParentalControlDescriptor.Type, channel.ParentalControlDescriptor.Value);
		}



		private string m_Name;
		private int m_Rating;
		private string m_Statistics;
		private Misc.Media.ParentalControlDescriptor m_ParentalControl;
	}
}
