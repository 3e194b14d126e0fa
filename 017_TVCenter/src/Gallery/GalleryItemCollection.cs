/*
 * Observable list of gallery items with lookups by media path or by PmfPath. Both searches scan
 * the list in order, compare case-insensitively under the invariant culture, and return the first
 * matching index or -1. The GalleryItemFrom wrappers turn -1 into null.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace TvApp.Gallery
{
    public class GalleryItemCollection : ObservableCollection<GalleryItem>
    {
        /// <summary>
        /// Overloads the inherited IndexOf(GalleryItem) with a string key; "C:\A.MPG" finds an item
        /// stored as "c:\a.mpg" because case is ignored.
        /// </summary>
        public int IndexOf(string mediaPath)
        {
            for (int index = 0; index < Count; index++)
            {
                if (string.Compare(this[index].MediaPath, mediaPath, true, CultureInfo.InvariantCulture) == 0)
                {
                    return index;
                }
            }

            return -1;
        }

        public int IndexOfForPmfPath(string pmfPath)
        {
            for (int index = 0; index < Count; index++)
            {
                if (string.Compare(this[index].PmfPath, pmfPath, true, CultureInfo.InvariantCulture) == 0)
                {
                    return index;
                }
            }

            return -1;   
        }

        public GalleryItem GalleryItemFromMediaPath(string path)
        {
            int index = IndexOf(path);
            if (index < 0)
            {
                return null;
            }
            return this[index];

        }
        public GalleryItem GalleryItemFromPmfPath(string path)
        {
            int index = IndexOfForPmfPath(path);
            if (index < 0)
            {
                return null;
            }
            return this[index];
        }

    }
}
