using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;


namespace TvApp
{
	/// <summary>
	/// Interaction logic for SettingsPageClosedCaption.xaml
	/// </summary>
	[SettingsPageInfo( Name = "Settings.ClosedCaption", MinWidth = 400, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsClosedCaption.png" )]
  public partial class SettingsPageClosedCaption : UserControl
  {
    //
    // Constructors
    //

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingsNavigation">
    /// Reference to the control that displays this page.
    /// </param>
    public SettingsPageClosedCaption( ISettingsNavigation settingsNavigation )
    {
      InitializeComponent( );

      // Localize UI.
      Translator.Global.CultureChanged += OnLocalize;
      // Runs before the selections are set, because it fills the item sources. At construction
      // each SelectedIndex is still -1, is restored as -1, and then set to 0.
      OnLocalize( Translator.Global.CurrentCulture );

      // Initialize UI.
      m_ComboBoxTextSize.SelectedIndex = 0;
      m_ComboBoxTextStyle.SelectedIndex = 0;
      m_ComboBoxTextColor.SelectedIndex = 0;
      m_ComboBoxBackColor.SelectedIndex = 0;
      m_ComboBoxWindowColor.SelectedIndex = 0;
      m_ComboBoxWindowOpacity.SelectedIndex = 0;
    }


    //
    // Private methods
    //

    /// <summary>
    /// Called when the culture being used for the UI has changed.
    /// May be called when a page is constructed, since we are
    /// subscribing to that event.
    /// </summary>
    /// <param name="culture">The new culture.</param>
    private void OnLocalize( CultureInfo culture )
    {
      int idx;

      // Replacing ItemsSource drops the current selection, so each index is saved first and
      // restored afterwards. This keeps the user's choices across a culture change, provided the
      // localized list keeps the same item order.
      idx = m_ComboBoxTextSize.SelectedIndex;
      m_ComboBoxTextSize.ItemsSource = LocalizedEnumList<ClosedCaptionTextSize>.Create( );
      m_ComboBoxTextSize.SelectedIndex = idx;
      idx = m_ComboBoxTextStyle.SelectedIndex;
      m_ComboBoxTextStyle.ItemsSource = LocalizedEnumList<ClosedCaptionTextStyle>.Create( );
      m_ComboBoxTextStyle.SelectedIndex = idx;
      idx = m_ComboBoxTextColor.SelectedIndex;
      m_ComboBoxTextColor.ItemsSource = LocalizedEnumList<ClosedCaptionColor>.Create( );
      m_ComboBoxTextColor.SelectedIndex = idx;
      idx = m_ComboBoxBackColor.SelectedIndex;
      // Each color box gets its own list instance, even though the same enum backs all three.
      m_ComboBoxBackColor.ItemsSource = LocalizedEnumList<ClosedCaptionColor>.Create( );
      m_ComboBoxBackColor.SelectedIndex = idx;
      idx = m_ComboBoxWindowColor.SelectedIndex;
      m_ComboBoxWindowColor.ItemsSource = LocalizedEnumList<ClosedCaptionColor>.Create( );
      m_ComboBoxWindowColor.SelectedIndex = idx;
      idx = m_ComboBoxWindowOpacity.SelectedIndex;
      m_ComboBoxWindowOpacity.ItemsSource = LocalizedEnumList<ClosedCaptionOpacity>.Create( );
      m_ComboBoxWindowOpacity.SelectedIndex = idx;
    }
  }
}
