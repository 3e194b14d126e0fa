using System;
using System.Web;

namespace iTVCenter 
{
    /// <summary>
    /// Summary description for Gallery
    /// </summary>
    public class Gallery : BasePage 
    {

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Resolves the page's binding expressions on every request, postbacks included.
            DataBind();
        }

    }
}
