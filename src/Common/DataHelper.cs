/*
 * Collection types for workflow statuses and for ordered key/value lists. Statuses caches Status
 * objects by id and loads missing ones through SysStatus_Gets2; that procedure returns status rows
 * in its first table and node rows in its second, linked by MasterId. Each status gets a
 * StatuseDts of its nodes, indexed both by ID and by StatusValue. FixedList keeps keys and values
 * in two parallel ArrayLists that are added, inserted, reversed and removed together. DecList
 * wraps a FixedList and reads its values as decimals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{

    /// <summary>
    /// 流程状态集合
    /// </summary>
    public class Statuses : System.Collections.IEnumerable
    {
        /// <summary>
        /// Keyed by Status.ID; adding an id that is already present throws, as Dictionary.Add does.
        /// </summary>
        private Dictionary<int, Status> _rows;

        public Statuses()
        {
            _rows = new Dictionary<int, Status>();
        }

        /// <summary>
        /// 添加状态
        /// </summary>
        /// <param name="Status"></param>
        public void Add(Status Status)
        {
            _rows.Add(Status.ID, Status);
        }

        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }

        /// <summary>
        /// 是否存在该状态
        /// </summary>
        /// <param name="Status"></param>

        public bool Contains(Status Status)
        {
            return _rows.ContainsValue(Status);
        }

        /// <summary>
        /// 状态的数量
        /// </summary>
        public int Count
        {
            get
            {
                return _rows.Count;
            }
        }

        /// <summary>
        /// 按ID取状态（不存在则加载）
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Status this[int id]
        {
            get
            {
                // An unknown id triggers a load of just that id; if the database returns no row
                // for it, the following lookup throws KeyNotFoundException.
                if (!_rows.ContainsKey(id)) GetStatuss(id.ToString());

                return _rows[id];
            }
        }

        /// <summary>
        /// 取集合对象
        /// </summary>
        /// <returns></returns>

        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        /// <summary>
        /// Loads the statuses for the ids string and adds each one with its child nodes; an empty
        /// or null string does nothing. An id that is already cached makes Add throw, so only
        /// missing ids should be passed.
        /// </summary>
        public void GetStatuss(string ids)
        {
            if (string.IsNullOrEmpty(ids)) return;

            var ds = Func.UI.DB.ExecuteDataSetMT("SysStatus_Gets2", 2, ids, FormBase.User.CID);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                var c = new Status(dr);
                var sds = new StatuseDts();
                // The filter compares MasterId as quoted text, e.g. MasterId='12'.
                foreach (DataRow dr1 in ds.Tables[1].Select("MasterId='" + c.ID + "'"))
                {
                    sds.Add(new StatusDt(c, dr1));
                }
                c.Children = sds;
                Add(c);
            }
        }

        /// <summary>
        /// 静态方法创建：流程控制
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cid"></param>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static Status Create(int id, int cid, IDataProvider dp)
        {
            // Builds a single Status with the given provider and cid without adding it to any
            // cache; an empty first table makes Rows[0] throw.
            var ds = dp.ExecuteDataSetMT("SysStatus_Gets2", 2, id, cid);
            var status = new Status(ds.Tables[0].Rows[0]);
            var sds = new StatuseDts();
            foreach (DataRow dr in ds.Tables[1].Select("MasterId='" + status.ID + "'"))
            {
                sds.Add(new StatusDt(status, dr));
            };
            status.Children = sds;
            return status;
        }
    }

    /// <summary>
    /// 流程节点集合
    /// </summary>
    public class StatuseDts : System.Collections.IEnumerable
    {
        /// <summary>
        /// _rows is keyed by node ID and _rows2 by StatusValue; Add fills both, so a duplicate of
        /// either throws.
        /// </summary>
        private Dictionary<int, StatusDt> _rows;
        private Dictionary<int, StatusDt> _rows2;

        public StatuseDts()
        {
            _rows = new Dictionary<int, StatusDt>();
            _rows2 = new Dictionary<int, StatusDt>();
        }

        /// <summary>
        /// 添加节点对象
        /// </summary>
        /// <param name="Status"></param>
        public void Add(StatusDt Status)
        {
            _rows.Add(Status.ID, Status);
            _rows2.Add(Status.StatusValue, Status);
        }

        /// <summary>
        /// 按ID判断节点存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }

        /// <summary>
        /// 按StatusValue判断节点存在
        /// </summary>
        /// <param name="StatusValue"></param>
        /// <returns></returns>
        public bool Contains2(int StatusValue)
        {
            return _rows2.ContainsKey(StatusValue);
        }

        /// <summary>
        /// 判断节点存在
        /// </summary>
        /// <param name="Status"></param>
        /// <returns></returns>
        public bool Contains(StatusDt Status)
        {
            return _rows.ContainsValue(Status);
        }

        /// <summary>
        /// 节点数
        /// </summary>
        public int Count
        {
            get
            {
                return _rows.Count;
            }
        }

        /// <summary>
        /// 按ID查节点
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StatusDt this[int id]
        {
            get
            {
                // Unknown ids return null instead of throwing.
                if (_rows.ContainsKey(id)) return _rows[id];
                else return null;
            }
        }

        /// <summary>
        /// 按 StatusValue 查节点
        /// </summary>
        /// <param name="statusValue"></param>
        /// <returns></returns>
        public StatusDt GetByVal(int statusValue)
        {
            // int.MaxValue with no node of that value returns the last node as the dictionary
            // lists its values; for example, with nodes of values 1, 2 and 3 it returns the one
            // listed last. Any other unknown value returns null.
            if (_rows2.ContainsKey(statusValue)) return _rows2[statusValue];
            else if (statusValue == int.MaxValue && _rows2.Count > 0) return new List<StatusDt>(_rows2.Values)[_rows2.Count - 1];
            else return null;
        }

        /// <summary>
        /// 取集合对象
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }
    }

    /// <summary>
    /// 固定不变的带索引集合
    /// </summary>
    /// 
    public class FixedList
    {
        /// <summary>
        /// Index i of keys pairs with index i of values. Lookups are linear scans using Equals, so
        /// the first match wins.
        /// </summary>
        private System.Collections.ArrayList keys = new System.Collections.ArrayList();
        private System.Collections.ArrayList values = new System.Collections.ArrayList();
        private object tag = null;
        private FixedList tag2 = null;

        public FixedList()
        {
        }

        /// <summary>
        /// 增加对象（键和值都是 obj）
        /// </summary>
        /// <param name="obj"></param>
        public virtual void Add(object obj)
        {
            Add(obj, obj);
        }

        /// <summary>
        /// Adds a new pair, or replaces the value at the key's first position when the key already
        /// exists.
        /// </summary>
        public virtual void Merge(object key, object value)
        {
            if (!keys.Contains(key))
            {
                keys.Add(key); values.Add(value);
            }
            else
                this[keys.IndexOf(key)] = value;
        }

        /// <summary>
        /// 添加键/值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public virtual void Add(object key, object value)
        {
            // No duplicate check; with a repeated key, key lookups only ever see the first
            // occurrence.
            keys.Add(key); values.Add(value);
        }

        /// <summary>
        /// 清空
        /// </summary>
        public virtual void Clear()
        {
            keys.Clear(); values.Clear();
        }

        /// <summary>
        /// 克隆一个
        /// </summary>
        /// <returns></returns>
        public FixedList Clone()
        {
            // The clone gets new ArrayLists holding the same element references, so adding or
            // removing in one list does not change the other. Tag is not copied.
            return new FixedList()
            {
                Keys = new System.Collections.ArrayList(keys),
                Values = new System.Collections.ArrayList(values)
            };
        }

        /// <summary>
        /// 是否包含该值 obj
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool Contains(object value)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// 是否包含该键 obj
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool ContainsKey(object key)
        {
            return keys.Contains(key);
        }

        /// <summary>
        /// 得到索引为 index 的值
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual object GetByIndex(int index)
        {
            return values[index];
        }

        /// <summary>
        /// 取值枚举器
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }

        /// <summary>
        /// 取指定索引的键
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual object GetKey(int index)
        {
            return keys[index];
        }

        /// <summary>
        /// 根据值得到键
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual object GetKey(object value)
        {
            // Returns null when the value is absent, because IndexOfValue then gives -1.
            int i = IndexOfValue(value); if (i > -1 && i < values.Count) return keys[i]; else return null;
        }

        /// <summary>
        /// 取键的索引
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual int IndexOfKey(object key)
        {
            return keys.IndexOf(key);
        }

        /// <summary>
        /// 取值的索引
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int IndexOfValue(object value)
        {
            return values.IndexOf(value);
        }

        /// <summary>
        /// 插入到对应的索引
        /// </summary>
        /// <param name="index"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public virtual void Insert(int index, object key, object value)
        {
            keys.Insert(index, key);
            values.Insert(index, value);
        }


        public static FixedList LoadXml(object xml)
        {
            return (FixedList)Func.Deserialize(xml, typeof(FixedList));
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="value"></param>
        public virtual void Remove(object value)
        {
            // Removes only the first match. An absent value gives -1, which RemoveAt ignores.
            var i = IndexOfValue(value);
            RemoveAt(i);
        }

        public virtual void RemoveAt(int index)
        {
            if (index > -1 && index < keys.Count)
            {
                keys.RemoveAt(index);
                values.RemoveAt(index);
            }
        }

        /// <summary>
        /// 根据键删除
        /// </summary>
        /// <param name="key"></param>
        public virtual void RemoveKey(object key)
        {
            int i = IndexOfKey(key);
            RemoveAt(i);
        }

        /// <summary>
        /// Unlike the int indexer, this does no range check and throws for an index outside values.
        /// </summary>
        public virtual void SetByIndex(int index, object value)
        {
            values[index] = value;
        }

        public object[] ToArray()
        {
            return values.ToArray();
        }

        public void Reverse()
        {
            keys.Reverse();
            values.Reverse();
        }

        /// <summary>
        /// 转换成XML字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Because ToString is overridden, string concatenation of a FixedList yields its
            // serialized form.
            return Func.Serialize(this);
        }

        /// <summary>
        /// 不存在则新增，存在则更新
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public virtual void Update(object key, object value)
        {
            if (keys.Contains(key))
                this[key] = value;
            else
                Add(key, value);
        }

        #region 属性
        [XmlIgnore()]
        public int Count
        {
            get { return keys.Count; }
        }

        /// <summary>
        /// 按索引取值
        /// </summary>
        [XmlIgnore()]
        public virtual object this[int index]
        {
            // Out-of-range reads return null and out-of-range writes are ignored. Key lookups rely
            // on this: a missing key maps to index -1.
            get
            {
                if (index > -1 && index < values.Count) return values[index];
                else return null;
            }
            set
            {
                if (index > -1 && index < this.Count) values[index] = value;
            }
        }

        /// <summary>
        /// 根据键取值
        /// </summary>
        [XmlIgnore()]
        public virtual object this[object key]
        {
            get
            {
                // Enum keys are turned into int before the lookup, so int keys can be read with
                // enum values; the setter does no such conversion, and setting a missing key does
                // nothing.
                if (key is Enum) key = (int)key;
                return this[keys.IndexOf(key)];
            }
            set
            {
                this[keys.IndexOf(key)] = value;
            }
        }

        /// <summary>
        /// 键集合
        /// </summary>
        [XmlArrayItem(typeof(string))]
        [XmlArrayItem(typeof(Guid))]
        public System.Collections.ArrayList Keys
        {
            get { return keys; }
            set { keys = value; }
        }

        /// <summary>
        /// 值集合
        /// </summary>
        [XmlArrayItem(typeof(string))]
        [XmlArrayItem(typeof(Guid))]

        [XmlArrayItem(typeof(decimal))]
        [XmlArrayItem(typeof(byte[]))]
        public System.Collections.ArrayList Values
        {
            get { return values; }
            set { values = value; }
        }

        [XmlIgnore()]
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// 固定不变的带索引集合(十进制的小数数据类型)
    /// </summary>
    public class DecList
    {
        FixedList list;

        public DecList()
        {
            list = new FixedList();
        }

        /// <summary>
        /// 添加键/值（键已存在则忽略）
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public void Add(Object key, Object value)
        {
            // Keeps the first value for a key; later Add calls with the same key are ignored,
            // while the indexer setter overwrites.
            if (!list.ContainsKey(key))
                list.Add(key, value);
        }

        /// <summary>
        ///  按键取十进制值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>值</returns>
        public decimal this[Object key]
        {
            get
            {
                return Func.ConvertMoney(list[key], 0);
            }
            set
            {
                // Setting a key that was never added does nothing, since FixedList ignores index
                // -1.
                list[key] = value;
            }
        }

        public bool ContainsKey(Object key)
        {
            return list.ContainsKey(key);
        }
    }
}
