/*
 * Drives the hardware step of a setup wizard: one master page finds TV devices and adds one wizard
 * page for each antenna input it finds. On first entry the master page asks the device manager for
 * configured devices, wakes sleepy ones if none is active, and builds init data for each active
 * device. If it finds none, it shows a connect message and a BackgroundWorker polls for a device
 * install until an active device appears, the install step fails, or the page is left. Each page
 * hosts a PageHardwareConfigAntenna built from its init data, which applies its settings only when
 * the wizard moves forward.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using WELTETIX.WPFCore;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.QUASL;

namespace TvApp.SetupWizard
{
	/// <summary>
	/// Page Hardware Config
	/// </summary>
	[SettingsPageInfo(Name="SetupWizard.HardwareConfig", MinWidth=400, MinHeight=400)]
	public partial class PageHardwareConfig : UserControl, IWizardPage
	{
		/// <summary>
		/// Creates a master page, which has no init data and finds devices itself.
		/// </summary>
		public PageHardwareConfig(ISettingsNavigation settingsNavigation)
			: this(settingsNavigation, null)
		{
		}

		/// <summary>
		/// Child pages come from SettingsPageItem.CreateFromType with a PageHardwareConfigInitData;
		/// anything else passed as initData ends up null and makes a master page.
		/// </summary>
		public PageHardwareConfig(ISettingsNavigation settingsNavigation, object initData)
		{
			InitializeComponent();
			m_IWizardControl = settingsNavigation as IWizardControl;
			m_InitData = initData as PageHardwareConfigInitData;
			// Being the master page is fixed here, while m_InitData is filled in later once a
			// device is found.
			m_IsMasterPage = (m_InitData == null);
		}

		// IWizardPage members
		public bool WillEnterPage(SettingsPageItem from, NavigationDirection direction)
		{
			// Child pages set up once. A master page that has no device and no running poll worker
			// sets up again on each entry, so leaving the page, which stops the worker, and coming
			// back restarts the search.
			if (!m_IsInitialized || (m_InitData == null && m_DevicePollWorker == null))
			{
				// Lazy init on first entering
				if (m_InitData == null)
					InitDevices();
				else
				{
					m_PageHardwareConfigAntenna = new PageHardwareConfigAntenna(m_InitData);
					m_TransitionPresenter.Content = m_PageHardwareConfigAntenna;
				}
				m_IsInitialized = true;
			}
			return true;
		}

		public void EnteredPage(SettingsPageItem from, NavigationDirection direction)
		{
			// Null while the master page is still searching, so there is nothing to refresh.
			if (m_PageHardwareConfigAntenna != null)
			{
				m_PageHardwareConfigAntenna.RefreshData();
			}
		}

		public bool WillLeavePage(SettingsPageItem to, NavigationDirection direction)
		{
			// Runs whichever way the user navigates, so a pending search is cancelled before the
			// page is left.
			TerminateDevicePollWorker();

			// Going back leaves this page's antenna settings unapplied.
			if (direction == NavigationDirection.Forward)
			{
				if (m_PageHardwareConfigAntenna != null)
				{
					m_PageHardwareConfigAntenna.ApplySettings(m_IWizardControl);
				}
			}
			return true;
		}

		public void LeftPage(SettingsPageItem to, NavigationDirection direction)
		{
		}

		// command handlers
		private void OnHandleLeft(object sender, ExecutedRoutedEventArgs e)
		{
			if (m_IWizardControl != null)
			{
				m_IWizardControl.Navigate(NavigationDirection.Back);
			}
		}

		private void OnCanHandleRight(object sender, CanExecuteRoutedEventArgs e)
		{
			// Child pages can always go forward; the master page only once a device has been
			// found. OnDevicePollWorkerCompleted asks for this to be checked again.
			e.CanExecute = !this.IsMasterPage || m_InitData != null;
		}

		private void OnHandleRight(object sender, ExecutedRoutedEventArgs e)
		{
			if (m_IWizardControl != null)
			{
				m_IWizardControl.Navigate(NavigationDirection.Forward);
			}
		}

		// accessors
		private bool IsMasterPage
		{
			get
			{
				return m_IsMasterPage;
			}
		}

		// member function
		private void InitDevices()
		{
			try
			{
				WELTETIX.TV.Assistant.IDeviceManager deviceManager = WELTETIX.Misc.Util.PublicInterface.Get<WELTETIX.TV.Assistant.IDeviceManager>();
				if (deviceManager == null)
					return;

				IConfigurationManager globalConfigurationManager = ConfigurationManager.Global;
				IConfiguration applicationConfiguration = App.Current.TvContext.Configuration;
				DeviceCollection devices = new DeviceCollection();
				deviceManager.GetDevicesWithConfigurations(devices, globalConfigurationManager, applicationConfiguration);

				// Counts come from state flags: sleepyDeviceCount counts Sleepy devices, and
				// scanItemCount counts Active ones and becomes the device count stored in the init
				// data.
				int scanItemCount = 0;
				int sleepyDeviceCount = 0;
				for (int i = 0; i < devices.Count; ++i)
				{
					if ((devices[i].DeviceConfig.State & DeviceState.Sleepy) == DeviceState.Sleepy)
						++sleepyDeviceCount;
					if ((devices[i].DeviceConfig.State & DeviceState.Active) == DeviceState.Active)
						++scanItemCount;
				}

				// Wake up sleepy devices if possible
				if (scanItemCount == 0 && sleepyDeviceCount > 0)
				{
					foreach (IDevice device in devices)
					{
						if ((device.DeviceConfig.State & DeviceState.Sleepy) == DeviceState.Sleepy)
						{
							// A sleepy device already flagged Added is skipped, so it is neither
							// updated nor counted twice.
							if ((device.DeviceConfig.State & DeviceState.Added) == DeviceState.Added)
								continue;
							device.DeviceConfig.State |= DeviceState.Added;
							ConfigurationManager.Global.DeviceUpdate(device.DeviceConfig);
							++scanItemCount;
						}
					}
				}

				// Indexes run only over active devices, so with devices [Active, Inactive, Active]
				// the two active ones get indexes 0 and 1 with count 2.
				int scanItemIndex = 0;
				for (int i = 0; i < devices.Count; ++i)
				{
					IDevice device = devices[i];
					if ((devices[i].DeviceConfig.State & DeviceState.Active) == DeviceState.Active)
						InitDeviceCore(device, scanItemIndex++, scanItemCount);
				}
			}
			catch (Exception x)
			{
				// Any failure during enumeration falls through to the polling path below.
				m_InitData = null;
				PTrace.DERR(x.ToString());
			}

			if (m_InitData == null)
			{
				// For better user experience, display a message while looking for a device
				m_TransitionPresenter.Content = new PageHardwareConfigConnect();

				// Unfortunately we interrupt drivers here if we stop. This prevents a better user experience
				// But we have to stop or otherwise never give back control to the user
				m_DevicePollWorker = new BackgroundWorker();
				m_DevicePollWorker.WorkerSupportsCancellation = true;
				m_DevicePollWorker.DoWork += new DoWorkEventHandler(OnDevicePollWorkerDoWork);
				m_DevicePollWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDevicePollWorkerCompleted);
				m_DevicePollWorker.RunWorkerAsync();
			}
			else
			{
				m_PageHardwareConfigAntenna = new PageHardwareConfigAntenna(m_InitData);
				// Clears the presenter's Transition before showing the antenna page here; the
				// polling path keeps its Transition.
				m_TransitionPresenter.Transition = null;
				m_TransitionPresenter.Content = m_PageHardwareConfigAntenna;
			}
		}

		private void TerminateDevicePollWorker()
		{
			// Clearing the field first makes OnDevicePollWorkerCompleted ignore this worker's late
			// completion, since sender no longer matches.
			if (m_DevicePollWorker != null)
			{
				m_DevicePollWorker.CancelAsync();
				m_DevicePollWorker = null;
			}
		}

		// event handler
		private void OnDevicePollWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on a worker thread. Returning with no Result ends in InitDeviceCore(null),
			// which does nothing, so the presenter is just cleared.
			WELTETIX.TV.Assistant.IDeviceManager deviceManager = WELTETIX.Misc.Util.PublicInterface.Get<WELTETIX.TV.Assistant.IDeviceManager>();
			if (deviceManager == null)
				return;

			IConfigurationManager globalConfigurationManager = ConfigurationManager.Global;
			IConfiguration applicationConfiguration = App.Current.TvContext.Configuration;
			DeviceCollection devices = new DeviceCollection();
			BackgroundWorker worker = sender as BackgroundWorker;
			while (true)
			{
				// Cancellation is checked only once per loop, so a request can wait for the
				// install step and the 3000 ms sleep to finish.
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}
				IAsyncResult result;
				// Blocks until the install step signals; if EndDeviceInstall returns false,
				// polling ends with no result.
				result = deviceManager.BeginDeviceInstall(null, 2000);
				result.AsyncWaitHandle.WaitOne();
				if (!deviceManager.EndDeviceInstall(result))
					break;

				deviceManager.GetDevicesWithConfigurations(devices, globalConfigurationManager, applicationConfiguration);

				// Only take first entry for assistance
				foreach (IDevice device in devices)
				{
					// Only the first active device is returned, passed on as deviceIndex 0 of
					// deviceCount 1.
					if ((device.DeviceConfig.State & DeviceState.Active) == DeviceState.Active)
					{
						e.Result = device;
						return;
					}
				}

				// Wait a while to reduce poll workload
				System.Threading.Thread.Sleep(3000);
			}
		}

		private void OnDevicePollWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Skips cancelled runs and runs from a worker that TerminateDevicePollWorker has
			// already let go.
			if (e.Cancelled || sender != m_DevicePollWorker)
				return;
			if (e.Error != null)
				PTrace.DERR(e.Error.ToString());
			else
				InitDeviceCore(e.Result as IDevice, 0, 1);

			// Still null when polling ended with no device or with an error, so the connect
			// message is removed and nothing replaces it.
			if (m_InitData == null)
				m_TransitionPresenter.Content = null;
			else
			{
				m_PageHardwareConfigAntenna = new PageHardwareConfigAntenna(m_InitData);
				m_TransitionPresenter.Content = m_PageHardwareConfigAntenna;
			}

			// This API is good for requering any command. In this instance
			// we only need to re-evaluate command CanExecute functions for the
			// Right button 
			CommandManager.InvalidateRequerySuggested();
		}

		// Worker method to init first device or add pages for child devices
		private void InitDeviceCore(IDevice device, int deviceIndex, int deviceCount)
		{
			// The first device becomes this page's own data for connector 0 and adds pages for its
			// other connectors. Each later device adds pages for all of its connectors. Example:
			// devices with 2 and 3 inputs give this page plus 1 + 3 inserted pages.
			if (device == null)
				return;

			if (m_InitData == null)
			{
				m_InitData = new PageHardwareConfigInitData(device, deviceIndex, deviceCount, 0, device.AntennaInputs.Count);
				AppendPages(device, deviceIndex, deviceCount, 1);
			}
			else
			{
				// Append extra pages for child devices
				AppendPages(device, deviceIndex, deviceCount, 0);
			}
		}

		/// <summary>
		/// Adds one child page for each connector from firstConnectorIndex to AntennaInputs.Count -
		/// 1; if this page is not in PageCollection, nothing is added.
		/// </summary>
		private void AppendPages(IDevice device, int deviceIndex, int deviceCount, int firstConnectorIndex)
		{
			// Create selector pages for additional connectors/accessories
			for (int ci = firstConnectorIndex; ci < device.AntennaInputs.Count; ++ci)
			{
				PageHardwareConfigInitData initData = new PageHardwareConfigInitData(
					device, deviceIndex, deviceCount,
					ci, device.AntennaInputs.Count);

				SettingsPageItemCollection pageList = m_IWizardControl.PageCollection;
				int myPageIndex = pageList.FindSettingsPageItemIndexForInstance(this);
				if (myPageIndex > -1)
				{
					// The growing offset puts each new page after the ones added before it, so
					// pages follow device and connector order, e.g. master at index 4 gets
					// children at 5, 6, 7.
					pageList.Insert(myPageIndex + 1 + m_PageInsertOffset++,
						SettingsPageItem.CreateFromType(typeof(PageHardwareConfig), initData));
					++m_TotalChildPages;
				}
			}
		}

		// member fields
		private IWizardControl m_IWizardControl;
		private bool m_IsMasterPage;
		private int m_TotalChildPages = 0;
		/// <summary>
		/// Number of pages inserted so far after this page; it is never reset.
		/// </summary>
		private int m_PageInsertOffset = 0;
		/// <summary>
		/// Non-null only while a search started by InitDevices is running; it doubles as the
		/// "searching" flag in WillEnterPage.
		/// </summary>
		private BackgroundWorker m_DevicePollWorker = null;
		/// <summary>
		/// Given at construction for child pages; for the master page set by InitDeviceCore once
		/// the first device is found.
		/// </summary>
		private PageHardwareConfigInitData m_InitData;
		private PageHardwareConfigAntenna m_PageHardwareConfigAntenna;
		private bool m_IsInitialized = false;
	}

	/// <summary>
	/// Data for specific dynamic assistant pages.
	/// </summary>
	public class PageHardwareConfigInitData
	{
		/// <summary>
		/// Indexes are zero-based; counts are the totals for the device list and the device's
		/// antenna inputs.
		/// </summary>
		public PageHardwareConfigInitData(IDevice device,
			int deviceIndex, int deviceCount,
			int connectorIndex, int connectorCount)
		{
			Device = device;

			DeviceIndex = deviceIndex;
			DeviceCount = deviceCount;

			ConnectorIndex = connectorIndex;
			ConnectorCount = connectorCount;
		}

		public IDevice Device { get; set; }

		public int DeviceCount { get; set; }
		public int DeviceIndex { get; set; }

		public int ConnectorCount { get; set; }
		public int ConnectorIndex { get; set; }
	}
}
