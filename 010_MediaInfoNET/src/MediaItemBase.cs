/*
 * Provides the shared state of every media item: name, thumbnail and tag, storage details,
 * descriptive tags and free-form custom properties. Every setter compares, stores and then calls
 * OnPropertyChanged. That call adds the property name once to ModifiedProperties and raises
 * PropertyChanged only when no suspension is active. SuspendNotifyPropertyChanged and
 * ResumeNotifyPropertyChanged form a nesting counter. When the last resume brings the counter back
 * to zero, a single event with a null property name is raised, which by the INotifyPropertyChanged
 * convention means all properties may have changed. CopyFrom writes backing fields directly, so
 * copying raises no events and leaves ModifiedProperties untouched.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;

using WELTETIX.Misc.Util;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.BaseMedia
{
    /// <summary>
    /// MediaItemBase is a base class for all media items.
    /// </summary>
    /// <remarks>
    /// This is the class for all common presentation and user information items.
    /// The common (standard) presentation and user parameters as well as custom
    /// parameters are described here.
    /// </remarks>
    [Serializable]
    public class MediaItemBase : IPMediaItem, INotifyPropertyChanged, ICustomProperties, IPPropertiesStorage, IPPropertiesTags
    {
        /// <summary>
        /// Holds the names changed through setters since construction or the last
        /// ResetModifiedProperties. OnPropertyChanged checks Contains before adding, so each name
        /// appears at most once, and null names are never added.
        /// </summary>
        private StringCollection m_ModifiedProperties = new StringCollection();
        /// <summary>
        /// MediaItem is dereferenced immediately, so passing null throws. Two items of this base
        /// class both report Unknown and therefore pass the type check.
        /// </summary>
        public virtual void CopyFrom(IPMediaItem MediaItem)
        {
            if (this.MediaType != MediaItem.MediaType)
                throw new System.ArgumentException("Incompatible MediaObjects");

            // Name, Thumbnail and Tag are reference assignments, so the copy shares the same Image
            // and Tag objects with the source instead of cloning them.
            this.m_Name = MediaItem.Name;
            this.m_Thumbnail = MediaItem.Thumbnail;
            this.m_Tag = MediaItem.Tag;
            
            // Storage fields are copied only when the source implements IPPropertiesStorage.
            // Otherwise they keep whatever values this item already had.
            IPPropertiesStorage baseProp = MediaItem as IPPropertiesStorage;
            if (baseProp != null)
            {
                this.m_FileSize = baseProp.FileSize;
                this.m_FileType = baseProp.FileType;
                this.m_FileSubtype = baseProp.FileSubtype;
                this.m_Hash = baseProp.Hash;
                this.m_StorageFlags = baseProp.StorageFlags;
                this.m_StoragePath = baseProp.StoragePath;
                this.m_StorageType = baseProp.StorageType;
                this.m_StorageSubtype = baseProp.StorageSubtype;
            }
            // Tag fields follow the same rule. CreationYear needs no copy of its own because it is
            // derived from m_CreationDate.
            IPPropertiesTags tags = MediaItem as IPPropertiesTags;
            if (tags != null)
            {
                this.m_Artist = tags.Artist;
                this.m_AlbumArtist = tags.AlbumArtist;
                this.m_Composer = tags.Composer;
                this.m_Album = tags.Album;
                this.m_Genre = tags.Genre;
                this.m_Title = tags.Title;
                this.m_Comment = tags.Comment;
                this.m_Description = tags.Description;
                this.m_Website = tags.Website;
                this.m_Grouping = tags.Grouping;
                this.m_ContainerIndex = tags.ContainerIndex;
                this.m_ContainerCount = tags.ContainerCount;
                this.m_SubContainerIndex = tags.SubContainerIndex;
                this.m_SubContainerCount = tags.SubContainerCount;
                this.m_CreationDate = tags.CreationDate;
                this.m_SourceType = tags.SourceType;
                this.m_SourceSubtype = tags.SourceSubtype;
                this.m_ParentalControl = tags.ParentalControl;
                this.m_MediaRating = tags.MediaRating;
                this.m_PlayCount = tags.PlayCount;
                this.m_PlayDate = tags.PlayDate;
            }
        }
        /// <summary>
        /// Subclasses override this; ImageItem returns Image. CopyFrom compares it, and the
        /// collections use it to choose sub-sorting and binding properties.
        /// </summary>
        [GUIPropertyAttribute(true)]
        public virtual MediaTypes MediaType { get { return MediaTypes.Unknown; } }

        private string m_Name;
        [GUIPropertyAttribute]
        public virtual string Name
        {
            get { return m_Name; }
            set
            {
                // The string != operator compares contents, so assigning an equal string held in a
                // different instance raises nothing.
                if (m_Name != value)
                {
                    m_Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private Image m_Thumbnail;
        [GUIPropertyAttribute]
        public virtual Image Thumbnail
        {
            get { return m_Thumbnail; }
            set
            {
                // Image does not compare by content here, so the check is by reference: a
                // different Image object with identical pixels still counts as a change.
                if (m_Thumbnail != value)
                {
                    m_Thumbnail = value;
                    OnPropertyChanged("Thumbnail");
                }
            }
        }
        private object m_Tag;
        [GUIPropertyAttribute]
        public virtual object Tag
        {
            get { return m_Tag; }
            set
            {
                // The object != operator is a reference comparison. If Tag holds a boxed 5 and a
                // newly boxed 5 is assigned, that counts as a change and raises "Tag".
                if (m_Tag != value)
                {
                    m_Tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        private Hashtable m_CustomProperties;
        /// <summary>
        /// The Hashtable is created lazily on first access, so callers never receive null. Entries
        /// added here do not go through OnPropertyChanged and do not mark the item modified.
        /// </summary>
        public virtual IDictionary CustomProperties
        {
            get
            {
                if (m_CustomProperties == null)
                    m_CustomProperties = new Hashtable();
                return m_CustomProperties;
            }
        }

        /// <summary>
        /// Returns the live collection rather than a copy, so a caller that clears or edits it
        /// directly changes IsModified.
        /// </summary>
        public StringCollection ModifiedProperties
        {
            get { return m_ModifiedProperties; }
        }

        /// <summary>
        /// Becomes true after any setter changes a value, even while notifications are suspended.
        /// The null-name event raised on resume does not set it.
        /// </summary>
        public virtual bool IsModified
        {
            get { return m_ModifiedProperties.Count > 0; }
        }

        /// <summary>
        /// Clears only the recorded names. Property values and the suspension counter stay
        /// unchanged.
        /// </summary>
        public virtual void ResetModifiedProperties()
        {
            m_ModifiedProperties.Clear();
        }

        /// <summary>
        /// Holds the nesting depth of suspensions. While it is above zero, setters still record
        /// modified names, but no PropertyChanged event is raised.
        /// </summary>
        private int m_SuspendCount;
        /// <summary>
        /// Each call must be paired with a call to ResumeNotifyPropertyChanged, otherwise events
        /// stay suppressed for this item.
        /// </summary>
        public virtual void SuspendNotifyPropertyChanged()
        {
            lock (this)
            {
                m_SuspendCount++;
            }
        }

        /// <summary>
        /// A resume at depth zero is ignored, so the counter never goes negative. For example,
        /// suspend twice, set Name, then resume once: the depth is 1 and nothing is raised. Resume
        /// again: the depth is 0 and one event with a null name is raised, not one named "Name".
        /// </summary>
        public virtual void ResumeNotifyPropertyChanged()
        {
            lock (this)
            {
                if (m_SuspendCount > 0)
                {
                    m_SuspendCount--;
                    // Only the transition to zero raises the event, and it is raised while still
                    // holding the lock on this instance.
                    if (m_SuspendCount == 0)
                        OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// Marked NonSerialized so that subscribers are not serialized with the item. After
        /// deserialization the field is null until handlers subscribe again.
        /// </summary>
        [field: NonSerialized]
        private event PropertyChangedEventHandler ItemPropertyChanged;
        /// <summary>
        /// Forwards subscriptions to the private event. Synchronized on an instance accessor locks
        /// on the instance itself, which is the same monitor that Suspend and Resume take with
        /// lock(this).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.ItemPropertyChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.ItemPropertyChanged -= value;
            }
        }

        #region IPPropertiesStorage implementation

        /// <summary>
        /// The setter accepts any long, including negative values. Comparison is by value.
        /// </summary>
        private long m_FileSize;
        [GUIPropertyAttribute(true)]
        public long FileSize
        {
            get { return m_FileSize; }
            set
            {
                if (m_FileSize != value)
                {
                    m_FileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }

        /// <summary>
        /// Guid compares by value, so assigning an equal Guid raises nothing. The attached
        /// converter affects only how the value is presented through type conversion, not what the
        /// setter stores.
        /// </summary>
        private Guid m_FileType;
        [GUIPropertyAttribute(true)]
        [TypeConverter(typeof(DisplayNameConverter))]
        public Guid FileType
        {
            get { return m_FileType; }
            set
            {
                if (m_FileType != value)
                {
                    m_FileType = value;
                    OnPropertyChanged("FileType");
                }
            }
        }

        private Guid m_FileSubtype;
        [GUIPropertyAttribute(true)]
        [TypeConverter(typeof(DisplayNameConverter))]
        public Guid FileSubtype
        {
            get { return m_FileSubtype; }
            set
            {
                if (m_FileSubtype != value)
                {
                    m_FileSubtype = value;
                    OnPropertyChanged("FileSubtype");
                }
            }
        }

        private string m_Hash;
        [GUIPropertyAttribute(true)]
        public string Hash
        {
            get { return m_Hash; }
            set
            {
                if (m_Hash != value)
                {
                    m_Hash = value;
                    OnPropertyChanged("Hash");
                }
            }
        }

        /// <summary>
        /// The flags enum is compared as a whole value, so changing any single flag counts as a
        /// change of StorageFlags.
        /// </summary>
        private StorageFlags m_StorageFlags;
        [GUIPropertyAttribute(true)]
        public StorageFlags StorageFlags
        {
            get { return m_StorageFlags; }
            set
            {
                if (m_StorageFlags != value)
                {
                    m_StorageFlags = value;
                    OnPropertyChanged("StorageFlags");
                }
            }
        }

        private string m_StoragePath;
        [GUIPropertyAttribute(true)]
        public string StoragePath
        {
            get { return m_StoragePath; }
            set
            {
                if (m_StoragePath != value)
                {
                    m_StoragePath = value;
                    OnPropertyChanged("StoragePath");
                }
            }
        }

        private StorageTypes m_StorageType;
        [GUIPropertyAttribute(true)]
        public StorageTypes StorageType
        {
            get { return m_StorageType; }
            set
            {
                if (m_StorageType != value)
                {
                    m_StorageType = value;
                    OnPropertyChanged("StorageType");
                }
            }
        }

        private string m_StorageSubtype;
        [GUIPropertyAttribute(true)]
        public string StorageSubtype
        {
            get { return m_StorageSubtype; }
            set
            {
                if (m_StorageSubtype != value)
                {
                    m_StorageSubtype = value;
                    OnPropertyChanged("StorageSubtype");
                }
            }
        }

        #endregion

        #region IPPropertiesTags implementation

        /// <summary>
        /// All string tags below follow the same rule: null and an empty string are different
        /// values, so switching between them raises a change.
        /// </summary>
        private string m_Artist;
        [GUIPropertyAttribute]
        public string Artist
        {
            get { return m_Artist; }
            set
            {
                if (m_Artist != value)
                {
                    m_Artist = value;
                    OnPropertyChanged("Artist");
                }
            } 
        }

        private string m_AlbumArtist;
        [GUIPropertyAttribute]
        public string AlbumArtist
        {
            get { return m_AlbumArtist; }
            set
            {
                if (m_AlbumArtist != value)
                {
                    m_AlbumArtist = value;
                    OnPropertyChanged("AlbumArtist");
                }
            }
        }

        private string m_Composer;
        [GUIPropertyAttribute]
        public string Composer
        {
            get { return m_Composer; }
            set
            {
                if (m_Composer != value)
                {
                    m_Composer = value;
                    OnPropertyChanged("Composer");
                }
            }
        }

        private string m_Album;
        [GUIPropertyAttribute]
        public string Album
        {
            get { return m_Album; }
            set
            {
                if (m_Album != value)
                {
                    m_Album = value;
                    OnPropertyChanged("Album");
                }
            }
        }

        private string m_Genre;
        [GUIPropertyAttribute]
        public string Genre
        {
            get { return m_Genre; }
            set
            {
                if (m_Genre != value)
                {
                    m_Genre = value;
                    OnPropertyChanged("Genre");
                }
            }
        }

        private string m_Title;
        [GUIPropertyAttribute]
        public string Title
        {
            get { return m_Title; }
            set
            {
                if (m_Title != value)
                {
                    m_Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private string m_Comment;
        [GUIPropertyAttribute]
        public string Comment
        {
            get { return m_Comment; }
            set
            {
                if (m_Comment != value)
                {
                    m_Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        private string m_Description;
        [GUIPropertyAttribute]
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private string m_Website;
        [GUIPropertyAttribute]
        public string Website
        {
            get { return m_Website; }
            set
            {
                if (m_Website != value)
                {
                    m_Website = value;
                    OnPropertyChanged("Website");
                }
            }
        }

        private string m_Grouping;
        [GUIPropertyAttribute]
        public string Grouping
        {
            get { return m_Grouping; }
            set
            {
                if (m_Grouping != value)
                {
                    m_Grouping = value;
                    OnPropertyChanged("Grouping");
                }
            }
        }

        /// <summary>
        /// The setter itself accepts any int, including negatives. Any restriction comes only from
        /// the attached converter when the value is edited through type conversion. This applies to
        /// the three counters below as well.
        /// </summary>
        private int m_ContainerIndex;
        [TypeConverter(typeof(NonNegativeIntConverter))]
        [GUIPropertyAttribute]
        public int ContainerIndex
        {
            get { return m_ContainerIndex; }
            set
            {
                if (m_ContainerIndex != value)
                {
                    m_ContainerIndex = value;
                    OnPropertyChanged("ContainerIndex");
                }
            }
        }

        private int m_ContainerCount;
        [TypeConverter(typeof(NonNegativeIntConverter))]
        [GUIPropertyAttribute]
        public int ContainerCount
        {
            get { return m_ContainerCount; }
            set
            {
                if (m_ContainerCount != value)
                {
                    m_ContainerCount = value;
                    OnPropertyChanged("ContainerCount");
                }
            }
        }

        private int m_SubContainerIndex;
        [TypeConverter(typeof(NonNegativeIntConverter))]
        [GUIPropertyAttribute]
        public int SubContainerIndex
        {
            get { return m_SubContainerIndex; }
            set
            {
                if (m_SubContainerIndex != value)
                {
                    m_SubContainerIndex = value;
                    OnPropertyChanged("SubContainerIndex");
                }
            }
        }

        private int m_SubContainerCount;
        [TypeConverter(typeof(NonNegativeIntConverter))]
        [GUIPropertyAttribute]
        public int SubContainerCount
        {
            get { return m_SubContainerCount; }
            set
            {
                if (m_SubContainerCount != value)
                {
                    m_SubContainerCount = value;
                    OnPropertyChanged("SubContainerCount");
                }
            }
        }
        
        /// <summary>
        /// A never-assigned value is the default DateTime (year 1), which CreationYear then reports
        /// as 1.
        /// </summary>
        private DateTime m_CreationDate;
        [TypeConverter(typeof(CreationDateConverter))]
        [GUIPropertyAttribute]
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set
            {
                if (m_CreationDate != value)
                {
                    m_CreationDate = value;
                    OnPropertyChanged("CreationDate");
                }
            }
        }

        /// <summary>
        /// Has no backing field and is derived entirely from CreationDate. Setting a different year
        /// replaces the whole date with January 1 of that year, so month, day and time are lost. A
        /// date of June 15 in year Y set to year Z becomes January 1 of year Z. Setting the same
        /// year keeps the date unchanged. The change is reported as "CreationDate", never
        /// "CreationYear". Years outside the DateTime range of 1 to 9999 make the constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        [GUIPropertyAttribute]
        [TypeConverter(typeof(CreationYearConverter))]
        public int CreationYear
        {
            get { return m_CreationDate.Year; }
            set 
            {
                if (m_CreationDate.Year != value)
                    CreationDate = new DateTime(value, 1, 1);
            }
        }

        private string m_SourceType;
        [GUIPropertyAttribute]
        public string SourceType
        {
            get { return m_SourceType; }
            set
            {
                if (m_SourceType != value)
                {
                    m_SourceType = value;
                    OnPropertyChanged("SourceType");
                }
            }
        }

        private string m_SourceSubtype;
        [GUIPropertyAttribute]
        public string SourceSubtype
        {
            get { return m_SourceSubtype; }
            set
            {
                if (m_SourceSubtype != value)
                {
                    m_SourceSubtype = value;
                    OnPropertyChanged("SourceSubtype");
                }
            }
        }

        /// <summary>
        /// Compared as an enum value. The converter affects only presentation through type
        /// conversion.
        /// </summary>
        private ParentalControls m_ParentalControl;
        [GUIPropertyAttribute]
        [TypeConverter(typeof(ParentalControlConverter))]
        public ParentalControls ParentalControl
        {
            get { return m_ParentalControl; }
            set
            {
                if (m_ParentalControl != value)
                {
                    m_ParentalControl = value;
                    OnPropertyChanged("ParentalControl");
                }
            }
        }

        private MediaRatings m_MediaRating;
        [GUIPropertyAttribute]
        public MediaRatings MediaRating
        {
            get { return m_MediaRating; }
            set
            {
                if (m_MediaRating != value)
                {
                    m_MediaRating = value;
                    OnPropertyChanged("MediaRating");
                }
            }
        }

        /// <summary>
        /// Any int is accepted. Nothing here increments the count automatically.
        /// </summary>
        private int m_PlayCount;
        [GUIPropertyAttribute]
        public int PlayCount
        {
            get { return m_PlayCount; }
            set
            {
                if (m_PlayCount != value)
                {
                    m_PlayCount = value;
                    OnPropertyChanged("PlayCount");
                }
            }
        }

        /// <summary>
        /// Compared with DateTime equality, which uses ticks only, so values that differ only in
        /// Kind count as equal and raise nothing.
        /// </summary>
        private DateTime m_PlayDate;
        [GUIPropertyAttribute]
        public DateTime PlayDate
        {
            get { return m_PlayDate; }
            set
            {
                if (m_PlayDate != value)
                {
                    m_PlayDate = value;
                    OnPropertyChanged("PlayDate");
                }
            }
        }
        #endregion

        /// <summary>
        /// Always records first and only then decides whether to notify, so suspended changes are
        /// still tracked. A null name skips recording but still notifies. An override that does not
        /// call this base method disables both tracking and events for every setter.
        /// </summary>
        protected virtual void OnPropertyChanged(string PropertyName)
        {
            if (PropertyName != null && !m_ModifiedProperties.Contains(PropertyName))
                m_ModifiedProperties.Add(PropertyName);

            // The event is raised only when at least one handler is attached and no suspension is
            // active. Suspended changes are not queued; they are replaced by the single null-name
            // event on the final resume.
            if (ItemPropertyChanged != null && m_SuspendCount == 0)
                ItemPropertyChanged( this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
