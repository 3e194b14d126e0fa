// Stands in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe, not served for this platform):
// the same calls over Mono.Data.Sqlite, taking the SQL as SQL CE would. A database file that holds SQL text
// (a template database shipped as its script) is turned into a database by running that script on Open.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        readonly string m_Path;
        internal SqliteConnection Sqlite;

        public SqlCeConnection(string connectionString)
        {
            m_Path = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }

        public void Open()
        {
            if (!File.Exists(m_Path)) { throw new FileNotFoundException("The database file cannot be found.", m_Path); }
            string script = null;
            byte[] head = new byte[16];
            using (FileStream f = File.OpenRead(m_Path))
            {
                if (f.Length > 0 && (f.Read(head, 0, 16) < 16 || Encoding.ASCII.GetString(head) != "SQLite format 3\0"))
                {
                    f.Position = 0;
                    script = new StreamReader(f).ReadToEnd();
                }
            }
            if (script != null) { File.Delete(m_Path); }
            Sqlite = new SqliteConnection("Data Source=" + m_Path + ";Version=3");
            Sqlite.Open();
            if (script != null) { new SqlCeCommand(script, this).ExecuteNonQuery(); }
        }

        public void Close()
        {
            if (Sqlite != null) { Sqlite.Close(); Sqlite = null; }
        }

        public void Dispose() { Close(); }

        // SQL CE's dialect to SQLite's, outside string literals: N'..' literals, IDENTITY keys, @@IDENTITY.
        internal static string Translate(string sql)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sql.Length; )
            {
                int q = sql.IndexOf('\'', i);
                if (q < 0) { q = sql.Length; }
                string code = sql.Substring(i, q - i);
                if (q < sql.Length && Regex.IsMatch(code, @"(?<!\w)N$")) { code = code.Substring(0, code.Length - 1); }
                code = Regex.Replace(code, @"\bint\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s*PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                sb.Append(Regex.Replace(code, "@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase));
                int e = q + 1;
                while (e < sql.Length && !(sql[e] == '\'' && (e + 1 == sql.Length || sql[e + 1] != '\'')))
                {
                    e += (sql[e] == '\'') ? 2 : 1;
                }
                if (q < sql.Length) { sb.Append(sql, q, Math.Min(e + 1, sql.Length) - q); }
                i = e + 1;
            }
            return sb.ToString();
        }
    }
}
