/*
 * Packs many files into one block-aligned data file plus an append-only index file, both named
 * from a base path and the version number. Add appends a file to the data file behind a small
 * record header, then appends an index record; RemoveFile appends a removal record. The in-memory
 * table is rebuilt by replaying the index file from its start. A revision counter in the first
 * eight bytes of the data file is bumped after every change, and each lookup rereads it to decide
 * whether the table must be replayed. Most operations need a successful Open first, while Delete
 * needs the storage closed.
 */
using System;
using System.Collections;
using System.IO;

namespace WELTETIX.Misc.IO
{
    /// <summary>
    /// Summary description for FileStorage.
    /// </summary>
    public class FileStorage
    {
        /// <summary>
        /// Version identifier.
        /// </summary>
        public static int c_Version = 3;


        /// <summary>
        /// Index entry.
        /// </summary>
        [Serializable]
        public class IndexEntry: IComparable
        {
            #region Constructors
            /// <summary>
            /// Leaves Offset and Size at 0, the same values as Empty, which IsValid rejects.
            /// </summary>
            public IndexEntry()
            { }

            public IndexEntry(long offset, long size)
            {
                Offset = offset;
                Size   = size;
            }
            #endregion


            #region Properties
            /// <summary>
            /// Each get returns a new instance; (0, 0) is what Add records for an ID added without
            /// a file name.
            /// </summary>
            public static IndexEntry Empty
            {
                get
                { return new IndexEntry(0, 0); }
            }

            /// <summary>
            /// Marker written by RemoveFile. Each get creates a new object, so __ReadIndex
            /// recognises it through Equals rather than by reference.
            /// </summary>
            public static IndexEntry Removed
            {
                get
                { return new IndexEntry(-1, -1); }
            }

            /// <summary>
            /// Size must be above zero, so an entry with no data, such as Empty, counts as invalid,
            /// and GetUri and GetFile return null for it.
            /// </summary>
            public bool IsValid
            {
                get
                { return (Offset >= 0) && (Size > 0); }
            }
            #endregion


            #region Fields
            /// <summary>
            /// Position in the data file of the record header that starts with the INDX tag, not of
            /// the file bytes, which follow that header.
            /// </summary>
            public long Offset;
            /// <summary>
            /// Number of data bytes only, without the record header or the alignment padding.
            /// </summary>
            public long Size;
            #endregion


            #region Object overrides
            /// <summary>
            /// Compares both fields by value, so a freshly read (-1, -1) record matches Removed.
            /// </summary>
            public override bool Equals(object obj)
            {
                IndexEntry other = obj as IndexEntry;
                return (other != null)  &&  (other.Offset == Offset)  &&  (other.Size == Size);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            #endregion


            #region IComparable members
            /// <summary>
            /// Orders by Offset only, so two entries at the same offset compare as equal whatever
            /// their sizes. The sorts in __WriteIndex and __GetRemovedEntries rely on this to put
            /// entries in file order.
            /// </summary>
            public int CompareTo(object obj)
            {                
                IndexEntry other = obj as IndexEntry;
                if (other.Offset == Offset)     return 0;
                return (other.Offset < Offset) ? 1  :  -1;
            }
            #endregion
        }        


        #region Constructors
        public FileStorage()
        { }

        ~FileStorage()
        { }
        #endregion


        #region Properties
        // Info
        public ICollection FileIDs
        {
            get
            {
                Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
                try
                {
                    // Returns a copy of the current keys, so later changes do not affect the
                    // returned list. The revision is not rechecked here, so the list reflects the
                    // table as last loaded.
                    return new ArrayList(m_Index.Keys);
                }
                finally { lock_entry.Dispose(); }
            }
        }

        public long Alignment
        {
            get
            {
                Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
                try
                {
                    // Alignment is kept as a zero-filled buffer whose length is the block size;
                    // __Align writes from it as padding.
                    return m_Align.Length;
                }
                finally { lock_entry.Dispose(); }
            }

            set
            {
                Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
                try
                {
                    // Affects only padding written afterwards; entries already written keep their
                    // old layout. The default is 4096.
                    m_Align = new byte[value];
                }
                finally { lock_entry.Dispose(); }
            }
        }

        public string Name
        {
            get
            {
                Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
                try
                {
                    return m_Name;
                }
                finally { lock_entry.Dispose(); }
            }
        }

