using System;
using System.Collections.Generic;
using System.Data;

namespace Normetro.Frame.Common
{
    #region 子表
    /// <summary>
    /// Holds the settings of one sub-table as read from a single DataRow; the row must have every
    /// column read below, or the indexer access fails.
    /// </summary>
    public class SubTable
    {
        public int TableId; //子表id
        public string DispName; //菜单名称
        public int ColumnId; //关联键
        public string FullName; //完整名称
        public bool Ones;//数据超过1行
        public bool NotSave;//不允许保存
        public string IsDel;//是否真删除
        public string Filter;//自定义过滤/*{9}*/
        public Builder B; //子表SQL构造器 GetMasterQ.EndUpdate(_)填充数据  GetMaster填充数据
        public bool NotSave_Orig;//原始权限
        public Normetro.Frame.WinUI.ISubTable ISubTable;

        public SubTable(DataRow dr)
        {
            TableId = Func.ConvertInt(dr["TableId"]);
            DispName = Func.StrConv(Func.ConvertStr(dr["DispName"]));
            ColumnId = Func.ConvertInt(dr["ColumnId"]);
            FullName = Func.StrConv(Func.ConvertStr(dr["FullName"]));
            Ones = Func.ConvertFlg(dr["Ones"]);
            NotSave = Func.ConvertFlg(dr["NotSave"]);
            IsDel = Func.ConvertStr(dr["IsDel"]);
            Filter = Func.ConvertStr(dr["Filter"]);
            //子表权限备份
            NotSave_Orig = NotSave;
            if (Filter.StartsWith("/*") && Filter.EndsWith("*/"))
            {
                object o = Func.UI.CreateInstanceNull(Filter.Substring(2, Filter.Length - 4));
                 // The created object is kept only when it implements ISubTable; anything else,
                 // including a null result, is dropped.
                 if (o is Normetro.Frame.WinUI.ISubTable)
                    ISubTable = (Normetro.Frame.WinUI.ISubTable)o;
            }
        }
    }

    public class SubTables : System.Collections.IEnumerable
    {
        /// <summary>
        /// Both dictionaries hold the same SubTable objects, keyed by TableId and by DispName, and
        /// only Add fills them.
        /// </summary>
        private Dictionary<int, SubTable> _rows;
        private Dictionary<string, SubTable> _rows2;

        /// <summary>
        /// 构造集合
        /// </summary>
        public SubTables()
        {
            _rows = new Dictionary<int, SubTable>();
            _rows2 = new Dictionary<string, SubTable>();
        }
        /// <summary>
        /// 构造集合并加载子表
        /// </summary>
        /// <param name="tableid"></param>
        public SubTables(int tableid) : this()
        {
            GetSubTable(tableid);
        }
        /// <summary>
        /// 添加子表
        /// </summary>
        /// <param name="SubTable"></param>
        public void Add(SubTable SubTable)
        {
            // Dictionary.Add throws when the key already exists, so a repeated TableId or DispName
            // stops the load.
            _rows.Add(SubTable.TableId, SubTable);
            _rows2.Add(SubTable.DispName, SubTable);
        }

        /// <summary>
        /// 判断子表是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }
        public bool Contains2(string DispName)
        {
            return _rows2.ContainsKey(DispName);
        }
 
        public int Count
        {
            get
            {
                return _rows.Count;
            }
        }

        /// <summary>
        /// Walks the values in enumeration order until the counter reaches index, so the cost is
        /// linear; a negative or too-large index returns null.
        /// </summary>
        public SubTable GetIndex(int index)
        {
            int i = 0;
            foreach (SubTable d in _rows.Values)
                if (i++ == index)
                    return d;
            return null;
        }

        /// <summary>
        /// Returns null rather than throwing when no sub-table has this id.
        /// </summary>
        public SubTable this[int id]
        {
            get
            {
                if (_rows.ContainsKey(id))
                    return _rows[id];
                else
                    return null;
            }
        }

        #region IEnumerable 成员

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// 获取子表列表
        /// </summary>
        /// <param name="tableid"></param>
        public SubTables GetSubTable(int tableid)
        {
            // Uses only the first result table, adds one SubTable per row, and returns this so it
            // can be chained after construction.
            DataSet ds = Func.UI.DB.ExecuteTrans("SysSubTable_Get",0,0, tableid);
            foreach (DataRow dr in ds.Tables[0].Rows)
                Add(new SubTable(dr));

            return this;
        }

    }
    #endregion
}
