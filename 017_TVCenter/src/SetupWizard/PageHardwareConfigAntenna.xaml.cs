/*
 * A WPF setup-wizard page where the user picks which configured antenna feeds one input of one
 * device. It also lets the user set amplifier and antenna-power options where that input supports
 * them, and can restore a configuration stored on a memory stick linked to the device. The
 * constructor builds the antenna list, preselects the preferred antenna and looks for a matching
 * memory stick. Each change of SelectedAntenna runs a callback that hands satellite antennas to
 * the satellite view model and recomputes the amplifier and power fields. ApplySettings writes the
 * choice and the flags into every antenna config of the input, and records in the wizard's page
 * storage whether the channel scan may be skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WELTETIX.TV;
using WELTETIX.WPFCore;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;

namespace TvApp.SetupWizard
{
    public partial class PageHardwareConfigAntenna : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Its change callback keeps the satellite view model and the amplifier and power fields in
        /// step with the selection. Setting it from code, as InitializeAntennas does, therefore has
        /// the same effect as a user's choice.
        /// </summary>
        public static readonly DependencyProperty SelectedAntennaProperty = 
            DependencyProperty.Register("SelectedAntenna", typeof(WELTETIX.TV.Configuration.IAntenna), 
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectedAntennaChanged)));

        /// <summary>
        /// Set by InitAntennaConfig from the selected antenna type and the input's hardware.
        /// ApplySettings rewrites the connector flags only while this is true.
        /// </summary>
        public static readonly DependencyProperty HasAntennaConfigProperty = 
            DependencyProperty.Register("HasAntennaConfig", typeof(bool), 
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(false));

        /// <summary>
        /// Loaded from the first antenna config's connector flags. ApplySettings writes it back as
        /// the EnableAntennaPower bit on every config.
        /// </summary>
        public static readonly DependencyProperty IsAntennaPowerEnabledProperty =
            DependencyProperty.Register("IsAntennaPowerEnabled", typeof(bool),
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(false));

        /// <summary>
        /// Loaded through AmplifierModeFromDeviceFlags and turned back into connector flags with
        /// DeviceFlagsFromAmplifierMode when the settings are applied.
        /// </summary>
        public static readonly DependencyProperty AmplifierModeProperty =
            DependencyProperty.Register("AmplifierMode", typeof(WELTETIX.TV.Configuration.AmplifierMode),
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(default(WELTETIX.TV.Configuration.AmplifierMode)));

        /// <summary>
        /// Becomes true only after a readable stored configuration is found on the logical disk
        /// linked to this device.
        /// </summary>
        public static readonly DependencyProperty HasStoredConfigProperty =
            DependencyProperty.Register("HasStoredConfig", typeof(bool),
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(false));

        /// <summary>
        /// The user's choice to restore. After ApplySettings it holds whether the restore actually
        /// succeeded.
        /// </summary>
        public static readonly DependencyProperty UseStoredConfigProperty =
            DependencyProperty.Register("UseStoredConfig", typeof(bool),
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(false));

        public static readonly DependencyProperty StoredConfigDescriptionProperty =
            DependencyProperty.Register("StoredConfigDescription", typeof(string), 
                typeof(PageHardwareConfigAntenna), new UIPropertyMetadata(null));

        /// <summary>
        /// Carries the device, the input index and the counts shown on the page. When Device is
        /// null the antenna list stays empty and the device-based properties return null.
        /// </summary>
        private PageHardwareConfigInitData m_InitData = null;
        /// <summary>
        /// The list bound to the page. Each InitializeAntennas clears and refills it, always
        /// starting with a default-type placeholder entry.
        /// </summary>
        private ObservableCollection<WELTETIX.TV.Configuration.IAntenna> m_Antennas = new ObservableCollection<WELTETIX.TV.Configuration.IAntenna>();

        /// <summary>
        /// Filled lazily by AllAntennas. RefreshData does not reset it, so antennas are loaded from
        /// the configuration manager only once per page.
        /// </summary>
        private List<WELTETIX.TV.Configuration.IAntenna> m_AllAntennas = null;

        /// <summary>
        /// The first logical disk whose AssociatedPvrId matches the device, or null. It is only
        /// non-null when HasStoredConfig can be true, which RestoreMemoryStickConfiguration depends
        /// on.
        /// </summary>
        private WELTETIX.TV.MemoryStick.LogicalDisk m_AssociatedLogicalDisk = null;

        SatelliteConfigViewModel m_SatelliteConfigViewModel = null;

        /// <summary>
        /// The order matters. m_InitData and the view model must exist before InitializeAntennas,
        /// because setting SelectedAntenna fires the callback that uses SatelliteConfigViewModel
        /// and AntennaInput.
        /// </summary>
        public PageHardwareConfigAntenna(PageHardwareConfigInitData initData)
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this page's own properties.
            this.DataContext = this;

            m_InitData = initData;
            m_SatelliteConfigViewModel = new SatelliteConfigViewModel();

            InitializeAntennas();

            HandleMemoryStickStoredConfiguration();
        }

        public String DeviceName
        {
            get
            {
                if (m_InitData.Device != null)
                    return m_InitData.Device.DisplayName;

                return null;
            }
        }

        public String DeviceCountDescription
        {
            get
            {
                // Indices are zero-based but shown one-based: DeviceIndex 0 with DeviceCount 2
                // gives the numbers 1 and 2.
                return String.Format(Translator.Global.Localize("SetupWizard.DeviceCfgDeviceCount"),
                    m_InitData.DeviceIndex + 1, m_InitData.DeviceCount);
            }
        }

        public String InputName
        {
            get
            {
                // The localization key is built as "Settings.Hardware." followed by the input's
                // display name.
                return Translator.Global.Localize("Settings.Hardware." + AntennaInput.DisplayName);
            }
        }

        public String InputCountDescription
        {
            get
            {
                return String.Format(Translator.Global.Localize("SetupWizard.DeviceCfgInputCount"),
                    m_InitData.ConnectorIndex + 1, m_InitData.ConnectorCount);
            }
        }

        public IDevice Device
        {
            get { return m_InitData.Device; }
        }

        public String DeviceImageId
        {
            get
            {
                if (m_InitData.Device != null)
                {
                    // Finds the product entry through the source name derived from the device's
                    // PvrId. Returns its image path, or null if there is no entry.
                    DeviceInfo di = ProductManager.Global.GetDeviceInfo(
                        WELTETIX.TV.Helper.PvrDeviceHelper.GetSourceName(m_InitData.Device.PvrId));
                    if (di != null)
                        return di.ImagePath;
                }

                return null;
            }
        }

        public IAntennaInput AntennaInput
        {
            get
            {
                if (m_InitData.Device != null)
                {
                    // ConnectorIndex picks which of the device's antenna inputs this page
                    // configures.
                    return m_InitData.Device.AntennaInputs[m_InitData.ConnectorIndex];
                }

                return null;
            }
        }

        public ObservableCollection<WELTETIX.TV.Configuration.IAntenna> Antennas
        {
            get { return m_Antennas; }
        }

        public WELTETIX.TV.Configuration.IAntenna SelectedAntenna
        {
            get { return (WELTETIX.TV.Configuration.IAntenna)GetValue(SelectedAntennaProperty); }
            set { SetValue(SelectedAntennaProperty, value); }
        }

        public SatelliteConfigViewModel SatelliteConfigViewModel
        {
            get { return m_SatelliteConfigViewModel; }
        }

        public bool HasAntennaConfig
        {
            get { return (bool)GetValue(HasAntennaConfigProperty); }
            set { SetValue(HasAntennaConfigProperty, value); }
        }

        public bool IsAntennaPowerEnabled
        {
            get { return (bool)GetValue(IsAntennaPowerEnabledProperty); }
            set { SetValue(IsAntennaPowerEnabledProperty, value); }
        }

        public AmplifierMode AmplifierMode
        {
            get { return (AmplifierMode)GetValue(AmplifierModeProperty); }
            set { SetValue(AmplifierModeProperty, value); }
        }

        public bool HasStoredConfig
        {
            get { return (bool)GetValue(HasStoredConfigProperty); }
            set { SetValue(HasStoredConfigProperty, value); }
        }

        public bool UseStoredConfig
        {
            get { return (bool)GetValue(UseStoredConfigProperty); }
            set { SetValue(UseStoredConfigProperty, value); }
        }

        public String StoredConfigDescription
        {
            get { return (String)GetValue(StoredConfigDescriptionProperty); }
            set { SetValue(StoredConfigDescriptionProperty, value); }
        }

        IList<WELTETIX.TV.Configuration.IAntenna> AllAntennas
        {
            get
            {
                if (m_AllAntennas == null)
                {
                    m_AllAntennas = new List<WELTETIX.TV.Configuration.IAntenna>();

                    IConfigurationManager mgr = ConfigurationManager.Global;

                    // Loads the antennas of type Antenna that belong to the current
                    // configuration's name into the cached list.
                    mgr.AntennasGet((IList<WELTETIX.TV.Configuration.IAntenna>)m_AllAntennas, typeof(WELTETIX.TV.Configuration.Antenna), App.Current.TvContext.Configuration.Name);

                    foreach (IAntenna ant in m_AllAntennas)
                    {
                        // An antenna without a display name gets the localized name of its type
                        // enum value.
                        if (String.IsNullOrEmpty(ant.DisplayName))
                            ant.DisplayName = WELTETIX.Translation.TranslatorHelper.EnumGetValue(
                                typeof(Interop.TaldeVel._AntennaType), ant.Type);
                    }
                }

                return m_AllAntennas;
            }
        }

        /// <summary>
        /// Rebuilds the list and reselects from the stored configs, but reuses the cached
        /// AllAntennas. It then refreshes the satellite view model.
        /// </summary>
        public void RefreshData()
        {
            InitializeAntennas();

            if (m_SatelliteConfigViewModel != null)
                m_SatelliteConfigViewModel.RefreshData();
        }

        public void ApplySettings(IWizardControl wizardControl)
        {
            IConfiguration configuration = TvApp.App.Current.TvContext.Configuration;
            
            // Satellite antennas are saved first, and only when the input accepts the satellite
            // type.
            if (HasSatelliteConfig && m_SatelliteConfigViewModel != null)
            {
                m_SatelliteConfigViewModel.SaveAntennas();
            }

            // With no selection or the default placeholder, every config of the input is reset to
            // antenna id 0 and the default type. Otherwise every config gets the selected
            // antenna's id and type.
            if (SelectedAntenna == null || 
                SelectedAntenna.Type == Interop.TaldeVel._AntennaType._AntennaDefaultType)
            {
                foreach (IAntennaConfig config in AntennaInput.AntennaConfigs)
                {
                    config.AntennaId = 0;
                    config.AntennaType = Interop.TaldeVel._AntennaType._AntennaDefaultType;
                    configuration.AntennaConfigManager.Update(config);
                }

            }
            else
            {
                foreach (IAntennaConfig config in AntennaInput.AntennaConfigs)
                {
                    config.AntennaId = SelectedAntenna.Id;
                    config.AntennaType = SelectedAntenna.Type;
                    configuration.AntennaConfigManager.Update(config);
                }
            }

            // The connector flags are rebuilt from AmplifierMode plus the power bit, not edited in
            // place.
            if (HasAntennaConfig)
            {
                foreach (IAntennaConfig config in AntennaInput.AntennaConfigs)
                {
                    config.PvrConnectorFlags = WELTETIX.TV.Helper.AntennaHelper.DeviceFlagsFromAmplifierMode(AmplifierMode);

                    if (IsAntennaPowerEnabled)
                        config.PvrConnectorFlags |= DeviceFlags.EnableAntennaPower;

                    configuration.AntennaConfigManager.Update(config);
                }
            }

            if (HasStoredConfig)
            {
                // Only a restore the user asked for is tried. UseStoredConfig is replaced by its
                // result, so a failed restore leaves it false.
                if (UseStoredConfig)
                {
                    UseStoredConfig = RestoreMemoryStickConfiguration();
                }

                // Later wizard pages read "SkipChannelScan". The entry is overwritten if present
                // so a second pass through this page does not throw on Add.
                if (wizardControl.PageStorage.ContainsKey("SkipChannelScan"))
                    wizardControl.PageStorage["SkipChannelScan"] = UseStoredConfig;
                else
                    wizardControl.PageStorage.Add("SkipChannelScan", UseStoredConfig);
            }
        }

        /// <summary>
        /// True when any of the input's accepted antenna types is satellite. False when there is no
        /// input.
        /// </summary>
        bool HasSatelliteConfig
        {
            get
            {
                IAntennaInput ai = AntennaInput;

                if (ai == null)
                    return false;

                foreach (Interop.TaldeVel._AntennaType t in ai.AntennaTypes)
                {
                    if (t == Interop.TaldeVel._AntennaType._SatelliteAntenna)
                        return true;
                }

                return false;
            }
        }

        static void OnSelectedAntennaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this static callback with the owning page as d.
            PageHardwareConfigAntenna PageHardwareConfigAntenna = (PageHardwareConfigAntenna)d;

            // if newly selected antenna is Satellite type, attach it
            IAntenna newAntenna = e.NewValue as IAntenna;
            if (newAntenna != null && newAntenna.Type == Interop.TaldeVel._AntennaType._SatelliteAntenna)
            {
                // Only satellite antennas are passed on. Selecting any other type leaves the view
                // model's previous Antenna in place.
                PageHardwareConfigAntenna.SatelliteConfigViewModel.Antenna = newAntenna;
            }

            PageHardwareConfigAntenna.InitAntennaConfig();
        }

        void InitAntennaConfig()
        {
            IAntennaInput ai = AntennaInput;
            IAntenna sa = SelectedAntenna;

            // With no input or no selection, the amplifier and power section is hidden and the
            // flag fields keep their old values.
            if (ai == null || sa == null)
            {
                HasAntennaConfig = false;
                return;
            }

            // Cable and other antennas need an amplifier. A room antenna needs an amplifier or
            // antenna power: for example, an input with only HasAntennaPower gives true. Every
            // other type, including satellite, has no such options.
            switch (sa.Type)
            {
                case Interop.TaldeVel._AntennaType._CableConnection:
                case Interop.TaldeVel._AntennaType._OtherAntenna:
                    HasAntennaConfig = ai.HasAmplifier;
                    break;
                case Interop.TaldeVel._AntennaType._RoomAntenna:
                    HasAntennaConfig = ai.HasAmplifier || ai.HasAntennaPower;
                    break;
                default:
                    HasAntennaConfig = false;
                    break;
            }

            // The first config stands for the whole input. Its values are loaded even when
            // HasAntennaConfig is false.
            if (ai.AntennaConfigs != null && ai.AntennaConfigs.Count > 0)
            {
                WELTETIX.TV.Configuration.IAntennaConfig ic = ai.AntennaConfigs[0];
                AmplifierMode = WELTETIX.TV.Helper.AntennaHelper.AmplifierModeFromDeviceFlags(ic.PvrConnectorFlags);
                IsAntennaPowerEnabled = (ic.PvrConnectorFlags & DeviceFlags.EnableAntennaPower) == DeviceFlags.EnableAntennaPower;
            }
        }

        void InitializeAntennas()
        {
            // With no device the list is left empty and SelectedAntenna is not changed.
            m_Antennas.Clear();

            if (m_InitData.Device == null)
                return;

            WELTETIX.TV.Configuration.IConfiguration configuration = TvApp.App.Current.TvContext.Configuration;

            // always add NONE
            m_Antennas.Add(new WELTETIX.TV.Configuration.Antenna(configuration.Name,
                Interop.TaldeVel._AntennaType._AntennaDefaultType, 
                WELTETIX.Translation.TranslatorHelper.EnumGetValue(typeof(Interop.TaldeVel._AntennaType),
                Interop.TaldeVel._AntennaType._AntennaDefaultType)));

            IAntennaInput input = AntennaInput;

            foreach (IAntenna antenna in AllAntennas)
            {
                // Only antennas whose type the input accepts are offered.
                if (input.AntennaTypes.Contains(antenna.Type))
                {
                    m_Antennas.Add(antenna);
                }
            }

            WELTETIX.TV.Configuration.IAntenna selectedAntenna = null;
            // Takes the helper's preferred config of the input and matches its AntennaId against
            // the offered antennas.
            IAntennaConfig preferedConfig = WELTETIX.TV.Assistant.ConfigurationManagerHelper.GetPreferedAntennaConfig(input);

            if (preferedConfig != null)
            {
                foreach (IAntenna ant in m_Antennas)
                {
                    if (ant.Id == preferedConfig.AntennaId)
                    {
                        selectedAntenna = ant;
                        break;
                    }
                }
            }

            // Index 0 always exists here because the placeholder was just added.
            if (selectedAntenna == null)
            {
                // select first antenna (should be <NONE>)
                selectedAntenna = m_Antennas[0];
            }

            // The placeholder is a new object each time, so reselecting it still changes the value
            // and fires OnSelectedAntennaChanged.
            SelectedAntenna = selectedAntenna;
        }

        /// <summary>
        /// If there is a stored configuration on the memory stick associated with the device,
        /// offer to restore the stored configuration from the memory stick (if desired by the user).
        /// </summary>
        void HandleMemoryStickStoredConfiguration()
        {
            // Returns without offering anything if there is no manager, no logical disk or no
            // device.
            WELTETIX.TV.MemoryStick.IMemoryStickManager msmgr = PublicInterface.Get<WELTETIX.TV.MemoryStick.IMemoryStickManager>();
            if (msmgr == null || msmgr.LogicalDisks.Count == 0 || m_InitData.Device == null)
                return;

            String pvrId = m_InitData.Device.PvrId;

            foreach (WELTETIX.TV.MemoryStick.LogicalDisk ld in msmgr.LogicalDisks)
            {
                // The PvrId is compared ignoring case, and the first match wins.
                if (ld.AssociatedPvrId.Equals(pvrId, StringComparison.InvariantCultureIgnoreCase))
                {
                    m_AssociatedLogicalDisk = ld;
                    break;
                }
            }

            if (m_AssociatedLogicalDisk == null)
                return;

            // The disk path gets a trailing backslash before the helper derives the base path from
            // it.
            String basePath = MemoryStickHelper.GetDefaultBasePathFromDriveLetter(m_AssociatedLogicalDisk.Path + "\\");

            // The offer appears only if the stored data can be read. Its text shows the stored
            // configuration's date and time in the current culture's short formats.
            if (MemoryStickHelper.CanReadSync(basePath))
            {
                DateTime conf = MemoryStickHelper.GetConfigurationDate(basePath);
                StoredConfigDescription = String.Format(Translator.Global.Localize("SetupWizard.DeviceCfgRestoreConfiguration"),
                    conf.ToShortDateString() + " " + conf.ToShortTimeString());
                HasStoredConfig = true;
            }
        }

        /// <summary>
        /// Restore the stored configuration from the memory stick; false, after telling the user why, if it failed.
        /// </summary>
        bool RestoreMemoryStickConfiguration()
        {
            // Starts the asynchronous read into the current configuration and then blocks the
            // calling thread on the wait handle until it finishes.
            String basePath = MemoryStickHelper.GetDefaultBasePathFromDriveLetter(m_AssociatedLogicalDisk.Path + "\\");

            IAsyncResult result = MemoryStickHelper.BeginReadSyncData(ConfigurationManager.Global,
                App.Current.TvContext.Configuration, 
                basePath, m_AssociatedLogicalDisk, null, null);

            result.AsyncWaitHandle.WaitOne();
            try
            {
                // EndReadSyncData returns the outcome or throws. A thrown error is shown to the
                // user in a message box, and the method then returns false.
                return MemoryStickHelper.EndReadSyncData(result);
            }
            catch (Exception e)
            {
                WELTETIX.WPFCore.MessageBox.Show(ControlHelper.GetWindowForFocusedElement(), e.Message, Translator.Global.Localize("Error"));
                return false;
            }
        }
    }
}
