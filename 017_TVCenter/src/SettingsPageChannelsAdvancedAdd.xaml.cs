/*
 * Settings page for adding channels through an additive scan with a single chosen scanner, band
 * and tuning strategy. A ChannelScanModel serves as DataContext, and its ModelScanState changes,
 * marshalled to the UI thread, set the scan button label and whether the result control is
 * visible. Choosing a scanner briefly starts it to read its bands. The scan button cycles through
 * start, cancel and reset depending on state, and the dialog refuses to close while a scan runs.
 */
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.TV.PvrManager;
using WELTETIX.WPFCore;
using Interop.TaldeVel;

namespace TvApp
{
    public partial class SettingsPageChannelsAdvancedAdd : UserControl, IStandardDialogClient
    {
        #region Fields

        private SetupWizard.ChannelScanModel m_ScanModel;

        #endregion /Fields

        #region Constructors

        internal SettingsPageChannelsAdvancedAdd()
        {
            InitializeComponent();

            m_ScanModel = new SetupWizard.ChannelScanModel();
            // Additive, so the scan adds found channels to the existing list.
            m_ScanModel.AdditiveScan = true;
            m_ScanModel.PropertyChanged += OnScanModel_PropertyChanged;
            DataContext = m_ScanModel;

            // Sets the button label for the model's initial state before the combo boxes are
            // filled.
            UpdateScanButton();

            m_ComboBoxScanner.ItemsSource = m_ScanModel.Scanners;
            // With no scanners nothing is selected, and a scan cannot start until one is chosen.
            if (m_ScanModel.Scanners.Count > 0)
            {
                m_ComboBoxScanner.SelectedIndex = 0;
            }

            // Only three strategies are offered; the default is video plus audio plus teletext.
            LocalizedEnumList<tagTuningStrategy> list = new LocalizedEnumList<tagTuningStrategy>();
            list.Add(tagTuningStrategy.TUNING_STRATEGY_VIDEO_ONLY);
            list.Add(tagTuningStrategy.TUNING_STRATEGY_VIDEO_AUDIO);
            list.Add(tagTuningStrategy.TUNING_STRATEGY_VIDEO_AUDIO_TELETEXT);
            m_ComboBoxStrategy.ItemsSource = list;
            m_ComboBoxStrategy.SelectedValue = tagTuningStrategy.TUNING_STRATEGY_VIDEO_AUDIO_TELETEXT;
        }

        #endregion /Constructors

        #region Properties

        public bool AllowClose(bool dialogResult)
        {
            // Ignores dialogResult: closing is refused only while scanning, in either direction.
            return (m_ScanModel.ModelScanState != SetupWizard.ModelScanState.Scanning);
        }

        #endregion /Properties

        #region EventHandlers

        private void OnScanModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The model can raise changes from a scan thread, so the handler re-posts itself to
            // the dispatcher; only ModelScanState changes update the button.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.ComponentModel.PropertyChangedEventHandler(OnScanModel_PropertyChanged), sender, e);
            }
            else
            {
                if (e.PropertyName == "ModelScanState")
                {
                    UpdateScanButton();
                }
            }
        }

        #endregion /EventHandlers

        #region Methods

        private void OnScannerChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts the scanner just to read its bands: it pauses and waits, fills the band list
            // and selects the first, then stops, waits and terminates it, blocking the UI thread
            // while it waits.
            Scanner scanner = (Scanner)m_ComboBoxScanner.SelectedValue;
            m_ControlResult.Scanner = scanner;
            m_ScanModel.InitializeScanner(scanner);

            scanner.PvrScanner.Pause(null).AsyncWaitHandle.WaitOne();
            m_ComboBoxBand.ItemsSource = scanner.PvrScanner.AvailableBands;
            m_ComboBoxBand.SelectedIndex = 0;
            scanner.PvrScanner.Stop(null).AsyncWaitHandle.WaitOne();
            scanner.Terminate();
        }

        private void OnScan(object sender, RoutedEventArgs e)
        {
            switch (m_ScanModel.ModelScanState)
            {
                case SetupWizard.ModelScanState.Idle:
                    // Every scanner is disabled first, so the later enable leaves only the
                    // selected one active; with no selection all stay disabled and no scan starts.
                    foreach (Scanner s in m_ScanModel.Scanners)
                    {
                        s.IsEnabled = false;
                    }
                    Scanner scanner = (Scanner)m_ComboBoxScanner.SelectedValue;
                    if (scanner == null)
                    {
                        return;
                    }
                    scanner.IsEnabled = true;
                    scanner.TuningStrategy = (tagTuningStrategy)m_ComboBoxStrategy.SelectedValue;
                    // Start and end position are both set to the chosen band, so the scan covers
                    // exactly that one band.
                    int band = (int)m_ComboBoxBand.SelectedValue;
                    m_ScanModel.InitializeScanner(scanner);
                    scanner.PvrScanner.StartPos = band;
                    scanner.PvrScanner.EndPos = band;

                    m_ScanModel.StartScan();
                    break;
                case SetupWizard.ModelScanState.Scanning:
                    m_ScanModel.StopScan();
                    break;
                case SetupWizard.ModelScanState.Done:
                    // Done moves back to a reset state through the model, and the button label
                    // then follows the state change.
                    m_ScanModel.ResetScanState();
                    break;
            }
        }

        private void UpdateScanButton()
        {
            // Returns without change when no model exists.
            if (m_ScanModel == null)
            {
                return;
            }
            string tagName = null;
            switch (m_ScanModel.ModelScanState)
            {
                case SetupWizard.ModelScanState.Idle:
                    tagName = "SetupWizard.ChannelScanStart";
                    m_ControlResult.Visibility = Visibility.Collapsed;
                    break;
                case SetupWizard.ModelScanState.Scanning:
                    tagName = "SetupWizard.ChannelScanCancel";
                    m_ControlResult.Visibility = Visibility.Visible;
                    break;
                case SetupWizard.ModelScanState.Done:
                    // Done leaves the result control as it was, so results shown during the scan
                    // stay visible.
                    tagName = "SetupWizard.ChannelScanAgain";
                    break;
            }
            m_ButtonScan.Content = Translator.Global.Localize(tagName);
        }

        #endregion /Methods
    }
}
