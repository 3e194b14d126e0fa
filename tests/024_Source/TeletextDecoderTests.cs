/*
 * Drives the teletext decoder with packets built by TeletextPackets. Each test fills a
 * TeletextCache, hands it to a TeletextDecoder through VbiDecoderFake, then reads decoded pages or
 * tables of contents. The assertions cover Hamming error correction, national characters, and
 * colour and double-height attributes kept per character cell. They also cover navigation built
 * from the X/27 links and from TOP tables, which the decoder reads from the same cache as further
 * pages arrive.
 */
using System.Linq;
using Interop.PcleVbiDecoderLib;
using WELTETIX.TV.Teletext;
using Xunit;
using static Tests.Teletext.TeletextPackets;

namespace Tests.Teletext
{
    public class TeletextDecoderTests
    {
        [Fact]
        public void HammingCorrectsOneBitAndRejectsTwo()
        {
            var h = new Hamming();
            // Ham84(0xA)^0x08 flips a single bit, which Hamming4Bit corrects back to 0xA, while
            // the second byte has two bits flipped and is reported as -1. Hamming8Bit combines the
            // two bytes from offset 0, so the bad second byte makes it -1 too.
            byte[] b = { (byte)(Ham84(0xA) ^ 0x08), (byte)(Ham84(0x5) ^ 0x06) };
            Assert.Equal(0xA, h.Hamming4Bit(b, 0));
            Assert.Equal(-1, h.Hamming4Bit(b, 1));
            Assert.Equal(-1, h.Hamming8Bit(b, 0));
            byte[] t = Ham2418(0x2B5C3).Concat(Ham2418(0x1234)).ToArray();
            // Each code word is three bytes, so t[1] lies in the first word (one flipped bit,
            // corrected) and t[3] in the second (two flipped bits, rejected).
            t[1] ^= 0x10;
            t[3] ^= 0x81;
            Assert.Equal(0x2B5C3, h.Hamming24_18(t, 0));
            Assert.Equal(-1, h.Hamming24_18(t, 3));
        }

        static string Row(TeletextPage page, int row)
        {
            // Characters is a flat array of 40 cells per row, so row n starts at index 40 * n.
            return new string(page.Characters.Skip(40 * row).Take(40).Select(c => c.WideChar).ToArray());
        }

        [Fact]
        public void DecodesAPageFromPackets()
        {
            var cache = new TeletextCache();
            // National option 1 selects the German set, which turns the codes written as '}', '~'
            // and '|' into ü, ß and ö on row 1.
            cache.AddPacket(Header(0x150, 0, 1, "ARD Text  Mo 10.12.  12:00:00"));
            cache.AddPacket(Packet(1, 1, Text("\x01Gr}~e aus K|ln")));
            cache.AddPacket(Packet(1, 2, Text("\x04\x1d\x07Wetter 151")));
            var decoder = new TeletextDecoder { VbiDecoder = new VbiDecoderFake(cache) };

            TeletextPage page = decoder.GetPage(0x150, 0);

            Assert.Equal(0x150, page.PageNumber);
            // Row 0 shows eight blank cells where the header's address and control bytes sit, then
            // the 32 header characters.
            Assert.StartsWith("        ARD Text", Row(page, 0));
            Assert.Equal(" Grüße aus Köln", Row(page, 1).TrimEnd());
            // Index 41 is row 1, column 1, the first cell after the colour code in column 0.
            Assert.Equal(0x0F0F0000u, page.Characters[41].ForegroundColor);            // alpha red
            // On row 2, column 0 picks blue and column 1 (0x1D) turns the current colour into the
            // background. Column 2 sets a new foreground, so the 'W' in column 3 is drawn on blue.
            Assert.Equal(0x0F00000Fu, page.Characters[83].BackgroundColor);            // new background blue
            // Code holds the character value less 0x20, so the '1' (0x31) at row 2, column 10
            // gives 0x11.
            Assert.Equal(0x10 + 1, page.Characters[80 + 10].Code);                     // '1' of 151
            Assert.Null(decoder.GetPage(0x151, 0));
        }

