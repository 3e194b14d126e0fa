/*
 * Settings page for the DistanTv server, built only when PublicInterface provides an
 * IDistanTvManager. It shows whether the server runs and toggles it with one button. It binds the
 * port text box two-way to the manager's ServerPort, limited to 1–65535, and shows a message box
 * when an invalid value is entered. It also shows a notice when the DistanTv license is expired or
 * near expiry. Each time navigation lands on this page, CanStartServer is recomputed from whether
 * the remote HTTP server is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.RemoteTv;
using WELTETIX.TV.Licensing;
using WELTETIX.Translation;

namespace TvApp
{
   /// <summary>
   /// Interaction logic for SettingsPageDistanTv.xaml
   /// </summary>
   [SettingsPageInfo(Name = @"Settings.DistanTv", MinWidth = 400, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsDistanTv.png")]
   public partial class SettingsPageDistanTv : UserControl
   {
      /// <summary>
      /// This is null when the product offers no DistanTv manager; the constructor then returns
      /// before loading XAML, so no handler that uses it is ever wired up.
      /// </summary>
      private IDistanTvManager m_DistanTvManager;

      /// <summary>
      /// This is a dependency property, so XAML bound through DataContext = this gets change
      /// notifications; it stays false until OnChangedPage sets it.
      /// </summary>
      public static readonly DependencyProperty CanStartServerProperty =
         DependencyProperty.Register(
         "CanStartServer",
         typeof(bool),
         typeof(SettingsPageDistanTv),
         new UIPropertyMetadata(false));

      /// The constructor for the setting page.
      /// </summary>
      /// <param name="settingsNavigation">Used for the navigation bar 
      /// if mulitple settings pages in a hierarchy are used.</param>
      public SettingsPageDistanTv(ISettingsNavigation settingsNavigation)
      {
         //Get DistanTv manager from product interface -> maybe not available
         m_DistanTvManager = PublicInterface.Get<IDistanTvManager>();

         //if manager is not available there is nothing more to do
         if (m_DistanTvManager == null)
            return;

         // The XAML is loaded only after the manager is known to exist, so an unavailable feature
         // yields an empty page.
         InitializeComponent();
         DataContext = this;

         // Navigation events cover every page change, so OnChangedPage filters for this instance
         // itself.
         settingsNavigation.ChangedPage += OnChangedPage;
         UpdateServerStatus();

         // The binding is built in code because its source is the manager, not the page's
         // DataContext.
         Binding b = new Binding(@"ServerPort");
         b.Source = m_DistanTvManager;
         b.Mode = BindingMode.TwoWay;
         b.Converter = new IntToStringValueConverter();
         // Text outside the range, e.g. "0" or "70000", fails here and is not written back to
         // ServerPort.
         b.ValidationRules.Add(new IntValidationRule(1, 65535));
         // Without this flag, Validation.Error would not be raised and OnValidationError would
         // never show the message.
         b.NotifyOnValidationError = true;
         Validation.AddErrorHandler(m_TextBoxPort, OnValidationError);
         m_TextBoxPort.SetBinding(System.Windows.Controls.TextBox.TextProperty, b);
         m_TextBoxPort.KeyFilter = RegularExpression.CreateKeyDigits();

         // The text starts empty so that only the TryPeriod-near-expiry and Expired cases below
         // show a notice.
         m_TextFeature.Text = string.Empty;
         switch (LicensingManager.Global.GetExpirationType(Features.DistanTv))
         {
            case ExpirationType.TryPeriod:
               DateTime dt = LicensingManager.Global.GetExpirationDate(Features.DistanTv);
               // Example: with LicensingReminderDays 14, 10 days left shows the expiring notice,
               // while 20 days left keeps the text empty.
               if ((dt - DateTime.UtcNow).TotalDays < LicenseHandler.Global.LicensingReminderDays)
                  m_TextFeature.Text = String.Format(WELTETIX.Translation.Translator.Global.Localize("TV.FeatureExpiring"), Features.DistanTv, dt.ToShortDateString()) + "\n" + WELTETIX.Translation.Translator.Global.Localize("TV.FeatureExpireHint");
               break;
            case ExpirationType.Expired:
               m_TextFeature.Text = String.Format(WELTETIX.Translation.Translator.Global.Localize("TV.FeatureExpired"), Features.DistanTv);
               break;
         }
      }

      void OnChangedPage(object sender, SettingsNavigationChangeEventArgs e)
      {
         // Other pages of the same navigation also raise this event, so only arriving at this
         // instance updates the flag.
         if (e.DestinationPage != null && e.DestinationPage.Instance == this)
         {
            var server = PublicInterface.Get<IRemoteTvServerHttp>();
            // The flag is true when no IRemoteTvServerHttp is registered or it is not running.
            this.CanStartServer = (server == null || !server.IsRunning);
         }
      }

      public bool CanStartServer
      {
         get { return (bool)GetValue(CanStartServerProperty); }
         set { SetValue(CanStartServerProperty, value); }
      }

      private void OnValidationError(object sender, ValidationErrorEventArgs e)
      {
         // Only newly added errors pop up the box; removal when the input is corrected does not.
         if (e.Action == ValidationErrorEventAction.Added)
         {
            IntValidationRule rule = e.Error.RuleInError as IntValidationRule;
            // The message is filled with the rule's range, e.g. 1 and 65535 for the port rule.
            string message = string.Format(Translator.Global.Localize(@"Error.Validation.InvalidValue"), rule.MinValue, rule.MaxValue);
            WELTETIX.WPFCore.MessageBox.Show(System.Windows.Window.GetWindow(this), message, Translator.Global.Localize(@"App.Caption"), MessageBoxButton.OK);
         }
      }

      #region Event Handling
      //Handle event of Start/Stop button        
      private void OnStartStop(object sender, RoutedEventArgs e)
      {
         //toggle server state
         if (m_DistanTvManager.IsServerRunning)
            m_DistanTvManager.StopServer();
         else
            m_DistanTvManager.StartServer();

         // Refreshing afterwards keeps the header and button text in line with the new
         // IsServerRunning value.
         UpdateServerStatus();
      }
      #endregion

      #region User Interface Methods
      private void UpdateServerStatus()
      {
         //Status of DistanTv server 
         if (m_DistanTvManager.IsServerRunning)
         {
            m_HeaderStatus.Header = Translator.Global.Localize(@"Settings.DistanTv.ServerRunning");
            m_ButtonStartStop.Content = Translator.Global.Localize(@"Settings.DistanTv.StopServer");
         }
         else
         {
            m_HeaderStatus.Header = Translator.Global.Localize(@"Settings.DistanTv.ServerStopped");
            m_ButtonStartStop.Content = Translator.Global.Localize(@"Settings.DistanTv.StartServer");
         }
      }
      #endregion

   }
}
