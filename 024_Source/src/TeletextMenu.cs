using System;
using System.Collections;

namespace WELTETIX.TV.Teletext
{
	/// <summary>
	/// DEC TOP Teletext Table of Pages
	/// </summary>
	public class TeletextMenu : ICollection
	{		
		private ArrayList	_items;


	    /// <summary>
		/// List of entries
		/// </summary>
	    public ArrayList Items
	    {
		    get 
			{
                // Created on first access, so a new menu reports Count 0 rather than failing.
                if (_items == null)
                    _items = new ArrayList();
                return _items; 
            }
	    }
	    #region ICollection members

        /// <summary>
        /// ICollection members
        /// </summary>
        public bool IsSynchronized
        {
            // Every collection member delegates to Items. An ArrayList created this way reports
            // false here.
            get { return Items.IsSynchronized; }
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// CopyTo
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            Items.CopyTo (array, index);
        }
        /// <summary>
        /// SyncRoot
        /// </summary>
        public object SyncRoot
        {
            get { return Items.SyncRoot; }
        }
        #endregion
        #region IEnumerable members

        /// <summary>
        /// GetEnumerator
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Enumerates only the direct items, not their children.
            return Items.GetEnumerator();
        }
        #endregion
    };
}
