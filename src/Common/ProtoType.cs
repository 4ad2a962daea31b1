/*
 * Holds naming settings for either the style/SKU dimension or the material dimension: key columns,
 * view function, table names, display name and number format. Create looks up the instance for a
 * type string in a static dictionary and builds it only on the first request. Repeated calls with
 * the same string therefore share one object.
 */
using System;
using System.Collections.Generic;

namespace Normetro.Frame.Common
{
    public class ProtoType
    {
        private string styleid;
        private string skuid;
        private string view;
        private string name;
        private string style;
        
        private string tableName;
        private string tableSku;
        private string format;
        private Guid tableId;
        private bool isMat;
        private bool isDec;
        private int length;
        private int maskEnum;
        private SelectType selectType;

        private static Dictionary<string, ProtoType> dt = new Dictionary<string, ProtoType>();
        
        public static ProtoType Create(SelectType type)
        {
            // The lookup key is the member name with "Id" appended.
            return Create(type + "Id");
        }

        public static ProtoType Create(string type)
        {
            if (!dt.ContainsKey(type))
                dt.Add(type, new ProtoType(type));
            return dt[type];
        }

        /// <summary>
        /// Only "SkuId" and "StyleId" select the style branch, compared case-sensitively; every
        /// other string gets the material settings.
        /// </summary>
        public ProtoType(string type)
        {
            var ui = Func.UI;
            if (type.Equals("SkuId") || type.Equals("StyleId"))
            {
                styleid = "StyleId";
                skuid = "SkuId";
                style = "Style";
                view = "Func_Sku()";
                tableName = "DefStyleView";
                tableSku = "DefSkuView";
                name = "款号";

                // isDec has not been assigned in this branch, so it is false here and the result
                // is length 0, maskEnum 2 and format "0".
                length = isDec ? 4 : 0;
                maskEnum = isDec ? 6 : 2;
                format = isDec ? "0.####" : "0";
            }
            else
            {
                styleid = "MatGId";
                skuid = "MatId";
                style = "MatGrp";
                view = "Func_PMat()";
                tableName = "DefPMatGrpView";
                tableSku = "DefPMatView";
                name = "物料";
                // Materials are marked as decimal with 4 places and format "0.####"; maskEnum
                // keeps its default 0.
                isMat = isDec = true;
                length = 4;
                format = "0.####";
            }
        }

        public string StyleId
        {
            get { return styleid; }
        }

        public string SkuId
        {
            get { return skuid; }
        }

        public string Style
        {
            get { return style; }
        }

        public string View
        {
            get { return view; }
        }

        public string Name
        {
            get { return name; }
        }

        public Guid TableId
        {
            get { return tableId; }
        }

        public string TableName
        {
            get { return tableName; }
        }

        public string TableSku
        {
            get { return tableSku; }
        }

        public int Length
        {
            get { return length; }
        }

        public string Format
        {
            get { return format; }
        }

        public int MaskEnum
        {
            get { return maskEnum; }
        }

        public bool IsDec
        {
            get { return isDec; }
        }

        public bool IsMat
        {
            get { return isMat; }
        }

        public SelectType SelectType
        {
            get { return selectType; }
        }
    }
}
