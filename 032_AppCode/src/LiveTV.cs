/*
 * Builds the Live TV channel list shown through a repeater. On the first request, UpdateChannels
 * asks the remote service for the user's channels and turns each of up to 100 into a ChannelInfo
 * with a stream link, a logo link and the current programme, and the page binds the list. Stream
 * links carry the user's stored encoding preset for local or internet access and the stored aspect
 * ratio, with defaults when none is stored.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WELTETIX.TV.Remoting;
using System.Collections.Generic;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for ChannelInfo.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Display row for one channel; all four values are preformatted strings ready for binding.
        /// </summary>
        public ChannelInfo(string displayName, string url, string urlLogo, string epgCurrent)
        {
            DisplayName = displayName;
            Url = url;
            UrlLogo = urlLogo;
            EpgCurrent = epgCurrent;
        }

        public string DisplayName
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
        public string UrlLogo
        {
            get;
            set;
        }
        public string EpgCurrent
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Summary description for LiveTV.
    /// </summary>
    public class LiveTV : BasePage
    {
        /// <summary>
        /// Upper bound on listed channels; a longer list is cut here and the warning is shown.
        /// </summary>
        private const int c_MaxChannels = 100;

        protected Header MyHeader;
        protected HtmlGenericControl toomuchchannelswarning;
        protected Literal TooMuchChannelsWarningLiteral;
        protected Repeater RepeaterChannels;
        
        public IList<ChannelInfo> Channels
        {
            get
            {
                return m_Channels;
            }
        }

        public string TooMuchChannelsWarning
        {
            get
            {
                return string.Format(Localize("LiveTV.TooMuchChannels"), c_MaxChannels);
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // query
                UpdateChannels();

                // show
                RepeaterChannels.DataSource = Channels;
                DataBind();
            }
        }

        private void UpdateChannels()
        {
            // Cleared first so the list holds only this call's results; if a remote call throws,
            // the catch below keeps whatever was added before the failure.
            m_Channels.Clear();

            try
            {
                // fetch everything from remote
                ServiceClient client = ServiceClient;
                if (null == client)
                    return;

                string userId = UserId;

                // -1 stands for no stored choice; a stored value that is not an int makes the cast
                // throw and ends the update in the catch.
                int channelListId = -1;
                object oChannelList = client.GetRemoteUserData(userId, "ChannelList");
                if (null != oChannelList)
                {
                    channelListId = (int)oChannelList;
                }

                // if specific channel list is not found try to select some valid list
                IList<IRemoteChannel> channels = client.GetChannels(channelListId);
                // Fallback order: the stored list or -1, then the first list the service offers,
                // then id 0, which Settings presents as all channels.
                if (null == channels)
                {
                    IList<IRemoteChannelList> lists = client.GetTvChannelLists();
                    if (null != lists && lists.Count > 0)
                    {
                        channels = client.GetChannels(lists[0].Id);
                    }
                }

                // if still nothing is found, try all channels
                if (null == channels)
                {
                    channels = client.GetChannels(0);
                }
                
                // process
                if (null != channels)
                {
                    // profile always from remote
                    string profile;
                    // The preset depends on whether the session came from the local network; it is
                    // escaped because it goes into each stream link's preset parameter.
                    bool isLocal = IsLocalNetwork;
                    if (isLocal)
                    {
                        profile = client.GetRemoteUserData(userId, "ProfileLocal") as string;
                        if (String.IsNullOrEmpty(profile))
                            profile = "iPhone.H264(480x320_700kb).stream.ffpreset";
                    }
                    else
                    {
                        profile = client.GetRemoteUserData(userId, "ProfileInternet") as string;
                        if (String.IsNullOrEmpty(profile))
                            profile = "iPhone.H264(320x240_150kb).stream.ffpreset";
                    }
                    profile = Uri.EscapeDataString(profile);

                    // aspect ratio is required for frame view
                    string aspectRatio = client.GetRemoteUserData(userId, "AspectRatio") as string;
                    if (String.IsNullOrEmpty(aspectRatio))
                        aspectRatio = "16:9";
                    aspectRatio = Uri.EscapeDataString(aspectRatio);

                    // For example, 150 channels give channelcount 100 and make the warning
                    // visible, while 40 channels list all 40 and hide it.
                    int channelcount = Math.Min(channels.Count, c_MaxChannels);
                    // Shared logo link prefix ending in the name parameter; each channel's display
                    // name is appended to it.
                    string urilogologo = string.Format("{0}?{1}={2}&{3}=", 
                        TvUriPath.Resource,
                        TvUriPath.ParamType, (int)TvResource.ChannelLogo,
                        TvUriPath.ParamName );

                    // One UTC instant is used for all channels, so every EPG lookup asks for the
                    // same moment, with start and end both set to it.
                    DateTime now = DateTime.UtcNow;
                    for (int i = 0; i < channelcount; i++)
                    {
                        IRemoteChannel iChannel = channels[i];

                        string url = string.Format("{0}?channel={1}&name={2}&preset={3}&aspect={4}",
                            TvUriPath.Progress,
                            iChannel.Id.ToString(),
                            Uri.EscapeDataString(iChannel.DisplayName),
                            profile,
                            aspectRatio);

                        // bind to current epg entry
                        string epg;
                        IList<IRemoteEpgEntry> epgEntries = client.GetEpgEntries(iChannel.Id, now, now);
                        if (null != epgEntries && epgEntries.Count > 0)
                        {
                            // Only the first returned entry is shown, as local start and end times
                            // plus title, using the current culture's short time pattern.
                            epg = string.Format("{0}-{1} {2}",
                                epgEntries[0].StartTime.ToLocalTime().ToShortTimeString(),
                                epgEntries[0].EndTime.ToLocalTime().ToShortTimeString(),
                                epgEntries[0].Title);
                        }
                        else
                        {
                            // A single space fills the programme text when no entry is found.
                            epg = " "; // no content
                        }

                        m_Channels.Add(new ChannelInfo(
                            iChannel.DisplayName,
                            url,
                            urilogologo + iChannel.DisplayName,
                            epg));
                    }

                    toomuchchannelswarning.Visible = channelcount < channels.Count;
                }
            }
            catch
            {
            }
        }

        private IList<ChannelInfo> m_Channels = new List<ChannelInfo>();
    }
}
