/*
 * Holds Column objects in two dictionaries that every mutating method updates together: one keyed
 * by ID and one keyed by ColumnName. Count, enumeration and GetByIndex read only the ID map, while
 * Sort rebuilds both maps in SortId order. When several columns share a name, the name map keeps
 * the first one stored, but every ID gets its own entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Normetro.Frame.Common
{
    public class Columns : IEnumerable
    {
        private Dictionary<int, Column> _rows;
        /// <summary>
        /// Can hold fewer entries than the ID map when names repeat.
        /// </summary>
        private Dictionary<string, Column> _rows2;
        public Columns()
        {
            _rows = new Dictionary<int, Column>();
            _rows2 = new Dictionary<string, Column>();
        }
        public void Add(Column Column)
        {
            string ColName = Column.ColumnName;
            try
            {
                // A duplicate ID makes Dictionary.Add throw, and the catch passes the message plus
                // the column name to Func.ThrowExp; a duplicate name is skipped, keeping the
                // earlier column.
                _rows.Add(Column.ID, Column);
                if (!_rows2.ContainsKey(Column.ColumnName))
                    _rows2.Add(Column.ColumnName, Column);
            }
            catch (Exception e)
            {
                Func.ThrowExp(e.Message + ColName);
            }
        }
        public void Insert(Column Column)
        {
            // Rebuilds both maps so the new column lands just before the first existing column
            // with a larger SortId, e.g. existing SortIds 1, 3, 5 and a new 4 give 1, 3, 4, 5;
            // with no larger SortId it is appended below. An ID that already exists makes one of
            // the Adds throw.
            Dictionary<int, Column> r = new Dictionary<int, Column>();
            Dictionary<string, Column> r2 = new Dictionary<string, Column>();
            Column sc;
            foreach (Column c in _rows.Values)
            {
                sc = c;
                if (Column.SortId < sc.SortId && !r.ContainsKey(Column.ID))
                    r.Add(Column.ID, Column);
                r.Add(sc.ID, sc);
            }
            foreach (Column c in _rows2.Values)
            {
                sc = c;
                if (Column.SortId < sc.SortId && !r2.ContainsKey(Column.ColumnName) && !_rows2.ContainsKey(Column.ColumnName))
                    r2.Add(Column.ColumnName, Column);
                r2.Add(sc.ColumnName, sc);
            }
            if (!r.ContainsValue(Column))
            {
                r.Add(Column.ID, Column);
                if (!r2.ContainsKey(Column.ColumnName))
                    r2.Add(Column.ColumnName, Column);
            }
            _rows = r;
            _rows2 = r2;
        }
        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }
        public bool Contains(string ColumnName)
        {
            return _rows2.ContainsKey(ColumnName);
        }
        public bool Contains(Column Column)
        {
            return _rows.ContainsValue(Column);
        }
        public int Count
        {
            get { return _rows.Count; }
        }
        /// <summary>
        /// Re-adds each map's entries in ascending SortId so their insertion order follows SortId.
        /// </summary>
        public void Sort()
        {
            List<KeyValuePair<int, Column>> lst = new List<KeyValuePair<int, Column>>(_rows);
            lst.Sort(delegate(KeyValuePair<int, Column> s1, KeyValuePair<int, Column> s2)
            {
                return s1.Value.SortId.CompareTo(s2.Value.SortId);
            });
            _rows.Clear();
            for (int i = 0; i < lst.Count; i++)
                _rows.Add(lst[i].Value.ID, lst[i].Value);

            List<KeyValuePair<string, Column>> lst2 = new List<KeyValuePair<string, Column>>(_rows2);
            lst2.Sort(delegate(KeyValuePair<string, Column> s1, KeyValuePair<string, Column> s2)
            {
                return s1.Value.SortId.CompareTo(s2.Value.SortId);
            });
            _rows2.Clear();
            for (int i = 0; i < lst2.Count; i++)
                _rows2.Add(lst2[i].Value.ColumnName, lst2[i].Value);
        }
        public Column this[int id]
        {
            get
            {
                if (_rows.ContainsKey(id))
                    return _rows[id];
                return null;
            }
        }
        public Column this[string ColumnName]
        {
            get
            {
                // Only the lookup key is upper-cased, so a column is found only if it was stored
                // under an upper-case name; a null name throws here.
                ColumnName = ColumnName.ToUpper();
                if (_rows2.ContainsKey(ColumnName))
                    return _rows2[ColumnName];
                return null;
            }
        }
        /// <summary>
        /// Linear walk over the ID map's values; an index below zero or at or past Count returns
        /// null.
        /// </summary>
        public Column GetByIndex(int index)
        {
            int p = 0;
            foreach (Column c in _rows.Values)
                if (p++ == index) return c;
            return null;
        }
        public void Remove(Column col)
        {
            if (_rows.ContainsKey(col.ID))
                _rows.Remove(col.ID);
            // The name entry is dropped only when it points to this very instance, so an earlier
            // column with the same name stays reachable by name.
            if (_rows2.ContainsKey(col.ColumnName) && _rows2[col.ColumnName] == col)
                _rows2.Remove(col.ColumnName);
        }
        #region IEnumerable 成员

        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        #endregion
    }
}
