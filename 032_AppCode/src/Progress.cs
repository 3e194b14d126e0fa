/*
 * Intermediate page between the channel or gallery listing and the player. Coming from a listing,
 * it stores that referrer in session and renders with Url set to the same request aimed at the
 * channel preview page. Coming from anywhere else, it redirects back to the stored listing. It
 * redirects to the default page when nothing is stored or there is no referrer.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using WELTETIX.Misc.Media;

namespace iTVCenter 
{
    /// <summary>
    /// Summary description for Progress.
    /// </summary>
    public class Progress : BasePage 
    {
        protected Literal Literal2;
        protected Literal Literal1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                bool redirect = false;

                // initialize forwarding URL
                string pathDefault = null;
                if (null != Request.UrlReferrer)
                {
                    // The referrer is lower-cased so the match against the listing paths ignores
                    // case.
                    string requestfull = Request.UrlReferrer.ToString().ToLowerInvariant();
                    if (requestfull.Contains(TvUriPath.ChannelsGet.ToLowerInvariant()) ||
                        requestfull.Contains(TvUriPath.GalleryGet.ToLowerInvariant()))
                    {
                        // store calling request in session state
                        Session["Progress.Referrer"] = requestfull;
                        pathDefault = Request.RawUrl.Replace(TvUriPath.Progress, TvUriPath.ChannelPreview);
                    }
                    else
                    {
                        // read request coming from player
                        pathDefault = Session["Progress.Referrer"] as string;
                        redirect = true;
                    }
                }

                // Title falls back to "Progress" only when the Name parameter is absent; an empty
                // value is kept.
                Title = Request.QueryString["Name"];
                if (null == Title)
                    Title = "Progress";

                if (string.IsNullOrEmpty(pathDefault))
                {
                    pathDefault = Request.RawUrl.Replace(TvUriPath.Progress, TvUriPath.Default);
                    redirect = true;
                }

                if (redirect)
                {
                    Response.Redirect(pathDefault, false);
                    return;
                }

                Url = pathDefault;

                DataBind();
            }
        }

        public string Url { get; set; }
    }

}
