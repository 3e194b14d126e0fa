/*
 * Holds a decoded teletext page or header: a list of display cells, six quick links, a 40-byte raw
 * header, a status string and a 13500-byte DRCS buffer, all allocated by the constructor. The
 * QuickLinks and RawHeader setters copy elements into the existing arrays instead of replacing
 * them, so arrays already handed out by the getters stay current.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.Teletext
{
    public class TeletextContent
    {
        protected List<TeletextChar> _Chars;
        protected TeletextLink[] _QuickLinks;
        protected byte[] _rawHeader;
        protected string _strStatus;
        protected byte[] _DRCS;

        public TeletextContent()
        {
            _Chars          = new List<TeletextChar>();
            _QuickLinks     = new TeletextLink[6];
            _rawHeader      = new byte[40];
            _DRCS           = new byte[13500];
        }

	    public List<TeletextChar> Characters
	    {
		    get { return _Chars; }
	    }

	    public TeletextLink[] QuickLinks
	    {
		    get { return _QuickLinks; }
		    set 
		    {
                // Copies the first six link references; a shorter array throws
                // IndexOutOfRangeException and extra elements are ignored.
                for (int i = 0; i < 6; ++i) 
                    _QuickLinks[i] = value[i]; 
            }
	    }

	    public byte[] RawHeader
	    {
		    get { return _rawHeader; }
		    set 
            { 
                for (int i = 0; i < 40; ++i) 
                    _rawHeader[i] = value[i]; 
            }
	    }

	    public byte[] DRCS
	    {
		    get { return _DRCS; }
	    }

	    public string Status
	    {
		    get { return _strStatus; }
		    set { _strStatus = value; }
	    }
    }
}
