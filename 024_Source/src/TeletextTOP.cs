/*
 * Builds a table of contents from TOP data. Update reads the Basic TOP Table at 0x1F0, decodes an
 * 800-entry page-type inventory and up to 15 TOP page references, then reads each referenced
 * Advanced Information Table for 12-character page titles. It then walks the inventory in page
 * order, making each page of type 2-5 a top-level menu item and attaching following pages of type
 * 1, 6 or 7 as its children. The inventory and titles persist, so PaintPageLine24 can later
 * rewrite row 25 of a page with previous/next links; it does nothing unless the last Update
 * succeeded.
 */
using System;

namespace WELTETIX.TV.Teletext
{
    public class TeletextTOP
    {
        #region private properties
        TeletextAdapter m_ttxAdapter = null;
        Hamming m_Hamming = null;
        TeletextCharSet m_DefaultCharSet = null;

        /// <summary>
        /// Number of filled slots in m_MenuItems; GetMenuName and GetMenuItem search only these.
        /// </summary>
        int m_nMenuCount = 0;                     // Number of Menu-Items
        bool m_bTOPAvailble = false;               // TOP available

        /// <summary>
        /// Filled with one Hamming nibble per page slot, so values are 0-15 or -1; Update writes
        /// only the first 800 of the 840 ints.
        /// </summary>
        int[] m_Inventory = null;                 // TOP Inventory (3 bits per Page) 
        byte[]  m_rawBTT  = null;                 // Basic TOP Table
        byte[]  m_rawAIT  = null;                 // Advanced Information Table

        /// <summary>
        /// nType 1 entries are skipped and nType 2 entries name an AIT page to read; any other type
        /// ends the scan.
        /// </summary>
        class TopPage
        {
            public int nPage;
            public int nType;
            public TopPage() {}
        };

        int m_nCNI;

        // We are prepared for up to 15 TOP pages. 
        // At max we will see 3 start pages (bti), 12 multi pages (mpt) or 15 
        // n x block and group pages (ait).
        TopPage[] m_TopPages = null;

        /// <summary>
        /// Codes keeps the 12 localized title codes so PaintPageLine24 can write them straight into
        /// cells.
        /// </summary>
        class MenuItem
        {
            public int nPage;
            public string strName;
            public int[] Codes;
            public MenuItem() {}
        };

        /// <summary>
        /// 256 slots; each AIT page fills 44 (22 rows of two entries), so the sixth page is cut off
        /// at slot 255.
        /// </summary>
        MenuItem[] m_MenuItems = null;

        #endregion

        #region constructor

        public TeletextTOP(TeletextAdapter ttxAdapter)
        {
            m_ttxAdapter = ttxAdapter;
            m_Hamming = new Hamming();
            m_DefaultCharSet   = new TeletextCharSet();
            m_bTOPAvailble = false;

            m_Inventory = new int[840];
            m_TopPages = new TopPage[15];

            for(int i=0; i<15; i++)
            {
                m_TopPages[i] = new TopPage();
            }

            m_MenuItems = new MenuItem[256];
            for(int i=0; i<256; i++)
            {
                m_MenuItems[i] = new MenuItem();
                m_MenuItems[i].Codes = new int[12];
            }

            m_rawBTT = null;
            m_rawAIT = null;
            m_nCNI   = 0;
        }
        #endregion

        #region query routines
        /// <summary>
        /// QueryBasicTopTable
        /// </summary>
        protected bool QueryBasicTopTable() 
        {
            int nPage   = 0x1F0;                   // Basic TOP Table page
            m_rawBTT    = null;

            // ignore unecessary attribs
            byte[]  rawContent          = null;
            byte[]  rawPck27            = null;
            byte[]  rawPck26            = null;
            byte[]  pDRCS               = null;

            int nSubPages = m_ttxAdapter.GetSubPageCount(nPage);
            if (nSubPages == 0)
                return false;

            int nSubPage = m_ttxAdapter.GetLastReceivedSubPage(nPage);
            // The BTT arrives through the first ref, the one FLOF uses for page rows; the other
            // outputs are discarded.
            return m_ttxAdapter.GetPage( nPage, nSubPage, ref m_rawBTT, 
				                            ref rawContent, 
				                            ref rawPck27, 
				                            ref rawPck26, 
				                            ref pDRCS);
        }

