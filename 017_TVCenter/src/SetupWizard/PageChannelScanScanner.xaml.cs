/*
 * Runs the setup wizard's channel-scan page for the ChannelScanModel taken from the DataContext.
 * Each DataContext change unhooks the old model, stores the new one, recomputes IsRegionValid and
 * hooks the new model's PropertyChanged. Its IsScanning notifications swap the scanner item
 * template between idle and scanning views. While loaded, the page also rechecks the region
 * whenever RegionCode changes in the settings bag. Per-scanner result windows are tracked so each
 * scanner has at most one, and all of them close when the page unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using WELTETIX.WPFCore;
using WELTETIX.Translation;
using Window = System.Windows.Window;

namespace TvApp.SetupWizard
{
    public partial class PageChannelScanScanner : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Maps each scanner to its open, non-modal result window; entries are added when a window
        /// opens and removed by its Closed handler, so a key means that window is still open.
        /// </summary>
        Dictionary<Scanner, Window> m_DictionaryScannerDetails = new Dictionary<Scanner, Window>();

        /// <summary>
        /// Defaults to true, so the page reports a valid region until CheckRegion finds a scanner
        /// whose tuner type does not belong to the selected region.
        /// </summary>
        public static readonly DependencyProperty IsRegionValidProperty = DependencyProperty.Register(
            "IsRegionValid", typeof(bool), typeof(PageChannelScanScanner), new UIPropertyMetadata(true));

        ChannelScanModel m_ChannelScanModel = null;

        public PageChannelScanScanner()
        {
            InitializeComponent();

            // The model arrives through DataContext, so each change must rehook its events;
            // settings-bag listening is tied to Loaded and Unloaded.
            DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        public bool IsRegionValid
        {
            get { return (bool)GetValue(IsRegionValidProperty); }
            set { SetValue(IsRegionValidProperty, value); }
        }

        /// <summary>
        /// Valid only if every scanner's tuner type is allowed for the settings bag's region code;
        /// the first mismatch stops the loop and gives false, and an empty scanner list stays
        /// valid. With no model the property keeps its previous value.
        /// </summary>
        void CheckRegion()
        {
            if (m_ChannelScanModel == null)
                return;

            bool isValid = true;

            if (m_ChannelScanModel != null)
            {
                String regionCode = TvApp.App.Current.SettingsBag.RegionCode;

                foreach (Scanner s in m_ChannelScanModel.Scanners)
                {
                    if (!WELTETIX.TV.Helper.CountryHelper.Global.IsTunerTypeCountry(s.TunerType, regionCode))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            IsRegionValid = isValid;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            TvApp.App tvApp = TvApp.App.Current;
            if (tvApp != null)
                tvApp.SettingsBag.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSettingsBagPropertyChanged);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TvApp.App tvApp = TvApp.App.Current;
            if (tvApp != null)
                tvApp.SettingsBag.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnSettingsBagPropertyChanged);

            CloseAllScannerDetails();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateDataContext();
        }

        void OnSettingsBagPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RegionCode")
            {
                CheckRegion();
            }
        }

        void OnChannelScanModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When raised off the UI thread, the same handler is queued on the dispatcher with the
            // original sender and arguments and this call returns, so the template is only changed
            // on the control's own thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.ComponentModel.PropertyChangedEventHandler(OnChannelScanModelPropertyChanged),
                        sender, e);
                return;
            }

            if (e.PropertyName == "IsScanning")
            {
                // Idle gets the idle template; Scanning and Done share the scanning template, and
                // any other state leaves the template unchanged.
                switch (m_ChannelScanModel.ModelScanState)
                {
                    case ModelScanState.Idle:
                        m_ItemsControlScanners.ItemTemplate = TryFindResource("KeyDataTemplateScannerIdle") as DataTemplate;
                        break;
                    case ModelScanState.Scanning:
                    case ModelScanState.Done:
                        m_ItemsControlScanners.ItemTemplate = TryFindResource("KeyDataTemplateScanner") as DataTemplate;
                        break;
                }
            }
        }

        void UpdateDataContext()
        {
            // Unhook the old model before replacing it so a model that is no longer shown does not
            // keep calling into this page.
            if (m_ChannelScanModel != null)
            {
                m_ChannelScanModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnChannelScanModelPropertyChanged);
            }

            m_ChannelScanModel = DataContext as ChannelScanModel;
            
            // Runs after the swap, so IsRegionValid reflects the new model right away; a null
            // model leaves it as it was.
            CheckRegion();

            if (m_ChannelScanModel != null)
            {
                m_ChannelScanModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnChannelScanModelPropertyChanged);
            }
        }

        void OnShowAdvancedOptions(object sender, System.Windows.RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return;

            // The clicked element sits inside a scanner item, so its DataContext is the Scanner;
            // anything else is ignored.
            Scanner scanner = fe.DataContext as Scanner;
            if (scanner == null)
                return;

            StandardDialog sd = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.ChannelScanAdvanced"),
                new SettingsPageChannelScanAdvanced(scanner), Window.GetWindow(this));

            sd.StandardDialogButtons = StandardDialogButtons.Close;
            sd.ShowDialog();
        }

        void OnShowScanDetails(object sender, System.Windows.RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return;

            Scanner scanner = fe.DataContext as Scanner;
            if (scanner == null)
                return;

            // A second click on the same scanner brings its existing window to the front instead
            // of opening another.
            if (m_DictionaryScannerDetails.ContainsKey(scanner))
            {
                m_DictionaryScannerDetails[scanner].Activate();
                return;
            }

            AntennaConfig2AntennaValueConverter con = new AntennaConfig2AntennaValueConverter();

            Window win = new WELTETIX.WPFCore.Window();
            // The title is the scanner's antenna configuration turned into text in the
            // translator's current culture.
            win.Title = (string)con.Convert(scanner.AntennaConfig, typeof(string), null, Translator.Global.CurrentCulture);
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Width = 400;
            win.Height = 500;
            win.MinWidth = 400;
            win.MinHeight = 300;
            win.Content = new SettingsPageChannelScanResult(scanner);
            win.Closed += new EventHandler(OnScannerDetailsClosed);
            win.Show();

            m_DictionaryScannerDetails.Add(scanner, win);
        }

        void OnScannerDetailsClosed(object sender, EventArgs e)
        {
            // Reverse lookup by window reference, since the event only supplies the window; a
            // window not found in the map is left alone.
            Scanner scanner = null;
            foreach (KeyValuePair<Scanner, Window> kvp in m_DictionaryScannerDetails)
            {
                if (kvp.Value == sender as Window)
                {
                    scanner = kvp.Key;
                    break;
                }
            }

            if (scanner != null)
            {
                ((Window)sender).Closed -= new EventHandler(OnScannerDetailsClosed);
                m_DictionaryScannerDetails.Remove(scanner);
            }
        }

        void CloseAllScannerDetails()
        {
            // Copy the windows first: each Close raises Closed, which removes its entry, and
            // changing a Dictionary while enumerating it would throw.
            List<Window> scannerDetails = new List<Window>(m_DictionaryScannerDetails.Values);
            foreach (Window win in scannerDetails)
            {
                win.Close();
            }
        }
    }

    /// <summary>
    /// Turns the scanning flag into button text: true gives the cancel label, false the start
    /// label. The value must be a bool, otherwise the cast throws.
    /// </summary>
    public class StartStopTextValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value == true)
                return Translator.Global.Localize("SetupWizard.ChannelScanCancel");

            return Translator.Global.Localize("SetupWizard.ChannelScanStart");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Maps a Scanner to an image id using the antenna type of its first antenna configuration
    /// only; both room antenna types share one id, and null input, no configurations or an unlisted
    /// type give null.
    /// </summary>
    public class AntennaConfigToImageIdConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            Scanner scanner = (Scanner)value;

            if (scanner.AntennaConfigs.Count < 1)
                return null;

            switch (scanner.AntennaConfigs[0].AntennaType)
            {
                case Interop.TaldeVel._AntennaType._RoofAntenna:
                    return "AntennaRoof";
                case Interop.TaldeVel._AntennaType._RoomAntenna:
                case Interop.TaldeVel._AntennaType._RoomSmallAntenna:
                    return "AntennaRoom";
                case Interop.TaldeVel._AntennaType._CableConnection:
                    return "Cable";
                case Interop.TaldeVel._AntennaType._SatelliteAntenna:
                    return "SatelliteDish";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Zero shows an empty string; any other count, such as 12, is inserted into the localized
    /// found-channels format string as its first argument.
    /// </summary>
    public class ChannelsFoundsToTextValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((int)value == 0)
                return "";

            return String.Format(Translator.Global.Localize("SetupWizard.ChannelsFound"), (int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
