/*
 * Result envelope holding a success flag, error text, a free-form scale string and tabular data.
 */
using System.Data;

namespace Normetro.Frame.Common
{
    public class JsonOut
    {
        public bool success;
        public string error;
        public string scale;
        private DataSet _data;

        public JsonOut() { }

        public JsonOut(bool suc) { success = suc; }

        public JsonOut(string s) { scale = s; }

        /// <summary>
        /// The getter creates an empty DataSet on first read. The setter accepts all pending
        /// changes on the assigned set.
        /// </summary>
        public DataSet data { get { return _data == null ? _data = new DataSet() : _data; } set { (_data = value).AcceptChanges(); } }
    }
}
