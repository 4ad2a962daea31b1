/*
 * Helpers for the framework's enums: typed arrays listing every member of an enum, lookups that
 * turn one enum into another enum or into display text, and a builder for DataTable filter
 * templates. Most array properties call GetValues<T>, which reads the enum's literal fields by
 * reflection, so each read builds a new array. The parsing helpers fall back to ActionType.Search
 * when a name is not an ActionType member. The mapping switches fall back to a fixed value on
 * unlisted input: empty text, DCHidden or DCSum. SysColPers is the only cached value, and it is
 * filled on first read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;

namespace Normetro.Frame.Common
{
    public class Enums
    {
        public static ActionType[] ActionTypes { get { return GetValues<ActionType>(); } }
        public static ControlType[] ControlTypes { get { return GetValues<ControlType>(); } }
        public static DataType[] DataTypes { get { return GetValues<DataType>(); } }
        public static InputType[] InputTypes { get { return GetValues<InputType>(); } }
        public static PermisType[] PermisTypes { get { return GetValues<PermisType>(); } }
        public static PropType[] PropTypes { get { return GetValues<PropType>(); } }
        public static UserPara[] UserParas { get { return GetValues<UserPara>(); } }
        public static ContentType[] ContentTypes { get { return GetValues<ContentType>(); } }

        public static ActionType ParseActionType(string text)
        {
            // Enum.IsDefined matches member names case-sensitively, while Parse is told to ignore
            // case, so text must already match a member exactly. "search" or a numeric string such
            // as "3" fails the check and yields Search, and a null text throws.
            if (Enum.IsDefined(typeof(ActionType), text))
                return (ActionType)Enum.Parse(typeof(ActionType), text, true);
            return ActionType.Search;
        }

        public static ShapeType[] ShapeTypes { get { return GetValues<ShapeType>(); } }
        public static JoinType[] JoinTypes { get { return GetValues<JoinType>(); } }
        public static FieldType[] FieldTypes { get { return GetValues<FieldType>(); } }
        public static SourceType[] SourceTypes { get { return GetValues<SourceType>(); } }
        public static SourceField[] SourceFields { get { return GetValues<SourceField>(); } }
        public static RibbonSize[] RibbonSizes { get { return GetValues<RibbonSize>(); } }

        public static PermisType SysColPers
        {
            get
            {
                // Zero doubles as the "not yet computed" marker. The union is built on the first
                // read and reused, and it ORs together every PermisType flag except ListDisp and
                // ListEdit.
                if (sysColPers == 0)
                {
                    foreach(PermisType pers in PermisTypes)
                        if (pers != PermisType.ListDisp && pers != PermisType.ListEdit)
                            sysColPers |= pers;
                }
                return sysColPers;
            }
        }
        private static PermisType sysColPers;

        public static ToolBarType[] ToolBarTypes { get { return GetValues<ToolBarType>(); } }
        public static ShowType[] ShowTypes { get { return GetValues<ShowType>(); } }
        public static SelectType[] SelectTypes { get { return GetValues<SelectType>(); } }

        /// <summary>
        /// Any BackType outside the three listed cases returns an empty string.
        /// </summary>
        public static string GetString(BackType type)
        {
            switch (type)
            {
                case BackType.Prevs:
                    return "上一节点";
                case BackType.First:
                    return "发起节点";
                case BackType.Every:
                    return "任意节点";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Any TopType outside the three listed cases returns an empty string.
        /// </summary>
        public static string GetString(TopType type)
        {
            switch (type)
            {
                case TopType.TopSelect:
                    return "指定主办";
                case TopType.TopFirst:
                    return "先接收主办";
                case TopType.TopLast:
                    return "最后一人主办";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a device result code to a message. 0 is success and the other listed codes are
        /// negative; any code not listed, positive ones included, returns the fallback message.
        /// </summary>
        public static string HCE300_RST(int rst)
        {
            switch (rst)
            {
                case 0:
                    return "操作成功";
                case -1:
                    return "操作错误";
                case -100:
                    return "当前设备正忙";
                case -10:
                    return "设备未打开";
                case -11:
                    return "设备已经打开";
                case -12:
                    return "磁卡读写机未联机";
                case -13:
                    return "错误的调用参数";
                case -14:
                    return " 操作已经超时";
                case -15:
                    return "用户中断";
                case -16:
                    return "用户按下ESC键中断操作";
                case -17:
                    return "空的输入缓冲区";
            }
            return "未知错误";
        }

        /// <summary>
        /// int maps to DataType.Status rather than to a numeric type. Any type not listed, such as
        /// long or double, falls back to DataType.String, the same as string.
        /// </summary>
        public static DataType GetDataType(Type dType)
        {
            if (dType == typeof(bool))
                return DataType.Boolean;
            else if (dType == typeof(DateTime))
                return DataType.DateTime;
            else if (dType == typeof(Guid))
                return DataType.Guid;
            else if (dType == typeof(decimal))
                return DataType.Decimal;
            else if (dType == typeof(int))
                return DataType.Status;
            else if (dType == typeof(string))
                return DataType.String;
            else return DataType.String;
        }

        /// <summary>
        /// Resolves the type by name from the Normetro.Frame assembly; an unknown name leaves type
        /// null and throws.
        /// </summary>
        public static object[] GetValues(string typeName)
        {
            // Unlike GetValues<T>, no enum check is made, so a non-enum type returns its public
            // constants; values come back boxed as object.
            Type type = Type.GetType(string.Format("Normetro.Frame.Common.{0}, Normetro.Frame", typeName));
            FieldInfo[] fs = type.GetFields();
            List<object> list = new List<object>();
            foreach (FieldInfo f in fs)
                if (f.IsLiteral)
                    list.Add(f.GetValue(type));
            return list.ToArray();
        }

        /// <summary>
        /// Picks the ActionType with the same member name as the toolbar value, so a ToolBarType
        /// with no matching name gives Search.
        /// </summary>
        public static ActionType GetAction(ToolBarType type)
        {
            string str = type.ToString();
            if (Enum.IsDefined(typeof(ActionType), str))
                return (ActionType)Enum.Parse(typeof(ActionType), str, true);
            return ActionType.Search;
        }

        /// <summary>
        /// Works like the ToolBarType overload but on any object's ToString text; a null tool
        /// throws NullReferenceException.
        /// </summary>
        public static ActionType GetAction(object tool)
        {
            if (Enum.IsDefined(typeof(ActionType), tool.ToString()))
                return (ActionType)Enum.Parse(typeof(ActionType), tool.ToString(), true);
            return ActionType.Search;
        }

        /// <summary>
        /// Converts to the DynamiCube constant of the same name; any value not listed becomes
        /// DCHidden.
        /// </summary>
        public static DynamiCubeLib.OrientationConstants GetOrient(OrientType obj)
        {
            switch (obj)
            {
                case OrientType.DCColumn: return DynamiCubeLib.OrientationConstants.DCColumn;
                case OrientType.DCRow: return DynamiCubeLib.OrientationConstants.DCRow;
                case OrientType.DCData: return DynamiCubeLib.OrientationConstants.DCData;
                case OrientType.DCPage: return DynamiCubeLib.OrientationConstants.DCPage;
            }
            return DynamiCubeLib.OrientationConstants.DCHidden;
        }

        /// <summary>
        /// Unlisted AggrType values default to DCSum, so they sum rather than fail.
        /// </summary>
        public static DynamiCubeLib.AggregateFunctions GetAggr(AggrType obj)
        {
            switch (obj)
            {
                case AggrType.DCSum: return DynamiCubeLib.AggregateFunctions.DCSum;
                case AggrType.DCCount: return DynamiCubeLib.AggregateFunctions.DCCount;
                case AggrType.DCAvg: return DynamiCubeLib.AggregateFunctions.DCAvg;
                case AggrType.DCMax: return DynamiCubeLib.AggregateFunctions.DCMax;
                case AggrType.DCMin: return DynamiCubeLib.AggregateFunctions.DCMin;
            }
            return DynamiCubeLib.AggregateFunctions.DCSum;
        }

        /// <summary>
        /// A public, static and writable array, so a change made by any caller is seen by all.
        /// </summary>
        public static string[] QtyCols = new string[] { "DestQty", "OrigQty", "QtyLeft2", "QtyLeft", "QtyRef2", "QtyRef", "QtyIn", "QtyOut", "Qty", "PreQty" };

        public static string GetDataSetExp(DataType dt, int comp)
        {
            return GetDataSetExp(dt, comp, string.Empty);
        }

        /// <summary>
        /// Returns a format template, not a finished expression: {0} stands for the column and {1}
        /// for the value, both filled later by string.Format. ext wraps the value placeholder in
        /// &lt;ext&gt;…&lt;/ext&gt;, and ext must not be null because its Length is read.
        /// </summary>
        public static string GetDataSetExp(DataType dt, int comp, string ext)
        {
            string s = "{1}";
            if (ext.Length > 0)
                s = string.Format("<{0}>{1}</{0}>", ext, s);
            // For the pattern cases, a non-string column is wrapped in Convert(...,
            // 'System.String') so LIKE can run on it, unless Func.IsWeb is set.
            string f = dt == DataType.String || Func.IsWeb ? "{0}" : "Convert({0}, 'System.String')";
            // Include on a Decimal column off the web with no ext gives "Convert({0},
            // 'System.String') LIKE '%{1}%'". StartsWith on a String column with ext "A" gives
            // "{0} LIKE '<A>{1}</A>%'". The six comparison cases return fixed templates that
            // ignore ext and type, and an unknown comp returns an empty string.
            switch ((CompareType)comp)
            {
                case CompareType.Big:
                    return "{0} > '{1}'";
                case CompareType.BigEqu:
                    return "{0} >= '{1}'";
                case CompareType.Small:
                    return "{0} < '{1}'";
                case CompareType.SmallEqu:
                    return "{0} <= '{1}'";
                case CompareType.Equal:
                    return "{0} = '{1}'";
                case CompareType.NotEqu:
                    return "{0} <> '{1}'";
                case CompareType.Include:
                    return f + " LIKE '%" + s + "%'";
                case CompareType.NotInclude:
                    return f + " NOT LIKE '%" + s + "%'";
                case CompareType.StartsWith:
                    return f + " LIKE '" + s + "%'";
                case CompareType.EndsWith:
                    return f + " LIKE '%" + s + "'";
                case CompareType.StartsNotWith:
                    return f + " NOT LIKE '" + s + "%'";
                case CompareType.EndsNotWith:
                    return f + " NOT LIKE '%" + s + "'";
            }
            return string.Empty;
        }

        /// <summary>
        /// DateTime yields the time of the call, and Decimal and Boolean both yield a boxed int 0.
        /// Any unlisted DataType, Status included, yields null.
        /// </summary>
        public static object GetDefault(DataType dType)
        {
            switch (dType)
            {
                case DataType.String:
                    return string.Empty;
                case DataType.Decimal:
                    return 0;
                case DataType.DateTime:
                    return DateTime.Now;
                case DataType.Boolean:
                    return 0;
                case DataType.Guid:
                    return Guid.Empty;
            }
            return null;
        }

        #region 未推入的

        public static CompareType[] CompareTypes { get { return GetValues<CompareType>(); } }
        public static MatrixTypeMat[] MatrixTypeMats { get { return GetValues<MatrixTypeMat>(); } }
        public static MatrixType[] MatrixTypes { get { return GetValues<MatrixType>(); } }
        public static ViewType[] ViewTypes { get { return GetValues<ViewType>(); } }

        /// <summary>
        /// Throws ArgumentException for a non-enum T. GetFields on an enum also returns the
        /// instance field holding the value, and the IsLiteral test skips it so only named members
        /// are collected.
        /// </summary>
        public static T[] GetValues<T>()
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException("Type '" + type.Name + "' is not an enum");
            }
            var list = new List<T>();
            foreach (FieldInfo f in type.GetFields())
                if (f.IsLiteral)
                    list.Add((T)f.GetValue(type));
            return list.ToArray();
        }

        #endregion
    }
}
