/*
 * Two small lookup containers and a plain row type. Hashtables stores triples keyed by their first
 * value and can look back from the second value to the first. Triobjects keeps Triobject entries
 * in a FixedList under an object key and reads them by key or by position. SkuRow carries price,
 * status, master code and category ids, filled from a DataRow or from single values.
 */
using System;
using System.Collections;
using System.Data;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 保存两对键值的东西
    /// </summary>
    public class Hashtables
    {
        private Hashtable ht1 = new Hashtable();
        private Hashtable ht2 = new Hashtable();
        private Hashtable ht = new Hashtable();

        /// <summary>
        /// Needs at least three arguments. A repeated first value throws before anything is stored,
        /// but a repeated second value throws only after ht1 and ht2 have already taken the entry.
        /// </summary>
        public void Add(params object[] args)
        {
            ht1.Add(args[0], args[1]);
            ht2.Add(args[0], args[2]);
            ht.Add(args[1], args[0]);
        }

        public Guid GetGuid(object second)
        {
            return Func.ConvertGuid(ht[second]);
        }

        public object GetFirst(object second)
        {
            return ht[second];
        }

        public object GetSecond(object first)
        {
            return ht1[first];
        }

        public object GetThird(object first)
        {
            return ht2[first];
        }

        public DateTime GetThirdDate(object first)
        {
            return Func.ConvertDate(ht2[first]);
        }
    }

    /// <summary>
    /// 保存3个一组键值的东对象
    /// </summary>
    public class Triobjects : IEnumerable
    {
        private FixedList fs = new FixedList();

        public Triobject Add(object key, object x)
        {
            return Add(key, x, null);
        }

        public void Add(object key, Triobject x)
        {
            fs.Add(key, x);
        }

        public Triobject Add(object key, object x, object y)
        {
            return Add(key, x, y, null);
        }

        /// <summary>
        /// The key is also kept in the new entry's Tag, so the entry carries its own key.
        /// </summary>
        public Triobject Add(object key, object x, object y, object z)
        {
            Triobject triobject = new Triobject(x, y, z);
            triobject.Tag = key;
            fs.Add(key, triobject);
            return triobject;
        }

        /// <summary>
        /// Keys the entry by its First value, not by a separate key.
        /// </summary>
        public void Add(Triobject value)
        {
            fs.Add(value.First, value);
        }

        /// <summary>
        /// Removes any existing entry first, then re-adds through Add, so the replacement has a
        /// null Third.
        /// </summary>
        public Triobject Update(object key, object x, object y)
        {
            if (fs.ContainsKey(key)) fs.RemoveKey(key);
            return Add(key, x, y);
        }

        public bool ContainsKey(object key)
        {
            return fs.ContainsKey(key);
        }

        /// <summary>
        /// An int argument is routed to the FixedList's int overload instead of its object
        /// overload, so int values are not looked up as plain keys here.
        /// </summary>
        public object GetKey(object key)
        {
            if (key is int)
                return fs.GetKey((int)key);
            return fs.GetKey(key);
        }

        public Triobject GetByKey(object key)
        {
            if (key is int)
                return (Triobject)fs[(int)key];
            return (Triobject)fs[key];
        }

        #region IEnumerable 成员

        public IEnumerator GetEnumerator()
        {
            return fs.GetEnumerator();
        }

        #endregion

        public object GetFirst(object key)
        {
            return GetByKey(key).First;
        }

        /// <summary>
        /// 获取key的第一个值
        /// </summary>
        /// <param name="key">键值</param>
        public object GetSecond(object key)
        {
            return GetByKey(key).Second;
        }

        /// <summary>
        /// 获取key的第二个值
        /// </summary>
        /// <param name="key">键值</param>
        public object GetThird(object key)
        {
            return GetByKey(key).Third;
        }

        #region 属性

        /// <summary>
        /// 获取数量
        /// </summary>
        public int Count
        {
            get { return fs.Count; }
        }

        /// <summary>
        /// 获取指定下标值
        /// </summary>
        /// <param name="index">下标</param>
        public Triobject this[int index]
        {
            // Reads by position in Values, whatever type the keys are.
            get { return (Triobject)fs.Values[index]; }
        }

        public ArrayList Keys
        {
            get { return fs.Keys; }
        }

        public ArrayList Values
        {
            get { return fs.Values; }
        }

        public FixedList FixedList
        {
            get { return fs; }
            set { fs = value; }
        }

        #endregion

        #region 方法

        public void Clear()
        {
            fs.Clear();
        }

        /// <summary>
        /// The copy gets the same FixedList reference, so adding to or clearing either object
        /// affects both.
        /// </summary>
        public Triobjects Clone()
        {
            Triobjects trios = new Triobjects();
            trios.FixedList = fs;
            return trios;
        }

        #endregion
    }

    /// <summary>
    /// 款号维度的折扣转换
    /// </summary>
    public class SkuRow
    {
        /// <summary>
        /// 款号
        /// </summary>
        public Guid ID;
        public decimal FPrice;
        public int Status;
        public string MasterCode;
        /// <summary>
        /// 明细折扣大类
        /// </summary>
        public Guid DisOneId;
        /// <summary>
        /// 明细1级类别
        /// </summary>
        public Guid OneId;

        public SkuRow()
        {
        }

        public SkuRow(object fPrice)
        {
            FPrice = Func.ConvertMoney(fPrice);
        }

        public SkuRow(object value, object masterCode)
        {
            Status = Func.ConvertInt(value);
            MasterCode = Func.ConvertStr(masterCode);
        }

        /// <summary>
        /// Copies only the columns present in the row's table; absent ones keep defaults such as
        /// Guid.Empty, 0 or null.
        /// </summary>
        public SkuRow(DataRow dr)
        {
            DataColumnCollection dcs = dr.Table.Columns;
            if (dcs.Contains("ID"))
                ID = Func.ConvertGuid(dr["ID"]);
            if (dcs.Contains("FPrice"))
                FPrice = Func.ConvertMoney(dr["FPrice"]);
            if (dcs.Contains("Status"))
                Status = Func.ConvertInt(dr["Status"]);
            if (dcs.Contains("MasterCode"))
                MasterCode = Func.ConvertStr(dr["MasterCode"]);
            if (dcs.Contains("DisOneId"))
                DisOneId = Func.ConvertGuid(dr["DisOneId"]);
            if (dcs.Contains("OneId"))
                OneId = Func.ConvertGuid(dr["OneId"]);
        }

        public static System.Collections.Generic.List<SkuRow> SkuList()
        {
            return new System.Collections.Generic.List<SkuRow>();
        }

        /// <summary>
        /// Returns a one-element list built with the status and master-code constructor.
        /// </summary>
        public static System.Collections.Generic.List<SkuRow> SkuList(object status, object masterCode)
        {
            return new System.Collections.Generic.List<SkuRow>(new SkuRow[]{
                new SkuRow(status, masterCode)
            });
        }
    }
}
