/*
 * Adds page and subpage numbers to TeletextContent; the constructor sets both and they cannot be
 * changed afterwards.
 */
namespace WELTETIX.TV.Teletext
{
    public class TeletextPage : TeletextContent
    {
	    private int _pageNumber;
        private int _subpageNumber;

	    public TeletextPage ( int pageNumber, int subpageNumber )
	    {
		    _pageNumber = pageNumber;
            _subpageNumber = subpageNumber;
	    }

	    public int PageNumber 
	    {
		    get {return _pageNumber; }
	    }

	    public int SubpageNumber 
	    {
            get {return _subpageNumber; }
	    }

    }
}
