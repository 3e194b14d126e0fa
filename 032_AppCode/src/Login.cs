/*
 * Login page that checks a PIN against the one stored for the user on the remote service. On
 * success it records the login and redirects onward. A successful login also sets a per-network
 * ask-once flag, and later first requests skip the PIN prompt while that flag reads true.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WELTETIX.TV.Remoting;
using WELTETIX.Misc.Util;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for LoginPage.
    /// </summary>
    public class Login : BasePage 
    {
        protected Header MyHeader;
        protected Literal TextDescription;
        protected HtmlGenericControl invalidpin;
        protected Literal Literal1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            DataBind();

            if (IsPostBack)
            {
                // The stored PinCode value is compared with the MD5 hash of the typed PIN, so it
                // must be stored already hashed; an empty input stays unhashed.
                string PIN = GetMD5HashPIN();
                string inputpin = Request.Form["inputpin"];

                if (!string.IsNullOrEmpty(inputpin))  
                    inputpin = StringHelper.GetMD5Hash(inputpin);

                if (PIN == inputpin)
                    RedirectOnLoginOk();
                else
                    invalidpin.Visible = true;
            }
            else
            {
                invalidpin.Visible = false;
                if( DoSkipLogin() )
                {
                    RedirectOnLoginOk();
                }
            }
        }

        private string GetMD5HashPIN()
        {
            string PIN = null;
            try
            {
                var client = ServiceClient;
                if (null != client)
                {
                    var user = Session[Global.KeyUserId] as string;
                    PIN = client.GetRemoteUserData(user, "PinCode") as string;
                }
            }
            catch
            {
            }

            // A missing or unreadable stored PIN becomes a fixed non-empty text, so an empty input
            // can never equal it.
            if (string.IsNullOrEmpty(PIN))
                PIN = "get pin from client ifc failed";
            return PIN;
        }

        private void RedirectOnLoginOk()
        {
            ServiceClient client = ServiceClient;
            // Without a client or user id the method returns without redirecting, and the page
            // renders as usual.
            if (null == client)
                return;

            string userId = UserId;
            if (String.IsNullOrEmpty(userId))
                return;

            // The local flag names are used when the session came from the local network, the
            // internet ones otherwise.
            string enabled = IsLocalNetwork ? "EnabledLocal" : "EnabledInternet";
            client.SetRemoteUserData(userId, enabled, true);
            client.SetRemoteUserData(userId, "LastLogin", DateTime.Now);

            string pinaskonce = IsLocalNetwork ? "PinAskOnceLocal" : "PinAskOnceInternet";
            client.SetRemoteUserData(userId, pinaskonce, true);

            Response.AddHeader(enabled, "true");

            string path = Request.QueryString["request"];
            if (string.IsNullOrEmpty(path) || !IsLocalPath(path))
                path = MyHeader.BackPage;
            
            Response.Redirect(path, false);
        }

        private static bool IsLocalPath(string path)
        {
            // Paths beginning with two slashes or with backslash forms are rejected outright.
            if (path.StartsWith("//") || path.StartsWith("/\\") || path.StartsWith("\\"))
                return false;
            Uri uri;
            return Uri.TryCreate(path, UriKind.Relative, out uri);
        }

        private bool DoSkipLogin()
        {
            try
            {           
                ServiceClient client = ServiceClient;
                if( null == client )
                    return false;

                string userId = UserId;
                if( String.IsNullOrEmpty( userId ) )
                    return false;

                string pinaskonce = IsLocalNetwork ? "PinAskOnceLocal" : "PinAskOnceInternet";
                object o = client.GetRemoteUserData(userId, pinaskonce);
                if (null == o)
                    return false;

                // A stored value that is not a bool throws here, and the catch turns it into
                // false.
                return (bool)o;
            }
            catch
            {
            }

            return false;
        }
    }
}
