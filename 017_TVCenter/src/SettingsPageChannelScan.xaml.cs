/*
 * Settings page that drives a ChannelScanModel from one button whose caption and action follow the
 * Idle, Scanning and Done states. A press in Idle starts a run of one or more scans, a press while
 * Scanning cancels, and a press in Done resets. Each state change is handled on the UI thread: it
 * refreshes the caption, blocks navigation, cancel and finish while scanning, and starts the next
 * scan while repeats remain. Entering the page refreshes the scanners, and leaving it resets a
 * finished scan.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;
using WELTETIX.WPFCore;
using WELTETIX.Misc.IO;
using WELTETIX.Translation;
using TvApp.SetupWizard;

namespace TvApp
{
	[SettingsPageInfo(Name = "Settings.ChannelScan", MinWidth = 400, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsChannelScan.png")]
	public partial class SettingsPageChannelScan : UserControl
	{
		public SettingsPageChannelScan(ISettingsNavigation settingsNavigation)
		{
			InitializeComponent();

			m_SettingsNavigation = settingsNavigation;
			m_SettingsNavigation.WillChangePage += OnWillChangePage;
			m_SettingsNavigation.ChangedPage += OnChangedPage;

			m_ScanModel = new ChannelScanModel();
			m_ScanModel.PropertyChanged += OnScanModel_PropertyChanged;
			m_Page.DataContext = m_ScanModel;

			Translator.Global.CultureChanged += OnLocalize;
			OnLocalize(Translator.Global.CurrentCulture);
		}

		private void OnChangedPage(object sender, SettingsNavigationChangeEventArgs e)
		{
			// Scanners are refreshed only when this page is the destination and the button's Tag
			// is null.
			if (e.DestinationPage != null && e.DestinationPage.Instance == this && m_ButtonScan.Tag == null && m_ScanModel != null)
				m_ScanModel.UpdateScanners();
		}

		private void OnWillChangePage(object sender, SettingsNavigationChangeEventArgs e)
		{
			if (e.SourcePage != null && e.SourcePage.Instance == this && m_ScanModel.ModelScanState == ModelScanState.Done)
				m_ScanModel.ResetScanState();
		}

		private void OnLocalize(CultureInfo culture)
		{
			UpdateScanButton();
		}

		private void OnScanModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!CheckAccess())
			{
				// Events raised on another thread are re-posted to the dispatcher with the same
				// arguments, so the code below always runs on the UI thread.
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PropertyChangedEventHandler(OnScanModel_PropertyChanged), sender, e);
				return;
			}
			if (e.PropertyName == "ModelScanState")
			{
				UpdateScanButton();
				// With a count of 3, the first scan shows the cancel text plus " (3)". When it
				// finishes the count drops to 2 and the next scan starts, and the last scan shows
				// no suffix.
				if (m_ScanCount > 1)
					m_ButtonScan.Content += string.Format(" ({0})", m_ScanCount);
				if (m_ScanModel.ModelScanState == ModelScanState.Done)
				{
					if (--m_ScanCount > 0)
						m_ScanModel.StartScan();
				}
			}
		}

		private void OnScan(object sender, RoutedEventArgs e)
		{
			switch (m_ScanModel.ModelScanState)
			{
				default:
					return;

				case ModelScanState.Idle:
					m_ScanCount = 1;
					RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath.TVCV6);
					if (key != null)
					{
						// The registry ScanCount sets how many scans run back to back; 0 becomes
						// int.MaxValue, which repeats until cancelled.
						m_ScanCount = (int)key.GetValue("ScanCount", m_ScanCount);
						if (m_ScanCount == 0)
							m_ScanCount = int.MaxValue;
					}
					m_ScanModel.StartScan();
					break;
				case ModelScanState.Scanning:
					// Zeroing the count stops the Done state that follows from starting another
					// scan, because the decrement gives -1.
					m_ScanCount = 0;
					m_ScanModel.StopScan();
					break;
				case ModelScanState.Done:
					m_ScanModel.ResetScanState();
					break;
			}
		}

		private void UpdateScanButton()
		{
			if (m_ScanModel == null)
				return;
			string key = null;
			switch (m_ScanModel.ModelScanState)
			{
				case ModelScanState.Idle:
					key = "SetupWizard.ChannelScanStart";
					break;

				case ModelScanState.Scanning:
					key = "SetupWizard.ChannelScanCancel";
					break;

				case ModelScanState.Done:
					key = "SetupWizard.ChannelScanAgain";
					break;
			}
			m_ButtonScan.Content = Translator.Global.Localize(key);
			m_SettingsNavigation.AllowNavigate = !m_ScanModel.IsScanning;
			m_SettingsNavigation.AllowCancel = !m_ScanModel.IsScanning;
			m_SettingsNavigation.AllowFinish = !m_ScanModel.IsScanning;
		}

		ISettingsNavigation m_SettingsNavigation;
		ChannelScanModel m_ScanModel;
		int m_ScanCount;
	}
}
