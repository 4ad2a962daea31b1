/*
 * Keeps an ordered collection of DV entries in a FixedList, each stored under its Value as the
 * key, and binds it to WinForms list and combo boxes. Every Add overload builds a DV and ends in
 * Add(DV) or Add(DV, int), which store it under kv.Value. Entries can be read by position or by
 * key. Values returns the FixedList keys, and Displays and DataBind(ArrayList) map entries to
 * their display texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Normetro.Frame.Common
{
    public class DVS
    {
        private FixedList arr;
        public DVS()
        {
            arr = new FixedList();
        }
        public void DataBind(ListBox ls)
        {
            // The data source is cleared first, so ValueMember and DisplayMember are set while
            // nothing is bound. The control is then rebound to the current values.
            ls.DataSource = null;
            ls.ValueMember = "Value"; ls.DisplayMember = "Display";
            ls.DataSource = arr.Values;
        }
        public void DataBind(ComboBox ls)
        {
            ls.DataSource = null;
            ls.ValueMember = "Value"; ls.DisplayMember = "Display";
            ls.DataSource = arr.Values;
        }
        /// <summary>
        /// The same object serves as both display and value, so Add("Red") stores an entry whose
        /// Display and Value are both "Red".
        /// </summary>
        public void Add(object disp)
        {
            Add(disp, disp);
        }
        public void Add(object disp, object val)
        {
            Add(new DV(disp, val));
        }
        public void Add(object disp, object val, object id)
        {
            this.Add(new DV(disp, val, id));
        }

        public void Add(DV kv)
        {
            arr.Add(kv.Value, kv);
        }
        public void Add(DV kv, int index)
        {
            arr.Insert(index, kv.Value, kv);
        }
        public void Add(ArrayList ls)
        {
            // Each item goes through the single-argument Add, so each item becomes its own display
            // and value.
            foreach (object s in ls) Add(s);
        }
        public bool Remove(object val)
        {
            // IndexOf returns -1 for a value that is not present, and RemoveAt then returns false
            // without changing anything.
            return RemoveAt(Values.IndexOf(val));
        }
        public bool RemoveAt(int i)
        {
            if (i < arr.Count && i >= 0) { arr.RemoveAt(i); return true; } else return false;
        }
        public void Filter(ArrayList sels)
        {
            // The loop walks backwards, so removing an entry does not shift the indices that are
            // still to be visited.
            for (int i = arr.Count - 1; i >= 0; i--)
            {
                object v = ((DV)arr[i]).Value;
                if (!sels.Contains(v)) arr.Remove(arr[i]);
            }
        }
        public DV this[int index]
        {
            set { arr[index] = value; }
            get { return (DV)arr[index]; }
        }
        public DV this[object key]
        {
            set { arr[key] = value; }
            get { return (DV)arr[key]; }
        }
        public int Count
        {
            get { return arr.Count; }
        }
        public void Clear()
        {
            arr.Clear();
        }

        public FixedList Rows { get { return arr; } set { arr = value; } }

        public ArrayList Values
        {
            get { return arr.Keys; }
        }
        public ArrayList Displays
        {
            get
            {
                ArrayList ls = new ArrayList();
                foreach (DV kv in arr) ls.Add(kv.Display);
                return ls;
            }
            set
            {
                // Only existing positions are overwritten. With five names and three entries, the
                // first three displays change and the last two names are ignored.
                for (int i = 0; i < value.Count; i++) if (arr.Count > i) this[i].Display = value[i];
            }
        }
        public string DataBind(ArrayList sels)
        {
            ArrayList ls = new ArrayList();
            // The texts follow the order of the entries, not the order of sels.
            foreach (DV d in arr) if (sels.Contains(d.Value)) ls.Add(d.Display);
            return Func.ToArray(ls, ",");
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return arr.GetEnumerator();
        }
    }
}
