using System;
using System.Collections.Generic;
using System.ComponentModel;

using WELTETIX.TV.Helper;
using WELTETIX.TV.Events;
using WELTETIX.QUASL;

namespace WELTETIX.TV.Channels
{
	/// <summary>
	/// Represents a completely local and in-memory list of channels.
	/// ChannelList implements the IEnumerable interface itself and
	/// fetches the list content (channels) once it is queried by a
	/// client. However, manipulations on the content are possible.
	/// </summary>
	public class ChannelList : IChannelList, IEnumerable<IChannelBase>, INotifyPropertyChanged
	{
		#region Properties etc.

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public ChannelList()
			: this(null)
		{
		}

		/// <summary>
		/// Goes through the ChannelManager setter, so the list subscribes to the manager's change
		/// events.
		/// </summary>
		public ChannelList(IChannelManager channelManager)
		{
			ChannelManager = channelManager;
		}


		public ChannelList(IChannelManager channelManager, string displayName)
			: this(channelManager)
		{
			m_DisplayName = displayName;
		}


		/// <summary>
		/// The given list is stored by reference and used instead of loading from the manager, and
		/// its ChannelListIndex values are not renumbered. Passing null keeps lazy loading.
		/// </summary>
		public ChannelList(IChannelManager channelManager, string displayName, List<IChannelBase> channels)
			: this(channelManager, displayName)
		{
			m_Channels = channels;
		}

		#endregion


		#region IChannelList Members

		public virtual int Id
		{
			get
			{
				return m_Id;
			}

			set
			{
				m_Id = value;
			}
		}


		public virtual ChannelType Type
		{
			get
			{
				return m_Type;
			}

			set
			{
				m_Type = value;
			}
		}


		public virtual string DisplayName
		{
			get
			{
				return m_DisplayName;
			}

			set
			{
				if (m_DisplayName != value)
				{
					m_DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}


		public virtual int Count
		{
			get
			{
				return Channels.Count;
			}
		}


		public virtual IChannelBase this[int index]
		{
			get
			{
				return Channels[index];
			}
		}


		/// <summary>
		/// Gets index of a specific channel
		/// </summary>
		/// <param name="channelId">Channel to search for</param>
		/// <returns>-1 if channel not found</returns>
		public int IndexOf(int channelId)
		{
			IList<IChannelBase> channels = Channels;
			for (int i = 0; i < channels.Count; i++)
			{
				if (channels[i].Id == channelId)
				{
					return i;
				}
			}

			return -1;
		}


		/// <summary>
		/// Gets index of a channel
		/// </summary>
		/// <param name="majorNo">Major number of channel to search for</param>
		/// <param name="minorNo">Minor number of channel to search for</param>
		/// <returns>-1 if channel not found</returns>
		public int IndexOf(int majorNo, int minorNo)
		{
			IList<IChannelBase> channels = Channels;
			for (int i = 0; i < channels.Count; i++)
			{
				IChannelBase channel = channels[i];
				if ((channel.MajorChannelNo == majorNo) && (channel.MinorChannelNo == minorNo))
				{
					return i;
				}
			}

			return -1;
		}


		public virtual void UpdateListIndex(int from, int to)
		{
			// An out-of-range request is logged and ignored, and from greater than to updates
			// nothing. Example: with three channels, (0, 2) sets indices 0, 1 and 2.
			if ((Count <= 0) || (from < 0) || (to >= Count))
			{
				PTrace.DERR("Invalid range for list index update.");
				return;
			}

			for (int i = from; i <= to; i++)
			{
				this[i].ChannelListIndex = i;
			}
		}


		public IEnumerator<IChannelBase> GetEnumerator()
		{
			return Channels.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		public IChannelManager ChannelManager
		{
			get
			{
				return m_ChannelManager;
			}

			set
			{
				// Unsubscribing from the old manager before switching keeps exactly one
				// subscription. Setting the same manager again does nothing.
				if (m_ChannelManager != value)
				{
					if (m_ChannelManager != null)
					{
						m_ChannelManager.ChannelsChanged -= OnChannelsChanged;
						m_ChannelManager.ChannelListContentChanged -= OnChannelListContentChanged;
					}

					m_ChannelManager = value;

					if (m_ChannelManager != null)
					{
						m_ChannelManager.ChannelsChanged += OnChannelsChanged;
						m_ChannelManager.ChannelListContentChanged += OnChannelListContentChanged;
					}

					OnPropertyChanged("ChannelManager");
				}
			}
		}


		/// <summary>
		/// Gets list of channels. If there is no channelmanager available,
		/// only local lists will work. Always returns an empty list (never NULL).
		/// </summary>
		/// <value>List of channels</value>
		/// <returns>List of channels (empty list if there is currently no ChannelManager available).</returns>
		public virtual IList<IChannelBase> Channels
		{
			get
			{
				// Loads once and caches the result, even when empty, so assigning a manager later
				// does not reload. Any later refresh is left to the change handlers.
				if (m_Channels == null)
				{
					m_Channels = CreateChannelList();
					if (m_Channels.Count > 0)
					{
						UpdateListIndex(0, m_Channels.Count - 1);
					}
				}
				return m_Channels;
			}
		}


		/// <summary>
		/// Returns the field without triggering a load, so it is null until Channels has been read.
		/// </summary>
		protected IList<IChannelBase> InternalChannels
		{
			get
			{
				return m_Channels;
			}
		}

		/// <summary>
		/// Without a manager the list stays empty. With a manager, Id must be nonzero, because
		/// ChannelListGetChannels rejects 0.
		/// </summary>
		protected virtual IList<IChannelBase> CreateChannelList()
		{
			IList<IChannelBase> list = new List<IChannelBase>();
			if (m_ChannelManager != null)
			{
				m_ChannelManager.ChannelListGetChannels(list, Id, ChannelType);
			}
			return list;
		}

		/// <summary>
		/// Class instantiated for each loaded channel. It must be Channel or derived from it, with
		/// a public parameterless constructor.
		/// </summary>
		protected virtual Type ChannelType
		{
			get
			{
				return typeof(Channel);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		/// <summary>
		/// Empty here, so the base list ignores manager changes. Subclasses can override this to
		/// keep their cache current.
		/// </summary>
		protected virtual void OnChannelsChanged(object sender, DataChangedEventArgs e)
		{
		}

		protected virtual void OnChannelListContentChanged(object sender, DataChangedEventArgs e)
		{
		}



		#region Private members

		private IChannelManager m_ChannelManager;
		private int m_Id;
		private ChannelType m_Type;
		private string m_DisplayName;
		private IList<IChannelBase> m_Channels;

		#endregion
	}
}
