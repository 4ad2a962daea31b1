/*
 * Turns integer bit flags into WinForms choice controls and names. CheckList renders one CheckBox
 * or RadioButton into a TableLayoutPanel for each DVS key that passes the Visibles mask, checks
 * those in the Selecteds mask, and GetValue ORs the checked keys back into one integer. SetValue
 * must run before OnRender for its masks to take effect. Status wraps a master row and its
 * StatusDt children, caches lookups built from Children on first use, and converts between
 * combined flag values and comma-separated names. ClickArgs carries one or two untyped tags for
 * event handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.Common
{
    public class CheckList
    {
        /// <summary>
        /// Maps each flag value to its label. Keys are tested against the masks with bitwise AND,
        /// so each should be a distinct bit. Must be set before OnRender.
        /// </summary>
        public Dictionary<int, string> DVS;
        public TableLayoutPanel panel = null;
        /// <summary>
        /// int.MaxValue sets every bit below the sign bit, so by default every positive key is
        /// checked (Selecteds) and shown (Visibles).
        /// </summary>
        public int Selecteds = int.MaxValue;
        public int Visibles = int.MaxValue;
        public int ColWidth;
        public int Cols = 4;
        public int ColMargin;
        public bool MultiSel = true;

        event EventHandler click;

        public CheckList()
        {
            panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.Tag = this;
        }

        public TableLayoutPanel OnRender()
        {
            panel.ColumnStyles.Clear();
            panel.ColumnCount = Cols;
            for (int i = 0; i <= panel.ColumnCount; i++)
                if (ColWidth == 0)
                    panel.ColumnStyles.Add(new ColumnStyle());
                else
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ColWidth));

            if (MultiSel)
            {
                // Every child is a CheckBox only in multi-select mode, which the cast in
                // control_DoubleClick relies on.
                panel.DoubleClick += new EventHandler(control_DoubleClick);
            }

            ButtonBase btnc = null;
            // 逐次生成多选择控件
            int i1 = 0;
            foreach (int oiVal in this.DVS.Keys)
            {
                // Keys sharing no bit with Visibles are skipped: Visibles 5 shows keys 1 and 4 but
                // not 2.
                if ((Visibles & oiVal) == 0) continue;
                if (MultiSel)
                {
                    btnc = new CheckBox();
                    ((CheckBox)btnc).Checked = (Selecteds & oiVal) > 0;
                }
                else
                {
                    btnc = new RadioButton();
                    ((RadioButton)btnc).Checked = (Selecteds & oiVal) > 0;
                }
                btnc.AutoSize = true;
                btnc.Click += new EventHandler(control_Click);
                btnc.AutoEllipsis = true;
                btnc.Tag = oiVal;
                btnc.Text = this.DVS[oiVal];
                btnc.Margin = new Padding(ColMargin, 3, ColMargin, 3);
                panel.Controls.Add(btnc);
                i1++;
            }

            // Rounds up: 5 controls with Cols 4 gives 4/4+1 = 2 rows. With no controls, -1/4
            // truncates to 0, so one row is still added.
            int rows = (panel.Controls.Count - 1) / Cols + 1;
            for (int i = 0; i < rows; i++)
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));

            return panel;
        }

        public event EventHandler Click
        {
            // Keeps only the first handler and ignores others while it is attached. Removing any
            // handler clears it.
            add { if (click == null) click += value; }
            remove { click = null; }
        }

        void control_Click(object sender, EventArgs e)
        {
            if (click != null) click(sender, e);
        }
        bool selAll;
        void control_DoubleClick(object sender, EventArgs e)
        {
            // Alternate double-clicks check and uncheck all boxes. Disabled boxes keep their
            // state.
            selAll = !selAll;
            foreach (CheckBox ck in panel.Controls)
                if (ck.Enabled)
                    ck.Checked = selAll;
        }

        public void SetValue(string val)
        {
            // Expects "selected,visible": "3,7" gives Selecteds 3 and Visibles 7. Text without a
            // comma leaves Visibles at int.MaxValue. A null val throws.
            string[] arr = val.Split(',');
            this.Selecteds = arr.Length > 0 ? Func.ConvertInt(arr[0], 0) : int.MaxValue;
            this.Visibles = arr.Length > 1 ? Func.ConvertInt(arr[1], 0) : int.MaxValue;
        }
        public int GetValue()
        {
            // ORs the Tag of each checked, enabled control, so boxes 1 and 4 give 5 and none gives
            // 0. Relies on every child having the type that MultiSel implies, as OnRender creates
            // them.
            int ret = 0;
            if (MultiSel)
            {
                foreach (CheckBox ck in panel.Controls)
                    if (ck.Checked && ck.Enabled)
                        ret |= Func.ConvertInt(ck.Tag);
            }
            else
            {
                foreach (RadioButton ck in panel.Controls)
                    if (ck.Checked && ck.Enabled)
                        ret |= Func.ConvertInt(ck.Tag);
            }
            return ret;
        }
    }

    /// <summary>
    /// 这是一个状态的Row
    /// </summary>
    public class Status
    {
        public int ID;
        public string StatusName;

        /// <summary>
        /// Must be assigned before DVS, StatusDts, the indexer or any lookup, since they all
        /// enumerate it.
        /// </summary>
        public StatuseDts Children;
        Dictionary<int, string> dvs;
        // bitor all values
        int all;
        // max value
        int max;
        /// <summary>
        /// Built once and cached, so later changes to Children are not reflected. Two children with
        /// the same StatusValue make Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, string> DVS
        {
            get
            {
                if (dvs == null)
                {
                    dvs = new Dictionary<int, string>();
                    foreach (StatusDt dt in Children)
                        dvs.Add(dt.StatusValue, dt.StatusName);
                }
                return dvs;
            }
        }
        List<StatusDt> statusDts;
        public List<StatusDt> StatusDts
        {
            get
            {
                if (statusDts == null)
                {
                    statusDts = new List<StatusDt>();
                    foreach (StatusDt dt in Children)
                        statusDts.Add(dt);
                }
                return statusDts;
            }
        }

        public Status(DataRow dr)
        {
            this.ID = Func.ConvertInt(dr[0]);
            this.StatusName = Func.StrConv((string)dr[1]);
        }

        public StatusDt this[int statusValue]
        {
            get
            {
                return Children.GetByVal(statusValue);
            }
        }

        int _isMulti = -1;
        /// <summary>
        /// 判断当前状态是不是多状态类型的，多状态类型表示允许状态之间可以存在交叉的，如在考核中即为3
        /// </summary>
        public bool IsMulti()
        {
            // Returns false when any child has StatusValue 3, otherwise true, including with no
            // children. Computed once and stored as 1 or 0.
            if (_isMulti == -1)
            {
                _isMulti = 1;
                foreach (StatusDt val in StatusDts)
                    if (val.StatusValue == 3)
                    {
                        _isMulti = 0;
                        break;
                    }
            }
            return _isMulti == 1;
        }

        /// <summary>
        /// 取得状态的合并值。比如（"合格,不合格"）对应着数值3（即：1+2）
        /// </summary>
        public int GetValue(string texts)
        {
            // Parts are not trimmed, so "A, B" fails to match a child named "B". Unknown names add
            // nothing.
            List<string> arr = new List<string>(texts.Split(','));
            int val = 0;
            foreach (StatusDt dt in Children)
                if (arr.Contains(dt.StatusName))
                    val |= dt.StatusValue;
            return val;
        }

        /// <summary>
        /// 状态值都相加生成的或的数
        /// </summary>
        public int GetAll()
        {
            // Cached only when nonzero, so it is recomputed on every call when there are no
            // children or all values are 0.
            if (all == 0)
            {
                foreach (StatusDt dt in Children)
                    all |= dt.StatusValue;
            }
            return all;
        }
        public int GetMax()
        {
            if (max == 0)
            {
                // Keeps the StatusValue of the last child enumerated. Like GetAll, it recomputes
                // while the result is 0.
                foreach (StatusDt dt in Children)
                    max = dt.StatusValue;
            }
            return max;
        }

        /// <summary>
        /// 根据状态值取得状态名称
        /// </summary>
        public string GetText(int n)
        {
            return GetText(n, IsMulti());
        }
        public string GetText(int n, bool multi)
        {
            // In multi mode it lists every child sharing any bit with n, in Children order:
            // children 1, 2 and 4 with n = 3 give "name1,name2". Otherwise only an exact match
            // counts. Both modes return an empty string when nothing matches.
            if (multi)
            {
                List<string> names = new List<string>();
                foreach (StatusDt dt in Children)
                {
                    if ((dt.StatusValue & n) > 0) names.Add(dt.StatusName);
                }
                if (names.Count > 0)
                    return string.Join(",", names.ToArray());
            }
            else
            {
                foreach (StatusDt dt in Children)
                {
                    if (dt.StatusValue == n)
                        return dt.StatusName;
                }
            }
            return "";
        }

        public int Count
        {
            get
            {
                return Children.Count;
            }
        }

    }

    /// <summary>
    /// 这是一个状态档案表，即状态的子表
    /// </summary>
    public class StatusDt
    {
        public Status Parent;

        public int ID;
        public int MasterId;
        // 状态值
        int statusValue;
        // 状态名称
        string statusName;
        public int StatusColor;

        /// <summary>
        /// Reads the row by position: 0 ID, 1 MasterId, 2 StatusValue, 3 StatusName, 4 StatusColor.
        /// The string cast throws if column 3 holds DBNull.
        /// </summary>
        public StatusDt(Status p, DataRow dr)
        {
            this.Parent = p;
            this.ID = Func.ConvertInt(dr[0]);
            this.MasterId = Func.ConvertInt(dr[1]);
            this.statusValue = Func.ConvertInt(dr[2]);
            this.statusName = Func.StrConv((string)dr[3]);
            this.StatusColor = Func.ConvertInt(dr[4]);
        }
        public int StatusValue
        {
            get { return statusValue; }
            set { statusValue = value; }
        }
        public string StatusName
        {
            get { return statusName; }
            set { statusName = value; }
        }

        public string StatusFName
        {
            get { return StatusValue + " - " + StatusName;  }
        }

    }

    public class ClickArgs : EventArgs
    {
        /// <summary>
        /// One slot backs Tag, EditType and ToolBarType. The typed getters unbox it, so they throw
        /// when it is null or holds a value that cannot unbox to that enum.
        /// </summary>
        object _tag;
        object _tag2;

        public ClickArgs() { }
        public ClickArgs(object tag)
        {
            _tag = tag;
        }
        public ClickArgs(object tag, object tag2)
        {
            _tag = tag;
            _tag2 = tag2;
        }
        public EditType EditType
        {
            get { return (EditType)_tag; }
            set { _tag = value; }
        }
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        public object Tag2
        {
            get { return _tag2; }
            set { _tag2 = value; }
        }
        public ToolBarType ToolBarType
        {
            get { return (ToolBarType)_tag; }
            set { _tag = value; }
        }

    }
}
