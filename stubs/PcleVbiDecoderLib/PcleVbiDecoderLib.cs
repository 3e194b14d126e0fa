// Stands in for Interop.PcleVbiDecoderLib, the interop of the PCLE VBI decoder COM server: the decoder
// interface the PVR manager starts and stops, and the teletext page cache it keeps per channel.
// TeletextCache is a managed cache filled from teletext packets through AddPacket.
using System;
using System.Collections.Generic;

namespace Interop.PcleVbiDecoderLib
{
    public interface IVbiDecoder
    {
        void Start();
        void Stop();
        object GetTeletextCache(object source, object channel);
    }

    public interface ITeletextCache
    {
        ITeletextStatus GetStatus();
        ITeletextPage GetPage(int page, int subPage);
        ITeletextHeader GetHeader();
        int GetSubPageCount(int page);
        int GetLastReceivedSubPage(int page);
        byte[] GetReceivedSubPages(int page);
        IProgrammeDeliveryControl GetProgrammeDeliveryControl();
        IUniversalTimeCode GetUniversalTimeCode();
    }

    public interface ITeletextStatus { int PagesPerSec { get; } }
    public interface IProgrammeDeliveryControl { int CountryAndNetworkIdentifier { get; } }
    public interface IUniversalTimeCode { int CountryAndNetworkIdentifier { get; } }

    public interface ITeletextHeader
    {
        byte[] Content { get; }   // the 40 bytes of packet X/0 after the address
        byte[] Packet29 { get; }
    }

    public interface ITeletextPage : ITeletextHeader
    {
        byte[] Packet26 { get; }  // 16 x 40 bytes, packet X/26/d at d*40, zero where not received
        byte[] Packet27 { get; }
        byte[] Packet28 { get; }
    }

    /// <summary>Teletext page cache: pages by BCD number (0x100..0x8FF), subpages by index in subcode order.</summary>
    public class TeletextCache : ITeletextCache, ITeletextStatus, IProgrammeDeliveryControl, IUniversalTimeCode
    {
        class Page : ITeletextPage
        {
            public byte[] Content { get; set; }
            public byte[] Packet26 { get; set; }
            public byte[] Packet27 { get; set; }
            public byte[] Packet28 { get; set; }
            public byte[] Packet29 { get; set; }
            public Page Copy() { return new Page { Content = (byte[])Content.Clone(), Packet26 = (byte[])Packet26.Clone(), Packet27 = (byte[])Packet27.Clone(), Packet28 = (byte[])Packet28.Clone(), Packet29 = (byte[])Packet29.Clone() }; }
        }

        const int Rows = 26, Cols = 40;
        readonly Dictionary<int, SortedList<int, Page>> m_Pages = new Dictionary<int, SortedList<int, Page>>();
        readonly Dictionary<int, int> m_LastSub = new Dictionary<int, int>();
        readonly Page[] m_Current = new Page[9];
        readonly byte[][] m_Magazine29 = new byte[9][];
        Page m_Header;
        int m_Second, m_Headers, m_PagesPerSec;

        static int Unham(byte b) { return (b >> 1 & 1) | (b >> 2 & 2) | (b >> 3 & 4) | (b >> 4 & 8); }

        static byte[] Blank(int n, byte fill) { var a = new byte[n]; for (int i = 0; i < n; i++) a[i] = fill; return a; }

        /// <summary>Adds one teletext packet: 2 address bytes (Hamming 8/4) and 40 data bytes, as sent (odd parity kept).</summary>
        public void AddPacket(byte[] packet)
        {
            if (packet == null || packet.Length < 2 + Cols) throw new ArgumentException("a teletext packet has 42 bytes");
            int a = Unham(packet[0]) | Unham(packet[1]) << 4;
            int mag = (a & 7) == 0 ? 8 : a & 7, row = a >> 3;
            var data = new byte[Cols];
            Array.Copy(packet, 2, data, 0, Cols);
            lock (this)
            {
                if (m_Magazine29[mag] == null) m_Magazine29[mag] = new byte[16 * Cols];
                Page cur = m_Current[mag];
                if (row == 0)
                {
                    int units = Unham(data[0]), tens = Unham(data[1]);
                    int sub = Unham(data[2]) | (Unham(data[3]) & 7) << 4 | Unham(data[4]) << 8 | (Unham(data[5]) & 3) << 12;
                    CountHeader();
                    m_Current[mag] = null;
                    m_Header = new Page { Content = data, Packet29 = m_Magazine29[mag] };
                    if (units == 0xf && tens == 0xf) return;   // time filling header
                    int number = mag << 8 | tens << 4 | units;
                    SortedList<int, Page> subs;
                    if (!m_Pages.TryGetValue(number, out subs)) m_Pages[number] = subs = new SortedList<int, Page>();
                    Page page;
                    bool erase = (Unham(data[3]) & 8) != 0;
                    if (!subs.TryGetValue(sub, out page) || erase)
                        subs[sub] = page = new Page { Content = Blank(Rows * Cols, 0x20), Packet26 = new byte[16 * Cols], Packet27 = new byte[16 * Cols], Packet28 = new byte[16 * Cols] };
                    page.Packet29 = m_Magazine29[mag];
                    Array.Copy(data, page.Content, Cols);
                    m_LastSub[number] = subs.IndexOfKey(sub);
                    m_Current[mag] = page;
                }
                else if (row == 29)
                    Array.Copy(data, 0, m_Magazine29[mag], (Unham(data[0]) & 15) * Cols, Cols);
                else if (cur == null) { }
                else if (row < Rows) Array.Copy(data, 0, cur.Content, row * Cols, Cols);
                else if (row <= 28)
                    Array.Copy(data, 0, row == 26 ? cur.Packet26 : row == 27 ? cur.Packet27 : cur.Packet28, (Unham(data[0]) & 15) * Cols, Cols);
            }
        }

        void CountHeader()
        {
            int now = Environment.TickCount / 1000;
            if (now != m_Second) { m_PagesPerSec = now == m_Second + 1 ? m_Headers : 0; m_Second = now; m_Headers = 0; }
            m_Headers++;
        }

        Page Find(int page, int subPage)
        {
            SortedList<int, Page> subs;
            return m_Pages.TryGetValue(page, out subs) && subPage >= 0 && subPage < subs.Count ? subs.Values[subPage] : null;
        }

        public ITeletextStatus GetStatus() { return this; }
        public int PagesPerSec { get { lock (this) return m_PagesPerSec; } }
        public ITeletextPage GetPage(int page, int subPage) { lock (this) { Page p = Find(page, subPage); return p == null ? null : p.Copy(); } }
        public ITeletextHeader GetHeader() { lock (this) return m_Header; }
        public int GetSubPageCount(int page) { lock (this) { SortedList<int, Page> s; return m_Pages.TryGetValue(page, out s) ? s.Count : 0; } }
        public int GetLastReceivedSubPage(int page) { lock (this) { int s; return m_LastSub.TryGetValue(page, out s) ? s : 0; } }
        /// <summary>One byte per subpage, 1 where it was received.</summary>
        public byte[] GetReceivedSubPages(int page) { return Blank(GetSubPageCount(page), 1); }
        public IProgrammeDeliveryControl GetProgrammeDeliveryControl() { return this; }
        public IUniversalTimeCode GetUniversalTimeCode() { return this; }
        /// <summary>Packet 8/30 is not decoded: no CNI.</summary>
        public int CountryAndNetworkIdentifier { get { return 0; } }
    }
}
