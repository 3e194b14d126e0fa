/*
 * Home page code-behind that runs data binding on every load, postbacks included, so the page's
 * binding expressions are evaluated each time.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace iTVCenter 
{
    /// <summary>
    /// Summary description for HomePage.
    /// </summary>
    public class Home : BasePage 
    {
        protected Image ImageSettings;
        protected Literal Literal2;
        protected Literal Literal1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            DataBind();
        }
    
    }
}
