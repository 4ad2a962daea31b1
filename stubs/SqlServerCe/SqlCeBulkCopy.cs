// Stand-in for ErikEJ's SqlCeBulkCopy (ErikEJ.SqlCe, bulk insert into SQL Server Compact; no
// package for this target): copies the rows of an IDataReader into a table of the SQLite file that
// stands in for the .sdf. Source fields are matched to destination columns by ordinal, in one
// transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using Mono.Data.Sqlite;

namespace ErikEJ.SqlCe
{
    [Flags]
    public enum SqlCeBulkCopyOptions
    {
        Default = 0
    }

    public sealed class SqlCeBulkCopy : IDisposable
    {
        private readonly SqliteConnection _conn;
        private readonly SqlCeBulkCopyOptions _options;

        public SqlCeBulkCopy(string connectionString, SqlCeBulkCopyOptions copyOptions)
        {
            _conn = new SqliteConnection(SqlCeDialect.SqliteConnectionString(connectionString, true));
            // The options are stored but never read, and the enum here defines only Default.
            _options = copyOptions;
        }

        public string DestinationTableName { get; set; }

        public void WriteToServer(IDataReader reader)
        {
            if (string.IsNullOrEmpty(DestinationTableName))
                throw new InvalidOperationException("未指定目标表 DestinationTableName");
            if (_conn.State != ConnectionState.Open) _conn.Open();
            // Source field i always goes to the table's i-th column, because this stub offers no
            // ColumnMappings as ErikEJ's SqlCeBulkCopy does.
            List<string> cols = DestinationColumns();
            int n = reader.FieldCount;
            if (n > cols.Count)
                throw new InvalidOperationException(string.Format("源数据有 {0} 列，目标表 {1} 只有 {2} 列", n, DestinationTableName, cols.Count));
            StringBuilder names = new StringBuilder(), marks = new StringBuilder();
            for (int i = 0; i < n; i++)
            {
                if (i > 0) { names.Append(','); marks.Append(','); }
                names.Append('[').Append(cols[i]).Append(']');
                marks.Append("@p").Append(i);
            }
            using (SqliteTransaction tran = _conn.BeginTransaction())
            using (SqliteCommand cmd = _conn.CreateCommand())
            {
                cmd.Transaction = tran;
                cmd.CommandText = string.Format("insert into [{0}] ({1}) values ({2})", DestinationTableName, names, marks);
                for (int i = 0; i < n; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i));
                while (reader.Read())
                {
                    for (int i = 0; i < n; i++) cmd.Parameters[i].Value = reader.GetValue(i);
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
        }

        private List<string> DestinationColumns()
        {
            List<string> cols = new List<string>();
            using (SqliteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info([" + DestinationTableName + "])";
                using (IDataReader rd = cmd.ExecuteReader())
                    while (rd.Read()) cols.Add(rd["name"].ToString());
            }
            if (cols.Count == 0)
                throw new InvalidOperationException("目标表不存在: " + DestinationTableName);
            return cols;
        }

        public void Dispose() { _conn.Dispose(); }
    }
}
