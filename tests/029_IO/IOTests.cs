/*
 * Covers file-level helpers: a keyed FileStorage that is closed and reopened to prove persistence,
 * the profile (INI) calls on Windows-style paths, local and private address checks, the CRC-CCITT
 * table lookup and file-name cleaning. xUnit creates a new instance for each test, so each test
 * gets its own temporary folder, made in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Text;
using WELTETIX.Misc.IO;
using Xunit;

namespace Tests.IO
{
    public class IOTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-io-" + Guid.NewGuid().ToString("N"));

        public IOTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { Directory.Delete(m_Dir, true); }

        /// <summary>
        /// Disposing the reader also closes the stream that GetFile handed out.
        /// </summary>
        static string Read(Stream s) { using (var r = new StreamReader(s)) return r.ReadToEnd(); }

        [Fact]
        public void FileStorageKeepsAndReturnsWhatItStores()
        {
            string a = Path.Combine(m_Dir, "a.txt"), b = Path.Combine(m_Dir, "b.txt"), name = Path.Combine(m_Dir, "store");
            File.WriteAllText(a, "first file");
            File.WriteAllText(b, new string('x', 5000));
            var storage = new FileStorage();
            // The store is filled after Open(name, false), closed, and read back through a new
            // instance opened with true, so only what Close persisted is visible.
            storage.Open(name, false);
            storage.Add("a", a);
            storage.Add("b", b);
            // "b" is added and then removed, so the reopened store must not contain it even though
            // its 5000 bytes were once written.
            storage.RemoveFile("b");
            storage.Close();

            var reopened = new FileStorage();
            reopened.Open(name, true);
            Assert.Equal("first file", Read(reopened.GetFile("a")));
            Assert.False(reopened.Contains("b"));
            // An unknown key gives null rather than an exception.
            Assert.Null(reopened.GetFile("missing"));
            reopened.Close();
        }

        [Fact]
        public void FileStorageResetTruncatesTheStore()
        {
            string a = Path.Combine(m_Dir, "a.txt"), name = Path.Combine(m_Dir, "store");
            File.WriteAllText(a, "data");
            var storage = new FileStorage();
            storage.Open(name, false);
            storage.Add("a", a);
            // Reset empties the store at once, and the empty state survives Close and a reopen of
            // the same instance.
            storage.Reset();
            Assert.False(storage.Contains("a"));
            storage.Close();
            storage.Open(name, true);
            Assert.False(storage.Contains("a"));
            storage.Close();
        }

        [Fact]
        public void IniCallsReadAndWriteAStreamingServerIni()
        {
            // laid out as StreamingSettings finds it: a Windows-style sub path and a differently cased profile file
            string server = m_Dir + @"\StreamingServer\StrmServer.ini";
            // The file does not exist yet, so the default comes back. The first write must create
            // the StreamingServer folder, since Profiles.ini is later written into it directly.
            Assert.Equal("8000", Kernel32.GetPrivateProfileString("HTTPD", "Port", "8000", server));
            Assert.True(Kernel32.WritePrivateProfileString("HTTPD", "Port", "8080", server));
            Assert.True(Kernel32.WritePrivateProfileString("LiveProfiles", "Default", "High", server));
            // Section and key names match without regard to case: "httpd" overwrites the HTTPD
            // Port, and "port" reads it back.
            Assert.True(Kernel32.WritePrivateProfileString("httpd", "Port", "8090", server));
            Assert.Equal("8090", Kernel32.GetPrivateProfileString("HTTPD", "port", "8000", server));
            Assert.Equal("High", Kernel32.GetPrivateProfileString("LiveProfiles", "Default", "", server));

            // The file holds a comment line, a blank line and an inline comment, and it is created
            // as Profiles.ini but opened as profiles.ini.
            File.WriteAllText(Path.Combine(m_Dir, "StreamingServer", "Profiles.ini"),
                "; profiles\r\n[Profiles]\r\nLow=1\r\nHigh=2\r\n\r\n[High]\r\nvideo=VideoHigh\r\n[VideoHigh]\r\nbitrate=1500000\r\nwidth=640 ; px\r\n");
            string profiles = m_Dir + @"\StreamingServer\profiles.ini";
            // The section comes back as its key=value lines in file order.
            Assert.Equal(new[] { "Low=1", "High=2" }, Kernel32.GetPrivateProfileSection("Profiles", profiles).Cast());
            // High names its video section, VideoHigh, whose numbers are then read from that
            // section.
            string video = Kernel32.GetPrivateProfileString("High", "video", "", profiles);
            Assert.Equal(1500000, Kernel32.GetPrivateProfileInt(video, "bitrate", 0, profiles));
            // The value "640 ; px" still reads as 640.
            Assert.Equal(640, Kernel32.GetPrivateProfileInt(video, "width", 0, profiles));
            // A missing key returns the given default of 7, and a missing section gives an empty
            // collection.
            Assert.Equal(7, Kernel32.GetPrivateProfileInt(video, "height", 7, profiles));
            Assert.Empty(Kernel32.GetPrivateProfileSection("None", profiles));
        }

        [Fact]
        public void RemoteAccessTellsLanFromInternetAddresses()
        {
            Assert.True(IPHelper.IsLocalhost("127.0.0.1"));
            Assert.False(IPHelper.IsLocalhost("192.168.1.20"));
            // Private IPv4 blocks, IPv6 loopback and a unique-local IPv6 address count as LAN. The
            // two 172 values test both ends of the 172.16 to 172.31 range.
            foreach (string lan in new[] { "10.1.2.3", "172.16.0.1", "172.31.255.1", "192.168.1.20", "::1", "fd00::2" })
                Assert.True(IPHelper.IsPrivateIp(lan), lan);
            // A public IPv4 address, a public IPv6 address, an empty string and null all count as
            // not private.
            foreach (string wan in new[] { "172.32.0.1", "8.8.8.8", "2001:db8::1", "", null })
                Assert.False(IPHelper.IsPrivateIp(wan), wan);
        }

        [Fact]
        public void UpdateStateKeysAreCrcCcitt()
        {
            var calc = new CRCCalc();
            calc.Init(CRCCalc.CRCCode.CRC_CCITT);
            // "123456789" is the usual CRC check input, and the expected 0x29B1 pins polynomial,
            // start value and bit order together.
            Assert.Equal(0x29B1UL, calc.crctablefast(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void ValidateFilenameReplacesForbiddenCharacters()
        {
            // ':', '/', '<' and '>' each become "_", while spaces are kept.
            Assert.Equal("News_ 20_15 _Sport_", FileHelper.ValidateFilename("News: 20/15 <Sport>", "_"));
            // With an empty replacement, forbidden characters are simply dropped.
            Assert.Equal("ab.png", FileHelper.ValidateFilename("a*b?", "") + ".png");
        }
    }

    static class Ext
    {
        /// <summary>
        /// Copies the StringCollection into an array so Assert.Equal can compare it element by
        /// element with a string array.
        /// </summary>
        public static string[] Cast(this System.Collections.Specialized.StringCollection c)
        {
            var a = new string[c.Count];
            c.CopyTo(a, 0);
            return a;
        }
    }
}
