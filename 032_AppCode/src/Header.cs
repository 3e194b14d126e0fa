/*
 * User control for the page header, with optional back and settings buttons. It keeps the back
 * link target in session under "Header.BackPage". On a first, non-postback request,
 * InitializePageBack picks that target from the current path and the referrer, and both Page_Load
 * and the BackPage getter run it. Postbacks reuse the stored value, and the back button redirects
 * to it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using WELTETIX.Translation;
using WELTETIX.Misc.Media;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for Header.
    /// </summary>
    public class Header : UserControl
    {
        protected Button ButtonBack;
        protected Literal Literal1;
        protected Image ImageSettings;

        public string Localize( string toLocalize )
        {
            ITranslator t = Session["ITranslator"] as ITranslator;
            if( null != t )
                return t.Localize( toLocalize );

            return toLocalize;
        }


        public bool ShowBackButton
        {
            get
            {
                return m_ShowBackButton;
            }
            set
            {
                m_ShowBackButton = value;
            }
        }

        public bool ShowSettingsButton
        {
            get
            {
                return m_ShowSettingsButton;
            }
            set
            {
                m_ShowSettingsButton = value;
            }
        }


        public string Title
        {
            get;
            set;
        }

        #region Page Back

        public string BackPage
        {
            get
            {
                // only required on first access
                InitializePageBack();

                // get 'from session'
                string path = Session["Header.BackPage"] as string;
                
                // An empty session value, for instance when no earlier request set one, falls back
                // to the default page.
                if (string.IsNullOrEmpty(path))
                    path = TvUriPath.Default;

                return path;
            }
            set
            {
                Session.Add("Header.BackPage", value);
            }
        }

        public string BackTitle
        {
            get
            {
                // The title key is the back target's page name plus ".Title", so it follows
                // whatever BackPage resolves to, including the default fallback.
                string key = TvUriPath.Uri2PageTitle(BackPage);
                key += ".Title";
                return Localize(key);
            }
        }

        #endregion

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // show or hide buttons
            ButtonBack.Visible = ShowBackButton;
            ImageSettings.Visible = ShowSettingsButton;

            if( !IsPostBack )
            {
                InitializePageBack();
            }
        }

        protected void OnBackClicked( object sender, EventArgs e )
        {
            // Passing false lets the current request finish instead of ending it with a
            // ThreadAbortException.
            Response.Redirect(BackPage, false);
        }

        private void InitializePageBack()
        {
            if (IsPostBack)
                return;

            // remember page from request for parent/last page
            string lastpage = (Request.UrlReferrer != null) ?
                Request.UrlReferrer.ToString() : TvUriPath.Default;

            // A top-level page goes back to Home, and a reload of the same page goes back to the
            // default page. A referrer that is a master page becomes the target. Any other
            // referrer leaves the value stored by an earlier request in place.
            if (TvUriPath.IsTopPage(Request.FilePath))
            {
                // top level page
                BackPage = TvUriPath.Home;
            }
            else if (TvUriPath.Uri2FilePath(lastpage) == Request.FilePath)
            {
                // coming from same page, e.g. reload
                BackPage = TvUriPath.Default;
            }
            else if (TvUriPath.IsMasterPage(lastpage))
            {
                BackPage = lastpage;
            }
        }

        private bool m_ShowBackButton            = true;
        private bool m_ShowSettingsButton        = true;
    }
}
