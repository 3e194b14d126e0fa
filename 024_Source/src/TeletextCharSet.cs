namespace WELTETIX.TV.Teletext
{
    /// <summary>
    /// The Latin G0 set with its national option subsets (EN 300 706, tables 32 to 36). Character codes are
    /// glyph indices of the renderer's TeletextCharSet.png: 0x00-0x5F G0 (byte - 0x20), 0x60-0xDF block
    /// mosaics, 0xE0-0x13F G3, 0x160-0x16F diacritical marks, NationalBase + 13 * subset + position the
    /// national characters.
    /// </summary>
    public class TeletextCharSet
    {
        /// <summary>
        /// German (subset 1) replacing 0x5B (position 3) gives 0x180 + 13 + 3 = 0x190, which is
        /// 'Ä'.
        /// </summary>
        public const int NationalBase = 0x180;

        // byte codes a national option replaces
        static readonly byte[] s_Positions = { 0x23, 0x24, 0x40, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F, 0x60, 0x7B, 0x7C, 0x7D, 0x7E };

        // English, German, Swedish/Finnish/Hungarian, Italian, French, Portuguese/Spanish, Czech/Slovak,
        // Polish, Turkish, Serbian/Croatian/Slovenian, Rumanian, Estonian, Lettish/Lithuanian
        public static readonly string[] Subsets =
        {
            "£$@←½→↑#―¼‖¾÷", "#$§ÄÖÜ^_°äöüß", "#¤ÉÄÖÅÜ_éäöåü", "£$é°ç→↑#ùàòèì", "éïàëêùî#èâôûç",
            "ç$¡áéíóú¿üñèà", "#ůčťžýířéáěúš", "#ńąƵŚŁćóężśłź", "₤ğİŞÖÇÜĞışöçü", "#ËČĆŽĐŠëčćžđš",
            "#¤ŢÂŞĂÎıţâşăî", "#õŠÄÖŽÜÕšäöžü", "#$ŠėęŽčūšąųžį"
        };

        // subset of each 7-bit G0 designation (table 33, groups 0 to 4; 'a' + subset)
        const string s_Designations = "abcdefga" + "hbcdeaga" + "abcdefia" + "aaaaajak" + "ablmaaga";

        int m_Designation;
        int m_Subset;

        /// <summary>Selects the set from a 7-bit designation (packets X/28, M/29).</summary>
        public void DecodeLanguage(int nDesignation)
        {
            m_Designation = nDesignation & 0x7f;
            // The table covers designations 0-39. Above that only the low three bits are used,
            // which selects from group 0.
            m_Subset = s_Designations[m_Designation < s_Designations.Length ? m_Designation : m_Designation & 7] - 'a';
        }

        /// <summary>Selects the national option from the header control bits C12-C14 within the current group.</summary>
        public void DecodeLanguage(int nCtrl, int nCNI)
        {
            // C12 (bit 5) becomes option bit 2, C13 bit 1 and C14 bit 0; the group bits of the
            // last designation are kept. nCtrl 0x20 gives option 4.
            int option = (nCtrl >> 5 & 1) << 2 | (nCtrl >> 6 & 1) << 1 | (nCtrl >> 7 & 1);
            DecodeLanguage(m_Designation & 0x78 | option);
        }

        /// <summary>Glyph index of a G0 byte (0x20-0x7F); nCharSet 1 is the second G0 set, taken without options.</summary>
        public int LocalizeChar(int nCode, int nCharSet)
        {
            nCode &= 0x7f;
            if (nCode < 0x20) return 0;
            // Only set 0 applies national substitutions. Control codes below 0x20 give glyph 0.
            int pos = nCharSet == 0 ? System.Array.IndexOf(s_Positions, (byte)nCode) : -1;
            return pos < 0 ? nCode - 0x20 : NationalBase + 13 * m_Subset + pos;
        }

        public char ConvertCode2Unicode(int nCode)
        {
            // Glyph 0x5F (byte 0x7F) shows as '■'. Mosaic, G3 and diacritic glyphs fall through to
            // a space.
            if (nCode >= 0 && nCode < 0x5F) return (char)(nCode + 0x20);
            if (nCode == 0x5F) return '■';
            int n = nCode - NationalBase;
            if (n >= 0 && n < 13 * Subsets.Length) return Subsets[n / 13][n % 13];
            return ' ';
        }
    }
}
