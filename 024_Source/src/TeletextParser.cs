/*
 * Decodes teletext pages fetched from a TeletextAdapter into TeletextPage or TeletextHeader
 * objects, turning each 40-byte raw row into 40 TeletextChar cells that carry code, colours and
 * display attributes. ParsePage drives the work in a fixed order. It fetches the page, its extra
 * packets and the magazine organisation table, then loads character sets and colour redefinitions
 * from packets 29 and 28. Next it runs the level 1 serial-attribute pass, then replays packet 26
 * triplets that recolour or replace cells in place, then decodes quick links from packet 27 and,
 * at levels 2.5 and 3.5, expands DRCS glyph bitmaps. Triplets can pull in objects from POP pages
 * and DRCS pages located through the table. Almost all decoding state lives in fields and carries
 * between calls: raw buffers, active position, origin modifier, object type, adaptive and passive
 * attributes, and the colour table.
 */
using System;

namespace WELTETIX.TV.Teletext
{
    /// <summary>
    /// One instance keeps every buffer and decoding flag in fields, so each ParsePage or
    /// ParseHeader call overwrites what the previous call left, and the protected handlers read
    /// that shared state instead of taking it as arguments.
    /// </summary>
    public class TeletextParser
    {
        // public types
        public enum Level
        {
            Level1_0,  // only page 8xx (essential for all decoders)
            Level1_5,  // up to format 39 (strongly recommended)
            Level2_5,  // up to DRCS format 39 (recommended)
            Level3_5   // up to DRCS format 45
        }

        // private types
        private enum ObjectType
        {
            /// <summary>
            /// As the first member this is the zero value, so m_eObjectType starts as active until
            /// an object invocation changes it; nothing in ParsePage resets it between pages.
            /// </summary>
            objtypeActive,
            objtypeAdaptive,
            objtypePassive
        }

        /// <summary>
        /// Sets up the two character sets, the Hamming decoder, six reusable link objects and a
        /// 32-entry colour table that stays all zero until the first ParsePage copies the defaults
        /// in. The level defaults to 2.5, so packets 26–29 and DRCS data are decoded unless a
        /// caller lowers it.
        /// </summary>
        public TeletextParser(TeletextAdapter ttxAdapter)
        {
            m_ttxAdapter = ttxAdapter;

            m_DefaultCharSet = new TeletextCharSet();
            m_SecondCharSet  = new TeletextCharSet();
            m_Hamming        = new Hamming();

            // Create the 6 quick links
            m_QuickLinks = new TeletextLink[6];
            for (int i = 0; i < 6; i++)
                m_QuickLinks[i] = new TeletextLink();

            m_CLUT               = new uint[32];
            m_FullRowColors      = new int[nMaxRows];
            m_nxActivePosition   = 0;
            m_nyActivePosition   = 0;
            m_nxOriginModifier   = 0;
            m_nyOriginModifier   = 0;
            m_Level              = Level.Level2_5;
            m_nPreferredCodePage = 0;
        }

        public Level TeletextLevel
        {
            get { return m_Level; }
            set { m_Level = value; }
        }

        // private methods
        protected bool QueryTeletextPage(int nPage, int nSubPage)
        {
            // Reset the page pointer
            m_rawContent = null;
            // All five buffers are cleared before the adapter call, so a failed fetch cannot leave
            // another page's packets behind; the CNI is read on every fetch and later handed with
            // the control bits to the default character set.
            m_rawPck26 = null;
            m_rawPck27 = null;
            m_rawPck28 = null;
            m_rawPck29 = null;

            // Read CNI
            m_nCNI = m_ttxAdapter.GetCNI();

            // Read the page
            if (!m_ttxAdapter.GetPage(nPage, nSubPage, ref m_rawContent, ref m_rawPck26, ref m_rawPck27, ref m_rawPck28, ref m_rawPck29))
                return false;

            // Success here only means the adapter filled the buffers; ParsePage still rejects the
            // page if its header bytes fail Hamming decoding.
            return true;
        }

        /// <summary>
        /// Fetches only the header row and packet 29, so packets 26–28 stay null after the reset;
        /// ParseHeader runs only the level 1 pass, which does not read them.
        /// </summary>
        protected bool QueryTeletextHeader()
        {
            // Reset the page pointer
            m_rawContent = null;
            m_rawPck26 = null;
            m_rawPck27 = null;
            m_rawPck28 = null;
            m_rawPck29 = null;

            // Read CNI
            m_nCNI = m_ttxAdapter.GetCNI();

            // Read the page
            if (!m_ttxAdapter.GetHeader(ref m_rawContent, ref m_rawPck29))
                return false;

            return true;
        }

        /// <summary>
        /// Keeps the magazine digit and forces the low two digits to 0xFE; since &amp; binds
        /// tighter than |, page 0x123 gives 0x100 | 0xFE = 0x1FE. The most recently received
        /// subpage is fetched and only its body is kept. m_bMOT records the outcome, and every MOT
        /// lookup returns 0 while it is false.
        /// </summary>
        protected bool QueryMOTPage(int nPage)
        {
            int nMotPage = nPage & 0xf00 | 0xfe;

            m_rawMOTContent = null;
            m_bMOT          = false;

            byte[] dummy1 = null;
            byte[] dummy2 = null;
            byte[] dummy3 = null;
            byte[] dummy4 = null;

            // A page with no subpages in the adapter counts as absent, leaving m_bMOT false.
            int nSubCount = m_ttxAdapter.GetSubPageCount(nMotPage);
            if (nSubCount == 0)
                return false;

            int nSubPage = m_ttxAdapter.GetLastReceivedSubPage(nMotPage);

            m_bMOT = m_ttxAdapter.GetPage(nMotPage, nSubPage, ref m_rawMOTContent, ref dummy1, ref dummy2, ref dummy3, ref dummy4);

            return m_bMOT;
        }

        /// <summary>
        /// Fetches an object page and its packet 26 into the POP buffers that SetObjectInvocation
        /// reads. Pages are limited to 0x100–0x8FF and subpages to 0–15, the range the four-bit
        /// subpage field of an invocation produces; out-of-range requests fail without calling the
        /// adapter.
        /// </summary>
        protected bool QueryPOPPage(int nPage, int nSubPage)
        {
            // Reset the page pointer
            m_rawPOPContent = null;
            m_rawPOPPck26 = null;
            m_bPOP = false;

            if (nPage < 0x100 || nPage >= 0x900)
                return false;

            if (nSubPage < 0 || nSubPage >= 0x10)
                return false;

            byte[] dummy1 = null;
            byte[] dummy2 = null;
            byte[] dummy3 = null;

            // The fetch is refused when the adapter reports fewer subpages than the requested
            // subpage number.
            int nSubCount = m_ttxAdapter.GetSubPageCount(nPage);
            if (nSubCount < nSubPage)
                return false;

            m_bPOP = m_ttxAdapter.GetPage(nPage, nSubPage, ref m_rawPOPContent, ref m_rawPOPPck26, ref dummy1, ref dummy2, ref dummy3);
            return m_bPOP;
        }

