// Stands in for OLE DB's OleDbConnection (System.Data.OleDb; Mono has no OLE DB, its OleDbConnection throws when made and,
// fatally, when finalized): the connection string's Data Source (009's Jet database PvrEpg.mdb) is opened as an SQLite
// database over Mono.Data.Sqlite; compiled into Epg (009) when not on Windows, in place of System.Data's class.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        readonly string m_Path;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            m_Path = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }

        public ConnectionState State { get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; } }

        // As Jet: a missing database file is not created.
        public void Open()
        {
            Sqlite = new SqliteConnection("Data Source=" + m_Path + ";Version=3;FailIfMissing=True");
            Sqlite.Open();
        }

        public OleDbCommand CreateCommand() { return new OleDbCommand { Connection = this }; }

        public void Close()
        {
            if (Sqlite != null) { Sqlite.Close(); Sqlite = null; }
        }
    }
}
