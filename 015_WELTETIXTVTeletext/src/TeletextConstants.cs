/*
 * Shared numbers for the teletext screen grid, the accepted page range, navigation targets and the
 * character codes used when drawing typed input into a page.
 */
namespace WELTETIX.TV.Teletext
{
    /// <summary>
    /// Some constants used for teletext.
    /// </summary>
    public class TeletextConstants
    {
        public const int CHAR_WIDTH = 15;                   // pixels
        public const int CHAR_HEIGHT = 18;                  // pixels
        public const int COL_COUNT = 40;
        public const int ROW_COUNT = 26;
        public const int LINKS_ROW = ROW_COUNT - 2;
        public const int MIN_PAGE_NR = 100;
        public const int MAX_PAGE_NR = 899;

        /// <summary>
        /// Both lie outside 100 to 899, so they cannot clash with a real page number.
        /// </summary>
        public const int PREVIOUS_PAGE = 999;
        public const int NEXT_PAGE = 1001;

        public const int CODE_SPACE = 0;
        public const int CODE_MINUS = 13;
        public const int CODE_DIV = 15;                     // '/'
        public const int CODE_ZERO = 16;
        public const int CODE_NINE = 25;
        public const int CODE_COLON = 26;                   // ':'
        /// <summary>
        /// Setting bit 0x100 keeps these key codes above every one-byte character code.
        /// </summary>
        public const int CODE_HOME = 0x100 | 0x0D;
        public const int CODE_LEFT = 0x100 | 0x4B;
        public const int CODE_RIGHT = 0x100 | 0x5B;
    }
}