        public bool IsOpen
        {
            get
            {
                Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
                try
                {
                    return __IsOpen;
                }
                finally { lock_entry.Dispose(); }
            }
        }
        #endregion

        
        #region Main operations
        /// <summary>
        /// Name is set before the files are opened, so it keeps the requested name even if opening
        /// fails.
        /// </summary>
        public void Open(string name, bool readOnly)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Check
                //
                if (__IsOpen)
                    throw new Exception("FileStorage: Storage is already open!");

                //
                // Open
                //
                m_Name = name;

                try
                {
                    //
                    // Store
                    //
                    string file = __StorageFilename(name);                                
                    // Read-only mode needs both files to exist (FileMode.Open); otherwise missing
                    // files are created empty. Both modes let other handles read and write the
                    // same files.
                    if (readOnly)       m_Stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    else                m_Stream = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);


                    //
                    // Index
                    //
                    file = __IndexFilename(name);
                    if (readOnly)       m_StreamI = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    else                m_StreamI = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);


                    //
                    // New?
                    // 
                    if (m_Stream.Length == 0)
                    {
                        // An empty data file is treated as a new storage, and both headers are
                        // written with the current revision.
                        __WriteHeaders();
                    }
                    else
                    {
                        //
                        // Old :-)
                        //
                        using (BinaryReaderNC reader = new BinaryReaderNC(m_Stream))
                        {
                            // Get revision
                            m_Revision = reader.ReadInt64();

                            // Get STOR
                            int fcc = reader.ReadInt32();
                            // The existing header is read as revision (8 bytes), STOR tag and
                            // version number, and all three are checked before the index is
                            // replayed.
                            if (fcc != c_STOR)
                                throw new Exception("FileStorage: Invalid file!");

                            // Get version 
                            fcc = reader.ReadInt32();
                            if (fcc != c_Version)
                                throw new Exception("FileStorage: Invalid file version!");
                        }


                        //
                        // Get Index
                        //
                        __ReadIndex();
                    }
                }
                catch (Exception e)
                {
                    // Any failure while opening closes whichever streams were opened and clears
                    // the table, so IsOpen is false again before the exception is rethrown.
                    Console.WriteLine("Failed to open storage '{0}'!", name);
                    Console.WriteLine(e.Message);
                    __Close();
                    throw e;
                }
            }
            finally { lock_entry.Dispose(); }
        }

        /// <summary>
        /// Throws when not open; otherwise closes both streams and clears the table.
        /// </summary>
        public void Close()
        {
            using (new Kernel32.AutoSemaphore(m_Lock))
            {
                if (!__IsOpen)
                    throw new Exception("FileStorage: Storage is not open!");
                 __Close();
            }
        }

        public void Add(string fileID, string fileName)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Check
                //
                if (!m_Stream.CanWrite)
                    throw new Exception("FileStorage: Storage is read-only.");

                // __GetIndex first replays the index if the revision on disk changed, so an ID
                // added through another handle is detected here too.
                if (__GetIndex(fileID) != null)
                    throw new ArgumentException("FileStorage: Storage already contains fileID.", "fileID");


                //
                // Access?
                //
                IndexEntry entry = new IndexEntry();

                // With a null file name nothing is written to the data file and the index records
                // (0, 0). Contains then reports the ID, but GetFile returns null because that
                // entry is not valid.
                if (fileName != null)
                {
                    using (FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {                        
                        // The offset is taken from the length before anything is appended, so it
                        // points at the header record written next. Every earlier write ended with
                        // __Align, so while Alignment is unchanged this offset is a multiple of
                        // it.
                        entry.Offset = m_Stream.Length;
                        entry.Size   = fileStream.Length;


                        m_Stream.Seek(0, SeekOrigin.End);
                        using (BinaryWriterNC writer = new BinaryWriterNC(m_Stream))
                        {
                            // Justification
                            writer.Write(c_INDX);
                            // The record header is the INDX tag, the size, the file ID and the
                            // DATA tag; __GetFile checks the tags and the size before copying.
                            writer.Write(entry.Size);
                            writer.Write(fileID);
                            writer.Write(c_DATA);
                            writer.Flush();
                        }

                        // Data
                        StreamHelper.Copy(fileStream, m_Stream, fileStream.Length);
                        // Pads the data file up to the next block boundary so the next entry
                        // starts aligned.
                        __Align();
                    }
                }


                //
                // Save index
                //
                m_StreamI.Seek(0, SeekOrigin.End);
                // The data goes first and the index record second, so each record in the index
                // file refers to bytes already written.
                using (BinaryWriterNC writer = new BinaryWriterNC(m_StreamI))
                {
                    writer.Write(c_INDX);
                    writer.Write(entry.Offset);
                    writer.Write(entry.Size);
                    writer.Write(fileID);
                    writer.Flush();
                }


                //
                // Update index & revision
                //
                m_Index.Add(fileID, entry);
                // The new revision tells other handles on these files that the index has changed.
                __IncreaseRevision();
            }
            finally { lock_entry.Dispose(); }
        }

        public bool Contains(string fileID)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                IndexEntry entry = __GetIndex(fileID);
                return entry != null;
            }
            finally { lock_entry.Dispose(); }
        }

        public IndexEntry GetIndex(string fileID)
        {
            using (new Kernel32.AutoSemaphore(m_Lock))
            {
                // Returns the entry object held in the table itself, so a caller's changes to it
                // also change the table.
                return __GetIndex(fileID);
            }
        }

        // 
        // See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wcecomm/html/wce50conusinguris.asp
        //
        public Uri GetUri(string fileID)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Index?
                //
                IndexEntry entry = __GetIndex(fileID);
                if (entry == null  ||  !entry.IsValid) 
                    return null;


                //
                // Ok...
                //
                string file = m_Stream.Name;
                file = file.Replace("\\", "/");
                string uriStr = string.Format("file://{0}?Offset={1}&Size={2}", file, entry.Offset, entry.Size);
                return new Uri(uriStr);
            }
            finally { lock_entry.Dispose(); }
        }

        public Stream GetFile(Uri uri)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // File?
                //
                if (!uri.IsFile)
                    return null;
                
                string file   = uri.LocalPath;
                // The options normally come from the query part, with its leading '?' removed.
                string option = uri.Query.TrimStart('?');

                // Some dirty work...
                int pos = file.IndexOf("?");
                // If the '?' ended up inside LocalPath, the path is cut there and the text after
                // it is used as the options instead.
                if(pos >= 0)
                {
                    file   = file.Substring(0, pos);
                    option = uri.LocalPath.Substring(pos + 1);
                }


                //
                // Mine?
                //
                if (string.Compare(m_Stream.Name, file) != 0)
                    return null;


                //
                // Atrributes?
                //
                IndexEntry entry = new IndexEntry();
                // The path must equal the open data file's name exactly, case included, or null
                // was returned above. Each "name=value" part is then parsed: Substring(7) skips
                // "Offset=" and Substring(5) skips "Size=", and other names are ignored.
                foreach(string attr in option.Split('&'))
                {
                    if (attr.StartsWith("Offset"))
                        entry.Offset = Int64.Parse(attr.Substring(7));
                    if (attr.StartsWith("Size"))
                        entry.Size = Int64.Parse(attr.Substring(5));
                }


                // Ok...
                if (!entry.IsValid)
                    return null;


                // Go for it ...
                return __GetFile(entry);
            }
            finally { lock_entry.Dispose(); }
        }

        /// <summary>
        /// The entry is checked here only for validity; __GetFile then verifies its offset and size
        /// against the record header in the data file.
        /// </summary>
        public Stream GetFile(IndexEntry index)
        {
            using (new Kernel32.AutoSemaphore(m_Lock))
            {
                return __GetFile(index);
            }
        }

        public Stream GetFile(string fileID)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Index?
                //
                IndexEntry entry = __GetIndex(fileID);
                if (entry == null  ||  !entry.IsValid) 
                    return null;


                //
                // Ok...
                //
                return __GetFile(entry);
            }
            finally { lock_entry.Dispose(); }
        }

        public void RemoveFile(string fileID)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Save 'remove' index
                //
                m_StreamI.Seek(0, SeekOrigin.End);
                using (BinaryWriterNC writer = new BinaryWriterNC(m_StreamI))
                {
                    // The removal record is (-1, -1) with the ID. It is appended whether or not
                    // the ID is present, and the file's bytes stay in the data file.
                    IndexEntry entry = IndexEntry.Removed;
                    writer.Write(c_INDX);
                    writer.Write(entry.Offset);
                    writer.Write(entry.Size);
                    writer.Write(fileID);
                    writer.Flush();
                }


                //
                // Update local data structures
                //
                m_Index.Remove(fileID);
                __IncreaseRevision();
            }
            finally { lock_entry.Dispose(); }
        }


        public void Reset()
        {
            using (new Kernel32.AutoSemaphore(m_Lock))
            {
                if (!m_Stream.CanWrite)
                    throw new Exception("FileStorage: Storage is read-only.");

                // Data
                m_Stream.Seek(0, SeekOrigin.Begin);
                // Both streams are rewound so __WriteHeaders overwrites the headers in place.
                m_StreamI.Seek(0, SeekOrigin.Begin);

                __WriteHeaders();

                // End of file is set where the header writes left each stream, which discards
                // every entry in both files.
                Kernel32.SetEndOfFile(m_Stream.SafeFileHandle.DangerousGetHandle());
                Kernel32.SetEndOfFile(m_StreamI.SafeFileHandle.DangerousGetHandle());
                // The revision is bumped afterwards so other handles replay the now-empty index.
                m_Index.Clear();

                // Revision
                __IncreaseRevision();
            }
        }

        public void Delete(string name)
        {
            Kernel32.AutoSemaphore lock_entry = new Kernel32.AutoSemaphore(m_Lock);
            try
            {
                //
                // Check
                //
                if (__IsOpen)
                    throw new Exception("FileStorage: Storage is opened!");


                //
                // Storage
                //
                string file = __StorageFilename(name);
                // Each of the two files is deleted only if present, so deleting a storage that
                // does not exist does nothing.
                if (File.Exists(file))
                    File.Delete(file);


                //
                // Index
                //
                file = __IndexFilename(name);
                if (File.Exists(file))
                    File.Delete(file);
            }
            finally { lock_entry.Dispose(); }
        }
        #endregion



        #region Internal
        private string __StorageFilename(string name)
        {
            // The extension is replaced by the version number and a fixed extension. Example:
            // "data\store.dat" with version 3 gives "data\store3.bin", and __IndexFilename gives
            // "data\store3.idx".
            return Path.ChangeExtension(name, null) + c_Version.ToString("D") + ".bin";
        }

        private string __IndexFilename(string name)
        {
            return Path.ChangeExtension(name, null) + c_Version.ToString("D") + ".idx";            
        }


        private void __WriteHeaders()
        {
            // Storage
            using (BinaryWriterNC writer = new BinaryWriterNC(m_Stream))
            {
                // The data file header is revision, STOR tag and version; __IncreaseRevision later
                // rewrites only the first eight bytes.
                writer.Write(m_Revision);
                writer.Write(c_STOR);
                writer.Write(c_Version);
                writer.Flush();
            }
            // Pads the header so the first entry starts at the first block boundary, which is
            // offset 4096 with the default alignment.
            __Align();

            // Index
            using (BinaryWriterNC writer = new BinaryWriterNC(m_StreamI))
            {               
                // The index header has no revision, and records follow directly after these two
                // ints.
                writer.Write(c_STOR);
                writer.Write(c_Version);
                writer.Flush();
            }
        }

        private void __Align()
        {
            // Align
            int padSize = (int)(m_Align.Length - (m_Stream.Length % m_Align.Length));
            // Pads from the current length, so the write position must already be at the end.
            // Example: length 4200 with alignment 4096 gives 4096 - 104 = 3992 bytes and ends at
            // 8192; a length that is already a multiple gets a whole extra block.
            m_Stream.Write(m_Align, 0, padSize);
            m_Stream.Flush();
        }


        private void __Close()
        {
            if (m_Stream != null)
            {
                m_Stream.Close();
                m_Stream = null;
            }

            if (m_StreamI != null)
            {
                m_StreamI.Close();
                m_StreamI = null;
            }

            // Clearing the table means a later Open starts from the files and not from entries
            // left in memory.
            m_Index.Clear();
        }

        private bool __IsOpen
        {
            // Open state is tied to the data stream only.
            get { return m_Stream != null; }
        }


        /// <summary>
        /// The counter wraps to 0 after long.MaxValue.
        /// </summary>
        private void __IncreaseRevision()
        {
            // Increase
            m_Revision = (m_Revision == long.MaxValue) ? 0 : m_Revision + 1;

            // Write
            m_Stream.Seek(0, SeekOrigin.Begin);
            // Writes the new value into the first eight bytes and leaves the data stream just
            // after them, so later writes must seek first.
            using (BinaryWriterNC writer = new BinaryWriterNC(m_Stream))
            {
                writer.Write(m_Revision);
                writer.Flush();
            }
        }


        /// <summary>
        /// Replays the whole index file: a later record for an ID replaces an earlier one, and a
        /// removal record drops the ID. Returns the number of removal records read.
        /// </summary>
        private int __ReadIndex()
        {
            Console.WriteLine("__ReadIndex");
            m_Index.Clear();
            
            int count = 0;
            m_StreamI.Seek(0, SeekOrigin.Begin);
            using (BinaryReaderNC reader = new BinaryReaderNC(m_StreamI))
            {
                int fcc = reader.ReadInt32();
                if (fcc != c_STOR)
                    throw new Exception("FileStorage: Invalid index file!");

                fcc = reader.ReadInt32();
                if (fcc != c_Version)
                    throw new Exception("FileStorage: Invalid index file version!");


                // Read as we can...
                while(m_StreamI.Position < m_StreamI.Length)
                {
                    fcc = reader.ReadInt32();
                    if (fcc != c_INDX)
                        throw new Exception("FileStorage: Invalid index file format!");

                    long offset = reader.ReadInt64();
                    long size   = reader.ReadInt64();
                    string file = reader.ReadString();
                    IndexEntry entry = new IndexEntry(offset, size);


                    // Removed?
                    if (entry.Equals(IndexEntry.Removed))
                    {
                        // A removal record for an ID not in the table changes nothing but is still
                        // counted.
                        if (m_Index.Contains(file))
                            m_Index.Remove(file);

                        ++count;
                    }
                    else
                    {
                        // Duplicate live records are reported on the console, and the last one
                        // wins.
                        if (m_Index.Contains(file))
                            Console.WriteLine("FileStorage: Duplicate index '{0}'", file);

                        m_Index[file] = entry;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Rewrites the index file compactly, with one record per live entry in offset order after
        /// the header, then cuts the file at that point.
        /// </summary>
        private void __WriteIndex()
        {
            Console.WriteLine("__WriteIndex");
            // Skips the eight header bytes (STOR tag and version), which stay unchanged.
            m_StreamI.Seek(2 * sizeof(int), SeekOrigin.Begin);
            using (BinaryWriterNC writer = new BinaryWriterNC(m_StreamI))
            {
                // Reverse 
                Hashtable offset_to_name = new Hashtable();
                IDictionaryEnumerator ide;
                // The table is inverted from entry to ID so that each entry's ID can be looked up
                // after the entries are sorted.
                for(ide = m_Index.GetEnumerator(); ide.MoveNext(); )
                    offset_to_name.Add(ide.Value, ide.Key);


                // Order
                ArrayList offsets = new ArrayList(offset_to_name.Keys);
                // Uses IndexEntry.CompareTo, which puts entries in file order by offset.
                offsets.Sort();


                // Save
                foreach(IndexEntry entry in offsets)
                {
                    string fileID = (string)offset_to_name[entry];

                    writer.Write(c_INDX);
                    writer.Write(entry.Offset);
                    writer.Write(entry.Size);
                    writer.Write(fileID);
                    writer.Flush();
                }
            }

            // Truncates at the current position, dropping whatever remained of the longer log.
            Kernel32.SetEndOfFile(m_StreamI.SafeFileHandle.DangerousGetHandle());
        }


        /// <summary>
        /// Each lookup first compares the revision stored on disk with the last one seen. A
        /// difference means the files were changed through another handle, and the table is
        /// replayed.
        /// </summary>
        private IndexEntry __GetIndex(string fileID)
        {
            //
            // Fast check revision?
            //
            m_Stream.Seek(0, SeekOrigin.Begin);
            using (BinaryReaderNC reader = new BinaryReaderNC(m_Stream))
            {
                long revision = reader.ReadInt64();

                // Update?
                if (m_Revision != revision)
                    __ReadIndex();

                m_Revision = revision;
            }


            //
            // Exists?
            //
            if (!m_Index.Contains(fileID))
                return null;

            // Ok...
            IndexEntry entry = (IndexEntry)m_Index[fileID];
            return entry;
        }


        /// <summary>
        /// Returns a new in-memory copy of one entry's bytes, read after checking the record header
        /// at index.Offset.
        /// </summary>
        private Stream __GetFile(IndexEntry index)
        {
            //
            // Ok?
            //
            if (!index.IsValid) 
                return null;


            //
            // Justification?
            //
            long pos = m_Stream.Seek(index.Offset, SeekOrigin.Begin);
            if (index.Offset != pos)
                throw new Exception("FileStorage: Seek failed!");


            using (BinaryReaderNC reader = new BinaryReaderNC(m_Stream))
            {
                //
                // Check justification.
                //
                {
                    int fcc = reader.ReadInt32();
                    if (fcc != c_INDX)
                        throw new Exception("FileStorage: Invalid file format!");

                    long fileSize = reader.ReadInt64();
                    if (index.Size != fileSize)
                        throw new Exception("FileStorage: Invalid file format!");
                    // The stored ID is read only to move past it; it is not compared with
                    // anything.
                    string fileID = reader.ReadString();

                    fcc = reader.ReadInt32();
                    if (fcc != c_DATA)
                        throw new Exception("FileStorage: Invalid file format!");
                }


                //
                // Ok...
                //
                MemoryStream memoryStream = new MemoryStream((int)index.Size);
                // Copies exactly Size bytes that follow the DATA tag, then rewinds the copy so the
                // caller reads from its start.
                StreamHelper.Copy(m_Stream, memoryStream, index.Size);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return memoryStream;
            }
        }


        /// <summary>
        /// Lists the gaps between live entries: for each neighbouring pair in offset order, the
        /// space from the block boundary after the earlier entry up to the later entry's offset.
        /// </summary>
        private IndexEntry[] __GetRemovedEntries()
        {
            //
            // Free space...
            //
            ArrayList    removed         = new ArrayList();
            IndexEntry   last            = null;
            ArrayList    activeEntries   = new ArrayList(m_Index.Values);
            activeEntries.Sort();
            foreach (IndexEntry index in activeEntries)
            {
                if (last != null)
                {
                    long alignment  = m_Align.Length;
                    // Example with alignment 4096: last at 4096 with size 100 gives (4096 + 100 +
                    // 4096) / 4096 * 4096 = 2 * 4096 = 8192, so a next entry at 16384 yields a gap
                    // of (8192, 8192).
                    long alignPos   = (last.Offset + last.Size + alignment) / alignment * alignment;


                    if (alignPos < index.Offset)
                        removed.Add(new IndexEntry(alignPos, index.Offset - alignPos));
                }

                last = index;
            }

            return (IndexEntry[])removed.ToArray(typeof(IndexEntry));
        }
        #endregion



        #region Fields
        /// <summary>
        /// Data file; null while the storage is closed.
        /// </summary>
        private FileStream     m_Stream;
        /// <summary>
        /// Index file, opened and closed together with m_Stream.
        /// </summary>
        private FileStream     m_StreamI;
        /// <summary>
        /// Last revision seen or written; __GetIndex compares it with the value on disk.
        /// </summary>
        private long           m_Revision;
        private string         m_Name      = string.Empty;
        /// <summary>
        /// Maps file ID strings to IndexEntry objects.
        /// </summary>
        private Hashtable      m_Index     = new Hashtable();
        private byte[]         m_Align     = new byte[4096];


        /// <summary>
        /// Every instance uses the same lock name, built from the version number.
        /// </summary>
        private Kernel32.Semaphore m_Lock = new Kernel32.Semaphore("FileStorage" + c_Version.ToString("D"));


        //
        // FOURCC's
        //
        readonly int c_STOR = StreamHelper.MakeFCC("STOR");
        /// <summary>
        /// INDX opens every index record and every data record header, and DATA ends the data
        /// record header.
        /// </summary>
        readonly int c_INDX = StreamHelper.MakeFCC("INDX");
        readonly int c_DATA = StreamHelper.MakeFCC("DATA");
        #endregion
    }    
}
