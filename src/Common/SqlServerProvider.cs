/*
 * Runs SQL Server stored procedures and text commands for the IDataProvider interface and returns
 * their results as strings, row counts, readers, DataSets, tables or single rows. Most public
 * overloads that take a name or SQL string first pass through BuildCommand, which names the
 * arguments @p1, @p2 and so on and gives each a SQL type. They then reach an overload that takes a
 * SqlCommand and attaches a new connection built from the shared static connection string. The
 * scalar, non-query, batch and ExecuteTrans paths run inside a transaction that is committed on
 * success and rolled back on failure, while the plain DataSet fills run without one. Changed rows
 * of a DataSet passed to BindData are written back by ExecSaveSQL.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using Normetro.Frame.Common;

namespace Normetro.Frame.Common
{
    public class SqlServerProvider : IDataProvider
    {
        protected SqlConnection conn;
        /// <summary>
        /// This field is static, so every instance shares one connection string. The string
        /// constructor overwrites it for all instances, and otherwise it is filled once from the
        /// Conn app setting on first use.
        /// </summary>
        private static string connString;
        /// <summary>
        /// This cache is also static and is filled on the first read of ConnUser.
        /// </summary>
        private static string connUser;

        public SqlServerProvider() { }
        public SqlServerProvider(string conn) { connString = ConnSplit(conn); }

        /// <summary>
        /// These HTTP-related members do nothing in this provider: the getters return null or 0 and
        /// the setters discard the value.
        /// </summary>
        public string POSTURL { get { return null; } set { } }
        public string POSTURLServer { get { return null; } set { } }
        public string POSTURLHost { get { return null; } set { } }
        public string TOKEN { get { return null; } set { } }
        public int TimeOut { get { return (0); } set { } }

        public void SetPostUrl(string url) { }

        public string ConnectionString
        {
            get
            {
                // The setting is read only while no string is cached, so a later change to Conn
                // has no effect once a value is stored.
                if (connString == null)
                    connString = ConnSplit(ConfigurationManager.AppSettings["Conn"]);
                return connString;
            }
        }

        /// <summary>
        /// The value is a comma list. Four parts "h,db,u,p" become
        /// Server=h;DataBase=db;UID=u;PWD=p. Five parts "h,1433,db,u,p" keep the port with the
        /// host, as Server=h,1433. Any other count is sent to the five-slot format.
        /// </summary>
        private string ConnSplit(string conn)
        {
            var x = conn.Split(',');
            if (x.Length == 4)
                return string.Format("Server={0};DataBase={1};UID={2};PWD={3}", x);
            else
                return string.Format("Server={0},{1};DataBase={2};UID={3};PWD={4}", x);
        }

        public string ConnUser
        {
            get
            {
                // This always reads the Conn app setting, even when the string constructor
                // supplied the connection. Four parts "h,db,u,p" give "u/p@h/db", and five parts
                // "h,1433,db,u,p" give "u/p@h:1433/db".
                if (connUser == null)
                {
                    var x = ConfigurationManager.AppSettings["Conn"].Split(',');
                    if (x.Length == 4)
                        connUser = string.Format("{2}/{3}@{0}/{1}", x);
                    else
                        connUser = string.Format("{3}/{4}@{0}:{1}/{2}", x);
                }
                return connUser;
            }
        }

        /// <summary>
        /// Each read creates a new connection that is not yet open, so whoever uses it is
        /// responsible for opening and closing it.
        /// </summary>
        protected SqlConnection NewConnect { get { return new SqlConnection(ConnectionString); } }
        /// <summary>
        /// Unlike BuildCommand, this sets no CommandTimeout, so the SqlCommand default applies.
        /// </summary>
        protected SqlCommand NewCommand(string proc) { return new SqlCommand(proc) { CommandType = CommandType.StoredProcedure }; }
        protected SqlDataAdapter NewAdapter(string sql) { return new SqlDataAdapter(sql, NewConnect); }
        protected SqlDataAdapter NewAdapter(SqlCommand cmd)
        {
            // An existing connection is kept. ExecuteTrans depends on this, because its
            // transaction only applies if the adapter uses the connection it opened.
            if (cmd.Connection == null) cmd.Connection = NewConnect;
            return new SqlDataAdapter(cmd);
        }
        /// <summary>
        /// Creating a SqlCommandBuilder registers it with the adapter, so Update can use its
        /// generated INSERT, UPDATE and DELETE commands. RefreshSchema makes the builder read the
        /// schema from the adapter's select command again.
        /// </summary>
        protected bool NewBuilder(SqlDataAdapter dap) { var x = new SqlCommandBuilder(dap); x.RefreshSchema(); return true; }

        #region Execute
        public string ExecuteScalar(string proc, params object[] args) { return ExecuteScalar(BuildCommand(proc, -1, args)); }

        public string ExecuteScalarStr(string sql, params object[] args) { return ExecuteScalar(BuildCommandStr(sql, 0, args)); }
        public string ExecuteScalarSql(string sql, params object[] args) { return ExecuteScalar(BuildCommandStr(sql, -1, args)); }
        /// <summary>
        /// The command's Connection and Transaction are replaced with a fresh connection and
        /// transaction, so any connection the caller had set on it is ignored.
        /// </summary>
        public string ExecuteScalar(SqlCommand cmd)
        {
            var conn = NewConnect;
            SqlTransaction trans = null;
            try
            {
                conn.Open();
                trans = conn.BeginTransaction();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                var rst = cmd.ExecuteScalar();
                trans.Commit();
                // The raw result is converted through Func.ConvertStr after the commit. A result
                // of the literal text "null" is returned as an empty string.
                rst = Func.ConvertStr(rst);
                if ("null".Equals(rst)) return "";
                return rst.ToString();
            }
            catch (Exception ex)
            {
                // trans is still null if Open or BeginTransaction failed, so there is nothing to
                // roll back in that case.
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
                return null;
            }
            finally { if (conn.State != ConnectionState.Closed) conn.Close(); }
        }

        public int ExecuteNonQuery(string proc, params object[] args) { return ExecuteNonQuery(BuildCommand(proc, 0, args)); }
        public int ExecuteNonQueryStr(string sql, params object[] args) { return ExecuteNonQuery(BuildCommandStr(sql, 0, args)); }
        /// <summary>
        /// This returns the affected-row count reported by SqlCommand.ExecuteNonQuery. If
        /// Func.ThrowExp returns, the method returns 0.
        /// </summary>
        public int ExecuteNonQuery(SqlCommand cmd)
        {
            var conn = NewConnect;
            SqlTransaction trans = null;
            try
            {
                conn.Open();
                trans = conn.BeginTransaction();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                int i = cmd.ExecuteNonQuery();
                if (trans != null) trans.Commit();
                return i;
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
                return 0;
            }
            finally { if (conn.State != ConnectionState.Closed) conn.Close(); }
        }

        public IDataReader ExecuteReader(string proc, params object[] args) { return ExecuteReader(BuildCommand(proc, 0, args)); }
        public IDataReader ExecuteReaderStr(string sql, params object[] args) { return ExecuteReader(BuildCommandStr(sql, 0, args)); }
        public IDataReader ExecuteReader(SqlCommand cmd)
        {
            var conn = NewConnect;
            try
            {
                cmd.Connection = conn;
                conn.Open();
                // The connection stays open after this method returns.
                // CommandBehavior.CloseConnection makes closing the reader close the connection
                // too, so the caller must close or dispose the reader.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Closed) conn.Close();
                Func.ThrowExp(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Every command in the list runs on one connection and one transaction. If any command
        /// fails, the commands already run are rolled back with it. Each command's Connection and
        /// Transaction are overwritten.
        /// </summary>
        public void ExecuteScalars(List<SqlCommand> cmds)
        {
            var conn = NewConnect;
            SqlTransaction trans = null;
            try
            {
                conn.Open();
                trans = conn.BeginTransaction();
                foreach (var cmd in cmds)
                {
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                }
                if (trans != null) trans.Commit();
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
            }
            finally { if (conn.State != ConnectionState.Closed) conn.Close(); }
        }

        public DataSet ExecuteDataSet(string proc, params object[] args) { return ExecuteDataSetMT(proc, 1, args); }
        public DataSet ExecuteDataSetMT(string proc, int rsts, params object[] args) { return ExecuteDataSet(BuildCommand(proc, rsts, args)); }
        public DataSet ExecuteDataSetSql(string sql, params object[] args) { return ExecuteDataSetSqlMT(sql, 1, args); }
        public DataSet ExecuteDataSetSqlMT(string sql, int rsts, params object[] args) { return ExecuteDataSet(BuildCommandStr(sql, rsts, args)); }
        public virtual DataSet ExecuteDataSet(SqlCommand cmd)
        {
            try
            {
                var ds = new DataSet();
                // No connection is opened here. SqlDataAdapter.Fill opens the connection itself
                // when it is closed and closes it again afterwards.
                NewAdapter(cmd).Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                Func.ThrowExp(ex.Message);
                return null;
            }
        }

        public DataSet ExecuteTransSql(string sql, params object[] args) { return ExecuteTransSqlMT(sql, 1, args); }
        public DataSet ExecuteTransSqlMT(string sql, int rsts, params object[] args) { return ExecuteTrans(BuildCommandStr(sql, rsts, args)); }
        public DataSet ExecuteTrans(string proc, params object[] args) { return ExecuteTransMT(proc, 1, args); }
        public DataSet ExecuteTransMT(string proc, int rsts, params object[] args) { return ExecuteTrans(BuildCommand(proc, rsts, args)); }
        public virtual DataSet ExecuteTrans(SqlCommand cmd)
        {
            var conn = NewConnect;
            SqlTransaction trans = null;
            try
            {
                conn.Open();
                trans = conn.BeginTransaction();
                // The connection must be set on the command before NewAdapter is called. Otherwise
                // NewAdapter would attach a separate connection outside the transaction.
                cmd.Connection = conn;
                cmd.Transaction = trans;
                var ds = new DataSet();
                // Fill uses the connection that is already open and leaves it open, so the commit
                // after it covers everything the command did.
                NewAdapter(cmd).Fill(ds);
                trans.Commit();
                return ds;
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
                return null;
            }
            finally { if (conn.State != ConnectionState.Closed) conn.Close(); }
        }

        public DataSet ExecuteDataSetStr(string sql, params object[] args) { return ExecuteDataSet(BuildCommandStr(sql, 0, args)); }
        public DataSet ExecuteDataSetStrMT(string sql) { return ExecuteDataSetStrMT(BuildCommandStr(sql, 0, null)); }
        /// <summary>
        /// Text that contains ';' is split and each non-blank piece is run separately through the
        /// same command object. After the call, cmd.CommandText holds the last piece.
        /// </summary>
        public DataSet ExecuteDataSetStrMT(SqlCommand cmd)
        {
            try
            {
                var ds = new DataSet();
                if (cmd.CommandText.Contains(";"))
                {
                    var sqls = cmd.CommandText.Split(';');
                    int i = 1;
                    foreach (var sql in sqls)
                        if (sql.Trim().Length > 0)
                        {
                            cmd.CommandText = sql;
                            var _ds = new DataSet();
                            NewAdapter(cmd).Fill(_ds);
                            if (_ds.Tables.Count > 0)
                            {
                                // Only pieces that return a table advance the counter. For "select
                                // 1; update t set x=1; select 2", the two selects become Table1
                                // and Table2 and the update adds nothing. The distinct names stop
                                // Merge from combining their rows into one table.
                                _ds.Tables[0].TableName = "Table" + i++;
                                ds.Merge(_ds);
                            }
                        }
                }
                else
                {
                    NewAdapter(cmd).Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Func.ThrowExp(ex.Message);
                return null;
            }
        }
        #endregion

        #region BuildCommand
        public SqlCommand BuildCommandStr(string sql, params object[] args) { return BuildCommandStr(sql, 0, args); }
        public SqlCommand BuildCommandStr(string sql, int rsts, params object[] args) { return BuildCommand(sql, rsts, CommandType.Text, args); }
        public SqlCommand BuildCommand(string sql, params object[] args) { return BuildCommand(sql, 0, CommandType.StoredProcedure, args); }
        public SqlCommand BuildCommand(string sql, int rsts, params object[] args) { return BuildCommand(sql, rsts, CommandType.StoredProcedure, args); }
        /// <summary>
        /// This produces a command that has no connection yet. The Execute overloads attach the
        /// connection and any transaction later.
        /// </summary>
        public SqlCommand BuildCommand(string sql, int rsts, CommandType type, params object[] args)
        {
            var cmd = new SqlCommand(sql);
            // CommandTimeout is measured in seconds, so each built command may run for up to three
            // minutes.
            cmd.CommandTimeout = 180;
            cmd.CommandType = type;

            if (args != null)
            {
                int i = 1;
                foreach (var arg in args)
                {
                    var param = cmd.CreateParameter();
                    cmd.Parameters.Add(param);
                    // Parameters are named by position, @p1, @p2 and so on, and the same name is
                    // used as the source column. Stored procedures and SQL text must therefore
                    // refer to their arguments as @p1, @p2.
                    param.ParameterName = param.SourceColumn = "@p" + i++;
                    param.Value = arg;
                    // NVarChar is the fallback type. A null argument matches none of the checks
                    // below, so it keeps this type.
                    param.SqlDbType = SqlDbType.NVarChar; //string类型

                    // A bool is sent as Bit with the value 1 or 0.
                    if (arg is bool)
                    { param.SqlDbType = SqlDbType.Bit; param.Value = (bool)arg ? 1 : 0; }
                    else if (arg is string)
                    { if (arg != null && arg.ToString().Length > 8000) param.Size = -1; }
                    else if (arg is DateTime)
                    { param.SqlDbType = SqlDbType.DateTime; }
                    else if (arg is int)
                    { param.SqlDbType = SqlDbType.Int; }
                    else if (arg is Int64)
                    { param.SqlDbType = SqlDbType.BigInt; }
                    else if (arg is double)
                    { param.SqlDbType = SqlDbType.Float; }
                    else if (arg is short)
                    { param.SqlDbType = SqlDbType.SmallInt; }
                    else if (arg is byte)
                    { param.SqlDbType = SqlDbType.TinyInt; }
                    else if (arg is Guid)
                    { param.SqlDbType = SqlDbType.UniqueIdentifier; }
                    else if (arg is byte[])
                    { param.SqlDbType = SqlDbType.VarBinary; if (((byte[])arg).Length > 8000) param.Size = -1; }
                    else if (arg != null)
                        param.SqlDbType = (SqlDbType)Enum.Parse(typeof(SqlDbType), arg.GetType().Name);
                }
            }

            OutputExecSQL(cmd);

            return cmd;
        }

        /// <summary>
        /// This writes a runnable script of each built command through Func.WriteSQL. Any exception
        /// during logging is caught and ignored, so logging never stops a command from being
        /// returned.
        /// </summary>
        private void OutputExecSQL(SqlCommand cmd)
        {
            try
            {
                // Logging happens only when the CmdSql app setting is exactly "1".
                if (ConfigurationManager.AppSettings["CmdSql"] != "1") return;
                var sb = new System.Text.StringBuilder();

                if (cmd != null)
                {
                    // CheckToken and any stored procedure whose name starts with SYS, in any
                    // letter case, are not logged.
                    if (cmd.CommandType == CommandType.StoredProcedure)
                        if (cmd.CommandText == "CheckToken" || cmd.CommandText.ToUpper().StartsWith("SYS")) return;

                    string cmdText = cmd.CommandText;
                    sb.AppendFormat("--{0}\r\n", Const.NOW);
                    sb.Append("\r\n");
                    if (cmd.CommandType == CommandType.StoredProcedure)
                    {
                        sb.Append(cmdText);
                    }
                    else
                    {
                        //sql语句,用变量声明替换参数
                        foreach (IDataParameter param in cmd.Parameters)
                            sb.AppendFormat("\r\nDECLARE {0} nvarchar(max)", param.ParameterName);
                        // Every parameter is declared as nvarchar(max) and assigned as quoted
                        // text, with single quotes doubled so the script parses. A value of O'Neil
                        // is written as 'O''Neil'.
                        foreach (IDataParameter param in cmd.Parameters)
                            sb.AppendFormat("\r\nSET {0} = '{1}'", param.ParameterName, param.Value.ToString().Replace("'", "''"));

                        sb.Append("\r\n");
                        sb.Append(cmdText);
                    }
                    sb.AppendFormat("\r\n\r\n--{0}\r\n", Const.NOW);
                    sb.Append("\r\n" + new string('-', 88) + "\r\n\r\n");
                }
                else sb.AppendFormat("\r\n--{0}\r\n" + Const.NOW);
                Func.WriteSQL(sb.ToString());
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region method
        /// <summary>
        /// This runs "Select 1" as text. A failed connection goes through the same error path as
        /// any other scalar call.
        /// </summary>
        public void TestConn()
        {
            ExecuteScalarStr("Select 1");
        }

        /// <summary>
        /// This returns the first row of the first result table, or null when the procedure returns
        /// no table or no rows.
        /// </summary>
        public System.Data.DataRow ExecuteDataRow(string proc, params object[] args)
        {
            var ds = ExecuteDataSet(proc, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }

        public System.Data.DataRow ExecuteDataRowStr(string sql, params object[] args)
        {
            var ds = ExecuteDataSetStr(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
        public DataRow ExecuteDataRowSql(string sql, params object[] args)
        {
            var ds = ExecuteDataSetSql(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }

        /// <summary>
        /// The HTTP methods return null in this SQL Server provider.
        /// </summary>
        public Normetro.Frame.Common.JsonOut PostHttp(string type, string query, params object[] args)
        {
            return null;
        }
        public Normetro.Frame.Common.JsonOut PostHttp(string type, int timeout, string query, params object[] args)
        {
            return null;
        }
        public Normetro.Frame.Common.JsonOut PostHttpMT(string type, string query, int rsts, params object[] args)
        {
            return null;
        }

        /// <summary>
        /// GetTimeStamp and GetDate both read the database server's clock, not the local one, from
        /// column 0 of the single-row result.
        /// </summary>
        public DateTime GetTimeStamp()
        {
            return (DateTime)ExecuteDataRowStr("select getdate()")[0];
        }

        public DateTime GetDate()
        {
            return (DateTime)ExecuteDataRowStr("select getdate()")[0];
        }


        #region 数据集保存与过程
        /// <summary>
        /// The DataSet held here stays bound to this instance until BindData is called again.
        /// BindData must be called before ExecSaveSQL has anything to save.
        /// </summary>
        private DataSet _bindData;

        /// <summary>
        /// 绑定待保存的数据集，ExecSaveSQL 把其中的改动写回数据库
        /// </summary>
        public void BindData(DataSet ds)
        {
            _bindData = ds;
        }

        /// <summary>
        /// 按表名（DataTable.TableName）用数据适配器把绑定数据集的改动写回数据库
        /// </summary>
        public void ExecSaveSQL()
        {
            // If nothing is bound or nothing has changed, the method returns without opening a
            // connection.
            if (_bindData == null || _bindData.GetChanges() == null) return;
            foreach (DataTable t in _bindData.Tables)
            {
                if (t.GetChanges() == null) continue;
                // The table name is used as the database table name. The where 1=0 clause returns
                // no rows, only the column schema that the command builder needs.
                SqlDataAdapter dap = NewAdapter("select * from " + t.TableName + " where 1=0");
                // SqlCommandBuilder can only generate update and delete commands when the selected
                // table has a primary key or unique column.
                NewBuilder(dap);
                try
                {
                    // Each table is saved through its own adapter and connection, with no shared
                    // transaction. Tables saved before a failure therefore stay saved.
                    dap.Update(t);
                }
                catch (Exception e)
                {
                    Func.ThrowExp(e.Message);
                }
            }
        }

        /// <summary>
        /// 执行过程，出错时错误信息放入 msg 而不抛出；成功时 msg 为空
        /// </summary>
        public void Execute(string proc, object[] args, ref string msg)
        {
            try
            {
                // Arguments pass through Func.ToDbArgs before being bound as @p1, @p2 and so on.
                // msg is cleared only after the procedure succeeds.
                ExecuteNonQuery(proc, Func.ToDbArgs(args));
                msg = "";
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
        }
        #endregion

        public string GetSysVar(int code, int cid)
        {
            return ExecuteScalar("GetParm2", code, cid);
        }

        public void SetSysVar(int code, int cid, string val)
        {
            ExecuteNonQuery("SetSysVar", code, cid, val);
        }

        public DataTable GetSysVars(string codes, int cid)
        {
            return ExecuteDataSet("GetSysVars", codes, cid).Tables[0];
        }
        public DataTable GetUserVars(string codes, int userid)
        {
            return ExecuteDataSet("GetUserVars", codes, userid).Tables[0];
        }
        /// <summary>
        /// This returns only the first table of the result, even when the procedure returns several
        /// tables.
        /// </summary>
        public DataTable ExecuteDataTable(string proc, params object[] args)
        {
            return ExecuteDataSet(proc, args).Tables[0];
        }
        public DataTable ExecuteDataTableStr(string sql, params object[] args)
        {
            return ExecuteDataSetStr(sql, args).Tables[0];
        }
        #endregion

    }
}
