/*
 * Looks up display names for coded option values, grouped by a numeric id. A top-level ParmPres
 * maps each id to a child ParmPres, and each child maps stored values to names. The map is loaded
 * once, from the sysparmpredt table by the indexer or from a fixed list by GetOff. Whichever call
 * runs first decides what both see afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Normetro.Frame.Common
{
    public class ParmPre
    {
        public string PreValue;
        public string PreName;

        public ParmPre(string preValue, string preName)
        {
            PreValue = preValue;
            PreName = preName;
        }
    }

    public class ParmPres : IEnumerable
    {
        /// <summary>
        /// Filled only on the top-level instance; maps each id to its group of options.
        /// </summary>
        private Dictionary<int, ParmPres> _rows;
        /// <summary>
        /// Within one group: stored option value to display name.
        /// </summary>
        private readonly Dictionary<string, string> _subs;

        public ParmPres()
        {
            _subs = new Dictionary<string, string>();
        }

        /// <summary>
        /// The first call loads all rows of sysparmpredt; an id with no rows throws
        /// KeyNotFoundException.
        /// </summary>
        public ParmPres this[int preid]
        {
            get
            {
                if (_rows == null)
                    Initial(Func.UI.DB.ExecuteDataSetStr("select * from sysparmpredt order by ParmPreId, ParmPreValue"));
                return _rows[preid];
            }
        }
        /// <summary>
        /// Offline counterpart of the indexer: fills the same cache from the fixed list below
        /// through WinUI.OffPosMain.Instance.SDF.
        /// </summary>
        public ParmPres GetOff(int preid)
        {
            if (_rows == null)
                Initial(WinUI.OffPosMain.Instance.SDF.ExecuteDataSet(
@"
select 0 PARMPREVALUE,1 PARMPREID, 'NO' PARMPRENAME  UNION ALL
select 1,1,'YES'  UNION ALL
select 2,1,'ALL'  UNION ALL
select 0,7,'取整到元'  UNION ALL
select 1,7,'四舍五入到元'  UNION ALL
select 2,7,'取整到角'  UNION ALL
select 3,7,'四舍五入到角'  UNION ALL
select 4,7,	'取整到分'  UNION ALL
select 5,7,	'四舍五入到分'  UNION ALL
select 0,9,	'不提示'  UNION ALL
select 1,9,	'提示是否继续'  UNION ALL
select 2,9,	'提示并退出'  ")
                );
            return _rows[preid];
        }

        private void Initial(DataSet ds)
        {
            _rows = new Dictionary<int, ParmPres>();
            // Rows are grouped by ParmPreId; a value repeated within one id makes AddPre throw
            // ArgumentException.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                int preid = Func.ConvertInt(dr["ParmPreId"]);
                string preValue = Func.ConvertStr(dr["ParmPreValue"]);
                string preName = Func.ConvertStr(dr["ParmPreName"]);
                if (!_rows.ContainsKey(preid))
                    _rows.Add(preid, new ParmPres());
                _rows[preid].AddPre(preValue, preName);
            }
        }

        public void AddPre(string preValue, string preName)
        {
            _subs.Add(preValue, preName);
        }

        public string GetDispName(string preValue)
        {
            return _subs[preValue];
        }

        public Dictionary<string, string> Subs
        {
            get { return _subs; }
        }

        /// <summary>
        /// Yields display names only; Subs gives the value-to-name pairs.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _subs.Values.GetEnumerator();
        }
    }
}
