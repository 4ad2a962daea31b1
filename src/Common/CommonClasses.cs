/*
 * Loads table definitions and attribute definitions from the database, caches them, and reshapes
 * each table's columns according to its id, system settings and the current user. Tables keeps one
 * dictionary keyed by id and one keyed by name, and the two must always change together. Its
 * indexers load a missing table on first access and cache a null entry when the lookup fails, so a
 * repeated miss does not query again. Columns are always built with GetTableCols before
 * GetTableSpecail, which renames, removes and inserts columns and may itself look up other tables
 * through the indexers. AttribDefs loads its attribute dictionaries lazily, keyed by attribute
 * field name.
 */
using System;
using System.Collections;
using System.Data;
using Normetro.Frame.WinUI;
using System.Collections.Generic;

namespace Normetro.Frame.Common
{
    #region 业务表集合
    /// <summary>
    /// Null values in the dictionaries mark cached misses, so enumeration, Count and Contains(int)
    /// also see ids or names whose table was never found.
    /// </summary>
    public class Tables : IEnumerable
    {
        /// <summary>
        /// Keyed by Table.ID. It also holds negative keys that the string indexer adds for names it
        /// could not find.
        /// </summary>
        private Dictionary<int, Table> _rows;
        /// <summary>
        /// Keyed by TableName as stored on the table. The string indexer upper-cases its argument,
        /// so it finds an entry only when the stored name is upper case.
        /// </summary>
        private Dictionary<string, Table> _rows2;

        public Tables()
        {
            _rows = new Dictionary<int, Table>();
            _rows2 = new Dictionary<string, Table>();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id or name, so callers check the cache before
        /// adding.
        /// </summary>
        public void Add(Table table)
        {
            if (table != null)
            {
                _rows.Add(table.ID, table);
                _rows2.Add(table.TableName, table);   //表名
            }
        }

        /// <summary>
        /// The int indexer supplies the name. For an uncached id it queries and caches first. For a
        /// cached miss t is null and the placeholder stays.
        /// </summary>
        public void Remove(int id)
        {
            Table t = this[id];
            if (t != null)
            {
                _rows.Remove(id);
                _rows2.Remove(t.TableName);
            }
        }

        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }

        public bool Contains(string tableName)
        {
            return _rows2.ContainsKey(tableName);
        }

        public bool Contains(Table table)
        {
            // ContainsValue scans every value, unlike the keyed lookups.
            return _rows.ContainsValue(table);
        }

        /// <summary>
        /// Counts cached-miss placeholders as well as real tables.
        /// </summary>
        public int Count
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// On a miss it loads by id with an empty name. If nothing is found it stores null both
        /// under the id and under the id's text; for example this[999] stores _rows[999] and
        /// _rows2["999"], and the next call returns null without a query.
        /// </summary>
        public Table this[int id]
        {
            get
            {
                if (!_rows.ContainsKey(id))
                {
                    Table table = GetTable(id, "");
                    if (table != null)
                        Add(table);
                    else
                    {
                        _rows.Add(id, null);   //不存在的加上
                        _rows2.Add(id.ToString(), null);
                    }
                }
                // If the loaded table's ID differs from the requested id, it was added under its
                // own ID and this lookup returns null.
                if (_rows.ContainsKey(id))
                    return _rows[id];
                else
                    return null;
            }
        }

        /// <summary>
        /// The name is upper-cased before every lookup, and a null name throws at ToUpper. A miss
        /// queries with id 0 and the name.
        /// </summary>
        public Table this[string tableName]
        {
            get
            {
                tableName = tableName.ToUpper();
                if (!_rows2.ContainsKey(tableName))
                {
                    Table table = GetTable(0, tableName);
                    if (table != null)
                        Add(table);
                    else
                    {
                        // Negative keys stand in for tables looked up by name and not found, so
                        // later lookups of the same name hit the cache instead of querying again.
                        // With three cached entries the key is -3. After a removal the count can
                        // repeat an existing negative key, so the next free key below it is taken.
                        int missKey = -_rows.Count;
                        while (_rows.ContainsKey(missKey))
                            missKey--;
                        _rows.Add(missKey, null);   //不存在的加上
                        _rows2.Add(tableName, null);
                    }
                }

                // If the loaded table's TableName differs from the upper-cased argument, it is
                // cached under its own name and this call returns null.
                if (_rows2.ContainsKey(tableName))
                    return _rows2[tableName];
                else
                    return null;
            }
        }

