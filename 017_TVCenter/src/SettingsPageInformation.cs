/*
 * Backs the information settings page: a list of feature items, a version line, and buttons for
 * updating, saving or mailing system information, registering, and entering activation keys. The
 * constructor builds the feature list once, from FeatureList plus optional add-on items, and binds
 * it to the list box. The update and register handlers both enumerate configured devices and map
 * each one to a product name through the device helpers. The update handler passes those names as
 * command-line arguments to the web updater, and the register handler folds them into a
 * registration string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using WELTETIX.Misc.IO;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Licensing;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using Translation = WELTETIX.Translation;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for SettingsPageInformation.xaml
    /// </summary>
    [SettingsPageInfo(Name="Settings.Information", MinWidth=400, MinHeight=520, ImagePackURI="pack://application:,,,/Images/SettingsInformation.png")]
    public partial class SettingsPageInformation : UserControl
    {
        /// <summary>
        /// These features get the plain FeatureItem, in this order; add-on items are appended after
        /// them in the constructor.
        /// </summary>
        public static Features[] FeatureList = new Features[] 
        {
            Features.Recorder,
            Features.TvChannelManager,
            Features.TeletextImport,
            Features.Epg,
            Features.DvbcChannelOptimizer,
            Features.TapeWare
        };

        public SettingsPageInformation(ISettingsNavigation settingsNavigation)
        {
            this.InitializeComponent();

            // Only the title element binds to the page itself, and that is where Version is read.
            m_TitleVersion.DataContext = this;

            List<FeatureItem> featureItems = new List<FeatureItem>();
 
            foreach (Features feature in FeatureList)
            {
                featureItems.Add(new FeatureItem(feature));
            }
            
            // DistanTv
            if (DistanTvManager.IsInstalled)
                featureItems.Add(new DistanTvFeatureItem());
            
            // DistanTv mobile
            featureItems.Add(new DistanTvMobileFeatureItem());

            // OnGuide
            if (OnGuide.ExePath != null)
                featureItems.Add(new OnGuideFeatureItem());

            // The list order is the display order: the fixed features, then DistanTV if installed,
            // the mobile item unconditionally, and the guide item only when its executable path is
            // set.
            m_ListBoxFeatures.ItemsSource = featureItems;
        }
        
        public string Version
        {
            // Produces the localized word "Version" followed by a space and App.Version.
            get { return String.Format("{0} {1}", Translation.Translator.Global.Localize("Version"), App.Version); }
        }

        private void OnButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Builds the updater's argument string piece by piece. String values are quoted, while
            // the version and geo id are not; the geo id is formatted with "d" as a plain decimal
            // number.
            string param = "-c";
            param += " -p=" + StringHelper.Quote("TVCenter");
            param += " -f=" + StringHelper.Quote("UpdateTVC6.xml");
            param += " -u=" + App.Version;
            param += " -language=" + StringHelper.Quote(Translation.Translator.Global.CurrentCulture.TwoLetterISOLanguageName);
            param += " -geoid=" + CountryHelper.CurrentLocation.GeoId.ToString("d");
            param += " -url=" + "http://updates.example/Portals/WebUpdaterFiles";

            // Hardware
            List<IDeviceConfig> deviceConfigs = new List<IDeviceConfig>();
            // DevicesGet fills the supplied list with the device configurations of the given type.
            ConfigurationManager.Global.DevicesGet(deviceConfigs, typeof(DeviceConfig));

            foreach (IDeviceConfig deviceConfig in deviceConfigs)
            {
                // Only devices that pass the Active mask test contribute. Each recognized device
                // appends its own -hw switch, so two devices give two -hw arguments.
                if ((deviceConfig.State & DeviceState.Active) != DeviceState.Unknown)
                {
                    string sourceName = PvrDeviceHelper.GetSourceName(deviceConfig.PvrId);
                    WELTETIX.TV.DeviceInfo info = WELTETIX.TV.ProductManager.Global.GetDeviceInfo(sourceName);
                    if (info != null) // When connected PvrId might not be recognized
                        param += " -hw=" + StringHelper.Quote(info.InternalName);
                }
            }

            // Starts the updater as a separate process and returns without waiting for it.
            Process.Start(InstallPath.WebUpdaterExe, param);
        }

        private void OnButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            SystemInformation.Save(null);
        }

        private void OnButtonMailInfo_Click(object sender, RoutedEventArgs e)
        {
            // Any failure while opening the mail client is reported with a localized message
            // instead of propagating.
            try
            {
                SystemInformation.MailTo();
            }
            catch (Exception)
            {
                WELTETIX.WPFCore.MessageBox.Show(Translation.Translator.Global.Localize("Error.MailTo"));
            }
        }

        private void OnHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked hyperlink's URI is opened through the shell. Any exception,
                // including one from a sender that is not a hyperlink, is swallowed.
                Process.Start((sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri);
            }
            catch
            {
            }
        }


        private void OnButtonRegister_Click(object sender, RoutedEventArgs e)
        {
            // Users who are already registered update their profile; everyone else goes through
            // the static Register.
            if (LicensingManager.Global.IsRegistered == true)
            {
                LicensingManager.Global.UpdateProfile();
            }
            else
            {
                Register();
            }
        }

        /// <summary>
        /// Register is public and static, so it can be called without a page instance. It sends the
        /// OS version, the software version and the recognized hardware to the licensing manager.
        /// </summary>
        public static void Register()
        {
            // TrimEnd with a character array strips any trailing run of the characters ' ', 'b',
            // 'e', 't' and 'a', not the exact word; "6.1 beta" becomes "6.1".
            string subscriptionInfo = String.Format("os={0},sw={1}", Environment.OSVersion.Version, App.Version.TrimEnd(" beta".ToCharArray()));

            // Send hardware
            string hwProducts = String.Empty;
            List<IDeviceConfig> deviceConfigs = new List<IDeviceConfig>();
            ConfigurationManager.Global.DevicesGet(deviceConfigs, typeof(DeviceConfig));

            // Unlike the update handler, this loop includes every configured device regardless of
            // its state.
            foreach (IDeviceConfig deviceConfig in deviceConfigs)
            {
                string sourceName = PvrDeviceHelper.GetSourceName(deviceConfig.PvrId);
                WELTETIX.TV.DeviceInfo info = WELTETIX.TV.ProductManager.Global.GetDeviceInfo(sourceName);
                if (info != null) // When connected PvrId might not be recognized
                    hwProducts += info.InternalName + "-";
            }

            // Names are joined with '-' and the trailing dash is trimmed: devices A and B give
            // "A-B-", which is sent as ",hw=A-B". If no device is recognized, no hw part is added.
            if (!string.IsNullOrEmpty(hwProducts))
                subscriptionInfo += ",hw=" + hwProducts.TrimEnd(new char[]{'-'});

            LicensingManager.Global.Register(subscriptionInfo);
        }

        private void OnButtonEnterKeys_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same connection check as FeatureItem.Activate before opening key entry.
            if (LicensingManager.Global.CheckForConnectionToUpdateServer())
            {
                LicensingManager.Global.EnterActivationKeys();
            }
            else
            {
                WELTETIX.WPFCore.MessageBox.Show(Translation.Translator.Global.Localize("Settings.Information.NotConnectedToInternet"));
            }
        }

        private void OnButtonOnGuideSubscribe_Click(object sender, RoutedEventArgs e)
        {
            OnGuide.Subscribe();
        }
    }
}