        /// <summary>
        /// QueryAdvancedInformationTable
        /// </summary>
        protected bool QueryAdvancedInformationTable(int nPage) 
        {
            // Both are cleared first, so a failed query leaves no table or CNI from an earlier AIT
            // page.
            m_rawAIT    = null;
            m_nCNI      = 0;

            // ignore unecessary attribs
            byte[]  rawContent          = null;
            byte[]  rawPck27            = null;
            byte[]  rawPck26            = null;
            byte[]  pDRCS               = null;

            int nSubPages = m_ttxAdapter.GetSubPageCount(nPage);
            if (nSubPages == 0)
                return false;

            int nSubPage = m_ttxAdapter.GetLastReceivedSubPage(nPage);
            m_nCNI = m_ttxAdapter.GetCNI();

            return m_ttxAdapter.GetPage( nPage, nSubPage, ref m_rawAIT, 
				                            ref rawContent, 
				                            ref rawPck27, 
				                            ref rawPck26, 
				                            ref pDRCS);
        }
        #endregion
        #region conversion routines
        /// <summary>
        /// Same BCD conversions as TeletextDecoder's, used to move between inventory slots and page
        /// numbers.
        /// </summary>
        private int Dec2Bcd(int nPage) 
        {
            int x = nPage % 10; nPage /=10;
            int y = nPage % 10, hi;
            hi = nPage/10;

            return (((((hi) << 4) + y) << 4) + x);
        }

        private int Bcd2Dec(int nPage) 
        {
            int x, y;

            x   = nPage & 0xf; nPage >>= 4;
            y   = nPage & 0xf; nPage >>= 4;

            return x + y * 10 + nPage * 100;
        }

        #endregion

        // Menu title was assigned at index nPages[] rather than nPage
        // why?  TOP stands for "Table Of Pages".  Every hundred page has an
        // entry in this table.  If '131' is not available, we still want to
        // display 131-Teletext, though the actual page is empty.  Therefore
        // entries in this table can be referenced simply via their page number.
        /// <summary>
        /// GetMenuName
        /// </summary>
        public string GetMenuName(int nPage) 
        {
	        // Starts with the decimal page, 0x123 giving "123"; the first matching AIT entry
	        // appends " - " and its untrimmed 12-character title.
	        string strMenu = String.Format("{0}", Bcd2Dec(nPage));

            for (int i = 0; i < m_nMenuCount; ++i) 
            {
                if (m_MenuItems[i].nPage == nPage) 
                {
			        strMenu += " - " + m_MenuItems[i].strName;
                    return strMenu;
		        }
	        }
	        return strMenu;
        }

        /// <summary>
        /// GetMenuItem
        /// </summary>
        private MenuItem GetMenuItem(int nPage) 
        {
            // A found entry is returned itself, not a copy, so callers share the stored Codes
            // array.
            int i;
            for (i = 0; i < m_nMenuCount; ++i) 
            {
                if (m_MenuItems[i].nPage == nPage) 
                {
			        return m_MenuItems[i];
		        }
	        }

            // No menu entry found for this page. Create menu entry based on PageNumber
            MenuItem menuItem = new MenuItem();
            menuItem.Codes = new int[12];

            menuItem.Codes[3] = 16 + ((nPage >> 8) & 0x0f);
            menuItem.Codes[4] = 16 + ((nPage >> 4) & 0x0f);
            menuItem.Codes[5] = 16 + ((nPage >> 0) & 0x0f);;

	        return menuItem;
        }


