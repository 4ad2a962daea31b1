/*
 * Moves one document through a workflow. Static helpers read or create a flow run for a document
 * and rewrite column permissions for the current step. An instance loads a run, its definition and
 * the current user's step, so a caller can then check branch choices or send the step back. All
 * database calls go through Func.UI.DB with Func.UI.UserId. LoadFlowData must run before Back,
 * SetCheck, StepId or StepType, because those read _curStep or _curNode, which stay null until it
 * finds a step.
 */
using System;
using System.Data;

namespace Normetro.Frame.Common
{
    public class FlowEngine
    {
        public FlowRun _flowRun;
        public FlowDef _flowDef;
        public FlowRunStep _curStep;
        public FlowNode _curNode;

        /// <summary>
        /// Returns whether the user may edit the document now, and as a side effect rewrites the
        /// table's column permissions. It reads row 0 of the first result set, so an empty result
        /// throws.
        /// </summary>
        public static bool GetColPers(Table table, int docId)
        {
            table.ResetPermis();
            DataSet ds = DB.ExecuteDataSetMT("FlowRun_GetColPers", 2, table.ID, docId, UserId);
            DataRow _dr = ds.Tables[0].Rows[0];
            int runId = Func.ConvertInt(_dr["RunId"]);
            int nodeNo = Func.ConvertInt(_dr["NodeNo"]);
            StepType stepType = (StepType)Func.ConvertInt(_dr["StepType"]);
            // RunId 0 means no running flow: permissions stay as ResetPermis left them and editing
            // is allowed.
            if (runId == 0)return true;
            if (nodeNo == 1)
                return stepType == StepType.Todo;
            // Later nodes first remove edit rights from every column not marked ProcAlways;
            // sub-item columns instead call SetSubTable(true).
            foreach (Column col in table.Columns)
            {
                if (col.InputType == InputType.SubItem)
                    table.SetSubTable(true);
                else if (!col.ProcAlways)
                    col.DelPermis(PermisType.ModifyEdit);
            }
            if (nodeNo > 1)
            {
                foreach (DataRow dr in ds.Tables[1].Rows)
                {
                    // Pers is a bit mask: bit 1 shows or hides the column, and bit 2 grants edit,
                    // or calls SetSubTable(false) for a sub-item column. Pers 3 gives both, Pers 1
                    // gives read-only display and Pers 0 hides the column. Rows whose ColId
                    // matches no column are skipped.
                    int iPers = Func.ConvertInt(dr["Pers"]);
                    Column col = table.Columns[Func.ConvertInt(dr["ColId"])];
                    if (col != null)
                    {
                        if ((iPers & 1) > 0)
                            col.AddPermis(PermisType.ModifyDisp);
                        else col.DelPermis(PermisType.ModifyDisp);
                        if ((iPers & 2) > 0)
                        {
                            if (col.InputType == InputType.SubItem)
                                table.SetSubTable(false);
                            else col.AddPermis(PermisType.ModifyEdit);
                        }
                    }
                }
                return stepType == StepType.Todo;
            }
            return true;
        }

        /// <summary>
        /// backType and backId go straight to FlowRun_Back; StepId throws if LoadFlowData found no
        /// step.
        /// </summary>
        public void Back(int backType, object backId, string memo)
        {
            DB.ExecuteScalar("FlowRun_Back", StepId, backType, backId, memo);
        }

