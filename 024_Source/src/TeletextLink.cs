/*
 * Holds a page and subpage pair for a navigation link; ToString prints both as decimal ints, so
 * BCD page 0x123 with subpage 0 shows as 291.0.
 */
using System;

namespace WELTETIX.TV.Teletext
{
    public class TeletextLink
    {
        private int m_nPage;
        private int m_nSubPage;

        public override string ToString()
        {
            return String.Format("{0}.{1}", Page, SubPage);
        }

        public int Page 
        {
            get { return m_nPage; }
            set { m_nPage = value; }
        }

        public int SubPage 
        {
            get { return m_nSubPage; }
            set { m_nSubPage = value; }
        }
    }
}
