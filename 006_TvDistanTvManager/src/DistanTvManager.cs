/*
 * Publishes the application's channel lists as XML files under the streaming server's document
 * root, and mirrors its device channels into the PVR channel database so the server process can
 * serve them. Channel-manager change events call UpdateChannelLists, which debounces them so that
 * one background worker runs at a time. That worker first rebuilds the PVR lists in
 * SetupPvrChannelList, recording each unique channel key's list id and position. It then writes an
 * index file plus one file per channel list, emitting only channels found in that record. While a
 * rebuild is in progress, a ".bak" marker beside the index makes IsUptodate false, so an
 * interrupted rebuild is redone on the next Initialize.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Media;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Events;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;
using Pvr = Interop.TaldeVel;


namespace WELTETIX.TV.DistanTv
{
    /// <summary>
    /// State shared by callers and the update worker (m_Thread and m_ThreadAsyncDelay) is changed
    /// only under lock(this).
    /// </summary>
    public class DistanTvManager : IDistanTvManager, INotifyPropertyChanged, IInitializable, IDisposable
    {
        /// <summary>
        /// Tri-state cache: -1 means not yet checked, 0 means false and 1 means true. IsAvailable
        /// fills it on first read and never rechecks it.
        /// </summary>
        private int m_IsAvailable = -1;
        /// <summary>
        /// Same tri-state cache for IsUptodate, filled once per instance from the index and marker
        /// files.
        /// </summary>
        private int m_IsUptodate = -1;
        private IConfiguration m_Configuration;

        /// <summary>
        /// LNB entries created in the PVR database during one rebuild, keyed by satellite antenna
        /// name, so that channels on the same antenna share one LNB. Cleared at the start and end
        /// of every rebuild.
        /// </summary>
        private Dictionary<string, Pvr.IGetSetParamDisp> m_PvrLnbCache;
        /// <summary>
        /// Maps a channel's unique key to "listId_position" in the PVR database. UpdateChannelList
        /// writes only channels found here, so SetupPvrChannelList must fill it before the XML
        /// files are written.
        /// </summary>
        private Dictionary<string, string> m_UniqueKey2PrvChannelList;
        /// <summary>
        /// One working PVR list per tuner type. Filled lazily by __GetPvrChannelList and emptied
        /// when SetupPvrChannelList ends.
        /// </summary>
        private Dictionary<Pvr._TunerType, PvrChannelList> m_PvrChannelLists;

        private Thread m_Thread;
        /// <summary>
        /// Debounce delay in milliseconds. Each UpdateChannelLists call sets it to 10000 and the
        /// worker consumes it, so a non-zero value means a change arrived that has not yet been
        /// waited for.
        /// </summary>
        private int m_ThreadAsyncDelay;
        /// <summary>
        /// Polled by the worker between steps so it can stop early. Set by Terminate and cleared
        /// when UpdateChannelLists starts a new worker.
        /// </summary>
        private bool m_Terminate;

        /// <summary>
        /// Lazily read registry filter settings; a key mapped to true excludes matching device
        /// channels from the XML. Reset to null at the start of each rebuild, so the registry is
        /// reread every time.
        /// </summary>
        private Dictionary<string, bool> m_UsageFilter;
        private int cFilterVersion = 2;

        /// <summary>
        /// Only creates the empty caches; nothing is subscribed or started until Initialize.
        /// </summary>
        public DistanTvManager(IConfiguration configuration)
        {
            this.m_Configuration = configuration;
            m_PvrLnbCache = new Dictionary<string, Pvr.IGetSetParamDisp>();
            this.m_UniqueKey2PrvChannelList = new Dictionary<string, string>();
            this.m_PvrChannelLists = new Dictionary<Pvr._TunerType, PvrChannelList>();
        }

        /// <summary>
        /// Dispose 
        /// </summary>  
        public void Dispose() {
            // Only drops the configuration reference. The worker thread and the event
            // subscriptions are handled by Terminate.
            this.m_Configuration = null;
        }

        /// <summary>
        /// Does nothing when the server document root is absent. Otherwise it subscribes to the
        /// three channel-manager events, and starts a rebuild only when the index is missing or a
        /// ".bak" marker shows that an earlier rebuild did not finish.
        /// </summary>
        public void Initialize(IInitializationData config)
        {
            if (!IsAvailable)
                return;
            this.m_Configuration.ChannelManager.DeviceChannelsChanged += new DataChangedEventHandler(this.OnDeviceChannelsChanged);
            this.m_Configuration.ChannelManager.ChannelListContentChanged += new DataChangedEventHandler(this.OnChannelListContentChanged);
            this.m_Configuration.ChannelManager.ChannelListsChanged += new DataChangedEventHandler(this.OnChannelListsChanged);
            if (IsUptodate)
                return;
            this.UpdateChannelLists();
        }

        /// <summary>
        /// Sets the stop flag before unsubscribing, so a running worker quits at its next check;
        /// then it blocks until that worker exits. Removing a handler with a new delegate instance
        /// works because delegates compare equal by target and method.
        /// </summary>
        public void Terminate(IInitializationData config)
        {
            if (!IsAvailable)
                return;
            this.m_Terminate = true;
            this.m_Configuration.ChannelManager.ChannelListsChanged -= new DataChangedEventHandler(this.OnChannelListsChanged);
            this.m_Configuration.ChannelManager.ChannelListContentChanged -= new DataChangedEventHandler(this.OnChannelListContentChanged);
            this.m_Configuration.ChannelManager.DeviceChannelsChanged -= new DataChangedEventHandler(this.OnDeviceChannelsChanged);
            // Copied once, because the worker's finally may set m_Thread to null or to a new
            // thread meanwhile; only the copy taken here is joined.
            Thread thread = this.m_Thread;
            if (thread == null)
                return;
            thread.Join();
        }

        /// <summary>
        /// True when any process named StrmServer exists. Each read enumerates processes again, so
        /// the value is never cached.
        /// </summary>
        public bool IsServerRunning
        {
            get {
                Process[] processesByName = Process.GetProcessesByName("StrmServer");
                return processesByName.Length > 0;
            }
        }

        /// <summary>
        /// Launches the server executable with "-start" and registers it under the current user's
        /// Run key, so Windows starts it at logon. It then notifies bindings of IsServerRunning.
        /// </summary>
        public void StartServer() {
            Process.Start(InstallPath.StreamingServerExe, "-start");
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (runKey != null)
                runKey.SetValue("StrmServer.exe", InstallPath.StreamingServerExe);
            this.OnPropertyChanged("IsServerRunning");
        }

        public void RestartServer() {
            // Stops the server only when a StrmServer process is seen, then always starts it.
            if (this.IsServerRunning)
                this.StopServer();
            this.StartServer();
        }

        /// <summary>
        /// Asks the server to stop with "-stop", then polls every 500 ms and blocks until no
        /// StrmServer process remains. Only then is the Run entry removed; DeleteValue with false
        /// does not throw when the entry is absent.
        /// </summary>
        public void StopServer() {
            Process.Start(InstallPath.StreamingServerExe, "-stop");
            while (this.IsServerRunning)
                Thread.Sleep(500);
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (runKey != null)
                runKey.DeleteValue("StrmServer.exe", false);
            this.OnPropertyChanged("IsServerRunning");
        }

        public int ServerPort
        {
            get {
                string localSettingsIni = InstallPath.StreamingServerIni;
                // Reads the Port key of the [HTTPD] section of the server ini, defaulting to
                // "8000" when the key is absent. Text that does not parse leaves result at 0, and
                // 0 is returned.
                string privateProfileString = Kernel32.GetPrivateProfileString("HTTPD", "Port", "8000", localSettingsIni);
                int result;
                int.TryParse(privateProfileString, out result);
                return result;
            }
            set {
                string localSettingsIni = InstallPath.StreamingServerIni;
                // Written in plain decimal, and a running server is restarted so that it picks up
                // the new port.
                Kernel32.WritePrivateProfileString("HTTPD", "Port", value.ToString("D"), localSettingsIni);
                if (IsServerRunning)
                    this.RestartServer();
            }
        }

        public static bool IsInstalled
        {
            // Checks the executable, whereas IsAvailable checks the document root directory, so
            // the two can differ.
            get { return File.Exists(InstallPath.StreamingServerExe); }
        }

        public bool IsAvailable
        {
            get {
                if (this.m_IsAvailable < 0)
                    this.m_IsAvailable = Directory.Exists(InstallPath.StreamingServerDocRoot) ? 1 : 0;
                return this.m_IsAvailable > 0;
            }
        }

        public bool IsUptodate
        {
            get {
                // Example: index.xml present and index.xml.bak absent gives 1; both present gives
                // 0; index.xml absent gives 0. Because the result is cached, a rebuild that
                // finishes later does not change it within this instance.
                if (this.m_IsUptodate < 0)
                {
                    this.m_IsUptodate = File.Exists(this.IndexFilename) ? 1 : 0;
                    if (this.m_IsUptodate > 0 && File.Exists(this.IndexFilename + ".bak"))
                        this.m_IsUptodate = 0;
                }
                return this.m_IsUptodate > 0;
            }
        }

        public void UpdateChannelLists() {
            if (!this.IsAvailable)
            {
                PTrace.D1("Update DistanTv ChannelLists skipped, not installed!");
            }
            else {
                // Every call pushes the wait back to 10 s. An existing worker picks up the new
                // delay either in its wait loop or in its finally, so only one worker runs at a
                // time.
                lock (this)
                {
                    this.m_ThreadAsyncDelay = 10000;
                    if (this.m_Thread != null)
                        return;

               
                    this.m_Terminate = false;
                    StartUpdateThread();
                }
            }
        }

        private void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e)
        {
            // A change limited to device properties does not trigger a rebuild; every other action
            // does.
            if (e.Action == DataChangedAction.DevicePropertiesChanged)
                return;
            this.UpdateChannelLists();
        }

        private void OnChannelListContentChanged(object sender, DataChangedEventArgs e)
        {
            this.UpdateChannelLists();
        }

        private void OnChannelListsChanged(object sender, DataChangedEventArgs e)
        {
            this.UpdateChannelLists();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged == null)
                return;
            // Raised on whatever thread called the server methods.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rebuilds the PVR channel database from the configuration's device channels. Each tuner
        /// type's list is emptied, refilled with one PVR channel per device channel, and imported
        /// back at the end; satellite channels are also linked to an LNB entry per antenna. The
        /// device-enumerator client registration is undone in finally, even on an exception or an
        /// early return.
        /// </summary>
        private void SetupPvrChannelList() {
            Pvr.IPvr3 pvr = null;
            Pvr.IPvrDeviceEnumerator pvrDevices = null;
            try
            {
                this.m_PvrChannelLists.Clear();
                pvr = new Pvr.Pvr3Class();
                pvr.GetDeviceEnumerator(out pvrDevices);
                pvrDevices.RegisterClient(Process.GetCurrentProcess().Id);
                var pvrChannelManager = new Pvr.ChannelManagerClass() as Pvr.IChannelManager4;
                // If the manager lacks IChannelManager4, the method returns before any list is
                // touched; the finally block still clears and unregisters.
                if (pvrChannelManager == null)
                    return;

                ChannelFilter filter = new ChannelFilter();
                filter.Operand = FilterOperand.AndNot;
                filter.Type = ChannelType.Device;
                List<IDeviceChannel> deviceChannelList = new List<IDeviceChannel>();
                m_Configuration.ChannelManager.DeviceChannelsGet(deviceChannelList, typeof (DeviceChannel),
                    filter);
                // With no device channels, it returns before any PVR list is fetched, so no list
                // gets emptied.
                if (deviceChannelList.Count == 0)
                    return;

                if (m_Terminate)
                    return;

                string lastKey = string.Empty;
                foreach (DeviceChannel deviceChannel in deviceChannelList)
                {
                    // A failing channel is logged and skipped, and the loop continues with the
                    // next one.
                    try {
                        PvrChannelList channelList = __GetPvrChannelList(pvrChannelManager, deviceChannel.TunerType);
                        if (channelList == null)
                            continue;

                        if (m_Terminate)
                            return;

                        // filter out duplicate channels
                        var tempKey = lastKey;
                        // Only a key equal to the one just before it is skipped, so duplicates are
                        // removed only when they come back adjacent. The key is advanced even if
                        // this channel later fails.
                        lastKey = ChannelHelper.GetUniqueKey(deviceChannel);
                        if (tempKey == lastKey)
                            continue;

                        object pvrChannelObject = null;
                        // Create fills pvrChannelObject with a new entry, which joins the list
                        // only at the Add below.
                        channelList.List.Create(ref pvrChannelObject);
                        Pvr.IGetSetParamDisp pvrChannel = pvrChannelObject as Pvr.IGetSetParamDisp;

                        if (TunerHelper.IsSat(deviceChannel.TunerType))
                        {
                            Pvr.IGetSetParamDisp pvrLnb = null;
                            // The first satellite channel on an antenna creates its LNB in the
                            // ePidOnly list; later channels on that antenna reuse the cached
                            // entry.
                            if (!m_PvrLnbCache.TryGetValue(deviceChannel.Antenna, out pvrLnb))
                            {
                                // create pvr lnb object
                                var itemChannelList = __GetPvrChannelList(pvrChannelManager, Pvr._TunerType.ePidOnly);
                                object pvrLnbObject = null;
                                itemChannelList.List.Create(ref pvrLnbObject);

                                // setup pvr lnb object
                                pvrLnb = pvrLnbObject as Pvr.IGetSetParamDisp;
                                pvrLnb.SetLongParam((int)Pvr._ChannelProperty.propChannelChannelListId, itemChannelList.Id);
                                // CHN_ID is Count + 1 taken before Add, which is the entry's
                                // 1-based position; a list holding 4 entries gives 5.
                                pvrLnb.SetLongParam((int)Pvr._ChannelProperty.CHN_ID, itemChannelList.List.Count + 1);

                                this.m_PvrLnbCache[deviceChannel.Antenna] = pvrLnb;

                                // add pvr lnb object to db
                                itemChannelList.List.Add(pvrLnbObject);
                            }

                            // associate sat channel with lnb
                            pvrChannel.SetObjectParam((int)Pvr._ChannelProperty.DVB_LNB, pvrLnb);
                        }

                        // Copied first, so the list id and CHN_ID written next take their final
                        // values whatever the copy set.
                        PvrChannel.CopyDeviceChannelToPvrChannel(deviceChannel, pvrChannel);

                        // update pvr channel
                        pvrChannel.SetLongParam((int)Pvr._ChannelProperty.propChannelChannelListId, channelList.Id);
                        pvrChannel.SetLongParam((int)Pvr._ChannelProperty.CHN_ID, channelList.List.Count + 1);

                        // add pvr channel to db
                        channelList.List.Add(pvrChannelObject);

                        if (m_Terminate)
                            return;

                        // Example: a channel added as the fifth entry of list id 3 is stored as
                        // "3_5", matching the CHN_ID set above. If termination hit just above, the
                        // key is not recorded and UpdateChannelList omits the channel.
                        m_UniqueKey2PrvChannelList[lastKey] = string.Format("{0}_{1}", channelList.Id, channelList.List.Count);
                    } catch (Exception ex) {
                        PTrace.DERR(ex);
                    }
                }

                if (m_Terminate)
                    return;
                // Each working list is handed back under the cookie that __GetPvrChannelList
                // stored for it.
                foreach (Pvr._TunerType key in m_PvrChannelLists.Keys)
                {
                    PvrChannelList channelList = m_PvrChannelLists[key];
                    pvrChannelManager.Import(channelList.Cookie, channelList.List);
                }
            } catch (Exception ex) {
                PTrace.DERR(ex);
            } finally {
                // Cleared so that the next rebuild fetches fresh lists from the manager.
                this.m_PvrChannelLists.Clear();
                try {
                    if (pvrDevices != null)
                        pvrDevices.UnregisterClient();
                } catch (Exception ex) {
                    PTrace.D1(ex.ToString());
                }
            }
        }
        /// <summary>
        /// With a null key, the default is returned and nothing is written. A missing value is
        /// written as a DWORD 1 or 0 holding the default, so it shows up in the registry, and the
        /// default is returned. An existing value is read as an int, where non-zero means true.
        /// </summary>
        private bool ReadBoolKey(RegistryKey key, string value, bool defaultRes) {
            if (key == null)
                return defaultRes;
            int res = (defaultRes ? 1 : 0);
            var val = key.GetValue(value);
            if (val == null)
                key.SetValue(value, res, RegistryValueKind.DWord);
            else
                res = (int)val;
                
            return res != 0;
        }

        private bool IsFiltered(string key)
        {
            // Filled on the first call after each reset from HKCU "<TVCV6>\DistanTV - channel
            // filter", creating that key if it is missing. If opening or creating throws, the key
            // is null and every default applies: analog and H264Video are filtered, and the others
            // are not.
            if (m_UsageFilter == null)
            {
                m_UsageFilter = new Dictionary<string, bool>();

                string regKeyPath = @"{0}\DistanTV - channel filter";
                var _strFilterRoot = String.Format( regKeyPath, RegPath.TVCV6 );
                RegistryKey keyFilterRoot = null;
                try {
                    keyFilterRoot = Registry.CurrentUser.OpenSubKey (_strFilterRoot, true);
                    if (keyFilterRoot == null)
                        keyFilterRoot = Registry.CurrentUser.CreateSubKey (_strFilterRoot);
                }
                catch (Exception ex) {
                    PTrace.DERR (ex);
                    keyFilterRoot = null;
                }
                RegPath.CleanOnVersionChange (keyFilterRoot, cFilterVersion);

                // Each registry value is stored under the tuner-type enum name on its line.
                // FilterDeviceChannel later matches dc.TunerType.ToString() against that name, not
                // against the registry value name.
                if (ReadBoolKey(keyFilterRoot, "analog", true))
                    m_UsageFilter.Add(Pvr._TunerType.eAnalog.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "DVB-S", false))
                    m_UsageFilter.Add(Pvr._TunerType.eSatellite.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "DVB-S2", false))
                    m_UsageFilter.Add(Pvr._TunerType.eOpenCable.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "DVB-T", false))
                    m_UsageFilter.Add(Pvr._TunerType.eTerrestrial.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "DVB-C", false))
                    m_UsageFilter.Add(Pvr._TunerType.eCable.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "ATSC", false))
                    m_UsageFilter.Add(Pvr._TunerType.eDigitalCable.ToString(), true);
                if (ReadBoolKey(keyFilterRoot, "scrambled", false))
                    m_UsageFilter.Add("scrambled", true);
                if (ReadBoolKey(keyFilterRoot, "H264Video", true))
                    m_UsageFilter.Add("H264Video", true);
            }
            // A key with no entry counts as not filtered.
            return (m_UsageFilter.ContainsKey(key) && m_UsageFilter[key]);
        }


        /// <summary>
        /// Called only while lock(this) is held. Threads default to foreground, so a running
        /// rebuild keeps the process alive until it ends.
        /// </summary>
        private void StartUpdateThread() {
            this.m_Thread = new Thread(new ThreadStart(this.UpdateChannelListsAsync));
            this.m_Thread.Priority = ThreadPriority.BelowNormal;
            this.m_Thread.Start();
        }

        /// <summary>
        /// Worker body: it waits out the debounce, rebuilds the PVR lists, then writes the per-list
        /// XML files and the index. It removes the ".bak" marker only when every step completes,
        /// and its finally decides whether another worker must follow.
        /// </summary>
        private void UpdateChannelListsAsync() {
            try
            {
                int threadAsyncDelay = 0;
                PTrace.D1("Update DistanTv Channel start lists wait loop...");
                // The empty marker is created before any work starts, so a crash or stop part-way
                // leaves it behind and IsUptodate reads false later.
                using (File.Open(this.IndexFilename + ".bak", FileMode.Create))
                {
                }
                // Example: a change at t=0 sets 10000 and the worker sleeps 10 s. A change at t=4
                // s sets 10000 again, so after waking the worker sleeps another 10 s. It proceeds
                // only after a full sleep passes with no new call.
                while (true)
                {
                    lock (this) {
                        threadAsyncDelay = this.m_ThreadAsyncDelay;
                        this.m_ThreadAsyncDelay = 0;
                    }
                    if (threadAsyncDelay != 0)
                        Thread.Sleep(threadAsyncDelay);
                    else
                        break;
                }
                PTrace.D1("Update DistanTv Channel lists...");
                // Reset so the filter is reread from the registry and no key or LNB from an
                // earlier run survives.
                this.m_UsageFilter = null;
                this.m_UniqueKey2PrvChannelList.Clear();
                this.m_PvrLnbCache.Clear();

                if (!m_Terminate)
                {
                    PTrace.D1("Update DistanTv setupPvrChannelList...");
                    SetupPvrChannelList();
                    PTrace.D1("Update DistanTv setupPvrChannelList...done");
                }

                // The synthetic all-channels list comes first, followed by every list the channel
                // manager returns with no filter.
                var channelLists = new List<IChannelList>();
                ChannelList allChannelsList = this.__GetAllChannelsList(this.m_Configuration.ChannelManager);
                if (!m_Terminate && allChannelsList != null && allChannelsList.Count > 0)
                    channelLists.Add(allChannelsList);

                if (!m_Terminate)
                    this.m_Configuration.ChannelManager.ChannelListsGet(channelLists, typeof(ChannelList),
                        null);

                if (!m_Terminate)
                {
                    PTrace.D1("Update DistanTv write xml...");
                    var indexFilepath = this.IndexFilepath;
                    // The root element is favoritelistnames, holding one favoritelistname per list
                    // file that received at least one channel.
                    using (var indexWriter = XmlWriter.Create(this.IndexFilename))
                    {
                        indexWriter.WriteStartDocument();
                        indexWriter.WriteStartElement("favoritelistnames");
                        foreach (IChannelList source in channelLists)
                        {
                            if (m_Terminate) {
                                PTrace.D1("Update DistanTv - terminate during channelLists write...");
                                break;
                            }
                            // The escaped display name is both the file name stem and the index's
                            // name attribute, so a reader finds the file by appending ".xml"; for
                            // example, "My List" becomes "My%20List.xml".
                            string transl = Uri.EscapeUriString(source.DisplayName);
                            string sChannelList = transl + ".xml";
                            int num = this.UpdateChannelList(Path.Combine(indexFilepath, sChannelList), source);
                            if (num != 0)
                            {
                                indexWriter.WriteStartElement("favoritelistname");
                                indexWriter.WriteAttributeString("name", transl);
                                indexWriter.WriteEndElement();
                            }
                        }
                        indexWriter.WriteEndElement();
                        indexWriter.WriteEndDocument();
                    }
                    PTrace.D1("Update DistanTv write xml...done!");
                }
                // The marker is removed only when the run completed without termination or
                // exception.
                if (!m_Terminate && File.Exists(this.IndexFilename + ".bak"))
                    File.Delete(this.IndexFilename + ".bak");
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex);
            }
            finally
            {
                this.m_UniqueKey2PrvChannelList.Clear();
                this.m_PvrLnbCache.Clear();
                lock (this)
                {
                    // A call to UpdateChannelLists during the rebuild leaves the delay non-zero,
                    // so a fresh worker starts with its own wait and m_Thread points to it.
                    // Otherwise m_Thread is cleared, so the next call can start a worker.
                    if (this.m_ThreadAsyncDelay != 0 && !this.m_Terminate)
                        StartUpdateThread();
                    else
                        this.m_Thread = null;
                }
            }

            PTrace.D1("Update DistanTv Channel lists...done!");
        }

        private string IndexFilepath
        {
            get {
                // The directory is created on any read that finds it missing.
                string str = Path.Combine(InstallPath.StreamingServerDocRoot, "DistanTV/Temp");
                if (!Directory.Exists(str))
                    Directory.CreateDirectory(str);
                return str;
            }
        }

        private string IndexFilename
        {
            get { return Path.Combine(this.IndexFilepath, "index.xml"); }
        }

        /// <summary>
        /// Returns true to exclude a channel. For example, a scrambled channel is excluded when the
        /// "scrambled" setting is 1; with the default 0, it is kept unless its tuner type or H.264
        /// video is filtered.
        /// </summary>
        private bool FilterDeviceChannel(IDeviceChannel dc) {
            if (dc.Scrambled != ScrambleMode.Unvailable && dc.Scrambled != ScrambleMode.Unsupported && IsFiltered("scrambled"))
                return true;
            if (ChannelHelper.IsAVCDeviceChannel(dc) && IsFiltered( "H264Video"))
                return true;
            if (IsFiltered (dc.TunerType.ToString()))
                return true;
            return false;
        }


        /// <summary>
        /// Writes one favoritelists/favoritelist file and returns the number of channel elements in
        /// it. An empty list returns 0 without creating a file, and an exception is logged and also
        /// returns 0. Each channel is expanded into its device channels through ChannelMapper, and
        /// only those that pass the filter and were added to PVR in this rebuild are written.
        /// </summary>
        private int UpdateChannelList(string path, IChannelList list)
        {
            try {
                if (list.Count == 0)
                    return 0;
                XmlWriter fileWriter = XmlWriter.Create(path);
                int num = 0;
                try
                {
                    num = 0;
                    fileWriter.WriteStartDocument();
                    fileWriter.WriteStartElement("favoritelists");
                    fileWriter.WriteStartElement("favoritelist");
                    fileWriter.WriteAttributeString("name", Uri.EscapeUriString(list.DisplayName));
                    foreach (IChannelBase channel in list) {
                        foreach (IDeviceChannel dc in this.m_Configuration.ChannelMapper.Channel2DeviceChannels((IChannel)channel)) {
                            if (FilterDeviceChannel(dc))
                                continue;
                            string uniqueKey = ChannelHelper.GetUniqueKey(dc);
                            if (this.m_UniqueKey2PrvChannelList.ContainsKey(uniqueKey)) {
                                // Example: map value "3_5", connector "C1", antenna type 2, no
                                // flags and device "Tuner 1" give the id "3_5_C1;2_Tuner%201".
                                string antennaConfigString = dc.AntennaConfig.PvrConnectorId;
                                antennaConfigString += string.Format (";{0}", (int) dc.AntennaConfig.AntennaType);
                                if (dc.AntennaConfig.PvrConnectorFlags != DeviceFlags.NONE)
                                    antennaConfigString += string.Format (";{0}", (int) dc.AntennaConfig.PvrConnectorFlags);

                                string attrValue = string.Format("{0}_{1}_{2}", this.m_UniqueKey2PrvChannelList[uniqueKey], Uri.EscapeUriString (antennaConfigString), Uri.EscapeUriString(dc.Device));

                                fileWriter.WriteStartElement("channel");
                                fileWriter.WriteAttributeString("name", Uri.EscapeUriString(dc.DisplayName));
                                fileWriter.WriteAttributeString("id", attrValue);
                                // The tuner type is written as its numeric enum value.
                                fileWriter.WriteAttributeString("type", string.Format("{0}", (int)dc.TunerType));
                                fileWriter.WriteEndElement();
                                ++num;
                            }
                        }
                    }
                    fileWriter.WriteEndElement();
                    fileWriter.WriteEndElement();
                    fileWriter.WriteEndDocument();
                    return num;
                }
                finally {
                    if (fileWriter != null)
                        fileWriter.Dispose();
                }
            } catch (Exception ex) {
                PTrace.DERR(ex);
            }
            return 0;
        }

        /// <summary>
        /// Always returns a list, possibly empty; the caller skips an empty one. The display name
        /// is localized from the key "TV.AllChannelsDevice".
        /// </summary>
        private ChannelList __GetAllChannelsList(IChannelManager cm)
        {
            var filter = new ChannelFilter();
            filter.Operand = FilterOperand.AndNot;
            filter.Type = ChannelType.Device;
            var channels = new List<IChannelBase>();
            cm.ChannelsGet(channels, typeof(Channel), filter);
            var displayName =
                Translator.Global.Localize("TV.AllChannels" + Enum.GetName(typeof(ChannelType), ChannelType.Device));
            return new ChannelList(cm, displayName, channels);
        }

        /// <summary>
        /// Pairs a PVR list with the cookie that Import expects and the list id written into each
        /// channel entry.
        /// </summary>
        private class PvrChannelList
        {
            public PvrChannelList()
                : this(null, 0, 0)
            {
            }

            public PvrChannelList(Pvr.IChannelList3 pvrList, int cookie, int listId)
            {
                this.List = pvrList;
                this.Cookie = cookie;
                this.Id = listId;
            }

            public Pvr.IChannelList3 List { get; set; }

            public int Cookie { get; set; }

            public int Id { get; set; }
        }

        /// <summary>
        /// Cached per tuner type for one rebuild. If the manager has no list for the type, one is
        /// created, imported and queried again. The id taken from index 1 serves as both the cookie
        /// and the list id, and that list is exported and emptied with RemoveAll so it is refilled
        /// from scratch. If no list exists even then, the cached entry has a null List and zero
        /// ids.
        /// </summary>
        private PvrChannelList __GetPvrChannelList(Pvr.IChannelManager4 pvrChannelManager, Pvr._TunerType tunerType)
        {
            if (!m_PvrChannelLists.ContainsKey(tunerType))
            {
                int cookie = 0;
                int listId = 0;
                Pvr.IChannelList3 pvrList = null;
                Pvr.IIdCollection pvrListIds = null;

                pvrChannelManager.QueryLists(tunerType, ref pvrListIds);
                if (pvrListIds.Count == 0)
                {
                    pvrChannelManager.Create(tunerType, out cookie, ref pvrList);
                    pvrChannelManager.Import(cookie, pvrList);

                    pvrChannelManager.QueryLists(tunerType, ref pvrListIds);
                }
                if (pvrListIds.Count != 0)
                {
                    listId = pvrListIds[1];
                    cookie = listId;
                    pvrChannelManager.ExportList(listId, ref pvrList);
                    pvrList.RemoveAll();
                }
                m_PvrChannelLists[tunerType] = new PvrChannelList(pvrList, cookie, listId);
            }
            return m_PvrChannelLists[tunerType];
        }

    }
}
