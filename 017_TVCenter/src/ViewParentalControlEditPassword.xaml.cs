/*
 * Dialog content for entering a new parental control password twice and validating it when the
 * dialog is confirmed. AllowClose checks both entries against a digit pattern and then checks that
 * they match, showing a localized message on each failure. Unless the control was built for
 * changing the password, it then enables parental control with the new password and keeps the
 * dialog open if that fails. Password hands out the new entry as a SecureString.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.TV.ParentalControl;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using MessageBox = WELTETIX.WPFCore.MessageBox;
using Window = System.Windows.Window;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for ViewParentalControlEditPassword.xaml
    /// </summary>
    public partial class ViewParentalControlEditPassword : UserControl, IStandardDialogClient
    {
        /// <summary>
        /// When false, AllowClose also enables parental control with the accepted password; when
        /// true, it only validates.
        /// </summary>
        private bool m_IsChangePassword;

        public ViewParentalControlEditPassword(bool isChangePassword)
        {
            InitializeComponent();
            Loaded += OnLoaded;
            m_IsChangePassword = isChangePassword;
        }

        public System.Security.SecureString Password
        {
            get { return m_PasswordNew.SecurePassword; }
        }


        #region Event Handler

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_PasswordNew.Focus();
        }
        #endregion

        #region IStandardDialogClient
        /// <summary>
        /// Validation of user input
        /// </summary>
        public bool AllowClose(bool dialogResult)
        {
            if (!dialogResult)
            {
                // Cancelling always closes without any checks.
                return true;
            }
            
            // check format
            Regex regexDigits = RegularExpression.CreateDigits(4);
            string passwordNew = m_PasswordNew.Password;
            string passwordConfirm = m_PasswordConfirm.Password;

            // Both entries are checked against the pattern before they are compared, so a badly
            // formed entry reports the format message even when the two entries differ.
            bool valid = regexDigits.IsMatch(passwordNew) && regexDigits.IsMatch(passwordConfirm);

            if (!valid)
            {
                MessageBox.Show(Window.GetWindow(this),
                    Translator.Global.Localize("Settings.Parental.ErrorPasswordWrongFormat"));
            }
            else
            {
                // check passwords
                valid = (passwordNew == passwordConfirm);
                if (!valid)
                {
                    MessageBox.Show(Window.GetWindow(this),
                    Translator.Global.Localize("Settings.Parental.ErrorPasswordConfirm"));    
                }
            }
            IParentalControlConfig config = PublicInterface.Get<IParentalControlConfig>();
            // Runs only after both checks have passed; with no config service, the password is
            // accepted without enabling anything.
            if (valid && config != null && !m_IsChangePassword)
            {
                // enable parental control with the new password
                var res = config.EnableParentalControl(m_PasswordNew.SecurePassword);
                if (res != ParentControlResult.Success)
                {
                    MessageBox.Show(Window.GetWindow(this),
                    Translator.Global.Localize("Settings.Parental.ErrorPasswordInvalid"));
                    // A failed enable keeps the dialog open.
                    valid = false;
                }
            }
            return valid;
        }
        #endregion
    }
}
