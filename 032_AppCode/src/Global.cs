/*
 * Sets up one shared ServiceClient in application state at application start and terminates it at
 * application end. Each new session reads the user's session id and the client address from
 * request headers, then records the user id and whether the address is private. It also builds a
 * per-session translator whose culture follows the user's remote "Language" setting. Session_Start
 * relies on Application_Start having stored the client; without it the user and language steps are
 * skipped, but the translator is still created.
 */
using System;
using System.Web;
using System.Globalization;
using System.IO;
using WELTETIX.TV.Remoting;
using WELTETIX.Translation;
using WELTETIX.Misc.IO;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        #region Keys for Navigation/State Memory

        /// <summary>
        /// Keys into Application and Session state, shared with pages that read these values.
        /// </summary>
        public const string KeyUserId = "User";
        public const string KeyIsLocal = "LocalRequest";
        public const string KeyServiceClient = "ServiceClient";
        public const string KeyProgressReferrer = "Progress.Referrer";

        #endregion

        public static Global Current { get; private set; }

        protected void Application_Start(object sender, EventArgs e)
        {
            Current = this;

            object o = Application[KeyServiceClient];
            // A client is created and initialized only when none is stored yet, so an existing
            // instance is never replaced.
            if (null == o)
            {
                var client = new ServiceClient();
                client.Initialize();
                
                Application[KeyServiceClient] = client;
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // gets user from header parameter
            SetupUser();

            // check if local access. 
            bool isLocal = false;

            // 'remote_addr' variable injected by nginx mod server
            string remoteAddress = Request.Headers["remote_addr"];
            // When the header is missing or empty, isLocal stays false, so the session is treated
            // as non-local.
            if (!string.IsNullOrEmpty(remoteAddress))
            {
                // take ip from header parameter set by nginx
                isLocal = IPHelper.IsPrivateIp(remoteAddress);
            }

            Session[KeyIsLocal] = isLocal;

            // init detection of referrer
            Session[KeyProgressReferrer] = string.Empty;

            // create translator
            CreateTranslator();
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            var client = Application[KeyServiceClient] as ServiceClient;
            if( null != client )
            {
                // Any exception from Terminate is swallowed, so the application slot is still
                // cleared during shutdown.
                try
                {
                    client.Terminate();
                }
                catch
                {
                }

                Application[KeyServiceClient] = null;
            }
        }

        /// <summary>
        /// Returns false when there is no client or no session id header, leaving
        /// Session[KeyUserId] unset; Session_Start ignores the result either way.
        /// </summary>
        private bool SetupUser()
        {
            ServiceClient client = Application[KeyServiceClient] as ServiceClient;
            if (null == client)
                return false;

            // grab 'shared' user session id from header parameter
            string sessionId = Request.Headers["__tiny_sessid"];
            if (string.IsNullOrEmpty(sessionId))
                return false;

            Session[KeyUserId] = sessionId;

            // automatically create user data 
            client.GetRemoteUserData(sessionId, "DisplayName");
            return true;
        }

        private void CreateTranslator()
        {
            ITranslator translator = new Translator();
            
            // translations must be copied to those folders.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            root = Path.Combine(root, "Translation");
            translator.Add(new XmlTranslatorProvider(root, "iTVCenter"), true);

            // get user's language from service and re-configure our local translator
            ServiceClient client = Application[KeyServiceClient] as ServiceClient;
            if( null != client )
            {
                // This is null when SetupUser found no session id, and it is passed to the service
                // as is.
                string userId = Session[KeyUserId] as string;
                string id = client.GetRemoteUserData(userId, "Language") as string;
                if( !String.IsNullOrEmpty( id ) )
                {
                    // The remote value is matched as a two-letter code: for "de", the first
                    // returned specific culture with that language, such as de-DE, becomes
                    // current. If nothing matches, the translator keeps its default culture.
                    CultureInfo[] cultures = translator.Cultures(GetCulturesMode.CreateSpecificCultures);
                    foreach( var culture in cultures )
                    {
                        if( culture.TwoLetterISOLanguageName == id )
                        {
                            translator.CurrentCulture = culture;
                            break;
                        }
                    }
                }
            }

            // store translator for page access
            Session.Add("ITranslator", translator);
        }
    }
}
