/*
 * Error page that shows a localized message for an error code taken from the request, using the
 * general TV error when no code is given.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using WELTETIX.Misc.Media;

namespace iTVCenter 
{
    /// <summary>
    /// Summary description for Error.
    /// </summary>
    public class Error : BasePage {

        protected Literal ErrorHeadlineLiteral;
        protected Literal ErrorMessageLiteral;
        protected Literal ErrorHintLiteral;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Request.Params searches form fields, cookies and server variables as well as the
                // query string.
                ErrorCode = Request.Params[TvUriPath.ParamCode];
                if (string.IsNullOrEmpty(ErrorCode))
                    ErrorCode = TvError.TVERROR_GENERAL.ToString();

                DataBind();
            }
        }

        public string ErrorCode { get; set; }
        
        public string ErrorMessage
        {
            get
            {
                string key = "Error." + ErrorCode.ToString();
                string msg = Localize(key);

                // A result equal to the key means no translation exists, so the generic internal
                // error text is used instead; for example, code "X" first looks up "Error.X".
                if (key == msg)
                    msg = Localize("Error.Internal");

                return msg;
            }
        }

        public string ErrorHint
        {
            get
            {
                string key = "Error." + ErrorCode.ToString() + ".Hint";
                string msg = Localize(key);

                if (key == msg)
                    msg = Localize("Error.Internal.Hint");

                if (key == msg)
                    return string.Empty;

                return msg;
            }
        }

    }
}
