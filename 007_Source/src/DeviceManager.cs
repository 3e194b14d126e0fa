/*
 * Finds PVR tuner hardware through the TaldeVel COM interop, builds Device objects with their AV
 * inputs and antenna inputs, and reconciles them with the device, input and antenna configurations
 * held by the configuration manager. Initialize hooks WM_DEVICECHANGE through SystemHelper and
 * queues a first install run. Each later device-node change queues another run on the thread pool,
 * unless the run started from a message is still pending. A run starts DeviceInstall.exe from the
 * PVR directory and waits for it. If the installer exits within the timeout, the run syncs
 * configurations, and a run started from a message then has its completion callback raise
 * DeviceChanged. ConfigurationManagerHelper seeds default antennas per configuration, looks them
 * up by type and index, and ranks antenna configs by type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;

using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;

using WELTETIX.QUASL;

using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;

using Interop.TaldeVel;

using WELTETIX.TV;


namespace WELTETIX.TV.Assistant
{
    public class DeviceManager : IDeviceManager, INotifyPropertyChanged, IInitializable
    {
        #region Init, terminate

        /// <summary>
        /// Only stores the configuration manager that the sync and the ConfigurationManager
        /// property use; no hardware is touched until Initialize.
        /// </summary>
        public DeviceManager(IConfigurationManager configurationManager)
        {
            m_ConfigurationManager = configurationManager;
        }

        public void Initialize(IInitializationData config)
        {
            // Settings must be set before the run queued below, because
            // SyncDevicesAndDeviceConfigurations reads the region code from them when it builds
            // configurations for a newly found device.
            m_Settings = config.Settings;

            StartDeviceWatching();

            // First run has no callback and a 2000 ms wait; its result is not stored in
            // m_DevInstAsyncResult, so the window procedure does not treat it as pending.
            BeginDeviceInstall(null, 2000);
        }

        public void Terminate(IInitializationData config)
        {
            // The window procedure is removed before settings are cleared, so no further run is
            // queued from device messages after this point.
            StopDeviceWatching();

            m_Settings = null;
        }

        #endregion

        #region public Properties

        /// <summary>
        /// Gets the configuration manager.
        /// </summary>
        /// <value>The configuration manager.</value>
        public IConfigurationManager ConfigurationManager
        {
            get { return m_ConfigurationManager; }
        }

        #endregion


        #region public Methods


        public IAsyncResult BeginDeviceInstall(AsyncCallback callback, int timeoutInMilliSeconds)
        {
            // The timeout is handed over as the async state object, which DeviceInstallWorker
            // reads back from AsyncState and casts to int.
            AsyncResult<bool> asyncResult = new AsyncResult<bool>(callback, timeoutInMilliSeconds);
            ThreadPool.QueueUserWorkItem(DeviceInstallWorker, asyncResult);

            return asyncResult;
        }

        /// <summary>
        /// Yields the bool the worker passed to SetAsCompleted: true only when DeviceInstall.exe
        /// exited within the timeout and the sync ran.
        /// </summary>
        public bool EndDeviceInstall(IAsyncResult asyncResult)
        {
            AsyncResult<bool> result = (AsyncResult<bool>)asyncResult;
            return result.EndInvoke();
        }

        public void DeviceUninstall(IDeviceConfig device)
        {
            // The timeout is 0, so WaitForExit only checks whether the uninstall process has
            // already exited; a false result and the trace can also mean it is still running.
            string paramString = " -r";
            if (DoPvrDeviceInstall(paramString, 0) == false)
            {
                PTrace.DERR("DeviceUninstall failed!");
            }
        }


        /// <summary>
        /// Fills the caller's collection with the enumerated hardware only; InitDevices clears it
        /// first, and no configuration objects are attached.
        /// </summary>
        public void GetDevices(IDeviceCollection devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException("devices");
            }

            InitDevices(devices);
        }

        /// <summary>
        /// Returns only the enumerated devices that already have a stored DeviceConfig with the
        /// same PvrId, and attaches to each one that config plus the input and antenna configs
        /// found in the given configuration; devices are appended, the caller's collection is not
        /// cleared.
        /// </summary>
        public void GetDevicesWithConfigurations(IDeviceCollection devices, IConfigurationManager configurationManager, IConfiguration configuration)
        {
            # region Check parameters
            if (devices == null)
            {
                throw new ArgumentNullException("devices");
            }

            if (configurationManager == null)
            {
                throw new ArgumentNullException("configurationManager");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            #endregion

            // Locks on this instance, the same lock SyncDevicesAndDeviceConfigurations takes, so
            // enumeration and config lookup never interleave with a sync.
            lock (this)
            {
                DeviceCollection pvrDevices;
                List<IDeviceConfig> deviceConfigs;

                // Enumerating into a private collection keeps devices without a stored config out
                // of the caller's collection.
                pvrDevices = new DeviceCollection();
                InitDevices(pvrDevices);


                deviceConfigs = new List<IDeviceConfig>();
                configurationManager.DevicesGet(deviceConfigs, typeof(DeviceConfig));

                IDeviceConfig deviceConfig;
                InputConfigFilter inputConfigFilter;
                List<IInputConfig> inputConfigs;
                AntennaConfigFilter antennaConfigFilter;
                List<IAntennaConfig> antennaConfigs;

                foreach (Device device in pvrDevices)
                {
                    deviceConfig = FindDeviceConfig(deviceConfigs, device);


                    if (deviceConfig != null)
                    {
                        devices.Add(device);

                        device.DeviceConfig = deviceConfig;

                        //initialize AvInput objects when DeviceConfig is available
                        foreach (AvInput avInput in device.AvInputs)
                        {
                            // All three criteria must match (And); only the first matching
                            // InputConfig is attached, so any further matches are not used.
                            inputConfigFilter = new InputConfigFilter();
                            inputConfigFilter.Operand = FilterOperand.And;
                            inputConfigFilter.DeviceConfigId = deviceConfig.Id;
                            inputConfigFilter.PvrSourceName = avInput.SourceName;
                            inputConfigFilter.PvrInputName = avInput.InputName;
                            inputConfigs = new List<IInputConfig>();
                            configuration.InputConfigManager.Get(inputConfigs, typeof(InputConfig), inputConfigFilter);
                            if (inputConfigs.Count > 0)
                            {
                                avInput.InputConfig = inputConfigs[0];
                            }
                        }

                        //initialize AntennaInput objects when DeviceConfig is available
                        foreach (AntennaInput antennaInput in device.AntennaInputs)
                        {
                            // Matches on device config id and connector name only, so every config
                            // for that connector is kept, one per tuner source and tuner type as
                            // the sync creates them.
                            antennaConfigFilter = new AntennaConfigFilter();
                            antennaConfigFilter.Operand = FilterOperand.And;
                            antennaConfigFilter.DeviceConfigId = deviceConfig.Id;
                            antennaConfigFilter.PvrConnectorId = antennaInput.Name;

                            antennaConfigs = new List<IAntennaConfig>();
                            configuration.AntennaConfigManager.Get(antennaConfigs, typeof(AntennaConfig), antennaConfigFilter);
                            if (antennaConfigs.Count > 0)
                            {
                                // With no match, AntennaConfigs keeps whatever the Device instance
                                // already held.
                                antennaInput.AntennaConfigs = antennaConfigs;
                            }

                        }
                    }
                }
            }
        }

        #endregion


        #region Protected methods

        /// <summary>
        /// Raises PropertyChanged for subscribers; virtual so derived classes can hook in.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Raises DeviceChanged; called from OnDeviceInstallCompleted on the thread that completes
        /// the install run.
        /// </summary>
        protected virtual void OnDeviceChanged(DeviceChangedEventArgs e)
        {
            if (this.DeviceChanged != null)
            {
                DeviceChanged(this, e);
            }
        }

        /// <summary>
        /// Enumerates the hardware, creates a DeviceConfig with input and antenna configs for each
        /// device the store does not know, sets or clears the Connected bit for known devices, and
        /// then clears Connected on stored devices that were not enumerated. Writes to the store
        /// only when something is new or a state actually changed.
        /// </summary>
        protected void SyncDevicesAndDeviceConfigurations()
        {
            lock (this)
            {
                IConfigurationManager configurationManager = m_ConfigurationManager;

                IDeviceCollection pvrDevices = new DeviceCollection();
                InitDevices(pvrDevices);

                List<IDeviceConfig> deviceConfigs = new List<IDeviceConfig>();
                configurationManager.DevicesGet(deviceConfigs, typeof(DeviceConfig));

                List<IConfiguration> configurations = new List<IConfiguration>();
                configurationManager.ConfigsGet(configurations, typeof(WELTETIX.TV.Configuration.Configuration));

                foreach (IDevice device in pvrDevices)
                {
                    DeviceConfig deviceConfig = FindDeviceConfig(deviceConfigs, device);

                    if (deviceConfig == null)
                    {
                        if (device.IsAvailable == false)
                        {
                            PTrace.DERR("PVR report unavailable device!");
                        }

                        deviceConfig = new DeviceConfig();
                        deviceConfig.DisplayName = device.Name;
                        deviceConfig.PvrId = device.PvrId;
                        // Example: an available device is stored as Enabled | Connected, an
                        // unavailable one as Disabled only.
                        deviceConfig.State = (device.IsAvailable) ? DeviceState.Enabled | DeviceState.Connected : DeviceState.Disabled;
                        // Added before its inputs, because the input and antenna configs created
                        // below refer to it through deviceConfig.Id.
                        configurationManager.DeviceAdd(deviceConfig);

                        // Each stored configuration gets its own full set of input and antenna
                        // configs for the new device.
                        foreach (IConfiguration configuration in configurations)
                        {
                            // The stored "RegionCode" wins over the current location; RegionInfo
                            // throws ArgumentException for an unknown code, which aborts the sync
                            // and reaches the caller through the worker.
                            string regionCode = m_Settings.Get("RegionCode", CountryHelper.CurrentLocation.TwoLetterISORegionName);
                            RegionInfo region = new RegionInfo(regionCode);

                            foreach (IAvInput avInput in device.AvInputs)
                            {
                                InputConfig inputConfig = new InputConfig();
                                inputConfig.DeviceConfigId = deviceConfig.Id;
                                inputConfig.DisplayName = avInput.DisplayName;
                                inputConfig.PvrSourceName = avInput.SourceName;
                                inputConfig.PvrInputName = avInput.InputName;
                                CountryInfo info = (CountryInfo)CountryHelper.Global.GetCountryInfo(regionCode);
                                // Falls back to PAL_B when no country info exists for the region
                                // code.
                                inputConfig.VideoStandard = (info != null) ? info.VideoStandard : tagAnalogVideoStandard.AnalogVideo_PAL_B;
                                inputConfig.AudioInput = avInput.ActiveAudioInput;
                                configuration.InputConfigManager.Add(inputConfig);
                            }

                            // Counts satellite tuner types on SHF connectors across all antenna
                            // inputs of this device, restarting for each configuration. Trace: the
                            // first one gets satellite antenna index 0 and the counter becomes 1;
                            // the second looks up index 1 (creating it if absent), the counter
                            // becomes 2 and antenna is set to null, so its config carries no
                            // antenna id.
                            int iAntenna = 0;
                            foreach (IAntennaInput antennaInput in device.AntennaInputs)
                            {
                                foreach (ITunerSource tunerSource in antennaInput.TunerSources)
                                {
                                    foreach (_TunerType tunerType in tunerSource.TunerTypes)
                                    {
                                        IAntenna antenna = null;
                                        // Tuner types not listed here, or connector names without
                                        // the matching prefix, leave antenna null; an
                                        // AntennaConfig is still written, just without AntennaId
                                        // and AntennaType.
                                        switch (tunerType)
                                        {
                                            case _TunerType.AnalogTv:
                                            case _TunerType.DigitalTvAtsc:
                                            case _TunerType.DigitalTvQam:
                                            case _TunerType.FmRadio:
                                            case _TunerType.DigitalTvUnknown:
                                                if (antennaInput.Name.StartsWith("UHF") || antennaInput.Name.StartsWith("VHF"))
                                                {
                                                    antenna = ConfigurationManagerHelper.GetDefaultAntenna(ConfigurationManager, configuration, _AntennaType.Terrestrial, region, 0);
                                                }
                                                break;
                                            case _TunerType.DigitalCable:
                                                if (antennaInput.Name.StartsWith("UHF") || antennaInput.Name.StartsWith("VHF"))
                                                {
                                                    antenna = ConfigurationManagerHelper.GetDefaultAntenna(ConfigurationManager, configuration, _AntennaType.Cable, region, 0);
                                                }
                                                break;
                                            case _TunerType.DigitalSatS:
                                            case _TunerType.DigitalSatS2:
                                                if (antennaInput.Name.StartsWith("SHF"))
                                                {
                                                    antenna = ConfigurationManagerHelper.GetDefaultAntenna(ConfigurationManager, configuration, _AntennaType.Satellite, region, iAntenna);
                                                    iAntenna++;

                                                    if (iAntenna > 1)
                                                    {
                                                        antenna = null;
                                                    }
                                                }
                                                break;
                                        }

                                        AntennaConfig antennaConfig = new AntennaConfig();
                                        antennaConfig.DeviceConfigId = deviceConfig.Id;
                                        antennaConfig.TunerType = tunerType;
                                        antennaConfig.PvrSourceName = tunerSource.Name;
                                        antennaConfig.PvrConnectorId = antennaInput.Name;
                                        // Connector flags come from the default amplifier mode for
                                        // this device name and tuner type.
                                        antennaConfig.PvrConnectorFlags = AntennaHelper.DeviceFlagsFromAmplifierMode(PvrDeviceHelper.GetDefaultAmplifierMode(device.Name, tunerType));
                                        if (antenna != null)
                                        {
                                            antennaConfig.AntennaId = antenna.Id;
                                            antennaConfig.AntennaType = antenna.Type;
                                        }

                                        configuration.AntennaConfigManager.Add(antennaConfig);
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // For a known device only the Connected bit is changed; Enabled, Disabled
                        // and any other stored bits stay as the user left them, and DeviceUpdate
                        // runs only when the bit really flipped.
                        DeviceState prevState = deviceConfig.State;
                        if (device.IsAvailable)
                        {
                            deviceConfig.State |= DeviceState.Connected;
                        }
                        else
                        {
                            deviceConfig.State &= ~DeviceState.Connected;
                        }

                        if (prevState != deviceConfig.State)
                        {
                            configurationManager.DeviceUpdate(deviceConfig);
                        }
                    }
                }

                // Second pass over the store: a config whose PvrId was not enumerated loses
                // Connected. Example: an unplugged device stored as Enabled | Connected becomes
                // Enabled with one DeviceUpdate; later syncs find no change and write nothing.
                foreach (DeviceConfig deviceConfig in deviceConfigs)
                {
                    if (pvrDevices.FindDevice(deviceConfig.PvrId) == null)
                    {
                        DeviceState prevState = deviceConfig.State;
                        deviceConfig.State &= ~DeviceState.Connected;
                        if (prevState != deviceConfig.State)
                        {
                            configurationManager.DeviceUpdate(deviceConfig);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by PvrId returning the first match or null; the foreach casts each entry
        /// to DeviceConfig, which holds because DevicesGet was asked for typeof(DeviceConfig).
        /// </summary>
        protected DeviceConfig FindDeviceConfig(List<IDeviceConfig> deviceConfigs, IDevice device)
        {
            foreach (DeviceConfig deviceConfig in deviceConfigs)
            {
                if (deviceConfig.PvrId == device.PvrId)
                {
                    return deviceConfig;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on a thread-pool thread; every exception is caught and stored in the AsyncResult so
        /// it never escapes the pool thread, where an unhandled exception would end the process.
        /// </summary>
        private void DeviceInstallWorker(Object asyncResult)
        {
            AsyncResult<bool> result = (AsyncResult<bool>)asyncResult;

            try
            {
                bool deviceChanged = DoDeviceInstall((int)result.AsyncState);

                result.SetAsCompleted(deviceChanged, false);
            }
            catch (Exception x)
            {
                result.SetAsCompleted(x, false);
            }
        }

        private bool DoDeviceInstall(int timeoutInMilliSeconds)
        {
            // An empty parameter string runs the installer in install mode, in contrast to " -r"
            // used by DeviceUninstall.
            if (DoPvrDeviceInstall(String.Empty, timeoutInMilliSeconds) == true)
            {
                Thread.Sleep(1000);

                SyncDevicesAndDeviceConfigurations();

                // True means only that the installer exited in time and the sync ran, not that any
                // device or config changed.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the PVR directory exists, the process starts and it exits within
        /// the timeout; every other outcome, including an exception (which is traced), gives false.
        /// The exit code is not read.
        /// </summary>
        private bool DoPvrDeviceInstall(string parameter, int timeoutInMilliSeconds)
        {
            try
            {
                string path = InstallPath.PvrDir;
                if ((String.IsNullOrEmpty(path) == true) || Directory.Exists(path) == false)
                {
                    return false;
                }
                path = Path.Combine(path, "DeviceInstall.exe");

                // Process.Start returns null when no new process is started, which is treated as a
                // failure.
                Process deviceInstallStartInfo = Process.Start(path, parameter);
                if (deviceInstallStartInfo == null)
                {
                    return false;
                }

                // On timeout WaitForExit returns false and the installer keeps running.
                return deviceInstallStartInfo.WaitForExit(timeoutInMilliSeconds);
            }
            catch (Exception ex)
            {
                PTrace.DERR("DeviceInstall({0}) failed: {1} ", parameter, ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Initializes all devices available in the system using <see cref="IPvrDeviceEnumerator"/>.
        /// </summary>
        private void InitDevices(IDeviceCollection devices)
        {
            // Cleared first so repeated calls replace rather than accumulate devices.
            devices.Clear();

            // SampleTvManager3 advises that IPvrDeviceEnumerator should be used only as long as required.
            IPvrDeviceEnumerator pvrDeviceEnumerator = null;

            try
            {
                IPvr3 pvr = new Pvr3Class();
                pvr.GetDeviceEnumerator(out pvrDeviceEnumerator);
                // The finally block unregisters the client even when enumeration throws; if
                // GetDeviceEnumerator itself fails, the enumerator is still null and nothing is
                // unregistered.
                pvrDeviceEnumerator.RegisterClient(Process.GetCurrentProcess().Id);

                ISources sources = pvrDeviceEnumerator.Sources;

                // The COM collections are 1-based, hence 1 to Count inclusive here and in the
                // loops below.
                for (int i = 1; i <= sources.Count; i++)
                {
                    IDeviceSource deviceSource = sources[i] as IDeviceSource;

                    InitDevice(devices, deviceSource);
                }
            }
            finally
            {
                if (pvrDeviceEnumerator != null)
                {
                    pvrDeviceEnumerator.UnregisterClient();
                }
            }
        }


        /// <summary>
        /// Builds devices from tuner inputs only: each antenna connector yields a PvrId from the
        /// source name and its full tuner name, connectors with the same id merge into one Device,
        /// and each connector is added as an antenna input. Returns the last device touched, or
        /// null when the source has no tuner inputs.
        /// </summary>
        private IDevice InitDevice(IDeviceCollection devices, IDeviceSource deviceSource)
        {
            IDevice device = null;
            IInputs inputs = deviceSource.Inputs;

            for (int i = 1; i <= inputs.Count; i++)
            {
                IInput input = inputs[i];
                ITunerInput tuner = input as ITunerInput;
                if (tuner != null)
                {
                    int tunerType = 0;
                    IGetSetParamDisp p2 = tuner as IGetSetParamDisp;
                    if (p2 == null)
                    {
                        PTrace.DERR("Tuner does not support IGetSetParamDisp!");
                        continue;
                    }
                    // The value read into tunerType selects the supported antenna types and is
                    // later stored on the antenna input as its tuner type.
                    p2.GetLongParam(16384, ref tunerType);
                    _AntennaType[] antennaTypes = PvrDeviceHelper.GetAntennaTypes((_TunerType)tunerType);

                    IAntennaConfig4 cfg4 = input as IAntennaConfig4;

                    for (int j = 1; j <= cfg4.AntennaConnectors.Count; j++)
                    {
                        IGetSetParamDisp c = cfg4.AntennaConnectors[j] as IGetSetParamDisp;

                        string fullTunerName = String.Empty;
                        c.GetStringParam(2, ref fullTunerName);

                        string connectorName = String.Empty;
                        c.GetStringParam(3, ref connectorName);

                        int amplifierType = 0;
                        c.GetLongParam(8, ref amplifierType);

                        // Looking the id up first makes further connectors of the same tuner
                        // extend the existing device instead of creating a duplicate.
                        string deviceId = PvrDeviceHelper.GetPvrId(deviceSource.Name, fullTunerName);
                        device = devices.FindDevice(deviceId);
                        if (device == null)
                        {
                            device = devices.CreateInstance();

                            Device d4 = device as Device;
                            if (d4 == null)
                            {
                                // CreateInstance must return a Device subclass; otherwise the
                                // exception ends the whole enumeration and propagates to the
                                // caller of InitDevices.
                                throw new ArgumentException("IDevice implementation must inherit from Device class");
                            }
                            d4.Name = PvrDeviceHelper.GetSourceName(deviceId);
                            d4.PvrId = deviceId;
                            d4.IsAvailable = deviceSource.IsAvailable;
                            DeviceInfo d4DeviceInfo = (DeviceInfo)ProductManager.Global.GetDeviceInfo(d4.Name);
                            // The display name comes from the product catalog when it knows the
                            // device name, otherwise the device name itself is shown.
                            d4.DisplayName = (d4DeviceInfo != null) ? d4DeviceInfo.DisplayName : d4.Name;
                            InitAvInputs(device, deviceSource);

                            devices.Add(device);
                        }
                        else
                        {
                            // AV inputs are added once per device, so later connectors of the same
                            // device do not add them again.
                            if (device.AvInputs.Count == 0)
                            {
                                InitAvInputs(device, deviceSource);
                            }
                        }

                        // Any satellite tuner type on any connector marks the device as having an
                        // LNB; nothing here resets it.
                        if (tunerType == (int)_TunerType.DigitalSatS || tunerType == (int)_TunerType.DigitalSatS2)
                        {
                            ((Device)device).HasLNB = true;
                        }

                        AddAntennaInput(device, connectorName, deviceSource.Name, (_AmplifierType)amplifierType, antennaTypes, (_TunerType)tunerType);
                    }
                }
            }

            return device;
        }

        /// <summary>
        /// Creates one AvInput for every non-tuner input and for every tuner input whose name
        /// TunerHelper classifies as analog, listing its audio choices and picking the active one.
        /// </summary>
        private void InitAvInputs(IDevice device, IDeviceSource source)
        {
            IAvInputCollection pvrAvInputCollection = device.AvInputs;
            if (pvrAvInputCollection == null)
            {
                PTrace.DW("AvInputCollection must support IAvInputCollection interface !");
                return;
            }

            IInputs inputs = source.Inputs;

            for (int j = 1; j <= inputs.Count; j++)
            {
                IInput input = inputs[j];

                ITunerInput inTuner = input as ITunerInput;
                if (inTuner == null || TunerHelper.IsAnalogInput(input.Name))
                {
                    // Stops at the first instance that is not an AvInput; inputs added before that
                    // remain on the device.
                    AvInput inAv = pvrAvInputCollection.CreateInstance() as AvInput;
                    if (inAv == null)
                    {
                        PTrace.DW("IAvInput implementation must inherit from AvInput class !");
                        return;
                    }

                    inAv.SourceName = source.Name;
                    inAv.InputName = input.Name;
                    inAv.DisplayName = inAv.InputName + " @ " + inAv.SourceName;

                    // Example: an audio source "Line" without inputs adds "Line"; a source "Mixer"
                    // with inputs "A" and "B" adds "A @ Mixer" and "B @ Mixer".
                    foreach (IAudioSource iAudioSource in input.AudioSources)
                    {
                        if (iAudioSource.Inputs.Count == 0)
                        {
                            inAv.AudioInputs.Add(iAudioSource.Name);
                        }
                        else
                        {
                            foreach (IAudioInput iAudioInput in iAudioSource.Inputs)
                            {
                                inAv.AudioInputs.Add(iAudioInput.Name + " @ " + iAudioSource.Name);
                            }
                        }
                    }

                    // The currently selected audio input wins; otherwise the first listed one;
                    // with no audio sources ActiveAudioInput is left unset.
                    if (input.CurrentAudioSource != null && input.CurrentAudioSource.CurrentInput != null)
                    {
                        inAv.ActiveAudioInput = input.CurrentAudioSource.CurrentInput.Name + " @ " + input.CurrentAudioSource.Name;
                    }
                    else if (inAv.AudioInputs.Count > 0)
                    {
                        inAv.ActiveAudioInput = inAv.AudioInputs[0];
                    }

                    device.AvInputs.Add(inAv);
                }
            }
        }

        /// <summary>
        /// Merges a connector into the device's antenna input of the same name. Name, display name,
        /// amplifier mode and amplifier capability flags are set only when the input is first
        /// created; antenna types are added as a union without duplicates, and the tuner type is
        /// appended under the tuner source named by sourceName.
        /// </summary>
        private void AddAntennaInput(IDevice device, string name, string sourceName, _AmplifierType amplifierType, _AntennaType[] antennaTypes, _TunerType tunerType)
        {
            bool isNew = false;
            IAntennaInput antennaInput = device.AntennaInputs.FindAntennaInput(name);
            if (antennaInput == null)
            {
                antennaInput = device.AntennaInputs.CreateInstance();

                antennaInput.AmplifierMode = PvrDeviceHelper.GetDefaultAmplifierMode(sourceName, tunerType);

                isNew = true;
            }
            AntennaInput input = antennaInput as AntennaInput;
            if (input == null)
            {
                throw new ArgumentException("IAntennaInput implementation must inherit from AntennaInput class");
            }
            if (isNew)
            {
                input.DisplayName = name;
                input.Name = name;
                // Example: a mask with the Amplifier and AntPower bits set gives HasAmplifier and
                // HasAntennaPower true and HasAmplifierAutoMode false.
                input.HasAmplifier = ((amplifierType & _AmplifierType.Amplifier) != 0);
                input.HasAmplifierAutoMode = ((amplifierType & _AmplifierType.AmplifierIsAutoMatic) != 0);
                input.HasAntennaPower = ((amplifierType & _AmplifierType.AntPower) != 0);
            }
            foreach (_AntennaType antennaType in antennaTypes)
            {
                if (!(input.AntennaTypes.Contains(antennaType)))
                {
                    input.AntennaTypes.Add(antennaType);
                }
            }
            {
                ITunerSource tuner = input.TunerSources.FindTunerSource(sourceName);
                {
                    if (tuner == null)
                    {
                        TunerSource newTuner = new TunerSource();
                        newTuner.Name = sourceName;
                        input.TunerSources.Add(newTuner);
                        tuner = newTuner;
                    }

                    tuner.TunerTypes.Add(tunerType);

                    if (isNew)
                    {
                        // A new input joins the device only after it is fully populated.
                        device.AntennaInputs.Add(antennaInput);
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Registers the channel before adding the window procedure; StopDeviceWatching undoes both
        /// in reverse order.
        /// </summary>
        private void StartDeviceWatching()
        {
            SystemHelper.Global.RegisterListener(SystemHelperChannelName);

            int[] uMsg = new int[] { User32.WM_DEVICECHANGE };

            SystemHelper.Global.AddWndProc(DeviceChangedWndProc, uMsg);
        }

        private void StopDeviceWatching()
        {
            SystemHelper.Global.RemoveWndProc(DeviceChangedWndProc);

            SystemHelper.Global.UnregisterListener(SystemHelperChannelName);
        }

        /// <summary>
        /// SystemHelper window procedure callback for WM_DEVICECHANGED
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="msg">Message</param>
        /// <param name="wParam">WParam</param>
        /// <param name="lParam">LParam</param>
        /// <returns>0 if message was handled.</returns>
        public IntPtr DeviceChangedWndProc(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            // Every path returns zero.
            if (msg != User32.WM_DEVICECHANGE)
            {
                return IntPtr.Zero;
            }

            const int DBT_DEVNODES_CHANGED = 0x07;

            switch (wParam)
            {
                case DBT_DEVNODES_CHANGED:
                    // At most one message-triggered run is pending at a time: messages arriving
                    // while it is still running are dropped, not queued. Example: three
                    // DBT_DEVNODES_CHANGED messages during one run start nothing after the first.
                    if ((m_DevInstAsyncResult == null) || m_DevInstAsyncResult.IsCompleted)
                    {
                        PTrace.D2("Trigger DeviceInstall...");

                        // The result is kept so later messages can test IsCompleted; the callback
                        // raises DeviceChanged once the run finishes.
                        m_DevInstAsyncResult = BeginDeviceInstall(OnDeviceInstallCompleted, 2000);
                    }
                    else
                    {
                        PTrace.D2("DeviceChanged event skipped!");
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Device install completed. Raises event to inform listeners.
        /// </summary>
        /// <param name="ar"></param>
        private void OnDeviceInstallCompleted(IAsyncResult ar)
        {
            // Carries no device, so listeners have to query the devices again to see what changed.
            OnDeviceChanged(new DeviceChangedEventArgs(null, DeviceChangedType.Changed));
        }
        #endregion


        #region Members

        /// <summary>
        /// Used for both RegisterListener and UnregisterListener, so the two calls address the same
        /// channel.
        /// </summary>
        const string SystemHelperChannelName = "DeviceManager";

        public event DeviceChangedEventHandler DeviceChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private WELTETIX.TV.Configuration.IConfigurationManager m_ConfigurationManager;
        private ISettings m_Settings;
        /// <summary>
        /// Set only by the window procedure; the initial run from Initialize is not tracked here.
        /// </summary>
        private IAsyncResult m_DevInstAsyncResult;

        #endregion
    }

    #region helper class

    /// <summary>
    /// Static helpers that seed, look up and create default antennas stored under a configuration's
    /// name, and pick a preferred antenna config for an antenna input.
    /// </summary>
    public class ConfigurationManagerHelper
    {
        public static void CreateDefaultAntennas(IConfigurationManager configManager, IConfiguration config, RegionInfo region)
        {
            // Each entry holds { next index to create, exclusive end }, so a configuration wants
            // one antenna of each type but two satellites. Example: with one satellite antenna
            // already stored, the satellite start rises to 1 and only index 1 is created; with two
            // or more, none.
            var antennaTypesToCopy = new Dictionary<_AntennaType, int[]>
            {
                { _AntennaType.Terrestrial, new int[] { 0, 1 } }, 
                { _AntennaType.Cable, new int[] { 0, 1 } }, 
                { _AntennaType.Satellite, new int[] { 0, 2 } }, 
                { _AntennaType.CableVolks, new int[] { 0, 1 } }, 
            };

            List<IAntenna> defaultAntennas = new List<IAntenna>();
            configManager.AntennasGet(defaultAntennas, typeof(Antenna), config.Name);
            foreach (IAntenna antenna in defaultAntennas)
            {
                if (antennaTypesToCopy.ContainsKey(antenna.Type))
                {
                    antennaTypesToCopy[antenna.Type][0]++;
                }
            }

            foreach (_AntennaType antennaType in antennaTypesToCopy.Keys)
            {
                for (int index = antennaTypesToCopy[antennaType][0]; index < antennaTypesToCopy[antennaType][1]; index++)
                {
                    CreateDefaultAntenna(configManager, config, antennaType, region, index);
                }
            }
        }

        /// <summary>
        /// Returns the index-th antenna of the given type, counting only that type in store order.
        /// An empty store for the configuration is seeded with defaults and read again; if the
        /// index is still not found, a new antenna is created and stored at that index. Example:
        /// index 1 for satellite with one stored satellite antenna creates a second one.
        /// </summary>
        public static IAntenna GetDefaultAntenna(IConfigurationManager configManager, IConfiguration config, _AntennaType antennaType, RegionInfo region, int index)
        {
            List<IAntenna> defaultAntennas = new List<IAntenna>();
            configManager.AntennasGet(defaultAntennas, typeof(Antenna), config.Name);
            if (defaultAntennas.Count == 0)
            {
                CreateDefaultAntennas(configManager, config, region);
                configManager.AntennasGet(defaultAntennas, typeof(Antenna), config.Name);
            }

            int iAntenna = 0;
            foreach (IAntenna antenna in defaultAntennas)
            {
                if (antenna.Type == antennaType)
                {
                    if (iAntenna == index)
                    {
                        return antenna;
                    }

                    iAntenna++;
                }
            }

            return CreateDefaultAntenna(configManager, config, antennaType, region, index);
        }

        /// <summary>
        /// Only the first satellite antenna gets an LNB for the region's default satellite and that
        /// satellite's display name; all others are stored bare. The antenna is added to the store
        /// before it is returned.
        /// </summary>
        static IAntenna CreateDefaultAntenna(IConfigurationManager configManager, IConfiguration config, _AntennaType antennaType, RegionInfo region, int Index)
        {
            Antenna antenna = new Antenna(config.Name, antennaType);
            if (antennaType == _AntennaType.Satellite && Index == 0)
            {
                SatelliteInfo? sat = AntennaHelper.GetDefaultSatelliteInfoForRegion(region);
                if (sat.HasValue)
                {
                    antenna.Lnbs.Add(new Lnb(antenna.Id, sat.Value.Id, 0));
                    antenna.DisplayName = sat.Value.DisplayName;
                }
            }
            configManager.AntennaAdd(antenna);
            return antenna;
        }

        /// <summary>
        /// Ranks configs by their position in the list below, from CableVolks lowest to Satellite
        /// highest, with unlisted types at -1. Returns null for a null input or an empty list.
        /// </summary>
        public static IAntennaConfig GetPreferedAntennaConfig(IAntennaInput antennaInput)
        {
            if(antennaInput == null || antennaInput.AntennaConfigs.Count == 0)
            {
                return null;
            }

            List<_AntennaType> priorityList = new List<_AntennaType>();
            priorityList.Add(_AntennaType.CableVolks);
            priorityList.Add(_AntennaType.Terrestrial);
            priorityList.Add(_AntennaType.Cable);
            priorityList.Add(_AntennaType.Satellite);

            int index = 0;
            int indexMax = priorityList.IndexOf(antennaInput.AntennaConfigs[index].AntennaType);
            // Scans from the end down to index 1 with a strict comparison, so element 0 wins when
            // it holds the highest rank, and otherwise the last element holding it does. Example:
            // ranks [1, 3, 3] return index 2; ranks [3, 3] return index 0.
            for (int i = antennaInput.AntennaConfigs.Count - 1; i > 0; i--)
            {
                int iMax = priorityList.IndexOf(antennaInput.AntennaConfigs[i].AntennaType);
                if (iMax > indexMax)
                {
                    index = i;
                    indexMax = iMax;
                }
            }
            return antennaInput.AntennaConfigs[index];
        }
    }
    #endregion
}
