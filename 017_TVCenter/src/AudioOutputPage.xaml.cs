/*
 * Code-behind for the audio output settings page. After loading the markup, it fills the language
 * combo box from the global stream language list and offers three fixed formats: DTS, Dolby and
 * stereo.
 */
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.IO;
using WELTETIX.WPFCore;
using WELTETIX.QUASL;
using WELTETIX.Misc.Windows;
using WELTETIX.TV.Helper;
using WELTETIX.Misc.Media;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for AudioOutputPage.xaml
    /// </summary>
    public partial class AudioOutputPage : UserControl
    {
        public AudioOutputPage()
        {
            this.InitializeComponent();

            this.m_ComboBoxAudioLanguage.ItemsSource = CountryHelper.Global.StreamLanguages;

            this.m_ComboBoxAudioFormat.ItemsSource = new AudioFormat[] { AudioFormat.Dts, AudioFormat.Dolby, AudioFormat.Stereo };
        }
    }
}
