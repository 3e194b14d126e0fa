/*
 * Front end for teletext access: one TeletextAdapter is shared by a TeletextParser for pages and
 * headers and by the TOP and FLOF parsers for the table of contents. GetPage and GetHeader swallow
 * every exception and return null on failure; a successful GetPage also passes the page to the
 * FLOF parser, so its menu grows as pages are viewed. Changing VbiDecoder or Channel resets the
 * FLOF menu. GetTableOfContent prefers the TOP menu and falls back to FLOF.
 */
using System;

namespace WELTETIX.TV.Teletext
{
    public class TeletextDecoder
    {
        #region constructor/destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TeletextDecoder"/> class.
        /// </summary>
        public TeletextDecoder()
        {

            // The adapter is built first because all three parsers take it and read from the same
            // source.
            ttxAdapter      = new TeletextAdapter();
            ttxParser       = new TeletextParser(ttxAdapter);
            ttxTopParser    = new TeletextTOP(ttxAdapter);
            ttxFlofParser   = new TeletextFLOF(ttxAdapter);
        }

        #endregion

        #region routines

        public WELTETIX.TV.PvrManager.IVbiDecoder VbiDecoder
        {
            get { return ttxAdapter.VbiDecoder; }
            set 
            { 
                ttxAdapter.VbiDecoder = value; 
                // Switching decoder also clears the channel, then drops the FLOF entries gathered
                // from the previous source.
                ttxAdapter.Channel = null;
                ttxFlofParser.Reset();
            }
        }

        public WELTETIX.TV.Channels.IDeviceChannel Channel
        {
            get { return ttxAdapter.Channel; }
            set 
            { 
                ttxAdapter.Channel = value; 
                ttxFlofParser.Reset();
            }
        }



        /// <summary>
        /// Packs a decimal number into one decimal digit per hex nibble: 123 gives x=3, y=2, hi=1,
        /// so (1&lt;&lt;8)+(2&lt;&lt;4)+3 = 0x123. Hundreds above 9 spill into the third nibble,
        /// e.g. 1000 gives 0xA00.
        /// </summary>
        public static int Dec2Bcd(int nPage) 
        {
            int x = nPage % 10; nPage /=10;
            int y = nPage % 10, hi;
            hi = nPage/10;
        
            return (( ( ( (hi) << 4) + y) << 4) + x);
        }

        /// <summary>
        /// Inverse of Dec2Bcd: 0x123 gives 3 + 2*10 + 1*100 = 123. Nibbles above 9 are not
        /// rejected, so 0x1F0 gives 0 + 15*10 + 100 = 250.
        /// </summary>
        public static int Bcd2Dec(int nPage) 
        {
            int x, y;

            x = nPage & 0xf; nPage >>= 4;
            y = nPage & 0xf; nPage >>= 4;
	        return x + y * 10 + nPage * 100;
        }

        public TeletextPage GetPage(int pageNumber, int subpageNumber)
        {
            try
            {
                TeletextPage ppPage = null;

                // ParsePage fills ppPage through ref; FLOF learns the page only when parsing
                // succeeded.
                if (ttxParser.ParsePage(pageNumber, subpageNumber, ref ppPage)) 
                {
                    ttxFlofParser.Update(pageNumber);
			        return ppPage;
		        }
            }
            catch(Exception) {}

	        return null;
        }

        public TeletextHeader GetHeader()
        {
            try
            {
                TeletextHeader pHeader = null;
                if( ttxParser.ParseHeader(ref pHeader, null, false) )
                    return pHeader;
            }
            catch(Exception) {}
            return null;
        }

        public TeletextMenu GetTableOfContent()
        {
            TeletextMenu pMenu = null;

	        // The FLOF menu is used only when TOP Update returns false, e.g. when the Basic TOP
	        // Table has not been received.
	        if( ttxTopParser.Update(ref pMenu) ) 
                return pMenu;

	        if( ttxFlofParser.GetMenu(ref pMenu) ) 
                return pMenu;

            return null;
        }
        #endregion

        #region properties

        public TeletextParser Parser
        {
            get { return ttxParser; }
        }

        public TeletextTOP TopParser
        {
            get { return ttxTopParser; }
        }

        public TeletextFLOF FlofParser
        {
            get { return ttxFlofParser; }
        }

        #endregion

        #region adapter methods

        /// <summary>
        /// These pass straight through to the shared adapter and add no handling of their own.
        /// </summary>
        public int GetPagesPerSec()
        {
            return ttxAdapter.GetPagesPerSec();
        }

        public int GetSubPageCount(int nPage)
        {
            return ttxAdapter.GetSubPageCount(nPage);
        }

        public int GetLastReceivedSubPage(int nPage)
        {
            return ttxAdapter.GetLastReceivedSubPage(nPage);
        }

        public byte[]  GetReceivedSubPages(int nPage) 
        {
            return ttxAdapter.GetReceivedSubPages(nPage);
        }


        #endregion
        public TeletextParser.Level Level
        {
            get { return ttxParser.TeletextLevel; }
            set { ttxParser.TeletextLevel = value; }
        }

        public void SetPreferredCodePage(int aLanguageCode)
        {
            ttxParser.SetPreferredCodePage(aLanguageCode);
        }
       
        #region variables
        private TeletextAdapter   ttxAdapter;     // Acces to the TT Source
        private TeletextParser    ttxParser;      // Theletext parser
        private TeletextTOP       ttxTopParser;   // TOP parser
        private TeletextFLOF      ttxFlofParser;  // FLOF parser
        #endregion
    }
}