        /// <summary>
        /// Yields values in id-map order, including null placeholders, so callers must check each
        /// item for null.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        /// <summary>
        /// Calls the SysTable_Get procedure with the user id, the id and the name. Result set 0
        /// holds the table row and result set 1 its column rows. Only the first table row is used.
        /// </summary>
        private Table GetTable(int id, string tableName)
        {
            DataSet ds = Func.UI.DB.ExecuteTransMT("SysTable_Get", 2, new object[] { Func.UI.UserId, id, tableName });
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;

            DataRow dr = ds.Tables[0].Rows[0];
            Table table = new Table(dr);
            // Select() with no filter passes every row of result set 1 as a column of this table.
            GetTableCols(table, ds.Tables[1].Select());
            // Runs after the columns exist because it edits them, and before the indexer caches
            // the table.
            GetTableSpecail(table);
            return table;
        }

        /// <summary>
        /// Adjusts a freshly built table in place, in this order: filters attribute columns for a
        /// fixed set of ids, inserts attribute and style columns for matrix tables, changes joins
        /// and filters by id, system setting and user, and finally adds report-only dynamic
        /// columns.
        /// </summary>
        private void GetTableSpecail(Table t)
        {
            #region 从属性目录读取属性字段描述

            //进存淌，文档明细
            if (t.ID == 327 || t.ID == 335 || t.ID == 297 || t.ID == 270 || t.ID == 224 || t.ID == 2521
              || t.ID == 947 || t.ID == 948 || t.ID == 949)
            {
                // Picks the definition source by id: 270 uses RowsPro, 224 uses RowsBuy, 947 to
                // 949 use RowsMat, and the other listed ids use Rows.
                Dictionary<string, AttribDef> dic = null;
                if (t.ID == 270)
                    dic = Func.UI.FM.AttribDefs.RowsPro;
                else if (t.ID == 224)
                    dic = Func.UI.FM.AttribDefs.RowsBuy;
                else if (t.ID == 947 || t.ID == 948 || t.ID == 949)
                    dic = Func.UI.FM.AttribDefs.RowsMat;
                else
                    dic = Func.UI.FM.AttribDefs.Rows;

                // Walks backwards so that removing the current column leaves the indexes still to
                // be visited unchanged.
                for (int i = t.Columns.Count - 1; i >= 0; i--)
                {
                    Column c = t.Columns.GetByIndex(i);   //rows里和dic一样
                    if (dic.ContainsKey(c.ColumnName))
                    {
                        // A column matching an enabled definition is kept only when it has some
                        // permission bits. Kept columns take their display name from the
                        // definition.
                        if (c.PermisType > 0)   //保留允许操作属性字段(不止包含1-8、并属性字段为非操作和插入型)
                        {
                            //如果是attrib字段自动构建描述(指从需使用的字段中筛选)
                            AttribDef ad = dic[c.ColumnName];
                            c.DispName = ad.DefName;

                            // Table 2521 keeps its own permission bits. The other listed tables
                            // have InsertDisp, ModifyDisp, ListDisp and SearchDisp OR-ed in.
                            if (t.ID != 2521)   
                            {
                                //属性字段增加搜搜、借出、查询项、数据型、缺省准则任意值
                                c.PermisType |= (int)(PermisType.InsertDisp | PermisType.ModifyDisp | PermisType.ListDisp | PermisType.SearchDisp);
                            }

                            if (ad.IsRequired)   //必填属性
                                c.PropType |= (int)PropType.Required;
                            if (ad.IsCube)  //数据项
                                c.PropType |= 64;
                        }
                        else   //取消
                            t.Columns.Remove(c);
                    }
                    else if (c.IsAttrib)  //过滤掉attrib字段：保留attrib和非attrib式的相同字段如foreigntablename
                        t.Columns.Remove(c);
                }
            }
            #endregion

            ////矩阵表
            if (t.IsMatrix)
            {
                // Inserted columns sort just before CREATETIME when it exists. For example,
                // CREATETIME at SortId 500 gives a base of 490.
                int sortBase = 1000;   //插入尺寸矩阵列的排序起始
                if (t.ContainsName("CREATETIME"))
                    sortBase = t["CREATETIME"].SortId - 10;

                int fkSkuId = 213;  //外键ID

                if (t.IsSkuMode || t.IsStyleMode)
                {
                    // Generated columns get negative ids starting at -100. Because id is
                    // incremented before the SortId is computed, the first column has ID -100 and
                    // SortId base - 99, which is 391 for a base of 490.
                    int id = -100;
                    // Attributes listed in StyleInfoFront are positioned relative to
                    // ColStyleName's sort position when that column exists.
                    int sortBaseFront = t.ColStyleName == null ? sortBase : t.ColStyleName.SortId;

                    //货品属性
                    foreach (AttribDef ad in Func.UI.FM.AttribDefs.RowsDtl.Values)
                    {
                        Column c = new Column();
                        // Each generated name has the form "<ColSkuId>;<AttrbNo>" and joins
                        // through foreign key 213 as a left join.
                        c.ColumnName = t.ColSkuId + ";" + ad.AttrbNo;
                        c.DispName = ad.DefName;
                        c.FullName = t.TableName + "." + c.ColumnName;
                        c.FkId = fkSkuId;
                        c.PermisType = 20;
                        c.InputType = InputType.ForeignKey;
                        c.JoinType = JoinType.LEFT_JOIN;
                        c.RefType = RefType.Noaction;
                        c.DataType = DataType.Guid;
                        c.ColWidth = 60;
                        c.ID = id++;
                        if (Func.UI.FM.StyleInfoFront.Contains(ad.AttrbNo))
                            c.SortId = sortBaseFront + id;   //属性排在前面
                        else
                            c.SortId = sortBase + id;

                        c.Table = t;
                        t.Columns.Insert(c);
                    }

                    //款式资料 
                    if (Func.UI.FM.StyleInfo.Count > 0)
                    {
                        // Loaded through this collection's indexer, so table 327 is fetched and
                        // cached here if it is not cached yet.
                        Table t2 = this[327]; //款式表
                        foreach (string info in Func.UI.FM.StyleInfo)  //可显示的资料 
                        {
                            string key = info;
                            // Only keys that exist as columns of table 327 are copied. Missing
                            // ones are skipped silently.
                            Column c2 = t2[key];   //指定款式

                            if (c2 != null)
                            {
                                Column c = c2.Copy();
                                //复制字段
                                c.ColumnName = t.ColSkuId + ";" + key; //指定款式下全部加上 t.colStyleId + ";" ，而不指定款式的用 t.ColSkuId + ";"
                                c.FullName = t.TableName + "." + c.ColumnName;
                                c.PermisType = 20;
                                c.ColWidth = 80;
                                // Continues the id counter from the attribute loop, so ids and
                                // sort offsets keep increasing across both loops.
                                c.ID = id++;
                                if (Func.UI.FM.StyleInfoFront.Contains(key))
                                    c.SortId = sortBaseFront + id;
                                else
                                    c.SortId = sortBase + id;

                                c.Table = t;
                                t.Columns.Insert(c);
                            }
                        }
                    }
                }
            }

            //调拨单
            if (t.ID == 89 || t.ID == 92)
            {
                //开启多仓模式
                if (Func.UI.FM.GetSysFlg(4020))
                    t[t.ID == 89 ? "ORIG" : "DEST"].JoinType = JoinType.INNER_JOIN;
            }

            //物料管理参数(销售订单)
            if (t.ID == 732 || t.ID == 37 || t.ID == 912)
            {
                //初始化仓位
                int iniStore = Func.UI.FM.GetSysInt(4082);
                // The STOREID foreign key depends on system setting 4082: 0 selects 311, 1 selects
                // 320, and any other value keeps the loaded FkId.
                Column c = t["STOREID"];
                if (iniStore == 0)
                    c.FkId = 311;
                else if (iniStore == 1)
                    c.FkId = 320;

                //供应商自动控制客户需经过审核
                int supplierControlAudit = Func.UI.FM.GetSysInt(4080);
                // Adds a BuyerId != ParentId condition to the STOREID cascade filter and to the
                // table's data filter, joined onto any existing condition.
                if (supplierControlAudit != 0 && FormBase.User.IsBuyer)   //0不控制
                {
                    c.CascadeFilter = Func.JoinCondNoAnd(c.CascadeFilter, c.ForeignTable.TableName + ".BuyerId!=" + FormBase.User.ParentId);
                    t.DataFilter = Func.JoinCondNoAnd(t.DataFilter, "t1.BuyerId!=" + FormBase.User.ParentId);
                }
            }

            //专柜时款式只读自己的？
            if (t.ID == 327)//款式定义
            {
                //专柜时款式只读自己的
                if (FormBase.User.IsBuyer)
                    t.DataFilter = "DEFSTYLE.CREATEID=" + FormBase.User.ID;//专柜有新增款式权限(非手工列表)，客户可见款式单中不可为其他专柜下的款式
            }

            // Brand filters apply only when the user has a Brands value. Table 335 reuses it with
            // DEFBRANDVIEW.ID replaced by DEFSTYLEVIEW.ATTRIB1.
            if (!string.IsNullOrEmpty(FormBase.User.Brands))
            {
                if (t.ID == 220)
                    t.DataFilter = Func.JoinCondNoAnd(t.DataFilter, FormBase.User.Brands);
                else if (t.ID == 1568)
                    t.DataFilter = Func.JoinCondNoAnd(t.DataFilter, FormBase.User.Brands2);
                else if (t.ID == 335)
                    t.DataFilter = Func.JoinCondNoAnd(t.DataFilter, FormBase.User.Brands.Replace("DEFBRANDVIEW.ID", "DEFSTYLEVIEW.ATTRIB1"));
            }

            //把专柜视图动作类型改为只读，如果需要用可修改表列表
            if (t.TableName.StartsWith("DEFCOLUMNCUBE") || Const.SYSTABLEID.Contains(t.ID) || t.ID == 371)
                t.ActionType = t.ActionType1;

            //外连接
            if (t.IsRpt && !string.IsNullOrEmpty(t.Loading))
            {
                // In reports with Loading set, searchable foreign columns whose foreign table has
                // a data filter become left joins.
                foreach (Column c in t.Columns)
                {
                    if (c.IsSearchDisp && c.IsForeign && !string.IsNullOrEmpty(c.ForeignTable.DataFilter))  //有条件时，由于涉及到查询，直接做成左链接表
                        c.JoinType = JoinType.LEFT_JOIN;
                }
            }

            //矩阵合并
            int baseCId = -200, cId = 0;
            // Memo must match this exact text. Each size group name for the current CID becomes a
            // dynamic column C1, C2 and so on, taken in sizegcode order.
            if (t.IsRpt && t.Memo == "矩阵合并")
            {
                DataSet ds = Func.UI.DB.ExecuteDataSetStr("select sizegname from defsizeg where cid=:1 and isdel=0 order by sizegcode", new object[] { Func.UI.CID });
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // The counter is incremented before use, so the first column gets ID -199 and
                    // SortId 1801.
                    baseCId++;
                    cId++;
                    Column c = new Column();
                    c.ID = baseCId;
                    c.ColumnName = "C" + cId;
                    c.DispName = dr[0].ToString();
                    c.FullName = t.TableName + "." + c.ColumnName;
                    c.DataType = DataType.String;
                    c.SortId = 2000 + baseCId;

                    //挪到动态列
                    c.OrientType = OrientType.DCColumn;
                    
                    t.AddColumns(c);
                }

                //至少一个尺码名称
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Added only when at least one size group exists. Its id continues the
                    // sequence, so with 3 groups it gets ID -196 and SortId 1804.
                    Column c = new Column();
                    c.ID = ++baseCId;
                    c.ColumnName = "SIZECOL2";
                    c.DispName = "列 号";
                    c.FullName = t.TableName + ".SIZECOL2";
                    c.DataType = DataType.String;
                    c.SortId = 2000 + baseCId;

                    //挪到动态列
                    c.OrientType = OrientType.DCColumn;

                    t.AddColumns(c);
                }
            }

