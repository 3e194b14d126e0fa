/*
 * Covers several small utilities: fraction parsing for aspect ratios, number-aware name sorting,
 * the PIN hash, user settings saved to XML, and the NTP client's clock offset. The offset is
 * measured against a local UDP server that answers a single request.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WELTETIX.Misc.Util;
using Xunit;

namespace Tests.Util
{
    public class ValueHelperTests
    {
        [Fact]
        public void FractionParsesAndReducesAspectRatios()
        {
            Fraction f;
            // Both sides of the colon are kept as given until Reduce divides them by their common
            // factor, turning 32:18 into 16:9.
            Assert.True(Fraction.TryParse("32:18", out f));
            Assert.Equal(new Fraction(16, 9), f.Reduce());
            // A single number parses as a whole fraction with a ratio of 25.
            Assert.True(Fraction.TryParse("25", out f));
            Assert.Equal(25.0, f.Ratio);
            Assert.False(Fraction.TryParse("4:x", out f));
            // A failed parse leaves the out value empty, and the empty fraction's ratio is 0
            // rather than a division by zero.
            Assert.True(f.IsEmpty);
            Assert.Equal(0.0, Fraction.Empty.Ratio);
        }

        [Fact]
        public void ChannelNamesSortByTheirNumbers()
        {
            var names = new[] { "ZDF", "Kanal 10", "kanal 2", "Kanal 02b", "ARD" };
            // Letters compare without regard to case and digit runs compare by value, so 2 and 02b
            // come before 10; with equal numbers, the longer name sorts second.
            Array.Sort(names, DigitStringCompare.CompareStrings);
            Assert.Equal(new[] { "ARD", "kanal 2", "Kanal 02b", "Kanal 10", "ZDF" }, names);
        }

        [Fact]
        public void PinHashIsLowerCaseHexMd5()
        {
            // The MD5 digest of the text, written as 32 lower-case hex digits.
            Assert.Equal("81dc9bdb52d04dc20036dbd8313ed055", StringHelper.GetMD5Hash("1234"));
        }
    }

    public class UserSettingsTests
    {
        [Fact]
        public void WrittenOnSaveAndReadBack()
        {
            // The GUID folder does not exist yet, so Save has to create it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/UserSettings.xml");
            var s = new UserSettings(file) { AutoSave = false };
            s.SetValue("CaptureView", "CurrentThemeId", "Liquid");
            // With AutoSave off, SetValue changes only the values in memory.
            Assert.False(File.Exists(file));
            s.Save();
            // A new instance reads the saved file, and a missing key returns the given default.
            Assert.Equal("Liquid", new UserSettings(file).GetValue("CaptureView", "CurrentThemeId", "x"));
            Assert.Equal("x", new UserSettings(file).GetValue("CaptureView", "Other", "x"));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }

    public class NtpClientTests
    {
        [Fact]
        public void ComputesTheClockOffsetFromALoopbackServer()
        {
            // Port 0 lets the system pick a free loopback port.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                new Thread(() =>
                {
                    IPEndPoint from = null;
                    server.Receive(ref from);
                    var answer = new byte[48];
                    answer[0] = 0x1C; // server mode
                    // Seconds since 1900, as NTP counts them, taken five minutes ahead; the
                    // fraction is cut off and its bytes stay zero.
                    ulong secs = (ulong)(DateTime.UtcNow.AddMinutes(5) - new DateTime(1900, 1, 1)).TotalSeconds;
                    // The same big-endian seconds go into both the receive timestamp (byte 32) and
                    // the transmit timestamp (byte 40).
                    for (int i = 0; i < 4; i++) answer[32 + i] = answer[40 + i] = (byte)(secs >> (24 - 8 * i));
                    server.Send(answer, answer.Length, from);
                }) { IsBackground = true }.Start();
                var client = new NTPClient();
                Assert.True(client.Connect("127.0.0.1:" + port, 10000));
                // Five minutes ahead gives about 300000; the range leaves room for the cut-off
                // fraction and the round trip.
                Assert.InRange(client.LocalClockOffset, 298000.0, 301000.0);
            }
        }
    }
}
