/*
 * Lets a user choose, per table, the order of the table's columns and whether each one shows in
 * lists and in searches, and stores that choice in sysusercol. OnLoad builds the Cols dictionary
 * from the bound table's columns, overlays the user's saved rows from SysUserCol_get, and fills
 * the grid in SortId order. The grid and Cols are kept in step: each row's first cell tag holds
 * the column id. Cell edits and header double-clicks update Cols, and the up and down buttons swap
 * SortIds and redraw the two rows involved. Save replaces all the user's rows for the table in one
 * anonymous block, and Delete removes them.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class UserCol : FormBase
    {
        private ToolStrip toolStrip1;
        private ToolStripButton btSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btClose;
        private GroupBox gbMain;
        private Panel plChild;
        private UserWait userWait1;
        private FlexCell.Grid grid;
        private ToolStripButton btDown;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btUp;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btUserPos;
        private ToolStripSeparator toolStripSeparator5;
        /// <summary>
        /// Keyed by column id; this is what Save writes. OnLoad fills it and grid events change it,
        /// while grid row order is only how it is shown.
        /// </summary>
        private Dictionary<int, UserCols> Cols = new Dictionary<int, UserCols>();

        /// <summary>
        /// Settings for one column. IsList and IsSearch are kept as 0 or 1 to match the checkbox
        /// cell text.
        /// </summary>
        public class UserCols
        {
            public int ColId;
            public string DispName;
            public int SortId;
            public int IsList;
            public int IsSearch;
        }

        public UserCol()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.plChild = new System.Windows.Forms.Panel();
            this.grid = new FlexCell.Grid();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.btDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btUserPos = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.gbMain.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid);
            this.gbMain.Controls.Add(this.toolStrip1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "字段设置";
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(576, 375);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(566, 354);
            this.plChild.TabIndex = 11;
            // 
            // grid
            // 
            this.grid.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Font = new System.Drawing.Font("宋体", 10F);
            this.grid.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid.Location = new System.Drawing.Point(8, 163);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(570, 196);
            this.grid.TabIndex = 4;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btSave,
            this.toolStripSeparator1,
            this.btDelete,
            this.toolStripSeparator2,
            this.btDown,
            this.toolStripSeparator3,
            this.btUp,
            this.toolStripSeparator4,
            this.btUserPos,
            this.toolStripSeparator5,
            this.btClose});
            this.toolStrip1.Location = new System.Drawing.Point(8, 19);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(570, 40);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btSave
            // 
            this.btSave.Image = global::Normetro.Frame.WinUI.Properties.Resources.save;
            this.btSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(36, 37);
            this.btSave.Text = "保存";
            this.btSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 40);
            // 
            // btDelete
            // 
            this.btDelete.Image = global::Normetro.Frame.WinUI.Properties.Resources.delete;
            this.btDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(36, 37);
            this.btDelete.Text = "删除";
            this.btDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 40);
            // 
            // btClose
            // 
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(36, 37);
            this.btClose.Text = "关闭";
            this.btClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // btDown
            // 
            this.btDown.Image = global::Normetro.Frame.WinUI.Properties.Resources.godown;
            this.btDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(36, 37);
            this.btDown.Text = "下移";
            this.btDown.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 40);
            // 
            // btUp
            // 
            this.btUp.Image = global::Normetro.Frame.WinUI.Properties.Resources.goup;
            this.btUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(36, 37);
            this.btUp.Text = "上移";
            this.btUp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 40);
            // 
            // btUserPos
            // 
            this.btUserPos.Visible = false;
            this.btUserPos.Image = global::Normetro.Frame.WinUI.Properties.Resources.favs;
            this.btUserPos.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUserPos.Name = "btUserPos";
            this.btUserPos.Size = new System.Drawing.Size(36, 37);
            this.btUserPos.Text = "POS设置";
            this.btUserPos.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btUserPos.Click += new System.EventHandler(this.btUserPos_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator4";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 40);
            // 
            // UserCol
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "UserCol";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Unknown;
            this.Text = "almeRen";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The Save and Delete handlers are attached only when the SYSUSERCOL_GET procedure exists.
        /// Without it, only Close is wired and the grid is never built.
        /// </summary>
        public override void OnLoad()
        {
            toolStrip1.BackColor = Const.WHITE;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            if (!Func.HasProc("SYSUSERCOL_GET"))
            {
                this.ShowWarning("请先添加存储过程 SYSUSERCOL_GET");
            }
            else
            {
                this.btSave.Click += new System.EventHandler(this.btSave_Click);
                this.btDelete.Click += new System.EventHandler(this.btDelete_Click);

                this.LoadGrid();

                var tb = this.B.T;
                this.TableId = tb.ID;

                int sort = 0, sortid;
                UserCols uc;
                foreach (Column col in tb.Columns)
                {
                    // A column with none of bits 1, 4, 16 or 64 set is left out.
                    if (!col.IsReal || col.HasProp(PropType.TmpSql) || (col.PermisType & (int)(PermisType.InsertDisp | PermisType.ModifyDisp | PermisType.ListDisp | PermisType.SearchDisp)) <= 0)
                        continue;

                    uc = new UserCols();
                    Cols.Add(col.ID, uc);
                    uc.ColId = col.ID;
                    uc.DispName = col.DispName;
                    // sort holds the last SortId given out, which keeps ids strictly rising in
                    // column order. For example, SortIds 5, 5, 3 become 5, 6, 7.
                    sortid = col.SortId;
                    if (sort >= sortid)
                        sortid = sort + 1;
                    uc.SortId = sortid;
                    sort = sortid;
                    uc.IsList = col.IsListDisp ? 1 : 0;
                    uc.IsSearch = col.IsSearchDisp ? 1 : 0;
                }

                // Saved rows override the defaults only for columns that passed the filter above;
                // saved ids for any other column are ignored.
                var data = DB.ExecuteDataTable("SysUserCol_get", new object[] { UserId, B.T.ID });
                // With no saved rows there is nothing to delete, so the Delete button is hidden.
                if (data.Rows.Count > 0)
                {
                    int colId;
                    foreach (System.Data.DataRow dr in data.Rows)
                    {
                        colId = Func.ConvertInt(dr["colid"]);
                        if (Cols.ContainsKey(colId))
                        {
                            Cols[colId].SortId = Func.ConvertInt(dr["SortId"]);
                            Cols[colId].IsList = Func.ConvertInt(dr["IsList"]);
                            Cols[colId].IsSearch = Func.ConvertInt(dr["IsSearch"]);
                        }
                    }
                }
                else
                    this.btDelete.Visible = false;

                this.grid.AutoRedraw = false;
                // Setting Rows to 1 first drops any earlier data rows and keeps only the header,
                // then the grid is sized to one row per column.
                this.grid.Rows = 1;
                this.grid.Rows = Cols.Count + 1;
                var list = new List<KeyValuePair<int, UserCols>>(Cols);
                // Rows are placed by SortId, so grid row order matches SortId order until the user
                // moves rows.
                list.Sort((s1, s2) => s1.Value.SortId.CompareTo(s2.Value.SortId));
                for (int i = 0; i < list.Count; i++)
                {
                    try { this.LoadData(i + 1, list[i].Value); }
                    catch (Exception ex) { ex.ToString(); }
                }
                this.grid.AutoRedraw = true;
                this.grid.Refresh();
                // The POS settings button shows only for the table whose id equals
                // TSQL.TMPRETAILDT.
                btUserPos.Visible = TableId == TSQL.TMPRETAILDT;
            }
        }

        /// <summary>
        /// Writes one settings object into a grid row. The tag on column 1 keeps the column id that
        /// CellChange and the move buttons use to find the entry in Cols.
        /// </summary>
        private void LoadData(int row, UserCols dr)
        {
            this.grid.Cell(row, 1).Tag = dr.ColId.ToString();
            this.grid.Cell(row, 1).Text = dr.SortId.ToString();
            this.grid.Cell(row, 2).Text = dr.DispName;
            this.grid.Cell(row, 3).Text = dr.IsList.ToString();
            this.grid.Cell(row, 4).Text = dr.IsSearch.ToString();
        }

        private void LoadGrid()
        {

            this.grid.DefaultRowHeight = 32;
            this.grid.DisplayFocusRect = false;
            this.grid.BackColor = System.Drawing.Color.White;
            this.grid.SelectionBorderColor = System.Drawing.Color.White;
            this.grid.BackColorBkg = System.Drawing.Color.White;
            this.grid.BackColorSel = Const.READONLY;
            this.grid.BackColorActiveCellSel = Const.READONLY;
            this.grid.ExtendLastCol = false;
            this.grid.MultiSelect = false;
            this.grid.PageSetup.PrintFixedRow = true;
            this.grid.AllowUserResizing = FlexCell.ResizeEnum.Both;
            this.grid.Font = new System.Drawing.Font("宋体", 11F);
            this.grid.DefaultFont = new System.Drawing.Font("宋体", 11F);
            this.grid.CheckedImage = global::Normetro.Frame.WinUI.Properties.Resources._checked;
            this.grid.UncheckedImage = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.grid.AllowUserSort = false;
            this.grid.Rows = 1;
            this.grid.Cols = 5;
            // Column 0 is hidden, so data starts at column 1: sort number, name, list flag, search
            // flag.
            this.grid.Column(0).Visible = false;
            this.grid.Column(1).Width = 70;
            this.grid.Column(2).Width = 250;
            this.grid.Column(3).Width = 80;
            this.grid.Column(4).Width = 80;
            this.grid.Locked = false;
            this.grid.SelectionMode = FlexCell.SelectionModeEnum.FreeSelection;
            // Sort number and name are read-only; only the two checkbox columns can be edited.
            this.grid.Column(1).Locked = this.grid.Column(2).Locked = true;
            this.grid.Column(3).CellType = FlexCell.CellTypeEnum.CheckBox;
            this.grid.Column(4).CellType = FlexCell.CellTypeEnum.CheckBox;

            this.grid.Cell(0, 1).Text = "排序号";
            this.grid.Cell(0, 2).Text = "字段名称";
            this.grid.Cell(0, 3).Text = "列表可见";
            this.grid.Cell(0, 4).Text = "查询可见";

            this.grid.CellChange += new FlexCell.Grid.CellChangeEventHandler(this.grid_CellChange);
            this.grid.DoubleClick += new FlexCell.Grid.DoubleClickEventHandler(this.grid_DoubleClick);
        }

        /// <summary>
        /// Double-clicking the header of column 3 or 4 sets every row's checkbox and every Cols
        /// entry to one value. That value is the opposite of the flag kept in row 1's tag for that
        /// column, not of the cells' current text. The flag is updated after each toggle, so
        /// repeated double-clicks alternate.
        /// </summary>
        private void grid_DoubleClick(object Sender, EventArgs e)
        {
            Int32 row = this.grid.ActiveCell.Row, col = this.grid.MouseCol;
            if (row == 0)
            {
                if (col >= 3)
                {
                    Boolean ck = !Func.ConvertFlg(this.grid.Cell(1, col).Tag);
                    for (int i = 1; i < this.grid.Rows; i++)
                        this.grid.Cell(i, col).Text = ck ? "1" : "0"; ;
                    foreach (UserCols uc in Cols.Values)
                        if (col == 3)
                            uc.IsList = ck ? 1 : 0;
                        else
                            uc.IsSearch = ck ? 1 : 0;
                    this.grid.Cell(1, col).Tag = ck ? "1" : "0";
                }
            }
        }

        private void grid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e)
        {
            try
            {
                // The row's column id comes from its column 1 tag. The checkbox text is "1" or "0"
                // and is stored as that number.
                var colId = Func.ConvertInt(this.grid.Cell(e.Row, 1).Tag);
                if (e.Col == 3)
                    Cols[colId].IsList = Func.ConvertInt(this.grid.Cell(e.Row, e.Col).Text);

                if (e.Col == 4)
                    Cols[colId].IsSearch = Func.ConvertInt(this.grid.Cell(e.Row, e.Col).Text);
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex);
            }
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // The first callback builds and runs the SQL; the second shows the Delete button and
            // sets DialogResult to OK.
            userWait1.RunAync(() =>
            {
                StringBuilder sb = new StringBuilder();
                // All rows for this user and table are deleted and every entry in Cols is inserted
                // again, so what is stored matches Cols at the moment of saving.
                sb.AppendFormat("delete sysusercol where userid={0} and tableid={1};"
                            , UserId, TableId);
                foreach (UserCols uc in Cols.Values)
                {
                    sb.AppendFormat("\r\ninsert into sysusercol(userid,tableid,colid,sortid,islist,issearch) "
                                 + "values({0},{1},{2},{3},{4},{5});",
                            UserId, TableId, uc.ColId, uc.SortId, uc.IsList, uc.IsSearch);
                }
                // The delete and all the inserts are wrapped in one DECLARE/BEGIN/END block, so
                // they reach the database as a single command.
                DB.ExecuteNonQueryStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", "", sb.ToString()));
            }, () =>
            {
                this.btDelete.Visible = true;
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            });
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            if (ShowQuestion("是否要删除改表的字段配置？"))
            {
                // With no saved rows left, the next OnLoad falls back to each column's own sort
                // order and list and search flags.
                DB.ExecuteNonQueryStr("delete sysusercol where userid=:1 and tableid=:2", new object[] { this.UserId, this.TableId });
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Moves the active row down one place by swapping its SortId with the next row's. For
        /// example, rows with SortIds 2 and 3 end up with 3 and 2, and LoadData redraws both so the
        /// moved entry sits one row lower. The guard keeps the last row from moving.
        /// </summary>
        private void btDown_Click(object sender, EventArgs e)
        {
            try
            {
                var row = this.grid.ActiveCell.Row;
                var col = this.grid.ActiveCell.Col;
                if (row < this.grid.Rows - 1)
                {
                    var colId = Func.ConvertInt(this.grid.Cell(row, 1).Tag);
                    var colId1 = Func.ConvertInt(this.grid.Cell(row + 1, 1).Tag);
                    int a = Cols[colId].SortId;
                    Cols[colId].SortId = Cols[colId1].SortId;
                    Cols[colId1].SortId = a;

                    LoadData(row, Cols[colId1]);
                    LoadData(row + 1, Cols[colId]);
                    // Focus follows the moved entry, so repeated clicks keep moving it.
                    this.grid.Cell(row + 1, col).SetFocus();
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex);
            }
        }

        private void btUserPos_Click(object sender, EventArgs e)//调出POS上下键设置界面
        {
            try
            {
                UserPos frm = new UserPos();
                this.OpenChild(frm);
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Same swap as btDown_Click but with the row above. The row &gt; 1 check keeps the first
        /// data row from trading places with header row 0.
        /// </summary>
        private void btUp_Click(object sender, EventArgs e)
        {
            try
            {
                var row = this.grid.ActiveCell.Row;
                var col = this.grid.ActiveCell.Col;
                if (row > 1)
                {
                    var colId = Func.ConvertInt(this.grid.Cell(row, 1).Tag);
                    var colId1 = Func.ConvertInt(this.grid.Cell(row - 1, 1).Tag);
                    int a = Cols[colId].SortId;
                    Cols[colId].SortId = Cols[colId1].SortId;
                    Cols[colId1].SortId = a;

                    LoadData(row, Cols[colId1]);
                    LoadData(row - 1, Cols[colId]);
                    this.grid.Cell(row - 1, col).SetFocus();
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex);
            }
        }
    }
}
