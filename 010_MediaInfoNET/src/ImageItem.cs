/*
 * Holds the image-specific presentation values (aspect ratio, bit depth, compression, display
 * mode, size and rotation) on top of the common media item data. Each setter stores a value only
 * when it differs from the current one, then calls the base OnPropertyChanged. That call records
 * the property name in ModifiedProperties and raises PropertyChanged unless notifications are
 * suspended. CopyFrom first lets the base class check that the media types match and copy the
 * common fields, then copies the image fields when the source exposes IPPropertiesImage.
 */
using System;

namespace WELTETIX.BaseMedia
{
    /// <summary>
    /// ImageItem is descendantof MediaItemBase. It contains presentation information specific to images.
    /// </summary>
    /// <remarks>
    /// This is the class for graphical presentation description. The common
    /// (standard) presentation and user parameters as well as custom parameters are described here.
    /// </remarks>
    [Serializable]
    public class ImageItem : MediaItemBase, IPPropertiesImage
    {
        #region implementation of IPMediaObject

        /// <summary>
        /// The base CopyFrom compares this value with the source's MediaType, so an ImageItem can
        /// only copy from another item that reports Image.
        /// </summary>
        public override MediaTypes MediaType
        {
            get { return MediaTypes.Image; }
        }

        public override void CopyFrom(IPMediaItem MediaItem)
        {
            // The base call comes first because it throws ArgumentException on a media type
            // mismatch, so on a mismatch no image field is overwritten.
            base.CopyFrom(MediaItem);
            
            // If the source does not implement IPPropertiesImage, the image fields keep their
            // current values, although the base fields have already been copied.
            IPPropertiesImage image = MediaItem as IPPropertiesImage;
            if (image != null)
            {
                // Assigns the backing fields directly instead of going through the setters, so
                // copying raises no PropertyChanged and adds nothing to ModifiedProperties.
                this.m_iAspectRatio = image.iAspectRatio;
                this.m_iBitsPerPixel = image.iBitsPerPixel;
                this.m_iCompressionType = image.iCompressionType;
                this.m_iCompressionSubtype = image.iCompressionSubtype;
                this.m_iDisplayMode = image.iDisplayMode;
                this.m_iHeight = image.iHeight;
                this.m_iRotation = image.iRotation;
                this.m_iWidth = image.iWidth;
            }
        }

        private double m_iAspectRatio;
        [GUIPropertyAttribute(true)]
        public double iAspectRatio
        {
            get { return m_iAspectRatio; }
            set
            {
                // Assigning an equal value does nothing, so no event is raised and the name is not
                // marked modified. With doubles, NaN never equals itself, so assigning NaN over
                // NaN still counts as a change.
                if (m_iAspectRatio != value)
                {
                    m_iAspectRatio = value;
                    // The string must match the property name exactly, because it is stored in
                    // ModifiedProperties and passed to subscribers in the event arguments.
                    OnPropertyChanged("iAspectRatio");
                }
            }
        }

        private int m_iBitsPerPixel;
        [GUIPropertyAttribute(true)]
        public int iBitsPerPixel
        {
            get { return m_iBitsPerPixel; }
            set
            {
                if (m_iBitsPerPixel != value)
                {
                    m_iBitsPerPixel = value;
                    OnPropertyChanged("iBitsPerPixel");
                }
            }
        }

        private int m_iCompressionType;
        [GUIPropertyAttribute(true)]
        public int iCompressionType
        {
            get { return m_iCompressionType; }
            set
            {
                if (m_iCompressionType != value)
                {
                    m_iCompressionType = value;
                    OnPropertyChanged("iCompressionType");
                }
            }
        }

        private int m_iCompressionSubtype;
        [GUIPropertyAttribute(true)]
        public int iCompressionSubtype
        {
            get { return m_iCompressionSubtype; }
            set
            {
                if (m_iCompressionSubtype != value)
                {
                    m_iCompressionSubtype = value;
                    OnPropertyChanged("iCompressionSubtype");
                }
            }
        }

        /// <summary>
        /// Compared as an enum value, so assigning the member that is already stored raises
        /// nothing.
        /// </summary>
        private DisplayModes m_iDisplayMode;
        [GUIPropertyAttribute(true)]
        public DisplayModes iDisplayMode
        {
            get { return m_iDisplayMode; }
            set
            {
                if (m_iDisplayMode != value)
                {
                    m_iDisplayMode = value;
                    OnPropertyChanged("iDisplayMode");
                }
            }
        }

        private int m_iHeight;
        [GUIPropertyAttribute(true)]
        public int iHeight
        {
            get { return m_iHeight; }
            set
            {
                if (m_iHeight != value)
                {
                    m_iHeight = value;
                    OnPropertyChanged("iHeight");
                }
            }
        }

        /// <summary>
        /// Stored as a double and compared exactly, so even a tiny difference such as 90.0 versus
        /// 90.0000001 raises a change.
        /// </summary>
        private double m_iRotation;
        [GUIPropertyAttribute(true)]
        public double iRotation
        {
            get { return m_iRotation; }
            set
            {
                if (m_iRotation != value)
                {
                    m_iRotation = value;
                    OnPropertyChanged("iRotation");
                }
            }
        }

        /// <summary>
        /// The setter accepts any int, including zero and negative values, and it does not enforce
        /// the aspect ratio stored separately in m_iAspectRatio.
        /// </summary>
        private int m_iWidth;
        [GUIPropertyAttribute(true)]
        public int iWidth
        {
            get { return m_iWidth; }
            set
            {
                if (m_iWidth != value)
                {
                    m_iWidth = value;
                    OnPropertyChanged("iWidth");
                }
            }
        }

        #endregion
    }
}
