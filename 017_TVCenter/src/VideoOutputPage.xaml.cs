/*
 * Page for choosing the video renderer mode. The combo box lists only the modes the system reports
 * as available and preselects the mode saved in the settings bag. The list is rebuilt on every
 * culture change.
 */
using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace TvApp
{

/// ****************************************************************************
/// <summary>
/// Interaction logic for VideoOutputPage.xaml
/// </summary>
/// ****************************************************************************
public partial class VideoOutputPage : UserControl
{
	public VideoOutputPage()
	{
		InitializeComponent();
    
        // The handler is subscribed first, then called once directly, so the list is filled for
        // the current culture right away.
        Translator.Global.CultureChanged += OnLocalize;
        OnLocalize(Translator.Global.CurrentCulture);
        
        (m_SliderBrightness.Parent as FrameworkElement).Visibility = Visibility.Collapsed;
        (m_SliderContrast.Parent as FrameworkElement).Visibility = Visibility.Collapsed;
        (m_SliderHue.Parent as FrameworkElement).Visibility = Visibility.Collapsed;
        (m_SliderSaturation.Parent as FrameworkElement).Visibility = Visibility.Collapsed;

        this.MinHeight = 50;
	}

	private void OnLocalize(System.Globalization.CultureInfo culture)
	{
		// A new localized list is built each time so the mode names follow the new culture; the
		// availability checks decide which modes appear, in this fixed order.
		LocalizedEnumList<VideoRendererMode> modes = new LocalizedEnumList<VideoRendererMode>();
		if (VideoRenderer.IsAvailable(VideoRendererMode.VmrRendererless))
		{
			modes.Add(VideoRendererMode.VmrRendererless);
		}

		if (VideoRenderer.IsAvailable(VideoRendererMode.EvrFilter))
		{
			modes.Add(VideoRendererMode.EvrFilter);
		}

		if (VideoRenderer.IsAvailable(VideoRendererMode.EvrCustom))
		{
			modes.Add(VideoRendererMode.EvrCustom);			
		}

		if (VideoRenderer.IsAvailable(VideoRendererMode.Vmr9Renderless))
		{
			modes.Add(VideoRendererMode.Vmr9Renderless);
		}

		m_ComboBoxVideoRendererMode.ItemsSource = modes;

		// Reselects the saved mode after ItemsSource has been replaced.
		m_ComboBoxVideoRendererMode.SelectedValue = App.Current.SettingsBag.VideoRendererMode;
	}
}
}
