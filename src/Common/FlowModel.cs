/*
 * Turns database rows into objects for workflow runs, run steps, flow definitions, nodes, links
 * and module entries, plus a display/value pair. Each model class copies named columns out of a
 * DataRow in its constructor. Each collection class runs a stored query for one parent id and keys
 * the results by their ID. Child data loads on first read and is then cached: FlowRun.Steps,
 * FlowDef.Nodes and Links, and FlowNode.Col. Reading FlowDef.Nodes also loads Links and hooks each
 * link onto the Nexts and Prevs of its end nodes. FlowDefs caches definitions per flow id and
 * reloads one only when a newer version is asked for.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Normetro.Frame.Common
{
    //工作流程
    public class FlowRun
    {
        /// <summary>
        /// Identity of this run; it is also the argument Steps passes to FlowRunStep_Get.
        /// </summary>
        public int ID;
        public int TableId;
        public string RealTable;
        public int FlowId;
        public string RunName;
        public int UserId;
        public string UserName;
        public DateTime DateBeg;
        public DateTime DateEnd;
        public int PID;
        public int Status;
        public int DocId;
        public int Ver;

        /// <summary>
        /// Copies one column per field. The DataRow indexer throws ArgumentException if any listed
        /// column is missing from the row.
        /// </summary>
        public FlowRun(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            DocId = Func.ConvertInt(dr["DocId"]);
            TableId = Func.ConvertInt(dr["TableId"]);
            RealTable = Func.ConvertStr(dr["RealTable"]);
            FlowId = Func.ConvertInt(dr["FlowId"]);
            RunName = Func.ConvertStr(dr["RunName"]);
            UserId = Func.ConvertInt(dr["UserId"]);
            UserName = Func.ConvertStr(dr["RunName"]);
            DateBeg = Func.ConvertDate(dr["DateBeg"]);
            DateEnd = Func.ConvertDate(dr["DateEnd"]);
            PID = Func.ConvertInt(dr["PID"]);
            Status = Func.ConvertInt(dr["Status"]);
            Ver = Func.ConvertInt(dr["Ver"]);
        }

        /// <summary>
        /// Backing cache for Steps; null until the property is first read.
        /// </summary>
        FlowRunSteps steps;

        public FlowRunSteps Steps
        {
            //流程步骤
            get
            {
                // Loads only on the first read. Later reads return the same object, so steps
                // written to the database afterwards are not seen by this FlowRun instance.
                if (steps == null)
                {
                    steps = new FlowRunSteps();
                    steps.Search(ID);
                }

                return steps;
            }
        }

    }

    /// <summary>
    /// Holds the steps of one run twice: a dictionary keyed by step ID for the indexer, and the
    /// public Rows list in query order. Search fills both with the same objects.
    /// </summary>
    public class FlowRunSteps : System.Collections.IEnumerable
    {
        Dictionary<int, FlowRunStep> _rows = new Dictionary<int, FlowRunStep>();
        public List<FlowRunStep> Rows = new List<FlowRunStep>();

        public FlowRunStep this[int id]
        {
            get
            {
                // Throws KeyNotFoundException for an ID that Search did not load.
                return _rows[id];
            }
        }

        //执行查询
        public FlowRunSteps Search(int runId)
        {
            // Clearing both stores makes a repeated Search replace the earlier result instead of
            // appending to it.
            _rows.Clear();
            Rows.Clear();
            foreach (DataRow dr in Func.UI.DB.ExecuteDataTable("FlowRunStep_Get", runId).Rows)
            {
                FlowRunStep obj = new FlowRunStep(dr);
                // A duplicate step ID in the result makes Dictionary.Add throw, leaving only the
                // rows before it in both stores.
                _rows.Add(obj.ID, obj);
                Rows.Add(obj);
            }

            return this;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the dictionary values, whose order is not guaranteed; use Rows when query
            // order matters.
            return _rows.Values.GetEnumerator();
        }
    }

    public class FlowRunStep
    {
        public int ID;
        public int MasterId;
        public int StepNo;
        public int NodeId;
        public int UserId;
        public string UserName;
        public bool IsTop;
        public DateTime DateBeg;
        public DateTime DateEnd;
        public StepType StepType;
        public bool CanFetch;

        public FlowRunStep(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            MasterId = Func.ConvertInt(dr["MasterId"]);
            StepNo = Func.ConvertInt(dr["StepNo"]);
            NodeId = Func.ConvertInt(dr["NodeId"]);
            UserId = Func.ConvertInt(dr["UserId"]);
            UserName = Func.ConvertStr(dr["UserName"]);
            IsTop = Func.ConvertFlg(dr["IsTop"]);
            DateBeg = Func.ConvertDate(dr["DateBeg"]);
            DateEnd = Func.ConvertDate(dr["DateEnd"]);
            // The int is cast straight to the enum, so a number with no named member is kept as an
            // unnamed StepType value.
            StepType = (StepType)Func.ConvertInt(dr["StepType"]);
            CanFetch = Func.ConvertFlg(dr["CanFetch"]);
        }
    }

    /// <summary>
    /// Cache of flow definitions keyed by the flowId passed to Select, not by the ID read from the
    /// row.
    /// </summary>
    public class FlowDefs : System.Collections.IEnumerable
    {
        Dictionary<int, FlowDef> _rows = new Dictionary<int, FlowDef>();
        public FlowDef this[int id]
        {
            get
            {
                // Only returns definitions that Select has already loaded; any other id throws
                // KeyNotFoundException.
                return _rows[id];
            }
        }

        /// <summary>
        /// Returns the cached definition unless the caller asks for a newer version. Example:
        /// cached Ver 3; Select(id, 4) drops and reloads it, while Select(id, 3) or Select(id, 2)
        /// returns the cached one.
        /// </summary>
        public FlowDef Select(int flowId, int ver)
        {
            //版本不符
            if (_rows.ContainsKey(flowId))
                if (ver > _rows[flowId].Ver)
                    _rows.Remove(flowId);

            if (!_rows.ContainsKey(flowId))
            {
                // Runs when the id is absent or was dropped for being stale; the loaded row's own
                // Ver is stored, and a later Select compares against it.
                DataRow dr = Func.UI.DB.ExecuteDataRow("FlowDef_Get", flowId);
                _rows.Add(flowId, new FlowDef(dr));
            }

            return _rows[flowId];
        }


        public System.Collections.IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }
    }
    //工作流程定义
    public class FlowDef
    {
        public int ID;
        public int FlowTypeId;
        public int Ver;
        public string DefName;
        public string Remark;
        FlowNodes nodes;
        FlowLinks links;

        /// <summary>
        /// Only scalar columns are read here; nodes and links wait until Nodes or Links is first
        /// read.
        /// </summary>
        public FlowDef(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            FlowTypeId = Func.ConvertInt(dr["FlowTypeId"]);
            DefName = Func.ConvertStr(dr["DefName"]);
            Remark = Func.ConvertStr(dr["Remark"]);
            Ver = Func.ConvertInt(dr["Ver"]);
        }

        /// <summary>
        /// Goes through Nodes, so the first use triggers the node and link queries; an unknown node
        /// id throws KeyNotFoundException.
        /// </summary>
        public FlowNode this[int nodeId]
        {
            get
            {
                return Nodes[nodeId];
            }
        }

        //流程节点
        public FlowNodes Nodes
        {

            get
            {
                // The first read queries the nodes, then reads Links, which queries too, and adds
                // each link to Nexts of its MasterId node and Prevs of its NextId node. A link end
                // that is not among the nodes is skipped on that side only. Nexts, Prevs and Links
                // share the same FlowLink objects.
                if (nodes == null)
                {
                    nodes = new FlowNodes();
                    nodes.Search(ID);
                    foreach (FlowLink a in Links)
                    {
                        //正向关联
                        if (nodes.ContainsKey(a.MasterId))
                            nodes[a.MasterId].Nexts.Add(a);

                        //反向关联
                        if (nodes.ContainsKey(a.NextId))
                            nodes[a.NextId].Prevs.Add(a);
                    }

                }
                return nodes;
            }
        }

        //流程链接关系
        public FlowLinks Links
        {
            get
            {
                // Loaded once per FlowDef; Nodes depends on this being complete before it wires
                // nodes.
                if (links == null)
                {
                    links = new FlowLinks();
                    links.Search(ID);
                }
                return links;
            }
        }
    }

    //流程节点集合
    public class FlowNodes : System.Collections.IEnumerable
    {
        /// <summary>
        /// Nodes of one definition keyed by node ID; the private Rows list gets the same objects in
        /// query order.
        /// </summary>
        Dictionary<int, FlowNode> _rows = new Dictionary<int, FlowNode>();
        List<FlowNode> Rows = new List<FlowNode>();

        public FlowNode this[int id]
        {
            get
            {
                return _rows[id];
            }
        }

        //执行查询
        public FlowNodes Search(int flowId)
        {
            _rows.Clear();
            foreach (DataRow dr in Func.UI.DB.ExecuteDataTable("FlowNode_Get", flowId).Rows)
            {
                FlowNode obj = new FlowNode(dr);

                // A duplicate node ID makes Dictionary.Add throw and stops the load partway.
                _rows.Add(obj.ID, obj);
                Rows.Add(obj);
            }

            return this;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        /// <summary>
        /// FlowDef.Nodes uses this to skip link ends that point outside the loaded nodes.
        /// </summary>
        public bool ContainsKey(int id)
        {
            return _rows.ContainsKey(id);
        }
    }

    //流程节点
    public class FlowNode
    {
        public int ID;
        public int MasterId;
        public int NodeNo;
        public string NodeName;
        public bool CanEnd;
        public SyncType SyncType;
        public bool MustMerg;
        public BackType BackType;
        public UserFilter UserFilter;
        public UserSelect UserSelect;
        public TopType TopType;
        public bool CanEditTop;
        public SignType SignType;
        public SignDispType SignDispType;
        public bool CanSkip;
        public string ProcNext;
        public string ProcBack;
        public string ProcFetch; //取回

        /// <summary>
        /// DataFilter, TopName, All and AllName are set only by GetFilter; before that they hold
        /// their default values.
        /// </summary>
        public string DataFilter;
        public string Top;
        public string TopName;
        public string All;
        public string AllName;

        /// <summary>
        /// Start empty and are filled only by the wiring in FlowDef.Nodes, so a FlowNode built on
        /// its own has no links.
        /// </summary>
        public FlowLinks Nexts = new FlowLinks();
        public FlowLinks Prevs = new FlowLinks();

        public FlowNode(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            MasterId = Func.ConvertInt(dr["MasterId"]);
            NodeNo = Func.ConvertInt(dr["NodeNo"]);
            NodeName = Func.ConvertStr(dr["NodeName"]);
            CanEnd = Func.ConvertFlg(dr["CanEnd"]);
            // Like the other enum fields below, a raw int is cast without a range check.
            SyncType = (SyncType)Func.ConvertInt(dr["SyncType"]);
            MustMerg = Func.ConvertFlg(dr["MustMerg"]);
            BackType = (BackType)Func.ConvertInt(dr["BackType"]);
            UserFilter = (UserFilter)Func.ConvertInt(dr["UserFilter"]);
            UserSelect = (UserSelect)Func.ConvertInt(dr["UserSelect"]);
            TopType = (TopType)Func.ConvertInt(dr["TopType"]);
            CanEditTop = Func.ConvertFlg(dr["CanEditTop"]);
            SignType = (SignType)Func.ConvertInt(dr["SignType"]);
            SignDispType = (SignDispType)Func.ConvertInt(dr["SignDispType"]);
            CanSkip = Func.ConvertFlg(dr["CanSkip"]);
            ProcNext = Func.ConvertStr(dr["ProcNext"]);
            ProcBack = Func.ConvertStr(dr["ProcBack"]);
            ProcFetch = Func.ConvertStr(dr["ProcFetch"]);
        }

        //是否支持回退
        public bool ContainBack(BackType type)
        {
            // Treats BackType as bit flags. Example: BackType 3 with type 2 gives 3 & 2 = 2, so
            // true; with type 4 gives 0, so false. If type has several bits, one shared bit is
            // enough.
            return ((int)BackType & (int)type) > 0;
        }

        //初始化数据权限
        public void GetFilter(int busId)
        {
            // Resets the strings, then runs FlowNode_GetFilter with the business id, this node's
            // ID and the current user's id, and reads the first row of the first table. An empty
            // result throws IndexOutOfRangeException.
            All = AllName = Top = TopName = "";
            DataSet ds = Func.UI.DB.ExecuteTrans("FlowNode_GetFilter", busId, ID, Func.UI.UserId);
            DataRow dr = ds.Tables[0].Rows[0];
            DataFilter = dr["Filter"].ToString();
            TopName = dr["TopName"].ToString();
            All = dr["AllSQL"].ToString();
            AllName = dr["AllName"].ToString();
        }

        #region 节点权限

        //节点权限列表
        public Dictionary<int, int> _col;
        /// <summary>
        /// Maps column id to a permission code built in SQL as canvisit + 2*canedit; for example,
        /// visit 1 and edit 1 give 3, visit only gives 1, and edit only gives 2. It loads once,
        /// with :1 bound to this node's ID. Setting the public _col to null forces a reload, and a
        /// duplicate colid throws.
        /// </summary>
        public Dictionary<int, int> Col
        {
            get
            {
                if (_col == null)
                {
                    _col = new Dictionary<int, int>();
                    DataTable dt = Func.UI.DB.ExecuteDataSetStr("select colid,canvisit+2*canedit pers from FlowNodeCol where masterid=:1", ID).Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        _col.Add(Func.ConvertInt(dr["colid"]), Func.ConvertInt(dr["pers"]));
                    }
                }
                return _col;
            }
        }

        #endregion

    }

    //流程链接集合
    public class FlowLinks : System.Collections.IEnumerable
    {
        /// <summary>
        /// Links keyed by link ID; used both for a definition's full link set and for each node's
        /// Nexts and Prevs.
        /// </summary>
        Dictionary<int, FlowLink> _rows = new Dictionary<int, FlowLink>();

        public FlowLink this[int id]
        {
            get
            {
                return _rows[id];
            }
        }

        //执行查询
        public FlowLinks Search(int flowId)
        {
            // Clears first so a repeated Search replaces the set.
            _rows.Clear();

            foreach (DataRow dr in Func.UI.DB.ExecuteDataTable("FlowLink_Get", flowId).Rows)
            {
                FlowLink obj = new FlowLink(dr);
                _rows.Add(obj.ID, obj);
            }

            return this;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        /// <summary>
        /// Used by FlowDef.Nodes to build Nexts and Prevs. Adding a link whose ID is already
        /// present throws ArgumentException.
        /// </summary>
        public void Add(FlowLink a)
        {
            _rows.Add(a.ID, a);
        }
    }

    //流程链接
    public class FlowLink
    {
        public int ID;
        public int MasterId;
        public string Prev;
        public int NextId;
        public string Next;
        public string Cond;
        /// <summary>
        /// Not read from the row; it starts at -1 and only changes when outside code assigns it,
        /// and CondStr reads it.
        /// </summary>
        public int CondFlag = -1;//标记

        public FlowLink(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            MasterId = Func.ConvertInt(dr["MasterId"]);
            Prev = Func.ConvertStr(dr["Prev"]);
            NextId = Func.ConvertInt(dr["NextId"]);
            Next = Func.ConvertStr(dr["Next"]);
            Cond = Func.ConvertStr(dr["Cond"]);
        }

        public string CondStr
        {
            // Below 0 gives an empty string, exactly 0 gives the 条件不符 note, and any value of 1 or
            // more gives 条件符合. Example: CondFlag 5 yields the 条件符合 text.
            get { return CondFlag < 0 ? "" : CondFlag < 1 ? "（条件不符）" : "（条件符合）"; }
        }
    }

    /// <summary>
    /// Pairs a display object with a value and an optional id. ToString returns the display, so
    /// list controls show it; the parameterless constructor leaves it null, and ToString then
    /// throws NullReferenceException.
    /// </summary>
    public class DV
    {
        public DV()
        {
        }

        public DV(object disp, object val)
        {
            this.disp = disp;
            this.val = val;
        }

        public DV(object disp, object val, object id)
        {
            this.disp = disp;
            this.val = val;
            this.id = id;
        }

        object disp;
        object val;
        object id;

        public object Display
        {
            get { return disp; }
            set { disp = value; }
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }

        public object ID
        {
            get { return id; }
            set { id = value; }
        }

        public override string ToString()
        {
            return disp.ToString();
        }
    }

    public class Module
    {
        public int ID;
        public string ModuleName;
        public string DispName;
        public int ModuleLevel;
        public string AllLevel;
        public int ActionType;

        public Module(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            ModuleName = Func.ConvertStr(dr["ModuleName"]);
            DispName = Func.StrConv(Func.ConvertStr(dr["DispName"]));
            ModuleLevel = Func.ConvertInt(dr["ModuleLevel"]);
            // A direct cast, unlike the other fields: a DBNull or non-string value throws
            // InvalidCastException.
            AllLevel = (string)dr["AllLevel"];
            ActionType = Func.ConvertInt(dr["ActionType"]);
        }

        public string DispTree
        {
            get
            {
                return (ModuleLevel == 1 ? "" : (ModuleLevel == 2 ? "└" : "　└")) + DispName;
            }
        }
    }
}
