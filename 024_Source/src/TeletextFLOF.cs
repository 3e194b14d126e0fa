/*
 * Builds a menu from FLOF navigation: Update fetches the last received subpage of a page, decodes
 * packet 27 into six quick links, then stores the coloured labels of row 24 as menu names for the
 * pages those links point to. Entries sit in an 800-slot array indexed by decimal page minus 100
 * and persist across calls until Reset, so the menu grows as more pages are visited. A label found
 * on two different pages is blacklisted and dropped from both. GetMenu turns the enabled slots
 * into a flat TeletextMenu in page order.
 */
using System;
using System.Collections.Specialized;

namespace WELTETIX.TV.Teletext
{
    public class TeletextFLOF
    {
        #region private properties
        TeletextAdapter m_ttxAdapter;
        Hamming m_Hamming;
        TeletextCharSet m_DefaultCharSet;
        
        /// <summary>
        /// Page last passed to Update; DecodeLinking takes its magazine digit from bits 8 and up,
        /// so it is expected in BCD such as 0x123.
        /// </summary>
        int         m_nPage;
        /// <summary>
        /// Raw page rows at 40 bytes each; ParseLine24 reads row 24 from offset 960.
        /// </summary>
        byte[]      m_rawContent;
        /// <summary>
        /// Packet 27 bytes; a zero first byte means the packet was not received.
        /// </summary>
        byte[]      m_rawPck27;
        /// <summary>
        /// Read with each page fetch and combined with the header language bits to choose the
        /// character set for labels.
        /// </summary>
        int         m_nCNI;

        class MenuItem
        {
            /// <summary>
            /// 0 marks a free or disabled slot, 1 an entry GetMenu will list.
            /// </summary>
            public int nLevel;
            public string strName;
            public MenuItem() { }
        };

        MenuItem[]  m_MenuItems;
        /// <summary>
        /// Labels seen on more than one page; once listed a label is refused until Reset clears the
        /// list.
        /// </summary>
        StringCollection m_BlackList;
        TeletextLink[] m_QuickLinks;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TeletextFLOF"/> class.
        /// </summary>
        /// <param name="ttxAdapter">The TTX adapter.</param>
        public TeletextFLOF(TeletextAdapter ttxAdapter)
        {
            m_ttxAdapter = ttxAdapter;
            m_Hamming = new Hamming();
            m_DefaultCharSet = new TeletextCharSet();

            m_QuickLinks = new TeletextLink[6];
            for (int i = 0; i < 6; ++i)
                m_QuickLinks[i] = new TeletextLink();

            m_nPage = 100;
            m_BlackList = new StringCollection();

            // Every page (100 - 899 = 800) has its menu entry
            m_MenuItems = new MenuItem[800];
            for (int i = 0; i < 800; ++i)
                m_MenuItems[i] = new MenuItem();
        }
        #endregion

        #region query routines
        /// <summary>
        /// Fetches the last received subpage of a level one page.
        /// </summary>
        /// <param name="nPage">The page.</param>
        protected bool QueryLevelOnePage(int nPage)
        {
            // Cleared first so decoding never works on rows or links left over from the previous
            // page.
            m_rawContent = null;
            m_rawPck27 = null;

            // ignore unecessary attribs
            byte[] rawPck28 = null;
            byte[] rawPck29 = null;
            byte[] pDRCS = null;

            int nSubPages = m_ttxAdapter.GetSubPageCount(nPage);
            // No subpage received yet, so there is nothing to decode.
            if (nSubPages == 0)
                return false;

            m_nCNI = m_ttxAdapter.GetCNI();
            int nSubPage = m_ttxAdapter.GetLastReceivedSubPage(nPage);
            // Packets 28, 29 and DRCS are requested only because GetPage fills them through ref;
            // they are discarded.
            return m_ttxAdapter.GetPage(nPage, nSubPage, ref m_rawContent,
                                            ref rawPck28,
                                            ref m_rawPck27,
                                            ref rawPck29,
                                            ref pDRCS);
        }
        #endregion