        #region paint routines
        /// <summary>
        /// PaintPageLine24
        /// </summary>
        public void PaintPageLine24(int nPage, ref TeletextPage pPage)
        {
            // The page is left untouched unless the last Update succeeded.
            if (!m_bTOPAvailble) 
                return ;

            int nIndex      = Bcd2Dec(nPage) - 100;
            int nPageNext   = -1;

            // Next page of type 2-5 after the current slot, searched only up to slot 799; with
            // none found the current page is used. Example: at slot 20 with slot 21 type 1 and
            // slot 30 type 2, this finds 30 and the group search below finds 21.
            for (int p = nIndex + 1; (nPageNext == -1) && (p < 800) ; ++p) 
            {
                if( (nPageNext == -1) && (m_Inventory[p] >= 2 && m_Inventory[p] <= 5) ) 
                {
                    nPageNext = p;
                }
            }

            if (nPageNext == -1) 
                nPageNext = nIndex;

            int nPageNextGrp   = -1;

            // Any nonzero type counts, block pages and -1 decode failures included.
            for (int p = nIndex + 1; (nPageNextGrp == -1) && (p < 800) ; ++p) 
            {
                if (m_Inventory[p] != 0) 
                {
                    nPageNextGrp = p;
                }
            }

            if (nPageNextGrp == -1) 
                nPageNextGrp = nIndex;

            int nPagePrev = -1;

            // Same two searches backwards down to slot 0, falling back to the current page.
            for (int p = nIndex - 1; (nPagePrev == -1) && (p >= 0); --p) 
            {
                if( (nPagePrev == -1) && (m_Inventory[p] >= 2 && m_Inventory[p] <= 5) ) 
                {
                    nPagePrev = p;
                }
            }

            if (nPagePrev == -1) 
                nPagePrev = nIndex;

            int nPagePrevGrp = -1;

            for (int p = nIndex - 1; (nPagePrevGrp == -1) && (p >= 0); --p) 
            {
                if (m_Inventory[p] != 0) 
                {
                    nPagePrevGrp = p;
                }
            }

            if (nPagePrevGrp == -1) 
                nPagePrevGrp = nIndex;

            // Slots back to BCD pages, e.g. slot 30 gives 0x130.
            nPagePrev   = Dec2Bcd(nPagePrev+100);
            nPageNext   = Dec2Bcd(nPageNext+100);
            nPagePrevGrp = Dec2Bcd(nPagePrevGrp+100);
            nPageNextGrp = Dec2Bcd(nPageNextGrp+100);

            // Links 0-3 are previous group, next group, previous block and next block, all with
            // subpage 0; links 4 and 5 are untouched.
            pPage.QuickLinks[0].Page    = nPagePrevGrp;
            pPage.QuickLinks[0].SubPage = 0;

            pPage.QuickLinks[1].Page    = nPageNextGrp;
            pPage.QuickLinks[1].SubPage = 0;

            pPage.QuickLinks[2].Page    = nPagePrev;
            pPage.QuickLinks[2].SubPage = 0;

            pPage.QuickLinks[3].Page    = nPageNext;
            pPage.QuickLinks[3].SubPage = 0;


            // Only Codes of these items are read; a page without an AIT title falls back to
            // showing its digits.
            MenuItem itemNext = GetMenuItem(nPageNext);
            MenuItem itemPrev = GetMenuItem(nPagePrev);

            // Row 25 starts at cell 1000, so Characters must hold at least 1040 cells or indexing
            // throws.
            const int nLine = 25 * 40; // skip the first 25 lines
            TeletextChar pChar;

            for (int i = 0; i < 40; ++i) 
            {
		        pChar = pPage.Characters[nLine + i];

		        // Every cell is cleared, then cells 0-5, 6-11, 12-25 and 26-39 get their own
		        // colours; each background repeats its foreground with the 0x0f components lowered
		        // to 0x04.
		        pChar.Code = 0;
		        pChar.DiaMark = 0;

                if (i>=0 && i<6 )
                {
                    pChar.ForegroundColor = (uint)0x0f0f << 16;
                    pChar.BackgroundColor = (uint)0x0f04 << 16;
                }

                if (i>=6 && i<12 )
                {
                    pChar.ForegroundColor = 0x0f000f00u;
                    pChar.BackgroundColor = 0x0f000400u;
                }

                if (i>=12 && i<26 )
		        {
                    pChar.ForegroundColor = 0x0f0f0f00u;
                    pChar.BackgroundColor = 0x0f040400u;
		        }

                if (i>=26 && i<40 )
		        {
                    pChar.ForegroundColor = 0x0f000f0fu;
                    pChar.BackgroundColor = 0x0f000404u;
		        }
	        }

	        pChar = pPage.Characters[nLine + 0];
	        pChar.Code = 316;

	        // Previous group digits go to cells 2-4 as 16 + digit; 0x123 gives 17, 18, 19.
	        nPage = nPagePrevGrp;

	        pChar = pPage.Characters[nLine +  2];
	        pChar.Code = 16 + ((nPage >> 8) & 0x0f);
	        pChar = pPage.Characters[nLine +  3];
	        pChar.Code = 16 + ((nPage >> 4) & 0x0f);
	        pChar = pPage.Characters[nLine +  4];
	        pChar.Code = 16 + ((nPage >> 0) & 0x0f);

            // Next group digits go to cells 7-9 the same way.
            nPage = nPageNextGrp;

            pChar = pPage.Characters[nLine +  7];
            pChar.Code = 16 + ((nPage >> 8) & 0x0f);
            pChar = pPage.Characters[nLine +  8];
            pChar.Code = 16 + ((nPage >> 4) & 0x0f);
            pChar = pPage.Characters[nLine +  9];
            pChar.Code = 16 + ((nPage >> 0) & 0x0f);
            

	        pChar = pPage.Characters[nLine + 11];
            pChar.Code = 300;


	        // Previous block title codes fill cells 13-24 and the next block's fill 27-38; cells
	        // 12, 25, 26 and 39 stay at code 0.
	        for (int i = 0; i < 12; ++i) 
            {
		        pChar = pPage.Characters[nLine + 12 + 1 + i];
		        pChar.Code = itemPrev.Codes[i];
	        }
	        for (int i = 0; i < 12; ++i) 
            {
		        pChar = pPage.Characters[nLine + 26 + 1 + i];
		        pChar.Code = itemNext.Codes[i];
	        }
        }
        #endregion

