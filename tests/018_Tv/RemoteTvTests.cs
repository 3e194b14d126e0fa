/*
 * Runs the remote TV HTTP server inside the test process through RemoteTvManager and sends it real
 * HTTP requests. The constructor picks a free loopback port and writes it, with LAN and internet
 * access on, into in-memory settings. Serve initializes the manager on those settings, fetches the
 * server from PublicInterface, runs one check and always terminates. Get and the login test's send
 * return error responses instead of throwing, so codes such as 302 and 404 can be asserted.
 * Settings persist across two Serve calls in one test, which checks that the PIN is saved. The
 * nested Service class answers the pages' IPC remoting calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using WELTETIX.TV.Remoting;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.RemoteTv;
using Xunit;

namespace Tests.RemoteTv
{
    [Collection("Tuner")]
    public class RemoteTvTests
    {
        // the build puts DocRoot and ChannelLogos.zip beside the tests
        internal static InitData Init() { string dir = AppDomain.CurrentDomain.BaseDirectory; return new InitData { Settings = new MemorySettings(), AppSettingsFolder = dir, UserSettingsFolder = dir }; }

        /// <summary>
        /// xunit creates the class once per test, so each test gets fresh settings and its own
        /// port.
        /// </summary>
        readonly InitData m_Init = Init();
        readonly int m_Port;

        public RemoteTvTests()
        {
            // Binding port 0 lets the system choose a free loopback port; the listener stops at
            // once so the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // RemoteTvManager reads the server's port and access switches from these keys when it
            // initializes.
            m_Init.Settings.Set("RemoteTvServerHttp.Port", m_Port, SettingsType.MachineSpecific);
            m_Init.Settings.Set("RemoteTvServerHttp.IsLanEnabled", true, SettingsType.MachineSpecific);
            m_Init.Settings.Set("RemoteTvServerHttp.IsInternetEnabled", true, SettingsType.MachineSpecific);
        }

        HttpWebResponse Get(string host, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}{2}", host, m_Port, path));
            // Redirects are not followed, so a 302 and its Location header can be checked.
            request.AllowAutoRedirect = false;
            // GetResponse throws WebException on error statuses; when the exception carries a
            // response, that response is returned, and failures without one still throw.
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { return (HttpWebResponse)ex.Response; }
        }

        static byte[] Body(HttpWebResponse response)
        {
            // Disposes the response after reading it, so callers need not close it.
            using (response)
            using (var s = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(s);
                return s.ToArray();
            }
        }

        void Serve(Action<IRemoteTvServerHttp> test)
        {
            var manager = new RemoteTvManager(null);
            manager.Initialize(m_Init);
            try
            {
                // The server is reached through PublicInterface after Initialize, not through the
                // manager.
                IRemoteTvServerHttp http = PublicInterface.Get<IRemoteTvServerHttp>();
                Assert.True(http.IsRunning);
                test(http);
            }
            finally
            {
                // Terminate sits in finally, so the server stops even when an assertion fails and
                // the next test can bind its own port.
                manager.Terminate(m_Init);
            }
        }

        [Fact]
        public void RequestFromAnotherHostGoesToTheLogin()
        {
            var addresses = new List<string>();
            // Uses the machine's first LAN address, so the request does not come from loopback.
            IPHelper.LANAddresses(addresses, null, false);
            Serve(http =>
            {
                // A page request from another host with no session is redirected to the login,
                // with the requested path URL-encoded in the request parameter.
                HttpWebResponse response = Get(addresses[0], "/iTVCenter/LiveTV.aspx");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.StartsWith("/iTVCenter/Login.aspx?request=%2FiTVCenter%2FLiveTV.aspx", response.Headers["Location"]);
                response.Close();
            });
        }

        [Fact]
        public void DocumentRootFileIsServed()
        {
            Serve(http =>
            {
                // The root redirects, while index.html is served from DocRoot as text/html.
                HttpWebResponse root = Get("127.0.0.1", "/");
                Assert.Equal(HttpStatusCode.Found, root.StatusCode);
                root.Close();
                HttpWebResponse index = Get("127.0.0.1", "/index.html");
                Assert.Equal("text/html", index.ContentType);
                Assert.Contains("/iTVCenter/LiveTV.aspx", System.Text.Encoding.UTF8.GetString(Body(index)));
                // A path that climbs above the document root gets 404 instead of a file beside it.
                Assert.Equal(HttpStatusCode.NotFound, Get("127.0.0.1", "/../Tests.dll").StatusCode);
            });
        }

        [Fact]
        public void ChannelLogoComesFromTheZip()
        {
            Serve(http =>
            {
                // type=1 asks for a channel logo; the escaped name "Das Erste (HD)" must resolve
                // to Das_Erste.png in the zip, byte for byte equal to the file under
                // 018_Tv/ChannelLogos relative to the output folder.
                HttpWebResponse logo = Get("127.0.0.1", "/iTVCenter/Resource?type=1&name=" + Uri.EscapeDataString("Das Erste (HD)"));
                Assert.Equal("image/png", logo.ContentType);
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_Init.AppSettingsFolder, "../../../018_Tv/ChannelLogos/Das_Erste.png")), Body(logo));
                // no logo of that name: the empty one
                Assert.Equal("image/png", Get("127.0.0.1", "/iTVCenter/Resource?type=1&name=Nowhere").ContentType);
            });
        }

        [Fact]
        public void UserIsSavedWithThePin()
        {
            Serve(http =>
            {
                // The PIN and user are set inside Serve, and Terminate then writes them to the
                // settings.
                http.Pin = 1234;
                http.CreateUser("phone1", "de");
            });
            var settings = (MemorySettings)m_Init.Settings;
            // The server's config is stored as a byte array under this key.
            Assert.IsType<byte[]>(settings.Values["RemoteTvServerHttp.Config"]);
            settings.Values["RemoteTvServerHttp.PinCode"] = 0; // the PIN comes back from the encrypted copy
            Serve(http =>
            {
                Assert.Equal(1234, http.Pin);
                // The user's PinCode entry holds the MD5 hash of the PIN's decimal text, not the
                // PIN itself.
                Assert.Equal(StringHelper.GetMD5Hash("1234"), http.RemoteUsers.GetRemoteUserFromId("phone1").Data["PinCode"]);
            });
        }

        // TVCenter's remoting Service as the pages reach it (017 Service's user calls), on its IPC port
        class Service : MarshalByRefObject, IService
        {
            static Service()
            {
                // Runs once per AppDomain before Listen's first use, registering the class as a
                // singleton under the service name so the channel opened by Listen can serve it.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(Service), ServiceHelper.ServiceName, WellKnownObjectMode.Singleton);
            }
            // The IPC name is fixed and one per machine: a test run in another worktree may hold it for a moment.
            public static IChannel Listen()
            {
                // Retries every 200 ms, and the filter lets the exception through once i reaches
                // 300, so Listen gives up after 301 tries, about a minute.
                for (int i = 0; ; i++)
                    try
                    {
                        // TypeFilterLevel.Full sets the binary formatter to the Full filter level
                        // for calls arriving on this channel.
                        var server = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                        var channel = new IpcChannel(new Hashtable { { "portName", ServiceHelper.ChannelName } }, new BinaryClientFormatterSinkProvider(), server);
                        ChannelServices.RegisterChannel(channel, false);
                        return channel;
                    }
                    catch (Exception) when (i < 300) { System.Threading.Thread.Sleep(200); }
            }
            /// <summary>
            /// Returning null gives the singleton an unlimited lease, so remoting does not
            /// disconnect it during a test.
            /// </summary>
            public override object InitializeLifetimeService() { return null; }
            /// <summary>
            /// Looks the user up on the running server and creates it with English when missing, so
            /// the data calls never get null.
            /// </summary>
            IRemoteUser User(string id)
            {
                var http = PublicInterface.Get<IRemoteTvServerHttp>();
                return http.RemoteUsers.GetRemoteUserFromId(id) ?? http.CreateUser(id, "en");
            }
            /// <summary>
            /// Returns null for a key missing from the user's data.
            /// </summary>
            public object GetRemoteUserData(string id, string key) { object v; return User(id).Data.TryGetValue(key, out v) ? v : null; }
            public void SetRemoteUserData(string id, string key, object value) { User(id).Data[key] = value; }
            public void Initialize() { }
            public void Terminate() { }
            /// <summary>
            /// The members from here on return empty lists, null or DateTime.MinValue, or do
            /// nothing; only the user data calls and the version string return real values.
            /// </summary>
            public IList<IRemoteChannelList> GetTvChannelLists() { return new List<IRemoteChannelList>(); }
            public IList<IRemoteChannel> GetChannels() { return null; }
            public IList<IRemoteChannel> GetChannels(int id) { return null; }
            public IList<IRemoteDeviceChannel> GetDeviceChannels(int channelId) { return null; }
            public event EventHandler ChannelsChanged, EpgEntriesChanged, RecordingTasksChanged;
            public void ShowChannel(int channelId) { }
            public void GetEpgRange(out DateTime start, out DateTime end) { start = end = DateTime.MinValue; }
            public void GetEpgRange(int channelId, out DateTime start, out DateTime end) { start = end = DateTime.MinValue; }
            public IList<IRemoteEpgEntry> GetEpgEntries(int channelId, DateTime start, DateTime end) { return null; }
            public IRemoteEpgEntry GetEpgEntry(long id) { return null; }
            public IRemoteRecordingTask CreateRecordingTask() { return null; }
            public IRemoteEditInfo AddRecordingTask(IRemoteRecordingTask task, EditOptions options) { return null; }
            public IRemoteEditInfo UpdateRecordingTask(IRemoteRecordingTask task, EditOptions options) { return null; }
            public void RemoveRecordingTask(long taskId) { }
            public IList<IRemoteRecordingTask> GetRecordingTasks(TaskState state, DateTime start, DateTime end) { return null; }
            public IList<IRemoteUser> GetRemoteUsers() { return null; }
            public string GetApplicationVersionString() { return "1.0"; }
        }

        [Fact]
        public void PinLoginLetsTheClientIn()
        {
            // The IPC service must be listening before Serve so the login pages can reach user
            // data.
            IChannel channel = Service.Listen();
            var addresses = new List<string>();
            IPHelper.LANAddresses(addresses, null, false);
            var cookies = new CookieContainer();
            // Like Get but on the first LAN address; it shares whichever container cookies holds
            // at call time, so each client keeps its session, and it POSTs form as URL-encoded
            // ASCII when form is not null.
            Func<string, string, HttpWebResponse> send = (path, form) =>
            {
                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}{2}", addresses[0], m_Port, path));
                request.AllowAutoRedirect = false;
                request.CookieContainer = cookies;
                request.Timeout = 60000;
                if (form != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(form);
                    request.ContentLength = bytes.Length;
                    using (Stream w = request.GetRequestStream()) w.Write(bytes, 0, bytes.Length);
                }
                try { return (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response != null) { return (HttpWebResponse)ex.Response; }
            };
            // Adds a German Login.Description to the translation table for this test, and the
            // finally block writes the English text back even when the test fails.
            string table = Path.Combine(m_Init.AppSettingsFolder, "DocRoot/iTVCenter/Translation/iTVCenter.xml"), english = File.ReadAllText(table);
            File.WriteAllText(table, english.Replace("</Translation>", "<Language Culture=\"de\"><String Key=\"Login.Description\">Bitte die PIN eingeben.</String></Language></Translation>"));
            try { Serve(http =>
            {
                http.Pin = 1234;
                // The first request starts a session and is redirected to the login.
                using (HttpWebResponse first = send("/index.html", null)) Assert.Equal(HttpStatusCode.Found, first.StatusCode);
                string html = System.Text.Encoding.UTF8.GetString(Body(send("/iTVCenter/Login.aspx?request=%2Findex.html", null)));
                // The login form's __VIEWSTATE is taken with a regex and must be posted back with
                // each PIN.
                string state = "__VIEWSTATE=" + Uri.EscapeDataString(System.Text.RegularExpressions.Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value);
                // a second client, whose user reads German, starts its session meanwhile
                CookieContainer firstClient = cookies; cookies = new CookieContainer();
                send("/index.html", null).Close();
                // The second client's __tiny_sessid cookie value becomes a user id with language
                // de, so that client's login page shows the German description.
                http.CreateUser(cookies.GetCookies(new Uri(string.Format("http://{0}:{1}/", addresses[0], m_Port)))["__tiny_sessid"].Value, "de");
                Assert.Contains("Bitte die PIN", System.Text.Encoding.UTF8.GetString(Body(send("/iTVCenter/Login.aspx", null))));
                // Back on the first client's cookies, its page stays English, and the wrong PIN
                // 1111 yields an error message.
                cookies = firstClient;
                html = System.Text.Encoding.UTF8.GetString(Body(send("/iTVCenter/Login.aspx?request=%2Findex.html", state + "&inputpin=1111")));
                Assert.Contains("The PIN is not correct", html);
                Assert.Contains("Please enter the PIN", html);
                // The right PIN redirects to the path given in request.
                HttpWebResponse ok = send("/iTVCenter/Login.aspx?request=%2Findex.html", state + "&inputpin=1234");
                Assert.Equal(HttpStatusCode.Found, ok.StatusCode);
                Assert.Equal("/index.html", ok.Headers["Location"]);
                ok.Close();
                // With the session logged in, index.html now returns 200 instead of a redirect.
                using (HttpWebResponse index = send("/index.html", null)) Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            }); }
            finally { File.WriteAllText(table, english); }
            // Unregistering frees the machine-wide IPC port name for the next run.
            ChannelServices.UnregisterChannel(channel);
        }
    }
}
