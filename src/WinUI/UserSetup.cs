/*
 * Lets the current user give personal values to system parameters marked profile=1 and saves them.
 * OnLoad sets up a five-column grid (hidden, code, name, value, personal checkbox) and calls
 * DoSearch. DoSearch loads the parameters and the user's own values in the background and hands
 * both to LoadGrid. LoadGrid shows the user's value where one exists and locks the value cell
 * otherwise, and clicking the checkbox locks or unlocks that cell. Saving writes each ticked
 * value, clears each value that was personal and is now unticked, and then reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FlexCell;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 用户设置（FormMain“设置 - 用户设置”）：同单机的 OffUserSetup，列出可个性化的系统参数（SYSPARM profile=1），
    /// 勾选“个性化”的参数按当前用户保存（SysParm_Set，经 FM.SetSysVar）。
    /// MENUS：扫描框输入的命令码 → 单据工具条按钮名（bt+名称），由 Builder 的扫描处理使用。
    /// </summary>
    public class UserSetup : FormBase
    {
        /// <summary>
        /// The shared instance behind Instance. It is rebuilt after the form has been disposed.
        /// </summary>
        private static UserSetup _instance;

        /// <summary>扫描命令码 → 工具条按钮名（不含 bt 前缀）</summary>
        public static readonly Dictionary<string, string> MENUS = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SAVE", "Save" }, { "SUBMIT", "Submit" }, { "UNSUBMIT", "Unsubmit" }, { "SUBMITPRINT", "SubmitPrint" },
            { "PRINT", "Print" }, { "REFRESH", "Refresh" }, { "DELETE", "Delete" }, { "CLOSE", "Close" }
        };

        /// <summary>
        /// Parameter codes whose drop-down lists the installed printers instead of a preset list.
        /// Codes are matched with string Contains.
        /// </summary>
        private static readonly string PRINTERS = "3100,3101,3102,3103,3900";

        private GroupBox gbMain;
        private Grid grid;
        private ToolStrip toolParm;
        private ToolStripButton btOK;
        private ToolStripButton btCancel;
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        /// <summary>
        /// Maps each code to whether the user had a personal value when the grid was last loaded.
        /// Saving uses it to find the values to clear.
        /// </summary>
        private Dictionary<string, bool> personal = new Dictionary<string, bool>();

        public UserSetup()
        {
            gbMain = new GroupBox();
            grid = new Grid();
            toolParm = new ToolStrip();
            btOK = new ToolStripButton();
            btCancel = new ToolStripButton();
            plChild = new Panel();
            userWait1 = new Normetro.Frame.Common.UserWait();
            SuspendLayout();
            gbMain.Controls.Add(grid);
            gbMain.Controls.Add(toolParm);
            gbMain.Dock = DockStyle.Fill;
            gbMain.Name = "gbMain";
            gbMain.Padding = new Padding(8, 3, 8, 8);
            gbMain.Text = "用户设置";
            grid.Dock = DockStyle.Fill;
            grid.Name = "grid";
            toolParm.AutoSize = false;
            toolParm.Size = new Size(570, 30);
            toolParm.BackColor = SystemColors.Window;
            toolParm.GripStyle = ToolStripGripStyle.Hidden;
            toolParm.Font = new Font("宋体", 10F);
            toolParm.Name = "toolParm";
            toolParm.Items.AddRange(new ToolStripItem[] { btOK, new ToolStripSeparator(), btCancel });
            toolParm.ItemClicked += new ToolStripItemClickedEventHandler(toolParm_ItemClicked);
            btOK.Image = Properties.Resources.save;
            btOK.Name = "btOK";
            btOK.Text = "保存";
            btCancel.Image = Properties.Resources.close;
            btCancel.Name = "btCancel";
            btCancel.Text = "关闭";
            plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            plChild.Name = "plChild";
            plChild.Location = new Point(3, 3);
            plChild.Size = new Size(586, 367);
            plChild.Visible = false;
            userWait1.Anchor = plChild.Anchor;
            userWait1.BackColor = Color.Transparent;
            userWait1.Location = new Point(3, 3);
            userWait1.Name = "userWait1";
            userWait1.Size = new Size(586, 367);
            userWait1.Visible = false;
            BackColor = SystemColors.Window;
            ClientSize = new Size(680, 480);
            Controls.Add(gbMain);
            Controls.Add(plChild);
            Controls.Add(userWait1);
            Font = new Font("宋体", 10F);
            Name = "UserSetup";
            Padding = new Padding(3);
            Text = "用户设置";
            ResumeLayout(false);
        }

        public static UserSetup Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed) _instance = new UserSetup();
                return _instance;
            }
        }

        public override void OnLoad()
        {
            Icon = GetIcon("others.ico");
            grid.DefaultRowHeight = 28;
            grid.DisplayFocusRect = false;
            grid.BackColor = Color.White;
            grid.BackColorBkg = Color.White;
            grid.BackColorSel = Const.READONLY;
            grid.ExtendLastCol = false;
            grid.MultiSelect = false;
            grid.AllowUserResizing = ResizeEnum.Both;
            grid.Font = new Font("宋体", 11F);
            grid.DefaultFont = new Font("宋体", 11F);
            grid.CheckedImage = Properties.Resources._checked;
            grid.UncheckedImage = Properties.Resources._unchecked;
            grid.AllowUserSort = false;
            grid.Rows = 1;
            grid.Cols = 5;
            grid.Column(0).Visible = false;
            grid.Column(1).Width = 70;
            grid.Column(2).Width = 250;
            grid.Column(3).Width = 250;
            grid.Column(4).Width = 80;
            grid.Locked = false;
            // Code and name stay locked, while the value and checkbox columns can change. LoadGrid
            // then locks individual value cells again.
            grid.Column(1).Locked = grid.Column(2).Locked = true;
            grid.Column(4).CellType = CellTypeEnum.CheckBox;
            grid.Cell(0, 1).Text = "编号";
            grid.Cell(0, 2).Text = "名称";
            grid.Cell(0, 3).Text = "参数值";
            grid.Cell(0, 4).Text = "个性化";
            grid.MouseDown += new Grid.MouseDownEventHandler(grid_MouseDown);
            grid.ComboDropDown += new Grid.ComboDropDownEventHandler(grid_ComboDropDown);
            DoSearch();
        }

        private void grid_MouseDown(object Sender, MouseEventArgs e)
        {
            // Only checkbox clicks on data rows are handled, since row 0 is the header.
            if (grid.MouseCol != 4 || grid.MouseRow < 1) return;
            Cell current = grid.Cell(grid.MouseRow, grid.MouseCol);
            // 勾选前读到的状态：已勾选则要取消，值锁定变灰
            bool b = Func.ConvertFlg(current.Text);
            // When the box was clear, the value cell is unlocked and the text is set back to
            // black.
            grid.Cell(current.Row, 3).Locked = b;
            grid.Range(current.Row, 1, current.Row, 3).ForeColor = b ? Const.READONLY : Color.Black;
        }

        private void grid_ComboDropDown(object Sender, Grid.ComboDropDownEventArgs e)
        {
            // Combo 0 is shared by every combo cell, so its items are rebuilt on each drop-down.
            FlexCell.ComboBox cb = grid.ComboBox(0);
            cb.Items.Clear();
            // Rows whose code appears in PRINTERS get the installed printer names. Other rows get
            // the display names of the preset whose id is kept in the cell's Tag.
            if (PRINTERS.Contains(grid.Cell(e.Row, 1).Text))
                foreach (string str in Func.Printers) cb.Items.Add(str);
            else
                foreach (string str in FM.ParmPres[Func.ConvertInt(grid.Cell(e.Row, e.Col).Tag)].Subs.Values) cb.Items.Add(str);
        }

        /// <summary>可个性化参数和当前用户已设的值</summary>
        private void DoSearch()
        {
            DataSet ds = null;
            DataTable user = null;
            userWait1.RunAync(delegate
            {
                // Reads only this company's parameters, ordered by code, with :1 bound to CID.
                ds = DB.ExecuteDataSetStr("select parmcode,parmname,parmvalue,parmpreid from sysparm where profile=1 and cid=:1 order by parmcode", CID);
                List<string> codes = new List<string>();
                foreach (DataRow dr in ds.Tables[0].Rows) codes.Add(Func.ConvertStr(dr["PARMCODE"]));
                // With no codes the user query is skipped and an empty table is used instead.
                user = codes.Count == 0 ? new DataTable() : DB.GetUserVars(string.Join(",", codes.ToArray()), UserId);
            }, delegate { LoadGrid(ds.Tables[0], user); });
        }

        private void LoadGrid(DataTable parms, DataTable user)
        {
            // Redrawing is switched off during the fill and done once at the end.
            grid.AutoRedraw = false;
            grid.Rows = 1;
            // Shrinking the grid to the header first drops the old rows before the new count is
            // set.
            grid.Rows = parms.Rows.Count + 1;
            // GetUserVars：第 0 列值，第 1 列参数编号
            Dictionary<string, string> ht = new Dictionary<string, string>();
            foreach (DataRow dr in user.Rows)
                if (user.Columns.Count > 1) ht[Func.ConvertStr(dr[1])] = Func.ConvertStr(dr[0]);
            personal.Clear();
            int i = 1;
            foreach (DataRow dr in parms.Rows)
            {
                string code = Func.ConvertStr(dr["PARMCODE"]);
                string value = Func.ConvertStr(dr["PARMVALUE"]);
                bool ip = ht.ContainsKey(code);
                // A personal value replaces the company default read from PARMVALUE.
                if (ip) value = ht[code];
                personal[code] = ip;
                grid.Cell(i, 1).Text = code;
                grid.Cell(i, 2).Text = Func.StrConv(Func.ConvertStr(dr["PARMNAME"]));
                Cell c = grid.Cell(i, 3);
                int preId = Func.ConvertInt(dr["PARMPREID"]);
                // The preset id is kept in the Tag, both for the drop-down and for mapping the
                // value back when saving.
                c.Tag = preId.ToString();
                // Preset parameters and printer codes get a combo. Printer values stay as raw
                // text, since no preset translates them.
                if (preId > 0 || PRINTERS.Contains(code)) c.CellType = CellTypeEnum.ComboBox;
                // Preset values show their display name from GetDispName instead of the stored
                // key.
                c.Text = preId > 0 ? FM.ParmPres[preId].GetDispName(value) : value;
                c.Locked = !ip;
                if (!ip) grid.Range(i, 1, i, 3).ForeColor = Const.READONLY;
                grid.Cell(i, 4).Text = ip ? "1" : "0";
                i++;
            }
            // The row count ends at the number of parameters plus 1 for the header.
            grid.Rows = i;
            grid.AutoRedraw = true;
            grid.Refresh();
        }

        private void toolParm_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == btCancel) { Close(); return; }
            if (e.ClickedItem != btOK) return;
            Dictionary<int, string> list = new Dictionary<int, string>();
            // Row 0 is the header and is skipped.
            for (int i = 1; i < grid.Rows; i++)
            {
                string code = grid.Cell(i, 1).Text;
                bool on = grid.Cell(i, 4).Text == "1";
                // 勾选的保存用户值；原来个性化、现在取消的清空用户值
                if (!on && !(personal.ContainsKey(code) && personal[code])) continue;
                Cell c = grid.Cell(i, 3);
                // An unticked row sends an empty value, which clears the user's setting.
                string value = on ? c.Text : "";
                // For ticked preset combos, the display text is mapped back to its key by scanning
                // Subs; when nothing matches, the text is saved as shown. Example: if Subs maps
                // key 1 to Yes, a cell showing Yes saves 1.
                if (on && c.CellType == CellTypeEnum.ComboBox && !PRINTERS.Contains(code))
                {
                    ParmPres pre = FM.ParmPres[Func.ConvertInt(c.Tag)];
                    foreach (string key in pre.Subs.Keys)
                        if (pre.Subs[key].Equals(value)) value = key;
                }
                // Keys are the codes converted to integers.
                list[Func.ConvertInt(code)] = value;
            }
            // Values are written in the background, and FM.Parms is cleared once all are written.
            // DoSearch then reloads the grid so the personal flags and locks match what was
            // stored.
            userWait1.RunAync(delegate
            {
                foreach (KeyValuePair<int, string> kv in list) FM.SetSysVar(kv.Key, kv.Value);
                FM.Parms.Clear();
                userWait1.ShowMessage("用户设置保存成功。", 0.5);
            }, delegate { DoSearch(); });
        }
    }
}