        #region update routines

        /// <summary>
        /// Builds the menu from the TOP tables.
        /// </summary>
        public bool Update(ref TeletextMenu pMenu)
        {
            // Cleared first, so any failed Update also stops PaintPageLine24 from painting.
            m_bTOPAvailble = false;

	        if ( !QueryBasicTopTable() ) 
                return false;

            // Assigned before the checks below, so a false return can still leave the caller's
            // variable pointing at an empty menu.
            pMenu = new TeletextMenu();
	        m_nMenuCount = 0;

            // The BTT can be retransmitted with different lengths ( >= 840 bits)
	        if( m_rawBTT.Length < 40 * 24 )
	        {
                return false;
            }

            // Rows 1-20 give one type per byte: slot = (row - 1) * 40 + column, so row 1 column 0
            // is page 100 and row 20 column 39 is page 899.
            for (int l = 1; l <= 20; ++l) 
            {
                int offset = l * 40;
                for (int i = 0; i < 40; ++i) 
                {
                    m_Inventory[offset + i - 40] = m_Hamming.Hamming4Bit(m_rawBTT, offset + i);
                }
            }

            // Rows 21-23 hold five 8-byte entries each: Hamming12Rev at the entry start gives the
            // page, byte 7 the type. Row 22, k = 3 gives index 8 at offset 880 + 24 = 904.
            for (int l = 21; l <= 23; ++l) 
            {
                int offset = l * 40;
                for (int k = 0; k < 5; ++k) 
                {
                    int nIndex = (l - 21) * 5 + k;

		            m_TopPages[nIndex].nPage    = m_Hamming.Hamming12Rev(m_rawBTT, offset + k * 8);
		            m_TopPages[nIndex].nType    = m_Hamming.Hamming4Bit(m_rawBTT, offset + k * 8 + 7);
                }
            }

            int n = 0;
            // n counts AIT pages read so far; each owns the next 44 title slots.
            for (int l = 0; l < 15; ++l) 
            {
                if (m_TopPages[l].nType != 1) 
                {
                    if (m_TopPages[l].nType != 2) 
                        break;

                    int nPage = m_TopPages[l].nPage;
		            // An unreadable AIT stops the scan but keeps titles already read; a bad AIT
		            // header makes the whole Update fail.
		            if ( !QueryAdvancedInformationTable(nPage)) 
                        break;

		            int xhd0 = m_Hamming.Hamming8Bit(m_rawAIT, 0);
		            int xhd1 = m_Hamming.Hamming16Bit(m_rawAIT, 2);
		            int xhd2 = m_Hamming.Hamming8Bit(m_rawAIT, 6);

		            if (xhd0 == -1 || xhd1 == -1 || xhd2 == -1 ) 
                        return false;

		            m_DefaultCharSet.DecodeLanguage(xhd2, m_nCNI); 

                    // Each AIT row 1-22 holds two 20-byte entries: page number at the entry start,
                    // title in bytes 8-19. Example: n = 1, j = 3, i = 1 gives slot 44 + 4 + 1 =
                    // 49.
                    for (int j = 1; j <= 22; ++j) 
                    {
                        for (int i = 0; i < 2; ++i) 
                        {
				            int offset = j * 40 + i * 20;
				            int nIndex = n * 2 * 22 + (j - 1) * 2 + i;

				            // This break leaves only the i loop; later rows compute higher indices
				            // and break again, so nothing past slot 255 is written.
				            if (nIndex >= m_MenuItems.Length) 
                                break;

				            m_MenuItems[nIndex].nPage   = m_Hamming.Hamming12Rev(m_rawAIT, offset);
				            m_MenuItems[nIndex].strName = "";

                            for (int k = 0; k < 12; ++k) 
                            {
					            // Each title byte is cut to 7 bits and localized with the set
					            // chosen by DecodeLanguage, then stored both as a code for
					            // painting and as Unicode for names.
					            int nCode               = m_rawAIT[offset + 8 + k] & 0x7f;
					            int nChar               = m_DefaultCharSet.LocalizeChar(nCode, 0);
					            char szChar             = m_DefaultCharSet.ConvertCode2Unicode(nChar);

					            m_MenuItems[nIndex].Codes[k] = nChar;
					            m_MenuItems[nIndex].strName += szChar;
				            }
				            ++m_nMenuCount;
			            }
                    }
		            ++n;
                } // if (m_TopPages[l].nType != 1) 
            } // for (int l = 0; l < 15; ++l) 

            

            /* We scan through the TOP inventory (which can have up to 810 pages
		    in minicode format) and recognize blocks (5 entries) and groups.
		    For every block we see we check the preset AIT. This may cause conflicts
		    in the menu tree when two blocks point to groups that point to a common
		    page (e.g. block 1xx points to some group 1yy and block 2xx points 
		    to group 2yy which might link to some page 1yz. Think impossible? 
		    Just look at page 100.) */


	        TeletextMenuItem pTopMenuItem = null;
            for (int i = 0; i < 800; ++i) 
            {
                // -1 from a failed decode becomes 15 here and is ignored like the other unlisted
                // types.
                int nType = m_Inventory[i] & 0xf;

                // Types 2-5 open a new top-level item named by GetMenuName.
                if (nType >= 2 && nType <= 5) 
                {
			        int nPage = Dec2Bcd(i + 100);
			        pTopMenuItem = new TeletextMenuItem(0, nPage, GetMenuName(nPage));

                    pMenu.Items.Add(pTopMenuItem);
		        }
                else
                {
			        // Types 1, 6 and 7 become level-1 children of the latest top-level item,
			        // indented by three spaces; those before any top-level item are dropped, and
			        // types 0 and 8-15 are ignored.
			        if (pTopMenuItem != null) 
                    {
				        switch (nType) 
                        {
				            case 1:
                            case 6:
				            case 7: 
                                int nPage                   = Dec2Bcd(i + 100);
			                    TeletextMenuItem pMenuItem  = new TeletextMenuItem(1, nPage, "   "+GetMenuName(nPage));
				                pTopMenuItem.Items.Add(pMenuItem);
				                break;
				            default: 
                                break;
				        }
			        }
                }
	        }

	        // Set only after the whole table is decoded, enabling PaintPageLine24.
	        m_bTOPAvailble = true;
	        return true;
        }
        #endregion
    }
}
