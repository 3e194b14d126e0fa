// Stands in for OLE DB's OleDbCommand and OleDbDataReader (System.Data.OleDb, which Mono lacks): each call runs the Jet SQL
// on Mono.Data.Sqlite, with Jet's #date# literals and SELECT TOP n taken as SQLite's; integers come back as Jet's Long (Int32).
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }

        public object ExecuteScalar()
        {
            using (SqliteCommand c = Create())
            {
                object value = c.ExecuteScalar();
                return value is long ? (int)(long)value : value;
            }
        }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Create()); }

        SqliteCommand Create()
        {
            string sql = Regex.Replace(CommandText, "#([^#]*)#", "'$1'");
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)", RegexOptions.IgnoreCase);
            if (top.Success) { sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value; }
            return new SqliteCommand(sql, Connection.Sqlite);
        }
    }

    public class OleDbDataReader
    {
        readonly SqliteCommand m_Command;
        readonly SqliteDataReader m_Reader;

        internal OleDbDataReader(SqliteCommand command)
        {
            m_Command = command;
            m_Reader = command.ExecuteReader();
        }

        public bool Read() { return m_Reader.Read(); }
        public object GetValue(int i) { return m_Reader.GetValue(i); }
        public int GetInt32(int i) { return Convert.ToInt32(m_Reader.GetValue(i)); }
        public string GetString(int i) { return (string)m_Reader.GetValue(i); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(m_Reader.GetValue(i), CultureInfo.InvariantCulture); }

        public void Close()
        {
            m_Reader.Close();
            m_Command.Dispose();
        }
    }
}
