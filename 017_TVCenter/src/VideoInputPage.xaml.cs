/*
 * Lets the user choose one of a device's AV inputs and a video standard, with labels in the
 * current language.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Helper;
using Interop.TaldeVel;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for VideoInputPage.xaml
    /// </summary>
    public partial class VideoInputPage : System.Windows.Controls.UserControl
    {
        IDevice m_Device;

        //constructor
        public VideoInputPage(IDevice device)
        {
            InitializeComponent();
            m_Device = device;
            // With no device the page stays empty and does not follow culture changes.
            if (m_Device == null)
                return;

            m_ComboxBoxInputs.ItemsSource = device.AvInputs;
            if (m_ComboxBoxInputs.Items.Count > 0)
                m_ComboxBoxInputs.SelectedIndex = 0;

            Translator.Global.CultureChanged += OnLocalize;
            OnLocalize(Translator.Global.CurrentCulture);
        }

        //localize
        private void OnLocalize(CultureInfo culture)
        {
            // Inputs with a config are renamed from the key "TV." plus their PVR input name, and
            // the standards list is rebuilt in the new culture, leaving out the blacklisted
            // values.
            foreach (IAvInput i in m_Device.AvInputs)
            {
                if(i.InputConfig != null)
                    i.DisplayName = Translator.Global.Localize("TV." + i.InputConfig.PvrInputName);
            }

		    m_ComboBoxVideoStandard.ItemsSource = LocalizedEnumList<tagAnalogVideoStandard>.Create(VideoStandardHelper.EnumBlacklist);
        }
    }
}
