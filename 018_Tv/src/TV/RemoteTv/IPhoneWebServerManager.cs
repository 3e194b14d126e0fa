/*
 * Runs an embedded HTTP server that lets remote phone clients reach the TV application, and
 * manages its settings, remote user records and router port mappings. IPhoneWebServerManager loads
 * port, PIN, access flags and users from settings in Initialize. Its property setters route every
 * change through OnPropertyChanged, which restarts, starts or stops the server and refreshes
 * per-user PIN data. InternalInit builds the server with a fixed set of modules:
 * AuthenticationModule is added ahead of the content modules such as ResourceModule, and a
 * FileModule serving the document root is added last. Terminate stops the server and writes the
 * settings back, with the PIN stored encrypted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using HttpServer;
using HttpServer.HttpModules;
using HttpServer.Rules;
using HttpServer.Sessions;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.RemoteTv;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Remoting;

namespace WELTETIX.TV.RemoteTv
{
    #region class ResourceModule

    /// <summary>
    /// Serves resources selected by a numeric type query parameter; only channel logos are
    /// produced, read from a zip archive beside the assembly or, failing that, from an embedded
    /// placeholder image.
    /// </summary>
    internal class ResourceModule : BaseModule
    {
        #region constructor

        public ResourceModule(IIPhoneWebServerManager parent)
            : base(parent)
        {
            // Opens ChannelLogos.zip in the directory of the executing assembly; if that location
            // has no directory the archive stays null. The module is built inside InternalInit's
            // try block, so an exception here makes InternalInit return false.
            lock (this)
            {
                if (m_ChannelLogos != null)
                {
                    return;
                }

                Assembly entry = Assembly.GetExecutingAssembly();
                if (entry == null)
                {
                    return;
                }

                string path = Path.GetDirectoryName(entry.Location);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                path = Path.Combine(path, "ChannelLogos.zip");
                m_ChannelLogos = new ICSharpCode.SharpZipLib.Zip.ZipFile(path);
            }
        }

        #endregion

        #region overrides BaseModule

        protected override string UriPath
        {
            get { return TvUriPath.Resource; }
        }

        protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            // Unknown covers a missing, non-numeric or undefined type parameter; returning false
            // leaves the request unanswered by this module.
            TvResource tvResource = GetRequestedType(request);

            if (tvResource == TvResource.Unknown)
            {
                return false;
            }

            byte[] result = null;
            int resultSize = 0;
            string mime = MimeTypes.Text_HTML;

            // Only ChannelLogo fills result; any other defined resource type falls through with a
            // null buffer and size 0 to SendBuffer.
            switch (tvResource)
            {
                    #region TvResource.ChannelLogo

                case TvResource.ChannelLogo:
                    {
                        string id = GetChannelLogoName(request);
                        if (!string.IsNullOrEmpty(id))
                        {
                            result = GetChannelLogo(id, out resultSize);
                        }

                        // A missing name, an absent zip entry or an unusable entry all end here,
                        // so the client still gets the embedded placeholder image.
                        if (result == null)
                        {
                            id = "WELTETIX.TV.RemoteTv.emptyChannelLogo.png";
                            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(id);
                            if (stream != null)
                            {
                                result = GetChannelLogo(stream, out resultSize);
                                stream.Close();
                            }
                        }

                        if (result != null)
                        {
                            // The MIME type comes from the extension of whichever name supplied
                            // the bytes, so a ".png" entry or the placeholder resource yields the
                            // PNG type; with no bytes the text/HTML default stays.
                            mime = MimeTypeHelper.GetMimeTypeFromExtension(id);
                        }
                    }
                    break;

                    #endregion
            }

            // cache files for a day so the browser won't need to ask every time
            response.AddHeader("Cache-Control", "max-age=86400");
            return SendBuffer(request, response, result, resultSize, mime);
        }

        #endregion

        #region private

        /// <summary>
        /// Parses the type parameter as an integer and accepts it only when it is a defined
        /// TvResource value; for example "type=abc" or a number outside the enum gives Unknown.
        /// </summary>
        private TvResource GetRequestedType(IHttpRequest request)
        {
            TvResource result = TvResource.Unknown;

            if (request.QueryString[TvUriPath.ParamType].Value != null)
            {
                string value = request.QueryString[TvUriPath.ParamType].Value;
                int content;

                if (int.TryParse(value, out content))
                {
                    if (Enum.IsDefined(typeof (TvResource), content))
                    {
                        result = (TvResource)content;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the name parameter passed through ChannelHelper.ValidateChannelLogoZipId, or an
        /// empty string when no name was given.
        /// </summary>
        private string GetChannelLogoName(IHttpRequest request)
        {
            string name = string.Empty;

            if (request.QueryString[TvUriPath.ParamName].Value != null)
            {
                name = request.QueryString[TvUriPath.ParamName].Value;
            }

            if (string.IsNullOrEmpty(name))
            {
                int id = -1;

                if (request.QueryString[TvUriPath.ParamID].Value != null)
                {
                    string value = request.QueryString[TvUriPath.ParamID].Value;
                    int.TryParse(value, out id);
                }
            }

            // An empty name is returned as is, so OnProcess skips the zip lookup and goes straight
            // to the placeholder.
            return string.IsNullOrEmpty(name) ? name : ChannelHelper.ValidateChannelLogoZipId(name);
        }

        private byte[] GetChannelLogo(string name, out int logoSize)
        {
            logoSize = 0;
            // The archive object is shared by all requests this module handles, so lookup and
            // stream reading are serialized on it.
            lock (m_ChannelLogos)
            {
                // The second argument makes the entry lookup ignore case; a negative index means
                // no such entry and yields null, which triggers the placeholder.
                int entry = m_ChannelLogos.FindEntry(name, true);
                if (entry < 0)
                {
                    return null;
                }

                Stream stream = m_ChannelLogos.GetInputStream(entry);
                byte[] result = GetChannelLogo(stream, out logoSize);
                stream.Dispose();
                return result;
            }
        }

        /// <summary>
        /// Reads the logo with a single Read into a fixed 100 KB buffer and returns the whole
        /// buffer, so only the first logoSize bytes are meaningful and callers must pass that size
        /// on. A 5 KB image gives logoSize 5120 in a 102400-byte array.
        /// </summary>
        private byte[] GetChannelLogo(Stream stream, out int logoSize)
        {
            logoSize = 0;
            const int len1 = 100*1024;
            byte[] bytes = new byte[len1];
            if (stream.CanRead)
            {
                logoSize = stream.Read(bytes, 0, len1);
            }

            // Zero bytes read, an unreadable stream, or a read that fills the buffer exactly (an
            // image of 100 KB or more) all yield null.
            if (logoSize <= 0 || logoSize == len1)
            {
                return null;
            }

            return bytes;
        }

        #endregion

        #region fields

        private ICSharpCode.SharpZipLib.Zip.ZipFile m_ChannelLogos;

        #endregion
    }

    #endregion

    #region class IPhoneWebServerManager

    /// <summary>
    /// Owns the HTTP server's lifetime and configuration; other modules reach it through the
    /// IIPhoneWebServerManager and IRemoteTvServerHttp interfaces.
    /// </summary>
    public class IPhoneWebServerManager : IInitializable, IRemoteTvServerHttp, INotifyPropertyChanged,
        IIPhoneWebServerManager, ILifeTimeManagerClient
    {
        #region constants

        /// <summary>
        /// Identifier under which this component registers with the lifetime manager for suspend
        /// prevention and auto start.
        /// </summary>
        private const string c_IdIPhoneWebServerManager = "IPhoneWebServerManager";
        private const string c_UPnpNatDescription = "DistanTV mobile";
        private const string c_PinCode = "RemoteTvServerHttp.PinCode";
        private const string c_Port = "RemoteTvServerHttp.Port";
        private const string c_IsLanEnabled = "RemoteTvServerHttp.IsLanEnabled";
        private const string c_IsInternetEnabled = "RemoteTvServerHttp.IsInternetEnabled";
        /// <summary>
        /// Settings key for the encrypted PIN; on load it overrides the plain PinCode key, which
        /// Terminate always writes as 0.
        /// </summary>
        private const string c_Config = "RemoteTvServerHttp.Config";
        private const string c_IsPinRequiredOnce = "RemoteTvServerHttp.IsPinRequiredOnce";
        private const string c_Users = "RemoteTvServerHttp.Users";
        /// <summary>
        /// Assigned to the session store's ExpireTime when the store is created in InternalInit.
        /// </summary>
        private const int c_SessionTimeoutMinutes = 20;

        /// <summary>
        /// IV and key used by Encrypt and Decrypt; both must stay unchanged, or PINs already stored
        /// under c_Config can no longer be decrypted.
        /// </summary>
        private readonly byte[] c_Bytes1 = {1, 2, 3, 4, 5, 6, 7, 8};
        private readonly byte[] c_Bytes2 = {8, 7, 6, 5, 4, 3, 2, 9};

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region constructor

        public IPhoneWebServerManager(IConfiguration configuration)
        {
            m_Configuration = configuration;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            m_Configuration = null;
        }

        #endregion

        #region ILifeTimeManagerClient

        public void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args)
        {
            // Keeps the machine from shutting down for as long as the server is running.
            args.WantsToKeepAlive = IsRunning;
        }

        #endregion

        #region public - IRemoteTvServerHttp

        public bool IsLanAccessEnabled
        {
            set
            {
                // Setters only act on a real change; OnPropertyChanged then starts, restarts or
                // stops the server unless Initialize is loading settings.
                if (m_IsLanAccessEnabled != value)
                {
                    m_IsLanAccessEnabled = value;
                    OnPropertyChanged("IsLanAccessEnabled");
                }
            }
            get { return m_IsLanAccessEnabled; }
        }

        public bool IsInternetAccessEnabled
        {
            set
            {
                if (m_IsInternetAccessEnabled != value)
                {
                    m_IsInternetAccessEnabled = value;
                    OnPropertyChanged("IsInternetAccessEnabled");
                }
            }
            get { return m_IsInternetAccessEnabled; }
        }

        #endregion

        #region private - IRemoteTvServerHttp

        public bool IsRunning
        {
            get { return m_IsRunning; }
            // Besides raising the event, registers suspend prevention while running and
            // unregisters it when stopped.
            private set
            {
                if (m_IsRunning != value)
                {
                    m_IsRunning = value;

                    ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
                    if (lifeTimeManager != null)
                    {
                        if (m_IsRunning)
                        {
                            lifeTimeManager.PreventSuspendRegister(c_IdIPhoneWebServerManager);
                        }
                        else
                        {
                            lifeTimeManager.PreventSuspendUnregister(c_IdIPhoneWebServerManager);
                        }
                    }

                    OnPropertyChanged("IsRunning");
                }
            }
        }

        public int Port
        {
            set
            {
                // Accepted range is 1 to IPEndPoint.MaxPort; a changed value restarts a running
                // server on the new port.
                if (value < 1 || value > IPEndPoint.MaxPort)
                {
                    throw new ArgumentOutOfRangeException("PinCode [1;65535]");
                }

                if (m_Port != value)
                {
                    m_Port = value;
                    OnPropertyChanged("Port");
                }
            }
            get { return m_Port; }
        }

        public int Pin
        {
            set
            {
                // Accepted range is 0 to 9999. The change event uses the name "PinCode", which is
                // the case OnPropertyChanged matches to rehash the PIN for all users.
                if (value < 0 || value > 9999)
                {
                    throw new ArgumentOutOfRangeException("PinCode [0;9999]");
                }

                if (m_Pin != value)
                {
                    m_Pin = value;
                    OnPropertyChanged("PinCode");
                }
            }
            get { return m_Pin; }
        }

        public bool IsPinRequiredOnce
        {
            set
            {
                if (m_IsPinRequiredOnce != value)
                {
                    m_IsPinRequiredOnce = value;
                    OnPropertyChanged("IsPinRequiredOnce");
                }
            }
            get { return m_IsPinRequiredOnce; }
        }

        public RemoteUserCollection RemoteUsers
        {
            get { return m_RemoteUsers; }
        }

        /// <summary>
        /// New users start with both access flags off and default stream profiles; the display name
        /// counts existing users, so with two users it becomes "MyPhone(3)". Only users with this
        /// id receive the current PIN hash, and an id already in the collection is not rejected.
        /// </summary>
        public IRemoteUser CreateUser(string id, string language)
        {
            IRemoteUser result = new RemoteUser();

            result.Id = id;

            result.Data.Add("Language", language);
            result.Data.Add("EnabledLocal", false);
            result.Data.Add("EnabledInternet", false);

            result.Data.Add("AspectRatio", "16:9");
            result.Data.Add("ProfileLocal", "iPhone.H264(480x320_700kb).stream.ffpreset");
            result.Data.Add("ProfileInternet", "iPhone.H264(320x240_150kb).stream.ffpreset");

            string name = string.Format("{0}({1})", "MyPhone", m_RemoteUsers.Count + 1);
            result.Data.Add("DisplayName", name);

            m_RemoteUsers.Add(result);
            UpdatePin(id);
            return result;
        }

        public void Start()
        {
            // Starts only when at least one access mode is enabled; IsRunning becomes true only if
            // both steps succeed, and InternalStart is skipped when InternalInit fails.
            if (!IsRunning)
            {
                if (IsLanAccessEnabled || IsInternetAccessEnabled)
                {
                    IsRunning = InternalInit() && InternalStart();
                }
            }
        }

        public void Stop()
        {
            // Stops listening first, then drops the server objects, so a later Start rebuilds them
            // from scratch.
            if (IsRunning)
            {
                InternalStop();
                InternalTerminate();
                IsRunning = false;
            }
        }

        #endregion

        #region private - properties

        public IConfiguration Configuration
        {
            get { return m_Configuration; }
        }

        public IInitializationData Config
        {
            get { return m_Config; }
        }

        public HttpServer.HttpServer Server
        {
            get { return m_Server; }
        }

        public MemorySessionStore SessionStore
        {
            get { return m_SessionStore; }
        }

        public string DocumentRoot
        {
            get { return m_DocumentRoot; }
        }

        private UPnpNat UPnpNat
        {
            // Created on first use, so UPnP discovery only happens when a mapping is queried or
            // changed.
            get
            {
                if (m_UPnpNat == null)
                {
                    m_UPnpNat = new UPnpNat();
                }

                return m_UPnpNat;
            }
        }

        #endregion

        #region IInitializable

        /// <summary>
        /// m_IsInit suppresses the side effects in OnPropertyChanged while stored values are
        /// applied, so loading does not start or restart the server repeatedly. Any exception
        /// during loading is swallowed, leaving the remaining fields at their defaults (LAN on, PIN
        /// 3333, port 80).
        /// </summary>
        public void Initialize(IInitializationData config)
        {
            m_Config = config;
            ISettings settings = m_Config.Settings;
            if (settings != null)
            {
                m_IsInit = true;
                try
                {
                    m_RemoteUsers = settings.Get(c_Users, (object)null) as RemoteUserCollection;

                    Pin = settings.Get(c_PinCode, 0);
                    Port = settings.Get(c_Port, 80);
                    IsLanAccessEnabled = settings.Get(c_IsLanEnabled, false);
                    IsInternetAccessEnabled = settings.Get(c_IsInternetEnabled, false);
                    IsPinRequiredOnce = settings.Get(c_IsPinRequiredOnce, false);

                    // The decrypted value replaces the plain PIN; for example bytes that decrypt
                    // to "1234" set Pin to 1234, while a value outside 0 to 9999 throws in the
                    // setter and is swallowed by the catch below.
                    byte[] bytes = settings.Get(c_Config, (byte[])null) as byte[];
                    if (bytes != null)
                    {
                        int pin;
                        if (int.TryParse(Decrypt(bytes), out pin))
                        {
                            Pin = pin;
                        }
                    }
                }
                catch
                {
                }
                m_IsInit = false;
            }

            // make sure there is an container
            if (m_RemoteUsers == null)
            {
                m_RemoteUsers = new RemoteUserCollection();
            }

            // Stale users are removed before the PIN hash and ask-once flags are written, so only
            // kept users receive them.
            RemoveObsoleteUser();

            // The PIN setter ran with side effects suppressed, so the hash for every user is
            // written here explicitly.
            UpdatePin(null);
            UpdatePinAsk();

            m_DocumentRoot = Path.Combine(m_Config.AppSettingsFolder, "DocRoot");

            PublicInterface.Register<IRemoteTvServerHttp>(this);

            ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
            if (lifeTimeManager != null)
            {
                lifeTimeManager.RegisterClient(this);
            }

            // Starts immediately when the loaded settings enable LAN or internet access.
            Start();
        }

        public void Terminate(IInitializationData config)
        {
            // The server is stopped before settings are saved, so NAT mappings and sessions are
            // already gone.
            Stop();

            ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
            if (lifeTimeManager != null)
            {
                lifeTimeManager.UnregisterClient(this);
            }

            PublicInterface.Unregister<IRemoteTvServerHttp>();

            ISettings settings = config.Settings;
            if (settings != null)
            {
                // Derived values (PIN hash and ask-once flags) are stripped before users are
                // saved; Initialize rebuilds them from the current PIN and settings.
                CleanupUserData();
                settings.Set(c_Users, m_RemoteUsers, SettingsType.MachineSpecific);

                settings.Set(c_PinCode, 0, SettingsType.MachineSpecific);
                settings.Set(c_Port, Port, SettingsType.MachineSpecific);
                settings.Set(c_IsLanEnabled, IsLanAccessEnabled, SettingsType.MachineSpecific);
                settings.Set(c_IsInternetEnabled, IsInternetAccessEnabled, SettingsType.MachineSpecific);
                settings.Set(c_IsPinRequiredOnce, IsPinRequiredOnce, SettingsType.MachineSpecific);
                // The PIN is persisted only in encrypted form; the plain key above is always
                // written as 0.
                settings.Set(c_Config, Encrypt(Pin.ToString()), SettingsType.MachineSpecific);
            }

            m_Config = null;
        }

        #endregion

        #region private

        /// <summary>
        /// Each server object is created only if its field is null, so a call after
        /// InternalTerminate rebuilds everything while a repeated call reuses the existing ones.
        /// Any exception is logged and reported as false.
        /// </summary>
        private bool InternalInit()
        {
            try
            {
                CreateDocumentRootStructure(m_DocumentRoot);

                if (m_SessionStore == null)
                {
                    m_SessionStore = new MemorySessionStore();
                    m_SessionStore.ExpireTime = c_SessionTimeoutMinutes;
                }

                if (m_AspHostProvider == null)
                {
                    // The first character of TvUriPath.Path is dropped so that a leading slash
                    // does not make Path.Combine discard the document root.
                    m_AspHostProvider = new AspHostProvider(TvUriPath.Path,
                        Path.Combine(m_DocumentRoot, TvUriPath.Path.Substring(1)));
                }

                if (m_Server == null)
                {
                    m_Server = new HttpServer.HttpServer(m_SessionStore);
                    // A request for "/" is redirected to index.html; the authentication module
                    // follows, ahead of every content module.
                    m_Server.Add(new RedirectRule("/", "index.html"));
                    m_Server.Add(new AuthenticationModule(this));
                    m_Server.Add(new BaseModuleASP(this, m_AspHostProvider));
                    m_Server.Add(new ChannelModule(this));
                    m_Server.Add(new ResourceModule(this));
                    m_Server.Add(new PreviewModule(this));
                    m_Server.Add(new StreamModule(this));

                    // Added last; it serves static files from the document root, with HLS playlist
                    // and segment types added to the default MIME table.
                    FileModule file = new FileModule("/", m_DocumentRoot);
                    file.AddDefaultMimeTypes();
                    file.MimeTypes.Add("m3u8", MimeTypes.Playlist_M3U8);
                    file.MimeTypes.Add("ts", MimeTypes.Video_TS);

                    // 24*3600 is 86400 seconds, so stylesheets, scripts and images are cached for
                    // one day.
                    file.CacheMaxAge.Add("css", 24*3600);
                    file.CacheMaxAge.Add("gif", 24*3600);
                    file.CacheMaxAge.Add("ico", 24*3600);
                    file.CacheMaxAge.Add("js", 24*3600);
                    file.CacheMaxAge.Add("png", 24*3600);
                    m_Server.Add(file);
                }
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex.ToString());
                return false;
            }
            return true;
        }

        private void InternalTerminate()
        {
            // the ASP stuff is aware of it's own temp data
            if (m_AspHostProvider != null)
            {
                m_AspHostProvider.Dispose();
                m_AspHostProvider = null;
            }

            if (m_Server != null)
            {
                m_Server = null;
            }

            if (m_SessionStore != null)
            {
                m_SessionStore = null;
            }
        }

        private bool InternalStart()
        {
            try
            {
                if (m_Server != null)
                {
                    // Listens on all local interfaces at the configured port.
                    m_Server.Start(IPAddress.Any, Port);
                }

                // Router port forwarding is only requested when internet access is on and the
                // router answers UPnP.
                if (IsInternetAccessEnabled && UPnpNat.HasUPnpNatSupport)
                {
                    // Mappings left from an earlier run with this machine's description are
                    // removed first so they are not duplicated.
                    ClearUPnpNat();

                    string description = UPnpNatDescription;

                    List<string> addresses = new List<string>();
                    IPHelper.LANAddresses(addresses, null, false);

                    // One mapping per LAN address, external port equal to internal port. A failure
                    // for one address is logged and the loop goes on, and m_ActiveNatPort is set
                    // if any address succeeded.
                    foreach (string ip in addresses)
                    {
                        try
                        {
                            UPnpNat.Add("TCP", Port, Port, ip, true, description);
                            m_ActiveNatPort = Port;
                        }
                        catch (Exception ex)
                        {
                            PTrace.DERR(ex.ToString());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                PTrace.DERR(ex.ToString());
                return false;
            }
        }

        private void InternalStop()
        {
            // Removing every session forces each client through authentication again after a
            // restart.
            if (m_SessionStore != null)
            {
                string[] sessions = m_SessionStore.GetIDs();
                foreach (string session in sessions)
                {
                    m_SessionStore.Remove(session);
                }
            }

            // Only the mapping recorded by InternalStart is removed; zero means none was made.
            if (UPnpNat.HasUPnpNatSupport && m_ActiveNatPort > 0)
            {
                try
                {
                    UPnpNat.Remove("TCP", m_ActiveNatPort);
                }
                catch (Exception ex)
                {
                    PTrace.DERR(ex.ToString());
                }
            }

            if (m_Server != null)
            {
                m_Server.Stop();
            }

            m_ActiveNatPort = 0;
        }

        /// <summary>
        /// Rebuilds and restarts the server only when it is already running, so a port or access
        /// change takes effect. The results of InternalInit and InternalStart are not checked and
        /// IsRunning stays as it is.
        /// </summary>
        private void Restart()
        {
            if (IsRunning)
            {
                InternalStop();
                InternalTerminate();
                InternalInit();
                InternalStart();
            }
        }

        // mainly to store passwords etc. somewhat safe
        private byte[] Encrypt(string text)
        {
            // Writes the text plus a line break through a DES CryptoStream keyed with the fixed
            // fields. Decrypt reads one line back, so the pair round-trips any single-line string,
            // for example "1234".
            DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
            desCryptoServiceProvider.IV = c_Bytes1;
            desCryptoServiceProvider.Key = c_Bytes2;

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateEncryptor(),
                CryptoStreamMode.Write);

            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.WriteLine(text);
            writer.Close();

            cryptoStream.Close();
            byte[] result = memoryStream.ToArray();
            memoryStream.Close();
            return result;
        }

        private string Decrypt(byte[] cypherText)
        {
            // Must use the same IV and key as Encrypt; ReadLine strips the line break Encrypt
            // appended.
            DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
            desCryptoServiceProvider.IV = c_Bytes1;
            desCryptoServiceProvider.Key = c_Bytes2;

            MemoryStream memoryStream = new MemoryStream(cypherText);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateDecryptor(),
                CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cryptoStream);
            string result = reader.ReadLine();
            reader.Close();
            cryptoStream.Close();
            memoryStream.Close();
            return result;
        }

        /// <summary>
        /// Ensures the document root exists and that its temp folder exists and is emptied on every
        /// server init. Errors are swallowed, so a missing folder only shows up later when files
        /// are served.
        /// </summary>
        public void CreateDocumentRootStructure(string docRoot)
        {
            try
            {
                if (!Directory.Exists(docRoot))
                {
                    Directory.CreateDirectory(docRoot);
                }

                // Plain concatenation, so TvUriPath.Temp must begin with a path separator to land
                // inside the root.
                string tempDir = docRoot + TvUriPath.Temp;
                FileHelper.EmptyDirectoryDeep(tempDir);
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Side effects are skipped while Initialize loads settings, but the event itself is still
        /// raised.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (!m_IsInit)
            {
                ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();

                switch (propertyName)
                {
                    case "PinCode":
                        UpdatePin(null);
                        break;

                    case "IsPinRequiredOnce":
                        UpdatePinAsk();
                        break;

                    // A port change needs a new listener and NAT mapping, so a running server is
                    // restarted.
                    case "Port":
                        Restart();
                        break;

                    case "IsLanAccessEnabled":
                    case "IsInternetAccessEnabled":
                        // Enabling either mode registers auto start and starts or restarts the
                        // server; disabling both unregisters auto start and stops it.
                        if (IsLanAccessEnabled || IsInternetAccessEnabled)
                        {
                            if (lifeTimeManager != null)
                            {
                                lifeTimeManager.AutoStartRegister(c_IdIPhoneWebServerManager);
                            }

                            if (IsRunning)
                            {
                                Restart();
                            }
                            else
                            {
                                Start();
                            }
                        }
                        else
                        {
                            if (lifeTimeManager != null)
                            {
                                lifeTimeManager.AutoStartUnregister(c_IdIPhoneWebServerManager);
                            }

                            Stop();
                        }
                        break;
                }
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Removes users whose last successful login is more than one month old; users without a
        /// LastLogin entry are kept. The loop runs backwards so RemoveAt does not shift entries not
        /// yet visited.
        /// </summary>
        private void RemoveObsoleteUser()
        {
            DateTime lastLoginOk = DateTime.Now.AddMonths(-1);
            for (int i = m_RemoteUsers.Count - 1; i >= 0; i--)
            {
                RemoteUser user = m_RemoteUsers[i] as RemoteUser;
                if (user.Data.ContainsKey("LastLogin"))
                {
                    DateTime lastLogin = (DateTime)user.Data["LastLogin"];
                    if (lastLogin < lastLoginOk)
                    {
                        m_RemoteUsers.RemoveAt(i);
                    }
                }
            }
        }

        private void UpdatePin(string userId)
        {
            // The PIN is padded to four digits before hashing, so Pin 42 is hashed as "0042"; a
            // null userId updates every user.
            string pin = Pin.ToString("D4");
            string pinHash = StringHelper.GetMD5Hash(pin);

            foreach (RemoteUser user in m_RemoteUsers)
            {
                if (userId == null || user.Id == userId)
                {
                    user.Data["PinCode"] = pinHash;
                }
            }
        }

        private void UpdatePinAsk()
        {
            // When the PIN is not required only once, every user's enabled flags are reset to
            // false; either way the ask-once flags then mirror the enabled flags.
            bool resetLocal = !IsPinRequiredOnce;
            bool resetInternet = !IsPinRequiredOnce;
            foreach (RemoteUser user in m_RemoteUsers)
            {
                if (user.Data.ContainsKey("EnabledLocal"))
                {
                    if (resetLocal)
                    {
                        user.Data["EnabledLocal"] = false;
                    }

                    user.Data["PinAskOnceLocal"] = user.Data["EnabledLocal"];
                }

                if (user.Data.ContainsKey("EnabledInternet"))
                {
                    if (resetInternet)
                    {
                        user.Data["EnabledInternet"] = false;
                    }

                    user.Data["PinAskOnceInternet"] = user.Data["EnabledInternet"];
                }
            }
        }

        /// <summary>
        /// Removes only keys that UpdatePin and UpdatePinAsk regenerate, so other user data
        /// survives saving.
        /// </summary>
        private void CleanupUserData()
        {
            foreach (RemoteUser user in m_RemoteUsers)
            {
                if (user.Data.ContainsKey("PinCode"))
                {
                    user.Data.Remove("PinCode");
                }

                if (user.Data.ContainsKey("PinAskOnceLocal"))
                {
                    user.Data.Remove("PinAskOnceLocal");
                }

                if (user.Data.ContainsKey("PinAskOnceInternet"))
                {
                    user.Data.Remove("PinAskOnceInternet");
                }
            }
        }

        private string UPnpNatDescription
        {
            get
            {
                // The host name is appended so that ClearUPnpNat only matches mappings this
                // machine created.
                string hostName = Dns.GetHostName();
                return hostName == null
                    ? c_UPnpNatDescription
                    : string.Format("{0}@{1}", c_UPnpNatDescription, hostName);
            }
        }

        /// <summary>
        /// Removes every router mapping whose description matches exactly; a failure on one mapping
        /// is logged and the rest are still tried.
        /// </summary>
        private void ClearUPnpNat()
        {
            string description = UPnpNatDescription;
            if (UPnpNat.HasUPnpNatSupport)
            {
                foreach (PortMappingInfo info in UPnpNat.PortMappings)
                {
                    if (info.Description == description)
                    {
                        try
                        {
                            UPnpNat.Remove(info.Protocol, info.ExternalPort);
                        }
                        catch (Exception ex)
                        {
                            PTrace.DERR(ex.ToString());
                        }
                    }
                }
            }
        }

        #endregion

        #region fields - public IIPhoneWebServerManager

        private IConfiguration m_Configuration;
        private IInitializationData m_Config;
        private bool m_IsInternetAccessEnabled;
        /// <summary>
        /// Field defaults stay in effect when no settings are available: LAN access on, PIN 3333,
        /// port 80.
        /// </summary>
        private bool m_IsLanAccessEnabled = true;
        private bool m_IsPinRequiredOnce;
        private int m_Pin = 3333;
        private int m_Port = 80;

        #endregion

        #region fields private

        private bool m_IsRunning;
        /// <summary>
        /// True only while Initialize applies stored settings; OnPropertyChanged checks it to skip
        /// side effects.
        /// </summary>
        private bool m_IsInit;
        private UPnpNat m_UPnpNat;
        /// <summary>
        /// Port of the router mapping created by InternalStart; 0 means no mapping is active.
        /// </summary>
        private int m_ActiveNatPort;
        private RemoteUserCollection m_RemoteUsers;
        private string m_DocumentRoot;
        private HttpServer.HttpServer m_Server;
        private MemorySessionStore m_SessionStore;
        private AspHostProvider m_AspHostProvider;

        #endregion
    }

    #endregion

    #region class AuthenticationModule

    /// <summary>
    /// Decides per request whether a remote client may proceed, must log in first, or is refused.
    /// </summary>
    internal class AuthenticationModule : BaseModule
    {
        #region constructor

        public AuthenticationModule(IIPhoneWebServerManager parent)
            : base(parent)
        {
            // there is not much use to add these, but I don't want to workaround 
            // path issues in the redirect itself
            m_AllowedUris.Add(TvUriPath.Login, true);
            // Entries are path prefixes that stay reachable before login, so the login page can
            // load its theme files and icon.
            m_AllowedUris.Add(TvUriPath.Themes, true);
            m_AllowedUris.Add("/apple-touch-icon", true);
        }

        #endregion

        #region overrides BaseModule

        public override bool CanHandle(Uri uri, IHttpSession session)
        {
            // clients are happy without a 404 localization requires different handling, see OnProcess()
            return true;
        }

        /// <summary>
        /// Localhost always passes; a session already verified for the same address passes.
        /// Otherwise the access flag for the client's address class decides between a redirect to
        /// login and a 401. Returning false lets the request continue to the later modules.
        /// </summary>
        protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            string ip = request.Headers["remote_addr"];

            if (IPHelper.IsLocalhost(ip))
            {
                // no restrictions to local access
                return false;
            }

            // user needs to decide upon valid access in the UI (either setup or login UI) 
            string verified = session[TvSessionParam.Authentication] as string;
            // The session stores the address it was verified from, so the same session seen from
            // another address must log in again.
            if (!string.IsNullOrEmpty(verified) && verified == ip)
            {
                return false;
            }

            // checks against global settings
            IRemoteTvServerHttp parent = Parent as IRemoteTvServerHttp;
            bool allowed = IPHelper.IsPrivateIp(ip) ? parent.IsLanAccessEnabled : parent.IsInternetAccessEnabled;
            if (allowed)
            {
                if (IsAllowed(request.Uri.AbsolutePath))
                {
                    // required resources
                    return false;
                }

                // force UI
                string originalRequest = string.Format("?{0}={1}", TvUriPath.ParamOriginalRequest,
                    Uri.EscapeDataString(request.UriPath));
                response.Redirect(TvUriPath.Login + originalRequest);
                return true;
            }

            // disallow devices (server or router) that allow access because they 
            // ignore the subnet (client supports 169.254.0.0/16 as private address)
            response.Status = HttpStatusCode.Unauthorized;
            return true;
        }

        #endregion

        #region private

        /// <summary>
        /// Case-insensitive prefix match, so "/Apple-Touch-Icon-120.png" matches
        /// "/apple-touch-icon".
        /// </summary>
        private bool IsAllowed(string requestPath)
        {
            foreach (string uri in m_AllowedUris.Keys)
            {
                if (requestPath.StartsWith(uri, true, CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region fields

        /// <summary>
        /// Only the keys are used, as allowed path prefixes.
        /// </summary>
        private Dictionary<string, bool> m_AllowedUris = new Dictionary<string, bool>();

        #endregion
    }

    #endregion
}
