using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc;
using WELTETIX.WPFCore;

namespace TvApp
{
	/// <summary>
	/// Interaction logic for iPhoneUMTSWarning.xaml
	/// </summary>
  public partial class iPhoneUMTSWarning : UserControl, IStandardDialogClient
  {
    //
    // Public members
    //

    /// <summary>
    /// True if the dialog should be displayed.
    /// </summary>
    public static bool NeedsDisplay
    {
      get
      {
        // The dialog shows only while nothing is remembered under this id. None means no answer is
        // stored.
        return (WELTETIX.WPFCore.MessageBox.GetDontAskAgain( c_DontAskAgainId ) == MessageBoxResult.None);
      }
    }


    /// <summary>
    /// Constructor.
    /// </summary>
    public iPhoneUMTSWarning()
		{
			InitializeComponent();
		}


    //
    // IStandardDialogClient members
    //

    /// <summary>
    /// Called when the user has decided to close the dialog.
    /// </summary>
    /// <param name="dialogResult">
    /// True for OK dialog button, false for Cancel dialog button.
    /// </param>
    /// <returns>
    /// True to close the dialog, false otherwise.
    /// </returns>
    public bool AllowClose( bool dialogResult )
    {
      // Remember our choice.
      if ( m_CheckBoxDontAskAgain.IsChecked.Value )
      {
        // OK is stored whichever button closed the dialog, so NeedsDisplay becomes false from then
        // on.
        WELTETIX.WPFCore.MessageBox.SetDontAskAgain( c_DontAskAgainId, MessageBoxResult.OK );
      }
      // Closing is always allowed for both buttons.
      return true;
    }


    //
    // Private data
    //

    private const string c_DontAskAgainId = "iPhoneUMTSWarning";
	}
}
