/*
 * Each test builds a private install root holding a copy of StrmServer.exe and an ini that sets
 * HTTP port 8000. Install then points TVCENTER_INSTALLDIR at that root, and Dispose restores the
 * earlier value and deletes the root. The first test starts the streaming server and follows it
 * across a port change to a stop. The second checks the channel-list XML written under the
 * server's DocRoot and the channel ids it holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Interop.TaldeVel;
using Tests.Assistant;
using Tests.Configuration;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.DistanTv;
using Xunit;

namespace Tests.DistanTv
{
    // Each test installs the server stand-in into an install root of its own (TVCENTER_INSTALLDIR, which InstallPath reads).
    [Collection("Tuner")]
    public class DistanTvManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root.
        /// </summary>
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "tvc-distantv-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore it; null restores the variable's absence, because setting
        /// null removes an environment variable.
        /// </summary>
        readonly string m_OldRoot = Environment.GetEnvironmentVariable("TVCENTER_INSTALLDIR");
        string DocRoot { get { return Path.Combine(m_Root, "StreamingServer", "DocRoot"); } }

        public DistanTvManagerTests()
        {
            Directory.CreateDirectory(DocRoot);
            string server = Path.Combine(m_Root, "StreamingServer");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingServer", "StrmServer.exe"), Path.Combine(server, "StrmServer.exe"));
            // Port 8000 is the value the first test expects ServerPort to read before it changes
            // it.
            File.WriteAllText(Path.Combine(server, "StrmServer.ini"), "[HTTPD]\r\nPort=8000\r\n");
        }

        void Install() { Environment.SetEnvironmentVariable("TVCENTER_INSTALLDIR", m_Root); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TVCENTER_INSTALLDIR", m_OldRoot);
            // An IOException while deleting is ignored so that cleanup never fails a test.
            try { Directory.Delete(m_Root, true); } catch (IOException) { }
        }

        // The file's text as the server on port serves it, waiting up to 10 s for the server; null when nothing answers.
        static string Fetch(int port, string file, int tries = 50)
        {
            // The sleep runs after each failed attempt. The default of 50 tries × 200 ms gives
            // about 10 s. With tries = 1 there is one attempt, then 200 ms, then null.
            for (int i = 0; i < tries; i++, Thread.Sleep(200))
                try { return new WebClient().DownloadString("http://127.0.0.1:" + port + "/" + file); }
                catch (WebException) { }
            return null;
        }

        [Fact]
        public void ServerServesOnThePortOfItsIniFollowsAPortChangeAndStops()
        {
            // Port 0 lets the OS pick free ports; the listeners are stopped at once so the server
            // can bind those ports.
            var a = new TcpListener(IPAddress.Loopback, 0); var b = new TcpListener(IPAddress.Loopback, 0);
            a.Start(); b.Start();
            int portA = ((IPEndPoint)a.LocalEndpoint).Port, portB = ((IPEndPoint)b.LocalEndpoint).Port;
            a.Stop(); b.Stop();
            File.WriteAllText(Path.Combine(DocRoot, "ping.txt"), "pong");
            Install();
            var dtv = new DistanTvManager(null);
            Assert.True(DistanTvManager.IsInstalled && dtv.IsAvailable);
            // Before any change, the port comes from the ini written in the constructor.
            Assert.Equal(8000, dtv.ServerPort);
            dtv.ServerPort = portA;
            dtv.StartServer();
            try
            {
                Assert.True(dtv.IsServerRunning);
                Assert.Equal("pong", Fetch(portA, "ping.txt"));
                dtv.ServerPort = portB;
                Assert.Equal("pong", Fetch(portB, "ping.txt"));
                // After the move, the old port must no longer answer on a single attempt.
                Assert.Null(Fetch(portA, "ping.txt", 1));
            }
            finally { dtv.StopServer(); }
            // After StopServer, the new port is silent as well.
            Assert.Null(Fetch(portB, "ping.txt", 1));
        }

        [Fact]
        public void ChannelListsAreWrittenForTheServerAndTheirChannelsPushedIntoTheTunersStore()
        {
            DeviceManagerTests.Synced();
            var profile = Config.Manager.ConfigClone(Config.Default());
            ((IInitializable)profile).Initialize(Config.Init);
            var cm = (WELTETIX.TV.Channels.ChannelManager)profile.ChannelManager;
            int ard = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source));
            int zdf = cm.DeviceChannelAdd(ChannelMapperTests.Scanned("ZDF", 2, ChannelMapperTests.Source));
            var list = new ChannelList(null, "Favourites");
            cm.ChannelListAdd(list);
            // The list is filled with ZDF before Das Erste, inserted at position 0.
            cm.ChannelListChannelsAdd(list.Id, new[] { zdf, ard }, 0);

            Install();
            var dtv = new DistanTvManager(profile);
            dtv.Initialize(Config.Init);   // not up to date: the lists are written after a 10 s pause
            string temp = Path.Combine(DocRoot, "DistanTV", "Temp"), index = Path.Combine(temp, "index.xml");
            // Waits until index.xml exists and no index.xml.bak is present, or at most 300 × 100
            // ms = 30 s.
            for (int i = 0; i < 300 && (!File.Exists(index) || File.Exists(index + ".bak")); i++)
                Thread.Sleep(100);
            dtv.Terminate(Config.Init);

            Assert.Contains("Favourites", XDocument.Load(index).Root.Elements("favoritelistname").Select(e => (string)e.Attribute("name")));
            var channels = XDocument.Load(Path.Combine(temp, "Favourites.xml")).Descendants("channel").ToList();
            // Channel names are written URL-encoded, so the space in "Das Erste" becomes %20.
            Assert.Equal(new[] { "ZDF", "Das%20Erste" }, channels.Select(c => (string)c.Attribute("name")));
            // a channel's id starts with its list and place in the tuner's channel store
            IIdCollection ids = null;
            IChannelList3 stored = null;
            var store = new ChannelManagerClass();
            store.QueryLists(_TunerType.tunerDvbT, ref ids);
            store.ExportList(ids[1], ref stored);
            // The channel id splits at '_' into the stored list's id and the channel's index in
            // that list.
            string[] id = ((string)channels[0].Attribute("id")).Split('_');
            Assert.Equal(ids[1].ToString(), id[0]);
            string name = null;
            ((IGetSetParamDisp)stored[int.Parse(id[1])]).GetStringParam((int)_ChannelProperty.CHN_NAME, ref name);
            // The entry at that index in the tuner's stored list is ZDF, so the id points at the
            // actual store entry.
            Assert.Equal("ZDF", name);
        }
    }
}
