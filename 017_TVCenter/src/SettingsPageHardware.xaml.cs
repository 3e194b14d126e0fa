/*
 * Settings page that lists the TV devices in a combo box and edits each device's enabled state,
 * the antenna assigned to each connector, the amplifier mode and the input configuration. The
 * constructor loads devices and antennas, localizes their display names, binds the device list and
 * selects a device; OnDeviceChanged then fills the detail controls for the selection. Changes to
 * enabling, antenna choice, amplifier mode and inputs are written to the configuration managers
 * right away. OnPageApply writes changed device configurations when the user leaves this page or
 * finishes the navigation. m_Devices stays null when no device manager is registered, and
 * OnPageApply and OnLocalize check for that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Interop.TaldeVel;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace TvApp
{
    //*************************************************************
    [SettingsPageInfoAttribute(Name = "Settings.Hardware", MinWidth = 400, MinHeight = 400, ImagePackURI = "pack://application:,,,/Images/SettingsHardware.png")]
    public partial class SettingsPageHardware : UserControl
    {
        /// <summary>
        /// Null when LoadDevices finds no IDeviceManager. Otherwise it holds the devices paired
        /// with their stored configurations and serves as the combo box's ItemsSource.
        /// </summary>
        private DeviceCollection m_Devices;
        /// <summary>
        /// All antennas of the current configuration, loaded once. This list feeds the satellite
        /// dialog and every connector's antenna combo box.
        /// </summary>
        private List<IAntenna> m_Antennas;

        #region Constructors
        //*************************************************************
        public SettingsPageHardware(ISettingsNavigation settingsNavigation)
        {
            InitializeComponent();
            // Both events lead to OnPageApply, so device configuration edits are saved whether the
            // user switches pages or finishes.
            settingsNavigation.WillChangePage += new SettingsNavigationEventHandler(OnWillChangePage);
            settingsNavigation.ExecuteFinish += new EventHandler(OnExecuteFinish);
            LoadDevices();
            LoadAntennas();
            Translator.Global.CultureChanged += new CultureChangedEventHandler(OnLocalize);
            // Called once directly because CultureChanged reports only later changes. It iterates
            // m_Antennas without a null check, so it must follow LoadAntennas.
            OnLocalize(Translator.Global.CurrentCulture);
            m_ComboxBoxDevices.DisplayMemberPath = "DisplayName";
            m_ComboxBoxDevices.ItemsSource = m_Devices; // have to do this after OnLocaliza
            SelectFirstAvailableDevice();
        }
        #endregion //end of constructors

        #region Methods
        //*************************************************************
        public void OnPageApply()
        {
            if (m_Devices == null)
            {
                return;
            }
            IConfigurationManager configurationManager = ConfigurationManager.Global;
            foreach (IDevice device in m_Devices)
            {
                IDeviceConfig deviceConfig = device.DeviceConfig;
                if (deviceConfig != null)
                {
                    // Reads the stored copy by PvrId. A device is written only when no stored copy
                    // exists or PropertiesEqual reports a difference, so unchanged devices cause
                    // no update.
                    DeviceConfig deviceConfigOld = configurationManager.DeviceGet(deviceConfig.PvrId, typeof(DeviceConfig)) as DeviceConfig;
                    if (deviceConfigOld == null || !deviceConfigOld.PropertiesEqual(deviceConfig))
                    {
                        configurationManager.DeviceUpdate(deviceConfig);
                    }
                }
            }
        }
        #endregion //end of methods

        #region Events
        //*************************************************************
        private void OnWillChangePage(object sender, SettingsNavigationChangeEventArgs e)
        {
            // WillChangePage fires on every page change, so the source page is compared with this
            // instance and only leaving this page saves.
            if (e.SourcePage != null && e.SourcePage.Instance == this)
            {
                OnPageApply();
            }
        }
        //*************************************************************
        private void OnExecuteFinish(object sender, EventArgs e)
        {
            OnPageApply();
        }
        //*************************************************************
        private void LoadDevices()
        {
            IDeviceManager deviceManager = PublicInterface.Get<IDeviceManager>();
            if (deviceManager == null)
            {
                return;
            }
            m_Devices = new DeviceCollection();
            // Fills the new collection in place with the devices and their configurations for the
            // current TV configuration.
            deviceManager.GetDevicesWithConfigurations(m_Devices, ConfigurationManager.Global, App.Current.TvContext.Configuration);
        }
        //*************************************************************
        private void LoadAntennas()
        {
            IConfigurationManager configurationManager = WELTETIX.TV.Configuration.ConfigurationManager.Global;
            IConfiguration configuration = App.Current.TvContext.Configuration;
            // Default antennas for the region in SettingsBag.RegionCode are created before
            // reading, so the list below includes them. RegionInfo throws when it does not
            // recognize the code.
            ConfigurationManagerHelper.CreateDefaultAntennas(configurationManager, configuration, new System.Globalization.RegionInfo(App.Current.SettingsBag.RegionCode));
            m_Antennas = new List<IAntenna>();
            // Collects only antennas of type Antenna that belong to the current configuration's
            // name.
            configurationManager.AntennasGet(m_Antennas, typeof(Antenna), configuration.Name);
        }
        //*************************************************************
        private void SelectFirstAvailableDevice()
        {
            // When m_Devices is null the combo box has no source and no items, so this check also
            // keeps the loop below from running over null.
            if (m_ComboxBoxDevices.Items.Count == 0)
            {
                return;
            }
            // Picks the first device, in collection order, that has IsAvailable set. If none does,
            // the first entry is selected, so a non-empty list always has a selection.
            foreach (IDevice device in m_Devices)
            {
                if (device.IsAvailable)
                {
                    m_ComboxBoxDevices.SelectedItem = device;
                    return;
                }
            }
            m_ComboxBoxDevices.SelectedIndex = 0; // No device available. 
        }
        //*************************************************************
        private void OnLocalize(System.Globalization.CultureInfo culture)
        {
            ITranslate translator = Translator.Global;
            if (m_Devices != null)
            foreach (IDevice device in m_Devices)
            {
                // Localize connector labels
                foreach (IAntennaInput antennaInput in device.AntennaInputs)
                {
                    // The label key is built from the connector's Name: a connector named X uses
                    // Settings.Hardware.X.
                    antennaInput.DisplayName = Translator.Global.Localize("Settings.Hardware." + antennaInput.Name);
                }
                // Localize all other device inputs
                foreach (IAvInput avInput in device.AvInputs)
                {
                    IInputConfig inputConfig = avInput.InputConfig;
                    if (inputConfig != null)
                    {
                        // Analog inputs get only the translated input name.
                        if (WELTETIX.TV.Helper.TunerHelper.IsAnalogInput(inputConfig.PvrInputName))
                        {
                            avInput.DisplayName = Translator.Global.Localize("TV." + inputConfig.PvrInputName);
                        }
                        else    // get common name for digital and DVB inputs...
                        {
                            // Other inputs get the translated name plus a number when the source's
                            // device index is above zero. Index 1 gives the suffix #2; index 0
                            // gives no suffix, so the first device keeps the bare name.
                            int iIndex = PvrDeviceHelper.GetDeviceIndex(inputConfig.PvrSourceName);
                            string srcName = Translator.Global.Localize("TV." + inputConfig.PvrInputName);
                            if(iIndex>0)
                                srcName += string.Format(" #{0}", iIndex + 1);
                            avInput.DisplayName = srcName;
                        }
                    }
                }
            }
            foreach (IAntenna antenna in m_Antennas)
            {
                // Only unnamed antennas get the localized text of their type. Once set here, a
                // name is not replaced on later culture changes.
                if (String.IsNullOrEmpty(antenna.DisplayName))
                {
                    antenna.DisplayName = TranslatorHelper.EnumGetValue(typeof(_AntennaType), antenna.Type);
                }
            }
        }
        //*************************************************************
        private void OnDeviceChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so that a device without DeviceInfo does not keep the previous
            // device's picture.
            m_ImageDevice.Source = null;
            IDevice device = m_ComboxBoxDevices.SelectedItem as IDevice;
            if (device != null)
            {
                IDeviceConfig deviceConfig = device.DeviceConfig;
                // The toggle mirrors the Disabled flag: it is checked when the flag is set, and
                // unchecked when the flag is clear or there is no configuration. OnDeviceEnabled
                // writes the flag back with the same meaning.
                bool isEnabled = (deviceConfig != null ? (deviceConfig.State & DeviceState.Disabled) != 0 : false);
                // Falls back to the device's own PvrId when it has no configuration. The id is
                // reduced to a source name to look up product info and the image.
                string pvrId = deviceConfig != null ? deviceConfig.PvrId : device.PvrId;
                // A device that is not available can only be deleted, and an available one can
                // only be toggled, so the two controls never show together.
                m_ControlDeviceDelete.Visibility = device.IsAvailable ? Visibility.Collapsed : Visibility.Visible;
                m_ControlDeviceEnabled.Visibility = device.IsAvailable ? Visibility.Visible : Visibility.Collapsed;
                m_ButtonDeviceEnabled.IsChecked = isEnabled;
                m_ButtonAntennaConfig.IsEnabled = device.HasLNB;
                // Input configuration is offered only for devices with at least one AV input, and
                // antenna configuration only for devices with an LNB.
                m_ButtonInputConfig.IsEnabled = device.AvInputs.Count > 0;
                string sourceName = PvrDeviceHelper.GetSourceName(pvrId);
                DeviceInfo deviceInfo = ProductManager.Global.GetDeviceInfo(sourceName);
                if (deviceInfo != null)
                {
                    m_ImageDevice.ImageSourceId = deviceInfo.ImagePath;
                }
                m_ItemsControlConnectors.ItemsSource = device.AntennaInputs;
            }
            else
            {
                // Hidden rather than Collapsed keeps the space of both controls in the layout
                // while nothing is selected.
                m_ControlDeviceDelete.Visibility = Visibility.Hidden;
                m_ControlDeviceEnabled.Visibility = Visibility.Hidden;
                m_ItemsControlConnectors.ItemsSource = null;
            }
        }
        //*************************************************************
        private void OnDeviceEnabled(object sender, RoutedEventArgs e)
        {
            IDevice device = m_ComboxBoxDevices.SelectedItem as IDevice;
            if (device == null)
            {
                return;
            }
            IDeviceConfig deviceConfig = device.DeviceConfig;
            if (deviceConfig == null)
            {
                return;
            }
            // IsChecked is a nullable bool: only true sets the Disabled flag, while false and null
            // clear it.
            if (m_ButtonDeviceEnabled.IsChecked == true)
            {
                deviceConfig.State |= DeviceState.Disabled;
            }
            else
            {
                deviceConfig.State &= ~DeviceState.Disabled;
            }
            // Saved immediately rather than waiting for OnPageApply.
            ConfigurationManager.Global.DeviceUpdate(deviceConfig);
        }
        //*************************************************************
        private void OnDeviceDelete(object sender, RoutedEventArgs e)
        {
            // Shows the delete hint modally. The device is then removed from the list and, if it
            // has a configuration, uninstalled and deleted.
            WELTETIX.WPFCore.MessageBox.Show(System.Windows.Window.GetWindow(this), Translator.Global.Localize("Settings.Hardware.DeleteDeviceHint"), Translator.Global.Localize("App.Caption"));
            IDevice device = m_ComboxBoxDevices.SelectedItem as IDevice;
            m_Devices.Remove(device);
            IDeviceConfig deviceConfig = device.DeviceConfig;
            if (deviceConfig != null)
            {
                IDeviceManager deviceManager = PublicInterface.Get<IDeviceManager>();
                if (deviceManager != null)
                {
                    // Uninstalling needs a device manager, but the stored configuration is deleted
                    // by Id in either case.
                    deviceManager.DeviceUninstall(deviceConfig);
                }
                IConfigurationManager configurationManager = ConfigurationManager.Global;
                configurationManager.DeviceDelete(deviceConfig.Id);
            }
            // With no devices left the combo box is disabled; otherwise a new selection is made,
            // preferring an available device.
            if (m_Devices.Count == 0)
            {
                m_ComboxBoxDevices.IsEnabled = false;
            }
            else
            {
                SelectFirstAvailableDevice();
            }
        }
        //*************************************************************
        private void OnAntennaConfig(object sender, RoutedEventArgs e)
        {
            // Only satellite antennas go to the dialog, so the button does nothing when there are
            // none.
            List<IAntenna> satelliteConfigs = new List<IAntenna>();
            foreach (IAntenna antenna in m_Antennas)
            {
                if (antenna.Type == _AntennaType.eAntennaTypeSatellite)
                {
                    satelliteConfigs.Add(antenna);
                }
            }
            if (satelliteConfigs.Count == 0)
            {
                return;
            }
            StandardDialog standarDialog = StandardDialog.CreateForFixedContent(Translator.Global.Localize("Settings.Hardware.AntennaConfig"), new SatelliteConfigView(satelliteConfigs), System.Windows.Window.GetWindow(this));
            // The dialog offers only an OK button.
            standarDialog.StandardDialogButtons = StandardDialogButtons.Ok;
            standarDialog.ShowDialog();
        }
        //*************************************************************
        private void OnInputConfig(object sender, RoutedEventArgs e)
        {
            IDevice device = m_ComboxBoxDevices.SelectedItem as IDevice;
            VideoInputPage videoInputPage = new VideoInputPage(device);
            StandardDialog dialog = new StandardDialog();
            dialog.Content = videoInputPage;
            dialog.CustomWindowStyle = CustomWindowStyle.NoTaskbar;
            dialog.Owner = System.Windows.Window.GetWindow(this);
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.Title = Translator.Global.Localize("Settings.Hardware.InputConfig");
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Input configurations are stored only when the dialog returns true. Every input that
            // has a configuration is then updated, whether or not it changed.
            if (dialog.ShowDialog() == true)
            {
                IInputConfigManager inputConfigManager = App.Current.TvContext.Configuration.InputConfigManager;
                foreach (IAvInput avInput in device.AvInputs)
                {
                    IInputConfig inputConfig = avInput.InputConfig;
                    if (inputConfig != null)
                    {
                        inputConfigManager.Update(inputConfig);
                    }
                }
            }
        }
        //*************************************************************
        private void OnAntennaConfigLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Items are matched by Id, so setting SelectedValue below selects the antenna whose Id
            // equals the stored AntennaId.
            comboBox.SelectedValuePath = "Id";
            IAntennaInput connector = comboBox.DataContext as IAntennaInput;
            IConfiguration configuration = App.Current.TvContext.Configuration;
            // Create comboBox item source.
            System.Collections.ObjectModel.ObservableCollection<IAntenna> antennas = new System.Collections.ObjectModel.ObservableCollection<IAntenna>();
            // A none entry goes first so that index 0 means no antenna. It is followed by the
            // antennas whose type the connector accepts.
            antennas.Add(new Antenna(configuration.Name, _AntennaType.eAntennaTypeNone, TranslatorHelper.EnumGetValue(typeof(_AntennaType), _AntennaType.eAntennaTypeNone))); // Always add none antenna type.
            foreach (IAntenna antennaConfig in m_Antennas)
            {
                if (connector.AntennaTypes.Contains(antennaConfig.Type))
                {
                    antennas.Add(antennaConfig);
                }
            }
            comboBox.ItemsSource = antennas;
            // Set current selection.
            IList<IAntennaConfig> antennaConfigs = connector.AntennaConfigs;
            if (antennaConfigs != null && antennaConfigs.Count > 0)
            {
                // Only the first configuration decides the shown selection. OnAntennaConfigChanged
                // gives every configuration of the connector the same antenna.
                comboBox.SelectedValue = antennaConfigs[0].AntennaId;
            }
            else
            {
                comboBox.SelectedIndex = 0;
            }

            // Attached after the initial selection, so setting that selection does not run
            // OnAntennaConfigChanged and write configurations just because the page opened.
            comboBox.SelectionChanged += new SelectionChangedEventHandler(OnAntennaConfigChanged);
        }
        //*************************************************************
        private void OnAntennaConfigUnloaded(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Detached on unload so that a later Loaded, which attaches it again, does not leave
            // two handlers saving each change twice.
            comboBox.SelectionChanged -= new SelectionChangedEventHandler(OnAntennaConfigChanged);
        }
        //*************************************************************
        private void OnAmplifierModeChanged(object sender, RoutedEventArgs e)
        {
            Control control = sender as Control;
            // Ignores changes raised while the control is not loaded or not visible.
            if (!control.IsLoaded || !control.IsVisible)
            {
                return;
            }
            IAntennaInput connector = control.DataContext as IAntennaInput;
            if (connector != null)
            {
                DeviceFlags flags = AntennaHelper.DeviceFlagsFromAmplifierMode(connector.AmplifierMode);
                IAntennaConfigManager antennaConfigManager = App.Current.TvContext.Configuration.AntennaConfigManager;
                IList<IAntennaConfig> antennaConfigs = connector.AntennaConfigs;
                if (antennaConfigs != null)
                {
                    // Mask of the two amplifier bits, which are the only bits the new value
                    // replaces.
                    DeviceFlags deviceFlags = (DeviceFlags)(DeviceFlags.LnbPowerDisabled | DeviceFlags.ExternalLnbEnabled);
                    foreach (IAntennaConfig antennaConfig in antennaConfigs)
                    {
                        DeviceFlags deviceFlags2 =(antennaConfig.PvrConnectorFlags & deviceFlags);
                        if (flags != deviceFlags2)
                        {
                            // & binds tighter than |, so the masked bits are cleared, the new ones
                            // are set and all other flags stay. For example, with flags holding
                            // only ExternalLnbEnabled and a current value of LnbPowerDisabled plus
                            // bit B, the result is ExternalLnbEnabled plus B.
                            antennaConfig.PvrConnectorFlags = antennaConfig.PvrConnectorFlags & ~deviceFlags | flags;
                            antennaConfigManager.Update(antennaConfig);
                        }
                    }
                }
            }
        }
        //*************************************************************
        private void OnAntennaConfigChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event also fires when an item is only removed, but only an added item carries an
            // antenna to assign.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            ComboBox comboBox = sender as ComboBox;
            IAntennaInput connector = comboBox.DataContext as IAntennaInput;
            IList<IAntennaConfig> antennaConfigs = connector.AntennaConfigs;
            // A connector without configurations gets one new AntennaConfig per pair of tuner
            // source and tuner type: two sources with two types each give four entries, indexed 0
            // to 3 through i. Each takes its flags from the current amplifier mode, and the list
            // is stored on the connector so later selections reuse it.
            if (antennaConfigs == null)
            {
                IDevice device = m_ComboxBoxDevices.SelectedItem as IDevice;
                IDeviceConfig deviceConfig = device.DeviceConfig;
                // Without a device configuration there is no DeviceConfigId to link to, so nothing
                // is created and the method returns below.
                if (deviceConfig != null)
                {
                    antennaConfigs = new List<IAntennaConfig>();
                    int i = 0;
                    foreach (ITunerSource tunerSource in connector.TunerSources)
                    {
                        foreach (_TunerType type in tunerSource.TunerTypes)
                        {
                            (antennaConfigs as List<IAntennaConfig>).Add(new AntennaConfig());
                            antennaConfigs[i].DeviceConfigId = deviceConfig.Id;
                            antennaConfigs[i].TunerType = type;
                            antennaConfigs[i].PvrSourceName = tunerSource.Name;
                            antennaConfigs[i].PvrConnectorId = connector.Name;
                            antennaConfigs[i].PvrConnectorFlags = AntennaHelper.DeviceFlagsFromAmplifierMode(connector.AmplifierMode);
                            i++;
                        }
                    }
                    connector.AntennaConfigs = antennaConfigs;
                }
            }
            if (antennaConfigs == null)
            {
                return;
            }
            IAntennaConfigManager antennaConfigManager = App.Current.TvContext.Configuration.AntennaConfigManager;
            IAntenna antennaConfig = e.AddedItems[0] as IAntenna;
            // Every configuration of the connector gets the selected antenna. An entry whose Id is
            // 0 is passed to Add, and any other to Update.
            foreach (IAntennaConfig ac in antennaConfigs)
            {
                ac.AntennaId = antennaConfig.Id;
                ac.AntennaType = antennaConfig.Type;
                if (ac.Id == 0)
                {
                    antennaConfigManager.Add(ac);
                }
                else
                {
                    antennaConfigManager.Update(ac);
                }
            }
        }
        #endregion //end of methods
    }
}
