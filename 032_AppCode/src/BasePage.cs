/*
 * Base class for the site's pages. It reads the translator and user data from the session and the
 * service client from application state. Localize falls back to the input text, and the version
 * and demo texts are built through it.
 */
using System;
using System.Web;
using WELTETIX.TV.Remoting;
using WELTETIX.Translation;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for BasePage
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the input unchanged when the session holds no translator, so callers treat a
        /// result equal to the key as untranslated.
        /// </summary>
        public string Localize( string toLocalize )
        {
            ITranslator t = Session["ITranslator"] as ITranslator;
            if( null != t )
                return t.Localize( toLocalize );

            return toLocalize;
        }

        public ServiceClient ServiceClient
        {
            get
            {
                return Application["ServiceClient"] as ServiceClient;
            }
        }

        public string UserId
        {
            get
            {
                return Session[Global.KeyUserId] as string;
            }
        }

        public bool IsLocalNetwork
        {
            get
            {
                // Unboxing requires the session to hold a bool under this key; a missing entry
                // throws instead of yielding false.
                return ( bool )Session[Global.KeyIsLocal];
            }
        }

        protected string VersionText
        {
            get
            {
                // Any failure of the remote version call is swallowed and reported as the fixed
                // fallback text.
                try
                {
                    ServiceClient client = Application["ServiceClient"] as ServiceClient;
                    if( null != client )
                    {
                        return string.Format( Localize( "Version" ), client.GetApplicationVersionString() );
                    }
                }
                catch
                {
                }

                return "Version unknown";
            }
        }

        protected string DemoText
        {
            get
            {
                string days = Request.QueryString["Demo"];
                int iDays;
                // Returns null unless the Demo query value parses as an integer; for Demo=5 the
                // Demo.DaysLeft format receives "5".
                if( !string.IsNullOrEmpty( days ) && int.TryParse( days, out iDays ) )
                {
                    return string.Format( Localize( "Demo.DaysLeft" ), iDays.ToString() );
                }

                return null;
            }
        }

    }
}
