/*
 * Holds one teletext display cell: a character code with its diacritical mark, the Unicode
 * character it shows as, two colours, size flags and visibility, conceal and flashing attributes.
 * Each member is a plain get/set over its own field except Visible, which reads and writes
 * Invisible inverted, so both properties change the same flag. ToString uses only WideChar, so
 * setting Code alone does not change the text it returns.
 */
namespace WELTETIX.TV.Teletext
{
    public class TeletextChar
    {
        private int    m_nCode;
	    private int    m_nDiaMark;
        private bool   m_bUnderline;
        private uint   m_nForegroundColor;
        private uint   m_nBackgroundColor;
        private bool   m_bLineDoubleHeight;
        private bool   m_bDoubleHeight;
        private bool   m_bDoubleWidth;
        private bool   m_bInvisible;	

	    private bool   m_bConceal;
	    private bool   m_bFlashing;
        private int    m_nFlashingFreq;

	    /// <summary>
	    /// Kept apart from Code: parsers write Code and WideChar separately, and only this one
	    /// feeds ToString.
	    /// </summary>
	    private char   m_nWideChar;

	    /// <summary>
	    /// Every other field keeps its language default of zero, false or '\0' until a caller sets
	    /// it.
	    /// </summary>
	    public TeletextChar()
	    {
		    m_bUnderline = false;
	    }

    #region public methods
        public override string ToString()
        {
	        // With WideChar never set this returns a one-character string holding '\0', not an
	        // empty string.
	        return WideChar.ToString();
        }
    #endregion


    #region properties

	    public char WideChar 
	    {
		    get { return m_nWideChar; }
		    set { m_nWideChar = value; }
        }

        public int Code 
	    {
		    get { return m_nCode; }
		    set { m_nCode = value; }
	    }

        public int DiaMark
	    {
		    get { return m_nDiaMark ; }
		    set { m_nDiaMark  = value; }
	    }

        public bool Underline
	    {
		    get { return m_bUnderline ; }
		    set { m_bUnderline  = value; }
	    }

        public uint ForegroundColor
	    {
		    get { return m_nForegroundColor ; }
		    set { m_nForegroundColor  = value; }
	    }

        public uint BackgroundColor
	    {
		    get { return m_nBackgroundColor ; }
		    set { m_nBackgroundColor  = value; }
	    }

        public bool LineDoubleHeight
	    {
		    get { return m_bLineDoubleHeight ; }
		    set { m_bLineDoubleHeight  = value; }
	    }

        public bool DoubleHeight
	    {
		    get { return m_bDoubleHeight ; }
		    set { m_bDoubleHeight  = value; }
	    }

        public bool DoubleWidth
	    {
		    get { return m_bDoubleWidth ; }
		    set { m_bDoubleWidth  = value; }
	    }

        /// <summary>
        /// No field of its own: Visible = true sets m_bInvisible to false, and reading it gives the
        /// negation of Invisible.
        /// </summary>
        public bool Visible
	    {
		    get { return !Invisible; }
		    set	{ Invisible = !value; }
	    }

        public bool Conceal
	    {
		    get { return m_bConceal ; }
		    set { m_bConceal  = value; }
	    }

        public bool Flashing
	    {
		    get { return m_bFlashing ; }
		    set { m_bFlashing  = value; }
	    }

        public int FlashingFrequency
	    {
		    get { return m_nFlashingFreq ; }
		    set { m_nFlashingFreq  = value; }
	    }

        public bool Invisible
	    {
		    get { return m_bInvisible ; }
		    set { m_bInvisible  = value; }
	    }
    #endregion
	} // class
}
