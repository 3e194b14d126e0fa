/*
 * Runs one hardware channel scan for one antenna configuration. Initialize acquires an IScanner,
 * pushes the antenna, LNB, tuning strategy and country settings into it and subscribes to its
 * events; Run then starts it, and Abort or Terminate stop, release and dispose it. Scanner events
 * may arrive on another thread, so the handlers re-post themselves to the object's Dispatcher
 * before touching found channels, progress or bound properties. Region and tuning strategy store
 * null when set to their defaults, so they keep following the app-wide region and the country's
 * tuner defaults. When the scan ends, the state becomes Done or Aborted and the Done event fires
 * through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;

using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using WELTETIX.Translation;
using tagTuningStrategy = Interop.TaldeVel.tagTuningStrategy;
using _TunerType = Interop.TaldeVel._TunerType;

namespace TvApp
{
    /// <summary>
    /// Deriving from DispatcherObject captures the creating thread's Dispatcher, which CheckAccess
    /// and BeginInvoke below use to move scanner callbacks onto that thread.
    /// </summary>
    public class Scanner : DispatcherObject, INotifyPropertyChanged
    {
        public Scanner(bool bEnabled) : this(bEnabled, false) {}
        /// <summary>
        /// isWizardMode only changes how StateText is built; the state stays at its field default
        /// until Reset or a scanner event sets it.
        /// </summary>
        public Scanner(bool bEnabled, bool isWizardMode)
        {
            AntennaConfigs = new List<AntennaConfigEx>();
            AntennaConfig = null;
            IsEnabled = bEnabled;
            m_IsWizardMode = isWizardMode;
        }

        #region Accessors
        public string DisplayNameExt
        {
            // Lists only overridden settings: the country's display name when RegionCode differs
            // from the default and the translated tuning strategy when it differs, joined by " |
            // "; empty when both are defaults.
            get
            {
                string displayName = string.Empty;

                if (RegionCode != DefaultRegionCode)
                {
                    CountryInfo countryInfo = WELTETIX.TV.Helper.CountryHelper.Global.GetCountryInfo(RegionCode);
                    if (countryInfo != null)
                        displayName = countryInfo != null ? countryInfo.DisplayName : RegionCode;
                }

                if (TuningStrategy != DefaultTuningStrategy)
                {
                    if (displayName.Length > 0)
                        displayName += " | ";
                    displayName += WELTETIX.Translation.TranslatorHelper.EnumGetValue(typeof(tagTuningStrategy), TuningStrategy);
                }

                return displayName;
            }
        }

        // Antenna config
        public List<AntennaConfigEx> AntennaConfigs { get; private set; }
        public AntennaConfig AntennaConfig
        {
            get
            {
                // An explicitly assigned config wins; otherwise the first entry of AntennaConfigs
                // is used, or null when that list is empty.
                if (m_AntennaConfig != null) return m_AntennaConfig;
                return AntennaConfigs.Count > 0 ? AntennaConfigs[0] : null;
            }
            set
            {
                m_AntennaConfig = value;
            }
        }
        private AntennaConfig m_AntennaConfig;
        /// <summary>
        /// Falls back to the analog tuner type when no config is available, and this value in turn
        /// selects the country default in DefaultTuningStrategy.
        /// </summary>
        public _TunerType TunerType { get { return AntennaConfig != null ? AntennaConfig.TunerType : _TunerType.SVT_TR_ANALOG; } }


        // Region
        public string DefaultRegionCode { get { return App.Current.SettingsBag.RegionCode; } }

        public string RegionCode
        {
            get
            {
                return m_RegionCode == null ? DefaultRegionCode : m_RegionCode;
            }
            set
            {
                // Storing null when the value equals the default keeps the getter following
                // App.Current.SettingsBag.RegionCode if that setting changes later; DisplayNameExt
                // is notified because it depends on this value.
                m_RegionCode = value == DefaultRegionCode ? null : value;
                OnPropertyChanged("RegionCode");
                OnPropertyChanged("DisplayNameExt");
            }
        }
        private string m_RegionCode;


        // Tuning strategy

        public tagTuningStrategy DefaultTuningStrategy
        {
            get
            {
                // Looks up the country of the current RegionCode and takes its tuner info for the
                // current TunerType, so changing the region or antenna config can change this
                // default; CHANNEL_TUNE is the fallback when the country is unknown or has no
                // entry for that tuner.
                CountryInfo countryInfo = WELTETIX.TV.Helper.CountryHelper.Global.GetCountryInfo(RegionCode);

                if (countryInfo != null && countryInfo.TunerInfos.ContainsKey(TunerType))
                    return countryInfo.TunerInfos[TunerType].TuningStrategy;

                return tagTuningStrategy.CHANNEL_TUNE;
            }
        }

        public tagTuningStrategy TuningStrategy
        {
            get
            {
                return m_TuningStrategy == null ? DefaultTuningStrategy : m_TuningStrategy.Value;
            }
            set
            {
                // Same null-when-default rule as RegionCode: if the country's default is
                // CHANNEL_TUNE and CHANNEL_TUNE is assigned, nothing is stored and the getter
                // keeps returning whatever the default later becomes.
                this.m_TuningStrategy = value == DefaultTuningStrategy ? (tagTuningStrategy?)null : value;
                OnPropertyChanged("TuningStrategy");
                OnPropertyChanged("DisplayNameExt");
            }
        }
        tagTuningStrategy? m_TuningStrategy = null;
        

        // Is enabled?
        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set { m_IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
        private bool m_IsEnabled;

        // Progress in percent
        public double Progress { get; private set; }

        // Scan start and end time
        public DateTime ScanTimeStart { get { return m_ScanTimeStart; } }
        /// <summary>
        /// The end time is clamped to the start time, so before a scan finishes (end still
        /// MinValue) the start time is reported; the getter writes the clamped value back to the
        /// field.
        /// </summary>
        public DateTime ScanTimeEnd { get { m_ScanTimeEnd = m_ScanTimeEnd >= m_ScanTimeStart ? m_ScanTimeEnd : m_ScanTimeStart; return m_ScanTimeEnd; } }

        // State methods to determine state
        public ScanState ScanState
        {
            get { return m_ScanState; }
            private set
            {
                // Notifications fire only on real changes; when the setter runs on a scanner
                // thread they are posted to the dispatcher so bound UI receives them on its own
                // thread. IsScanning and StateText are notified because both derive from
                // ScanState.
                if (m_ScanState != value)
                {
                    m_ScanState = value;
                    if (!this.CheckAccess())
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT(delegate
                        {
                            OnPropertyChanged("ScanState");
                            OnPropertyChanged("IsScanning");
                            OnPropertyChanged("StateText");
                        }));
                    else
                    {
                        OnPropertyChanged("ScanState");
                        OnPropertyChanged("IsScanning");
                        OnPropertyChanged("StateText");
                    }
                }
            }
        }
        private ScanState m_ScanState;

        // State text
        public string StateText
        {
            get
            {
                string result = null;
                
                // In wizard mode only the band description is shown, and only while scanning;
                // every other state yields null.
                if (m_IsWizardMode)
                {                 
                    if (ScanState == ScanState.Scanning)
                        result = string.Format(Translator.Global.Localize("SetupWizard.ScanningBand"), m_ScanInfo);
                }
                else
                {
                    result = TranslatorHelper.EnumGetValue(typeof(ScanState), this.ScanState);

                    // Example: 'Scanning band {0} - n channels found - PCI-2402B'
                    if (this.ScanState == ScanState.Scanning)
                        result += string.Format(" {0} {1}", Translator.Global.Localize("Settings.ChannelScan.Band"), m_ScanInfo);
                    // These parts apply to Scanning and every state declared after it in
                    // ScanState, so a finished or aborted scan still shows the channel count and
                    // source name.
                    if (ScanState >= ScanState.Scanning)
                        result += string.Format(" - {0} {1}", m_Channels.Count, Translator.Global.Localize("Settings.ChannelScan.ChannelsFound"));
                    if (ScanState >= ScanState.Scanning)
                        result += string.Format(" - {0}", ProductManager.Global.Localize(AntennaConfig.PvrSourceName));
                }
                return result;
            }
        }

        // Source name
        public string SourceName
        {
            get { return AntennaConfig == null ? string.Empty : ProductManager.Global.Localize(AntennaConfig.PvrSourceName); }
        }

        // Scanner
        public IScanner PvrScanner { get { return m_Scanner; } }

        // Is scanning?
        public bool IsScanning { get { return ScanState == ScanState.Scanning; } }

        // List of found channels
        public IList<IDeviceChannel> Channels { get { return m_Channels; } }
        /// <summary>
        /// Observable so bound lists update as channels arrive; it is filled only on the dispatcher
        /// thread through OnChannelFound and emptied by Reset.
        /// </summary>
        private ObservableCollection<IDeviceChannel> m_Channels = new ObservableCollection<IDeviceChannel>();
 #endregion

        // Initialization with a certain input
        public void Initialize(IScanner scanner, AntennaConfigEx antennaConfigEx)
        {
            // Must precede Run. The scanner is acquired before any configuration is assigned, and
            // the strategy pushed here is the effective TuningStrategy at this moment, so later
            // changes to TuningStrategy or RegionCode do not reach this scanner.
            this.AntennaConfig = antennaConfigEx;

            // Initialize scanner
            m_Scanner = scanner;
            m_Scanner.Acquire();

            m_Scanner.Config = antennaConfigEx;
            m_Scanner.Lnb = antennaConfigEx.Lnb;
            m_Scanner.Strategy = this.TuningStrategy;

            // Country code and video standard are assigned only when the region resolves to a
            // known country.
            CountryInfo countryInfo = WELTETIX.TV.Helper.CountryHelper.Global.GetCountryInfo(RegionCode);
            if (countryInfo != null)
            {
                m_Scanner.CountryCode = countryInfo.CountryCode;
                m_Scanner.VideoStandard = countryInfo.VideoStandard;
            }

            // Setup scanner events
            m_Scanner.ChannelScanBegin += new EventHandlerT<IScanner>(OnChannelScanBegin);
            m_Scanner.ChannelFound += new EventHandlerT<IScanner, IDeviceChannel>(OnChannelFound);
            m_Scanner.ScanInfoUpdate += new EventHandlerT<IScanner, Interop.TaldeVel.IScanInfo>(OnScanInfoUpdate);
            m_Scanner.ChannelScanEnd += new EventHandlerT<IScanner>(OnChannelScanEnd);
            WELTETIX.QUASL.PTrace.D1("Scanning: {0}", antennaConfigEx);
        }

        // Run scanning
        public void Run()
        {
            // Does nothing when Initialize was never called or Abort has already cleared
            // m_Scanner.
            if (m_Scanner != null)
                m_Scanner.Run(null);
        }

        // Terminate
        public void Terminate()
        {
            Abort();
        }

        // Abort scanning
        public void Abort()
        {
            // Prevents re-entry while a running scan is being stopped; OnChannelScanEnd clears the
            // flag again.
            if (m_IsAborting) return;

            try
            {
                switch (ScanState)
                {
                    case ScanState.Scanning:
                        if (m_Scanner != null)
                        {
                            // Wait for receiving all the channels
                            m_IsAborting = true;
                            // The flag is set before stopping so that OnChannelScanEnd, raised as
                            // the scan ends, records Aborted rather than Done; this call blocks on
                            // the stop's wait handle until the scanner has delivered its remaining
                            // channels.
                            m_Scanner.Stop(null).AsyncWaitHandle.WaitOne();
                        }
                       break;
                    case ScanState.Waiting:
                        if (m_Scanner != null)
                            m_Scanner.Stop(null).AsyncWaitHandle.WaitOne();
                        // A scan that never started gets no end event, so Aborted is set here
                        // directly.
                        ScanState = ScanState.Aborted;
                        break;
                }
                // Release pairs with the Acquire in Initialize; any exception from stopping,
                // releasing or disposing is only logged, and the reference is cleared regardless,
                // so Run becomes a no-op afterwards.
                if (m_Scanner != null)
                {
                    m_Scanner.Release();
                    (m_Scanner as IDisposable).Dispose();
                }
            }
            catch(Exception ex) { WELTETIX.QUASL.PTrace.DERR(ex); }
            m_Scanner = null;
        }

        // Reset
        public void Reset()
        {
            // Empties the found channels and returns to Waiting, raising state notifications if
            // the state changed; the scanner itself is left untouched.
            m_Channels.Clear();
            ScanState = ScanState.Waiting;
        }

        // Get channels
        public IList<IDeviceChannel> GetChannels(bool reset)
        {
            // Returns the same live collection that Channels exposes.
            return m_Channels;
        }

        // Done
        public event EventHandlerT<Scanner> Done;

        // OnChannelScanBegin
        private void OnChannelScanBegin(IScanner scanner)
        {
            WELTETIX.QUASL.PTrace.D1("OnChannelScanBegin: {0}", scanner.Config as AntennaConfigEx);
            // This handler may run on the scanner's thread; the ScanState setter takes care of
            // marshalling the notifications.
            m_ScanTimeStart = DateTime.Now;
            ScanState = ScanState.Scanning;
        }
        DateTime m_ScanTimeStart = DateTime.MinValue;
        DateTime m_ScanTimeEnd = DateTime.MinValue;

        // OnScanInfoUpdate
        private void OnScanInfoUpdate(IScanner scanner, Interop.TaldeVel.IScanInfo info)
        {            
            // Re-posts itself with the same arguments to the dispatcher and returns, so the body
            // below always runs on the owning thread.
            if (!this.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT<IScanner, Interop.TaldeVel.IScanInfo>(OnScanInfoUpdate), scanner, info);
                return;
            }

            // The position is clamped into StartPos..EndPos and scaled by the range size plus one:
            // StartPos 10, EndPos 109 and CurrentPos 200 give pos 109 and (99 * 100) / 100 = 99,
            // while any position at or below StartPos gives 0.
            int pos = Math.Max(info.StartPos, Math.Min(info.CurrentPos, info.EndPos));
            this.Progress = ((pos - info.StartPos) * 100) / (info.EndPos - info.StartPos + 1);
            m_ScanInfo = info.Description;

            this.OnPropertyChanged("Progress");
            this.OnPropertyChanged("StateText");
        }

        // OnChannelFound
        private void OnChannelFound(IScanner scanner, IDeviceChannel channel)
        {
            if (!this.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT<IScanner, IDeviceChannel>(OnChannelFound), scanner, channel);
                return;
            }

            PTrace.D1("OnChannelFound: {0} [{1}]", channel.DisplayName, channel.ChannelType);
            // Channels are appended in arrival order; StateText is refreshed because it includes
            // the count.
            m_Channels.Add(channel);
            OnPropertyChanged("StateText");
        }
        string m_ScanInfo;

        // On channel scan end
        private void OnChannelScanEnd(IScanner scanner)
        {
            // m_IsAborting, set by Abort for a running scan, chooses between Aborted and Done; it
            // is reset afterwards so a later abort is not blocked by the re-entry guard.
            this.ScanState = m_IsAborting ? TvApp.ScanState.Aborted : TvApp.ScanState.Done;

            m_ScanTimeEnd = DateTime.Now;
            m_IsAborting = false;

            // Done is raised through the dispatcher after this handler returns, passing this
            // Scanner, so its handlers run on the owning thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT<IScanner>(delegate(IScanner scanner2)
            {
                PTrace.D1("OnChannelScanEnd: {0}", scanner.Config as AntennaConfigEx);
                if (Done != null)
                    Done(this);
            }), scanner);
        }

        // OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Also called for derived properties such as StateText and DisplayNameExt whenever their
        /// inputs change.
        /// </summary>
        private void OnPropertyChanged(string name) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name)); }

        // Member variables
        private IScanner m_Scanner;
        private bool m_IsAborting = false;
        private bool m_IsWizardMode;
    }

    // Scanner collection
    public class ScannerCollection : ObservableCollection<Scanner> {}

    // AntennaConfig-ext
    public class AntennaConfigEx : AntennaConfig
    {
        // Is scanning valid?
        public bool IsValid
        {
            get
            {
                // Only satellite tuner types require an LNB; every other tuner type counts as
                // valid.
                bool isValid = true;

                // If this is a DiSEqC-bound source, the lnb must be set.
                if (WELTETIX.TV.Helper.TunerHelper.IsSat(this.TunerType) && this.Lnb == null)
                    isValid = false;

                return isValid;
            }
        }
        // A simple group id: tunertype @ antennatype antennaid
        public string GroupId
        {
            get
            {
                // With AntennaId 2 and an LNB whose SatelliteId is 1 and DiseqcId is 3, the result
                // ends in "2 - 1.3"; configs without an LNB get no suffix.
                string result = string.Format("{0} @ {1} {2}", TunerType, AntennaType, AntennaId);

                // Add satellite information

                if (Lnb != null)
                    result += string.Format(" - {0}.{1}", Lnb.SatelliteId, Lnb.DiseqcId);

                return result;
            }
        }

        // Returns a nicely formatted string
        public override string ToString()
        {
            // Appends connector id and source name to GroupId; this is the text the scan trace
            // lines print for a config.
            return string.Format("{0} [{1} @ {2}]", GroupId, PvrConnectorId, PvrSourceName);
        }
    }
}
