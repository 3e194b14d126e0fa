/*
 * Opens a local SQL Server Compact database file and makes sure it matches the schema version the
 * subclass expects. Initialize picks a folder, and __Initialize either keeps the existing file,
 * upgrades it in place, or overwrites it with a template stream from GetSourceStream when the file
 * is missing, has no readable version, or has an older major version. The connection is opened
 * lazily by Connection and cached; __CloseDB drops it so the file can be replaced, and the next
 * access reopens it. The stored version is read once and cached in
 * m_DBMajorVersion/m_DBMinorVersion, with -1 meaning not yet known.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;

using WELTETIX.Misc.IO;
using WELTETIX.QUASL;
using WELTETIX.Misc.Util;
using System.Data.Common;

namespace WELTETIX.TV.Helper
{
	/// <summary>
	/// Represents a basic interface for all descendants.
	/// Descendants must be intelligent enough to create empty database
	/// when it does not exist or is outdated.
	/// </summary>
    public abstract class DatabaseHelper : IInitializable
    {
        //
        // initialization
        //
        public DatabaseHelper(string dbFile)
        {
            m_DbFile = dbFile;
        }
        /// <summary>
        /// The on-disk name gets the config as a prefix, while the template keeps the plain name:
        /// config "Live" with dbFile "Guide.sdf" stores "Live_Guide.sdf" but asks GetSourceStream
        /// for "Guide.sdf".
        /// </summary>
        public DatabaseHelper(string dbPath, string dbFile, string config) :
            this(config + "_" + dbFile)
        {
            m_RootPath = dbPath;
            m_DbSourceFile = dbFile;
        }
        ~DatabaseHelper()
        {
            __CloseDB();
        }
        public virtual void Initialize(IInitializationData config)
        {
            m_IInitializationData = config;

            // __Initialize always sets m_DbPath, so the settings folder below is used only when no
            // root path was given.
            if (!string.IsNullOrEmpty(m_RootPath))
            {
                // used default
                __Initialize(m_RootPath);
            }

            if (string.IsNullOrEmpty(m_DbPath))
            {
                // use app settings folder
                __Initialize(config.AppSettingsFolder);
            }
        }
        public virtual void Terminate(IInitializationData config)
        {
        }

        //
        // functions
        //
        public SqlCeConnection Connection
        {
            get
            {
                // Opened on first use and reused afterwards; __CloseDB sets it back to null so a
                // later call opens a new connection.
                if (null == m_Connection)
                {
                    m_Connection = new SqlCeConnection(m_ConnectionString);
                    m_Connection.Open();
                }
                return m_Connection;
            }
        }
        public string DbPath
        {
            get
            {
                return m_DbPath;
            }
        }

        public static string SqlEscape(string text)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so "O'Neil" becomes
            // "O''Neil"; null becomes an empty string.
            return text == null ? string.Empty : text.Replace("'", "''");
        }

        public static string SqlValidateTableName(string tableName)
        {
            return tableName;
        }

		/// <summary>
		/// Used to update the database. Sub classes can override
		/// </summary>
        protected virtual bool UpdateDatabase(int fromMinorVersion)
        {
            return false;
        }

        /// <summary>
        /// -1 means the version has not been read, or could not be read; while it stays -1 each
        /// getter call runs the query again.
        /// </summary>
        private int m_DBMajorVersion = -1;
        private int m_DBMinorVersion = -1;
        public int DBVersionMajor
        {
            get
            {
                if (m_DBMajorVersion < 0)
                {
                    __GetVersion(ref m_DBMajorVersion, ref m_DBMinorVersion);
                }
                return m_DBMajorVersion;
            }
        }

        public int DBVersionMinor
        {
            get
            {
                if (m_DBMinorVersion < 0)
                {
                    __GetVersion(ref m_DBMajorVersion, ref m_DBMinorVersion);
                }
                return m_DBMinorVersion;
            }
        }
        private void __GetVersion(ref int majorVersion, ref int minorVersion)
        {
            try
            {
                // Only the first row of this descending sort is used, so the highest major and
                // then the highest minor wins.
                string commandString = "SELECT Major,Minor FROM Version ORDER BY Major DESC, Minor DESC;";
                SqlCeCommand command = new SqlCeCommand(commandString, this.Connection);
                SqlCeDataReader reader = command.ExecuteReader();
                if (null == reader)
                {
                    return;
                }

                if (reader.Read())
                {
                    majorVersion = reader.GetInt32(0);
                    minorVersion = reader.GetInt32(1);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // A missing Version table lands here and leaves both values at -1, which
                // __IsOldVersion treats as a reason to recreate the file.
                PTrace.DW("Version table not found in {0}=> do db update!\n{1}",
                    m_DbPath, ex.Message);
            }
        }

        /// <summary>
        /// if db was replaced with a newer version you can override
        /// this method to do something ...
        /// </summary>
        protected virtual void OnReplacedWithNewerVersion()
        {
            ISettings s = (null == this.IInitializationData) ? null : this.IInitializationData.Settings;
            if (null != s)
            {
                // The setting is a flags value: an existing value A combined with this Component B
                // is stored as A|B.
                if (!s.ContainsKey("ComponentChanged"))
                {
                    s.Set("ComponentChanged", (int)this.Component, SettingsType.User);
                }
                else
                {
                    ComponentChanged old = (ComponentChanged)s.Get("ComponentChanged", (int)ComponentChanged.None);
                    old |= this.Component;
                    s.Set("ComponentChanged", (int)old, SettingsType.User);
                }
            }
        }
        protected IInitializationData IInitializationData
        {
            get
            {
                return m_IInitializationData;
            }
        }

        /// <summary>
        /// Must return a stream over the template database named dbName; its Length is used to know
        /// how many bytes to copy.
        /// </summary>
        protected abstract Stream GetSourceStream(string dbName);

        /// <summary>
        /// Get the old component. For instance Guide, USB
        /// Used in the OnReplacedWithNewerVersion event.
        /// </summary>
        protected abstract ComponentChanged Component
        {
            get;
        }

        /// <summary>
        /// Version, can be used in update version 
        /// </summary>
        protected abstract int VersionMajor
        {
            get;
        }
        protected abstract int VersionMinor
        {
            get;
        }
        private void __CloseDB()
        {
            if (null != m_Connection)
            {
                m_Connection.Close();
                m_Connection = null;
            }
        }

        private void __CreateDb(string sourceName, string dstPath)
        {
            // The connection must be closed before File.Create truncates and overwrites the same
            // file.
            __CloseDB();

            Stream userSourceStream = GetSourceStream(sourceName);
            Stream dbStream = File.Create(dstPath);
            StreamHelper.Copy(userSourceStream, dbStream, userSourceStream.Length);
            userSourceStream.Close();
            dbStream.Close();

            // A fresh template gets a new Version row through the Connection property, which
            // reopens the connection on the new file.
            __SetVersion(false);
        }
        private void __Initialize(string dbPath)
        {
            m_DbPath = Path.Combine(dbPath, m_DbFile);
            m_ConnectionString = "Data Source = " + m_DbPath;
            bool newDb = !File.Exists(m_DbPath);
            if (!newDb)
            {
                // An existing file is kept unless its version check asks for a rebuild.
                newDb = __IsOldVersion();
            }
            if (newDb)
            {
                // Without a separate source name, the template has the same name as the target
                // file.
                string source = (string.IsNullOrEmpty(m_DbSourceFile)) ? m_DbFile : m_DbSourceFile;
                __CreateDb(source, m_DbPath);
                if (newDb)
                {
                    OnReplacedWithNewerVersion();
                }
            }
        }
        private bool __IsOldVersion()
        {
            // A stored major below the expected one, or no readable version, means the file is
            // replaced; a stored major above the expected one is left as is.
            if (this.DBVersionMajor < this.VersionMajor ||
                this.DBVersionMinor < 0)
            {
                // force new db
                return true;
            }

            // Same major but older minor, for example stored 3.1 against expected 3.4:
            // UpdateDatabase(1) runs, and only if it returns true is the row rewritten to 3.4.
            if (this.DBVersionMinor < this.VersionMinor)
            {
                if (this.UpdateDatabase(this.DBVersionMinor))
                {
                    __SetVersion(true);
                }
            }
            return false;
        }
        private void __SetVersion(bool update)
        {
            // UPDATE rewrites every existing row; INSERT is used only right after the template was
            // copied.
            string c = (update) ?
                string.Format("UPDATE Version SET Major='{0}', Minor='{1}';", this.VersionMajor, this.VersionMinor) :
                string.Format("INSERT INTO Version (Major,Minor) VALUES('{0}','{1}');", this.VersionMajor, this.VersionMinor);
            SqlCeCommand command = new SqlCeCommand(c, this.Connection);
            command.ExecuteNonQuery();
            // Updates the cache so the version getters do not query the file again.
            m_DBMajorVersion = VersionMajor;
            m_DBMinorVersion = VersionMinor;
        }
        // 
        // members
        //
        string m_RootPath;
        string m_DbFile;
        /// <summary>
        /// Full path of the database file, set by __Initialize.
        /// </summary>
        string m_DbPath;
        string m_DbSourceFile;  // file that is copied from
        SqlCeConnection m_Connection;
        string m_ConnectionString;
        IInitializationData m_IInitializationData;
    }
}
