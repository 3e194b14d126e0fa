/*
 * Wraps one licensable feature as a bindable list item for the information settings page. Each
 * item reads its activation state, expiry date and status text from the global licensing manager
 * on every property read, and exposes a shared activate command. The base item listens to the
 * manager's FeaturesChanged event and raises property change notifications, so bound views re-read
 * those values. Subclasses either fix the feature for specific add-ons or, for the guide service,
 * replace the licensing lookups with calls on the OnGuide type.
 */
using System;
using System.Windows.Input;

using WELTETIX.TV.Licensing;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using Translation = WELTETIX.Translation;

namespace TvApp
{
    public class FeatureItem : ViewModel
    {
        /// <summary>
        /// One static routed command is shared by all items; each instance registers it in the
        /// protected constructor, with CanActivate as its enabling condition and Activate as its
        /// action.
        /// </summary>
        public static RoutedCommand CmdActivate = new RoutedCommand();

        private Features m_Feature;

        /// <summary>
        /// Every constructor path runs this one, so the command binding always exists. A subclass
        /// calling it directly, as OnGuideFeatureItem does, leaves m_Feature at its default and
        /// gets no FeaturesChanged subscription.
        /// </summary>
        protected FeatureItem()
        {
            RegisterCommand(CmdActivate,
                param => CanActivate,
                param => Activate());
        }
        
        public FeatureItem(Features feature) : this()
        {
            m_Feature = feature;
            // The subscription to the global manager is what keeps the bound license properties
            // current after activation or key entry.
            LicensingManager.Global.FeaturesChanged += new EventHandler(OnFeaturesChanged);
        }

        public virtual string DisplayName
        {
            get
            {
                // The display name is the translation helper's text for the enum value.
                return TranslatorHelper.EnumGetValue(typeof(Features), m_Feature);
            }
        }

        public virtual bool IsActivated
        {
            get
            {
                // Only an unlimited license counts as activated; a time-limited license reports
                // false even while it is still valid.
                return LicensingManager.Global.GetExpirationType(m_Feature) == ExpirationType.Unlimited;
            }
        }

        public virtual bool CanActivate
        {
            get
            {
                // An expiring license can be renewed once fewer days remain than the reminder
                // threshold, and also after expiry, when the difference is negative. For example,
                // 10 days left against a threshold of 14 gives 10 < 14, so true, while 30 days
                // left gives false. Timespan licenses can always be activated and unlimited ones
                // never.
                ExpirationType et = LicensingManager.Global.GetExpirationType(m_Feature);
                switch (et)
                {
                    case ExpirationType.Expires:
                        return ((ExpirationDate - DateTime.UtcNow).TotalDays < LicenseHandler.Global.LicensingReminderDays);
                    case ExpirationType.Timespan:
                        return true;
                    case ExpirationType.Unlimited:
                        return false;
                }
                // Any other expiration type falls through to true here, whereas the DistanTV
                // subclasses return false in the same case.
                return true;
            }
        }

        public virtual void Activate()
        {
            // Activation needs the update server; without a connection the user only sees a
            // localized notice.
            if (LicensingManager.Global.CheckForConnectionToUpdateServer())
            {
                LicensingManager.Global.Activate(m_Feature);
            }
            else
            {
                MessageBox.Show(Translation.Translator.Global.Localize("Settings.Information.NotConnectedToInternet"));
            }
        }

        public virtual DateTime ExpirationDate
        {
            get
            {
                return LicensingManager.Global.GetExpirationDate(m_Feature);
            }
        }

        public virtual string StatusText
        {
            get
            {
                // The date is read once so both comparisons use the same value. DateTime.MinValue
                // means no date and gives empty text, a past date gives Expired, and any date from
                // now on gives Activated; for example, yesterday's date yields the Expired text.
                DateTime expirationDate = ExpirationDate;

                if (expirationDate == DateTime.MinValue)
                {
                    return string.Empty;
                }
                else if (expirationDate < DateTime.UtcNow)
                {
                    return Translation.Translator.Global.Localize("Settings.Information.Expired");
                }

                return Translation.Translator.Global.Localize("Settings.Information.Activated");
            }
        }

