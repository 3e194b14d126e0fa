/*
 * Fills the general settings page: the language list comes from the global translator's supported
 * cultures and is bound to its current culture, the region list comes from the global country
 * helper, and two buttons reset saved "don't ask again" answers and the whole settings bag.
 */
using System.Windows;
using System.Windows.Controls;

using WELTETIX.WPFCore;

namespace TvApp
{
    [SettingsPageInfo(Name = "Settings.General", MinWidth = 400.0, MinHeight = 300.0, ImagePackURI = "pack://application:,,,/Images/SettingsGeneral.png")]
    public partial class SettingsPageGeneral : System.Windows.Controls.UserControl
    {
        public SettingsPageGeneral(WELTETIX.WPFCore.ISettingsNavigation settingsNavigation)
        {
            InitializeComponent();

            WELTETIX.Translation.ITranslator translator = WELTETIX.Translation.Translator.Global;

            m_ComboBoxLanguage.ItemsSource = translator.Cultures(WELTETIX.Translation.GetCulturesMode.SupportedTranslations);
            ControlHelper.SetBinding(translator, "CurrentCulture", m_ComboBoxLanguage, System.Windows.Controls.Primitives.Selector.SelectedItemProperty);

            // When no list entry matched, a specific culture is replaced by its parent neutral
            // culture; a culture that is already neutral is left as it is.
            if (m_ComboBoxLanguage.SelectedItem == null && !translator.CurrentCulture.IsNeutralCulture)
                WELTETIX.Translation.Translator.Global.CurrentCulture = translator.CurrentCulture.Parent;

            m_ComboBoxRegion.ItemsSource = WELTETIX.TV.Helper.CountryHelper.Global.CountryInfos;
        }

        void OnResetDontShowAgain(object sender, System.Windows.RoutedEventArgs e)
        {
            WELTETIX.WPFCore.MessageBox.ResetDontAskAgain();
        }

        void OnResetToDefault(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Current.SettingsBag.Reset();
        }
    }
}
