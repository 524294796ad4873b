// Stand-in for SQL Server and for the System.Data.SqlClient members that BulkCopyProgram calls.
// The database named in the connection string is the SQLite file <database>.db in the working
// folder; Microsoft.Data.Sqlite does the real work.
global using SqlCommand = Microsoft.Data.Sqlite.SqliteCommand;
global using SqlDataReader = Microsoft.Data.Sqlite.SqliteDataReader;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(ToSqlite(connectionString)) { }

        static string ToSqlite(string connectionString)
        {
            var server = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new SqliteConnectionStringBuilder
            {
                DataSource = server["database"] + ".db",
                Mode = SqliteOpenMode.ReadWrite,
                Cache = SqliteCacheMode.Shared
            }.ToString();
        }
    }

    public class SqlBulkCopy
    {
        readonly SqlConnection connection;

        /// <summary>
        /// Opens the connection as soon as it is built, whereas the real SqlBulkCopy opens its own
        /// connection only when WriteToServer runs.
        /// </summary>
        public SqlBulkCopy(string connectionString) : this(new SqlConnection(connectionString)) { connection.Open(); }

        public SqlBulkCopy(SqlConnection connection) { this.connection = connection; }

        public string DestinationTableName { get; set; }

        // source column -> destination column
        public Dictionary<string, string> ColumnMappings { get; } = new Dictionary<string, string>();

        public void WriteToServer(IDataReader reader)
        {
            var sources = ColumnMappings.Keys.Select(reader.GetOrdinal).ToList();
            var targets = ColumnMappings.Values.ToList();
            if (ColumnMappings.Count == 0)
            {
                using var table = new SqliteCommand("select * from " + DestinationTableName + " limit 0", connection).ExecuteReader();
                for (int i = 0; i < reader.FieldCount; i++) { sources.Add(i); targets.Add(table.GetName(i)); }
            }
            var insert = new SqliteCommand("insert into " + DestinationTableName + " (" + string.Join(", ", targets)
                + ") values (" + string.Join(", ", targets.Select((t, i) => "$p" + i)) + ")", connection);
            while (reader.Read())
            {
                insert.Parameters.Clear();
                for (int i = 0; i < sources.Count; i++) insert.Parameters.AddWithValue("$p" + i, reader.GetValue(sources[i]));
                // Sends one plain insert per source row, whereas the real class streams all rows
                // to the server as a single bulk load.
                insert.ExecuteNonQuery();
            }
        }
    }
}
