/*
 * Wizard page that runs a channel scan driven by the two footer buttons. A ChannelScanModel,
 * created on the first forward entry, holds the scan state. The left and right commands act
 * according to that state (Idle, Scanning, Done), and each state change relabels the buttons and
 * forces the commands to be re-queried. The page is skipped when the wizard's page storage marks
 * the scan as skipped. On wizard Cancel or Finish, the scan is stopped, the model is disposed, and
 * any memory stick install backup started at construction is stopped.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.TV.Assistant;
using WELTETIX.QUASL;
using WELTETIX.TV.MemoryStick;
using WELTETIX.Misc.Util;
using System.ComponentModel;

namespace TvApp
{
    namespace SetupWizard
    {
        [SettingsPageInfo(
            Name="SetupWizard.ChannelScan",
            MinWidth=400,
            MinHeight=400)]

        public partial class PageChannelScan : UserControl, IWizardPage
        {
            public PageChannelScan(ISettingsNavigation settingsNavigation)
            {
                this.InitializeComponent();

                // commands are connected through markup

                // remember interface to connect to navigation control
                m_IWizardControl = settingsNavigation as IWizardControl;
                // The navigation object must also implement IWizardControl. The page relies on it
                // for navigation, page storage and the Cancel and Finish events that trigger
                // cleanup.
                m_IWizardControl.ExecuteCancel += new System.EventHandler(this.OnExecuteCancel);
                m_IWizardControl.ExecuteFinish += new System.EventHandler(this.OnExecuteFinish);

                this.HandleMemoryStickInstaller();
            }

            public void EnteredPage(SettingsPageItem from, NavigationDirection direction)
            {
                // Only forward entry runs Init, so coming back from a later page keeps the
                // existing model and its state.
                if (direction == NavigationDirection.Forward)
                {
                    this.Init();
                }

                this.UpdateButtonText();
            }

            public void LeftPage(SettingsPageItem to, NavigationDirection direction)
            {

            }

            public bool WillEnterPage(SettingsPageItem from, NavigationDirection direction)
            {
                object skipChannelScanObj;

                // The page is entered unless storage holds c_SkipChannelScan set to true. A
                // missing key means enter; a stored value must be a bool.
                return !m_IWizardControl.PageStorage.TryGetValue(c_SkipChannelScan, out skipChannelScanObj) || (bool)skipChannelScanObj == false;
            }

            public bool WillLeavePage(SettingsPageItem to, NavigationDirection direction)
            {
                return true;
            }
            private void OnCanHandleLeft(object sender, CanExecuteRoutedEventArgs e)
            {
                // Backing out is blocked while a scan runs; with no model yet, CanExecute is left
                // unset.
                if (m_ChannelScanModel != null)
                {
                    e.CanExecute = m_ChannelScanModel.ModelScanState != ModelScanState.Scanning;
                }
            }

            private void OnHandleLeft(object sender, ExecutedRoutedEventArgs e)
            {
                if (m_IWizardControl == null || m_ChannelScanModel == null)
                {
                    return;
                }

                // In Done the left button means scan again, so it resets the scan state instead of
                // navigating. While scanning it does nothing.
                switch (m_ChannelScanModel.ModelScanState)
                {
                    case ModelScanState.Idle:
                        m_IWizardControl.Navigate(NavigationDirection.Backward);
                        break;

                    case ModelScanState.Done:
                        m_ChannelScanModel.ResetScanState();
                        break;

                    default:
                        break;
                }
            }

            private void OnCanHandleRight(object sender, CanExecuteRoutedEventArgs e)
            {
                if (m_IWizardControl == null || m_ChannelScanModel == null)
                {
                    return;
                }

                // Starting needs the model to report scanners; stopping or moving on is always
                // allowed.
                if (m_ChannelScanModel.ModelScanState == ModelScanState.Idle)
                {
                    e.CanExecute = m_ChannelScanModel.HasScanners;
                }
                else
                {
                    e.CanExecute = true;
                }
            }

            private void OnHandleRight(object sender, ExecutedRoutedEventArgs e)
            {
                if (m_IWizardControl == null || m_ChannelScanModel == null)
                {
                    return;
                }

                // One button serves as start, stop and next, chosen by the current state.
                switch (m_ChannelScanModel.ModelScanState)
                {
                    case ModelScanState.Idle:
                        m_ChannelScanModel.StartScan();
                        break;

                    case ModelScanState.Scanning:
                        m_ChannelScanModel.StopScan();
                        break;

                    case ModelScanState.Done:
                        m_IWizardControl.Navigate(NavigationDirection.Forward);
                        break;

                    default:
                        break;
                }
            }

            private void OnExecuteCancel(object sender, System.EventArgs e)
            {
                this.Terminate();
            }

            private void OnExecuteFinish(object sender, System.EventArgs e)
            {
                this.Terminate();
            }

            private void OnChannelScanModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch(e.PropertyName)
                {
                    case "ModelScanState":
                        this.UpdateButtonText();
                        // This makes WPF re-run the CanExecute handlers, so the buttons' enabled
                        // state follows the new scan state without waiting for other input.
                        CommandManager.InvalidateRequerySuggested();
                        break;

                    default:
                        break;
                }
            }

            private void Init()
            {
                // The model is created and subscribed only once; later forward entries just
                // refresh its scanner list.
                if(m_ChannelScanModel == null)
                {
                    m_ChannelScanModel = new ChannelScanModel();
                    m_ChannelScanModel.PropertyChanged += new PropertyChangedEventHandler(this.OnChannelScanModelPropertyChanged);
                }
                else
                {
                    m_ChannelScanModel.UpdateScanners();
                }

                // only initiate with creation, depends on connection of device/tuners
                if (m_PageChannelScanScanner == null)
                {
                    m_PageChannelScanScanner = new TvApp.SetupWizard.PageChannelScanScanner();
                    // The scanner view is bound to the model through its DataContext and shown in
                    // the transition presenter.
                    m_PageChannelScanScanner.DataContext = m_ChannelScanModel;
                    this.m_TransitionPresenter.Content = m_PageChannelScanScanner;
                }
            }

            /// <summary>
            /// Cancel and Finish both end here. Removing the handler with a new delegate works
            /// because delegates to the same method and target compare equal.
            /// </summary>
            private void Terminate()
            {
                if(m_ChannelScanModel != null)
                {
                    m_ChannelScanModel.StopScan();
                    m_ChannelScanModel.PropertyChanged -= new PropertyChangedEventHandler(this.OnChannelScanModelPropertyChanged);
                    m_ChannelScanModel.Dispose();
                    m_ChannelScanModel = null;
                }

                // A backup that is still running is stopped and the reference dropped.
                if(m_AsyncResultBackupInstall != null)
                {
                    m_AsyncResultBackupInstall.Stop();
                    m_AsyncResultBackupInstall = null;
                }
            }

            private void UpdateButtonText()
            {
                ITranslator translator = Translator.Global;
                if (translator == null)
                {
                    return;
                }

                // Without a translator or a model, the footer keeps its current texts.
                if (m_ChannelScanModel == null)
                {
                    return;
                }

                switch (m_ChannelScanModel.ModelScanState)
                {
                    case ModelScanState.Idle:
                        this.m_Footer.TextLeft = translator.Localize("SetupWizard.Back");
                        this.m_Footer.TextRight = translator.Localize("SetupWizard.ChannelScanStart");
                        break;

                    case ModelScanState.Scanning:
                        this.m_Footer.TextLeft = translator.Localize("SetupWizard.Back");
                        this.m_Footer.TextRight = translator.Localize("SetupWizard.ChannelScanCancel");
                        break;

                    case ModelScanState.Done:
                        this.m_Footer.TextLeft = translator.Localize("SetupWizard.ChannelScanAgain");
                        this.m_Footer.TextRight = translator.Localize("SetupWizard.Next");
                        break;
                }
            }

            ////////////////////////////////////////////////////
            //  MemoryStick / Install backup
            ////////////////////////////////////////////////////
            private void HandleMemoryStickInstaller()
            {
                // Only the first logical disk is used, and only when a backup can be made there
                // while no restore is possible. The async result is kept so Terminate can stop it.
                IMemoryStickManager memoryStickManager = PublicInterface.Get<IMemoryStickManager>();
                if (memoryStickManager == null || memoryStickManager.LogicalDisks.Count == 0)
                {
                    return;
                }

                LogicalDisk logicalDisk = memoryStickManager.LogicalDisks[0];

                string path = logicalDisk.Path + "\\";
                if (MemoryStickHelper.CanBackupInstall(path) && !MemoryStickHelper.CanRestoreInstall())
                {
                    this.m_AsyncResultBackupInstall = MemoryStickHelper.BeginBackupInstall(path, new AsyncCallback(this.InstallBackupDone), (ASyncResultProgressCallback)null);
                }
            }

            private void InstallBackupDone(IAsyncResult ar)
            {
                // The completion callback may arrive on another thread. It is re-posted to the
                // page's dispatcher, where this same method runs again on the UI thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    // Transfer the call to the thread that owns this window
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new AsyncCallback(this.InstallBackupDone), ar);

                    // Don't care about the result
                    return;
                }

                // Backup failures are only traced, so the page stays usable either way.
                try
                {
                    MemoryStickHelper.EndBackupInstall(ar);
                }
                catch (Exception ex)
                {
                    PTrace.DERR(ex.ToString());
                }

                this.m_AsyncResultBackupInstall = null;
            }

            // Private members
            private IWizardControl m_IWizardControl;
            private ChannelScanModel m_ChannelScanModel;
            private PageChannelScanScanner m_PageChannelScanScanner;
            private IProgressiveAsyncResult m_AsyncResultBackupInstall;

            /// <summary>
            /// A true value stored under this key in page storage makes WillEnterPage skip the
            /// page.
            /// </summary>
            public const string c_SkipChannelScan = "SkipChannelScan";
        }
    }
}
