/*
 * Describes a named, versioned group of compression profiles whose identity is its string ID
 * alone. Equals, == and != and the hash code look only at ID and ignore display name, version and
 * flags.
 */
using System;

namespace WELTETIX.Transcode
{
    [Serializable]
    public struct CompressionProfileGroup
    {
        public static readonly CompressionProfileGroup Empty;

        /// <summary>
        /// Empty is built once. Its ID is null, so any group with a null ID, including
        /// default(CompressionProfileGroup), compares equal to Empty.
        /// </summary>
        static CompressionProfileGroup()
        {
            Empty = new CompressionProfileGroup(null, "Empty Group", new Version(0, 0));
        }

        public CompressionProfileGroup(string id, string displayName, Version version)
        {
            m_ID = id;
            m_Version = version;
            m_DisplayName = displayName;
            m_Flags = CompressionpProfileGroupFlags.None;
        }

        /// <summary>
        /// ID has a setter, so changing the ID of a group already used as a dictionary key changes
        /// its hash, and the entry can no longer be found.
        /// </summary>
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        public Version Version
        {
            get
            {
                return m_Version;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
            set
            {
                m_DisplayName = value;
            }
        }

        public CompressionpProfileGroupFlags Flags
        {
            get
            {
                return m_Flags;
            }
            set
            {
                m_Flags = value;
            }
        }

        #region Overrides

        public override bool Equals(object obj)
        {
            // Null or any non-group object gives false. For a group, the IDs are compared with
            // ordinal string equality.
            if ((obj is CompressionProfileGroup) == false)
            {
                return false;
            }
            return this.ID == ((CompressionProfileGroup)obj).ID;
        }

        public static bool operator ==(CompressionProfileGroup a, CompressionProfileGroup b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(CompressionProfileGroup a, CompressionProfileGroup b)
        {
            return !a.Equals(b);
        }

        public override int GetHashCode()
        {
            return ID == null ? 0 : ID.GetHashCode();
        }

        public override string ToString()
        {
            // For example, "Video" with ID "v1" gives "Video (v1)", and a null ID gives "Video
            // ()".
            return DisplayName + " (" + ID + ")";
        }

        #endregion

        #region Private Members

        private string m_ID;
        private Version m_Version;
        private string m_DisplayName;
        private CompressionpProfileGroupFlags m_Flags;

        #endregion
    }
}
