namespace WELTETIX.TV.Teletext
{
    public class TeletextHeader : TeletextContent
    {
        public TeletextHeader() {}

        // Replace a teletext header with its status (Page + Time)
        public void Replace(string strStatus, int nCount)
        {
	        // Stops at nCount or at the last cell, whichever comes first. strStatus must hold at
	        // least that many characters.
	        int i = 0;

            foreach( TeletextChar ttxChar in _Chars )
	        {
                if (i >= nCount)  break;
	            // A code is the character value minus 32: ' ' gives 0 and 'A' gives 33.
	            ttxChar.Code = strStatus[i]-32;
                ++i;
            }
        }
    }
}