        [Fact]
        public void ARepeatedDoubleHeightCodeKeepsTheRowDoubleHeight()
        {
            var cache = new TeletextCache();
            cache.AddPacket(Header(0x100, 0, 0, "Start"));
            cache.AddPacket(Packet(1, 1, Text("\x0d\x01Gross\x0d\x02Gross")));
            var decoder = new TeletextDecoder { VbiDecoder = new VbiDecoderFake(cache) };

            TeletextPage page = decoder.GetPage(0x100, 0);
            // Index 43 lies inside the first "Gross" and index 50 inside the second, which follows
            // another 0x0D, so the repeated code leaves the row double height.
            Assert.True(page.Characters[40 + 3].DoubleHeight);
            Assert.True(page.Characters[40 + 10].DoubleHeight);
        }

        [Fact]
        public void ReadsFlofAndTopLinks()
        {
            var cache = new TeletextCache();
            cache.AddPacket(Header(0x100, 0, 0, "Start"));
            // Row 24 puts a colour control before each of the four names, and the decoder pairs
            // those names with the X/27 links, giving the sorted FLOF list checked below.
            cache.AddPacket(Packet(1, 24, Text("\x01News  \x02Sport  \x03Weather \x06Index")));
            cache.AddPacket(Links(0x100, 0x110, 0x200, 0x300, 0x100, 0x8FF, 0x100));
            var decoder = new TeletextDecoder { VbiDecoder = new VbiDecoderFake(cache) };

            TeletextPage page = decoder.GetPage(0x100, 0);
            Assert.Equal(new[] { 0x110, 0x200, 0x300, 0x100 }, page.QuickLinks.Take(4).Select(l => l.Page));
            var flof = decoder.GetTableOfContent().Items.Cast<TeletextMenuItem>().ToList();
            Assert.Equal(new[] { "100 Index", "110 News", "200 Sport", "300 Weather" }, flof.Select(i => $"{i.Page:x} {i.Name}"));

            // Basic TOP table 0x1F0: 100 starts a block, 101 is one of its pages; AIT on 0x1F1 names 100
            var btt = Enumerable.Range(0, 26 * 40).Select(i => Ham84(0)).ToArray();
            // Rows of the table are 40 entries, so indices 40 and 41 are the first two entries of
            // row 1.
            btt[40] = Ham84(2);
            btt[41] = Ham84(1);
            // Row 21 starts with the nibbles 1, F, 1, which name page 0x1F1, and byte 7 of that
            // entry is set to 2.
            new[] { 1, 0xF, 1 }.Select(Ham84).ToArray().CopyTo(btt, 21 * 40);
            btt[21 * 40 + 7] = Ham84(2);
            cache.AddPacket(Header(0x1F0, 0, 0, ""));
            // Only rows 1 to 23 are sent, since Header already supplies the page's row 0.
            for (int row = 1; row <= 23; row++) cache.AddPacket(Packet(1, row, btt.Skip(40 * row).Take(40).ToArray()));
            cache.AddPacket(Header(0x1F1, 0, 0, ""));
            // The entry is the page as nibbles 1, 0, 0, then five zero subcode nibbles, then the
            // name, which the decoder reports as "100 - Start".
            cache.AddPacket(Packet(1, 1, new[] { 1, 0, 0 }.Select(Ham84).Concat(Enumerable.Repeat(Ham84(0), 5)).Concat(Text("Start")).ToArray()));

            // GetTableOfContent is asked again after the TOP pages are cached and now gives
            // TOP-based entries, with page 101 nested under block 100.
            var top = decoder.GetTableOfContent().Items.Cast<TeletextMenuItem>().ToList();
            Assert.Equal(0x100, top[0].Page);
            Assert.Equal("100 - Start", top[0].Name.TrimEnd());
            Assert.Equal(0x101, ((TeletextMenuItem)top[0].Items[0]).Page);
        }
    }
}
