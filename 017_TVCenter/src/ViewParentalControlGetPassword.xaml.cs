using System.Security;
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.TV.ParentalControl;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using Window = System.Windows.Window;

namespace TvApp
{

/// ****************************************************************************
/// <summary>
/// Interaction logic for ViewParentalControlGetPassword.xaml
/// </summary>
/// ****************************************************************************
public partial class ViewParentalControlGetPassword : UserControl
{
#region methods

	/// <summary>
	/// Returns the entered password, or null when the dialog is not confirmed.
	/// </summary>
	public static SecureString ShowDialogForPassword(Window owner)
	{
		ViewParentalControlGetPassword pd = new ViewParentalControlGetPassword();
		StandardDialog d = StandardDialog.CreateForFixedContent(
			Translator.Global.Localize("Settings.Parental.TitleEnterPassword"), pd, Window.GetWindow(owner));

		if (d.ShowDialog().Value)
			return pd.Password;

		return null;
	}

	/// <summary>
	/// True only when the dialog is confirmed and the provider reports Success. If the dialog is
	/// cancelled or no provider is registered, the result is false with no message. A rejected
	/// password shows an error and then returns false.
	/// </summary>
	public static bool ShowDialogForAuthorization(Window owner)
	{
		ViewParentalControlGetPassword passwordDialog = new ViewParentalControlGetPassword();
		StandardDialog d = StandardDialog.CreateForFixedContent(
			Translator.Global.Localize("Settings.Parental.TitleEnterPassword"), passwordDialog, Window.GetWindow(owner));

		if (d.ShowDialog().Value)
		{
			IParentalControlProvider pm = PublicInterface.Get<IParentalControlProvider>();
			if (pm != null)
			{
				// The password is read after the dialog has closed, so it holds what was typed at
				// confirmation.
				ParentControlResult result = pm.Authorize(passwordDialog.Password);
                if (result == ParentControlResult.Success)
                {
					return true;
                }

                WELTETIX.WPFCore.MessageBox.Show(owner, Translator.Global.Localize("Settings.Parental.ErrorPasswordInvalid"));
			}
		}

        return false;
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="TvApp.ViewParentalControlGetPassword"/> class.
    /// </summary>
	public ViewParentalControlGetPassword()
	{
		this.InitializeComponent();
		// Focus is set in Loaded because the password box cannot take keyboard focus before the
		// control is loaded.
		this.Loaded += new RoutedEventHandler(OnLoaded);
    }
#endregion

#region event handler

/// ------------------------------------------------------------------------
	/// <summary>
	/// This event is fired when the view has finished loading. 
	/// As the view is now fully loaded, it could be visible.
	/// </summary>
	/// <param name="sender">
	/// The sender of the event.
	/// </param>
	/// <param name="e">
	/// Contains information related to the event.
	/// </param>
	/// ------------------------------------------------------------------------
	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		m_Password.Focus();
	}
	#endregion //event handler 
	
#region properties

	public SecureString Password
	{
		get
		{
			return m_Password.SecurePassword;
		}
	}
	#endregion //properties
}
}
