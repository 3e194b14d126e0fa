/*
 * Provides a bindable, typed list of media items of one media type on top of ListBase, whose
 * element type comes from MediaItemFactory for that media type. Sorting sorts InnerList with a
 * DynamicComparer built from sort descriptions, then raises a Reset change. A single-property sort
 * from a grid is extended with a per-media-type chain of ascending sub-sorts. The binding property
 * descriptors are chosen once from the constructor options and then cached. Filtering, indexes,
 * searching and creating new items through binding are not supported.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using WELTETIX.Misc.Util;

namespace WELTETIX.BaseMedia
{
    /// <summary>
    /// MediaItemCollection is the MediaItem container.
    /// </summary>
    /// <remarks>
    /// This is the class for MediaItem management.
    /// Supports data binding.
    /// </remarks>
    public class MediaItemCollection : ListBase, IBindingListView
    {
        /// <summary>
        /// These three fields are set only by the protected full constructor, and GetItemProperties
        /// reads them the first time descriptors are requested.
        /// </summary>
        private MediaTypes m_MediaType;
        private string[] m_BindingProperties;
        private bool m_ReportAllItemProperties;

        public MediaItemCollection(MediaTypes mediaType) : this(mediaType, null, false)
        {
        }

        public MediaItemCollection(MediaTypes mediaType, string[] bindingProperties) : this(mediaType, bindingProperties, false)
        {
        }

        public MediaItemCollection(MediaTypes mediaType, bool bReportItemAllProperties) : this(mediaType, null, bReportItemAllProperties)
        {
        }

        /// <summary>
        /// When bReportItemAllProperties is true it takes precedence, and any bindingProperties
        /// passed along with it are ignored by GetItemProperties.
        /// </summary>
        protected MediaItemCollection(MediaTypes mediaType, string[] bindingProperties, bool bReportItemAllProperties)
            : base(MediaItemFactory.TypeForMediaType(mediaType))
        {
            m_MediaType = mediaType;
            m_BindingProperties = bindingProperties;
            m_ReportAllItemProperties = bReportItemAllProperties;
        }

        /// <summary>
        /// Used by subclasses such as MixedMediaItemCollection. It leaves the media type at the
        /// enum default and sets no binding properties.
        /// </summary>
        protected MediaItemCollection()
        {
        }

        #region Typed Implementation

        /// <summary>
        /// The getter reads through List, while the setter assigns InnerList directly, so the List
        /// path of ListBase is not used when an item is replaced by index.
        /// </summary>
        public IPMediaItem this[int index]
        {
            get { return (IPMediaItem)this.List[index]; }
            set { this.InnerList[index] = value; }
        }

        /// <summary>
        /// This method and the typed methods below pass through List rather than InnerList, so they
        /// take the List path of ListBase.
        /// </summary>
        public int Add(IPMediaItem item)
        {
            return this.List.Add(item);
        }

        public int IndexOf(IPMediaItem item)
        {
            return this.List.IndexOf(item);
        }

        public void Insert(int index, IPMediaItem item)
        {
            this.List.Insert(index, item);
        }

        public void Remove(IPMediaItem item)
        {
            this.List.Remove(item);
        }

        public bool Contains(IPMediaItem item)
        {
            return this.List.Contains(item);
        }

        #endregion Typed Implementation

        #region IBindingListView Implementation

        public bool SupportsFiltering
        {
            get { return false; }
        }

        public void RemoveFilter()
        {
            throw new NotImplementedException();
        }

        public string Filter
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool SupportsAdvancedSorting
        {
            get { return true; }
        }

        /// <summary>
        /// The descriptors are stored before sorting so that SortProperty, SortDirection and
        /// IsSorted reflect this sort. InnerList is sorted in place, and a Reset with index -1
        /// tells bound views to reload every row.
        /// </summary>
        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            m_SortDescriptors = sorts;
            InnerList.Sort(new DynamicComparer(m_SortDescriptors));
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        ListSortDescriptionCollection m_SortDescriptors;
        public ListSortDescriptionCollection SortDescriptions
        {
            get { return m_SortDescriptors; }
        }

        #endregion IBindingListView Implementation

        #region IBindingList Implementation

        /// <summary>
        /// The chosen property always leads, followed by the sub-sorting entries that come after
        /// it, each ascending. For audio, sorting by Artist descending gives Artist desc, Album,
        /// ContainerIndex, SubContainerIndex, Title; the earlier Genre entry is not added. For a
        /// property outside the list, IndexOf returns -1 and the loop starts at 0, so sorting by
        /// PlayCount appends all six entries.
        /// </summary>
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            ArrayList sortDescriptions = new ArrayList();
            sortDescriptions.Add(new ListSortDescription(property, direction));
            string[] subSorting = this.SubSorting;
            if (subSorting != null)
            {
                PropertyDescriptorCollection props = this.GetItemProperties(null);
                int iIndex = Array.IndexOf(subSorting, property.Name);
                for (int i = iIndex + 1; i < subSorting.Length; i++)
                {
                    // The search is case-sensitive, and a sub-sort name missing from the bound
                    // descriptors is skipped silently.
                    PropertyDescriptor subProp = props.Find(subSorting[i], false);
                    if (subProp != null)
                        sortDescriptions.Add(new ListSortDescription(subProp, ListSortDirection.Ascending));
                }
            }
            m_SortDescriptors = new ListSortDescriptionCollection((ListSortDescription[])sortDescriptions.ToArray(typeof(ListSortDescription)));
            InnerList.Sort(new DynamicComparer(m_SortDescriptors));
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// These arrays are instance fields, so each collection holds its own copy. Only SubSorting
        /// reads them.
        /// </summary>
        bool m_SupportsSorting = true;
        string[] s_SubSortingAudio = new string[] { "Genre", "Artist", "Album", "ContainerIndex", "SubContainerIndex", "Title" };
        string[] s_SubSortingVideo = new string[] { "Genre", "Grouping", "Album", "ContainerIndex", "Title" };
        string[] s_SubSortingImage = new string[] { "Album", "CreationDate" };
        /// <summary>
        /// Returns null for any media type other than Audio, Video or Image, and in that case
        /// IBindingList.ApplySort sorts by the chosen property alone.
        /// </summary>
        protected virtual string[] SubSorting
        {
            get
            {
                string[] subSorting = null;
                if (m_MediaType == MediaTypes.Audio)
                    subSorting = s_SubSortingAudio;
                else if (m_MediaType == MediaTypes.Video)
                    subSorting = s_SubSortingVideo;
                else if (m_MediaType == MediaTypes.Image)
                    subSorting = s_SubSortingImage;
                return subSorting;
            }
        }

        /// <summary>
        /// The first descriptor is the primary sort key. Sub-sorts are not visible through this
        /// property or SortDirection.
        /// </summary>
        public PropertyDescriptor SortProperty
        {
            get
            {
                if (m_SortDescriptors != null && m_SortDescriptors.Count > 0)
                    return m_SortDescriptors[0].PropertyDescriptor;
                return null;
            }
        }

        public ListSortDirection SortDirection
        {
            get
            {
                if (m_SortDescriptors != null && m_SortDescriptors.Count > 0)
                    return m_SortDescriptors[0].SortDirection;
                // When no sort is active, this reports Ascending as the default.
                return ListSortDirection.Ascending;
            }
        }

        /// <summary>
        /// Only forgets the descriptors. Items keep their current order, and no ListChanged event
        /// is raised.
        /// </summary>
        public void RemoveSort()
        {
            m_SortDescriptors = null;
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Explicit implementation that forwards subscriptions to the ListChanged event of
        /// ListBase, so the Reset raised by sorting reaches binding clients.
        /// </summary>
        event ListChangedEventHandler IBindingList.ListChanged
        {
            add
            {
                base.ListChanged += value;
            }
            remove
            {
                base.ListChanged -= value;
            }
        }

        #endregion IBindingList Implementation

        #region IBinding Implementation

        public bool AllowNew
        {
            get { return false; }
        }

        /// <summary>
        /// AllowNew is false, so binding clients are not expected to call this, and it returns null
        /// without adding anything.
        /// </summary>
        public object AddNew()
        {
            return null;
        }

        public bool AllowRemove
        {
            get { return true; }
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        public bool SupportsSearching
        {
            get { return false; }
        }

        public bool SupportsSorting { get { return m_SupportsSorting; } set { m_SupportsSorting = value; } }

        public bool AllowEdit { get { return true; } }

        /// <summary>
        /// True whenever descriptors are stored, even an empty collection passed to ApplySort.
        /// RemoveSort is the only way to make it false.
        /// </summary>
        public bool IsSorted
        {
            get { return m_SortDescriptors != null; }
        }

        public int Find(PropertyDescriptor property, object key)
        {
            return 0;
        }

        #endregion IBinding Implementation

        #region ITypedList Implementation

        /// <summary>
        /// Holds the descriptors after the first call to GetItemProperties; they are never rebuilt
        /// afterwards.
        /// </summary>
        PropertyDescriptorCollection m_PropertyDescriptors;

        // The descriptors (by name) every list holds.
        protected static IList Intersect(IList[] lists)
        {
            // An empty array yields null. Otherwise the result keeps the order and instances of
            // the first list. Matching is by Name alone, so descriptors from different component
            // types match. For example, {Name, Album, Title} intersected with {Album, Name} gives
            // {Name, Album}.
            if (lists.Length == 0) return null;
            ArrayList res = new ArrayList(lists[0]);
            foreach (IList l in lists)
                res = new ArrayList(res.ToArray().Where(d => l.Cast<PropertyDescriptor>().Any(o => o.Name == ((PropertyDescriptor)d).Name)).ToArray());
            return res;
        }

        /// <summary>
        /// listAccessors is ignored, so nested lists are not exposed. The first call fixes the
        /// result for the lifetime of the collection.
        /// </summary>
        public virtual PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (m_PropertyDescriptors == null)
            {
                if (m_ReportAllItemProperties)
                    m_PropertyDescriptors = MediaItemFactory.GetItemProperties(m_MediaType, (string[])null);
                else if (m_BindingProperties != null)
                    m_PropertyDescriptors = MediaItemFactory.GetItemProperties(m_MediaType, m_BindingProperties);
                else
                    m_PropertyDescriptors = MediaItemFactory.GetItemProperties(m_MediaType);
            }
            return m_PropertyDescriptors;
        }

        /// <summary>
        /// Returns the enum name of the media type given at construction.
        /// </summary>
        public virtual string GetListName(PropertyDescriptor[] listAccessors)
        {
            return m_MediaType.ToString();
        }

        #endregion

        /// <summary>
        /// Uses reflection to look up the property of that name on the descriptor's component type
        /// and returns its first GUIPropertyAttribute, or null if it has none.
        /// </summary>
        private static GUIPropertyAttribute GetGUIProperty(PropertyDescriptor Desc)
        {
            System.Reflection.PropertyInfo info = Desc.ComponentType.GetProperty(Desc.Name);
            GUIPropertyAttribute[] attrs = (GUIPropertyAttribute[])info.GetCustomAttributes(typeof(GUIPropertyAttribute), false);
            if (attrs.Length > 0)
                return attrs[0];
            return null;
        }
    }
}
