/*
 * Carries the logged-in user's identity, company, store and permission data, read from a login
 * DataRow. Columns that may be absent are checked before they are read, and some of them set
 * global state in Func, Const and the application settings. IsBuyer and ParentId are cached after
 * the first lookup. When the row holds them, no query is made. Permission checks test bits of
 * UserPara.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Normetro.Frame.Common;


namespace Normetro.Frame.Common
{
    public class User
    {
        /// <summary>
        /// This gives an empty string when ID is 0, and otherwise "code - name", for example "001 -
        /// Li".
        /// </summary>
        public string FullName { get { return ID == 0 ? "" : UserCode + " - " + UserName; } }

        public int ID;
        public int CID;
        public string Company;
        public string CompanyFName;
        public int CopyRight;
        public bool XE;
        public int AccMonth;
        public string Token;
        public string UserCode;
        public string UserName;
        public string LoginPswd;
        public int EmpId;
        public int StoreId;
        public int BuyerId;
        public int UserPara;
        public int MatType;
        public string Brands;
        public string Brands2;
        public string AppKey;
        public string StoreCode;
        public string StoreName;
        public decimal PosDis;
        public int MaxUsers;
        public int MaxPoss;
        public int MaxApps;
        public string SourceType = "WIN";
        public int ShowStocks = 15;
        public int ListDay = -1;
        public int RptDay = -1;
        public int RptMon = -1;
        public bool OffPos;
        public bool IsAdmin;
        public string Logo_path;
        public string Url;
        private string isBuyer, parentId;
        public User()
        {
        }
        public User(DataRow dr)
        {
            // The columns read without a Contains check must be present, because DataRow's indexer
            // throws for an unknown column.
            ID = Func.ConvertInt(dr["ID"]);
            CID = Func.ConvertInt(dr["CID"]);
            if (dr.Table.Columns.Contains("Token")) Token = Func.ConvertStr(dr["Token"]);
            UserCode = Func.ConvertStr(dr["UserCode"]);
            UserName = Func.ConvertStr(dr["UserName"]);
            LoginPswd = Func.ConvertStr(dr["LoginPswd"]);
            EmpId = Func.ConvertInt(dr["EmpId"]);
            StoreId = Func.ConvertInt(dr["StoreId"]);
            BuyerId = Func.ConvertInt(dr["BuyerId"]);
            Company = Func.ConvertStr(dr["CompanyCode"]);
            CompanyFName = Func.ConvertStr(dr["CompanyFName"]);
            XE = Func.ConvertFlg(dr["XE"]);
            AccMonth = Func.ConvertInt(dr["AccMonth"]);
            SourceType = Func.ConvertStr(dr["SourceType"]);
            PosDis = Func.ConvertMoney(dr["PosDis"]);
            UserPara = Func.ConvertInt(dr["UserPara"]);
            MatType = Func.ConvertInt(dr["MatType"]);
            AppKey = Func.ConvertStr(dr["AppKey"]);
            Brands = Func.ConvertStr(dr["Brands"]);
            if (dr.Table.Columns.Contains("Brands2")) Brands2 = Func.ConvertStr(dr["Brands2"]);
            // The check is for MAXAPPS, but the block reads five columns: MaxUsers, MaxPoss,
            // MaxApps, Store and StoreName.
            if (dr.Table.Columns.Contains("MAXAPPS"))
            {
                MaxUsers = Func.ConvertInt(dr["MaxUsers"]);
                MaxPoss = Func.ConvertInt(dr["MaxPoss"]);
                MaxApps = Func.ConvertInt(dr["MaxApps"]);
                StoreCode = Func.ConvertStr(dr["Store"]);
                StoreName = Func.ConvertStr(dr["StoreName"]);
            }
            // The language and traditional-script settings go into static Func fields and the
            // PosLang app setting, so they affect the whole application. IsAdmin is set only
            // inside this block, and it is true for user code "000" or when the IsAdmin flag is
            // set.
            if (dr.Table.Columns.Contains("Lang"))
            {
                Func.Lang = Func.ConvertStr(dr["Lang"]);
                Func.Tradition = Func.ConvertFlg(dr["Tradition"]);
                IsAdmin = UserCode == "000" || Func.ConvertFlg(dr["IsAdmin"]);
                Normetro.Frame.WinUI.FormBase.SetAppSet("PosLang", Func.Lang);
            }
            if (dr.Table.Columns.Contains("logo_path")) Logo_path = Func.ConvertStr(dr["logo_path"]);
            if (dr.Table.Columns.Contains("CopyRight")) CopyRight = Func.ConvertInt(dr["CopyRight"]);
            // The mere presence of a POLAR column switches Const.POLAR on and runs
            // TSQL_POLAR.Init, whatever its value.
            if (dr.Table.Columns.Contains("POLAR")) { Const.POLAR = true; TSQL_POLAR.Init(); }
            if (dr.Table.Columns.Contains("IsBuyer"))
            {
                // Preloading these fields lets IsBuyer and ParentId skip their database queries.
                isBuyer = Func.ConvertStr(dr["IsBuyer"]);
                parentId = Func.ConvertStr(dr["ParentId"]);
            }

        }
        public bool HasPermis(int para)
        {
            // This is true when any bit of para is also set in UserPara. With UserPara 1280,
            // HasPermis(256) and HasPermis(1024) are true, HasPermis(512) is false, and para 0 is
            // always false.
            return (UserPara & para) > 0;
        }
        public bool NotExport()
        {
            return (UserPara & 256) > 0;
        }
        public bool ModulePass()
        {
            return (UserPara & 1024) > 0;
        }
        public string Replace(object orig)
        {
            // Placeholders are replaced with the user's ids. With ID 12 and StoreId 3, "u=$USERID$
            // and s=$STOREID$" becomes "u=12 and s=3".
            return Func.ConvertStr(orig).Replace("$USERID$", ID.ToString()).Replace("$STOREID$", StoreId.ToString()).Replace("$MATTYPE$", MatType.ToString());
        }
        public bool IsBuyer
        {
            get
            {
                // The lookup uses the shared session database and StoreId. The text result is
                // cached, and ConvertFlg turns it into a bool on each read.
                if (isBuyer == null) isBuyer = Func.UI.DB.ExecuteScalarStr("select IsBuyer(:1) from dual", StoreId);
                return Func.ConvertFlg(isBuyer);
            }
        }
        public int ParentId
        {
            get
            {
                // The ParentId lookup goes through BuyerId in defbuyer.
                if (parentId == null) parentId = Func.UI.DB.ExecuteScalarStr("select ParentId from defbuyer where id=:1", BuyerId);
                return Func.ConvertInt(parentId);
            }
        }
        private Dictionary<int, String> _parms;
        public Dictionary<int, String> Parms
        {
            get
            {
                // The dictionary is created on first access, so Parms never returns null.
                if (_parms == null) _parms = new Dictionary<int, String>();
                return _parms;
            }
        }
        private Dictionary<int, int> _orders;
        public Dictionary<int, int> Orders
        {
            get
            {
                // Like Parms, Orders is created lazily and never returns null.
                if (_orders == null) _orders = new Dictionary<int, int>();
                return _orders;
            }
        }
    }
}