        /// <summary>
        /// Reads the global object page link from the MOT body at offset 0x2F8, which is row 19,
        /// column 0 of the 40-column layout. The first three nibbles give magazine, tens and units,
        /// and magazine 0 maps to 8, so nibbles 0, 5 and A yield page 0x85A. The remaining bytes of
        /// the link are decoded and their values discarded.
        /// </summary>
        protected int GetGPOPPageNumber()
        {
            if (!m_bMOT)
                return 0;

            int nColumn = 0x2f8;
            int pu1 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 0);
            int pu2 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 1);
            int pu3 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 2);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 3);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 4);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 5);
            m_Hamming.Hamming8Bit(m_rawMOTContent, nColumn + 6);
            m_Hamming.Hamming8Bit(m_rawMOTContent, nColumn + 8);

            int nMagazineNumber = ((pu1 & 7) == 0) ? 8 : (pu1 & 7);
            int nPageNumber     = (nMagazineNumber << 8) | (pu2 << 4) | pu3;

            return nPageNumber;
        }

        /// <summary>
        /// Finds the local object page for nPage through the MOT. Each MOT row covers two tens
        /// digits and each page owns a pair of bytes, the first holding its POP link index. For
        /// page 0x123 the row is 1 + (0x20 &gt;&gt; 5) = 2 and the column is 0 * 10 + 3 = 3, so the
        /// nibble is read at 40 * 2 + 2 * 3 = 86. Units digits A–F have no slot and give 0.
        /// </summary>
        protected int GetPOPPageNumber(int nPage)
        {
            if (!m_bMOT)
                return 0;

            int nRow    = 0;
            int nColumn = 0;

            if ((nPage & 0xf) <= 9)
            {
                nRow    = 1 + ((nPage & 0xf0) >> 5);
                nColumn = (((nPage >> 4) & 1) * 10) + (nPage & 0xf);
            }
            else
                return 0;

            int pu = m_Hamming.Hamming4Bit(m_rawMOTContent, 40 * nRow + 2 * nColumn);
            if (pu == -1)
                return 0;

            // Only the low three bits index a link entry; 0 means no object page is assigned and
            // the method returns 0.
            int nP26Offset = pu & 7;
            if (nP26Offset == 0)
                return 0;

            // Link entries sit four to a row from row 19, ten bytes apart: index 5 gives row 19 +
            // 1 = 20 and slot 1, so the link starts at byte 40 * 20 + 1 * 10 = 810.
            nRow = 19 + (nP26Offset / 4);
            int nS = nP26Offset % 4;

            int nP1 = 40 * nRow + nS * 10;
            int pu1 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 0);
            int pu2 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 1);
            int pu3 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 2);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 3);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 4);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 5);
            m_Hamming.Hamming8Bit(m_rawMOTContent, nP1 + 6);
            m_Hamming.Hamming8Bit(m_rawMOTContent, nP1 + 8);

            // The page number is assembled as magazine, tens and units nibbles, with magazine 0
            // turned into 8; magazine 8, tens 2 and units 5 give 0x825.
            int nMagazineNumber = ((pu1 & 7) == 0) ? 8 : pu1;
            int nPageNumber     = (nMagazineNumber << 8) | (pu2 << 4) | pu3;

            return nPageNumber;
        }

        /// <summary>
        /// Like QueryPOPPage, but keeps packet 28 of the fetched page in m_rawDRCSPck28 and sets
        /// m_bDRCS. The body lands in m_rawDRCSContent, which DecodeDRCSPage later expands;
        /// ParsePage does not clear it, so it holds the last DRCS page fetched until the next DRCS
        /// query.
        /// </summary>
        protected bool QueryDRCSPage(int nPage, int nSubPage)
        {
            // Reset the page pointer
            m_rawDRCSContent = null;
            m_rawDRCSPck28 = null;
            m_bDRCS = false;

            if (nPage < 0x100 || nPage >= 0x900)
                return false;

            if (nSubPage < 0 || nSubPage >= 0x10)
                return false;

            byte[] dummy1 = null;
            byte[] dummy2 = null;
            byte[] dummy3 = null;

            int nSubCount = m_ttxAdapter.GetSubPageCount(nPage);
            if (nSubCount < nSubPage)
                return false;

            m_bDRCS = m_ttxAdapter.GetPage(nPage, nSubPage, ref m_rawDRCSContent, ref dummy1, ref dummy2, ref m_rawDRCSPck28, ref dummy3);
            return m_bDRCS;
        }

        /// <summary>
        /// Reads the global DRCS page link from MOT offset 0x348, row 21, column 0. Only four bytes
        /// are read: three nibbles for the page plus one spare. Magazine 0 again maps to 8.
        /// </summary>
        protected int GetGDRCSPageNumber()
        {
            if (!m_bMOT)
                return 0;

            int nColumn = 0x348;
            int pu1 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 0);
            int pu2 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 1);
            int pu3 = m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 2);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nColumn + 3);

            int nMagazineNumber = ((pu1 & 7) == 0) ? 8 : (pu1 & 7);
            int nPageNumber     = (nMagazineNumber << 8) | (pu2 << 4) | pu3;

            return nPageNumber;
        }

        /// <summary>
        /// Uses the same MOT slot as GetPOPPageNumber but reads the second byte of the page's pair,
        /// so for page 0x123 the nibble comes from offset 87. Its low three bits select a four-byte
        /// DRCS link in row 21, and index 2 starts at 40 * 21 + 2 * 4 = 848. Index 0 means no DRCS
        /// page and gives 0.
        /// </summary>
        protected int GetDRCSPageNumber(int nPage)
        {
            if (!m_bMOT)
                return 0;

            int nRow    = 0;
            int nColumn = 0;

            if ((nPage & 0xf) <= 9)
            {
                nRow    = 1 + ((nPage & 0xf0) >> 5);
                nColumn = (((nPage >> 4) & 1) * 10) + (nPage & 0xf);
            }
            else
                return 0;

            int pu = m_Hamming.Hamming4Bit(m_rawMOTContent, 40 * nRow + 2 * nColumn + 1);
            if (pu == -1)
                return 0;

            int nP28Offset = pu & 7;
            if (nP28Offset == 0)
                return 0;

            nRow = 21;
            int nS = nP28Offset;

            int nP1 = 40 * nRow + nS * 4;
            int pu1 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 0);
            int pu2 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 1);
            int pu3 = m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 2);
            m_Hamming.Hamming4Bit(m_rawMOTContent, nP1 + 3); // Spare byte

            int nMagazineNumber = ((pu1 & 7) == 0) ? 8 : (pu1 & 7);
            int nPageNumber     = (nMagazineNumber << 8) | (pu2 << 4) | pu3;

            return nPageNumber;
        }

        /// <summary>
        /// Paints pending adaptive-object colours and attributes over cells from the stored start
        /// (m_nxAdaptive, m_nyAdaptive) to the current position, origin modifier included, then
        /// makes the current position the new start. Each row in the span covers columns from the
        /// start column to the current column inclusive: start (5,2) and current (8,3) touch
        /// columns 5–8 of rows 2 and 3. A null cell ends only the rest of that row, and properties
        /// whose flag is false stay untouched.
        /// </summary>
        protected void FillAdaptive()
        {
            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            uint nAdaptiveForeground = m_CLUT[m_nAdaptiveForegound];
            uint nAdaptiveBackground = m_CLUT[m_nAdaptiveBackgound];

            int nOffset = nMaxColumns * m_nyAdaptive + m_nxAdaptive;
            TeletextChar pChar = m_pContent.Characters[nOffset];

            for (int y = m_nyAdaptive; y <= nyCurrent; y++)
            {
                for (int x = m_nxAdaptive; x <= nxCurrent; x++)
                {
                    int nOffsetRaw = nMaxColumns * y + x;
                    TeletextChar pCharMod = m_pContent.Characters[nOffsetRaw];
                    if (pCharMod == null)
                        break;

                    uint nForeground = nAdaptiveForeground;
                    uint nBackground = nAdaptiveBackground;
                    // Inversion is honoured only once display attributes have been set for this
                    // adaptive object; the swap paints the background index as foreground and the
                    // other way round.
                    if (m_bAdaptiveAttributes && m_bAdaptiveInvert)
                    {
                        nForeground = nAdaptiveBackground;
                        nBackground = nAdaptiveForeground;
                    }

                    if (m_bAdaptiveForegound)
                        pCharMod.ForegroundColor = nForeground;
                    if (m_bAdaptiveBackgound)
                        pCharMod.BackgroundColor = nBackground;
                    if (m_bAdaptiveAttributes)
                    {
                        // Boxed is stored in Invisible, the same flag DecodeLevel1Page clears
                        // between Start Box and End Box on inhibited pages.
                        pCharMod.Invisible        = m_bAdaptiveBoxed;
                        pCharMod.Conceal          = m_bAdaptiveConceal;
                        pCharMod.DoubleHeight     = m_bAdaptiveDoubleHeight;
                        pCharMod.DoubleWidth      = m_bAdaptiveDoubleWidth;
                        pCharMod.Underline        = m_bAdaptiveUnderline;
                    }
                }
            }

            m_nxAdaptive = nxCurrent;
            m_nyAdaptive = nyCurrent;
        }

        /// <summary>
        /// Applies a foreground CLUT index from a column-address triplet. Data must have bits 5 and
        /// 6 clear, leaving an index of 0–31; anything else is ignored without moving the position.
        /// A passive object only records the index for later characters. An adaptive one first
        /// flushes pending changes through FillAdaptive and then arms the new colour. An active
        /// object recolours the page directly.
        /// </summary>
        protected void SetForeGroundColor(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            if ((nData & 0x60) != 0)
                return;
            int nIndex = nData & 0x1f;

            m_nxActivePosition = nAddress;

            if (m_eObjectType == ObjectType.objtypePassive)
            {
                m_nPassiveForeground = nIndex;
                return;
            }

            if (m_eObjectType == ObjectType.objtypeAdaptive)
            {
                FillAdaptive();

                m_nAdaptiveForegound = nIndex;
                m_bAdaptiveForegound = true;

                return;
            }

            uint nForeground = m_CLUT[nIndex];

            // For an active object the colour runs rightwards from the addressed cell until the
            // raw row holds an alphanumeric or mosaic colour code. With the colour set at column
            // 10 of row 3 and a colour code at column 15, columns 10–14 change. Row 0, columns 0–7
            // count as spaces, as in the level 1 pass, since those bytes are header data.
            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;
            int nOffset = nMaxColumns * nyCurrent;

            TeletextChar pChar = m_pContent.Characters[nOffset + nxCurrent];
            pChar.ForegroundColor = nForeground;

            nxCurrent++;
            for (;nxCurrent < nMaxColumns; nxCurrent++)
            {
                int nData2 = ((nyCurrent == 0) && (nxCurrent < 8)) ? 0x20 : m_rawContent[nOffset + nxCurrent] & 0x7f;

                switch ((TeletextCode)(nData2))
                {
                    case TeletextCode.ttxAlphaBlack:
                    case TeletextCode.ttxAlphaRed:
                    case TeletextCode.ttxAlphaGreen:
                    case TeletextCode.ttxAlphaYellow:
                    case TeletextCode.ttxAlphaBlue:
                    case TeletextCode.ttxAlphaMagenta:
                    case TeletextCode.ttxAlphaCyan:
                    case TeletextCode.ttxAlphaWhite:
                    case TeletextCode.ttxMosaicsBlack:
                    case TeletextCode.ttxMosaicsRed:
                    case TeletextCode.ttxMosaicsGreen:
                    case TeletextCode.ttxMosaicsYellow:
                    case TeletextCode.ttxMosaicsBlue:
                    case TeletextCode.ttxMosaicsMagenta:
                    case TeletextCode.ttxMosaicsCyan:
                    case TeletextCode.ttxMosaicsWhite:
                    return;
                }

                pChar = m_pContent.Characters[nOffset + nxCurrent];
                pChar.ForegroundColor = nForeground;
            }

        }

        /// <summary>
        /// Writes a G1 mosaic into the addressed cell. The cell's Underline flag, which
        /// DecodeLevel1Page sets under separated graphics, selects the separated shapes. Codes
        /// 0x20–0x3F gain 0x60 and 0x60–0x7F gain 0x40, plus another 0x40 when separated. After
        /// subtracting 0x20, a contiguous 0x25 becomes Code 0x65 and a separated one 0xA5, the same
        /// values the level 1 pass stores for that mosaic. Other codes are stored less 0x20.
        /// </summary>
        protected void SetBlockMosaicFromG1(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = nAddress;

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            // Offsets past the character list built by DecodeLevel1Page are skipped, so addresses
            // beyond the decoded rows do nothing.
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                if (m_eObjectType == ObjectType.objtypeAdaptive)
                    FillAdaptive();

                TeletextChar pChar = m_pContent.Characters[nOffset];
                bool bSeparated = pChar.Underline;
                int nCode = 0x20;

                if (!bSeparated)
                {
                    if (nData >= 0x20 && nData <= 0x3f) nCode = nData + 0x60;
                    else if (nData >= 0x60 && nData <= 0x7f) nCode = nData + 0x40;
                    else nCode = nData;
                }
                else
                {
                    if (nData >= 0x20 && nData <= 0x3f) nCode = nData + 0x60 + 0x40;
                    else if (nData >= 0x60 && nData <= 0x7f) nCode = nData + 0x40 + 0x40;
                    else nCode = nData;
                }

                pChar.Code = nCode - 0x20;
                pChar.DiaMark = 0;

                // A passive object carries its own colours, which replace what the level 1 pass
                // left in the cell; other object types keep the cell's colours.
                if (m_eObjectType == ObjectType.objtypePassive)
                {
                    pChar.BackgroundColor = m_CLUT[m_nPassiveBackground];
                    pChar.ForegroundColor = m_CLUT[m_nPassiveForeground];
                }
            }
        }

        /// <summary>
        /// Background counterpart of SetForeGroundColor, with the same 0–31 index rule and
        /// object-type split. Here the active position moves before the data check, so a rejected
        /// triplet still relocates the cursor. For an active object the colour spreads right until
        /// the raw row holds Black Background or New Background, the two codes that change
        /// background in the level 1 pass.
        /// </summary>
        protected void SetBackgroundColor(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            int nIndex = (nData & 0x1f);

            m_nxActivePosition = nAddress;

            if ((nData & 0x60) != 0)
                return;

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;
            if (m_eObjectType == ObjectType.objtypePassive)
            {
                m_nPassiveBackground = nIndex;
                return;
            }

            if (m_eObjectType == ObjectType.objtypeAdaptive)
            {
                FillAdaptive();

                m_nAdaptiveBackgound = nIndex;
                m_bAdaptiveBackgound = true;

                return;
            }

            int nOffset         = nMaxColumns * nyCurrent;
            uint nBackground    = m_CLUT[nIndex];

            TeletextChar pChar = m_pContent.Characters[nOffset + nxCurrent];
            pChar.BackgroundColor = nBackground;

            nxCurrent++;
            for (; nxCurrent < nMaxColumns; nxCurrent++)
            {
                int nData2 = ((nyCurrent == 0) && (nxCurrent < 8)) ? 0x20 : m_rawContent[nOffset + nxCurrent] & 0x7f;

                switch ((TeletextCode)(nData2))
                {
                    case TeletextCode.ttxBlackBackground:
                    case TeletextCode.ttxNewBackground:
                    return;
                }

                pChar = m_pContent.Characters[nOffset + nxCurrent];
                pChar.BackgroundColor = nBackground;
            }
        }

        protected void SetPDCCursorColumnAndAnouncedStartingFinishingTimeMinutes(int nAddress, int nMode, int nData)
        {
        }

        protected void SetAdditionalFlashFunctions(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (     m_Level == Level.Level1_0
                  || m_Level == Level.Level1_5)
                return;
        }

        protected void SetModifiedG0AndG2CharSet(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (     m_Level == Level.Level1_0
                  || m_Level == Level.Level1_5)
                return;

        }

        /// <summary>
        /// Puts a G0 character into the addressed cell as data minus 0x20, so 0x41 becomes Code
        /// 0x21, and clears any diacritical mark; a passive object also imposes its colours.
        /// </summary>
        protected void SetCharacterFromG0(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = nAddress;

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                TeletextChar pChar = m_pContent.Characters[nOffset];
                pChar.Code = nData - 0x20;
                pChar.DiaMark = 0;

                if (m_eObjectType == ObjectType.objtypePassive)
                {
                    pChar.BackgroundColor = m_CLUT[m_nPassiveBackground];
                    pChar.ForegroundColor = m_CLUT[m_nPassiveForeground];
                }
            }
        }

        /// <summary>
        /// Places a G3 line-drawing character as data - 0x20 + 0xE0, so 0x30 becomes Code 0xF0,
        /// above the 0x00–0x5F range that G0 data produces; both dispatched modes share this
        /// handler. A passive object stamps its full attribute set: flashing unless steady,
        /// conceal, size bits 0 and 1 as double height and width, boxing as Invisible, and
        /// non-continuous as Underline.
        /// </summary>
        protected void SetLineDrawingFromG3(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = nAddress;

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                TeletextChar pChar = m_pContent.Characters[nOffset];
                pChar.Code = nData - 0x20 + 0xe0;
                pChar.DiaMark = 0;

                if (m_eObjectType == ObjectType.objtypePassive)
                {
                    pChar.BackgroundColor = m_CLUT[m_nPassiveBackground];
                    pChar.ForegroundColor = m_CLUT[m_nPassiveForeground];
                    pChar.Flashing        = !m_bPassiveSteady;
                    pChar.Conceal         = m_bPassiveConceal;
                    pChar.DoubleHeight    = ((m_nPassiveSize & 1) != 0);
                    pChar.DoubleWidth     = ((m_nPassiveSize & 2) != 0);
                    pChar.Invisible       = m_bPassiveBoxing;
                    pChar.Underline       = !m_bPassiveContinuous;
                }
            }
        }

        /// <summary>
        /// Decodes a display-attribute byte: bit 0 double height, bit 1 boxed, bit 2 conceal, bit 4
        /// invert, bit 5 underline and bit 6 double width; bit 3 is not read. FillAdaptive runs
        /// first, so cells up to this position receive the previous adaptive settings before the
        /// new ones are armed. Only an adaptive object keeps the decoded values; for other types
        /// the triplet just moves the position and flushes.
        /// </summary>
        protected void SetDisplayAttributes(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = nAddress;

            FillAdaptive();

            bool bDoubleHeight     = ((nData & 0x01) != 0);
            bool bBoxed            = ((nData & 0x02) != 0);
            bool bConceal          = ((nData & 0x04) != 0);
            bool bInvert           = ((nData & 0x10) != 0);
            bool bUnderline        = ((nData & 0x20) != 0);
            bool bDoubleWidth      = ((nData & 0x40) != 0);

            if (m_eObjectType == ObjectType.objtypePassive)
                return;

            if (m_eObjectType == ObjectType.objtypeAdaptive)
            {
                m_bAdaptiveAttributes = true;
                m_bAdaptiveInvert     = bInvert;
                m_bAdaptiveBoxed      = bBoxed;
                m_bAdaptiveConceal    = bConceal;
                m_bAdaptiveDoubleHeight = bDoubleHeight;
                m_bAdaptiveDoubleWidth  = bDoubleWidth;
                m_bAdaptiveUnderline    = bUnderline;

                return;
            }


        }

        /// <summary>
        /// Invokes a DRCS glyph by storing data + 0x1000 as the cell code, so glyph 5 becomes
        /// 0x1005, outside the code ranges the other handlers write. Passive objects stamp their
        /// attributes as in SetLineDrawingFromG3.
        /// </summary>
        protected void SetDRCSCharInvocation(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = nAddress;

            FillAdaptive();

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                TeletextChar pChar = m_pContent.Characters[nOffset];
                pChar.Code = nData + 0x1000;
                pChar.DiaMark = 0;

                if (m_eObjectType == ObjectType.objtypePassive)
                {
                    pChar.BackgroundColor = m_CLUT[m_nPassiveBackground];
                    pChar.ForegroundColor = m_CLUT[m_nPassiveForeground];
                    pChar.Flashing        = !m_bPassiveSteady;
                    pChar.Conceal         = m_bPassiveConceal;
                    pChar.DoubleHeight    = ((m_nPassiveSize & 1) != 0);
                    pChar.DoubleWidth     = ((m_nPassiveSize & 2) != 0);
                    pChar.Invisible       = m_bPassiveBoxing;
                    pChar.Underline       = !m_bPassiveContinuous;
                }
            }
        }

        protected void SetFontStyle(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (     m_Level == Level.Level1_0
                  || m_Level == Level.Level1_5)
                return;
        }

        /// <summary>
        /// Accepted from level 1.5, one level lower than most handlers, and stored as data minus
        /// 0x20 just like G0, so the code value alone does not tell the two sets apart. Passive
        /// objects copy colours, flashing, conceal and size but leave boxing and underline as they
        /// were.
        /// </summary>
        protected void SetCharacterFromG2(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0
            if (m_Level == Level.Level1_0)
                return;

            m_nxActivePosition = nAddress;

            FillAdaptive();

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                TeletextChar pChar = m_pContent.Characters[nOffset];
                pChar.Code = nData - 0x20;
                pChar.DiaMark = 0;

                if (m_eObjectType == ObjectType.objtypePassive)
                {
                    pChar.BackgroundColor = m_CLUT[m_nPassiveBackground];
                    pChar.ForegroundColor = m_CLUT[m_nPassiveForeground];
                    pChar.Flashing        = !m_bPassiveSteady;
                    pChar.Conceal         = m_bPassiveConceal;
                    pChar.DoubleHeight    = ((m_nPassiveSize & 1) != 0);
                    pChar.DoubleWidth     = ((m_nPassiveSize & 2) != 0);
                }
            }
        }

        /// <summary>
        /// Enabled from level 1.5. Modes with bit 4 set reach here through the dispatcher's default
        /// case, and the low four mode bits choose the mark, stored as 0x160 plus that value. Mode
        /// 0x13 therefore gives DiaMark 0x163, while the base character is stored as data minus
        /// 0x20; passive colours are not applied.
        /// </summary>
        protected void SetG0CharWithDiacriticalMark(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0
            if (m_Level == Level.Level1_0)
                return;

            int nDiaCode = nMode & 15;
            int nRawCode = nData;

            m_nxActivePosition = nAddress;

            FillAdaptive();

            int nxCurrent = m_nxActivePosition + m_nxOriginModifier;
            int nyCurrent = m_nyActivePosition + m_nyOriginModifier;

            int nOffset = nyCurrent * nMaxColumns + nxCurrent;
            int nMaxOffset = m_pContent.Characters.Count;

            if (nOffset < nMaxOffset)
            {
                TeletextChar pChar = m_pContent.Characters[nOffset];
                pChar.Code = nRawCode - 0x20;
                pChar.DiaMark = nDiaCode + 0x160;
            }
        }

        /// <summary>
        /// Records a full-screen colour index of 0–31 and ignores data with bit 5 or 6 set;
        /// DecodeLevel1Page resets the value to 0 on every pass.
        /// </summary>
        protected void SetFullScreenColor(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            if ((nData & 0x60) != 0)
                return;

            m_nFullScreenColor = nData & 0x1f;
        }

        /// <summary>
        /// A row-address triplet: the address minus 40 is the row, so address 43 selects row 3, and
        /// the column returns to 0. The origin row offset is added before storing, and resulting
        /// rows of 25 or more are dropped.
        /// </summary>
        protected void SetFullRowColor(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxActivePosition = 0;
            m_nyActivePosition = nAddress - nMaxColumns;

            if ((nData & 0x60) != 0)
                return;

            int nCurrent = m_nyActivePosition + m_nyOriginModifier;
            if (nCurrent < 25)
                m_FullRowColors[nCurrent] = nData & 0x1f;
        }

        /// <summary>
        /// Moves the active position: the address minus 40 gives the row and the data gives the
        /// column, so address 41 with data 12 means row 1, column 12. In an adaptive object the
        /// pending colour and attribute flags are cleared, so changes armed at the old position do
        /// not spread to the new one.
        /// </summary>
        protected void SetActivePosition(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0
            if (m_Level == Level.Level1_0)
                return;

            m_nxActivePosition = nData;
            m_nyActivePosition = nAddress - nMaxColumns;

            if (m_eObjectType == ObjectType.objtypeAdaptive)
            {
                m_bAdaptiveForegound = false;
                m_bAdaptiveBackgound = false;
                m_bAdaptiveAttributes = false;
            }
        }

        /// <summary>
        /// Returns the active position to row 0, column 0, from level 1.5 upward.
        /// </summary>
        protected void SetAddressDisplayRow0(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0
            if (m_Level == Level.Level1_0)
                return;

            m_nxActivePosition = 0;
            m_nyActivePosition = 0;
        }

        protected void SetPDCCountryOfOriginAndProgrammeSource(int nAddress, int nMode, int nData)
        {
        }

        protected void SetPDCMonthAndDay(int nAddress, int nMode, int nData)
        {
        }

        protected void SetPDCCursorRowAndAnouncedStartingTimeHours(int nAddress, int nMode, int nData)
        {
        }

        protected void SetPDCCursorRowAndAnouncedFinishingTimeHours(int nAddress, int nMode, int nData)
        {
        }

        protected void SetPDCCursorRowAndLocalTimeOffset(int nAddress, int nMode, int nData)
        {
        }


        protected void SetPDCCursorRowAndSeriesIdentifierAndSeriesCode(int nAddress, int nMode, int nData)
        {
        }

        /// <summary>
        /// ParsePage passes this value minus one to the default character set, after the header and
        /// CNI have chosen one; 0 or less keeps the broadcast choice, and 3 passes 2.
        /// </summary>
        public void SetPreferredCodePage(int aLanguageCode)
        {
            m_nPreferredCodePage = aLanguageCode;
        }

        /// <summary>
        /// Sets the offset added to every later position: the data is the column offset and the
        /// address minus 40 is the row offset, so address 42 with data 5 shifts by two rows and
        /// five columns. It stays in force until SetObjectInvocation completes an invocation or
        /// DecodeEnhancements starts a new page.
        /// </summary>
        protected void SetOriginModifier(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (m_Level == Level.Level1_0 || m_Level == Level.Level1_5)
                return;

            m_nxOriginModifier = nData;
            m_nyOriginModifier = nAddress - nMaxColumns;
        }

        /// <summary>
        /// The low two mode bits pick the object type. Type 1 is active; type 2 is adaptive, with
        /// its pending flags cleared; type 3 is passive, with foreground 7, background 0, steady,
        /// unboxed, not concealed, continuous and normal size; type 0 keeps the current type.
        /// Address bits 3–4 pick the source. Only sources 2 (POP through this page's MOT entry) and
        /// 3 (global POP) fetch and decode an object; other sources just reset the origin modifier.
        /// </summary>
        protected void SetObjectInvocation(int nAddress, int nMode, int nData)
        {
            // Ignore on level 1.0 and 1.5
            if (     m_Level == Level.Level1_0
                  || m_Level == Level.Level1_5)
                return;

            int nInvocSource = (nAddress >> 3) & 3;
            int nInvocType   = (nMode & 3);

            if (nInvocType == 1)
            {
                m_eObjectType = ObjectType.objtypeActive;
            }
            else if (nInvocType == 2)
            {
                m_eObjectType = ObjectType.objtypeAdaptive;
                m_bAdaptiveForegound = false;
                m_bAdaptiveBackgound = false;
                m_bAdaptiveAttributes = false;
            }
            else if (nInvocType == 3)
            {
                m_eObjectType = ObjectType.objtypePassive;

                m_nPassiveForeground  = 7;
                m_nPassiveBackground  = 0;
                m_bPassiveSteady      = true;
                m_bPassiveBoxing      = false;
                m_bPassiveConceal     = false;
                m_bPassiveContinuous  = true;
                m_nPassiveSize        = 0;
            }

            // Store current position
            int nStoreX = m_nxActivePosition;
            // The caller's position is saved because object triplets address cells from row 0,
            // column 0, and it is put back at the end so later triplets continue where they were.
            // Returns inside the POP block leave the position at 0,0 and keep the origin modifier.
            int nStoreY = m_nyActivePosition;

            // Set position to first column of row 0
            m_nxActivePosition  = 0;
            m_nyActivePosition  = 0;

            // Global/National POP
            if (nInvocSource == 2 || nInvocSource == 3)
            {
                // Data bits 0–3 give the POP subpage. Data bits 5–6 times 3, plus the object type,
                // pick the pointer triplet, and address bits 0–1 plus 1 give the packet holding
                // it. Data bit 4 chooses the low or high nine-bit pointer. With address low bits
                // 1, data 0x20 and type 2, this is packet 2, triplet 5, read at 2 * 40 + 3 * 5 + 1
                // = 96.
                int nRawAddress  = nData & 0xf;
                int nRow         = ((nData >> 5) & 3) * (3 /* designation codes */) + nInvocType;
                int nTrips       = (nAddress & 3) + 1;
                int nPointerMode = (nData >> 4) & 1;

                // Get page number
                int nPageNumber = 0;
                if (nInvocSource == 3)
                    nPageNumber = GetGPOPPageNumber();
                else
                    nPageNumber = GetPOPPageNumber(m_nPage);

                // No valid page number available
                if (nPageNumber == 0)
                    return;

                // Check for page
                if (QueryPOPPage(nPageNumber, nRawAddress) && m_rawPOPContent != null)
                {
                    // Once the object page is fetched, the invoked page and subpage are appended
                    // to the status text, for example " (1a3, 2)" for page 0x1A3, subpage 2;
                    // ParsePage copies that text onto the page.
                    int nPOPPageContentLength  = m_rawPOPContent.Length;
                    int nPOPPck26ContentLength = m_rawPOPPck26.Length;

                    int nTripAddress = nTrips * nMaxColumns + 3 * nRow + 1;
                    if (nTripAddress >= nPOPPageContentLength)
                        return;

                    int nDecodedPacket = m_Hamming.Hamming24_18(m_rawPOPContent, nTripAddress);
                    if (nPointerMode == 0)
                        nDecodedPacket &= 0x1ff;
                    else
                        nDecodedPacket = (nDecodedPacket >> 9) & 0x1ff;

                    // Report the invoked page and subpage
                    m_strStatus += String.Format(" ({0:x3}, {1})", nPageNumber, nRawAddress);

                    // Parse object definition
                    int nStartRow = 3 + (nDecodedPacket / 13);
                    // The pointer counts triplets from packet 3 at thirteen per packet, so pointer
                    // 30 gives packet 5, triplet 4; the counter then moves past that first
                    // triplet.
                    int nStartCol = (nDecodedPacket % 13);
                    nDecodedPacket++;

                    int nP26Triplet = 0;

                    // Packet numbers of 26 or more index the object page's packet 26 buffer, whose
                    // first 40-byte row stands for packet 26.
                    if (nStartRow >= nMaxRows)
                    {
                        int nP26Row = nStartRow - nMaxRows;

                        int nP26Addr = nP26Row * nMaxColumns + 3 * nStartCol + 1;
                        if (nP26Addr >= nPOPPck26ContentLength)
                            return;

                        nP26Triplet = m_Hamming.Hamming24_18(m_rawPOPPck26, nP26Addr);
                    }
                    else
                    {
                        int nAddressRow = nStartRow * nMaxColumns + 3 * nStartCol + 1;
                        if (nAddressRow >= nPOPPageContentLength)
                            return;

                        nP26Triplet = m_Hamming.Hamming24_18(m_rawPOPContent, nAddressRow);
                    }

                    // The first triplet must be a row-address triplet with mode 21, 22 or 23;
                    // otherwise the invocation ends without decoding anything.
                    int nP26Column = nP26Triplet & 0x3f;
                    int nP26Mode   = (nP26Triplet >> 6) & 0x1f;

                    // Skip first packet 26 in object definition, if first packet
                    if (     (nP26Column >= nMaxColumns)
                          && ((nP26Mode == 21) || (nP26Mode == 22) || (nP26Mode == 23)))
                    {
                        // Decodes up to 507 triplets (39 packets of 13), walking packets 3–25 of
                        // the object page and then its packet 26 rows. Undecodable triplets are
                        // skipped. The first triplet DecodePacket26Triplet rejects, such as a
                        // row-address object definition or termination marker, ends the object.
                        // Any offset beyond its buffer returns at once.
                        while (nDecodedPacket < 507)
                        {
                            // Gets the next triplet to process
                            int nTripRow = (nDecodedPacket / 13) + 3;
                            int nTripCol = (nDecodedPacket % 13);

                            if (nTripRow >= nMaxRows)
                            {
                                int nP26Row2 = nTripRow - nMaxRows;

                                int nP26Addr2 = nP26Row2 * nMaxColumns + 3 * nTripCol + 1;
                                if (nP26Addr2 >= nPOPPck26ContentLength)
                                    return;

                                nP26Triplet = m_Hamming.Hamming24_18(m_rawPOPPck26, nP26Addr2);
                            }
                            else
                            {
                                int nP26Addr2 = nTripRow * nMaxColumns + 3 * nTripCol + 1;
                                if (nP26Addr2 >= nPOPPageContentLength)
                                    return;

                                nP26Triplet = m_Hamming.Hamming24_18(m_rawPOPContent, nP26Addr2);
                            }

                            if (nP26Triplet != -1 && !DecodePacket26Triplet(nP26Triplet))
                                break;

                            nDecodedPacket++;
                        }
                    }
                    else
                        return;
                }
            }

            // Restore current position
            m_nxActivePosition = nStoreX;
            m_nyActivePosition = nStoreY;

            // Reset origin modifiers
            m_nxOriginModifier = 0;
            m_nyOriginModifier = 0;
        }

        protected void SetObjectDefinition(int nAddress, int nMode, int nData)
        {
        }

        /// <summary>
        /// Fetches the DRCS page a DRCS mode triplet names: data bit 6 clear selects the global
        /// link from the MOT, set selects this page's own link, and bits 0–3 give the subpage. A
        /// missing page number returns true, so triplet decoding continues. A failed fetch returns
        /// false, which ends the current triplet loop.
        /// </summary>
        protected bool SetDRCSMode(int nAddress, int nMode, int nData)
        {
            int nInvocSource  = (nData >> 6) & 1;
            int nInvocAddress = nData & 0xf;

            // Get subpage number
            int nPageNumber = 0;
            if (nInvocSource == 0)
                nPageNumber = GetGDRCSPageNumber();
            else
                nPageNumber = GetDRCSPageNumber(m_nPage);

            // No valid page number available
            if (nPageNumber == 0)
                return true;

            // Check for page
            if (!QueryDRCSPage(nPageNumber, nInvocAddress))
                return false;

            // All done
            return true;
        }

        /// <summary>
        /// Builds the character list row by row using serial attributes. Each row restarts with
        /// foreground index 7, background index 0, alphanumerics, normal size and character set 0.
        /// A cell receives the attributes in force before its own control code, so most codes act
        /// from the next cell. Cells are appended, and the triplet handlers later index them as row
        /// * 40 + column.
        /// </summary>
        protected void DecodeLevel1Page()
        {
            // Subcode bits 14 and 15 inhibit display. When either is set, every row starts
            // invisible and only cells after Start Box and up to End Box show.
            bool bInhibitDisplay = ((m_nSubCode & 0xc000) != 0);

            // Set default colors
            m_nFullScreenColor = 0;
            for (int i = 0; i < nMaxRows; i++)
                m_FullRowColors[i] = 0;

            // Get length of actual content
            int nContentLength = 40 * 26;
            // At most 26 rows of 40 bytes are decoded; a shorter buffer yields fewer rows, for
            // example 960 bytes give 24, and a trailing partial row is dropped.
            int nBufferLength = m_rawContent.GetLength(0);
            if (nBufferLength <= nContentLength)
                nContentLength = nBufferLength;

            // Fill character matrix
            int nRows = nContentLength / nMaxColumns;
            for (int nRow = 0; nRow < nRows; nRow++)
            {
                int nCurForeground    = 7;
                int nCurBackground    = 0;
                bool bDoubleHeight    = false;
                bool bDoubleWidth     = false;
                bool bSeparated       = false;
                bool bGraphics        = false;
                bool bGraphicsHold    = false;
                bool bInvisible       = bInhibitDisplay;
                bool bConceal         = false;
                bool bFlashing        = false;
                int nCharSet          = 0;
                int nFillM            = 0x20;
                bool bToggleBack      = false;
                // Filled by a pre-scan of the whole row, so every cell, even those left of a
                // Double Height or Double Size code, is marked.
                bool bLineDoubleHeight = false;

                // Preprocess row for double height attributes
                for (int nColumn = 0; nColumn < nMaxColumns; nColumn++)
                {
                    int nOffset = nMaxColumns * nRow + nColumn;
                    // Columns 0–7 of row 0 hold header bytes rather than display data, so they
                    // decode as spaces; bit 7 of every byte is masked off.
                    int nData = ((nRow == 0) && (nColumn < 8)) ? 0x20 : m_rawContent[nOffset] & 0x7f;

                    if (nData == (int)TeletextCode.ttxDoubleHeight || nData == (int)TeletextCode.ttxDoubleSize)
                        bLineDoubleHeight = true;
                }

                for (int nColumn = 0; nColumn < nMaxColumns; nColumn++)
                {
                    int nOffset = nMaxColumns * nRow + nColumn;
                    int nData = ((nRow == 0) && (nColumn < 8)) ? 0x20 : m_rawContent[nOffset] & 0x7f;

                    int nOut = 0x20;

                    // prepare character based on current attributes
                    TeletextChar pChar = new TeletextChar();
                    pChar.LineDoubleHeight = bLineDoubleHeight;
                    pChar.DoubleHeight = bDoubleHeight;
                    pChar.DoubleWidth  = bDoubleWidth;
                    pChar.Invisible    = bInvisible;
                    pChar.Conceal      = bConceal;
                    pChar.Flashing     = bFlashing;
                    pChar.ForegroundColor = m_CLUT[nCurForeground];

                    // Line feed released mosaic
                    if (bToggleBack)
                    {
                        // Release Mosaics takes effect one cell late: the flag is applied here, at
                        // the start of the next cell, so the cell holding the code can still show
                        // the held mosaic.
                        bGraphicsHold = false;
                        bToggleBack   = false;
                    }

                    switch ((TeletextCode)(nData))
                    {
                        case TeletextCode.ttxAlphaBlack:
                        case TeletextCode.ttxAlphaRed:
                        case TeletextCode.ttxAlphaGreen:
                        case TeletextCode.ttxAlphaYellow:
                        case TeletextCode.ttxAlphaBlue:
                        case TeletextCode.ttxAlphaMagenta:
                        case TeletextCode.ttxAlphaCyan:
                        case TeletextCode.ttxAlphaWhite:
                            nCurForeground = nData & 7;
                            bConceal       = false;
                            bGraphics      = false;
                            bSeparated     = false;
                            break;

                        case TeletextCode.ttxMosaicsBlack:
                        case TeletextCode.ttxMosaicsRed:
                        case TeletextCode.ttxMosaicsGreen:
                        case TeletextCode.ttxMosaicsYellow:
                        case TeletextCode.ttxMosaicsBlue:
                        case TeletextCode.ttxMosaicsMagenta:
                        case TeletextCode.ttxMosaicsCyan:
                        case TeletextCode.ttxMosaicsWhite:
                            nCurForeground = nData & 7;
                            bConceal       = false;
                            // Entering mosaics from alphanumerics resets the held mosaic to a
                            // space, while switching between mosaic colours keeps it.
                            if (!bGraphics)
                            {
                                nFillM   = 0x20;
                                bGraphics = true;
                            }
                            break;

                        case TeletextCode.ttxBlackBackground:
                            nCurBackground = 0;
                            break;

                        case TeletextCode.ttxNewBackground:
                            nCurBackground = nCurForeground;
                            break;

                        // Leaving double size clears the held mosaic, and the cell holding Normal
                        // Size is itself drawn at normal size.
                        case TeletextCode.ttxNormalSize:
                            if (bDoubleHeight || bDoubleWidth)
                                nFillM = 0x20;
                            bDoubleHeight = false;
                            bDoubleWidth = false;

                            pChar.DoubleHeight = bDoubleHeight;
                            pChar.DoubleWidth = bDoubleWidth;
                            break;

                        case TeletextCode.ttxDoubleHeight:
                            if (!bDoubleHeight)
                                nFillM = 0x20;
                            bDoubleHeight = true;
                            bDoubleWidth = false;
                            break;

                        case TeletextCode.ttxConceal:
                            bConceal = true;

                            pChar.Conceal = bConceal;
                            break;

                        case TeletextCode.ttxContiguousGraphics:
                            bSeparated = false;

                            break;

                        case TeletextCode.ttxSeparatedGraphics:
                            bSeparated = true;

                            break;

                        case TeletextCode.ttxHoldMosaics:
                            bGraphicsHold = true;

                            break;

                        case TeletextCode.ttxReleaseMosaics:
                            bToggleBack = true;

                            break;

                        // Each switch code toggles between sets 0 and 1, and LocalizeChar receives
                        // the current value for text cells.
                        case TeletextCode.ttxSwitchCharSet:
                            nCharSet = 1 - nCharSet;

                            break;

                        case TeletextCode.ttxDoubleWidth:
                            bDoubleHeight = false;
                            bDoubleWidth  = true;

                            break;

                        case TeletextCode.ttxDoubleSize:
                            bDoubleHeight = true;
                            bDoubleWidth  = true;

                            break;

                        case TeletextCode.ttxFlash:
                            bFlashing = true;

                            break;

                        case TeletextCode.ttxSteady:
                            bFlashing = false;

                            pChar.Flashing = bFlashing;
                            break;

                        case TeletextCode.ttxEndBox:
                            if (bInhibitDisplay)
                                bInvisible = true;

                            break;

                        case TeletextCode.ttxStartBox:
                            if (bInhibitDisplay)
                                bInvisible = false;

                            break;

                        default:
                            nOut = nData;

                            break;
                    }

                    // set background color
                    pChar.BackgroundColor = m_CLUT[nCurBackground];

                    // The background was taken after the switch, so Black Background and New
                    // Background already colour their own cell, New Background copying the current
                    // foreground index. Control codes then display as code 0, unless mosaics are
                    // held; in that case the last mosaic shown, or a space after a reset, repeats.
                    if (nData < 32)
                    {
                        // control code: shows the held mosaic or nothing
                        if (bGraphics && bGraphicsHold != false)
                            nOut = nFillM;
                        else
                            nOut = 0x0;
                    }
                    else if (bGraphics)
                    {
                        // Codes 0x20–0x3F gain 0x40 and 0x60–0x7F gain 0x20, with another 0x40 for
                        // separated graphics, while 0x40–0x5F keep their code. Contiguous 0x25
                        // becomes 0x65 and separated 0x25 becomes 0xA5. The result becomes the
                        // held mosaic.
                        if (bSeparated)
                        {
                            if (nData >= 0x20 && nData <= 0x3f) nOut = nData + 0x40 + 0x40;
                            if (nData >= 0x60 && nData <= 0x7f) nOut = nData + 0x20 + 0x40;
                        }
                        else
                        {
                            if (nData >= 0x20 && nData <= 0x3f) nOut = nData + 0x40;
                            if (nData >= 0x60 && nData <= 0x7f) nOut = nData + 0x20;
                        }

                        nFillM = nOut;
                    }
                    else
                    {
                        // Only text cells go through the character set; mosaic codes bypass it.
                        nOut = m_DefaultCharSet.LocalizeChar(nOut, nCharSet);
                    }

                    pChar.WideChar = m_DefaultCharSet.ConvertCode2Unicode(nOut);
                    pChar.Code = nOut;
                    pChar.DiaMark = 0;
                    // Underline carries the separated-graphics state, which SetBlockMosaicFromG1
                    // reads back to choose its mosaic shapes.
                    pChar.Underline = bSeparated;

                    m_pContent.Characters.Add(pChar);
                }
            }
        }

        /// <summary>
        /// Splits an 18-bit triplet into a six-bit address, a five-bit mode and seven-bit data:
        /// 0x20C05 gives address 5, mode 16 and data 65. Addresses 0–39 are column addresses on the
        /// current row, and 40–63 are row addresses. A false return tells DecodeEnhancements or
        /// SetObjectInvocation to stop reading triplets.
        /// </summary>
        protected bool DecodePacket26Triplet(int nTriplet)
        {
            int nAddress = nTriplet & 0x3f;
            int nMode    = ((nTriplet >> 6) & 0x1f);
            int nData    = ((nTriplet >> 11) & 0x7f);

            // Address column decoding
            if (nAddress < nMaxColumns)
            {
                switch ((TeletextCommands)nMode)
                {
                    case TeletextCommands.ttxSetForeGroundColor:
                        SetForeGroundColor(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetBlockMosaicFromG1:
                        SetBlockMosaicFromG1(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetLineDrawingFromG3_11:
                        SetLineDrawingFromG3(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetBackgroundColor:
                        SetBackgroundColor(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetPDCCursorColumnAndAnouncedStartingFinishingTimeMinutes:
                        SetPDCCursorColumnAndAnouncedStartingFinishingTimeMinutes(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetAdditionalFlashFunctions:
                        SetAdditionalFlashFunctions(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetModifiedG0AndG2CharSet:
                        SetModifiedG0AndG2CharSet(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetCharacterFromG0:
                        SetCharacterFromG0(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetLineDrawingFromG3_27:
                        SetLineDrawingFromG3(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetDisplayAttributes:
                        SetDisplayAttributes(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetDRCSCharInvocation:
                        SetDRCSCharInvocation(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetFontStyle:
                        SetFontStyle(nAddress, nMode, nData);
                        break;

                    case TeletextCommands.ttxSetCharacterFromG2:
                        SetCharacterFromG2(nAddress, nMode, nData);
                        break;

                    // 0x10 - 0x1f: Set G0 character with diacritical mark
                    default:
                        // Any mode with bit 4 set that no case above matches places a G0 character
                        // with a diacritical mark; other unmatched modes are ignored.
                        if ((nMode & 0x10) != 0)
                            SetG0CharWithDiacriticalMark(nAddress, nMode, nData);
                        break;
                }

                // Column-address triplets never stop decoding.
                return true;
            }

            // Address row decoding
            switch ((TeletextCommands)nMode)
            {
                case TeletextCommands.ttxSetFullScreenColor:
                    SetFullScreenColor(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetFullRowColor:
                    SetFullRowColor(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetActivePosition:
                    SetActivePosition(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetAddressDisplayRow0:
                    SetAddressDisplayRow0(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCCountryOfOriginAndProgrammeSource:
                    SetPDCCountryOfOriginAndProgrammeSource(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCMonthAndDay:
                    SetPDCMonthAndDay(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCCursorRowAndAnouncedStartingTimeHours:
                    SetPDCCursorRowAndAnouncedStartingTimeHours(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCCursorRowAndAnouncedFinishingTimeHours:
                    SetPDCCursorRowAndAnouncedFinishingTimeHours(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCCursorRowAndLocalTimeOffset:
                    SetPDCCursorRowAndLocalTimeOffset(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetPDCCursorRowAndSeriesIdentifierAndSeriesCode:
                    SetPDCCursorRowAndSeriesIdentifierAndSeriesCode(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetOriginModifier:
                    SetOriginModifier(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetObjectInvocation1:
                case TeletextCommands.ttxSetObjectInvocation2:
                case TeletextCommands.ttxSetObjectInvocation3:
                    SetObjectInvocation(nAddress, nMode, nData);
                    break;

                case TeletextCommands.ttxSetObjectDefinition1:
                case TeletextCommands.ttxSetObjectDefinition2:
                case TeletextCommands.ttxSetObjectDefinition3:
                    SetObjectDefinition(nAddress, nMode, nData);
                    // An object definition ends the current triplet stream, so an invoked object
                    // stops where the next definition begins.
                    return false;  // <---- End of decoding

                case TeletextCommands.ttxSetDRCSMode:
                    if (!SetDRCSMode(nAddress, nMode, nData))
                        return false; // <---- End of decoding
                    break;

                case TeletextCommands.ttxTerminationMarker:
                    return false;  // <---- End of Packet 26
            }

            return true;
        }

        /// <summary>
        /// Packs three four-bit channels under a 0xF0 top byte: r 15, g 8 and b 0 give 0xF00F0800.
        /// Values above 15 would spill into the next channel, so callers mask each channel with
        /// 0xF.
        /// </summary>
        protected uint ConvertRGBToRGB32(int r, int g, int b)
        {
            return (uint)(0xf0000000 | (r << 16) | (g << 8) | b);
        }

        /// <summary>
        /// Decodes a packet 28 or 29 buffer, where byte 0 being zero means the packet is absent.
        /// Thirteen triplets start at byte 1, three bytes apart. The loop stops at the first
        /// undecodable triplet, leaving that slot at -1 and later slots at 0, and the fields below
        /// are still extracted. It sets both character sets and redefines CLUT entries 16–31;
        /// entries 0–15 are never written here.
        /// </summary>
        protected void DecodePacket(byte[] rawPck)
        {
            if (rawPck[0] == 0)
                return;

            int[] aTemp = new int[13];

            int nPos = 0;
            for (int i = 0; i < 13; i++)
            {
                nPos = 1 + (i * 3);
                aTemp[i] = m_Hamming.Hamming24_18(rawPck, nPos);
                if (aTemp[i] == -1)
                    break;
            }

            // Primary charset
            {
                // Bits 7–13 of the first triplet feed the default set. The second set's seven-bit
                // code uses bits 14–17 of the first triplet as its low part and bits 0–2 of the
                // second triplet as its high part.
                int nCharSet = (aTemp[0] >> 7) & 0x7f;
                int nDigit = (aTemp[0] >> 14) & 0xf;

                nDigit = ((aTemp[1] & 7) << 4) | nDigit;

                m_DefaultCharSet.DecodeLanguage(nCharSet);
                m_SecondCharSet.DecodeLanguage(nDigit);
            }

            // Colour table remapping
            {
                // Sixteen twelve-bit colours are packed back to back as red, green and blue
                // nibbles from bit 10 of the second triplet, so every third colour straddles two
                // triplets. Entry 18 takes its red from bits 16–17 of triplet 2 and bits 0–1 of
                // triplet 3.
                int nRed   = (aTemp[1] >> 10) & 0xf;
                int nGreen = (aTemp[1] >> 14) & 0xf;
                int nBlue  = (aTemp[2] >>  0) & 0xf;
                m_CLUT[16] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[2] >>  4) & 0xf;
                nGreen     = (aTemp[2] >>  8) & 0xf;
                nBlue      = (aTemp[2] >> 12) & 0xf;
                m_CLUT[17] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = ((aTemp[2] >> 16) & 3) | ((aTemp[3] & 3) << 2);
                nGreen     = (aTemp[3] >> 2) & 0xf;
                nBlue      = (aTemp[3] >> 6) & 0xf;
                m_CLUT[18] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[3] >> 10) & 0xf;
                nGreen     = (aTemp[3] >> 14) & 0xf;
                nBlue      = (aTemp[4] >> 0) & 0xf;
                m_CLUT[19] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[4] >> 4) & 0xf;
                nGreen     = (aTemp[4] >> 8) & 0xf;
                nBlue      = (aTemp[4] >> 12) & 0xf;
                m_CLUT[20] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = ((aTemp[4] >> 16) & 3) | ((aTemp[5] & 3) << 2);
                nGreen     = (aTemp[5] >> 2) & 0xf;
                nBlue      = (aTemp[5] >> 6) & 0xf;
                m_CLUT[21] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[5] >> 10) & 0xf;
                nGreen     = (aTemp[5] >> 14) & 0xf;
                nBlue      = (aTemp[6] >> 0) & 0xf;
                m_CLUT[22] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[6] >> 4) & 0xf;
                nGreen     = (aTemp[6] >> 8) & 0xf;
                nBlue      = (aTemp[6] >> 12) & 0xf;
                m_CLUT[23] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = ((aTemp[6] >> 16) & 3) | ((aTemp[7] & 3) << 2);
                nGreen     = (aTemp[7] >> 2) & 0xf;
                nBlue      = (aTemp[7] >> 6) & 0xf;
                m_CLUT[24] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[7] >> 10) & 0xf;
                nGreen     = (aTemp[7] >> 14) & 0xf;
                nBlue      = (aTemp[8] >> 0) & 0xf;
                m_CLUT[25] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[8] >> 4) & 0xf;
                nGreen     = (aTemp[8] >> 8) & 0xf;
                nBlue      = (aTemp[8] >> 12) & 0xf;
                m_CLUT[26] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = ((aTemp[8] >> 16) & 3) | ((aTemp[9] & 3) << 2);
                nGreen     = (aTemp[9] >> 2) & 0xf;
                nBlue      = (aTemp[9] >> 6) & 0xf;
                m_CLUT[27] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[9] >> 10) & 0xf;
                nGreen     = (aTemp[9] >> 14) & 0xf;
                nBlue      = (aTemp[10] >> 0) & 0xf;
                m_CLUT[28] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[10] >> 4) & 0xf;
                nGreen     = (aTemp[10] >> 8) & 0xf;
                nBlue      = (aTemp[10] >> 12) & 0xf;
                m_CLUT[29] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = ((aTemp[10] >> 16) & 3) | ((aTemp[11] & 3) << 2);
                nGreen     = (aTemp[11] >> 2) & 0xf;
                nBlue      = (aTemp[11] >> 6) & 0xf;
                m_CLUT[30] = ConvertRGBToRGB32(nRed, nGreen, nBlue);

                nRed       = (aTemp[11] >> 10) & 0xf;
                nGreen     = (aTemp[11] >> 14) & 0xf;
                nBlue      = (aTemp[12] >> 0) & 0xf;
                m_CLUT[31] = ConvertRGBToRGB32(nRed, nGreen, nBlue);
            }
        }

        /// <summary>
        /// Replays the page's own packet 26: up to 16 rows of 40 bytes, where a row with byte 0
        /// zero is absent. Otherwise its thirteen triplets at offsets 1, 4 and so on up to 37 are
        /// decoded in order, and undecodable ones are skipped. Position and origin restart at 0 for
        /// each page, but object type and adaptive state carry over from earlier calls. The first
        /// triplet that returns false ends all enhancement decoding, not just its row.
        /// </summary>
        protected void DecodeEnhancements()
        {
            m_nxActivePosition = 0;
            m_nyActivePosition = 0;
            m_nxOriginModifier = 0;
            m_nyOriginModifier = 0;

            for (int r = 0; r < 16; r++)
            {
                
                // At least one packet with valid designation code exists
                if (m_rawPck26[nMaxColumns * r] != 0)
                {
                   
                    for (int nTrips = 1; nTrips < nMaxColumns; nTrips += 3)
                    {
                        
                        int nTrip = m_Hamming.Hamming24_18(m_rawPck26, nMaxColumns * r + nTrips);

                       if (       nTrip != -1
                              && !DecodePacket26Triplet(nTrip))
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the six quick links from packet 27. When the packet is absent, every link gets
        /// page 0xFF and subpage 0x3F7F, and false is returned. Otherwise link i reads units from
        /// byte 6i+1, tens from 6i+2 and a 16-bit subcode from 6i+3.
        /// </summary>
        public bool DecodeLinking()
        {
            // First of all check for linking
            if (m_rawPck27[0] == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    m_QuickLinks[i].Page    = 0xff;
                    m_QuickLinks[i].SubPage = 0x3f7f;
                }

                return false;
            }

            for (int i = 0; i < 6; i++)
            {
                int pu1       = m_Hamming.Hamming4Bit(m_rawPck27, (6 * i) + 1);
                int pu2       = m_Hamming.Hamming4Bit(m_rawPck27, (6 * i) + 2);
                int nSubPage  = m_Hamming.Hamming16Bit(m_rawPck27, (6 * i) + 3);
                // The link's magazine is relative. The current magazine, with 8 treated as 0, is
                // XORed with subcode bit 7 as bit 0 and bits 14–15 as bits 1–2. On a magazine 1
                // page with only bit 7 set, 1 ^ 1 = 0, which maps back to magazine 8. The stored
                // subpage keeps those bits.
                int nMagazine = (m_nPage >> 8);
                if (nMagazine == 8)
                    nMagazine = 0;

                int nOffset = ((nSubPage >> 7) &  1) | ((nSubPage >> 13) & 6);
                nMagazine ^= nOffset;
                if (nMagazine == 0)
                    nMagazine = 8;

                // Units go in the low nibble and tens above them, so units 4 and tens 2 in
                // magazine 8 give page 0x824.
                m_QuickLinks[i].Page    = (nMagazine << 8) | (pu2 << 4) | pu1;
                m_QuickLinks[i].SubPage = nSubPage;
            }

            return true;
        }

        /// <summary>
        /// Expands the DRCS page into 48 glyphs of 15 by 18 pixel bytes. Glyph n = 2 * row + column
        /// is read from packet row + 1, taking the left or right 20 bytes: ten dot rows of two
        /// bytes, six pixels per byte in bits 5 to 0. Glyph 5 is read from byte 3 * 40 + 20 = 140
        /// and written from byte 5 * 270 = 1350. Returns false only when no DRCS page has been
        /// fetched.
        /// </summary>
        public bool DecodeDRCSPage()
        {
            if (m_rawDRCSContent == null)
                return false;

            // Decoding character pattern data
            for (int nRow = 0; nRow < 24; nRow++)
            {
                for (int nCol = 0; nCol < 2; nCol++)
                {
                    int nLineOffset = (nRow + 1) * nMaxColumns + 20 * nCol;
                    int nCharOffset = (nRow * 2 + nCol) * 15 * 18;

                    for (int nDotRow = 0; nDotRow < 18; nDotRow++)
                    {
                        // Ten source rows are stretched to eighteen by repeating rows: output rows
                        // 0 and 1 both read source row 0, and row 17 reads 170 / 18 = 9.
                        int nDeRow = (nDotRow * 10) / 18;
                        byte nBits = m_rawDRCSContent[nLineOffset + 2 * nDeRow];

                        // Negating the 0 or 1 bit and casting to byte gives 0 or 255 per pixel
                        // under the default unchecked conversion.
                        byte bP1 = (byte)(-((nBits >> 5) & 1));
                        byte bP2 = (byte)(-((nBits >> 4) & 1));
                        byte bP3 = (byte)(-((nBits >> 3) & 1));
                        byte bP4 = (byte)(-((nBits >> 2) & 1));
                        byte bP5 = (byte)(-((nBits >> 1) & 1));
                        byte bP6 = (byte)(-((nBits >> 0) & 1));

                        nBits = m_rawDRCSContent[nLineOffset + 2 * nDeRow + 1];

                        byte bP7  = (byte)(-((nBits >> 5) & 1));
                        byte bP8  = (byte)(-((nBits >> 4) & 1));
                        byte bP9  = (byte)(-((nBits >> 3) & 1));
                        byte bP10 = (byte)(-((nBits >> 2) & 1));
                        byte bP11 = (byte)(-((nBits >> 1) & 1));
                        byte bP12 = (byte)(-((nBits >> 0) & 1));

                        int nCharDotRow = nCharOffset + 15 * nDotRow;
                        m_pContent.DRCS[nCharDotRow + 0] = bP1;
                        m_pContent.DRCS[nCharDotRow + 1] = bP2;
                        // Twelve source pixels become fifteen by inserting averages between pixels
                        // 2 and 3, 5 and 6, and 8 and 9; one lit and one dark neighbour give (255
                        // + 0) / 2 = 127.
                        m_pContent.DRCS[nCharDotRow + 2] = (byte)((bP3 + bP2) / 2);
                        m_pContent.DRCS[nCharDotRow + 3] = bP3;
                        m_pContent.DRCS[nCharDotRow + 4] = bP4;
                        m_pContent.DRCS[nCharDotRow + 5] = bP5;
                        m_pContent.DRCS[nCharDotRow + 6] = (byte)((bP6 + bP5) / 2);
                        m_pContent.DRCS[nCharDotRow + 7] = bP6;

                        m_pContent.DRCS[nCharDotRow + 8] = bP7;
                        m_pContent.DRCS[nCharDotRow + 9] = bP8;
                        m_pContent.DRCS[nCharDotRow + 10] = (byte)((bP9 + bP8) / 2);
                        m_pContent.DRCS[nCharDotRow + 11] = bP9;
                        m_pContent.DRCS[nCharDotRow + 12] = bP10;
                        m_pContent.DRCS[nCharDotRow + 13] = bP11;
                        m_pContent.DRCS[nCharDotRow + 14] = bP12;
                    }
                }
            }

            return true;
        }

        // public methods
        public bool ParsePage(int nPage, int nSubPage, ref TeletextPage pPage)
        {
            // The steps here run in an order later steps rely on. First come page and MOT fetches
            // and header decoding, then the page object that becomes m_pContent. Next come packet
            // 29, language from control bits and CNI, default CLUT, packet 28 and the preferred
            // code page. Last come the level 1 pass, enhancements, links and DRCS. pPage is
            // replaced only once the header decodes; earlier failures return false and leave it
            // unchanged.
            m_nPage = nPage;
            m_nSubPage = nSubPage;
            // Status is cleared per page and collects one entry per object page invoked.
            m_strStatus = "";
            if (!QueryTeletextPage(nPage, nSubPage))
                return false;

            // The MOT result is not checked here; MOT lookups return page number 0 while m_bMOT is
            // false.
            QueryMOTPage(nPage);

            // Page digits come from byte 0, the subcode from byte 2 and the control bits from byte
            // 6. Any Hamming failure (-1) rejects the page before a page object is created.
            m_nPage10  = m_Hamming.Hamming8Bit(m_rawContent,  0);
            m_nSubCode = m_Hamming.Hamming16Bit(m_rawContent, 2);
            m_nCtrl    = m_Hamming.Hamming8Bit(m_rawContent, 6);
            if (m_nPage10 == -1 || m_nSubCode == -1 || m_nCtrl == -1)
                return false;

            // First, check the status and create a page
            pPage         = new TeletextPage(nPage, nSubPage);
            m_pContent    = pPage;
            m_pContent.RawHeader = m_rawContent;

            if (m_Level != Level.Level1_0 && m_rawPck29[0] != 0)
                DecodePacket(m_rawPck29);

            // Adapts to current CNI
            m_DefaultCharSet.DecodeLanguage(m_nCtrl, m_nCNI);

            // The defaults overwrite all 32 entries, including any 16–31 values packet 29 has just
            // loaded, so only redefinitions from packet 28 reach the page.
            for (int i = 0; i < 32; i++)
                m_CLUT[i] = ColorTableArray[i];

            if (m_Level != Level.Level1_0 && m_rawPck28[0] != 0)
                DecodePacket(m_rawPck28);

            // Decode based on display mode stored in control bits
            if (m_nPreferredCodePage > 0)
                m_DefaultCharSet.DecodeLanguage(m_nPreferredCodePage - 1);

            // The level 1 pass must come before the enhancements, because every triplet handler
            // indexes the cells it appends.
            DecodeLevel1Page();

            if (m_Level != Level.Level1_0)
                DecodeEnhancements();

            // Parse quick links
            DecodeLinking();

            // Parse local DRCS charset
            if (m_Level == Level.Level2_5 || m_Level == Level.Level3_5)
                DecodeDRCSPage();

            // Fill in enhancements
            m_pContent.QuickLinks = m_QuickLinks;
            // QuickLinks receives the parser's own array rather than a copy, so the next ParsePage
            // rewrites the links seen through this page.
            m_pContent.Status = m_strStatus;

            return true;
        }

        /// <summary>
        /// Decodes only the header row into a new TeletextHeader. With bReplace set, the first 20
        /// raw bytes are overwritten from pReplace before decoding, so pReplace needs at least 20
        /// bytes, and the level 1 pass still blanks columns 0–7. No packets are decoded and the
        /// CLUT is not reset, so colours come from the last ParsePage.
        /// </summary>
        public bool ParseHeader(ref TeletextHeader pHeader, byte[] pReplace, bool bReplace)
        {
            if (!QueryTeletextHeader())
                return false;

            if (bReplace)
                for (int i=0; i<20; i++)
                    m_rawContent[i] = pReplace[i];

            m_nPage10  = m_Hamming.Hamming8Bit(m_rawContent, 0);
            m_nSubCode = m_Hamming.Hamming16Bit(m_rawContent, 2);
            m_nCtrl    = m_Hamming.Hamming8Bit(m_rawContent, 6);
            if (m_nPage10 == -1 || m_nSubCode == -1 || m_nCtrl == -1)
                return false;

            // First, check the status and create a header
            pHeader       = new TeletextHeader();
            m_pContent    = pHeader;
            m_pContent.RawHeader = m_rawContent;

             // Adapts to current CNI
            m_DefaultCharSet.DecodeLanguage(m_nCtrl, m_nCNI);

            // Decode based on display mode stored in control bits
            DecodeLevel1Page();

            return true;
        }

        // Default colour lookup table
        private static readonly uint[] ColorTableArray = new uint[]
        {
            0x0F000000,
            0x0F0F0000,
            0x0F000F00,
            0x0F0F0F00,
            0x0F00000F,
            0x0F0F000F,
            0x0F000F0F,
            0x0F0F0F0F,
            0x00000000,
            0x0F070000,
            0x0F007000,
            0x0F070700,
            0x0F000007,
            0x0F070007,
            0x0F007007,
            0x0F070707,
            0x0F0F0005,
            0x0F0F0700,
            0x0F000F07,
            0x0F0F0F0B,
            0x0F000C0A,
            0x0F050000,
            0x0F060502,
            0x0F0C0707,
            0x0F030303,
            0x0F0F0707,
            0x0F070F07,
            0x0F0F0F07,
            0x0F07070F,
            0x0F0F070F,
            0x0F070F0F,
            0x0F0D0D0D
        };

        // attributes
        private int           m_nPage;
        private int           m_nSubPage;
        /// <summary>
        /// Network identifier read on every fetch and passed with the control bits to the default
        /// character set.
        /// </summary>
        private int           m_nCNI;
        private int           m_nPage10;
        /// <summary>
        /// Header subcode; the level 1 pass reads only bits 14–15, which inhibit display.
        /// </summary>
        private int           m_nSubCode;
        private int           m_nCtrl;
        private Level         m_Level;
        private TeletextAdapter m_ttxAdapter;
        /// <summary>
        /// Six link objects created once and reused for every page.
        /// </summary>
        private TeletextLink[] m_QuickLinks;
        private TeletextCharSet m_DefaultCharSet;
        private TeletextCharSet m_SecondCharSet;
        private Hamming       m_Hamming;
        /// <summary>
        /// Row stride of every raw buffer and of the character list; triplet addresses at or above
        /// it are row addresses.
        /// </summary>
        private const int     nMaxColumns = 40;
        /// <summary>
        /// Packet rows of a page body; triplet packet numbers from here on map into packet 26 rows.
        /// </summary>
        private const int     nMaxRows = 26;
        /// <summary>
        /// Active position before the origin modifier is added; handlers sum the two to find the
        /// cell.
        /// </summary>
        private int           m_nxActivePosition;
        private int           m_nyActivePosition;
        private int           m_nxOriginModifier;
        private int           m_nyOriginModifier;
        private int           m_nFullScreenColor;
        /// <summary>
        /// Per-row colour indices, sized to nMaxRows and zeroed on every level 1 pass.
        /// </summary>
        private int[]         m_FullRowColors;
        private int           m_nPreferredCodePage;
        private string        m_strStatus;

        // Current clut setting
        private uint[]        m_CLUT;
        // Active Object
        private ObjectType    m_eObjectType;
        /// <summary>
        /// Passive object state, reset by each passive invocation and stamped onto cells written
        /// while the object is passive.
        /// </summary>
        private int           m_nPassiveForeground;
        private int           m_nPassiveBackground;
        private bool          m_bPassiveSteady;
        private bool          m_bPassiveBoxing;
        private bool          m_bPassiveConceal;
        private bool          m_bPassiveContinuous;
        private int           m_nPassiveSize;
        /// <summary>
        /// Top-left of the span FillAdaptive has still to paint; it is not reset between pages.
        /// </summary>
        private int           m_nxAdaptive;
        private int           m_nyAdaptive;
        // Adaptive extensions
        private bool          m_bAdaptiveForegound;
        /// <summary>
        /// Each adaptive colour pairs an index with a flag that says whether it was set since the
        /// last invocation or position change.
        /// </summary>
        private int           m_nAdaptiveForegound;
        private bool          m_bAdaptiveBackgound;
        private int           m_nAdaptiveBackgound;
        private bool          m_bAdaptiveAttributes;
        private bool          m_bAdaptiveInvert;
        private bool          m_bAdaptiveBoxed;
        private bool          m_bAdaptiveConceal;
        private bool          m_bAdaptiveDoubleHeight;
        private bool          m_bAdaptiveDoubleWidth;
        private bool          m_bAdaptiveUnderline;

        // Current page content (Renderer Object)
        private TeletextContent m_pContent;
        // P0 and all the other packets on this page
        private byte[]        m_rawContent;
        /// <summary>
        /// Packet 26 rows of 40 bytes each, a row counting as present when its byte 0 is nonzero.
        /// </summary>
        private byte[]        m_rawPck26;
        /// <summary>
        /// Packet 27; byte 0 zero means the page carries no links.
        /// </summary>
        private byte[]        m_rawPck27;
        private byte[]        m_rawPck28;
        private byte[]        m_rawPck29;
        // Magazine organisation table
        private byte[]        m_rawMOTContent;
        /// <summary>
        /// True only after a successful MOT fetch; every MOT lookup checks it first.
        /// </summary>
        private bool          m_bMOT;
        // Public object page
        private byte[]        m_rawPOPContent;
        /// <summary>
        /// Packet 26 of the object page, read when an object pointer reaches packet 26 or beyond.
        /// </summary>
        private byte[]        m_rawPOPPck26;
        private bool          m_bPOP;
        // DRCS definition page
        private byte[]        m_rawDRCSContent;
        private byte[]        m_rawDRCSPck28;
        private bool          m_bDRCS;
    }
}
