namespace WELTETIX.TV.Teletext
{
    /// <summary>
    /// Hamming 8/4 and 24/18 decoding of teletext bytes (EN 300 706, 8.2 and 8.3). A single bit error is
    /// corrected; an uncorrectable error gives -1.
    /// </summary>
    public class Hamming
    {
        /// <summary>
        /// All 256 byte values map to a data nibble or -1. For example, nibble 0 encodes as 0x15,
        /// and 0x14 (bit 0 flipped) also decodes to 0.
        /// </summary>
        static readonly int[] s_Ham84 = BuildHam84();

        static int[] BuildHam84()
        {
            int[] t = new int[256];
            for (int b = 0; b < 256; b++) t[b] = -1;
            for (int d = 0; d < 16; d++)
            {
                int d1 = d & 1, d2 = d >> 1 & 1, d3 = d >> 2 & 1, d4 = d >> 3 & 1;
                int p1 = 1 ^ d1 ^ d3 ^ d4, p2 = 1 ^ d1 ^ d2 ^ d4, p3 = 1 ^ d1 ^ d2 ^ d3;
                int p4 = 1 ^ p1 ^ d1 ^ p2 ^ d2 ^ p3 ^ d3 ^ d4;
                int code = p1 | d1 << 1 | p2 << 2 | d2 << 3 | p3 << 4 | d3 << 5 | p4 << 6 | d4 << 7;
                t[code] = d;
                // Each of the 16 codewords fills 9 entries: itself and its 8 one-bit variants.
                // Double errors stay -1.
                for (int i = 0; i < 8; i++) t[code ^ 1 << i] = d;
            }
            return t;
        }

        public int Hamming4Bit(byte[] data, int offset)
        {
            return s_Ham84[data[offset]];
        }

        // n nibbles, the first one lowest
        int Nibbles(byte[] data, int offset, int n, bool reversed)
        {
            int v = 0;
            for (int i = 0; i < n; i++)
            {
                int d = s_Ham84[data[offset + i]];
                if (d < 0) return -1;
                // Any invalid byte makes the whole value -1. Decoded nibbles 3 then 5 give 0x53,
                // or 0x35 when reversed.
                v |= d << 4 * (reversed ? n - 1 - i : i);
            }
            return v;
        }

        public int Hamming8Bit(byte[] data, int offset) { return Nibbles(data, offset, 2, false); }
        public int Hamming16Bit(byte[] data, int offset) { return Nibbles(data, offset, 4, false); }

        /// <summary>Three nibbles, the first one highest (TOP page numbers: magazine, tens, units).</summary>
        public int Hamming12Rev(byte[] data, int offset) { return Nibbles(data, offset, 3, true); }

        public int Hamming24_18(byte[] data, int offset)
        {
            // Bit k-1 of c is code position k. Positions 1-23 feed the syndrome and position 24
            // only the overall parity.
            int c = data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16;
            int syndrome = 0, all = 0;
            for (int k = 1; k <= 24; k++)
            {
                int bit = c >> k - 1 & 1;
                all ^= bit;
                if (k < 24)
                    syndrome ^= bit * k;
            }
            // odd parity: with no error each of the five tests sums to 1, i.e. the syndrome is 31
            syndrome ^= 31;
            // Overall parity broken means a single error at the syndrome position. A syndrome of 0
            // points at bit 24, which needs no data change.
            if (all == 0)
            {
                if (syndrome > 23) return -1;
                if (syndrome != 0) c ^= 1 << syndrome - 1;
            }
            else if (syndrome != 0)
                return -1;
            // Returns the 18 data bits from positions 3, 5-7, 9-15 and 17-23.
            return (c >> 2 & 1) | (c >> 3 & 0xE) | (c >> 4 & 0x7F0) | (c >> 5 & 0x3F800);
        }
    }
}
