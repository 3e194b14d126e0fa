/*
 * Runs the remote TV HTTP server on a free local port and requests a preview of a channel scanned
 * on the profile's tuner. The server answers with an M3U8 playlist, and the first segment it lists
 * must be an MPEG transport stream. Device sync, licensing, the channel and the transcoder's port
 * must be set before the manager is initialized. The manager is terminated in finally, so it is
 * stopped even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Tests.Configuration;
using WELTETIX.Misc.Util;
using WELTETIX.TV.RemoteTv;
using Xunit;

namespace Tests.RemoteTv
{
    [Collection("Tuner")]
    public class PreviewTests
    {
        static int FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped at once so the
            // caller can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PreviewSessionStreamsTheTunerThroughFFMpegIntoAPlaylist()
        {
            Tests.Assistant.DeviceManagerTests.Synced();
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            var profile = Config.Default();
            int channel = profile.ChannelManager.DeviceChannelAdd(ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source));
            // the player's network sink on a free port, not in the transcoder's fixed range other test runs use too
            typeof(RemoteTvManager).Assembly.GetType("WELTETIX.TV.RemoteTv.SessionTranscoder").GetField("usePort", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, FreePort());

            int port = FreePort();
            var init = RemoteTvTests.Init();
            init.Settings.Set("RemoteTvServerHttp.Port", port, SettingsType.MachineSpecific);
            init.Settings.Set("RemoteTvServerHttp.IsLanEnabled", true, SettingsType.MachineSpecific);
            var manager = new RemoteTvManager(profile);
            manager.Initialize(init);
            var cookies = new CookieContainer();
            // Every request shares one cookie container, so the segment request carries any cookie
            // the preview response set. Redirects are not followed, so a redirect would come back
            // as the response itself.
            Func<string, HttpWebResponse> get = path =>
            {
                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://127.0.0.1:{0}{1}", port, path));
                request.AllowAutoRedirect = false;
                request.CookieContainer = cookies;
                request.Timeout = 30000;
                return (HttpWebResponse)request.GetResponse();
            };
            try
            {
                string playlist;
                using (var response = get("/iTVCenter/Preview?channel=" + channel + "&name=Das%20Erste&preset=" + Uri.EscapeDataString("iPhone.H264(320x240).stream.ffpreset")))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal(MimeTypes.Playlist_M3U8, response.ContentType);
                    playlist = reader.ReadToEnd();
                }
                Assert.StartsWith("#EXTM3U", playlist);
                // The segment is the first playlist line holding a path under /iTVCenter/Stream.
                // Trim drops a carriage return left over from splitting on newline alone.
                string segment = playlist.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("/iTVCenter/Stream"));
                using (var response = get(segment))
                using (var body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    byte[] ts = body.ToArray();
                    // A transport stream is a whole number of 188-byte packets, each starting with
                    // the sync byte 0x47.
                    Assert.True(ts.Length >= 188 && ts.Length % 188 == 0);
                    Assert.Equal(0x47, ts[0]);
                }
            }
            finally
            {
                manager.Terminate(init);
            }
        }
    }
}