        #region decoder routines
        /// <summary>
        /// Decode_Linking
        /// </summary>
        public bool DecodeLinking()
        {
            // Packet 27/0 does not exist. Trigger blocks are NOT transmitted.
            if (m_rawPck27[0] == 0)
            {
                // 0xff in the low byte is the empty-link value ParseLine24 tests, so stale links
                // from the previous page are not reused.
                for (int i = 0; i < 6; ++i)
                {
                    m_QuickLinks[i].Page = 0xff;
                    m_QuickLinks[i].SubPage = 0x3f7f;
                }
                return false;
            }

            // Each of the six links uses six bytes from offset 6*i+1: two Hamming 4-bit nibbles
            // give the page's units and tens digits, then a 16-bit Hamming value carries the
            // subpage and the relative magazine bits.
            for (int i = 0; i < 6; ++i)
            {
                int nGroup = m_Hamming.Hamming4Bit(m_rawPck27, 6 * i + 1);
                int nModel = m_Hamming.Hamming4Bit(m_rawPck27, 6 * i + 2);
                int nPage = m_Hamming.Hamming16Bit(m_rawPck27, 6 * i + 3);

                int nPageHi = m_nPage >> 8;

                // Magazine 8 is handled as 0 so the three-bit XOR below stays in range, and a
                // result of 0 is turned back into 8.
                if (nPageHi == 8)
                    nPageHi = 0;

                // Gathers three bits: bit 7 becomes bit 0 and bits 14-15 become bits 1-2. From
                // page 0x1xx, _link 0 keeps magazine 1 and _link 3 gives 1^3 = 2; from page 0x8xx,
                // _link 0 gives 0 and thus 8.
                int _link = ((nPage & 0x80) >> 7) | ((nPage & 0xc000) >> 13);
                nPageHi = nPageHi ^ _link;
                if (nPageHi == 0)
                    nPageHi = 8;

                m_QuickLinks[i].Page = (nPageHi << 8) | (nModel << 4) | nGroup;
                // SubPage keeps the whole 16-bit value, magazine bits included.
                m_QuickLinks[i].SubPage = nPage;
            }
            return true;
        }

        /// <summary>
        /// Same BCD packing as TeletextDecoder.Dec2Bcd, used by GetMenu to turn slots back into
        /// page numbers.
        /// </summary>
        private int Dec2Bcd(int nPage)
        {
            int x = nPage % 10; nPage /= 10;
            int y = nPage % 10, hi;
            hi = nPage / 10;

            return (((((hi) << 4) + y) << 4) + x);
        }

        /// <summary>
        /// Bcd2Dec
        /// </summary>
        private int Bcd2Dec(int nPage)
        {
            int x, y;

            x = nPage & 0xf; nPage >>= 4;
            y = nPage & 0xf; nPage >>= 4;
            return x + y * 10 + nPage * 100;
        }

