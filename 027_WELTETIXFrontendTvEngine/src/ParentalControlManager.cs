/*
 * Keeps a parental-control password as a Base64 MD5 hash of its UTF-16 characters and persists it
 * under the settings key "kpc". Whether a stored hash exists is what marks the feature as enabled
 * across restarts. Initialize should run first to bind the settings and load any saved hash; until
 * then hashes live only in memory. Enable stores a hash, while Authorize, Disable and
 * ChangePassword compare the hash of the given password with the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.ParentalControl
{
    public class ParentalControlManager : IParentalControlProvider, INotifyPropertyChanged, IParentalControlConfig, IInitializable
    {
        private ISettings m_Settings;
        private bool m_IsParentalControlEnabled;
        private string m_Password;

        #region IParentalControlProvider Members
        public ParentControlResult Authorize(SecureString password)
        {
            if (EncodePassword(password) == m_Password)
                return ParentControlResult.Success;

            return ParentControlResult.UnknownPassword;
        }

        public ParentControlResult EnableParentalControl(SecureString password)
        {
            // When already enabled, this returns Success without checking or replacing the stored
            // password.
            if (IsParentalControlEnabled)
                return ParentControlResult.Success;

            m_Password = EncodePassword(password);
            RememberPassword(m_Password);
            IsParentalControlEnabled = true;

            return ParentControlResult.Success;
        }

        public ParentControlResult DisableParentalControl(SecureString password)
        {
            if (EncodePassword(password) != m_Password)
                return ParentControlResult.UnknownPassword;

            IsParentalControlEnabled = false;
            // Removing the key makes the next Initialize read null, so the feature starts
            // disabled; the in-memory hash is left as it is.
            if (m_Settings != null) m_Settings.Remove("kpc");

            return ParentControlResult.Success;
        }

        public ParentControlResult ChangePassword(SecureString oldPassword, SecureString newPassword)
        {
            if (EncodePassword(oldPassword) != m_Password)
                return ParentControlResult.UnknownPassword;

            // The enabled flag is left unchanged; only the stored hash is replaced.
            m_Password = EncodePassword(newPassword);
            RememberPassword(m_Password);
            return ParentControlResult.Success;
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsParentalControlEnabled
        {
            get { return m_IsParentalControlEnabled; }
            private set
            {
                // PropertyChanged is raised only on an actual change, so repeated Enable or
                // Disable calls raise no duplicate events.
                if (m_IsParentalControlEnabled != value)
                {
                    m_IsParentalControlEnabled = value;
                    OnPropertyChanged("IsParentalControlEnabled");
                }
            }
        }
        #endregion

        #region IInitializable Members
        public void Initialize(IInitializationData config)
        {
            m_Settings = config.Settings;
            // A missing key yields null, which the next line turns into the disabled state.
            m_Password = m_Settings.Get("kpc", (string)null);
            IsParentalControlEnabled = (m_Password != null);
        }

        public void Terminate(IInitializationData config)
        {
        }
        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RememberPassword(string password)
        {
            if (m_Settings != null)
            {
                m_Settings.Set("kpc", password, SettingsType.User);
            }
        }

        private string EncodePassword(SecureString password)
        {
            IntPtr bstr = Marshal.SecureStringToBSTR(password);
            try
            {
                // A BSTR holds UTF-16, so each character takes two bytes; "abcd" gives 8 bytes,
                // and the terminator is not hashed. The 16-byte MD5 result becomes a 24-character
                // Base64 string.
                byte[] passwordBytes = new byte[password.Length * 2];
                Marshal.Copy(bstr, passwordBytes, 0, passwordBytes.Length);
                byte[] hash = new MD5CryptoServiceProvider().ComputeHash(passwordBytes);
                return Convert.ToBase64String(hash);
            }
            catch
            {
                // Any failure yields null instead of an exception.
                return null;
            }
            finally
            {
                // Runs on both paths so the unmanaged plaintext copy is zeroed before being freed.
                Marshal.ZeroFreeBSTR(bstr);
            }
        
        }
    }
}
