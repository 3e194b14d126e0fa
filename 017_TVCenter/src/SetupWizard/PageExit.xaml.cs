/*
 * Final setup wizard page, shown with Finish and Cancel enabled. Its forward command marks the
 * first run as done, selects the initial remote and flushes settings. Then, depending on three
 * bound options, it opens a readme, starts the DistanTV server and shows the TV view, or sets the
 * wizard result to false. Last of all it finishes the wizard.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.DistanTv;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;

namespace TvApp.SetupWizard
{
    [SettingsPageInfo(Name = "SetupWizard.PageExit", MinWidth = 400, MinHeight = 400)]
    public partial class PageExit : UserControl, IWizardPage
    {
        private IWizardControl m_IWizardControl;

        public PageExit(ISettingsNavigation settingsNavigation)
        {
            InitializeComponent();
            DataContext = this;

            // The navigation object must implement IWizardControl, because the next line
            // subscribes through this reference without a null check.
            m_IWizardControl = settingsNavigation as IWizardControl;

            m_IWizardControl.ExecuteFinish += new EventHandler(OnExecuteFinish);
        }


        #region IWizardPage Members

        public bool StartAppOnExit
        {
            get { return (bool)GetValue(StartAppOnExitProperty); }
            set { SetValue(StartAppOnExitProperty, value); }
        }
        public static readonly DependencyProperty StartAppOnExitProperty = DependencyProperty.Register("StartAppOnExit", typeof(bool), typeof(PageExit), new UIPropertyMetadata(true));

        public bool StartDistanTVOnExit
        {
            get { return (bool)GetValue(StartDistanTVOnExitProperty); }
            set { SetValue(StartDistanTVOnExitProperty, value); }
        }
        public static readonly DependencyProperty StartDistanTVOnExitProperty = DependencyProperty.Register("StartDistanTVOnExit", typeof(bool), typeof(PageExit), new UIPropertyMetadata(false));

        /// <summary>
        /// This value is computed on each read and raises no change notification, so a binding sees
        /// the install state as it was when it was evaluated.
        /// </summary>
        public Visibility DistanTVVisibility
        {
            get
            {
                if (!DistanTvManager.IsInstalled)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool ShowReadmeOnExit
        {
            get { return (bool)GetValue(ShowReadmeOnExitProperty); }
            set { SetValue(ShowReadmeOnExitProperty, value); }
        }
        public static readonly DependencyProperty ShowReadmeOnExitProperty = DependencyProperty.Register("ShowReadmeOnExit", typeof(bool), typeof(PageExit), new UIPropertyMetadata(false));

        /// <summary>
        /// Entering this page enables both Finish and Cancel, whatever direction it was reached
        /// from.
        /// </summary>
        public void EnteredPage(SettingsPageItem from, NavigationDirection direction)
        {
            m_IWizardControl.AllowFinish = true;
            m_IWizardControl.AllowCancel = true;
        }

        public void LeftPage(SettingsPageItem to, NavigationDirection direction)
        {
        }

        public bool WillEnterPage(SettingsPageItem from, NavigationDirection direction)
        {
            return true;
        }

        public bool WillLeavePage(SettingsPageItem to, NavigationDirection direction)
        {
            return true;
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Backward navigation is skipped when there is no wizard control.
        /// </summary>
        private void OnHandleLeft(object sender, ExecutedRoutedEventArgs e)
        {
            if (m_IWizardControl != null)
            {
                m_IWizardControl.Navigate(NavigationDirection.BACKWARD);
            }
        }

        private void OnHandleRight(object sender, ExecutedRoutedEventArgs e)
        {
            // The first-run flag, the remote selection and the settings are persisted before any
            // of the optional exit actions run.
            SetupWizard.SetInitialRunDone();

            RemoteManager.SelectInitialRemote(true);

            App.Current.FlushSettings();

            if (ShowReadmeOnExit)
            {
                // Only the first file that GetFiles returns for the Readme*.rtf pattern in the
                // startup folder is opened, and nothing happens when none match.
                string[] readmes = System.IO.Directory.GetFiles(WELTETIX.WPFCore.Application.StartupPath, "Readme*.rtf");
                if (readmes.Length > 0)
                {
                    try
                    {
                        System.Diagnostics.Process.Start(readmes[0]);
                    }
                    catch (Exception ex)
                    {
                        // A failure to open the readme is traced and swallowed, so the remaining
                        // exit steps still run.
                        PTrace.DERR(ex.ToString());
                    }
                }
            }

            if (StartDistanTVOnExit)
            {
                // The server is started only when the public interface registry returns a manager.
                IDistanTvManager manager = PublicInterface.Get<IDistanTvManager>();
                if (manager != null)
                {
                    manager.StartServer();
                }
            }

            if (StartAppOnExit)
            {
                MasterControl.CmdShowTv.Execute(null);
            }
            else
            {
                // When the app is not to be started, the wizard result is set to false before the
                // wizard finishes.
                m_IWizardControl.Result = false;
            }

            if (m_IWizardControl != null)
            {
                // Finish is called last, after every selected exit action has run.
                m_IWizardControl.Finish();
            }
        }

        private void OnExecuteFinish(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
