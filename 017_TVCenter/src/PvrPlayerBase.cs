/*
 * Base player that routes configuration, device, power, settings and licensing events to empty
 * virtual hooks for subclasses to override. The constructor subscribes to the PVR manager, antenna
 * and input configuration, the global device list and system power events. Dispose removes those
 * handlers in reverse order before calling the base. Initialize adds a second set of
 * subscriptions, initializes the base with the app settings and calls OnInitialize. Terminate
 * calls OnTerminate and then removes that second set.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using WELTETIX.WPFCoreMedia;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Events;
using WELTETIX.TV.Tasks;
using WELTETIX.TV.Epg;
using WELTETIX.Translation;
using WELTETIX.TV.Licensing;
using WELTETIX.TV.MemoryStick;
using WELTETIX.TV.ParentalControl;
using WELTETIX.TV.Teletext;
using WELTETIX.WPFCore;

namespace TvApp
{
	/// <summary>
	/// Every IPlayer must have a IConfiguration and be IInitializable
	/// We have encapulated these interfaces on the class PvrPlayerBase
	/// </summary>
	public class PvrPlayerBase : PlayerBase, IInitializable
	{
		/// <summary>
		/// Set by Initialize and cleared by Terminate; a non-null value marks the player as
		/// initialized.
		/// </summary>
		IInitializationData m_Config;

		IConfiguration m_Configuration;

		protected virtual void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
		{
		}

		protected virtual void OnAntennaConfigChanged(object sender, DataChangedEventArgs e)
		{
		}

		protected virtual void OnInputConfigChanged(object sender, DataChangedEventArgs e)
		{
		}

		protected virtual void OnDevicesChanged(object sender, DataChangedEventArgs e)
		{
		}

		protected virtual void OnInitialize(IInitializationData config)
		{
		}

		protected virtual void OnTerminate(IInitializationData config)
		{
		}

		protected virtual void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
		}

		public PvrPlayerBase(IConfiguration configuration)
		{
			m_Configuration = configuration;
			m_Configuration.PvrManager.AcquisitionStateChanged += OnAcquisitionStateChanged;
			m_Configuration.AntennaConfigManager.AntennaConfigChanged += OnAntennaConfigChanged;
			m_Configuration.InputConfigManager.InputConfigChanged += OnInputConfigChanged;
			ConfigurationManager.Global.DevicesChanged += OnDevicesChanged;
			SystemEvents.PowerModeChanged += OnPowerModeChanged;
		}

		/// <summary>
		/// SystemEvents and ConfigurationManager.Global are static sources, so handlers left
		/// attached would keep this player referenced after disposal.
		/// </summary>
		public override void Dispose()
		{
			SystemEvents.PowerModeChanged -= OnPowerModeChanged;
			ConfigurationManager.Global.DevicesChanged -= OnDevicesChanged;
			m_Configuration.InputConfigManager.InputConfigChanged -= OnInputConfigChanged;
			m_Configuration.AntennaConfigManager.AntennaConfigChanged -= OnAntennaConfigChanged;
			m_Configuration.PvrManager.AcquisitionStateChanged -= OnAcquisitionStateChanged;

			base.Dispose();
		}

		public void Initialize(IInitializationData config)
		{
			// A repeated call while initialized returns here, so the settings and licensing
			// handlers are not added twice.
			if (m_Config != null)
				return;

			m_Config = config;

			base.Initialize(App.Current.SettingsBag.Settings);

			App.Current.SettingsBag.PropertyChanged += OnSettingsPropertyChanged;
			LicensingManager.Global.FeaturesChanged += OnFeaturesChanged;

			OnInitialize(m_Config);
		}

		public void Terminate(IInitializationData config)
		{
			// OnTerminate receives the data stored by Initialize; the config argument is not read.
			OnTerminate(m_Config);

			LicensingManager.Global.FeaturesChanged -= OnFeaturesChanged;
			App.Current.SettingsBag.PropertyChanged -= OnSettingsPropertyChanged;

			// Clearing the field lets a later Initialize run in full again.
			m_Config = null;
		}

		/// <summary>
		/// Overridden by subclassing
		/// </summary>
		protected virtual void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Overridden by subclassing
		/// </summary>
		protected virtual void OnFeaturesChanged(object sender, EventArgs e)
		{
		}

		protected IConfiguration Configuration => m_Configuration;
	}
}
