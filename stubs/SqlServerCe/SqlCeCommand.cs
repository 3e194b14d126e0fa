// Stands in for SQL Server Compact's SqlCeCommand, its parameter collection and SqlCeDataReader
// (System.Data.SqlServerCe, not served for this platform): each call runs the SQL on Mono.Data.Sqlite.
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        public SqlCeCommand() { }
        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand c = Create()) { return c.ExecuteNonQuery(); }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand c = Create()) { return c.ExecuteScalar(); }
        }

        public SqlCeDataReader ExecuteReader() { return new SqlCeDataReader(Create()); }

        /// <summary>
        /// An empty body here; SQL Server Compact's SqlCeCommand releases the command when
        /// disposed.
        /// </summary>
        public void Dispose() { }

        SqliteCommand Create()
        {
            SqliteCommand c = new SqliteCommand(SqlCeConnection.Translate(CommandText), Connection.Sqlite);
            foreach (KeyValuePair<string, object> p in Parameters) { c.Parameters.AddWithValue(p.Key, p.Value); }
            return c;
        }
    }

    public class SqlCeParameterCollection : List<KeyValuePair<string, object>>
    {
        /// <summary>
        /// This returns nothing, unlike SQL Server Compact's AddWithValue, which returns the
        /// SqlCeParameter it adds.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Add(new KeyValuePair<string, object>(parameterName, value));
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        readonly SqliteCommand m_Command;
        readonly SqliteDataReader m_Reader;

        internal SqlCeDataReader(SqliteCommand command)
        {
            m_Command = command;
            m_Reader = command.ExecuteReader();
        }

        public bool Read() { return m_Reader.Read(); }
        public object GetValue(int i) { return m_Reader.GetValue(i); }
        public int GetInt32(int i) { return Convert.ToInt32(m_Reader.GetValue(i)); }
        public string GetString(int i) { return (string)m_Reader.GetValue(i); }

        public void Close()
        {
            m_Reader.Close();
            m_Command.Dispose();
        }

        public void Dispose() { Close(); }
    }
}
