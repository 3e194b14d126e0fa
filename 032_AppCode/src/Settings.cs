/*
 * Settings page where a user picks interface language, channel list, aspect ratio and the encoding
 * presets for local and internet access, all stored per user on the remote service. The small info
 * classes pair a display name with the id written to the service. Each request rebuilds the option
 * lists in a fixed order. The first request selects the stored values and remembers the selected
 * indices in view state. A postback compares each dropdown with its remembered index and writes
 * only the changed values.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using WELTETIX.TV.Remoting;
using System.Globalization;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for ProfileInfo.
    /// </summary>
    public class ProfileInfo
    {
        /// <summary>
        /// Id is the preset file name that LiveTV puts into stream links; DisplayName is its
        /// localized label.
        /// </summary>
        public ProfileInfo(string displayName, string id)
        {
            DisplayName = displayName;
            Id = id;
        }
        public string DisplayName
        {
            get;
            set;
        }
        public string Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Summary description for LanguageInfo.
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// Id is a two-letter ISO language code, the value stored under "Language".
        /// </summary>
        public LanguageInfo(string displayName, string id)
        {
            DisplayName = displayName;
            Id = id;
        }
        public string DisplayName
        {
            get;
            set;
        }
        public string Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Summary description for ChannelListInfo.
    /// </summary>
    public class ChannelListInfo
    {
        /// <summary>
        /// Id 0 is used for the all-channels entry; other ids come from the service's channel
        /// lists.
        /// </summary>
        public ChannelListInfo(string displayName, int id)
        {
            DisplayName = displayName;
            Id = id;
        }
        public string DisplayName
        {
            get;
            set;
        }
        public int Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Summary description for AspectRatioInfo.
    /// </summary>
    public class AspectRatioInfo
    {
        /// <summary>
        /// DisplayName and Id are the same "nominator:denominator" text, and Id is matched against
        /// the stored AspectRatio string, such as the default "16:9".
        /// </summary>
        public AspectRatioInfo(int nominator, int denominator )
        {
            Fraction = new Fraction(nominator, denominator);
        }

        public Fraction Fraction
        {
            get;
            set;
        }

        public string DisplayName
        {
            get
            {
                return string.Format( "{0}:{1}", Fraction.Nominator, Fraction.Denominator );
            }
        }
        public string Id
        {
            get
            {
                return string.Format("{0}:{1}", Fraction.Nominator, Fraction.Denominator);
            }
        }
    }

    public class Settings : BasePage
    {
        protected Header MyHeader;
        protected DropDownList DropDownListLanguage;
        protected DropDownList DropDownListChannelList;
        protected DropDownList DropDownListAspectRatio;
        protected DropDownList DropDownListProfileLocal;
        protected DropDownList DropDownListProfileInternet;
        protected Literal Literal1;

        public IList<ChannelListInfo> ChannelLists
        {
            get
            {
                return m_ChannelLists;
            }
        }
        public IList<LanguageInfo> Languages
        {
            get
            {
                return m_Languages;
            }
        }

        public IList<AspectRatioInfo> AspectRatios
        {
            get
            {
                return m_AspectRatios;
            }
        }

        public IList<ProfileInfo> Profiles
        {
            get
            {
                return m_Profiles;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists must be rebuilt before Save on a postback, because Save maps each
            // dropdown's SelectedIndex back to an entry by position.
            InitLanguages();
            InitProfiles();
            InitChannelLists();

            if( IsPostBack )
            {
                Save();
            }
            else
            {
                DataBind();

                ServiceClient client = ServiceClient;
                // Without a client or user id, nothing is preselected and no indices are stored in
                // view state.
                if( null == client )
                    return;

                string userId = UserId;
                if( String.IsNullOrEmpty( userId ) )
                    return;

                // select preferences
                int idxLanguage = IndexOfLanguage(client.GetRemoteUserData(userId, "Language") as string);
                // An unknown or missing language falls back to the first entry.
                if( idxLanguage < 0)
                    idxLanguage = 0;
                
                int idxChannelList = -1;
                object oChannelList = client.GetRemoteUserData(userId, "ChannelList");
                if (null != oChannelList)
                {
                    // A stored channel list must be an int; the cast throws otherwise, and nothing
                    // here catches it.
                    idxChannelList = IndexOfChannelList((int)oChannelList);
                }
                if (idxChannelList < 0)
                    idxChannelList = m_ChannelLists.Count > 1 ? 1 : 0;

                string profileLocal = client.GetRemoteUserData(userId, "ProfileLocal") as string;
                if( String.IsNullOrEmpty( profileLocal ) )
                    profileLocal = "iPhone.H264(480x320_700kb).stream.ffpreset";

                string profileInternet = client.GetRemoteUserData(userId, "ProfileInternet") as string;
                if( String.IsNullOrEmpty( profileInternet ) )
                    profileInternet = "iPhone.H264(320x240_150kb).stream.ffpreset";

                string aspectRatio = client.GetRemoteUserData(userId, "AspectRatio") as string;
                if( String.IsNullOrEmpty(aspectRatio) )
                    aspectRatio = "16:9";

                // These lookups return -1 when the stored id is not one of the built-in entries.
                int idxProfileLocal = IndexOfProfile( profileLocal );
                int idxProfileInternet = IndexOfProfile( profileInternet );
                int idxAspectRatio = IndexOfAspectRatio(aspectRatio);
                
                // select language in dropdown
                DropDownListLanguage.SelectedIndex = idxLanguage;
                // Each initial index is kept in view state so Save on the next postback can tell
                // which dropdowns the user changed.
                ViewState["IdxLanguage"] = idxLanguage;
                
                // select channels
                DropDownListChannelList.SelectedIndex = idxChannelList;
                ViewState["IdxChannelList"] = idxChannelList;
                
                // select aspect ratio in dropdown
                DropDownListAspectRatio.SelectedIndex = idxAspectRatio;
                ViewState["IdxAspectRatio"] = idxAspectRatio;

                // select profile in dropdown
                DropDownListProfileLocal.SelectedIndex = idxProfileLocal;
                ViewState["IdxProfileLocal"] = idxProfileLocal;

                // select profile in dropdown
                DropDownListProfileInternet.SelectedIndex = idxProfileInternet;
                ViewState["IdxProfileInternet"] = idxProfileInternet;

            }
        }

        private void InitProfiles()
        {
            m_Profiles.Clear();

            // Without a session translator the list stays empty.
            ITranslator t = Session["ITranslator"] as ITranslator;
            if (null == t)
                return;

            // Seven fixed size and bitrate combinations, each giving a name key "Profile.<entry>"
            // and a preset id; for example "480x320_700kb" gives
            // "iPhone.H264(480x320_700kb).stream.ffpreset", the default local preset.
            string[] resolutions = new string[]
            {
                "320x240_96kb",
                "320x240_150kb",
                "320x240_300kb",

                "480x320_300kb",
                "480x320_500kb",
                "480x320_700kb",
                "480x320_1000kb"
            };

            foreach (string resolution in resolutions)
            {
                string name = t.Localize(string.Format("Profile.{0}", resolution));
                string id = string.Format("iPhone.H264({0}).stream.ffpreset", resolution);
                m_Profiles.Add(new ProfileInfo(name, id));
            }
        }

        private int IndexOfProfile( string id )
        {
            for( int i = 0; i < m_Profiles.Count; i++ )
                if( m_Profiles[i].Id == id )
                    return i;

            return -1;
        }

        private void InitLanguages()
        {
            m_Languages.Clear();

            ITranslator t = Session["ITranslator"] as ITranslator;
            if( null == t )
                return;

            var d = Global.Current;

            // One entry per culture the translator reports; if two cultures share a two-letter
            // code, IndexOfLanguage finds only the first.
            CultureInfo[] cultures = t.Cultures(GetCulturesMode.CreateSpecificCultures);
            foreach( var culture in cultures)
            {
                LanguageInfo info = new LanguageInfo( culture.NativeName, culture.TwoLetterISOLanguageName );
                m_Languages.Add( info );
            }
        }

        private int IndexOfLanguage( string id )
        {
            if( String.IsNullOrEmpty( id ) )
                return -1;

            for( int i = 0; i < m_Languages.Count; i++ )
                if( m_Languages[i].Id == id )
                    return i;

            return -1;
        }

        private void InitChannelLists()
        {

            // The all-channels entry with id 0 comes first, which is why the first-request default
            // prefers index 1 for a real list. Without a translator nothing is added, and without
            // a client only this entry is.
            ITranslator t = Session["ITranslator"] as ITranslator;
            if (null == t)
                return;

            // all channels option
            m_ChannelLists.Add(new ChannelListInfo(t.Localize("Settings.AllChannels"), 0));

            // available channel lists
            ServiceClient client = ServiceClient;
            if (null == client)
                return;

            IList<IRemoteChannelList> lists = client.GetTvChannelLists();
            foreach (IRemoteChannelList list in lists)
            {
                m_ChannelLists.Add(new ChannelListInfo(list.DisplayName, list.Id));
            }

	    }

        private int IndexOfChannelList(int id)
        {
            for (int i = 0; i < m_ChannelLists.Count; i++)
                if (m_ChannelLists[i].Id == id)
                    return i;

            return -1;
        }


        private int IndexOfAspectRatio(string id)
        {
            if (String.IsNullOrEmpty(id))
                return -1;

            for (int i = 0; i < m_AspectRatios.Count; i++)
                if (m_AspectRatios[i].Id == id)
                    return i;

            return -1;
        }

        private void Save()
        {
            ServiceClient client = ServiceClient;
            if( null == client )
                return;

            string userId = UserId;
            if( String.IsNullOrEmpty( userId ) )
                return;

            // The cast assumes the first request stored this index. Only when the dropdown differs
            // from it is the new language sent and the remembered index updated.
            if (DropDownListLanguage.SelectedIndex != (int)ViewState["IdxLanguage"])
            {
                // update service
                string id = m_Languages[DropDownListLanguage.SelectedIndex].Id;
                client.SetRemoteUserData(userId, "Language", id);
                ViewState["IdxLanguage"] = DropDownListLanguage.SelectedIndex;
                
                // store to session
                ITranslator t = Session["ITranslator"] as ITranslator;
                if (null != t)
                {
                    // The session translator switches to the first culture with the chosen
                    // two-letter code, so later Localize calls use it.
                    CultureInfo[] cultures = t.Cultures(GetCulturesMode.CreateSpecificCultures);
                    foreach (var culture in cultures)
                    {
                        if (culture.TwoLetterISOLanguageName == id)
                        {
                            // should trigger a reload of the page
                            t.CurrentCulture = culture;
                            break;
                        }
                    }
                }
            }

            // The channel list is saved as the entry's int id, 0 for all channels, which LiveTV
            // reads back under the same key.
            if (DropDownListChannelList.SelectedIndex != (int)ViewState["IdxChannelList"])
            {
                // update service
                client.SetRemoteUserData(userId, "ChannelList", m_ChannelLists[DropDownListChannelList.SelectedIndex].Id);
                ViewState["IdxChannelList"] = DropDownListChannelList.SelectedIndex;
            }

            if( DropDownListProfileLocal.SelectedIndex != (int)ViewState["IdxProfileLocal"])
            {           
                // Profiles are saved as the preset id strings that LiveTV escapes into its stream
                // links.
                client.SetRemoteUserData(userId, "ProfileLocal", m_Profiles[DropDownListProfileLocal.SelectedIndex].Id);
                ViewState["IdxProfileLocal"] = DropDownListProfileLocal.SelectedIndex;
            }

            if (DropDownListProfileInternet.SelectedIndex != (int)ViewState["IdxProfileInternet"])
            {
                // update service
                client.SetRemoteUserData(userId, "ProfileInternet", m_Profiles[DropDownListProfileInternet.SelectedIndex].Id);
                ViewState["IdxProfileInternet"] = DropDownListProfileInternet.SelectedIndex;
            }
            if (DropDownListAspectRatio.SelectedIndex != (int)ViewState["IdxAspectRatio"])
            {
                // The aspect ratio is saved as its "N:D" id, the form LiveTV and
                // IndexOfAspectRatio expect.
                client.SetRemoteUserData(userId, "AspectRatio", m_AspectRatios[DropDownListAspectRatio.SelectedIndex].Id);
                ViewState["IdxAspectRatio"] = DropDownListAspectRatio.SelectedIndex;
            }

        }

        private IList<ChannelListInfo> m_ChannelLists = new List<ChannelListInfo>();
        private IList<ProfileInfo> m_Profiles = new List<ProfileInfo>();
        private IList<LanguageInfo> m_Languages = new List<LanguageInfo>();
        /// <summary>
        /// Fixed list of two entries, 4:3 at index 0 and 16:9 at index 1.
        /// </summary>
        private IList<AspectRatioInfo> m_AspectRatios = new List<AspectRatioInfo>{
            new AspectRatioInfo(4, 3), new AspectRatioInfo(16, 9)
            };
    }
}
