/*
 * Owns the two bitmaps used for drawing teletext: a character-set image loaded from an embedded
 * resource, and a page canvas sized to the 40 by 26 grid at 15 by 18 pixels, that is 600 by 468.
 * Dispose releases both, and PageBitmap exposes the canvas for display or saving.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WELTETIX.TV.Teletext
{
    public partial class TeletextRenderer : IDisposable
    {
        private Bitmap m_PageBitmap;
        private Bitmap m_FontBitmap;

        public TeletextRenderer()
        {
            Stream charSetPng = Assembly.GetExecutingAssembly().GetManifestResourceStream("WELTETIX.TV.Teletext.TeletextCharSet.png");
            // The decoded image is copied into a new Bitmap so the resource stream can be closed
            // right away; GDI+ needs the stream behind a FromStream image kept open.
            Image charSetImage = Image.FromStream(charSetPng);
            charSetPng.Close();

            m_FontBitmap = new Bitmap(charSetImage);
            m_PageBitmap = new Bitmap(TeletextConstants.COL_COUNT * TeletextConstants.CHAR_WIDTH,
                                      TeletextConstants.ROW_COUNT * TeletextConstants.CHAR_HEIGHT,
                                      PixelFormat.Format32bppArgb);
        }

        public void Dispose()
        {
            if (m_FontBitmap != null)
            {
                m_FontBitmap.Dispose();
                m_FontBitmap = null;
            }

            if (m_PageBitmap != null)
            {
                m_PageBitmap.Dispose();
                m_PageBitmap = null;
            }
        }

        public Bitmap PageBitmap
        {
            get { return m_PageBitmap; }
        }

        private byte ShiftIt(byte aByte)
        {
            // Raises a channel value by 5 with a cap: 0x10 becomes 0x15, and anything above 0xFA
            // becomes 0xFA.
            if (0x00 <= aByte && aByte <= 0xFA)
            {
                aByte += 5;
            }
            else
            {
                aByte = 0xFA;
            }
            return aByte;
        }

        #region Pixel24bppRgb

        /// <summary>
        /// Pack = 1 with B, G, R order matches how GDI+ stores 24-bit pixels in memory, three bytes
        /// each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct Pixel24bppRgb // 3 bytes per pixel
        {
            public byte B;
            public byte G;
            public byte R;
        }

        #endregion

        #region Pixel32bppArgb

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct Pixel32bppArgb // 4 bytes per pixel
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        #endregion

    }
}
