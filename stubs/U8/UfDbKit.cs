// Stand-in for Yonyou U8's UfDbKit (COM database access of U8, installed only with U8) and ADODB's Recordset:
// the members UF.cs uses. Without an U8 account database, OpenDatabase refuses.
using System;
using System.Collections.Generic;

namespace ADODB
{
    public class Field
    {
        public object Value { get; set; }
    }

    public class Fields
    {
        private readonly Dictionary<string, Field> _byName = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Field> _list = new List<Field>();

        public Field this[object index]
        {
            get
            {
                if (index is string) return _byName[(string)index];
                return _list[Convert.ToInt32(index)];
            }
        }

        public void Append(string name, object value)
        {
            Field f = new Field { Value = value };
            _byName[name] = f;
            _list.Add(f);
        }
    }

    public class Recordset
    {
        public Fields Fields { get; } = new Fields();
    }
}

namespace UfDbKit
{
    public class UfRecordset
    {
        public ADODB.Fields Fields { get; } = new ADODB.Fields();
        /// <summary>
        /// EOF is fixed at true and MoveNext always throws, so a loop over this recordset never
        /// reads a row.
        /// </summary>
        public bool EOF { get { return true; } }
        public void MoveNext() { throw new InvalidOperationException("EOF"); }
    }

    public class UfDatabase
    {
        public bool OpenDatabase(string connect, object exclusive, object readOnly, object options)
        {
            if (string.IsNullOrEmpty(connect)) throw new InvalidOperationException("U8 账套数据库不可用");
            throw new InvalidOperationException("U8 账套数据库不可用：" + connect);
        }

        /// <summary>
        /// OpenRecordset always throws in this stub, whatever the SQL.
        /// </summary>
        public object OpenRecordset(string sql)
        {
            throw new InvalidOperationException("U8 账套数据库未打开");
        }
    }
}
