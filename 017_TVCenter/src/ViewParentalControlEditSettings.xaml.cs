/*
 * Edits parental-control settings that sit behind a "security glass" panel, which slides open
 * whenever IsEditEnabled becomes true. Edit mode is enabled only after the parental-control
 * provider authorizes a password, either through the lock-toggle command's password dialog or
 * through EnableEdit. The authorized password is kept in m_Password and passed to the config
 * service to disable parental control or to change the password. Locking through the toggle clears
 * it again. Three routed commands are bound to their handlers, and the rating combo boxes start on
 * their first entry, "Off".
 */
using System;
using System.Security;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using WELTETIX.TV.Epg;
using System.Windows;
using WELTETIX.TV.ParentalControl;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
using Window = WELTETIX.WPFCore.Window;
using MessageBox = WELTETIX.WPFCore.MessageBox;

namespace TvApp
{
  /// <summary>
  /// Interaction logic for ViewParentalControlEditSettings.xaml
  /// </summary>
  public partial class ViewParentalControlEditSettings : UserControl
  {
    /// <summary>
    /// Holds the password the provider accepted, so later config calls can prove authorization;
    /// ToggleLock resets it to null whenever the panel ends up locked.
    /// </summary>
    SecureString m_Password;

    // Initialize Parental Control Editor
    public ViewParentalControlEditSettings()
    {
      // Set before InitializeComponent so markup bindings resolve against this control's
      // properties, such as IsEditEnabled, from the start.
      DataContext = this;
      InitializeComponent();

      // Initialize commands
      CommandBindings.Add(new CommandBinding(CmdDisableParentalControl, DisableParentalControl));
      CommandBindings.Add(new CommandBinding(CmdChangePassword, ChangePassword));

      // Edit comboboxes
      m_ComboMovieRating.ItemsSource = m_MovieRatings;
      // Index 0 is "Off" in all three rating lists.
      m_ComboMovieRating.SelectedIndex = 0;

      m_ComboTvRatingChildren.ItemsSource = m_TvRatingsChildren;
      m_ComboTvRatingChildren.SelectedIndex = 0;

      m_ComboTvRatingGeneral.ItemsSource = m_TvRatingsGeneral;
      m_ComboTvRatingGeneral.SelectedIndex = 0;

      // Security
      CommandBindings.Add(new CommandBinding(CmdToggleLock, ToggleLock));
    }

    public static RoutedCommand CmdToggleLock = new RoutedCommand();
    public static RoutedCommand CmdDisableParentalControl = new RoutedCommand();
    public static RoutedCommand CmdChangePassword = new RoutedCommand();

    private static string[] m_MovieRatings = new string[] { "Off", "G", "PG", "PG-13", "R", "NC-17", "X" };
    private static string[] m_TvRatingsChildren = new string[] { "Off", "TV-Y", "TV-Y7" };
    private static string[] m_TvRatingsGeneral = new string[] { "Off", "TV-G", "TV-PG", "TV-14", "TV-MA" };

    /// <summary>
    /// A read-only property: only this class can set it, through the key. It defaults to false
    /// (locked), and each change runs the glass animation through OnIsEditEnabledChanged.
    /// </summary>
    private static readonly DependencyPropertyKey IsEditEnabledPropertyKey = DependencyProperty.RegisterReadOnly("IsEditEnabled", typeof(bool), typeof(ViewParentalControlEditSettings), new UIPropertyMetadata(false, OnIsEditEnabledChanged));
    public static readonly DependencyProperty IsEditEnabledProperty = IsEditEnabledPropertyKey.DependencyProperty;

    /// <summary>
    /// True after the user has entered the correct password. In this case the user can change the 
    /// parental controll settings.
    /// </summary>
    public bool IsEditEnabled
    {
      get { return (bool)GetValue(IsEditEnabledProperty); }
      private set { SetValue(IsEditEnabledPropertyKey, value); }
    }

    /// <summary>
    /// Disables edit mode.
    /// </summary>
    public void DisableEdit()
    {
      IsEditEnabled = false;
    }

