/*
 * Adds UI display data to the channel model and converts channels to and from the short text form
 * kept in settings. AppChannel builds an EPG tooltip from the near entries. It substitutes a
 * localized name for an empty name. It caches a DisplayChannelListIndexInfo, which its
 * OnPropertyChanged override clears when the list index or numbering mode changes.
 * GetSettingsStringFromChannel writes "id", "virtualId.deviceId" or "AV.inputId".
 * GetChannelFromSettingsString reads those forms back, checking a given channel list before the
 * configuration. DisplayChannelListIndexInfo holds the number shown for a channel and orders
 * channels by it.
 */
using System;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;
using WELTETIX.WPFCore;

namespace TvApp
{
    public class AppChannel : Channel
    {
        #region Constructors

        public AppChannel()
        { }

        public AppChannel(IChannelBase channel)
            : base(channel)
        { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Builds up to two lines, current entry then next, each as "start - end title", with times
        /// formatted in the "t" short-time pattern of the translator's culture. With no current
        /// entry the text starts as the localized no-EPG message, and a next entry is still
        /// appended after it on a new line.
        /// </summary>
        public string EpgInfo
        {
            get
            {
                IEpgEntry currEntry;
                IEpgEntry nextEntry;
                EpgHelper.GetNearEpg(this, DateTime.UtcNow, out currEntry, out nextEntry);
                UtcDateTimeToStringValueConverter conv = new UtcDateTimeToStringValueConverter();
                string epgInfo = Translator.Global.Localize("ToolTip.NoEpg");               
                if (currEntry != null)
                    epgInfo = string.Format("{0} - {1} {2}", conv.Convert(currEntry.StartTime, typeof(DateTime), "t", Translator.Global.CurrentCulture),
                                                             conv.Convert(currEntry.EndTime, typeof(DateTime), "t", Translator.Global.CurrentCulture), currEntry.Title);
                if (nextEntry != null)
                    epgInfo += string.Format("\n{0} - {1} {2}", conv.Convert(nextEntry.StartTime, typeof(DateTime), "t", Translator.Global.CurrentCulture),
                                                                conv.Convert(nextEntry.EndTime, typeof(DateTime), "t", Translator.Global.CurrentCulture), nextEntry.Title);
                return epgInfo;
            }
        }
        /// <summary>
        /// Gets or sets the user-selected display name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string name = base.DisplayName;

                // Only an exactly empty name is replaced; a null base name is returned as null.
                if (name == string.Empty)
                    name = Translator.Global.Localize("TV.UnknownChannelName");

                return name;
            }
            set { base.DisplayName = value; }
        }


		/// <summary>
		/// Cached display number; null means the next read rebuilds it, which OnPropertyChanged
		/// forces.
		/// </summary>
		DisplayChannelListIndexInfo m_DisplayChannelListIndexInfo = null;
        public DisplayChannelListIndexInfo DisplayChannelListIndexInfo
        {
            get
            {
	            if (m_DisplayChannelListIndexInfo == null)
                {
			        // The setting is read only when the cache is empty. The list index is
			        // zero-based, so index 0 shows as 1; major/minor mode ignores the index.
			        if (App.Current.SettingsBag.UseMajorMinorChannelIds)
				        m_DisplayChannelListIndexInfo = new DisplayChannelListIndexInfo(MajorChannelNo, MinorChannelNo);
			        else
				        m_DisplayChannelListIndexInfo = new DisplayChannelListIndexInfo(ChannelListIndex + 1);
		        }
		        return m_DisplayChannelListIndexInfo;
            }            
        }

        public string DisplayChannelListIndex
        {
            get { return DisplayChannelListIndexInfo.ToString();  }
        }

        #endregion

        /// <summary>
        /// Routes through the override below, so passing "ChannelListIndex" here also clears the
        /// cached display number.
        /// </summary>
        public void FirePropertyChanged(String changedPropertyName)
        {
            OnPropertyChanged(changedPropertyName);
        }

        #region Serialization and De-Serialization of AppChannels

        public static IChannelBase GetChannelFromSettingsString(IConfiguration configuration, IChannelList channelList, string settingsChannel)
        {
            // Null or empty text yields null; a non-integer part makes int.Parse throw instead.
            if (string.IsNullOrEmpty(settingsChannel))
                return null;

            //0 - tv channel
            //0.0 - device channel
            //AV.0 - av input
            string[] info = settingsChannel.Split('.');
            IChannelBase channel = null;
            // Only the first two parts are read. Example: "5.12" asks the channel mapper for
            // device channel 12; if that is null it falls back to channel 5, from channelList and
            // then the channel manager. "AV.3" wraps input config 3 in an AppInputChannel.
            if (info.Length > 1)
            {
                int id = int.Parse(info[1]);
                switch (info[0])
                {
                    case "AV":
                        {
                            // Ids of zero or below never resolve here or in the channel branches.
                            if (id > 0)
                            {
                                IInputConfig inputConfig = (IInputConfig)configuration.InputConfigManager.Get(id, typeof(InputConfig));
                                if (inputConfig != null)
                                    channel = new AppInputChannel(inputConfig);
                            }
                            break;
                        }
                    default:
                        {
                            if (id > 0)
                                channel = configuration.ChannelMapper.GetDeviceChannel(id);
                            if (channel == null)
                            {
                                id = int.Parse(info[0]);
                                if (id > 0)
                                {
                                    if (channelList != null)
                                        channel = GetChannelInChannelList(id, channelList);
                                    if (channel == null)
                                        channel = configuration.ChannelManager.ChannelGet(id, typeof(AppChannel));
                                }
                            }
                            break;
                        }
                }
            }
            else
            {
                // A plain channel id; the list is searched first, so a channel it holds is
                // returned as the list's own instance.
                int id = int.Parse(info[0]);
                if (id > 0)
                {
                    if (channelList != null)
                        channel = GetChannelInChannelList(id, channelList);
                    if (channel == null)
                        channel = configuration.ChannelManager.ChannelGet(id, typeof(AppChannel));
                }
            }

            return channel;
        }

