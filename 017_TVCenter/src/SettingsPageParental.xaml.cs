/*
 * Settings page for parental control that swaps its Content between an enable view and an
 * edit-settings view, depending on the provider's IsParentalControlEnabled. The provider and
 * config are fetched from PublicInterface on every access, so either may be null. While loaded,
 * the page listens to the provider's PropertyChanged and rebuilds the view when that flag changes.
 * The enable command asks for a new password in a dialog and, once it is confirmed, hands the
 * password to the edit view in a deferred dispatcher call. Any page change in the settings
 * navigation switches editing off on the edit view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.TV.ParentalControl;
using WELTETIX.Misc.Util;
using System.Security;
using System.Windows.Threading;

namespace TvApp
{
   [SettingsPageInfo(Name = @"Settings.Parental", MinWidth = 400, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsParental.png")]
   public partial class SettingsPageParental : UserControl
   {
      /// <summary>
      /// CommandBinding used for starting the parental control enablement
      /// </summary>
      public static RoutedCommand CmdEnableParentalControl = new RoutedCommand();

      /// The constructor for the setting page.
      /// </summary>
      /// <param name="settingsNavigation">Used for the navigation bar 
      /// if mulitple settings pages in a hierarchy are used.</param>
      public SettingsPageParental(ISettingsNavigation settingsNavigation)
      {
         InitializeComponent();

         this.Loaded += OnLoaded;
         this.Unloaded += OnUnloaded;
         // This subscription is never removed and fires for every page change, not only for
         // leaving this page.
         settingsNavigation.ChangedPage += OnNavigationChangedPage;
         // The binding sits on the page, so the command raised from inside the child views bubbles
         // up to it; CanEnableParentalControl always allows it.
         CommandBindings.Add(new CommandBinding(CmdEnableParentalControl, EnableParentalControl, CanEnableParentalControl));

         // The handler runs once now for the current culture and again on every later culture
         // change.
         Translator.Global.CultureChanged += OnLocalize;
         OnLocalize(Translator.Global.CurrentCulture);
      }

      /// <summary>
      /// Provides access to the parental control's IParentalControlProvider
      /// </summary>
      public IParentalControlProvider ParentalControlProvider
      {
         // This is looked up on each access and is null when the product provides no provider.
         get { return PublicInterface.Get<IParentalControlProvider>(); }
      }

      /// <summary>
      /// Provides access to the parental control's IParentalControlConfig
      /// </summary>
      public IParentalControlConfig ParentalControlConfig
      {
         get { return PublicInterface.Get<IParentalControlConfig>(); }
      }

      private void OnLocalize(System.Globalization.CultureInfo culture)
      {
         ITranslate translate = Translator.Global;     
      }

      void OnLoaded(object sender, RoutedEventArgs e)
      {
         // The handler is attached on Loaded and removed on Unloaded, so an unloaded page does not
         // keep reacting to provider changes.
         IParentalControlProvider p = ParentalControlProvider;
         if (p != null)
            p.PropertyChanged += OnProviderPropertyChanged;
         // The initial view is chosen here, on Loaded, rather than in the constructor.
         UpdateParentalControlEnabled();
      }

      void OnUnloaded(object sender, RoutedEventArgs e)
      {
         IParentalControlProvider p = ParentalControlProvider;
         if (p != null)
            p.PropertyChanged -= OnProviderPropertyChanged;
      }

      void OnProviderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            // Only this property swaps the view; every other property change is ignored.
            case @"IsParentalControlEnabled":
               UpdateParentalControlEnabled();
               break;
            default:
               break;
         }
      }

      void OnNavigationChangedPage(object sender, SettingsNavigationChangeEventArgs e)
      {
         // Content is an edit-settings view only while parental control is enabled; otherwise
         // nothing happens.
         ViewParentalControlEditSettings v = Content as ViewParentalControlEditSettings;
         if (v != null)
            v.DisableEdit();
      }

      void UpdateParentalControlEnabled()
      {
         IParentalControlProvider p = ParentalControlProvider;
         // A missing provider counts as disabled; each call builds a new view instance and
         // discards the previous one.
         if (p != null && p.IsParentalControlEnabled)
            Content = new ViewParentalControlEditSettings();
         else
            Content = new ViewParentalControlEnable();
      }

      #region ViewParentalControlEnable Commands
      private void CanEnableParentalControl(object sender, CanExecuteRoutedEventArgs e)
      {
         e.Handled = true;
         e.CanExecute = true;
      }

      private void EnableParentalControl(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = true;

         ViewParentalControlEditPassword passwordView = new ViewParentalControlEditPassword(false);
         StandardDialog dialog = StandardDialog.CreateForFixedContent((Translator.Global as ITranslate).Localize("Settings.Parental.TitleEnterNewPassword"),
                                             passwordView,
                                             System.Windows.Window.GetWindow(this)
                                             );
         // ShowDialog returns a bool?, and only an explicit true continues; cancel or close drops
         // the entered password.
         if (dialog.ShowDialog().Value)
         {
            // The password is read now but used later at Background priority, after pending
            // higher-priority work. It reaches the page only if Content is an edit-settings view
            // by then; otherwise it is discarded.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT<SecureString>(
               (SecureString password) =>
               {
                  ViewParentalControlEditSettings v = Content as ViewParentalControlEditSettings;
                  if (v != null)
                     v.EnableEdit(password);
               }
               ), passwordView.Password);
         }
      }
      #endregion
   }    
}
