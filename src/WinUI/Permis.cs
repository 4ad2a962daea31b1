/*
 * Edits per-module action permissions for one user or role in a checkbox grid, and saves only the
 * modules whose permissions changed. OnLoad builds the search panels and the grid, then calls
 * DoSearch. DoSearch loads the stored grants once into _own (the item's own masks) and _ups (role
 * masks), then redraws the grid from _mods, filtered by the search panels. Grid edits, the
 * double-click shortcuts and select-all each write a bitmask into _own and record the module id in
 * _changed. Save sends _changed together with the matching _own values, then clears _changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 模块授权
    /// </summary>
    public class Permis : FormBase
    {
        private GroupBox gbMain;
        /// <summary>
        /// Row 0 is the header. Column 1 is hidden and its Tag holds the module id, column 2 shows
        /// the module tree, columns 3 onward hold one checkbox per action in acts order, and the
        /// last column shows module.AllLevel.
        /// </summary>
        private FlexCell.Grid grid1;
        private TextBox txSqlx;
        private ToolStrip toolAct;
        private ToolStripButton btSelAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btCopyTo;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btClose;
        private Panel plChild;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btSearch;
        private UserWait userWait1;
        private ToolStripButton btSave;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripDropDownButton btFilter;
        private ToolStripSeparator spFilter;
        private ToolStripButton btCollapse;
        private ToolStripSeparator spCollapse;
        private ToolStripLabel lbMsg;
        private Panel plSearch;
        private PanelEx plParent;
        private PanelEx plDisp;
        private PanelEx plLevel;
        private PanelEx plGrade;
        private Builder B2;
        private Modules _mods;
        private DataSet _ds;
        /// <summary>
        /// 用户权限
        /// </summary>
        private Dictionary<int, int> _own = new Dictionary<int, int>();
        /// <summary>
        /// 角色配的权限
        /// </summary>
        private Dictionary<int, int> _ups = new Dictionary<int, int>();
        /// <summary>
        /// Module ids whose _own entry must be sent on the next save. Each id is kept once, and the
        /// list is emptied after a save.
        /// </summary>
        private List<int> _changed = new List<int>();
        /// <summary>
        /// Ids of level-1 or level-2 modules whose last column-2 double-click selected everything
        /// below them. Membership decides whether the next double-click selects or clears.
        /// </summary>
        private List<int> _selAll = new List<int>();
        /// <summary>
        /// Action types behind the checkbox columns, so column j + 3 holds acts[j]. Reassigned at
        /// the start of each grid rebuild.
        /// </summary>
        private ActionType[] acts;
        /// <summary>
        /// Id of the user or role being edited, read from B._ItemId in OnLoad.
        /// </summary>
        private int organId;
        /// <summary>
        /// 2 when B.T is the SYSROLE table, else 1. Sent with organId on every SysPermis call.
        /// </summary>
        private int organType;

        public Permis()
        {
            InitializeComponent();
        }
        /// <summary>
        /// All toolbar buttons are routed through toolAct_ItemClicked, and btCopyTo also has its
        /// own Click handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Permis));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.txSqlx = new System.Windows.Forms.TextBox();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btSelAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btCopyTo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.lbMsg = new System.Windows.Forms.ToolStripLabel();
            this.btFilter = new System.Windows.Forms.ToolStripDropDownButton();
            this.spFilter = new System.Windows.Forms.ToolStripSeparator();
            this.btCollapse = new System.Windows.Forms.ToolStripButton();
            this.spCollapse = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.plSearch = new System.Windows.Forms.Panel();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.txSqlx);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "授权";
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 49);
            this.grid1.Name = "grid1";
            this.grid1.Rows = 2;
            this.grid1.Size = new System.Drawing.Size(570, 293);
            this.grid1.TabIndex = 9;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // txSqlx
            // 
            this.txSqlx.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txSqlx.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txSqlx.Font = new System.Drawing.Font("宋体", 11F);
            this.txSqlx.Location = new System.Drawing.Point(8, 342);
            this.txSqlx.Name = "txSqlx";
            this.txSqlx.Size = new System.Drawing.Size(570, 17);
            this.txSqlx.TabIndex = 8;
            this.txSqlx.Visible = false;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btSelAll,
            this.toolStripSeparator3,
            this.btSearch,
            this.toolStripSeparator2,
            this.btCopyTo,
            this.toolStripSeparator1,
            this.btSave,
            this.toolStripSeparator4,
            this.btFilter,
            this.spFilter,
            this.btCollapse,
            this.spCollapse,
            this.btClose,
            this.lbMsg});
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(570, 30);
            this.toolAct.TabIndex = 2;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // btSelAll
            // 
            this.btSelAll.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btSelAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSelAll.Name = "btSelAll";
            this.btSelAll.Size = new System.Drawing.Size(50, 27);
            this.btSelAll.Text = Func.StrConv("全选");
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
            // 
            // btSearch
            // 
            this.btSearch.AutoSize = false;
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(59, 27);
            this.btSearch.Text = Const.Search;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // btCopyTo
            // 
            this.btCopyTo.Image = global::Normetro.Frame.WinUI.Properties.Resources.export;
            this.btCopyTo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCopyTo.Name = "btCopyTo";
            this.btCopyTo.Size = new System.Drawing.Size(59, 27);
            this.btCopyTo.Text = "复制给";
            this.btCopyTo.Click += new System.EventHandler(this.btCopyTo_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // btSave
            // 
            this.btSave.AutoSize = true;
            this.btSave.Image = global::Normetro.Frame.WinUI.Properties.Resources.save;
            this.btSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(59, 27);
            this.btSave.Text = "保存";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 30);
            // 
            // btFilter
            // 
            this.btFilter.AutoSize = true;
            this.btFilter.Image = global::Normetro.Frame.WinUI.Properties.Resources.filter;
            this.btFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btFilter.Name = "btFilter";
            this.btFilter.Text = "过滤";
            // 
            // spFilter
            // 
            this.spFilter.Size = new System.Drawing.Size(6, 30);
            // 
            // btCollapse
            // 
            this.btCollapse.AutoSize = false;
            this.btCollapse.Image = global::Normetro.Frame.WinUI.Properties.Resources.max;
            this.btCollapse.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCollapse.Name = "btCollapse";
            this.btCollapse.Size = new System.Drawing.Size(59, 27);
            this.btCollapse.Text = "收缩";
            // 
            // spCollapse
            // 
            this.spCollapse.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            // 
            // lbMsg
            //  
            this.lbMsg.BackColor = System.Drawing.SystemColors.Window;
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.Text = "双击第一列全选，双击最后一列收缩";
            this.lbMsg.Size = new System.Drawing.Size(189, 22);
            this.lbMsg.ForeColor = System.Drawing.Color.Red;
            // 
            // plSearch
            // 
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSearch.Location = new System.Drawing.Point(8, 19);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new System.Drawing.Size(570, 0);
            this.plSearch.TabIndex = 0;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(8, 19);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(573, 343);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(3, 3);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(586, 367);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // Permis
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "Permis";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "授权";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }
        #region FuncionDef
        public override void OnLoad()
        {
            B2 = new Builder(this, 532);
            // Each search panel is built from one field of B2.T and reruns DoSearch on Enter. The
            // panels sit side by side at multiples of their width; with a width of 200 the four
            // lefts are 0, 200, 400 and 600.
            plParent = new PanelEx(B2, B2.T["PARENTID"]);
            plParent.GetSearch(this.Search_KeyDown);
            plSearch.Controls.Add(plParent);
            plDisp = new PanelEx(B2, B2.T["DISPNAME"]);
            plDisp.GetSearch(this.Search_KeyDown);
            plDisp.Left = plDisp.Width;
            plSearch.Controls.Add(plDisp);
            plLevel = new PanelEx(B2, B2.T["ALLLEVEL"]);
            plLevel.GetSearch(this.Search_KeyDown);
            plLevel.Left = plLevel.Width * 2;
            plSearch.Controls.Add(plLevel);
            plGrade = new PanelEx(B2, B2.T["MODULELEVEL"]);
            plGrade.GetSearch(this.Search_KeyDown);
            plGrade.Left = plGrade.Width * 3;
            plSearch.Controls.Add(plGrade);
            B2.CreateGrid(true, grid1);
            // Unlocking the grid lets checkboxes be edited; DoSearch still locks columns 1, 2, the
            // last column and each cell that must not change.
            grid1.Locked = false;
            // Keeps rows in the order DoSearch wrote them, which the last-column double-click
            // relies on when it walks the rows after a level-2 row.
            grid1.AllowUserSort = false;
            grid1.DoubleClick += new FlexCell.Grid.DoubleClickEventHandler(grid1_DoubleClick);
            grid1.CellChanging += new FlexCell.Grid.CellChangingEventHandler(grid1_CellChanging);
            organId = B._ItemId;
            organType = B.T.TableName.Equals("SYSROLE") ? 2 : 1;
            DoSearch();
            //过滤
            int tag = 0;
            foreach (string fi in new string[] { "显示已配菜单", "显示未配菜单", "显示所有菜单" })
            {
                ToolStripMenuItem bt = new ToolStripMenuItem();
                bt.Font = new System.Drawing.Font("宋体", 12F);
                bt.Size = new System.Drawing.Size(139, 22);
                bt.Text = fi;
                bt.Tag = tag++;
                bt.Click += new System.EventHandler(bt1_Click);
                btFilter.DropDownItems.Add(bt);
                // tag is incremented before this check, so separators follow only the first two of
                // the three items. Tags 0, 1 and 2 are the modes bt1_Click reads.
                if (tag < 3)
                    btFilter.DropDownItems.Add(new ToolStripSeparator());
            }
        }
        /// <summary>
        /// 过滤事件
        /// </summary>
        private void bt1_Click(object sender, EventArgs e)
        {
            // With redraw off, grid1_CellChanging records nothing while rows change.
            grid1.AutoRedraw = false;
            //0:显示用户已配菜单，1：显示用户未配菜单，2：显示用户所有菜单
            int type = Func.ConvertInt(((ToolStripItem)sender).Tag);
            // Starts at 1 to skip the header. Only level-3 rows change visibility; other rows keep
            // their state.
            for (int i = 1; i < grid1.Rows; i++)
            {
                int id = Func.ConvertInt(grid1.Cell(i, 1).Tag);
                if (_mods[id].ModuleLevel == 3)
                {
                    if (type == 2)
                        grid1.Row(i).Visible = true;
                    else
                    {
                        //是否已配
                        bool isconfig = (_own.ContainsKey(id) && _own[id] > 0) || (_ups.ContainsKey(id) && _ups[id] > 0);
                        grid1.Row(i).Visible = (type == 0 && isconfig) || (type == 1 && !isconfig);
                    }
                }
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }
        /// <summary>
        /// 双击事件
        /// </summary>
        private void grid1_DoubleClick(System.Object Sender, System.EventArgs e)
        {
            // Column 2 selects or clears permissions, while the last column folds level-3 rows.
            int col = grid1.MouseCol;
            int row = grid1.MouseRow;
            if (col == 2)
            {
                //功能展开
                if ((col == 2 || row > 0) && grid1.Cell(row, col) != null)
                {
                    // The module id is taken from the hidden column-1 Tag of the active cell's
                    // row.
                    int mid = Func.ConvertInt(grid1.Cell(grid1.ActiveCell.Row, 1).Tag);
                    Module mo = _mods[mid];
                    //双击的层级小于3，则全选此模块下的所有子模块的权限
                    if (mo.ModuleLevel < 3)
                    {
                        // The first double-click selects all, because the id is not yet in
                        // _selAll; the next one clears.
                        bool selall = !_selAll.Contains(mid);
                        if (ShowQuestion("是否要 {0} {1} 下所有模块", new object[] { selall ? "全选" : "全不选", mo.DispName }))
                        {
                            //下级权限是否全选
                            foreach (Module sub in _mods.GetSearchSub(mo.AllLevel))
                            {
                                if (_own.ContainsKey(sub.ID))
                                    _own.Remove(sub.ID);
                                if (_changed.Contains(sub.ID))
                                    _changed.Remove(sub.ID);
                                //全选或者全不选
                                _own.Add(sub.ID, (selall ? sub.ActionType : 0));
                                _changed.Add(sub.ID);
                            }
                            _selAll.Remove(mid);
                            if (selall)
                                _selAll.Add(mid);
                            int top = grid1.TopRow;
                            // Rebuilds the grid from _own and restores the scroll position.
                            DoSearch();
                            grid1.TopRow = top;
                        }
                    }
                    //层级等于3，则判断当前的权限是否全选
                    else
                    {
                        bool selall = true;
                        // Clears the row when the own mask is nonzero and fits inside ActionType,
                        // otherwise checks it. For example, ActionType 7 with own 5 gives 5 & 7 ==
                        // 5, so the row is cleared; own 0 leads to checking.
                        if (_own.ContainsKey(mid) && (_own[mid] & mo.ActionType) == _own[mid] && _own[mid] > 0)
                            selall = false;
                        // Locked cells (actions the module lacks, or role-granted ones) are left
                        // as they are.
                        for (int i = 0; i < acts.Length; i++)
                        {
                            //权限是否可编辑
                            if (!grid1.Cell(row, i + 3).Locked)
                                grid1.Cell(row, i + 3).Text = selall ? "1" : "0";
                        }
                    }
                }
            }
            //双击层级，收缩和展开后续子菜单
            else if (col == grid1.Cols - 1)
            {
                int id = Func.ConvertInt(grid1.Cell(row, 1).Tag);
                // Only level-2 rows fold; any other id returns early.
                if (!_mods.Contains(id) || _mods[id].ModuleLevel != 2)
                    return;
                grid1.AutoRedraw = false;
                //显示模式（0：隐藏，1：显示）
                int fmt = -1;
                // Walks the level-3 rows directly below the clicked row and stops at the first row
                // of another level. The first of them sets the mode: if it is visible all are
                // hidden (0), if hidden all are shown (1), so the group ends up uniform.
                for (int i = row + 1; i < grid1.Rows; i++)
                {
                    id = Func.ConvertInt(grid1.Cell(i, 1).Tag);
                    if (_mods[id].ModuleLevel == 3)
                    {
                        if (fmt == -1)
                        {
                            //维护显示模式
                            fmt = grid1.Row(i).Visible ? 0 : 1;
                        }
                        grid1.Row(i).Visible = fmt == 1;
                    }
                    else
                    {
                        break;
                    }
                }
                grid1.AutoRedraw = true;
                grid1.Refresh();
            }
        }
        /// <summary>
        /// 记录权限变化
        /// </summary>
        private void grid1_CellChanging(System.Object Sender, FlexCell.Grid.CellChangingEventArgs e)
        {
            // Only runs while redraw is on, so text written during DoSearch or the filters, when
            // redraw is off, is not taken as an edit.
            if (grid1.AutoRedraw)
            {
                int i = grid1.ActiveCell.Row;
                //新权限
                int col = 2;
                int grants = 0;
                // Rebuilds the whole row mask from unlocked checked cells, so role-granted bits
                // never enter _own. For example, if acts are 1, 2 and 4 and the first and third
                // are checked, grants is 5.
                for (int j = 0; j < acts.Length; j++)
                {
                    ActionType a1 = acts[j];
                    if (!grid1.Cell(i, ++col).Locked && grid1.Cell(i, col).Text == "1")
                        grants |= (int)a1;
                }
                int moduleId = Func.ConvertInt(grid1.Cell(i, 1).Tag);
                //当前用户可能存在
                if (_own.ContainsKey(moduleId))
                    _own[moduleId] = grants;
                else
                    _own.Add(moduleId, grants);
                // An id is listed once; its latest mask stays in _own.
                if (!_changed.Contains(moduleId))
                    _changed.Add(moduleId);
            }
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        private void DoSearch()
        {
            // The first delegate loads data, and the second rebuilds the grid from it.
            userWait1.RunAync(delegate
            {
                //一次性获取数据
                if (_ds == null)
                {
                    _mods = FM.Modules.CompanyModules;
                    // Rows of table 0 give the module id and own mask, and rows of table 1 give
                    // the module id and role mask, taken from columns 0 and 1.
                    _ds = DB.ExecuteDataSetMT("SysPermis_Get", 2, organId, organType);
                    //用户权限
                    foreach (DataRow dr in _ds.Tables[0].Rows)
                    {
                        this._own.Add(Func.ConvertInt(dr[0]), Func.ConvertInt(dr[1]));
                    }
                    //角色配的权限
                    foreach (DataRow dr in _ds.Tables[1].Rows)
                    {
                        this._ups.Add(Func.ConvertInt(dr[0]), Func.ConvertInt(dr[1]));
                    }
                }
            },
            delegate
            {
                acts = Enums.ActionTypes;
                grid1.AutoRedraw = false;
                // Shrinking to one row and one column first drops the previous contents.
                grid1.Rows = 1;
                grid1.Cols = 1;
                // Sized for every module plus the header and one extra row, then cut to the rows
                // actually filled.
                int rows = _mods.Count + 2;
                grid1.Rows = rows;
                // For example, 5 actions give 9 columns: hidden id 1, module 2, actions 3 to 7,
                // and level 8.
                int cols = acts.Length + 4;
                grid1.Cols = cols;
                int col1 = grid1.Cols - 1;
                grid1.Cell(0, 2).Text = "模块";
                grid1.Cell(0, grid1.Cols - 1).Text = "层级";
                grid1.Column(1).Width = 0;
                grid1.Column(2).Width = 130;
                grid1.Column(col1).Width = 110;
                grid1.Column(1).Locked = true;
                grid1.Column(2).Locked = true;
                grid1.Column(col1).Locked = true;
                int col2 = 3;
                foreach (ActionType act in acts)
                {
                    grid1.Column(col2).Width = 60;
                    grid1.Cell(0, col2++).Text = GetActionName(act);
                }
                int row = 1;
                // Lists only modules matching the parent, display name, level path and module
                // level searches.
                foreach (Module module in _mods.GetSearch(plParent.GetSearchVal()[0], plDisp.GetSearchText(), plLevel.GetSearchText(), plGrade.GetSearchText()))
                {
                    int mid = module.ID;
                    int mact = module.ActionType;
                    // Level-1 and level-2 rows are shaded with Const.REQUIRED across every column.
                    if (module.ModuleLevel < 3)
                        grid1.Range(row, 1, row, col1).BackColor = Const.REQUIRED;
                    grid1.Cell(row, 1).Tag = mid.ToString();
                    grid1.Cell(row, 2).Text = module.DispTree;
                    grid1.Cell(row, col1).Text = module.AllLevel;
                    //权限编辑
                    int col3 = 0;
                    foreach (ActionType act in acts)
                    {
                        FlexCell.Cell cell = grid1.Cell(row, ++col3 + 2);
                        //功能具有此权限
                        if ((mact & (int)act) > 0)
                        {
                            cell.CellType = FlexCell.CellTypeEnum.CheckBox;
                            //角色配置此权限
                            if (_ups.ContainsKey(mid) && (_ups[mid] & (int)act) > 0)
                            {
                                cell.Locked = true;
                                cell.Text = "1";
                                cell.BackColor = Const.CONTROL;
                            }
                            else if (_own.ContainsKey(mid) && (_own[mid] & (int)act) > 0)
                                cell.Text = "1";
                        }
                        //功能不具有的权限锁定
                        else
                            cell.Locked = true;
                    }
                    row++;
                }
                grid1.Rows = row;
                grid1.AutoRedraw = true;
                grid1.Refresh();
            });
        }
        /// <summary>
        /// Enter in any search panel reruns the search.
        /// </summary>
        private void Search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                DoSearch();
        }
        /// <summary>
        /// 工具事件
        /// </summary>
        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == btSelAll)
            {
                if (ShowQuestion("是否要 {0} 所有模块", new object[] { btSelAll.Checked ? "全不选" : "全选" }))
                {
                    btSelAll.Checked = !btSelAll.Checked;
                    btSelAll.Image = btSelAll.Checked ? Properties.Resources._checked : Properties.Resources._unchecked;
                    //下级权限是否全选
                    foreach (Module sub in _mods.View)
                    {
                        if (!_own.ContainsKey(sub.ID))
                            _own.Add(sub.ID, btSelAll.Checked ? sub.ActionType : 0);
                        else
                            _own[sub.ID] = btSelAll.Checked ? sub.ActionType : 0;
                        if (!_changed.Contains(sub.ID))
                            _changed.Add(sub.ID);
                    }
                    int top = grid1.TopRow;
                    DoSearch();
                    grid1.TopRow = top;
                }
            }
            else if (e.ClickedItem == btSearch)
            {
                DoSearch();
            }
            else if (e.ClickedItem == btCopyTo)
            {
                // Copying is done by btCopyTo_Click, which receives the same click.
                return;
            }
            else if (e.ClickedItem == btSave)
            {
                userWait1.RunAync(delegate
                {
                    //用户权限
                    List<int> ownAct = new List<int>();
                    //需要更新权限的模块
                    foreach (int mid in _changed)
                    {
                        ownAct.Add(_own[mid]);
                    }
                    //保存权限
                    if (ownAct.Count > 0)
                        DB.ExecuteNonQuery("SysPermis_Set", organId, organType, Func.Join(_changed), Func.Join(ownAct));
                    _changed.Clear();
                    userWait1.ShowMessage("设置权限成功。", 0.5);
                });
            }
            else if (e.ClickedItem == btCollapse)
            {
                // The text 收缩 means the rows are shown. Clicking hides every level-3 row and
                // switches the text to 展开; the next click shows them again.
                bool expand = e.ClickedItem.Text == "收缩";
                e.ClickedItem.Text = (expand ? "展开" : "收缩");
                grid1.AutoRedraw = false;
                //收缩或展开三级模块
                for (int i = 1; i < grid1.Rows; i++)
                {
                    int id = Func.ConvertInt(grid1.Cell(i, 1).Tag);
                    if (_mods[id].ModuleLevel == 3)
                        grid1.Row(i).Visible = !expand;
                }
                grid1.AutoRedraw = true;
                grid1.Refresh();
            }
            else if (e.ClickedItem == btClose)
            {
                this.Close();
            }
        }
        /// <summary>
        /// 复制权限
        /// </summary>
        private void btCopyTo_Click(object sender, EventArgs e)
        {
            // Opens a multi-select picker over table 538, limited by Cascade to user and role
            // rows.
            Selector selOrg = new Selector();
            selOrg.Tag = sender;
            selOrg.Multi = true;
            selOrg.TableId = 538;
            selOrg.Cascade = "SYSORGVIEW.ORGTYPE in('用户','角色')";
            selOrg.FormClosing += selOrg_FormClosing;
            OpenChild(selOrg);
            selOrg.B.FocusGrid();
        }
        /// <summary>
        /// 复制权限给选择的列表
        /// </summary>
        private void selOrg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Selector selOrg = (Selector)sender;
            // Copies only on OK with a nonempty selection query. SysPermis_Copy receives just the
            // source id, the type and that query, so edits still waiting in _changed are not part
            // of the call.
            if (selOrg.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(selOrg.SQL))
                userWait1.RunAync(delegate
                {
                    DB.ExecuteNonQuery("SysPermis_Copy", organId, organType, selOrg.SQL);
                    userWait1.ShowMessage("复制权限成功。", 0.5);
                });
        }
        #endregion
    }
}