            //款式扩展属性可用于试算与查询
            if (t.IsRpt)
            {
                //款号相关的
                if (FormBase.User.HasPermis(2))
                {
                    //from 款号
                    AddRptCol(t, "STYLEID", 335, new List<int>() { 213, 220 });

                    //from 物料
                    AddRptCol(t, "MATGID", 948, new List<int>() { 939 });

                    //动态列
                    if (t.ContainsName("STYLEID"))
                    {
                        // Copies StyleInfoRpt columns from table 327 as "STYLEID;<key>" dynamic
                        // page columns, skipping names already present. Sort ids run from 10001
                        // upward.
                        Table t2 = this[327];
                        int i = 1;
                        foreach (string info in Func.UI.FM.StyleInfoRpt)  //可显示的资料 
                        {
                            string key = info;
                            if (!t.ContainsName("STYLEID;" + key))
                            {
                                Column c2 = t2[key];
                                if (c2 != null)
                                {
                                    Column c = c2.Copy();
                                    //复制字段
                                    c.ColumnName = "STYLEID;" + key;   //款号方式
                                    c.FullName = t.TableName + "." + c.ColumnName;

                                    //挪到动态列
                                    c.OrientType = OrientType.DCPage;

                                    // Removes SearchDisp so the copy is not offered as a
                                    // dynamic-column filter.
                                    c.DelPermis(PermisType.SearchDisp);  //不在动态列显示
                                    c.IsGroup = false;  //不在总表内分组
                                    c.SortId = 10000 + i++;
                                    c.Table = t;
                                    t.Columns.Insert(c);
                                }
                            }
                        }
                    }
                }

                //图片项
                if (FormBase.User.HasPermis(8))
                {
                    if (t.ContainsName("STYLEID"))
                    {
                        // Continues baseCId from the matrix-merge block, so the id is -199 when no
                        // merge columns were added. The image columns have the fixed SortIds 998
                        // and 999.
                        Column c = new Column();
                        c.ID = ++baseCId;
                        c.ColumnName = "STYLEID;IMAGE1_FILE";
                        c.DispName = "款号图片";
                        c.FullName = t.TableName + "." + c.ColumnName;

                        //挪到动态列
                        c.OrientType = OrientType.DCPage;
                        c.SortId = 998;
                        t.AddColumns(c);
                    }

                    if (t.ContainsName("MATGID"))
                    {
                        Column c = new Column();
                        c.ID = ++baseCId;
                        c.ColumnName = "MATGID;IMAGE1_FILE";
                        c.DispName = "物料图片";
                        c.FullName = t.TableName + "." + c.ColumnName;

                        //挪到动态列
                        c.OrientType = OrientType.DCPage;

                        c.SortId = 999;
                        t.AddColumns(c);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless t has a column named key. Otherwise it copies each column of view
        /// viewId that has ProcAlways set and an FkId in attribId, renames it
        /// "&lt;key&gt;;&lt;name&gt;", and adds it as a dynamic page column with sort ids from
        /// 1001.
        /// </summary>
        private void AddRptCol(Table t, string key, int viewId, List<int> attribId)
        {
            if (t.ContainsName(key))
            {
                int i = 1; Table t2 = this[viewId];
                foreach (Column c in t2.Columns)
                {
                    //款式资料 
                    if (c.ProcAlways && attribId.Contains(c.FkId))
                    {
                        Column c2 = c.Copy();
                        //复制字段
                        c2.ColumnName = key + ";" + c2.ColumnName;   
                        // Skips names already in t, so repeated calls do not add duplicates.
                        if (!t.ContainsName(c2.ColumnName))
                        {
                            c2.FullName = t.TableName + "." + c2.ColumnName;

                            //挪到动态列
                            c2.OrientType = OrientType.DCPage;

                            c2.JoinType = JoinType.LEFT_JOIN;
                            c2.IsGroup = false;  //不在总表内分组
                            c2.SortId = 1000 + i++;

                            // The flag is subtracted only after checking that it is set.
                            // Subtracting an unset flag would alter other bits.
                            if (c2.IsSearchDisp)
                                c2.PermisType -= (int)PermisType.SearchDisp; //去掉查询项，放到非数据过滤区，动态字段在参数中处理、否则外键查询插入在表头和条件区造成混乱

                            t.AddColumns(c2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads several tables and their columns in one procedure call and skips those already
        /// cached by id. Unlike the indexers, each table is cached before GetTableSpecail runs, so
        /// a nested lookup of the same id finds the cached table.
        /// </summary>
        public void GetTables(string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return;

            //同时取表及列定义
            DataSet ds = Func.UI.DB.ExecuteTransMT("SysTable_Gets", 2, new object[] { Func.UI.UserId, ids });

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Table table = new Table(dr);
                // Result set 1 holds the columns of every requested table, so each table takes
                // only the rows whose TableId matches.
                GetTableCols(table, ds.Tables[1].Select("TableId='" + table.ID + "'"));

                if (!Contains(table.ID))
                {
                    Add(table);
                    GetTableSpecail(table);  //特殊表处理
                }
            }
        }

        /// <summary>
        /// Builds a new column list. A repeated column id keeps the first Column and only merges
        /// the SearchDisp bit and the Required flag from the later row.
        /// </summary>
        private void GetTableCols(Table t, DataRow[] drs)
        {
            Columns newCols = new Columns();   //考虑专柜模式下重复
            foreach (DataRow dr in drs)
            {
                Column c = new Column(t, dr);

                //专柜模式下允许操作时重复处理
                if (newCols.Contains(c.ID))
                {
                    newCols[c.ID].PermisType |= c.PermisType & (int)PermisType.SearchDisp;
                    newCols[c.ID].PropType |= c.PropType & (int)PropType.Required;
                }
                else
                    newCols.Add(c);

                //导入键
                if (newCols[c.ID].HasProp(PropType.ImportKey))
                    t.ImportKeyCol = newCols[c.ID];

                // The rename applies to c, which is the stored column only when its id was new.
                // System setting 4098 values 1 and 2 switch to SKUID;CLR and SKUID;CLRFNAME; any
                // other value keeps the name.
                if (c.ColumnName.Equals("SKUID;CLRNAME"))
                {
                    int show = Func.UI.FM.GetSysInt(4098);
                    if (show == 1)
                        c.ColumnName = "SKUID;CLR";
                    else if (show == 2)
                        c.ColumnName = "SKUID;CLRFNAME";
                }
                else if (c.ColumnName.Equals("SKUID;SIZENAME"))
                {
                    // Setting 4061 works the same way for size: 1 selects SKUID;SIZECODE and 2
                    // selects SKUID;SIZEFNAME.
                    int show = Func.UI.FM.GetSysInt(4061);
                    if (show == 1)
                        c.ColumnName = "SKUID;SIZECODE";
                    else if (show == 2)
                        c.ColumnName = "SKUID;SIZEFNAME";
                }
            }

            // Replaces the table's whole column list, dropping any columns it held before.
            t.Columns = newCols;
        }
    }
    #endregion

    #region 属性定义表
    /// <summary>
    /// Holds one row of an attribute definition table.
    /// </summary>
    public class AttribDef
    {
        public int ID;
        public string Def;
        public string DefName;
        public bool IsAllow;
        public bool IsRequired;
        public bool IsCube;
        public bool IsDetail;

        public int No;          
        public string AttrbNo;   //属性字段如ATTRIB1

        public AttribDef()
        {
        }

        public AttribDef(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            Def = Func.ConvertStr(dr["AttribDef"]);
            DefName = Func.ConvertStr(dr["AttribDefName"]);
            IsAllow = Func.ConvertFlg(dr["IsAllow"]);
            IsRequired = Func.ConvertFlg(dr["IsRequired"]);
            IsCube = Func.ConvertFlg(dr["IsCube"]);

            //扩展属性明细
            if (dr.Table.Columns.Contains("IsDetail"))
                IsDetail = Func.ConvertFlg(dr["IsDetail"]);

            // AttrbNo is derived from the numeric Def, so Def "3" gives ATTRIB3. Every dictionary
            // in AttribDefs is keyed by this value, and GetTableSpecail matches it against column
            // names.
            No = Func.ConvertInt(Def);
            AttrbNo = "ATTRIB" + No;
        }
    }

    public class AttribDefs : IEnumerable
    {
        //表可以相同因为不是在内存保持
        private const string SQL = "select ID,AttribDef,AttribDefName,IsAllow,IsRequired,IsCube from {0} where CID=:p1 and isallow=1 order by attribdef";
        private Dictionary<string, AttribDef> _rows;  //款式
        private Dictionary<string, AttribDef> _rowsDtl;  //款式
        private Dictionary<string, AttribDef> _rowsPro;
        private Dictionary<string, AttribDef> _rowsBuy;
        private Dictionary<string, AttribDef> _rowsMat;
        /// <summary>
        /// Only Rows takes this lock.
        /// </summary>
        private readonly object _rowsLock = new object();

        public AttribDefs()
        {
        }

        /// <summary>
        /// When the detail map is missing, clearing _rows forces Rows to reload, and that reload
        /// fills _rowsDtl as well.
        /// </summary>
        public Dictionary<string, AttribDef> RowsDtl
        {
            get
            {
                //push多线程时_rowsDtl可能没初始化
                if (_rowsDtl == null)
                {
                    _rows = null;
                    _rows = Rows;
                }

                return _rowsDtl;
            }
        }

        public Dictionary<string, AttribDef> Rows
        {
            get
            {
                // The lock lets only one thread load. _rowsDtl is assigned before _rows, so once
                // _rows is set the detail map is set too.
                lock (_rowsLock)
                {
                    Dictionary<string, AttribDef> rows = _rows;
                    if (rows == null)
                    {
                        rows = new Dictionary<string, AttribDef>();
                        Dictionary<string, AttribDef> rowsDtl = new Dictionary<string, AttribDef>();  //扩展属性明细
                        DataSet ds = Func.UI.DB.ExecuteDataSetStr(SQL.Replace("{0}", "defattribdef")
                            .Replace("ID,AttribDef,AttribDefName,IsAllow,IsRequired,IsCube", "ID,AttribDef,AttribDefName,IsAllow,IsRequired,IsCube,IsDetail"), new object[] { Func.UI.CID });

                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            AttribDef ad = new AttribDef(dr);
                            // Dictionary.Add throws if two definitions produce the same AttrbNo.
                            rows.Add(ad.AttrbNo, ad);

                            //扩展属性明细
                            if (ad.IsDetail)
                                rowsDtl.Add(ad.AttrbNo, ad);
                        }
                        _rowsDtl = rowsDtl;
                        _rows = rows;
                    }
                    return rows;
                }
            }
        }

        public Dictionary<string, AttribDef> RowsPro
        {
            get
            {
                // Loads defprovideattribdef on first use and keeps the result. This property takes
                // no lock.
                if (_rowsPro == null)
                {
                    _rowsPro = new Dictionary<string, AttribDef>();
                    DataSet ds = Func.UI.DB.ExecuteDataSetStr(string.Format(SQL, "defprovideattribdef"), new object[] { Func.UI.CID });
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        AttribDef ad = new AttribDef(dr);
                        _rowsPro.Add(ad.AttrbNo, ad);
                    }
                }
                return _rowsPro;
            }
        }

        public Dictionary<string, AttribDef> RowsBuy
        {
            get
            {
                // Loads defBuyerattribdef on first use, in the same way as RowsPro.
                if (_rowsBuy == null)
                {
                    _rowsBuy = new Dictionary<string, AttribDef>();

                    DataSet ds = Func.UI.DB.ExecuteDataSetStr(string.Format(SQL, "defBuyerattribdef"), new object[] { Func.UI.CID });
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        AttribDef ad = new AttribDef(dr);
                        _rowsBuy.Add(ad.AttrbNo, ad);
                    }
                }
                return _rowsBuy;
            }
        }

        public Dictionary<string, AttribDef> RowsMat
        {
            get
            {
                // Loads mrpattribdef on first use, in the same way as RowsPro.
                if (_rowsMat == null)
                {
                    _rowsMat = new Dictionary<string, AttribDef>();
                    DataSet ds = Func.UI.DB.ExecuteDataSetStr(string.Format(SQL, "mrpattribdef"), new object[] { Func.UI.CID });
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        AttribDef ad = new AttribDef(dr);
                        _rowsMat.Add(ad.AttrbNo, ad);
                    }
                }
                return _rowsMat;
            }
        }

        /// <summary>
        /// Reads the _rows field directly, so Rows or RowsDtl must have been read first or _rows is
        /// null.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }
    }      
    #endregion
}
