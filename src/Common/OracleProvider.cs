/*
 * Gives callers Oracle access through ODP.NET. A caller passes a procedure name or SQL text plus
 * positional arguments. BuildCommand turns these into an OracleCommand with inputs p1, p2, … and
 * optional r_out outputs, and an Execute method runs it and returns a scalar string, a row count,
 * a reader, a DataSet or a DataRow. ExecuteScalar, ExecuteNonQuery, ExecuteScalars and
 * ExecuteTrans each open their own connection, run inside a transaction that commits on success or
 * rolls back on error, and close the connection before returning. All errors are handed to
 * Func.ThrowExp.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text;
using System.Xml;
using Normetro.Frame.WinUI;
using Normetro.Frame.Common;
using Oracle.DataAccess.Client;

namespace Normetro.Frame.Common
{
	public class OracleProvider : IDataProvider
    {
        protected OracleConnection conn;
        /// <summary>
        /// Cached connection string, set by the string constructor or filled on the first
        /// ConnectionString read.
        /// </summary>
        private string connString;

        #region IPOST-http
        public string POSTURL { get { return null; } set { } }
        public string POSTURLServer { get { return null; } set { } }
        public string POSTURLHost { get { return null; } set { } }
        public string TOKEN { get { return null; } set { } }
        public int TimeOut { get { return 0; } set { } }
        public void SetPostUrl(string url) { }
        #endregion
        public OracleProvider()
        {
        }

        public OracleProvider(string conn)
        {
            connString = ConnSplit(conn);
        }

        public string ConnectionString
        {
            get
            {
                // Falls back to the Conn app setting when no string came through the constructor.
                // The result is cached, so later changes to the setting are not seen.
                if (connString == null)
                    connString = ConnSplit(ConfigurationManager.AppSettings["Conn"]);
                return connString;
            }
        }
        /// <summary>
        /// Expands a comma-separated spec into a TNS descriptor. Four parts mean
        /// host,service,user,password on port 1521; any other count means
        /// host,port,service,user,password. For example "h,svc,u,pw" gives HOST=h, PORT=1521,
        /// SERVICE_NAME=svc, User Id=u. Fewer parts than the chosen format needs make string.Format
        /// throw FormatException.
        /// </summary>
        private string ConnSplit(string conn)
        {
            string[] strs = conn.Split(',');
            if (strs.Length == 4)
                return string.Format("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT=1521)))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={1})));User Id={2};Password={3};", strs);
            else
                return string.Format("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={2})));User Id={3};Password={4};", strs);
        }

        /// <summary>
        /// Builds a user/password@host/service or user/password@host:port/service login with the
        /// same part layout as ConnSplit. It always reads the app setting, even when the instance
        /// was built with its own string.
        /// </summary>
        public string ConnUser
        {
            get
            {
                if (connUser==null)
                {
                    string[] strs = ConfigurationManager.AppSettings["Conn"].Split(',');
                    if (strs.Length == 4)
                        connUser = string.Format("{2}/{3}@{0}/{1}", strs);
                    else
                        connUser = string.Format("{3}/{4}@{0}:{1}/{2}", strs);
                }
                return connUser;
            }
        }
        /// <summary>
        /// Static, so the first value computed is shared by every instance for the life of the
        /// process.
        /// </summary>
        static string connUser;

        protected OracleConnection NewConnect
        {
            get { return new OracleConnection(ConnectionString); }
        }

        /// <summary>
        /// Unlike BuildCommand, commands from here bind by name, so parameter order need not match
        /// the procedure signature.
        /// </summary>
        protected OracleCommand NewCommand(string proc)
        {
            return new OracleCommand(proc) { CommandType = CommandType.StoredProcedure, BindByName = true };
        }

        protected OracleDataAdapter NewAdapter(string sql)
        {
            return new OracleDataAdapter(sql, NewConnect);
        }

        /// <summary>
        /// Keeps a connection already set on the command, which lets ExecuteTrans fill inside its
        /// open transaction. Otherwise it attaches a fresh connection that the adapter opens and
        /// closes itself during Fill.
        /// </summary>
        protected OracleDataAdapter NewAdapter(OracleCommand cmd)
        {
            if (cmd.Connection == null)
                cmd.Connection = NewConnect;
            return new OracleDataAdapter(cmd);
        }

        /// <summary>
        /// Attaching the builder lets the adapter derive insert, update and delete commands from
        /// its select; RefreshSchema discards any cached ones.
        /// </summary>
        protected bool NewBuilder(OracleDataAdapter dap)
        {
            OracleCommandBuilder cb = new OracleCommandBuilder(dap);
            cb.RefreshSchema();
            return true;
        }

        #region execute
        /// <summary>
        /// Procedure form: rsts -1 appends the r_out output, whose value becomes the result.
        /// </summary>
        public string ExecuteScalar(string proc, params object[] args)
        {
            return ExecuteScalar(BuildCommand(proc, -1, args));
        }

        /// <summary>
        /// Text SQL with no output parameter, so the result is the first column of the first row.
        /// </summary>
        public string ExecuteScalarStr(string sql, params object[] args)
        {
            return ExecuteScalar(BuildCommandStr(sql, 0, args));
        }

        /// <summary>
        /// Text SQL with r_out appended as the last bind parameter; its value replaces the query
        /// result.
        /// </summary>
        public string ExecuteScalarSql(string sql, params object[] args)
        {
            return ExecuteScalar(BuildCommandStr(sql, -1, args));
        }

        /// <summary>
        /// When the last parameter is an output, its value replaces the ExecuteScalar result. The
        /// value then goes through Func.ConvertStr, and a text of "null" becomes an empty string.
        /// </summary>
        public string ExecuteScalar(OracleCommand cmd)
        {
            OracleConnection conn = NewConnect;
            OracleTransaction tran = null;
            try
            {
                conn.Open();
                tran = conn.BeginTransaction();
                cmd.Connection = conn;
                object obj = cmd.ExecuteScalar();
                tran.Commit();
                if (cmd.Parameters.Count > 0 && cmd.Parameters[cmd.Parameters.Count - 1].Direction == ParameterDirection.Output)
                    obj = cmd.Parameters[cmd.Parameters.Count - 1].Value;
                if ("null".Equals(obj = Func.ConvertStr(obj)))
                    return "";
                return obj.ToString();
            }
            catch (Exception e)
            {

                // Rollback keeps a failed call from leaving partial changes; the null return is
                // reached only if Func.ThrowExp returns.
                if (tran != null)
                    tran.Rollback();
                ThrowExp(e);
                return null;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
            }
        }

        public int ExecuteNonQuery(string proc, params object[] args)
        {
            return ExecuteNonQuery(BuildCommand(proc, 0, args));
        }

        public int ExecuteNonQueryStr(string sql, params object[] args)
        {
            return ExecuteNonQuery(BuildCommandStr(sql, 0, args));
        }

        public IDataReader ExecuteReader(string proc, params object[] args)
        {
            return ExecuteReader(BuildCommand(proc, 0, args));
        }

        public IDataReader ExecuteReaderStr(string sql, params object[] args)
        {
            return ExecuteReader(BuildCommandStr(sql, 0, args));
        }

        /// <summary>
        /// The connection stays open after return. CloseConnection makes closing the reader close
        /// the connection too, so callers must close the reader. It is closed here only when
        /// opening or executing fails.
        /// </summary>
        public IDataReader ExecuteReader(OracleCommand cmd)
        {
            OracleConnection conn = NewConnect;
            try
            {
                cmd.Connection = conn;
                conn.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
                ThrowExp(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the affected-row count of one command committed in its own transaction. On
        /// failure it rolls back and returns 0 if Func.ThrowExp returns.
        /// </summary>
        public int ExecuteNonQuery(OracleCommand cmd)
        {
            OracleConnection conn = NewConnect;
            OracleTransaction tran = null;
            try
            {
                conn.Open();
                tran = conn.BeginTransaction();
                cmd.Connection = conn;
                int val = cmd.ExecuteNonQuery();
                if (tran != null)
                    tran.Commit();
                return val;
            }
            catch (Exception e)
            {
                if (tran != null)
                    tran.Rollback();
                ThrowExp(e);
                return 0;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
            }
        }

        /// <summary>
        /// Runs the commands on one connection and one transaction, so they commit together or all
        /// roll back at the first failure. Each runs through ExecuteNonQuery and its result is
        /// discarded. An empty list just opens and commits an empty transaction.
        /// </summary>
        public void ExecuteScalars(List<OracleCommand> cmds)
        {
            OracleConnection conn = NewConnect;
            OracleTransaction tran = null;
            try
            {

                conn.Open();
                tran = conn.BeginTransaction();
                foreach (OracleCommand cmd in cmds)
                {
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                }
                if (tran != null)
                    tran.Commit();
            }
            catch (Exception e)
            {
                if (tran != null)
                    tran.Rollback();
                ThrowExp(e);
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
            }

        }

        #region dataset
        public DataSet ExecuteDataSet(string proc, params object[] args)
        {
            // A single ref cursor output, r_out1, supplies the one table.
            return ExecuteDataSetMT(proc, 1, args);
        }

        /// <summary>
        /// Appends rsts ref cursor outputs r_out1..r_outN; each cursor fills one table, so rsts 3
        /// gives three tables.
        /// </summary>
        public DataSet ExecuteDataSetMT(string proc, int rsts, params object[] args)
        {
            return ExecuteDataSet(BuildCommand(proc, rsts, args));
        }

        public DataSet ExecuteDataSetSql(string sql, params object[] args)
        {
            return ExecuteDataSetSqlMT(sql, 1, args);
        }

        public DataSet ExecuteDataSetSqlMT(string sql, int rsts, params object[] args)
        {
            return ExecuteDataSet(BuildCommandStr(sql, rsts, args));
        }

        /// <summary>
        /// No explicit transaction here: the adapter opens and closes the connection itself.
        /// Virtual so a subclass can change how sets are filled.
        /// </summary>
        public virtual DataSet ExecuteDataSet(OracleCommand cmd)
        {
            try
            {
                DataSet ds = new DataSet();
                NewAdapter(cmd).Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                ThrowExp(e);
                return null;
            }
        }

        /// <summary>
        /// Passes the message on, or the stack trace when the message is empty.
        /// </summary>
        private void ThrowExp(Exception ex)
        {
            if (ex.Message == "")
                Func.ThrowExp(ex.StackTrace);
            else
                Func.ThrowExp(ex.Message);
        }

        #endregion

        #region transaction 
        public DataSet ExecuteTransSql(string sql, params object[] args)
        {
            return ExecuteTransSqlMT(sql, 1, args);
        }

        public DataSet ExecuteTransSqlMT(string sql, int rsts, params object[] args)
        {
            return ExecuteTrans(BuildCommandStr(sql, rsts, args));
        }

        public DataSet ExecuteTrans(string proc, params object[] args)
        {
            return ExecuteTransMT(proc, 1, args);
        }

        public DataSet ExecuteTransMT(string proc, int rsts, params object[] args)
        {
            return ExecuteTrans(BuildCommand(proc, rsts, args));
        }

        /// <summary>
        /// Like ExecuteDataSet, but the fill runs on a connection opened here inside a transaction
        /// committed afterwards. A procedure that writes and then returns cursors therefore has its
        /// changes kept or rolled back together.
        /// </summary>
        public virtual DataSet ExecuteTrans(OracleCommand cmd)
        {
            OracleConnection conn = NewConnect;
            OracleTransaction tran = null;
            try
            {
                conn.Open();
                tran = conn.BeginTransaction();
                cmd.Connection = conn;
                DataSet ds = new DataSet();
                NewAdapter(cmd).Fill(ds);
                tran.Commit();
                return ds;
            }
            catch (Exception e)
            {
                if (tran != null)
                    tran.Rollback();
                ThrowExp(e);
                return null;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
            }
        }
        #endregion

        // sqlstring
        public DataSet ExecuteDataSetStr(string sql, params object[] args)
        {
            // Text SQL with rsts 0: only the statement's own result is filled, with no cursor
            // outputs.
            return ExecuteDataSet(BuildCommandStr(sql, 0, args));
        }


        public DataSet ExecuteDataSetStrMT(string sql)
        {
            // Null args add no parameters, so the text must contain no bind variables.
            return ExecuteDataSetStrMT(BuildCommandStr(sql, 0, null));
        }

        /// <summary>
        /// sql_cmd
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public DataSet ExecuteDataSetStrMT(OracleCommand cmd)
        {
            try
            {
                DataSet ds = new DataSet();
                // Statements separated by ';' run one after another on the same command, each into
                // its own DataSet. The first table of each result is renamed Table1, Table2, … in
                // order and merged. For "select a from x; ;select b from y" the blank piece is
                // skipped and the result has Table1 and Table2. A statement returning no table
                // uses no number.
                if (cmd.CommandText.Contains(";"))
                {
                    string[] strArray = cmd.CommandText.Split(';');
                    int idx = 1;
                    foreach (string text in strArray)
                    {
                        if (text.Trim().Length > 0)
                        {
                            cmd.CommandText = text;
                            DataSet ds2 = new DataSet();
                            NewAdapter(cmd).Fill(ds2);
                            if (ds2.Tables.Count > 0)
                            {
                                ds2.Tables[0].TableName = "Table" + idx++;
                                ds.Merge(ds2);
                            }
                        }
                    }
                }
                else
                {
                    NewAdapter(cmd).Fill(ds);
                }
                return ds;
            }
            catch (Exception e)
            {
                ThrowExp(e);
                return null;
            }
        }

        #region cmd
        public OracleCommand BuildCommandStr(string sql, params object[] args)
        {
            // Builds a text command with no result-set outputs; the args are bound as p1, p2,
            // and so on.
            return BuildCommand(sql, 0, CommandType.Text, args);
        }
        public OracleCommand BuildCommandStr(string sql, int rsts, params object[] args)
        {
            return BuildCommand(sql, rsts, CommandType.Text, args);
        }

        public OracleCommand BuildCommand(string sql, params object[] args)
        {
            return BuildCommand(sql, 0, CommandType.StoredProcedure, args);
        }

        public OracleCommand BuildCommand(string sql, int rsts, params object[] args)
        {
            return BuildCommand(sql, rsts, CommandType.StoredProcedure, args);
        }

        /// <summary>
        /// Every string-based Execute method builds its command here. Arguments become inputs p1,
        /// p2, … in order. rsts -1 appends one NVarchar2 output r_out, rsts n &gt; 0 appends ref
        /// cursors r_out1..r_outn, and 0 or other negatives add none. BindByName stays false, so
        /// binding is by position and the outputs must be last in the signature or statement.
        /// </summary>
        public OracleCommand BuildCommand(string sql, int rsts, CommandType type, params object[] args)
        {
            OracleCommand cmd = new OracleCommand(sql) { CommandType = type, };
            if (args != null)
            {
                int i = 1;
                foreach (object obj in args)
                {
                    OracleParameter parm = cmd.CreateParameter();
                    cmd.Parameters.Add(parm);
                    parm.SourceColumn = parm.ParameterName = "p" + i++;
                    // DataSet and XmlDocument values are converted to XML text further down
                    // instead of being stored as-is.
                    if (!(obj is DataSet || obj is XmlDocument))
                        parm.Value = obj;
                    // Default type, which stays in place for bool, null and short string
                    // arguments.
                    parm.OracleDbType = OracleDbType.NVarchar2;
                    // Booleans are sent as 1 or 0 while the type stays NVarchar2.
                    if (obj is bool)
                        parm.Value = (bool)obj ? 1 : 0;
                    else if (obj is string)
                    {
                        if (obj != null)
                        {
                            // For procedures, strings starting with "<T>" or equal to "<T />" go
                            // as XmlType. Strings of 4000 or more characters go as Clob, and the
                            // rest stay NVarchar2. Text commands never get XmlType.
                            if (type == CommandType.StoredProcedure &&
                                (obj.ToString().StartsWith("<T>") || obj.Equals("<T />")))
                                parm.OracleDbType=OracleDbType.XmlType;
                            else if (obj.ToString().Length >= 4000)
                            {
                                parm.OracleDbType = OracleDbType.Clob;
                            }
                            else parm.OracleDbType = OracleDbType.NVarchar2;
                        }
                        else parm.OracleDbType = OracleDbType.NVarchar2;
                    }
                    else if (obj is DataSet)
                    {
                        parm.Value = ((DataSet)obj).GetXml();
                        parm.OracleDbType = OracleDbType.XmlType;
                    }
                    else if (obj is XmlDocument)
                    {
                        // LastChild is taken as the root element, so a leading XML declaration is
                        // not sent.
                        parm.Value = ((XmlDocument)obj).LastChild.OuterXml;
                        parm.OracleDbType = OracleDbType.XmlType;
                    }
                    else if (obj is DateTime)
                        parm.OracleDbType = OracleDbType.Date;
                    else if (obj != null)
                        parm.OracleDbType = (OracleDbType)Enum.Parse(typeof(OracleDbType), obj.GetType().Name);
                }

            }


            // ExecuteScalar reads this output back as the last parameter.
            if (rsts == -1)
            { // r_out 
                OracleParameter parm = cmd.CreateParameter();
                cmd.Parameters.Add(parm);
                parm.Direction = ParameterDirection.Output;
                parm.OracleDbType = OracleDbType.NVarchar2;
                parm.SourceColumn = parm.ParameterName = "r_out";
                parm.Size = 4000; // output string value
            }
            // For rsts 2 this appends r_out1 and r_out2, which the adapter fills as two tables.
            for (int i = 1; i <= rsts; i++)
            { // r_out
                OracleParameter parm = cmd.CreateParameter();
                cmd.Parameters.Add(parm);
                parm.Direction = ParameterDirection.Output;
                parm.OracleDbType = OracleDbType.RefCursor;
                parm.SourceColumn = parm.ParameterName = "r_out" + i;
            }
            // Logging happens at build time, so the command is recorded even if it is never
            // executed.
            OutputExecSQL(cmd);
            return cmd;
        }
        #endregion

        #region InnterMethod

        /// <summary>
        /// Writes a runnable script of the command through Func.WriteSQL, only when the CmdSql app
        /// setting is "1". The script is bracketed by Const.NOW lines and an 88-dash separator.
        /// Procedures named CheckToken or starting with SYS in any case are not logged, and any
        /// exception is swallowed so logging cannot stop command building.
        /// </summary>
        private void OutputExecSQL(OracleCommand cmd)
        {
            try
            {
                if (ConfigurationManager.AppSettings["CmdSql"] != "1")
                    return;
                StringBuilder s = new StringBuilder();

                if (cmd != null)
                {
                    if (cmd.CommandType == CommandType.StoredProcedure)
                        if (cmd.CommandText == "CheckToken" || cmd.CommandText.ToUpper().StartsWith("SYS"))
                            return;
                    string outputCmd = cmd.CommandText;
                    s.AppendFormat("--{0}\r\n", Const.NOW);
                    s.Append("\r\n");

                    // A procedure is rendered as an anonymous PL/SQL block: one declaration per
                    // parameter, the input assignments, then the call with every parameter name.
                    // Ref cursors are declared as sys_refcursor and Int* types as number(10).
                    // Other types use their enum name with size 50, e.g. p1 NVarchar2(50).
                    if (cmd.CommandType == CommandType.StoredProcedure)
                    {
                        s.Append("DECLARE");
                        foreach (OracleParameter parm in cmd.Parameters)
                        {
                            if (parm.OracleDbType == OracleDbType.RefCursor)
                                s.AppendFormat("\r\n{0} sys_refcursor;", parm.ParameterName);
                            else
                            {
                                string type = parm.OracleDbType.ToString();
                                int size = type.StartsWith("Int") ? 10 : 50;
                                type = type.StartsWith("Int") ? "number" : type;
                                s.AppendFormat("\r\n{0} {1}({2});", parm.ParameterName, type, size);
                            }
                        }
                        s.Append("\r\nBEGIN");
                        foreach (IDataParameter parm in cmd.Parameters)
                        {
                            if (parm.Direction == ParameterDirection.Input)
                                s.AppendFormat("\r\n{0} := '{1}';", parm.ParameterName, parm.Value.ToString().Replace("'", "''"));
                        }
                        s.Append("\r\n");

                        List<string> ss = new List<string>();
                        foreach (IDataParameter parm in cmd.Parameters)
                        {
                            ss.Add(parm.ParameterName);
                        }
                        s.AppendFormat("{0}({1});", outputCmd, Func.Join(ss));
                        s.AppendLine("\r\nEND;");
                    }
                    else
                    {
                        // In text commands each :name is replaced by the quoted input value and
                        // output placeholders are commented out with --, so the logged statement
                        // runs without binds.
                        foreach (IDataParameter parm in cmd.Parameters)
                        {
                            if (parm.Direction == ParameterDirection.Input)
                            {
                                outputCmd = outputCmd.Replace(":" + parm.ParameterName, "'" + parm.Value + "'");
                                s.AppendFormat("\r\n{0} := '{1}';", parm.ParameterName, parm.Value.ToString().Replace("'", "''"));
                            }
                            else if (parm.Direction == ParameterDirection.Output)
                                outputCmd = outputCmd.Replace(":" + parm.ParameterName, "--:" + parm.ParameterName);
                        }
                        if (cmd.Parameters.Count > 0)
                            s.Append("\r\n\r\n");
                        s.Append(outputCmd);
                    }
                    s.AppendFormat("\r\n\r\n--{0}\r\n", Const.NOW);
                    s.Append("\r\n" + new string('-', 88) + "\r\n\r\n");
                }
                else
                    s.AppendFormat("\r\n--{0}\r\n" + Const.NOW);
                Func.WriteSQL(s.ToString());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A trivial query that sends a bad connection string or an unreachable server through
        /// ExecuteScalar's error path.
        /// </summary>
        public void TestConn()
        {
            ExecuteScalarStr("Select 1 from dual");
        }

        /// <summary>
        /// Returns the first row of the first table, or null when no table or no row came back.
        /// </summary>
        public DataRow ExecuteDataRow(string proc, params object[] args)
        {
            DataSet ds = ExecuteDataSet(proc, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;
        }

        /// <summary>
        /// Same first-row rule, for text SQL with no outputs.
        /// </summary>
        public DataRow ExecuteDataRowStr(string sql, params object[] args)
        {
            DataSet ds = ExecuteDataSetStr(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;
        }

        /// <summary>
        /// Same first-row rule, for text SQL with one ref cursor output.
        /// </summary>
        public DataRow ExecuteDataRowSql(string sql, params object[] args)
        {
            DataSet ds = ExecuteDataSetSql(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;
        }
        #endregion

        #endregion

        #region POST JSON
        public JsonOut PostHttp(string type, string query, params object[] args)
        {
            return null;
        }
        public JsonOut PostHttp(string type, int timeout, string query, params object[] args)
        {
            return null;
        }
        public JsonOut PostHttpMT(string type, string query, int rsts, params object[] args)
        {
            return null;
        }
        #endregion

        #region tool
        public DateTime GetTimeStamp()
        {
            // Casts the first column of the single returned row directly to DateTime.
            return (DateTime)ExecuteDataRowStr("select systimestamp from dual")[0];
        }
        public DateTime GetDate()
        {
            return (DateTime)ExecuteDataRowStr("select sysdate from dual")[0];
        }
        #endregion

        #region 数据集保存与过程
        /// <summary>
        /// The reference is held until ExecSaveSQL with no copy, so edits the caller makes after
        /// binding are saved too.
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
            // Returns early when nothing is bound or nothing has changed.
            if (_bindData == null || _bindData.GetChanges() == null) return;
            foreach (DataTable t in _bindData.Tables)
            {
                if (t.GetChanges() == null) continue;
                // The where 1=0 query returns no rows but gives the command builder the table's
                // columns, with TableName used as the database table name. Each table is updated
                // on its own with no shared transaction, so tables saved before a failure stay
                // saved.
                OracleDataAdapter dap = NewAdapter("select * from " + t.TableName + " where 1=0");
                NewBuilder(dap);
                try
                {
                    dap.Update(t);
                }
                catch (Exception e)
                {
                    ThrowExp(e);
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
                // msg is cleared only after the call succeeds; any exception lands in msg instead
                // of propagating.
                ExecuteNonQuery(proc, Func.ToDbArgs(args));
                msg = "";
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
        }
        #endregion

        #region sysvar
        public string GetSysVar(int code, int cid)
        {
            // The procedure receives code and cid as p1 and p2 and returns the value through
            // r_out.
            return ExecuteScalar("GetSysVar", code, cid);
        }

        public void SetSysVar(int code, int cid, string val)
        {
            ExecuteNonQuery("SetSysVar", code, cid, val);
        }

        public DataTable GetSysVars(string codes, int cid)
        {
            // Reads the table filled from the single cursor r_out1.
            return ExecuteDataSet("GetSysVars", codes, cid).Tables[0];
        }

        public DataTable GetUserVars(string codes, int userid)
        {
            return ExecuteDataSet("GetUserVars", codes, userid).Tables[0];
        }
        #endregion

        #region func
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
