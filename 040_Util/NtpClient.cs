using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WELTETIX.Misc.Util
{
    /// <summary>
    /// SNTP client: asks a time server (the "NtpServer" app setting, when set, replaces the host the caller names)
    /// and works out how far the local clock is off.
    /// </summary>
    public class NTPClient : IDisposable
    {
        private UdpClient m_Udp;

        private static readonly DateTime s_Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Server time minus local time, in milliseconds (positive: the local clock is behind).</summary>
        public double LocalClockOffset { get; private set; }

        /// <summary>Queries the server (UDP port 123, or host:port); returns false on timeout or a bad answer.</summary>
        public bool Connect(string host, int timeoutMs)
        {
            try
            {
                string server = ConfigurationManager.AppSettings["NtpServer"];
                if (string.IsNullOrEmpty(server)) server = host;
                int port = 123, colon = server.LastIndexOf(':');
                if (colon > 0) { port = int.Parse(server.Substring(colon + 1)); server = server.Substring(0, colon); }
                using (var udp = m_Udp = new UdpClient())
                {
                    udp.Client.ReceiveTimeout = timeoutMs;
                    udp.Connect(server, port);
                    var request = new byte[48];
                    request[0] = 0x1B; // version 3, client mode
                    DateTime t1 = DateTime.UtcNow;
                    udp.Send(request, request.Length);
                    IPEndPoint from = null;
                    byte[] answer = udp.Receive(ref from);
                    DateTime t4 = DateTime.UtcNow;
                    if (answer.Length < 48 || (answer[0] & 7) != 4) return false;
                    DateTime t2 = ReadTime(answer, 32), t3 = ReadTime(answer, 40);
                    LocalClockOffset = ((t2 - t1) + (t3 - t4)).TotalMilliseconds / 2;
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("NTPClient: " + ex.Message);
                return false;
            }
        }

        /// <summary>Ends a query that is still waiting for its answer.</summary>
        public void Dispose()
        {
            UdpClient udp = m_Udp;
            if (udp != null) udp.Close();
        }

        private static DateTime ReadTime(byte[] b, int i)
        {
            ulong sec = (ulong)b[i] << 24 | (ulong)b[i + 1] << 16 | (ulong)b[i + 2] << 8 | b[i + 3];
            ulong frac = (ulong)b[i + 4] << 24 | (ulong)b[i + 5] << 16 | (ulong)b[i + 6] << 8 | b[i + 7];
            return s_Epoch.AddMilliseconds(sec * 1000.0 + frac * 1000.0 / 0x100000000L);
        }
    }

    /// <summary>Queries the time server on a pool thread; the callback gets this client when an answer came.</summary>
    public class AsyncNtpClient : NTPClient
    {
        public void Connect(string host, int timeoutMs, EventHandler received)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (Connect(host, timeoutMs) && received != null) received(this, EventArgs.Empty);
            });
        }
    }
}
