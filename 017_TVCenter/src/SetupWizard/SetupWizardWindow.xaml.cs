/*
 * Window that hosts the setup wizard. The constructor fills the wizard view with the welcome,
 * hardware, channel scan and exit pages in that order and navigates forward once. Both finish and
 * cancel from the view close the window. Closing the window any other way cancels the wizard if it
 * has no result yet, and a flag keeps that cancel from calling Close again while closing is under
 * way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WELTETIX.WPFCore;

namespace TvApp.SetupWizard
{
    /// <summary>
    /// Interaction logic for SetupWizard.xaml
    /// </summary>
    public partial class SetupWizardWindow : WELTETIX.WPFCore.Window
    {
        /// <summary>
        /// True only while OnClosing runs, so the Cancel it triggers does not re-enter Close.
        /// </summary>
        bool m_IsInClosing;

        public SetupWizardWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            m_WizardView.PageCollection.Add(SettingsPageItem.CreateFromType(typeof(PageWelcome)));
            m_WizardView.PageCollection.Add(SettingsPageItem.CreateFromType(typeof(PageHardwareConfig)));
            m_WizardView.PageCollection.Add(SettingsPageItem.CreateFromType(typeof(PageChannelScan)));
            m_WizardView.PageCollection.Add(SettingsPageItem.CreateFromType(typeof(PageExit)));
            m_WizardView.ExecuteFinish += OnShouldCloseWindow;
            m_WizardView.ExecuteCancel += OnShouldCloseWindow;

            m_WizardView.NavigateForward();
        }

        #region Event Handler
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // bind DisableScreenSaver from the application settings
            var application = App.Current;
            // Without a current App, the screen saver setting stays unbound.
            if (application == null) return;
            ControlHelper.SetBinding(application.SettingsBag, "DisableScreenSaver", this, WELTETIX.WPFCore.Window.DisableScreenSaverProperty);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            m_IsInClosing = true;
            if (!m_WizardView.Result.HasValue)   // no result -> cancel
            {
                m_WizardView.Cancel();
            }
            base.OnClosing(e);
            m_IsInClosing = false;
        }

        private void OnShouldCloseWindow(object sender, EventArgs e)
        {
            if (!m_IsInClosing)
            {
                Close();
            }
        }
        #endregion

        public Nullable<bool> WizardResult
        {
            get { return m_WizardView.Result; }
        }
    }

} // namespace
