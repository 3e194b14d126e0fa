/*
 * Master page class for the site layout; it declares fields for the head and main content
 * placeholders and the form, and its load handler does nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace iTVCenter
{
    /// <summary>
    /// Summary description for Site.
    /// </summary>
    public class SiteCommon : MasterPage
    {
        protected ContentPlaceHolder head;
        protected HtmlForm form;
        protected ContentPlaceHolder ContentPlaceHolderMain;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
