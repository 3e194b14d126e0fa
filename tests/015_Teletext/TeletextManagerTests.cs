/*
 * Tests TeletextManager in two ways. One feeds built packets into a cache behind a fake VBI
 * decoder and checks subpage selection, characters and the rendered bitmap. The other tunes a PVR
 * player and reads page 100 from the playing channel's VBI decoder.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Interop.PcleVbiDecoderLib;
using Tests.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Teletext;
using Xunit;
using static Tests.Teletext.TeletextPackets;

namespace Tests.Teletext
{
    public class TeletextManagerTests
    {
        /// <summary>
        /// Cells are 15 by 18 pixels, so cell (col, row) starts at pixel (col*15, row*18); a pixel
        /// counts when its red component exceeds 128.
        /// </summary>
        static int Lit(Bitmap b, int col, int row)   // white pixels in a character cell
        {
            int n = 0;
            for (int y = 0; y < 18; y++)
                for (int x = 0; x < 15; x++)
                    n += b.GetPixel(col * 15 + x, row * 18 + y).R > 128 ? 1 : 0;
            return n;
        }

        [Fact]
        public void MovesToPageAndSubpageAndRendersIt()
        {
            var cache = new TeletextCache();
            // Each of the two subpages of page 0x100 gets a header and a row-1 packet; the second
            // packet carries control codes before its text.
            cache.AddPacket(Header(0x100, 1, 0, "TEXT 100"));
            cache.AddPacket(Packet(1, 1, Text("one")));
            cache.AddPacket(Header(0x100, 2, 0, "TEXT 100"));
            cache.AddPacket(Packet(1, 1, Text("\x04\x1d\x07two \x18secret")));
            using (var manager = new TeletextManager { VbiDecoder = new VbiDecoderFake(cache) })
            {
                manager.PageNumber = 100;
                Assert.Equal(2, manager.SubPageCount);
                // Rows hold 40 characters, so index 40 is row 1, column 0.
                Assert.Equal('o', manager.Page.Characters[40].WideChar);

                manager.SubPageNumber = 2;
                Assert.Equal(1, manager.Page.SubpageNumber);
                Bitmap bitmap = manager.PageBitmap;
                // 40 columns of 15 pixels by 26 rows of 18 pixels gives 600 by 468.
                Assert.Equal(new Size(600, 468), bitmap.Size);
                // Pixel (7, 9) of the cell at column 30, row 1, far past the text, must be solid
                // blue, so the background colour fills the rest of the row.
                Assert.Equal(Color.FromArgb(255, 0, 0, 255).ToArgb(), bitmap.GetPixel(15 * 30 + 7, 18 + 9).ToArgb());
                Assert.True(Lit(bitmap, 3, 1) > 10);   // 't' of "two", white on blue
                Assert.True(Lit(bitmap, 9, 1) > 10);   // concealed 's', shown by default

                manager.DisplayHiddenSymbols = false;
                // With hidden symbols off, the concealed cell has no lit pixels.
                Assert.Equal(0, Lit(manager.PageBitmap, 9, 1));
            }
        }
    }

    // TVCenter's teletext window (TeletextWindow, PvrPlayerVbi) on the channel playing: the VBI decoder the PVR manager then
    // gives for the player's channel, page 100 first.
    [Collection("Tuner")]
    public class TeletextOfThePlayingChannelTests
    {
        static void Wait(IAsyncResult r) { Assert.True(r.AsyncWaitHandle.WaitOne(10000)); }

        [Fact]
        public void ShowsPage100OfTheChannelPlaying()
        {
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            var m = new PvrManager();
            m.Initialize();
            try
            {
                var ard = ChannelMapperTests.Scanned("Das Erste", 1, ChannelMapperTests.Source);
                // Single requires exactly one player for the channel.
                IPlayer player = m.GetPlayers(ard, 1, GetObjFlags.Default).Single();
                player.PvrControl = new Interop.TaldeVel.PvrControl3Class();
                Wait(player.Run(null));
                Wait(player.SetChannel(ard, null));
                var vbi = m.GetVbiDecoders(player.CurrentChannel, 1, GetObjFlags.CreateObject | GetObjFlags.IfAvailable).Single();
                vbi.Acquire();
                using (var manager = new TeletextManager { VbiDecoder = vbi, Channel = player.CurrentChannel as IDeviceChannel, PageNumber = 100 })
                {
                    // Waits up to 5 seconds for the first page.
                    for (int i = 0; i < 50 && manager.Page == null; i++) Thread.Sleep(100);   // refreshed each second
                    // Row 3 of page 100 must contain the word.
                    Assert.Contains("Nachrichten", new string(manager.Page.Characters.Skip(3 * 40).Take(40).Select(c => c.WideChar).ToArray()));
                }
                // The decoder is stopped, released and disposed before the player stops;
                // m.Shutdown in finally runs even when an assertion fails.
                Wait(vbi.Stop(null));
                vbi.Release();
                vbi.Dispose();
                Wait(player.Stop(null));
                player.Dispose();
            }
            finally { m.Shutdown(); }
        }
    }
}