        public static string GetSettingsStringFromChannel(IChannelBase channel)
        {
            string settingsChannel = null;
            // Each matching cast overwrites the previous result, so an object matching several
            // interfaces is saved in the last form: AV over device over plain. Null or any other
            // type gives null.
            IChannel c0 = channel as IChannel;
            if (c0 != null)
                settingsChannel = string.Format("{0}", c0.Id);
            IDeviceChannel c1 = channel as IDeviceChannel;
            if (c1 != null)
                settingsChannel = string.Format("{0}.{1}", c1.VirtualChannelId, c1.Id);
            IInputChannel c2 = channel as IInputChannel;
            if (c2 != null)
                settingsChannel = string.Format("AV.{0}", c2.Id);


            return settingsChannel;
        }
        #endregion

        /// <summary>
        /// Compares the given id to the id's in the given list.
        /// 
        /// If a match is found the channel corresponding to said id
        /// is returned else <c>null</c>is returned.
        /// </summary>
        /// <param name="channelId">The channel id.</param>
        /// <param name="list">The list to search in.</param>
        /// <returns>The found <c>IChannelBase</c> or <c>null</c> if no match was found.</returns>
        public static IChannelBase GetChannelInChannelList(int channelId, IChannelList list)
        {
            // Id 0 means no channel and is never searched for.
            if (channelId == 0)
                return null;

            if (list == null)
                return null;

            int listIndex = list.IndexOf(channelId);

            return listIndex < 0 ? null : list[listIndex];
        }

        /// <summary>
        /// Compares the given channel id to the id's in the given list.
        /// 
        /// If a match is found the channel corresponding to said id
        /// while still containing the attached device information if any
        /// is returned instead of the original channel.
        /// 
        /// If no match is found the original channel is returned.
        /// </summary>
        /// <param name="channel">The original channel.</param>
        /// <param name="list">The list to search in.</param>
        /// <returns>The <c>IChannelBase</c>.</returns>
        public static IChannelBase GetChannelInChannelList(IChannelBase channel, IChannelList list)
        {
            if (channel == null)
                return null;

            if (list == null)
                return channel;

            // Matching is by id only, so the list's instance replaces the passed one; the passed
            // channel comes back when the list is null or lacks the id.
            int listIndex = list.IndexOf(channel.Id);

            return listIndex < 0 ? channel : list[listIndex];
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // After the original change is raised, the cache is dropped so the next read rebuilds
            // it, and the derived properties are announced through base, which does not re-enter
            // this switch.
            switch (propertyName)
            {
                case "UseMajorMinorChannelIds":
                case "ChannelListIndex":
                    m_DisplayChannelListIndexInfo = null;
                    base.OnPropertyChanged("DisplayChannelListIndex");
                    base.OnPropertyChanged("DisplayChannelListIndexInfo");
                    break;
            }
        }

    }

    #region DisplayChannelListIndexInfo
    /// <summary>
    /// Holds two nos for a major/minor channel support.
    /// </summary>
    public class DisplayChannelListIndexInfo : IComparable
    {
        #region private data
		/// <summary>
		/// Stays 0 for major/minor instances, which makes CompareTo fall through to major and
		/// minor.
		/// </summary>
		private int m_Index = 0;
		private int m_Major = 0;
		private int m_Minor = 0;
		/// <summary>
		/// Set once in the constructor; ToString returns it unchanged.
		/// </summary>
		private string m_DisplayName = string.Empty;
		#endregion
        #region constructors
		public DisplayChannelListIndexInfo(int index)
        {
			m_Index = index;
			m_DisplayName = m_Index.ToString();
		}
        public DisplayChannelListIndexInfo(int major, int minor)
        {
			m_Major = major;
			m_Minor = minor;
			m_DisplayName = WELTETIX.TV.Helper.ChannelHelper.ChannelNo2String(major, minor);
		}
        #endregion
        #region Overrides
        public override string ToString() 
        {
	        return m_DisplayName; 
	    }
	    #endregion

	    #region IComparable
        public int CompareTo(object obj) 
        {
	        // obj must be a DisplayChannelListIndexInfo; another type makes the cast throw and
	        // null fails on the first field read.
	        DisplayChannelListIndexInfo other = (DisplayChannelListIndexInfo)obj;
	        // A positive index decides alone. Otherwise majors are compared, then minors: 2.1
	        // against 2.3 has equal majors, so the minor comparison is negative and 2.1 sorts
	        // first.
	        if (m_Index > 0) 
	        {
		        return m_Index.CompareTo(other.m_Index);
	        }

	        int val = m_Major.CompareTo(other.m_Major);
	        if (val != 0) 
	        {
		        return val;
	        }

	        return m_Minor.CompareTo(other.m_Minor);
	    }
        #endregion
    }

    #endregion

}