        public void LoadFlowData(int id)
        {
            DB.ExecuteNonQuery("FlowRunStep_Todo", id, UserId);
            _flowRun = FlowRun_Get(id);
            _flowDef = FlowDefs.Select(_flowRun.FlowId, _flowRun.Ver);
            // Walking from the end makes the user's latest step the current one.
            for (int i = _flowRun.Steps.Rows.Count - 1; i >= 0; i--)
            {
                FlowRunStep r = _flowRun.Steps.Rows[i];
                if (r.UserId == UserId)
                {
                    _curStep = r;
                    break;
                }
            }
            if (_curStep != null)
            {
                foreach (FlowNode node in _flowDef.Nodes)
                    if (node.ID == _curStep.NodeId)
                    {
                        _curNode = node;
                        break;
                    }
                if (_curNode != null)
                {
                    // Each outgoing link that has a condition gets CondFlag from Flow_GetData
                    // evaluated for this run, and every target node builds its filter for the run.
                    foreach (FlowLink link in _curNode.Nexts)
                    {
                        if (!Func.IsNull(link.Cond))
                            link.CondFlag = Func.ConvertInt(DB.ExecuteScalar("Flow_GetData", id, "ID", link.Cond));
                        _flowDef[link.NextId].GetFilter(id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when either id is 0 or does not convert. An Enabled node returns orig, a
        /// Must node requires both ids among its next links, and any other sync type returns false.
        /// </summary>
        public bool SetCheck(object selId, object chkId, bool orig)
        {
            int selectId = Func.ConvertInt(selId), checkId = Func.ConvertInt(chkId);
            if (selectId == 0 || checkId == 0)return false;
            if (_curNode.SyncType == SyncType.Enabled)
                return orig;
            else if (_curNode.SyncType == SyncType.Must)
            {
                // Matches are counted, so when selId equals chkId and one link leads there, i
                // still reaches 2 and true is returned.
                int i = 0;
                foreach (FlowLink link in _curNode.Nexts)
                {
                    if (link.NextId == selectId)
                        i++;
                    if (link.NextId == checkId)
                        i++;
                }
                return i == 2;
            }
            return false;
        }

        #region 属性

        public FlowRun FlowRun
        {
            get { return _flowRun; }
        }

        public FlowDef FlowDef
        {
            get { return _flowDef; }
        }

        public FlowRunStep CurRunStep
        {
            get { return _curStep; }
        }

        public FlowNode CurNode
        {
            get { return _curNode; }
        }

        public int StepId
        {
            get { return _curStep.ID; }
        }

        public StepType StepType
        {
            get { return _curStep.StepType; }
        }

        #endregion

        #region static

        public static int GetRunId(int docId, int tableId)
        {
            return Func.ConvertInt(DB.ExecuteScalar("FlowRun_Create", docId, tableId, UserId));
        }

        public static FlowRun FlowRun_Get(int id)
        {
            DataRow dr = DB.ExecuteDataRow("FlowRun_Get", id);
            if (dr != null)
                return new FlowRun(dr);
            return null;
        }

        public static bool HasFlow(int tableId)
        {
            return HasFlow(Func.UI.FM.Tables[tableId]);
        }

        public static bool HasFlow(Table table)
        {
            return table != null && table.HasFlow;
        }

        /// <summary>
        /// Returns four parallel arrays indexed by NodeNo: node name, user name, end date and memo.
        /// Unused slots hold "", and the default length is 9.
        /// </summary>
        public static string[][] GetFlowStep(Table table, string id)
        {
            string[][] ss = new string[4][];
            int count = 9;
            ss[0] = new string[count];
            ss[1] = new string[count];
            ss[2] = new string[count];
            ss[3] = new string[count];
            for (int i = 0; i < count; i++)
                ss[0][i] = ss[1][i] = ss[2][i] = ss[3][i] = "";
            if (HasFlow(table.ID))
            {
                DataTable dt = DB.ExecuteDataTable("FlowStep_Get", id);
                // Size comes from the last row's NodeNo plus one: if that NodeNo is 12, the arrays
                // are rebuilt with 13 slots. With no rows the default 9 stays.
                int nodeNo = dt.Rows.Count > 0 ? Func.ConvertInt(dt.Rows[dt.Rows.Count - 1]["NodeNo"]) + 1 : 9;
                if (nodeNo > count)
                {
                    count = nodeNo;
                    ss[0] = new string[count];
                    ss[1] = new string[count];
                    ss[2] = new string[count];
                    ss[3] = new string[count];
                    for (int i = 0; i < count; i++)
                        ss[0][i] = ss[1][i] = ss[2][i] = ss[3][i] = "";
                }
                foreach (DataRow dr in dt.Rows)
                {
                    nodeNo = Func.ConvertInt(dr["NodeNo"]);
                    ss[0][nodeNo] = Func.ConvertStr(dr["NodeName"]);
                    ss[1][nodeNo] = Func.ConvertStr(dr["UserName"]);
                    ss[2][nodeNo] = Func.ConvertStr(dr["DateEnd"]);
                    ss[3][nodeNo] = Func.ConvertStr(dr["Memo"]);
                }
            }
            return ss;
        }

        #endregion

        #region Prov

        public static IDataProvider DB
        {
            get { return Func.UI.DB; }
        }

        public static int UserId
        {
            get { return Func.UI.UserId; }
        }

        private static FlowDefs flowDefs;

        /// <summary>
        /// Created on first read; the setter lets a caller replace the shared instance.
        /// </summary>
        public static FlowDefs FlowDefs
        {
            get
            {
                if (flowDefs == null)
                    flowDefs = new FlowDefs();
                return flowDefs;
            }
            set { flowDefs = value; }
        }

        #endregion
    }
}
