using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.Helper {

	/// <summary>
	/// Base member for all channel types.
	/// </summary>
	public class ChannelBase : IChannelBase, INotifyPropertyChanged {
		/// <summary>
		/// Create a new channel.
		/// PropertyChange event suppressed.
		/// </summary>
		public ChannelBase() {
		}

		/// <summary>
		/// Duplicate an existing channel.
		/// PropertyChange event suppressed.
		/// </summary>
		/// <param name="channelBase">Source</param>
		public ChannelBase(IChannelBase channelBase) {
			// Id is copied only here. OnCopyFrom, and so CopyFrom, leave Id unchanged, and
			// ChannelListIndex starts at -1 in the copy.
			m_Id = channelBase.Id;
			// This is a virtual call, so a derived override runs before the derived constructor
			// body.
			OnCopyFrom(channelBase);
		}

		/// <summary>
		/// Convert a channel service type to a channel type.
		/// </summary>
		/// <param name="serviceType">Service type</param>
		/// <returns>Channel type.</returns>
		public static ChannelType Service2ChannelType(ServiceType serviceType) {
			// DTVData is grouped with Tv. Every service type not listed here yields Unknown.
			switch (serviceType) {
				case ServiceType.DTV :
				case ServiceType.SRM :
				case ServiceType.AdvT1 :
				case ServiceType.AdvMosaic :
				case ServiceType.HDTV :
				case ServiceType.AdvSDTV :
				case ServiceType.AdvHDTV :
				case ServiceType.AdvT2 :
				case ServiceType.DTVData :
					return ChannelType.Tv;

				case ServiceType.DTVAudio :
				case ServiceType.AdvAudio :
				case ServiceType.AdvT3 :
					return ChannelType.Audio;

				default:
					return ChannelType.Unknown;
			}
		}

		#region IChannelBase

		private int m_Id;
		private string m_DisplayName = string.Empty;
		private ChannelType m_ChannelType;
		private int m_MajorChannelNo;
		private int m_MinorChannelNo;
		/// <summary>
		/// -1 means "not analyzed"; see Available.
		/// </summary>
		private int m_Available = -1;
		/// <summary>
		/// -1 means the channel is not placed in any list.
		/// </summary>
		private int m_ChannelListIndex = -1;

		/// <summary>
		/// PropertyChanged event notification.
		/// Handle this event to get notified when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raise PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">Name of changed property</param>
		protected virtual void OnPropertyChanged(string propertyName) {
			// Only ChannelListIndex raises this event; the other setters are silent.
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Channel id.
		/// </summary>
		public virtual int Id {
			get { return m_Id; }
			set { this.m_Id = value; }
		}

		/// <summary>
		/// Channel name.
		/// </summary>
		public virtual string DisplayName {
			get { return this.m_DisplayName; }
			set { this.m_DisplayName = value; }
		}

		/// <summary>
		/// Channel group.
		/// </summary>
		public virtual ChannelType ChannelType {
			get { return this.m_ChannelType; }
			set { this.m_ChannelType = value; }
		}

		/// <summary>
		/// Major channel number.
		/// </summary>
		public virtual int MajorChannelNo {
			get { return this.m_MajorChannelNo; }
			set { this.m_MajorChannelNo = value; }
		}

		/// <summary>
		/// Minor channel number.
		/// </summary>
		public virtual int MinorChannelNo {
			get { return this.m_MinorChannelNo; }
			set { this.m_MinorChannelNo = value; }
		}

		/// <summary>
		/// 1:       don't blacklist.
		/// 0:       blacklist.
		/// Else:    not analyzed
		/// </summary>
		public int Available {
			get { return m_Available; }
			set { m_Available = value; }
		}

		/// <summary>
		/// Current position in a channel list.
		/// </summary>
		public virtual int ChannelListIndex {
			get {
				return m_ChannelListIndex;
			}
			set {
				// The event fires only on an actual change, never on re-assigning the same index.
				if (m_ChannelListIndex != value) {
					m_ChannelListIndex = value;
					OnPropertyChanged("ChannelListIndex");
				}
			}
		}


		/// <summary>
		/// String representation of a channel number.
		/// </summary>
		public string ChannelNo {
			get {
				return ChannelHelper.ChannelNo2String(MajorChannelNo, MinorChannelNo);
			}
		}


		/// <summary>
		/// Copy all properties from a channel object.
		/// PropertyChanged event raised.
		/// </summary>
		/// <param name="channelBase">Source channel</param>
		public virtual void CopyFrom(IChannelBase channelBase) {
			// The base OnCopyFrom writes fields directly, so nothing here raises PropertyChanged
			// itself.
			OnCopyFrom(channelBase);
		}

		/// <summary>
		/// Copy from all common properties.
		/// </summary>
		/// <param name="channelBase">Source</param>
		protected virtual void OnCopyFrom(IChannelBase channelBase) {
			// Id and ChannelListIndex are not copied.
			m_Available = channelBase.Available;
			m_ChannelType = channelBase.ChannelType;
			m_DisplayName = channelBase.DisplayName;
			m_MajorChannelNo = channelBase.MajorChannelNo;
			m_MinorChannelNo = channelBase.MinorChannelNo;
		}

		/// <summary>
		/// Return a diagnostic message.
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return m_DisplayName;
		}

		#endregion IChannelBase
	}
}
