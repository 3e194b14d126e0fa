/*
 * Holds items of any media types at once for data binding. It exposes only the GUI properties that
 * every media type currently present has in common, and it recomputes them from the contents on
 * each request instead of caching them. The list name is the single media type present, or All
 * when the items are mixed or the list is empty. Sub-sorting is disabled, and items are not
 * validated against an element type.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace WELTETIX.BaseMedia
{
    /// <summary>
    /// MixedMediaItemCollection is the MediaItem container used for databinding.
    /// </summary>
    /// <remarks>
    /// This is the class for MediaItem management in data binding with MediaType.Unknown.
    /// Supports data binding.
    /// </remarks>
    public class MixedMediaItemCollection : MediaItemCollection
    {
        #region ITypedList Implementation

        /// <summary>
        /// Built afresh on every call, so the columns follow the current contents. For an empty
        /// collection, Intersect receives an empty array and returns null, which yields an empty
        /// descriptor collection.
        /// </summary>
        public override PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            ArrayList propertyDescriptorsCollection = new ArrayList();
            MediaTypes[] mediaTypes = CurrentMediaTypes;
            foreach (MediaTypes mt in mediaTypes)
            {
                string[] properties = HelperMediaItem.GUIPropertyNames(HelperMediaItem.GUIPropertyInfos(mt));
                PropertyDescriptorCollection value = MediaItemFactory.GetItemProperties(mt, properties);
                propertyDescriptorsCollection.Add(value);
            }

            // Keeps only names present in every media type's descriptors, taking the descriptor
            // instances of the first media type found.
            IList propertyDescriptorsIntersecion = Intersect((IList[])propertyDescriptorsCollection.ToArray(typeof(IList)));
            ArrayList collectionList = new ArrayList();
            if (propertyDescriptorsIntersecion != null)
                collectionList.AddRange(propertyDescriptorsIntersecion);
            return new PropertyDescriptorCollection((PropertyDescriptor[])collectionList.ToArray(typeof(PropertyDescriptor)));
        }

        public override string GetListName(PropertyDescriptor[] listAccessors)
        {
            MediaTypes[] mediaTypes = CurrentMediaTypes;
            // An empty collection also reports All, because the length is then 0.
            if(mediaTypes.Length == 1)
                return mediaTypes[0].ToString();
            else
                return MediaTypes.All.ToString();
        }

        #endregion

        #region IBindingList Implementation

        protected override string[] SubSorting
        {
            get
            {
                // Null turns off the sub-sort chain, so a single-property sort orders by that
                // property only.
                return null;
            }
        }

        /// <summary>
        /// Overridden to accept every value, which lets items of different media types share this
        /// list.
        /// </summary>
        protected override void ValidateItem(object value)
        {
            // NOOP
        }

        #endregion

        /// <summary>
        /// Scans every item on each access and returns the distinct media types in the order they
        /// are first seen.
        /// </summary>
        private MediaTypes[] CurrentMediaTypes
        {
            get
            {
                ArrayList mediaTypes = new ArrayList();
                foreach (IPMediaItem item in this.InnerList)
                    if (!mediaTypes.Contains(item.MediaType))
                        mediaTypes.Add(item.MediaType);
                return (MediaTypes[])mediaTypes.ToArray(typeof(MediaTypes));
            }
        }

    }
}
