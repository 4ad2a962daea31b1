/*
 * Loads a tenant's scheduled SMS tasks from the SmsTask_Get procedure and decides whether each one
 * is due. GetTasks turns every row of the first result table into a SmsTask, and the constructor
 * accepts rows that lack TaskTime, LastTime or IsAllow. IsValid compares the current time with
 * today's TaskTime and with LastTime, so a task fires at most once per day and only after its time
 * has passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 定时消息任务：每天在 TaskTime(时:分)之后执行一次过程 TaskProc(任务ID)，
    /// 过程返回要群发的短信参数(见 Auto.SmsTask)。LastTime 是上次执行时间，由 TaskProc 在服务器端记录。
    /// </summary>
    public class SmsTask
    {
        public int ID;
        public int CID;
        public string TaskName;
        public string TaskProc;
        /// <summary>每天的执行时刻，如 "09:30"</summary>
        public string TaskTime;
        public DateTime LastTime;
        public bool IsAllow;

        public SmsTask(DataRow dr)
        {
            DataColumnCollection cols = dr.Table.Columns;
            ID = Func.ConvertInt(dr["ID"]);
            CID = Func.ConvertInt(dr["CID"]);
            TaskName = Func.ConvertStr(dr["TaskName"]);
            TaskProc = Func.ConvertStr(dr["TaskProc"]);
            TaskTime = cols.Contains("TaskTime") ? Func.ConvertStr(dr["TaskTime"]) : "";
            LastTime = cols.Contains("LastTime") ? Func.ConvertDate(dr["LastTime"], DateTime.MinValue) : DateTime.MinValue;
            // A missing IsAllow column counts as enabled. A missing LastTime becomes
            // DateTime.MinValue, so the task looks as if it has never run.
            IsAllow = !cols.Contains("IsAllow") || Func.ConvertFlg(dr["IsAllow"]);
        }

        /// <summary>租户 cid 的定时消息任务</summary>
        public static IEnumerable<SmsTask> GetTasks(IDataProvider db, int cid)
        {
            List<SmsTask> tasks = new List<SmsTask>();
            DataSet ds = db.ExecuteDataSet("SmsTask_Get", cid);
            // A null DataSet, or one with no tables, yields an empty list and never null.
            if (ds != null && ds.Tables.Count > 0)
                foreach (DataRow dr in ds.Tables[0].Rows)
                    tasks.Add(new SmsTask(dr));
            return tasks;
        }

        /// <summary>启用、有过程，且今天的执行时刻已到而今天还没执行过</summary>
        public bool IsValid()
        {
            return IsValid(DateTime.Now);
        }

        public bool IsValid(DateTime now)
        {
            if (!IsAllow || Func.IsNull(TaskProc)) return false;
            TimeSpan at;
            // An empty TaskTime means midnight. Text that TimeSpan cannot parse makes the task
            // never due.
            if (!TimeSpan.TryParse(Func.IsNull(TaskTime) ? "00:00" : TaskTime, out at)) return false;
            DateTime due = now.Date + at;
            // Example: with TaskTime "09:30" and now at 10:00, due is today at 09:30. A LastTime
            // from yesterday passes the check; a LastTime of today at 09:31 fails it until
            // tomorrow.
            return now >= due && LastTime < due;
        }
    }
}
