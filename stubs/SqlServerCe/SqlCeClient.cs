// Stand-in for SQL Server Compact 3.5/4.0 (System.Data.SqlServerCe; no package): the ADO.NET
// classes the client uses, derived from System.Data.Common and handing on to a SQLite file through
// Mono.Data.Sqlite. The .sdf path of the connection string becomes the SQLite file; the command
// text is rewritten by SqlCeDialect just before it runs.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public SqlCeConnection() { }
        public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                Inner.ConnectionString = string.IsNullOrEmpty(value) ? "" : SqlCeDialect.SqliteConnectionString(value, true);
            }
        }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return SqlCeDialect.DataSource(_connectionString); } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            string path = DataSource;
            // A missing file raises InvalidOperationException in this stub, while SQL Server
            // Compact raises SqlCeException.
            if (!File.Exists(path))
                throw new InvalidOperationException("数据库文件不存在: " + path);
            Inner.Open();
        }
        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        public new SqlCeTransaction BeginTransaction() { return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, isolationLevel == IsolationLevel.Unspecified ? Inner.BeginTransaction() : Inner.BeginTransaction(isolationLevel));
        }
        public new SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _conn;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection conn, SqliteTransaction inner) { _conn = conn; Inner = inner; }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return _conn; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _conn;
        private SqlCeTransaction _tran;

        public SqlCeCommand() { }
        public SqlCeCommand(string commandText) { CommandText = commandText; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) { CommandText = commandText; Connection = connection; }

        /// <summary>The SQL CE text as given; it is rewritten for SQLite when the command runs.</summary>
        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        public new SqlCeConnection Connection
        {
            get { return _conn; }
            set { _conn = value; _inner.Connection = value == null ? null : value.Inner; }
        }
        protected override DbConnection DbConnection
        {
            get { return _conn; }
            set { Connection = (SqlCeConnection)value; }
        }
        public new SqlCeTransaction Transaction
        {
            get { return _tran; }
            set { _tran = value; _inner.Transaction = value == null ? null : value.Inner; }
        }
        protected override DbTransaction DbTransaction
        {
            get { return _tran; }
            set { Transaction = (SqlCeTransaction)value; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }

        private void Prepare4Run() { _inner.CommandText = SqlCeDialect.ToSqlite(CommandText); }

        public override int ExecuteNonQuery() { Prepare4Run(); return _inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Prepare4Run(); return _inner.ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { Prepare4Run(); return _inner.ExecuteReader(behavior); }
        /// <summary>
        /// Prepare does nothing in this stub. The text is rewritten and handed to SQLite only when
        /// an Execute method runs.
        /// </summary>
        public override void Prepare() { }
        public override void Cancel() { _inner.Cancel(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }
        public SqlCeDataAdapter(SqlCeCommand selectCommand) { SelectCommand = selectCommand; }
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, selectConnection);
        }

        /// <summary>Raised before each row is sent by Update; SqlCeCommandBuilder listens to it.</summary>
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            EventHandler<RowUpdatingEventArgs> h = RowUpdating;
            if (h != null) h(this, value);
        }
    }

    public sealed class SqlCeCommandBuilder : DbCommandBuilder
    {
        public SqlCeCommandBuilder() { QuotePrefix = "["; QuoteSuffix = "]"; }
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter) : this() { DataAdapter = adapter; }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
            // SQLite binds by the value's own type, so nothing is copied from the schema row.
        }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            SqlCeDataAdapter a = (SqlCeDataAdapter)adapter;
            if (adapter == DataAdapter) a.RowUpdating -= OnRowUpdating;
            else a.RowUpdating += OnRowUpdating;
        }
        private void OnRowUpdating(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
    }

    /// <summary>Creates the database file named by the connection string.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }
        public SqlCeEngine(string localConnectionString) { LocalConnectionString = localConnectionString; }

        public string LocalConnectionString { get; set; }

        public void CreateDatabase()
        {
            string path = SqlCeDialect.DataSource(LocalConnectionString);
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("连接字符串缺少 Data Source: " + LocalConnectionString);
            // An existing file raises InvalidOperationException here, where SQL Server Compact
            // raises SqlCeException.
            if (File.Exists(path))
                throw new InvalidOperationException("数据库文件已存在: " + path);
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // Only the Data Source is read from the connection string, and the file created is an
            // empty SQLite database rather than an .sdf.
            SqliteConnection.CreateFile(path);
        }

        public void Dispose() { }
    }
}
