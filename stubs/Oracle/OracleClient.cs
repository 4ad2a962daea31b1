// Stand-in for Oracle ODP.NET unmanaged (Oracle.DataAccess.Client; no package for net48): the
// ADO.NET classes the client uses, derived from System.Data.Common and handing on to PostgreSQL
// through Npgsql. Text commands keep Oracle's :name / :1 binds; a stored procedure is called as a
// PostgreSQL function "select * from name(inputs)" whose OUT columns fill the output parameters,
// and each refcursor it returns is fetched (inside a transaction) into a result set. An anonymous
// PL/SQL block runs as a temporary PL/pgSQL function with its binds as parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>Oracle parameter types; the CLR-named members are reached by Enum.Parse(type.Name) in the callers.</summary>
    public enum OracleDbType
    {
        /// <summary>
        /// Only a subset of ODP.NET's OracleDbType; its other members, such as Long, BFile or
        /// BinaryDouble, are absent in this stub.
        /// </summary>
        Byte, Int16, Int32, Int64, Single, Double, Decimal,
        Date, TimeStamp, Char, NChar, Varchar2, NVarchar2, Clob, NClob, Blob, Raw,
        XmlType, RefCursor
    }

    public sealed class OracleConnection : DbConnection
    {
        private string _connectionString;
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        /// <summary>ODP.NET puts every command of the connection into its open transaction.</summary>
        internal OracleTransaction ActiveTransaction;

        public OracleConnection() { }
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; Inner.ConnectionString = OracleDialect.ToNpgsql(value); }
        }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open() { Inner.Open(); }
        public override void Close() { ActiveTransaction = null; Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        public new OracleTransaction BeginTransaction() { return (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (isolationLevel == IsolationLevel.Unspecified) isolationLevel = IsolationLevel.ReadCommitted;
            ActiveTransaction = new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));
            return ActiveTransaction;
        }
        public new OracleCommand CreateCommand() { return new OracleCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection _conn;
        internal readonly NpgsqlTransaction Inner;

        internal OracleTransaction(OracleConnection conn, NpgsqlTransaction inner) { _conn = conn; Inner = inner; }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return _conn; } }
        public override void Commit() { Inner.Commit(); Done(); }
        public override void Rollback() { Inner.Rollback(); Done(); }
        private void Done() { if (_conn.ActiveTransaction == this) _conn.ActiveTransaction = null; }
    }

    public sealed class OracleParameter : DbParameter
    {
        private OracleDbType _type = OracleDbType.Varchar2;
        private string _name = "", _sourceColumn = "";

        public OracleParameter() { }
        /// <summary>
        /// The OracleDbType stays Varchar2 whatever the value is in this stub, unlike ODP.NET,
        /// which infers the type from the value's CLR type in this constructor.
        /// </summary>
        public OracleParameter(string name, object value) { ParameterName = name; Value = value; }

        public OracleDbType OracleDbType { get { return _type; } set { _type = value; } }
        public override DbType DbType
        {
            get
            {
                switch (_type)
                {
                    case OracleDbType.Byte: return DbType.Byte;
                    case OracleDbType.Int16: return DbType.Int16;
                    case OracleDbType.Int32: return DbType.Int32;
                    case OracleDbType.Int64: return DbType.Int64;
                    case OracleDbType.Single: return DbType.Single;
                    case OracleDbType.Double: return DbType.Double;
                    case OracleDbType.Decimal: return DbType.Decimal;
                    case OracleDbType.Date: case OracleDbType.TimeStamp: return DbType.DateTime;
                    case OracleDbType.Blob: case OracleDbType.Raw: return DbType.Binary;
                    case OracleDbType.RefCursor: return DbType.Object;
                    default: return DbType.String;
                }
            }
            // Setting DbType here keeps only Decimal, Int32, Int64 and DateTime and turns every
            // other DbType into Varchar2, unlike ODP.NET, which maps, for example, DbType.Double
            // to Double, DbType.Int16 to Int16 and DbType.Binary to Raw.
            set { _type = value == DbType.Decimal ? OracleDbType.Decimal : value == DbType.Int32 ? OracleDbType.Int32 : value == DbType.Int64 ? OracleDbType.Int64 : value == DbType.DateTime ? OracleDbType.Date : OracleDbType.Varchar2; }
        }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get { return _name; } set { _name = value ?? ""; } }
        /// <summary>
        /// Size is never read in this stub, so an output string is neither limited nor rejected by
        /// it, unlike ODP.NET, which needs a Size on a Varchar2 output parameter.
        /// </summary>
        public override int Size { get; set; }
        public override string SourceColumn { get { return _sourceColumn; } set { _sourceColumn = value ?? ""; } }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { _type = OracleDbType.Varchar2; }

        internal bool IsInput { get { return Direction == ParameterDirection.Input || Direction == ParameterDirection.InputOutput; } }
        internal bool IsOutput { get { return Direction != ParameterDirection.Input; } }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _items = new List<OracleParameter>();

        public new OracleParameter this[int index] { get { return _items[index]; } set { _items[index] = value; } }
        public new OracleParameter this[string name] { get { return _items[IndexOf(name)]; } set { _items[IndexOf(name)] = value; } }
        public OracleParameter Add(OracleParameter p) { _items.Add(p); return p; }

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        public override int Add(object value) { _items.Add((OracleParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains(value as OracleParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf(value as OracleParameter); }
        public override int IndexOf(string parameterName)
        {
            string n = (parameterName ?? "").TrimStart(':');
            return _items.FindIndex(p => string.Equals(p.ParameterName.TrimStart(':'), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { _items.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { _items.Remove((OracleParameter)value); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    public sealed class OracleCommand : DbCommand
    {
        private OracleConnection _conn;
        private OracleTransaction _tran;
        private readonly OracleParameterCollection _params = new OracleParameterCollection();

        public OracleCommand() { }
        public OracleCommand(string commandText) { CommandText = commandText; }
        public OracleCommand(string commandText, OracleConnection connection) { CommandText = commandText; _conn = connection; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 0;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>True: placeholders match parameters by name; false: :1 is the first parameter, other names go by order.</summary>
        public bool BindByName { get; set; }

        public new OracleConnection Connection { get { return _conn; } set { _conn = value; } }
        protected override DbConnection DbConnection { get { return _conn; } set { _conn = (OracleConnection)value; } }
        public new OracleTransaction Transaction { get { return _tran; } set { _tran = value; } }
        protected override DbTransaction DbTransaction { get { return _tran; } set { _tran = (OracleTransaction)value; } }
        public new OracleParameterCollection Parameters { get { return _params; } }
        protected override DbParameterCollection DbParameterCollection { get { return _params; } }
        public new OracleParameter CreateParameter() { return new OracleParameter(); }
        protected override DbParameter CreateDbParameter() { return CreateParameter(); }
        public override void Prepare() { }
        /// <summary>
        /// Cancel does nothing in this stub, unlike ODP.NET, which asks the server to stop the
        /// command that is running.
        /// </summary>
        public override void Cancel() { }

        public override int ExecuteNonQuery()
        {
            if (CommandType == CommandType.Text && !OracleDialect.IsBlock(CommandText))
                using (NpgsqlCommand cmd = TextCommand()) return cmd.ExecuteNonQuery();
            Run();
            return -1;
        }

        public override object ExecuteScalar()
        {
            List<DataTable> tables = CommandType == CommandType.Text && !OracleDialect.IsBlock(CommandText)
                ? Materialize(TextCommand(), CommandBehavior.Default) : Run();
            foreach (DataTable t in tables)
                if (t.Columns.Count > 0)
                    return t.Rows.Count > 0 ? t.Rows[0][0] : null;
            return null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            bool plain = CommandType == CommandType.Text && !OracleDialect.IsBlock(CommandText);
            // The command builder needs the server's own key and base-table information.
            if (plain && (behavior & (CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)) != 0)
                return TextCommand().ExecuteReader(behavior);
            List<DataTable> tables;
            try
            {
                // Every row of every result set is read into memory before the reader is returned,
                // unlike ODP.NET's OracleDataReader, which fetches rows from the server as the
                // caller reads.
                tables = plain ? Materialize(TextCommand(), CommandBehavior.Default) : Run();
            }
            finally
            {
                // With CommandBehavior.CloseConnection the connection is closed here, before the
                // caller reads anything, unlike ADO.NET providers such as ODP.NET, which close it
                // when the reader is closed.
                if ((behavior & CommandBehavior.CloseConnection) != 0) _conn.Close();
            }
            if (tables.Count == 0) tables.Add(new DataTable());
            return new DataTableReader(tables.ToArray());
        }

        private void CheckOpen()
        {
            if (_conn == null) throw new InvalidOperationException("Connection 未设置");
            if (_conn.State != ConnectionState.Open) throw new InvalidOperationException("连接未打开");
        }

        /// <summary>Maps each distinct placeholder to a parameter: :1 by number, a known name by name, else by order.</summary>
        private OracleParameter Map(string name, List<string> seen)
        {
            int k = seen.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase));
            if (k < 0) { seen.Add(name); k = seen.Count - 1; }
            int byName = _params.IndexOf(name);
            if (BindByName || byName >= 0)
            {
                if (byName < 0) throw new InvalidOperationException("未绑定的参数 :" + name);
                return _params[byName];
            }
            int n;
            if (int.TryParse(name, out n) && n >= 1 && n <= _params.Count) return _params[n - 1];
            if (k < _params.Count) return _params[k];
            throw new InvalidOperationException("未绑定的参数 :" + name);
        }

        private NpgsqlCommand NewNpgsql(string text)
        {
            CheckOpen();
            NpgsqlCommand cmd = new NpgsqlCommand(text, _conn.Inner);
            if (CommandTimeout > 0) cmd.CommandTimeout = CommandTimeout;
            return cmd;
        }

        /// <summary>A plain SQL statement: binds become Npgsql parameters, output parameters are ignored.</summary>
        private NpgsqlCommand TextCommand()
        {
            List<string> seen = new List<string>();
            Dictionary<OracleParameter, string> used = new Dictionary<OracleParameter, string>();
            string text = OracleDialect.Rewrite(OracleDialect.Rowset(OracleDialect.TableCalls(CommandText)), c => OracleDialect.Code(c, false), ph =>
            {
                OracleParameter p = Map(ph.Name, seen);
                string n;
                if (!used.TryGetValue(p, out n)) used[p] = n = "ora" + used.Count;
                return "@" + n;
            });
            NpgsqlCommand cmd = NewNpgsql(text);
            foreach (KeyValuePair<OracleParameter, string> kv in used)
            {
                NpgsqlParameter np = new NpgsqlParameter { ParameterName = kv.Value };
                OracleDialect.Bind(np, kv.Key.Value);
                cmd.Parameters.Add(np);
            }
            return cmd;
        }

        /// <summary>Runs a stored procedure or PL/SQL block, fills the output parameters and returns the cursor rows.</summary>
        private List<DataTable> Run()
        {
            CheckOpen();
            // Refcursors live only inside a transaction; without the caller's one a short one is used.
            NpgsqlTransaction own = _conn.ActiveTransaction == null ? _conn.Inner.BeginTransaction() : null;
            string temp = null;
            try
            {
                List<OracleParameter> outs;
                NpgsqlCommand call = CommandType == CommandType.StoredProcedure ? ProcedureCall(out outs) : BlockCall(out outs, out temp);
                List<DataTable> result;
                using (call) result = Materialize(call, CommandBehavior.Default);
                List<DataTable> tables = new List<DataTable>();
                DataTable row = result.Count > 0 ? result[0] : new DataTable();
                bool hasCursor = false;
                for (int i = 0; i < outs.Count; i++)
                {
                    OracleParameter p = outs[i];
                    int col = row.Columns.IndexOf(p.ParameterName.TrimStart(':'));
                    if (col < 0 && temp == null && i < row.Columns.Count) col = i;
                    if (temp != null) col = i; // block OUT columns are named b0, b1 ... in order
                    object v = col >= 0 && col < row.Columns.Count && row.Rows.Count > 0 ? row.Rows[0][col] : DBNull.Value;
                    if (p.OracleDbType == OracleDbType.RefCursor && row.Rows.Count > 0 && col >= 0 && col < row.Columns.Count
                        && "refcursor".Equals(row.Columns[col].ExtendedProperties["pgtype"]))
                    {
                        hasCursor = true;
                        if (v is string)
                            using (NpgsqlCommand fetch = NewNpgsql("FETCH ALL FROM \"" + ((string)v).Replace("\"", "\"\"") + "\""))
                                tables.AddRange(Materialize(fetch, CommandBehavior.Default));
                        // A refcursor output parameter ends as DBNull in this stub, with its rows
                        // returned as result sets of the reader, unlike ODP.NET, which sets the
                        // parameter's Value to an OracleRefCursor.
                        p.Value = DBNull.Value;
                    }
                    else
                        p.Value = v;
                }
                // A set-returning function without refcursor outputs gives its rows directly.
                if (!hasCursor && row.Columns.Count > 0 && !"void".Equals(row.Columns[0].ExtendedProperties["pgtype"]))
                    tables.Add(row);
                if (temp != null)
                    using (NpgsqlCommand drop = NewNpgsql("DROP FUNCTION IF EXISTS " + temp)) drop.ExecuteNonQuery();
                if (own != null) own.Commit();
                return tables;
            }
            catch
            {
                if (own != null) own.Rollback();
                throw;
            }
        }

        /// <summary>select * from name(@in0, @in1 ...) with the input parameters in order.</summary>
        private NpgsqlCommand ProcedureCall(out List<OracleParameter> outs)
        {
            outs = new List<OracleParameter>();
            StringBuilder args = new StringBuilder();
            List<NpgsqlParameter> nps = new List<NpgsqlParameter>();
            foreach (OracleParameter p in _params)
            {
                if (p.Direction == ParameterDirection.ReturnValue || p.IsOutput) outs.Add(p);
                if (!p.IsInput) continue;
                NpgsqlParameter np = new NpgsqlParameter { ParameterName = "in" + nps.Count };
                OracleDialect.Bind(np, p.Value);
                if (args.Length > 0) args.Append(", ");
                args.Append('@').Append(np.ParameterName);
                nps.Add(np);
            }
            NpgsqlCommand cmd = NewNpgsql("select * from " + CommandText.Trim() + "(" + args + ")");
            cmd.Parameters.AddRange(nps.ToArray());
            return cmd;
        }

        /// <summary>The block becomes pg_temp.ora_block_x(IN/OUT b0, b1 ...) and is called once.</summary>
        private NpgsqlCommand BlockCall(out List<OracleParameter> outs, out string temp)
        {
            List<string> seen = new List<string>();
            List<OracleParameter> bound = new List<OracleParameter>();
            string body = OracleDialect.Rewrite(OracleDialect.Rowset(CommandText.Trim().TrimEnd('/').Trim()), c => OracleDialect.Code(c, true), ph =>
            {
                OracleParameter p = Map(ph.Name, seen);
                int k = bound.IndexOf(p);
                if (k < 0) { bound.Add(p); k = bound.Count - 1; }
                return "b" + k;
            });
            List<string> outNames = new List<string>();
            for (int k = 0; k < bound.Count; k++) if (bound[k].IsOutput) outNames.Add("b" + k);
            body = OracleDialect.Block(body, outNames);
            temp = "pg_temp.ora_block_" + Guid.NewGuid().ToString("N");
            outs = new List<OracleParameter>();
            StringBuilder sig = new StringBuilder(), args = new StringBuilder();
            List<NpgsqlParameter> nps = new List<NpgsqlParameter>();
            for (int k = 0; k < bound.Count; k++)
            {
                OracleParameter p = bound[k];
                string type = p.OracleDbType == OracleDbType.RefCursor ? "refcursor" : p.IsInput ? OracleDialect.PgType(p.Value) : "text";
                if (sig.Length > 0) sig.Append(", ");
                sig.AppendFormat("{0} b{1} {2}", p.Direction == ParameterDirection.InputOutput ? "INOUT" : p.IsOutput ? "OUT" : "IN", k, type);
                if (p.IsOutput) outs.Add(p);
                if (!p.IsInput) continue;
                NpgsqlParameter np = new NpgsqlParameter { ParameterName = "in" + nps.Count };
                OracleDialect.Bind(np, p.Value);
                if (args.Length > 0) args.Append(", ");
                args.Append('@').Append(np.ParameterName);
                nps.Add(np);
            }
            string returns = outs.Count == 0 ? " RETURNS void" : "";
            // In Oracle's SQL a column name wins over a PL/SQL variable of the same name (e.g. a FOR
            // loop's record, which Oracle scopes to its loop, and a later subquery's alias).
            using (NpgsqlCommand create = NewNpgsql(string.Format("CREATE FUNCTION {0}({1}){2} AS $ora_block$\n#variable_conflict use_column\n{3}\n$ora_block$ LANGUAGE plpgsql", temp, sig, returns, body)))
                create.ExecuteNonQuery();
            NpgsqlCommand cmd = NewNpgsql("select * from " + temp + "(" + args + ")");
            cmd.Parameters.AddRange(nps.ToArray());
            return cmd;
        }

        /// <summary>Reads every result set into a DataTable; names get Oracle's upper case, the server type is kept in ExtendedProperties["pgtype"].</summary>
        private static List<DataTable> Materialize(NpgsqlCommand cmd, CommandBehavior behavior)
        {
            List<DataTable> tables = new List<DataTable>();
            using (cmd)
            using (NpgsqlDataReader rd = cmd.ExecuteReader(behavior))
            {
                do
                {
                    DataTable t = new DataTable();
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        string name = OracleDialect.ColumnName(rd.GetName(i));
                        string unique = name;
                        for (int n = 1; t.Columns.Contains(unique); n++) unique = name + n;
                        Type type = rd.GetFieldType(i);
                        if (type == null || type == typeof(DBNull)) type = typeof(object); // void result
                        DataColumn col = t.Columns.Add(unique, type);
                        col.ExtendedProperties["pgtype"] = rd.GetDataTypeName(i);
                    }
                    object[] values = new object[rd.FieldCount];
                    while (rd.Read())
                    {
                        rd.GetValues(values);
                        t.Rows.Add(values);
                    }
                    if (rd.FieldCount > 0) tables.Add(t);
                } while (rd.NextResult());
            }
            return tables;
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }
        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
        {
            SelectCommand = new OracleCommand(selectCommandText, selectConnection);
        }

        /// <summary>Raised before each row is sent by Update; OracleCommandBuilder listens to it.</summary>
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            EventHandler<RowUpdatingEventArgs> h = RowUpdating;
            if (h != null) h(this, value);
        }
    }

    public sealed class OracleCommandBuilder : DbCommandBuilder
    {
        public OracleCommandBuilder() { }
        public OracleCommandBuilder(OracleDataAdapter adapter) { DataAdapter = adapter; }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, System.Data.StatementType statementType, bool whereClause)
        {
            // Values are sent as untyped text (see OracleDialect.Bind), so no type is copied.
        }
        protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return ":p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            OracleDataAdapter a = (OracleDataAdapter)adapter;
            if (adapter == DataAdapter) a.RowUpdating -= OnRowUpdating;
            else a.RowUpdating += OnRowUpdating;
        }
        private void OnRowUpdating(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
    }
}
