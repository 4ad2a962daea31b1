/*
 * Carries three untyped values plus a tag, a flag, an amount and two Guids, and converts them to
 * and from a comma-separated string. Only First, Second, Third and Tag raise PropertyChanged when
 * set through their properties. The indexer, QueryString and the remaining properties write the
 * fields without notifying. Equality depends on the three values alone.
 */
using System;
using System.ComponentModel;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// A transfer object contains 3 fields
    /// </summary>
    public class Triobject : INotifyPropertyChanged
    {
        private object first;
        private object second;
        private object third;
        private object tag;
        private bool flag;
        private decimal money;
        private Guid orig;
        private Guid dest;


        public Triobject() { }
        public Triobject(object x) { first = x; }
        public Triobject(object x, object y) { first = x; second = y; }
        public Triobject(object x, object y, object z) { first = x; second = y; third = z; }

        /// <summary>
        /// Two Triobjects are equal when their three values match under object.Equals, which also
        /// treats two nulls as equal; tag, flag, money and the Guids are ignored. Any other
        /// argument falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Triobject)
            {
                Triobject tobj = (Triobject)obj;
                return object.Equals(this.first, tobj.First) && object.Equals(this.second, tobj.Second) && object.Equals(this.third, tobj.Third);
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public object Tag
        {
            get { return tag; }
            set { this.tag = value; NotifyPropertyChange("Tag"); }
        }

        public bool Flag
        {
            get { return this.flag; }
            set { this.flag = value; }
        }

        public decimal Money
        {
            get { return this.money; }
            set { money = value; }
        }

        public Guid Orig
        {
            get { return orig; }
            set { orig = value; }
        }

        public Guid Dest
        {
            get { return dest; }
            set { dest = value; }
        }


        public object First
        {
            get { return first; }
            set { first = value; NotifyPropertyChange("First"); }
        }

        /// <summary>
        /// A null second or third value becomes empty text, so two nulls give " - ".
        /// </summary>
        public string FullName
        {
            get { return second+" - "+third; }
        }

        public object this[int index]
        {
            // Reads through a new three-element array, so an index outside 0 to 2 throws
            // IndexOutOfRangeException.
            get { return this.ItemArray[index]; }
            set
            {
                // Indexes other than 0, 1 and 2 are ignored on write.
                switch (index)
                {
                    case 0:
                        first = value;
                        break;
                    case 1:
                        second = value;
                        break;
                    case 2:
                        third = value;
                        break;
                }
            }
        }

        public object[] ItemArray
        {
            get { return new object[] {first,second,third }; }
        }

        public string QueryString
        {
            // Joins the three values and the two Guids, in that order, as five comma-separated
            // fields.
            get { return first + "," + second + "," + third + "," + orig + "," + dest; }
            set
            {
                // An empty or absent segment keeps the current field. For example, "a,,c" sets
                // first to "a" and third to "c" and leaves second and both Guids as they were. The
                // three values are stored as strings.
                string[] vals = value.Split(',');
                if (vals.Length > 0 && vals[0]!="") first = vals[0];
                if (vals.Length > 1 && vals[1] != "") second = vals[1];
                if (vals.Length > 2 && vals[2] != "") third = vals[2];
                if (vals.Length > 3 && vals[3] != "") orig = Func.ConvertGuid(vals[3]);
                if (vals.Length > 4 && vals[4] != "") dest = Func.ConvertGuid(vals[4]);
            }
        }

        public object Second
        {
            get { return second; }
            set { second = value; NotifyPropertyChange("Second"); }
        }

        public object Third
        {
            get { return third; }
            set { third = value; NotifyPropertyChange("Third"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }

}
