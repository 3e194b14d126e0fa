/*
 * Process-wide singleton that checks license features and tells the user about expired or
 * soon-expiring ones. CheckForAllFeaturesActivated sorts the requested features by their
 * expiration state from LicensingManager.Global. CheckForAllFeaturesActivatedWithUI adds two
 * non-modal dialogs on top of that check, one listing expired features and one warning about
 * features near expiry. While open, each dialog is reactivated instead of recreated, and its field
 * is cleared when it closes. Reminders are given once per feature for the lifetime of the
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc;
using WELTETIX.Translation;
using WELTETIX.TV.Licensing;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using Window = System.Windows.Window;

namespace TvApp
{
    public class LicenseHandler
    {
        /// <summary>
        /// Features already named in a reminder; entries are never removed, so each feature is
        /// reminded about at most once.
        /// </summary>
        private List<Features> m_ExpireWarned = new List<Features>();
        /// <summary>
        /// Days before expiry from which a reminder is due; a date 3 days ahead is reported, one 10
        /// days ahead is not.
        /// </summary>
        public readonly int LicensingReminderDays = 5;

        /// <summary>
        /// Created on first access and reused for all later calls.
        /// </summary>
        public static LicenseHandler Global
        {
            get
            {
                if (s_Global == null)
                {
                    s_Global = new LicenseHandler();
                }
                return s_Global;
            }
        }

        private static LicenseHandler s_Global;

        private LicenseHandler()
        {
        }

        /// <summary>
        /// Returns the same result as CheckForAllFeaturesActivated; the dialogs open with Show, so
        /// the call does not wait for the user.
        /// </summary>
        public bool CheckForAllFeaturesActivatedWithUI(IEnumerable<Features> features, Window owner)
        {
            Dictionary<Features, DateTime> willExpire;
            List<Features> expired;

            bool res = CheckForAllFeaturesActivated(features, out willExpire, out expired);

            // An expired dialog that is already open is only brought to the front and keeps its
            // earlier text.
            if (!res)
            {
                // ... produce error for presented dialog
                if(m_ExpiredDialog == null)
                {
                    // ... create dialog
                    TextBlock text = new TextBlock();
                    text.MinWidth = 200;	
                    text.MinHeight = 50;
                    text.Margin = new Thickness(20);
                    text.TextWrapping = TextWrapping.Wrap;
                    text.Text = GetExpiredText(expired);

                    m_ExpiredDialog = CreateDialog(owner);
                    m_ExpiredDialog.Closed += OnExpiredDialogClosed;
                    m_ExpiredDialog.Content = text;
                    m_ExpiredDialog.Show();
                }
                else
                {
                    // ... activate
                    m_ExpiredDialog.Activate();
                }
            }

            // Features reminded about earlier are dropped first, and only the rest are shown and
            // recorded; a second call with the same features shows nothing new.
            if (willExpire.Count > 0)
            {
                // ... remove notifications already done
                foreach (Features feature in m_ExpireWarned)
                {
                    if (willExpire.ContainsKey(feature)) willExpire.Remove(feature);
                }

                if (willExpire.Count > 0)
                {
                    // ... produce notification for presented dialog
                    foreach (Features feature in willExpire.Keys)
                    {
                        m_ExpireWarned.Add(feature);
                    }

                    // An open reminder dialog is reactivated without updating its text, even
                    // though the new features have just been recorded as warned.
                    if (m_WillExpireDialog == null)
                    {
                        // ... create dialog
                        TextBlock text = new TextBlock();
                        text.MinWidth = 200;
                        text.MinHeight = 50;
                        text.Margin = new Thickness(20);
                        text.TextWrapping = TextWrapping.Wrap;
                        text.Text = GetWillExpireText(willExpire);

                        m_WillExpireDialog = CreateDialog(owner);
                        m_WillExpireDialog.Closed += OnWillExpireDialogClosed;
                        m_WillExpireDialog.Content = text;
                        m_WillExpireDialog.Show();
                    }
                    else
                    {
                        // ... activate
                        m_WillExpireDialog.Activate();
                    }
                }
            }            
            
            return res;
        }

        /// <summary>
        /// Checks activation of multiple features.
        /// </summary>
        /// <param name="features">List of features to check activation for.</param>
        /// <param name="willExpire">Shall carry a list of features with an expiry date with remaining time lower than LicensingReminderDays and an expiry date.</param>
        /// <param name="expired">Shall carry a list of features which this license grants with already expired expiration dates.</param>
        /// <returns>true if all listed features are activated, false otherwise</returns>
        public bool CheckForAllFeaturesActivated(IEnumerable<Features> features, out Dictionary<Features, DateTime> willExpire, out List<Features> expired)
        {
            willExpire = new Dictionary<Features, DateTime>();
            expired = new List<Features>();
            bool res = true;

            // ... look for license dates only
            ILicensing lm = LicensingManager.Global;
            // Features with any other expiration type change neither output nor result, so an
            // empty features list returns true.
            foreach (Features feature in features)
            {
                switch (lm.GetExpirationType(feature))
                {
                    case WELTETIX.TV.Licensing.ExpirationType.LicenseWithExpirationDate:
                        DateTime expDate = lm.GetExpirationDate(feature);
                        // ActivateTvApp and ActivateTvAddin are reported whenever they have an
                        // expiry date, however far away. For any other feature, a date 4.5 days
                        // ahead gives TotalDays 4.5, which is below 5, so it is reported.
                        if ((expDate - DateTime.UtcNow).TotalDays < LicensingReminderDays || feature == Features.ActivateTvApp || feature == Features.ActivateTvAddin)
                        {
                            // ... expires within notification range
                            willExpire.Add(feature, expDate);
                        }
                        break;
                    case WELTETIX.TV.Licensing.ExpirationType.LicenseExpired:
                        expired.Add(feature);
                        // One expired feature fails the whole check, but the loop goes on so that
                        // every expired feature is listed.
                        res = false;
                        break;
                }
            }

            return res;
        }

        private StandardDialog CreateDialog(Window owner)
        {
            // ... create dialog
            StandardDialog dialog = new StandardDialog();
            dialog.Title = Translator.Global.Localize("App.Caption");
            dialog.StandardDialogButtons = StandardDialogButtons.Ok;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            // A dialog with an owner centers on it, otherwise on the screen; it has only an OK
            // button and sizes to its text.
            if (owner != null)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return dialog;
        }

        private string GetWillExpireText(Dictionary<Features, DateTime> dict)
        {
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<Features, DateTime> entry in dict)
            {
                // The localized format receives the feature name as its first argument and the
                // short date as its second.
                b.AppendLine(string.Format(Translator.Global.Localize("TV.FeatureExpiring"),
                    entry.Key, ((DateTime)entry.Value).ToShortDateString()));
            }
            b.AppendLine();
            b.AppendLine(Translator.Global.Localize("TV.FeatureExpireHint"));
            return b.ToString();
        }

        private string GetExpiredText(List<Features> expired)
        {
            StringBuilder b = new StringBuilder();
            foreach (Features feature in expired)
            {
                b.AppendLine(string.Format(Translator.Global.Localize("TV.FeatureExpired"), feature));
            }
            b.AppendLine();
            b.AppendLine(Translator.Global.Localize("TV.FeatureExpireHint"));
            return b.ToString();
        }

        private void OnWillExpireDialogClosed(object sender, EventArgs e)
        {
            // Clearing the field makes the next check create a new dialog instead of activating a
            // closed one.
            m_WillExpireDialog = null;
        }

        private void OnExpiredDialogClosed(object sender, EventArgs e)
        {
            // Clearing the field makes the next failed check create a new dialog instead of
            // activating a closed one.
            m_ExpiredDialog = null;
        }

        private StandardDialog m_WillExpireDialog;
        private StandardDialog m_ExpiredDialog;
    }
}
