/*
 * Runs SQL against a SQL Server Compact database file whose path is given at construction. Each
 * execute call takes a fresh connection from NewConnect and fills in {0}-style placeholders with
 * string.Format. It also splits the text on ';' and runs each piece in turn. Scalar and non-query
 * calls open, commit and close their own transaction. Data-set calls go through an adapter, and
 * SaveAll writes a DataSet table back through a command builder. On any exception the message is
 * passed to Func.ThrowExp.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;

namespace Normetro.Frame.Common
{
    public class SqlCeProvider
    {
        protected SqlCeConnection conn;
        private string connString;
        public string DBPath;
        public SqlCeProvider()
        {
        }
        /// <summary>
        /// Builds the connection string from the file path. The parameterless constructor leaves
        /// both null, so ConnectionString and DBPath must then be set before use.
        /// </summary>
        public SqlCeProvider(string dbpath)
        {
            DBPath = dbpath;
            connString = "Data Source=" + DBPath;
        }
        public string POSTURL { get { return null; } set { } }
        public string TOKEN { get { return null; } set { } }
        public int TimeOut { get { return 0; } set { } }
        public void SetPostUrl(string url) { }

        public string ConnectionString
        {
            set { connString = value; }
            get { return connString; }
        }
        /// <summary>
        /// Returns a new, unopened connection on every read; whoever takes it is responsible for
        /// opening and closing it.
        /// </summary>
        protected SqlCeConnection NewConnect
        {
            get
            {
                return new System.Data.SqlServerCe.SqlCeConnection(ConnectionString);
            }
        }
        /// <summary>
        /// Creates the database file only when it does not exist yet. The directory is prepared
        /// before CreateDatabase writes the file.
        /// </summary>
        public void Create()
        {
            if (!Func.ExistsFile(DBPath))
            {
                SqlCeEngine engine = new SqlCeEngine(connString);
                Func.CreateDir(DBPath);
                engine.CreateDatabase();
            }
        }
        /// <summary>
        /// The command has no connection; the caller must attach one before executing it.
        /// </summary>
        public SqlCeCommand NewCommand(string strSQL)
        {
            return new SqlCeCommand(strSQL);
        }
        /// <summary>
        /// The adapter gets its own fresh connection, which Fill opens and closes by itself when it
        /// finds it closed.
        /// </summary>
        public SqlCeDataAdapter NewAdapter(string strSQL)
        {
            return new SqlCeDataAdapter(strSQL, NewConnect);
        }
        public SqlCeDataAdapter NewAdapter(SqlCeCommand cmd)
        {
            return new SqlCeDataAdapter(cmd);
        }
        /// <summary>
        /// Attaching the builder lets the adapter's Update generate insert, update and delete
        /// commands from its select. The result is always true.
        /// </summary>
        public bool NewBuilder(SqlCeDataAdapter dap)
        {
            SqlCeCommandBuilder builder = new SqlCeCommandBuilder(dap);
            builder.RefreshSchema();
            return true;
        }
        /// <summary>
        /// All statements run in one transaction, and the value of the last executed statement is
        /// returned as text. For example, "delete from T;select count(*) from T" returns the
        /// remaining count, such as "4", and a null result becomes "".
        /// </summary>
        public string ExecuteScalar(string sqls, params object[] args)
        {
            SqlCeConnection cnn = NewConnect;
            SqlCeTransaction trans = null;
            try
            {
                // Formatting the whole text here also raises a bad placeholder before the
                // connection is opened.
                string sql = string.Format(sqls, args);
                cnn.Open();
                trans = cnn.BeginTransaction();
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = cnn;
                cmd.Transaction = trans;

                object val = null;

                if (sqls.Contains(";"))
                {
                    // Each piece is formatted with the same args, so {1} means the second argument
                    // in whichever piece it appears. Blank pieces, such as the one after a
                    // trailing ';', are skipped.
                    string[] list = sqls.Split(';');
                    foreach (string s in list)
                    {
                        if (s.Trim().Length > 0)
                        {
                            cmd.CommandText = string.Format(s, args);
                            val = cmd.ExecuteScalar();
                        }
                    }
                }
                else
                {
                    cmd.CommandText = sql;
                    val = cmd.ExecuteScalar();
                }

                trans.Commit();
                return val == null ? "" : val.ToString();
            }
            catch (Exception ex)
            {
                // trans is still null when Open or BeginTransaction failed, so there is nothing to
                // roll back. The return below is reached only if ThrowExp returns.
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
                return null;
            }
            finally
            {
                // Runs on both success and failure, so the connection never stays open after the
                // call.
                if (cnn.State != ConnectionState.Closed) cnn.Close();
            }
        }

        /// <summary>
        /// Same transaction and splitting rules as ExecuteScalar, but the affected-row counts are
        /// summed. For example, an update touching 3 rows followed by a delete touching 2 returns
        /// 5.
        /// </summary>
        public int ExecuteNonQuery(string sqls, params object[] args)
        {
            SqlCeConnection cnn = NewConnect;
            SqlCeTransaction trans = null;
            try
            {
                string sql = string.Format(sqls, args);
                cnn.Open();
                trans = cnn.BeginTransaction();
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = cnn;
                cmd.Transaction = trans;
                int cnt = 0;

                if (sqls.Contains(";"))
                {
                    string[] list = sqls.Split(';');
                    foreach (string s in list)
                    {
                        if (s.Trim().Length > 0)
                        {
                            cmd.CommandText = string.Format(s, args);
                            cnt += cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    cmd.CommandText = sql;
                    cnt = cmd.ExecuteNonQuery();
                }

                trans.Commit();
                return cnt;
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                Func.ThrowExp(ex.Message);
                return 0;
            }
            finally
            {
                if (cnn.State != ConnectionState.Closed) cnn.Close();
            }
        }
        /// <summary>
        /// Returns the first row of the first table, or null when the query yields no table or no
        /// rows.
        /// </summary>
        public DataRow ExecuteDataRow(string sql, params object[] args)
        {
            DataSet ds = ExecuteDataSet(sql, args);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;
        }

        public DataSet ExecuteDataSet(string sqls, params object[] args)
        {
            try
            {
                string sql = string.Format(sqls, args);
                DataSet ds = new DataSet();
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = NewConnect;

                ///连续执行SQL
                if (sqls.Contains(";"))
                {
                    // Fill names every result "Table", so merging without renaming would pile all
                    // results into one table. Each result's first table is renamed T1, T2 and so
                    // on, and only statements that produce a table advance the counter. For
                    // "select a;update b;select c" that gives T1 and T2.
                    string[] list = sqls.Split(';');
                    int i = 1;
                    foreach (string s in list)
                    {
                        if (s.Trim().Length > 0)
                        {
                            cmd.CommandText = string.Format(s, args).Trim();
                            DataSet d = new DataSet();
                            NewAdapter(cmd).Fill(d);
                            if (d.Tables.Count > 0)
                            {
                                d.Tables[0].TableName = "T" + (i++);
                                ds.Merge(d);
                            }
                        }
                    }
                }
                else
                {
                    // A single statement keeps Fill's default table names.
                    cmd.CommandText = sql;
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
        /// <summary>
        /// The command builder is generated from "select * from tablename", and only ds.Tables[0]
        /// is written, through a mapping from tablename to that DataTable's name. The return value
        /// is the number of rows Update changed.
        /// </summary>
        public int SaveAll(DataSet ds, string tablename)
        {
            try
            {
                SqlCeDataAdapter dad = NewAdapter("select * from " + tablename);
                NewBuilder(dad);
                dad.TableMappings.Add(tablename, ds.Tables[0].TableName);
                return dad.Update(ds, tablename);
            }
            catch (Exception ex)
            {
                Func.ThrowExp(ex);
                return 0;
            }
        }


    }
}
