/*
 * Holds cached session configuration: lookup collections, a dictionary of system parameter strings
 * keyed by code, and lists built from those parameters. GetSysVar is the hub. It fetches each
 * parameter once, from local settings and a local database in offline POS mode or from a stored
 * procedure otherwise, and caches it in Parms. The typed getters (GetSysInt, GetSysFlg,
 * GetSysMoney, GetSysArr, GetSysHas) only convert that cached string. StatusDts and the StyleInfo
 * lists are built on first read and kept, so OnRefresh clears both the collections and these lazy
 * fields before changed settings can take effect.
 */
#region << NameSpaces >>

using System;
using System.Collections.Generic;
using Normetro.Frame.WinUI;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;

#endregion

namespace Normetro.Frame.Common
{
    public class FrameManager
    {
        public Tables Tables = new Tables();
        public Columns Columns = new Columns();
        public Statuses Statuses = new Statuses();
        public Modules Modules = new Modules();
        public Dictionary<int, string> Parms = new Dictionary<int, string>();
        public RdlcViewers RdlcViewers = new RdlcViewers();
        public AttribDefs AttribDefs = new AttribDefs();
        public ParmPres ParmPres = new ParmPres();

        /// <summary>
        /// Replaces every cache with a new empty instance and nulls the lazy fields, so the next
        /// read of each one reloads from its source. It also clears static caches on Table,
        /// FlowEngine and FormBase.
        /// </summary>
        public void OnRefresh()
        {
            Tables = new Tables();
            Columns = new Columns();
            Statuses = new Statuses();
            Modules = new Modules();
            Parms = new Dictionary<int, string>();
            AttribDefs = new AttribDefs();
            RdlcViewers = new RdlcViewers();
            ParmPres = new ParmPres();
           
            Table.SMSData = null;
            _sts = null;
            FlowEngine.FlowDefs = null;//refresh 保存单据流程定义

            //款式信息refresh
            _styleInfo = _styleInfoFront = _styleInfoRpt = null;
            FormBase.IMAGES = new System.Collections.Hashtable();
        }
        /// <summary>
        /// Key into Statuses whose child entries supply the names shown for each retail type in
        /// StatusDts.
        /// </summary>
        public int StatusId = 120; //零售单据状态

        FixedList _sts;
        public FixedList StatusDts
        {
            get
            {
                // Built once. Normal is offered first. Full and Gift depend on the first and
                // second characters of parameter 3975 being "1". Return is added only when
                // parameter 3930 converts to 0, and Order only when flag 3979 is set. Any type
                // with no matching child under the status is skipped. Example: mode "10", 3930 = 0
                // and 3979 off gives Normal, Full, Return.
                if (_sts == null)
                {
                    _sts = new FixedList();
                    Status status = Statuses[StatusId];
                    StatuseDts sts = status.Children;
                    if (sts.Contains2((int)RetailType.Normal))
                        _sts.Add((int)RetailType.Normal, status[(int)RetailType.Normal].StatusName);
                    string mode = GetSysVar(3975);//开启的模式 单据状态等于iscancel
                    // A mode shorter than two characters, including an empty value, adds neither
                    // Full nor Gift.
                    if (mode.Length >= 2)
                    {
                        if (mode.Substring(0, 1) == "1" && sts.Contains2((int)RetailType.Full))
                            _sts.Add((int)RetailType.Full, status[(int)RetailType.Full].StatusName);
                        if (mode.Substring(1, 1) == "1" && sts.Contains2((int)RetailType.Gift))
                            _sts.Add((int)RetailType.Gift, status[(int)RetailType.Gift].StatusName);
                    }
                    if (GetSysInt(3930) == 0 && sts.Contains2((int)RetailType.Return))
                        _sts.Add((int)RetailType.Return, status[(int)RetailType.Return].StatusName);
                    if (GetSysFlg(3979) && sts.Contains2((int)RetailType.Order))
                        _sts.Add((int)RetailType.Order, status[(int)RetailType.Order].StatusName);
                }
                return _sts;
            }
            // The setter lets CreateOffStatus install a ready list; the getter then returns it
            // until OnRefresh nulls it.
            set { _sts = value; }
        }