        private void OnFeaturesChanged(object sender, EventArgs e)
        {
            // These strings must match the property names exactly for bindings to refresh.
            // DisplayName is not raised because it does not depend on license state.
            OnPropertyChanged("IsActivated");
            OnPropertyChanged("CanActivate");
            OnPropertyChanged("ExpirationDate");
            OnPropertyChanged("StatusText");
        }
    }

    /// <summary>
    /// Item for the DistanTV license. Its CanActivate repeats the base logic but answers false for
    /// expiration types outside the three handled cases.
    /// </summary>
    public class DistanTvFeatureItem : FeatureItem
    {
        public DistanTvFeatureItem()
            : base(Features.DistanTV)
        {
        }

        public override bool CanActivate
        {
            get
            {
                ExpirationType et = LicensingManager.Global.GetExpirationType(Features.DistanTV);
                switch (et)
                {
                    case ExpirationType.Expires:
                        return ((ExpirationDate - DateTime.UtcNow).TotalDays < LicenseHandler.Global.LicensingReminderDays);
                    case ExpirationType.Timespan:
                        return true;
                    case ExpirationType.Unlimited:
                        return false;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Same pattern as the DistanTV item, bound to the mobile feature.
    /// </summary>
    public class DistanTvMobileFeatureItem : FeatureItem
    {
        public DistanTvMobileFeatureItem()
            : base(Features.DistanTVMobile)
        {
        }

        public override bool CanActivate
        {
            get
            {
                ExpirationType et = LicensingManager.Global.GetExpirationType(Features.DistanTVMobile);
                switch (et)
                {
                    case ExpirationType.Expires:
                        return ((ExpirationDate - DateTime.UtcNow).TotalDays < LicenseHandler.Global.LicensingReminderDays);
                    case ExpirationType.Timespan:
                        return true;
                    case ExpirationType.Unlimited:
                        return false;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Same pattern again, bound to the premium feature.
    /// </summary>
    public class DistanTvPremiumFeatureItem : FeatureItem
    {
        public DistanTvPremiumFeatureItem()
            : base(Features.DistanTVPremium)
        {
        }

        public override bool CanActivate
        {
            get
            {
                ExpirationType et = LicensingManager.Global.GetExpirationType(Features.DistanTVPremium);
                switch (et)
                {
                    case ExpirationType.Expires:
                        return ((ExpirationDate - DateTime.UtcNow).TotalDays < LicenseHandler.Global.LicensingReminderDays);
                    case ExpirationType.Timespan:
                        return true;
                    case ExpirationType.Unlimited:
                        return false;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Item for the guide service, whose state comes from the OnGuide type instead of the licensing
    /// manager. It uses the protected constructor, so it gets the command but no FeaturesChanged
    /// notifications.
    /// </summary>
    public class OnGuideFeatureItem : FeatureItem
    {
        public OnGuideFeatureItem()
        {
        }

        public override string DisplayName
        {
            get
            {
                return Translation.Translator.Global.Localize("Settings.Information.OnGuide");
            }
        }

        public override bool IsActivated
        {
            get
            {
                // Activated only while the user state is Subscription. CanActivate is its
                // negation, so the command is enabled in every other state.
                return OnGuide.UserState == OnGuide.UserStates.Subscription;
            }
        }

        public override bool CanActivate
        {
            get
            {
                return !IsActivated;
            }
        }

        public override void Activate()
        {
            OnGuide.Subscribe();
        }

        public override DateTime ExpirationDate
        {
            get
            {
                // Overriding this also drives the inherited StatusText, because StatusText reads
                // ExpirationDate through the virtual property.
                return OnGuide.ExpirationDate;
            }
        }
    }
}