    /// <summary>
    /// Enables edit mode, when passwort is valid.
    /// </summary>
    /// <param name="password"></param>
    public void EnableEdit(SecureString password)
    {
      // Does nothing when edit mode is already enabled, so the stored password is kept; with no
      // provider or a rejected password, the state stays locked.
      if (!IsEditEnabled)
      {
        IParentalControlProvider provider = PublicInterface.Get<IParentalControlProvider>();
        if (provider != null && provider.Authorize(password) == ParentControlResult.Ok)
        {
          m_Password = password;
          IsEditEnabled = true;
        }
      }
    }

    private static void OnIsEditEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ViewParentalControlEditSettings)d).AnimateSecurityGlass((bool)e.NewValue);
    }

    private void ToggleLock(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      if (!IsEditEnabled)
      {
        // A null result means no password was entered, so nothing is authorized and the panel
        // stays locked.
        m_Password = ViewParentalControlGetPassword.ShowDialogForPassword(Window.GetWindow(this));

        // Password entered
        if (m_Password != null)
        {
          // Verify password
          IParentalControlProvider provider = PublicInterface.Get<IParentalControlProvider>();
          if (provider != null)
          {
            ParentControlResult result = provider.Authorize(m_Password);
            if (result == ParentControlResult.Ok)
            {
              // Password was valid --> unlock security panel
              IsEditEnabled = true;
            }
            else
            {
              MessageBox.Show(Window.GetWindow(this), Translator.Global.Localize("Settings.Parental.ErrorPasswordInvalid"));
            }
          }
        }
      }
      else
      {
        // Lock security panel
        IsEditEnabled = false;
      }
      // forget password in lock mode
      if (!IsEditEnabled)
      {
        // Covers a cancelled dialog, a rejected password and an explicit lock, so a password that
        // failed or belongs to a locked panel is not kept.
        m_Password = null;
      }
    }

    private void DisableParentalControl(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      IParentalControlConfig parentalControlManager = PublicInterface.Get<IParentalControlConfig>();
      if (parentalControlManager != null)
      {
        // Passes the stored password as authorization; it is null if the panel was locked.
        parentalControlManager.DisableParentalControl(m_Password);
      }
    }

    private void ChangePassword(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      ViewParentalControlEditPassword page = new ViewParentalControlEditPassword(true);
      var dlg = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.Parental.TitleEnterNewPassword"), page, Window.GetWindow(this));
      // Goes ahead only if the dialog returned true and a new password was entered. The old
      // password goes with the new one, and the stored copy is replaced so later calls use the new
      // password.
      if (dlg.ShowDialog().Value && page.Password != null)
      {
        IParentalControlConfig parentalControlManager = PublicInterface.Get<IParentalControlConfig>();
        if (parentalControlManager != null)
        {
          parentalControlManager.ChangePassword(m_Password, page.Password);
          m_Password = page.Password;
        }
      }
    }

    /// <summary>
    /// Animate the sliding of the security glass
    /// </summary>
    /// <param name="isOpening">true: open glass, false: close glass</param>
    private void AnimateSecurityGlass(bool isOpening)
    {
      TranslateTransform trans = m_SecurityGlass.RenderTransform as TranslateTransform;
      if (trans != null)
      {
        DoubleAnimation animation = new DoubleAnimation();
        // When opening, the glass slides down by its height minus 20, leaving a 20-pixel strip: a
        // height of 300 moves 280, and heights under 20 give 0. Closing returns it to 0. The
        // movement takes one second and decelerates for most of it. Nothing animates unless
        // RenderTransform is a TranslateTransform.
        animation.To = isOpening ? Math.Max(m_SecurityGlass.ActualHeight - 20, 0) : 0;
        animation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
        animation.AccelerationRatio = 0.1;
        animation.DecelerationRatio = 0.9;
        trans.BeginAnimation(TranslateTransform.YProperty, animation);
      }
    }
  }
}