        public bool HasRetailType(int status) { return StatusDts.ContainsKey(status); }
        /// <summary>
        /// Offline counterpart of StatusDts. It uses the same parameter rules but fixed names and
        /// no check against the status children, then stores the result through the StatusDts
        /// setter.
        /// </summary>
        public void CreateOffStatus()
        {
            FixedList sts = new FixedList();
            sts.Add((int)RetailType.Normal, "正常");
            string mode = GetSysVar(3975);
            if (mode.Length >= 2)
            {
                if (mode.Substring(0, 1) == "1") sts.Add((int)RetailType.Full, "全额");
                if (mode.Substring(1, 1) == "1") sts.Add((int)RetailType.Gift, "赠品");
            }
            if (GetSysInt(3930) == 0) sts.Add((int)RetailType.Return, "退货");
            if (GetSysFlg(3979)) sts.Add((int)RetailType.Order, "客订");
            StatusDts = sts;
        }
        public decimal GetSysMoney(int parmCode)
        {
            return Func.ConvertMoney(GetSysVar(parmCode), 0);
        }
        public int GetSysInt(int parmCode)
        {
            return Func.ConvertInt(GetSysVar(parmCode), 0);
        }
        public int GetSysInt(int parmCode, int def)
        {
            return Func.ConvertInt(GetSysVar(parmCode), def);
        }
        public bool GetSysFlg(int parmCode)
        {
            return Func.ConvertFlg(GetSysVar(parmCode));
        }
        /// <summary>
        /// Loads many user-specific values in one query. Column 1 of each row is the parameter code
        /// and column 0 its value. Codes already in Parms keep their cached value, so earlier loads
        /// win. The whole query is skipped when flag is already a key in Parms.
        /// </summary>
        public void GetUserVars(int flag, string codes)
        {
            if (!Parms.ContainsKey(flag))
            {
                DataTable dt = Func.UI.DB.GetUserVars(codes, Func.UI.UserId);
                foreach (DataRow dr in dt.Rows)
                {
                    int key = Func.ConvertInt(dr[1]);
                    if (!Parms.ContainsKey(key)) Parms.Add(key, Func.ConvertStr(dr[0]));
                }
            }
        }
        public string GetSysVar(int parmCode)
        {
            // Whatever value comes back, empty included, is cached. A parameter missing from the
            // source is therefore not queried again until RemoveVar or OnRefresh clears it.
            if (!Parms.ContainsKey(parmCode))
            {
                string val = "";
                if (FormBase.User.OffPos)  //获取单机模式参数变量
                {
                    // Offline mode checks local app settings, keyed by the code's text, first. It
                    // reads the local sysparm table only when that setting is empty.
                    val = FormBase.GetAppSet(parmCode.ToString());  //先判断本地配置文件是否已经保存
                    if (string.IsNullOrEmpty(val))  //本地文件没有保存去数据中查找
                    {
                        val = Normetro.Frame.WinUI.OffPosMain.Instance.SDB.ExecuteScalar("select parmvalue from sysparm where parmcode='{0}'", parmCode);
                    }
                }
                else
                {
                    val = Func.UI.DB.ExecuteScalar("SysParm_Get", parmCode, Func.UI.UserId);
                }
                // Two threads (runs of ticked list rows) may read the same parameter at once.
                lock (Parms) Parms[parmCode] = val;
            }
            return Parms[parmCode];
        }
        public string[] GetSysArr(int parmCode)
        {
            string val = GetSysVar(parmCode);
            // When Func.IsNull reports the value as null, an empty array is returned. Otherwise
            // "a,b" yields ["a", "b"].
            return Func.IsNull(val) ? new string[0] : val.Split(',');
        }
        public void RemoveVar(params int[] codes)
        {
            // Removing codes forces the next GetSysVar for each of them to query its source again.
            foreach (int code in codes) if (Parms.ContainsKey(code)) Parms.Remove(code);
        }
        public bool GetSysHas(int parmCode) { return !Func.IsNull(GetSysVar(parmCode)); }
        public bool SetSysVar(int parmCode, object parmValue)
        {
            try
            {
                string val = "";
                // Booleans are stored as "1" or "0"; anything else goes through Func.ConvertStr.
                if (parmValue is bool) val = (bool)parmValue ? "1" : "0";
                else val = Func.ConvertStr(parmValue);
                // The database write happens only when the code is uncached or its value differs.
                // If the write throws, the catch returns false before Parms changes, so the cache
                // keeps its old value.
                if (!Parms.ContainsKey(parmCode) || Parms[parmCode] != val) Func.UI.DB.ExecuteNonQuery("SysParm_Set", parmCode, val, Func.UI.UserId);
                if (!Parms.ContainsKey(parmCode)) Parms.Add(parmCode, val);
                else Parms[parmCode] = val;
                return true;
            }
            catch { return false; }
        }

        private List<String> _styleInfo;
        public List<String> StyleInfo
        {
            get
            {
                if (_styleInfo == null)
                    _styleInfo = new List<string>(GetSysVar(3031).Split(','));
                return _styleInfo;
            }
        }

        private List<String> _styleInfoFront;
        public List<String> StyleInfoFront
        {
            get
            {
                if (_styleInfoFront == null)
                    _styleInfoFront = new List<string>(GetSysVar(3032).Split(','));
                return _styleInfoFront;
            }
        }

        private List<String> _styleInfoRpt;
        public List<String> StyleInfoRpt
        {
            get
            {
                if (_styleInfoRpt == null)
                    _styleInfoRpt = new List<string>(GetSysVar(3033).Split(','));
                return _styleInfoRpt;
            }
        }
    }
}