        /// <summary>
        /// IsMenuItemDouble
        /// </summary>
        private int IsMenuItemDouble(int nPage, string strName)
        {
            // nPage is a slot index here, not a page number. Returns the first other enabled slot
            // with an identical name, or -1; disabled slots never match.
            for (int i = 0; i < 800; ++i)
            {
                if (nPage != i && m_MenuItems[i].nLevel != 0 && m_MenuItems[i].strName == strName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// AddMenuItem
        /// </summary>
        private bool AddMenuItem(int nPage, byte[] content, int nSize)
        {
            // BCD page to slot: 0x123 gives 123 and slot 23. A page decoding below 100 or above
            // 899 is refused; 0x8FF decodes to 965, slot 865, and is refused.
            nPage = Bcd2Dec(nPage) - 100;
            if (nPage < 0 || nPage >= m_MenuItems.Length)
                return false;

            // Build up string and convert native teletext code
            // to Unicode.
            string strName = "";
            for (int i = 0; i < nSize; ++i)
            {
                // The bytes were already cut to 7 bits by ParseLine24; the colour byte that opened
                // the label is converted along with the text.
                int nChar = (int)m_DefaultCharSet.LocalizeChar(content[i], 0);
                Char c = m_DefaultCharSet.ConvertCode2Unicode(nChar);

                strName += c;
            }

            // Remove leading and trailing whitespaces
            strName = strName.Trim();

            // Is this menu item on our blacklist? (Non transparent spaces, etc.)
            if (m_BlackList.Contains(strName))
                return false;

            // Otherwise scan for different pages that have the same entry.
            // Must be the same, otherwise some Future EPG or weather pages show up in the list.


            int nConflict = IsMenuItemDouble(nPage, strName);
            // Disables the other page's entry and blacklists the name, so neither page keeps it;
            // later pages with that label are stopped by the blacklist check above.
            if (nConflict != -1)
            {
                m_MenuItems[nConflict].nLevel = 0;
                m_BlackList.Add(strName);
                return false;
            }

            // We found an empty quick link. Before assigning it to the menu entry,
            // make sure that there was not a previous one.

            if (m_MenuItems[nPage].strName == null || strName.Length >= m_MenuItems[nPage].strName.Length)
            {
                m_MenuItems[nPage].strName = strName;
                m_MenuItems[nPage].nLevel = 1;
            }
            return true;
        }

        /// <summary>
        /// ParseLine24
        /// </summary>
        private bool ParseLine24()
        {
            // Row 24 starts at byte 960, so m_rawContent must hold at least 1000 bytes.
            const int nRowQuickLink = 24;

            // Split line 24 into the four colored quick link labels.
            int i = 0;
            int nLeft = 0;
            byte[] pszLeft = new byte[40];
            
            int nMiddle = 0;
            byte[] pszMiddle = new byte[40];

            int Right = 0;
            byte[] pszRight = new byte[40];

            int nFourth = 0;
            byte[] pszFourth = new byte[40];


            for (int n = 0; n < 40; ++n)
            {
                int offset = 40 * nRowQuickLink;
                byte c = (byte)(m_rawContent[offset + n] & 0x7f);
                switch ((TeletextCode)c)
                {
                    case TeletextCode.ttxAlphaRed:
                    case TeletextCode.ttxMosaicsRed:
                        i = 1;
                        break;
                    case TeletextCode.ttxAlphaGreen:
                    case TeletextCode.ttxMosaicsGreen:
                        i = 2;
                        break;
                    case TeletextCode.ttxAlphaYellow:
                    case TeletextCode.ttxMosaicsYellow:
                        i = 3;
                        break;
                    case TeletextCode.ttxAlphaBlue:
                    case TeletextCode.ttxAlphaCyan:
                    case TeletextCode.ttxMosaicsBlue:
                    case TeletextCode.ttxMosaicsCyan:
                        i = 4;
                        break;
                    // Magenta does not switch labels, so magenta text joins the label already
                    // being collected.
                    case TeletextCode.ttxAlphaMagenta:
                    case TeletextCode.ttxMosaicsMagenta:
                        break;
                    default: break;
                }
                switch (i)
                {
                    case 1: // red
                        pszLeft[nLeft++] = c;
                        break;
                    case 2: // green
                        pszMiddle[nMiddle++] = c;
                        break;
                    case 3: // yellow
                        pszRight[Right++] = c;
                        break;
                    case 4: // blue or cyan
                        pszFourth[nFourth++] = c;
                        break;
                    default:
                        break;
                }
            }

            // Only links 0-3 map to the red, green, yellow and blue/cyan labels; links 4 and 5 are
            // not used here. AddMenuItem results are ignored, so this method returns true in every
            // case.
            if ((this.m_QuickLinks[0].Page & 0xff) != 0xff)
            {
                this.AddMenuItem(this.m_QuickLinks[0].Page, pszLeft, nLeft);
            }
            if ((this.m_QuickLinks[1].Page & 0xff) != 0xff)
            {
                this.AddMenuItem(this.m_QuickLinks[1].Page, pszMiddle, nMiddle);
            }
            if ((this.m_QuickLinks[2].Page & 0xff) != 0xff)
            {
                this.AddMenuItem(this.m_QuickLinks[2].Page, pszRight, Right);
            }
            if ((this.m_QuickLinks[3].Page & 0xff) != 0xff)
            {
                this.AddMenuItem(this.m_QuickLinks[3].Page, pszFourth, nFourth);
            }
            return true;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Disables all slots and empties their names, which AddMenuItem's length check then
            // accepts; clearing the blacklist lets formerly conflicting labels in again.
            for (int i = 0; i < 800; ++i)
            {
                MenuItem menuItem = m_MenuItems[i];
                menuItem.nLevel = 0;
                menuItem.strName = string.Empty;
            }
            m_BlackList.Clear();
        }

        #endregion

        #region properties
        /// <summary>
        /// GetMenu
        /// </summary>
        public bool GetMenu(ref TeletextMenu pMenu)
        {
            bool bEntryFound = false;
            // First pass exists only to return false without creating an empty menu; pMenu is left
            // untouched in that case.
            for (int i = 0; i < 800; ++i)
            {
                if (m_MenuItems[i].nLevel > 0)
                {
                    bEntryFound = true;
                    break;
                }
            }

            if (!bEntryFound)
                return false;

            pMenu = new TeletextMenu();

            for (int i = 0; i < 800; ++i)
            {
                if (m_MenuItems[i].nLevel > 0)
                {
                    // Slot back to a BCD page: slot 23 gives 123 and 0x123. Every item has level
                    // 0, so the FLOF menu has no hierarchy.
                    TeletextMenuItem menuItem = new TeletextMenuItem(0, Dec2Bcd(i + 100), m_MenuItems[i].strName);
                    pMenu.Items.Add(menuItem);
                }
            }
            return true;
        }


        /// <summary>
        /// Update
        /// </summary>
        public bool Update(int nPage)
        {
            m_nPage = nPage;
            if (!QueryLevelOnePage(m_nPage))
                return false;

            // Decodes header bytes at offsets 0, 2 and 6; any -1 from an uncorrectable byte
            // aborts. Only hd2 is used, with the CNI, to pick the label character set.
            int hd0 = m_Hamming.Hamming8Bit(m_rawContent, 0);
            int hd1 = m_Hamming.Hamming16Bit(m_rawContent, 2);
            int hd2 = m_Hamming.Hamming8Bit(m_rawContent, 6);

            if (hd0 == -1 || hd1 == -1 || hd2 == -1)
                return false;

            m_DefaultCharSet.DecodeLanguage(hd2, m_nCNI);

            // Returns false when packet 27 is absent, so pages without FLOF links add nothing.
            if (!DecodeLinking())
                return false;

            //Enter the decoded linking items to our menu list.
            if (!ParseLine24())
                return false;

            return true;
        }
        #endregion
    }
}
