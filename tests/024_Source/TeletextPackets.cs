/*
 * Encodes teletext packets byte for byte for the decoder tests. Packet prefixes 40 data bytes with
 * two Hamming 8/4 address bytes carrying magazine and row. Header and Links build the data for
 * rows 0 and 27 and pass it through Packet. Text yields 40 odd-parity characters, while Ham84 and
 * Ham2418 produce the error-protected codes the decoder must undo.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tests.Teletext
{
    /// <summary>Builds teletext packets (2 address bytes + 40 data bytes) as a broadcaster sends them.</summary>
    static class TeletextPackets
    {
        /// <summary>
        /// Data bits go to bits 1, 3, 5 and 7 and parity bits to bits 0, 2, 4 and 6, each parity
        /// made odd. For d = 0 the first three parities are 1 and p4 is 0, giving 0x15.
        /// </summary>
        public static byte Ham84(int d)
        {
            int d1 = d & 1, d2 = d >> 1 & 1, d3 = d >> 2 & 1, d4 = d >> 3 & 1;
            int p1 = 1 ^ d1 ^ d3 ^ d4, p2 = 1 ^ d1 ^ d2 ^ d4, p3 = 1 ^ d1 ^ d2 ^ d3;
            int p4 = 1 ^ p1 ^ d1 ^ p2 ^ d2 ^ p3 ^ d3 ^ d4;
            return (byte)(p1 | d1 << 1 | p2 << 2 | d2 << 3 | p3 << 4 | d3 << 5 | p4 << 6 | d4 << 7);
        }

        public static byte[] Ham2418(int data)
        {
            int c = 0, k = 1;
            for (int pos = 1; pos <= 23; pos++)
                if ((pos & pos - 1) != 0) { c |= (data & 1) << pos - 1; data >>= 1; }
            for (int p = 1; p <= 16; p <<= 1)
            {
                int par = 0;
                for (int pos = 1; pos <= 23; pos++) if ((pos & p) != 0) par ^= c >> pos - 1 & 1;
                // Positions 1, 2, 4, 8 and 16 carry odd parity over every position whose index has
                // that bit set.
                c |= (par ^ 1) << p - 1;
            }
            int all = 0;
            for (int i = 0; i < 23; i++) all ^= c >> i & 1;
            // Bit 24 makes the parity of the whole word odd, and the word is returned low byte
            // first.
            c |= (all ^ 1) << 23;
            return new[] { (byte)c, (byte)(c >> 8), (byte)(c >> 16) };
        }

        static byte Odd(int c)
        {
            int n = 0;
            for (int i = 0; i < 7; i++) n += c >> i & 1;
            // Bit 7 is set when the low seven bits hold an even count, so 'A' (0x41, two bits set)
            // becomes 0xC1.
            return (byte)(c & 0x7f | (n % 2 == 0 ? 0x80 : 0));
        }

        public static byte[] Text(string s) { return s.PadRight(40).Take(40).Select(ch => Odd(ch)).ToArray(); }

        public static byte[] Packet(int mag, int row, byte[] data)
        {
            // The magazine's low three bits and the row's low bit share the first byte, and the
            // remaining row bits go in the second, so magazine 8 is sent as 0.
            var p = new List<byte> { Ham84(mag & 7 | (row & 1) << 3), Ham84(row >> 1) };
            // Data shorter than 40 bytes is padded with zeros, and longer data is cut.
            p.AddRange(data.Concat(new byte[40]).Take(40));
            return p.ToArray();
        }

        /// <summary>Header X/0 of page 0xMTU, subcode, national option (C12-C14, English 0, German 1), 32 characters of text.</summary>
        public static byte[] Header(int page, int subcode, int nationalOption, string text)
        {
            int c12 = nationalOption >> 2 & 1, c13 = nationalOption >> 1 & 1, c14 = nationalOption & 1;
            // Page units come first, then tens, then the subcode in 4-, 3-, 4- and 2-bit pieces.
            // Byte 7 carries no control bits, and byte 8 holds the national option in its upper
            // three bits.
            var d = new List<byte> { Ham84(page & 15), Ham84(page >> 4 & 15),
                Ham84(subcode & 15), Ham84(subcode >> 4 & 7), Ham84(subcode >> 8 & 15), Ham84(subcode >> 12 & 3),
                Ham84(0), Ham84(c12 << 1 | c13 << 2 | c14 << 3) };
            d.AddRange(Text(text).Take(32));
            return Packet(page >> 8, 0, d.ToArray());
        }

        /// <summary>Packet X/27/0: six links (0xMTU) with any subcode.</summary>
        public static byte[] Links(int page, params int[] links)
        {
            var d = new List<byte> { Ham84(0) };
            foreach (int l in links)
            {
                int m = (page ^ l) >> 8 & 7;   // magazine bits relative to the page's magazine
                // The subcode bytes are all ones except bit 3 of the fourth byte and bits 2 and 3
                // of the sixth, which hold the relative magazine. For page 0x100 and link 0x200, m
                // = 3.
                d.AddRange(new[] { Ham84(l & 15), Ham84(l >> 4 & 15), Ham84(15), Ham84(7 | (m & 1) << 3), Ham84(15), Ham84(3 | m >> 1 << 2) });
            }
            return Packet(page >> 8, 27, d.ToArray());
        }
    }
}
