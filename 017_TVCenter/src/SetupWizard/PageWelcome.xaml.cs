/*
 * Provides the welcome page of the setup wizard, which binds its markup to itself to offer the GUI
 * cultures and lets the user either step forward or skip the whole wizard. On entry it tells the
 * wizard to allow forward navigation but not finishing. Skipping marks the initial run as done,
 * saves the settings, shows the settings view and then finishes the wizard in a later dispatcher
 * pass. The left and right commands map to cancelling and to moving forward.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using WELTETIX.TV;

using WELTETIX.WPFCore;
using WELTETIX.Translation;

namespace TvApp
{
	namespace SetupWizard
	{
    [SettingsPageInfo(Name = "SetupWizard.Welcome", MinWidth = 400, MinHeight = 400)]
		public partial class PageWelcome : UserControl, IWizardPage
		{
      /// <summary>
      /// Null when the navigation object passed in does not implement IWizardControl, which is why
      /// the handlers test it first.
      /// </summary>
      IWizardControl m_IWizardControl;

			public PageWelcome(ISettingsNavigation settingsNavigation)
			{
				InitializeComponent();

        // Bindings in the page's markup resolve against this object's properties, such as
        // Cultures.
        this.DataContext = this;
        m_IWizardControl = settingsNavigation as IWizardControl;
      }

      public IList<System.Globalization.CultureInfo> Cultures
      {
        get
        {
          var translator = Translator.Global;
          // Queried on each get, limited to the cultures available for the GUI.
          return translator.Cultures(GetCulturesMode.AvailableForGui);
        }
      }

      public bool WillEnterPage(SettingsPageItem from, NavigationDirection direction)
      {
        return true;
      }

      public void EnteredPage(SettingsPageItem from, NavigationDirection direction)
      {
        // The welcome page can only move forward; finishing is disabled until the skip path turns
        // it on again.
        m_IWizardControl.AllowFinish = false;
        m_IWizardControl.AllowNavigateForward = true;
      }

      public bool WillLeavePage(SettingsPageItem to, NavigationDirection direction)
      {
        return true;
      }

      public void LeftPage(SettingsPageItem to, NavigationDirection direction)
      {
      }

			#region Event handlers
			/// <summary>
			/// Handler for skip wizard (ok) command
			/// </summary>
			private void OnSkipWizard(object sender, RoutedEventArgs e)
			{
        // The initial run is marked done and flushed before the settings are shown, so that state
        // is already saved.
        SetupWizard.SetInitialRunDone();
        App.Current.FlushSettings();

        MasterControl.CmdShowSettings.Execute(true);

        // Finish is queued at Background priority, so it runs after dispatcher work queued at
        // higher priority, including what the settings command started.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam
        (
            delegate
            {
              if (m_IWizardControl != null)
              {
                // EnteredPage turned AllowFinish off, so it has to be switched back on before
                // Finish is called.
                m_IWizardControl.AllowFinish = true;
                m_IWizardControl.Finish();
              }
            }
        ));

			}

      private void OnHandleLeft(object sender, ExecutedRoutedEventArgs e)
      {
        if (m_IWizardControl != null)
        {
          m_IWizardControl.Cancel();
        }
      }

      private void OnHandleRight(object sender, ExecutedRoutedEventArgs e)
      {
        if (m_IWizardControl != null)
        {
          m_IWizardControl.Navigate(NavigationDirection.Forward);
        }
      }      
			#endregion
		}
	}
}
