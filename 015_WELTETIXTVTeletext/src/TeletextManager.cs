/*
 * Drives teletext viewing: it holds the chosen page and subpage, pulls that page from a
 * TeletextDecoder, patches its top row and has a TeletextRenderer draw it into a bitmap. Setting
 * PageNumberBCD, directly or through PageNumber, resets the subpage, refreshes and starts a
 * one-second timer that keeps re-pulling the page. Changing VbiDecoder or Channel stops that timer
 * until a page is chosen again. Refresh and most setters lock on this instance because
 * System.Timers.Timer raises Elapsed on a thread-pool thread. PropertyChanged is raised inside
 * that lock during Refresh and the locked setters, so handlers run while it is held.
 */
using System;
using System.ComponentModel;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;
using System.Drawing;
using System.Drawing.Imaging;
using System.Timers;
using System.IO;

namespace WELTETIX.TV.Teletext
{
    public class TeletextManager : IDisposable, INotifyPropertyChanged
    {
        private TeletextDecoder m_Decoder;
        private TeletextPage m_Page;
        /// <summary>
        /// Page number in BCD form, passed as is to the decoder; 0 or less means none has been
        /// chosen yet.
        /// </summary>
        private int m_PageNumber;
        /// <summary>
        /// Zero-based; SubPageNumber shows it one-based.
        /// </summary>
        private int m_SubPageNumber;
        /// <summary>
        /// Digits typed so far, drawn into columns 8 to 10 by Refresh; null when no entry is in
        /// progress.
        /// </summary>
        private string m_IntermediatePageNumber;
        private TeletextRenderer m_Renderer;
        private System.Timers.Timer m_Timer;

        #region Constructor

        public TeletextManager()
        {
            m_Decoder = new TeletextDecoder();
            m_Renderer = new TeletextRenderer();

            m_Timer = new System.Timers.Timer();
            // Milliseconds; the timer stays off until PageNumberBCD is set.
            m_Timer.Interval = 1000;
            m_Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
          lock (this)
          {
            if (m_Timer != null)
            {
                m_Timer.Enabled = false;
                m_Timer.Dispose();
                m_Timer = null;
            }

            // Detaches the decoder from its data source and channel.
            m_Decoder.VbiDecoder = null;
            m_Decoder.Channel = null;
          }
        }

        #endregion

        #region VbiDecoder

        public IVbiDecoder VbiDecoder
        {
            get { return m_Decoder.VbiDecoder; }
            set
            {
              lock (this)
              {
                // Stops periodic refresh; the next PageNumberBCD set restarts it.
                m_Timer.Enabled = false;
                m_Decoder.VbiDecoder = value;
                OnPropertyChanged("VbiDecoder");
              }
            }
        }

        #endregion

        #region Channel

        public IDeviceChannel Channel
        {
            get { return m_Decoder.Channel; }
            set
            {
              lock (this)
              {
                m_Timer.Enabled = false;
                m_Decoder.Channel = value;
                OnPropertyChanged("Channel");
                // The table of contents is read from the decoder, so a new channel changes it too.
                OnPropertyChanged("TableOfContent");
              }
            }
        }

        #endregion

        #region PageNumber

        public int PageNumberBCD
        {
            get { return m_PageNumber; }
            set
            {
              lock (this)
              {
                m_PageNumber = value;
                // A new page always starts at its first subpage and drops any half-typed number.
                m_SubPageNumber = 0;
                m_IntermediatePageNumber = null;

                OnPropertyChanged("PageNumber");
                OnPropertyChanged("SubPageNumber");
                OnPropertyChanged("SubPageCount");

                // Refresh runs before the timer starts, so the page shows at once rather than
                // after the first one-second tick.
                Refresh();
                m_Timer.Enabled = true;
              }
            }
        }

        public int PageNumber
        {
            get { return TeletextDecoder.Bcd2Dec(PageNumberBCD); }
            set 
            {
                // Values outside 100 to 898 are ignored, leaving the current page in place.
                if (TeletextConstants.MIN_PAGE_NR <= value && value < TeletextConstants.MAX_PAGE_NR)
                {
                    PageNumberBCD = TeletextDecoder.Dec2Bcd(value);
                }
            }
        }

        public string IntermediatePageNumber
        {
            get { return m_IntermediatePageNumber; }
            set
            {
                // Not locked and raises no event of its own; Refresh shows the digits. A non-null
                // value needs at least three characters, because Refresh reads indexes 0 to 2.
                m_IntermediatePageNumber = value;
                Refresh();
            }
        }

        #endregion

        #region SubPageNumber

        public int SubPageNumber
        {
            get { return m_SubPageNumber + 1; }
            set
            {
              lock (this)
              {
                // Out-of-range values are ignored; with 3 subpages, setting 3 stores 2 and setting
                // 4 does nothing.
                if (1 <= value && value <= SubPageCount)
                {
                    m_SubPageNumber = value - 1;
                    OnPropertyChanged("SubPageNumber");
                    Refresh();
                }
              }
            }
        }

        #endregion

        #region SubPageCount

        public int SubPageCount
        {
            get 
            { 
                // No page chosen yet, so the decoder is not asked.
                if (m_PageNumber <= 0)
                {
                    return 0;
                }

                return m_Decoder.GetSubPageCount(m_PageNumber);
            }
        }

        #endregion

        #region SubPagesReceived

        public byte[] SubPagesReceived
        {
            get { return m_Decoder.GetReceivedSubPages(m_PageNumber); }
        }

        #endregion

        #region Page

        public TeletextPage Page
        {
            get { return m_Page; }
        }

        #endregion

        #region PageBitmap

        public Bitmap PageBitmap
        {
            get { return m_Renderer.PageBitmap; }
        }

        #endregion

        #region DisplayHiddenSymbols

        private bool m_DisplayHiddenSymbols = true;

        public bool DisplayHiddenSymbols
        {
            get { return m_DisplayHiddenSymbols; }
            set 
            {
                m_DisplayHiddenSymbols = value;
                OnPropertyChanged("DisplayHiddenSymbols");
                Render();
            }
        }

        #endregion

        #region TableOfContent

        public TeletextMenu TableOfContent
        {
            get
            {
                TeletextMenu toc;
                lock (this)
                {
                    toc = m_Decoder.GetTableOfContent();
                }
                return toc;
            }
        }

        public void FireTableOfContent()
        {
            OnPropertyChanged("TableOfContent");
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region OnTimerElapsed

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Refresh();
        }

        #endregion

        #region Refresh

        private void Refresh()
        {
          lock (this)
          {
            m_Page = m_Decoder.GetPage(m_PageNumber, m_SubPageNumber);

            if (m_Page != null)
            {
                m_Page.Characters[0].Code = 0x5F; // hide page number

                // Typed digits replace columns 8 to 10: '4' (0x34) becomes 0x34 - 0x30 + 0x10 =
                // 0x14, which lies between CODE_ZERO and CODE_NINE.
                if (m_IntermediatePageNumber != null)
                {
                    m_Page.Characters[8].Code = m_IntermediatePageNumber[0] - 0x30 + 0x10;
                    m_Page.Characters[9].Code = m_IntermediatePageNumber[1] - 0x30 + 0x10;
                    m_Page.Characters[10].Code = m_IntermediatePageNumber[2] - 0x30 + 0x10;
                }

                TeletextHeader header = m_Decoder.GetHeader();
                if (header != null)
                {
                    // Columns 11 to 39 of row 0 are taken from the decoder's latest header, so
                    // that part follows the current header on every refresh rather than the one
                    // stored with the page.
                    for (int i = 11; i < TeletextConstants.COL_COUNT; i++)
                    {
                        m_Page.Characters[i] = header.Characters[i];
                    }
                }
            }
            // Raised even when the decoder has no page and Page is null; Render then leaves the
            // previous bitmap as it was.
            OnPropertyChanged("Page");
            Render();
          }
        }

        #endregion

        #region Render

        /// <summary>
        /// Draws only when a page exists but always announces PageBitmap; it takes no lock itself,
        /// relying on Refresh's lock when called from there.
        /// </summary>
        private void Render()
        {
            if (m_Page != null)
            {
                m_Renderer.Render(m_Page, DisplayHiddenSymbols);
            }

            OnPropertyChanged("PageBitmap");
        }

        #endregion

        #region SaveTeletextBitmap

        private void SaveTeletextBitmap()
        {
            const string formatString = "{0} {1}-{2} {3}.jpg";

            // Relative name, so the file goes to the process's current directory; the millisecond
            // timestamp keeps repeated saves apart.
            string filename = string.Format(formatString, Channel.DisplayName, PageNumber, SubPageNumber, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff"));

            m_Renderer.PageBitmap.Save(filename, ImageFormat.Jpeg);
        }

        #endregion

        #region SaveTeletextPage

        private void SaveTeletextPage()
        {
            const string formatString = "{0} {1}-{2} {3}.txt";

            string filename = string.Format(formatString, Channel.DisplayName, PageNumber, SubPageNumber, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff"));

            StreamWriter outputFile = new StreamWriter(filename);
            try
            {
                int n = 0;
                // Writes the page as plain text, one line per 40 characters to match COL_COUNT.
                foreach (TeletextChar ch in m_Page.Characters)
                {
                    outputFile.Write(ch.WideChar);
                    if (++n % 40 == 0)
                    {
                        outputFile.Write(Environment.NewLine);
                        n = 0;
                    }
                }
            }
            finally
            {
                if (outputFile != null)
                    outputFile.Dispose();
            }
        }

        #endregion
    }
}
