/*
 * Builds the sub-list area of an edit tab page: a FlexCell grid filling the page, a
 * BindingNavigator for paging, search and row actions, and, when table T allows insert or update,
 * an extra scan tool strip held in _Tool. The scan strip takes one of two layouts: a SKU and
 * quantity bar for matrix tables, or a box-code bar for table IDs listed in Const.BOXSCAN. After
 * the controls are built, GetListSQL, NaviInit and then GridInit run, unless T.Memo asks for a
 * panel view, which replaces the grid with a scrollable panel. The method then fills the
 * search-field combo from _sqlls, sets button visibility from T's rights and the _PB owner's save
 * state, and on a PosMain screen turns the navigator into a row of POS shortcut buttons chosen by
 * system flags and per-user module checks. Navi2Pad receives the finished navigator last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Normetro.Frame.WinUI;
using System.Data;
using System.Drawing;
using FlexCell;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Creates the grid, navigator and scan strip, wires their handlers, runs list and grid
        /// setup, and sets which buttons the current table, owner and screen allow. It assigns the
        /// fields grid, _Tool, _Navi, _txSqlx and, in panel view, panelView; later code in the
        /// class reads these fields.
        /// </summary>
        public void GetEditSubInit(TabPage page)
        {
            #region Init
            BindingNavigator navi;
            ToolStripButton btFirst;
            ToolStripButton btPrev;
            ToolStripButton btNext;
            ToolStripButton btLast;
            ToolStripTextBox poGo;
            ToolStripButton toolSelAll;
            ToolStripButton btInsert;
            // Only the delete button is created here. The other navigator items are created inside
            // the array passed to navi.Items.AddRange, and btDelete goes into that array as an
            // existing instance.
            ToolStripButton btDelete = new ToolStripButton();
            ToolStripButton btRefresh;
            ToolStripSeparator sep1;
            ToolStripSeparator sep3;
            ToolStripSeparator sep5;
            ToolStripComboBox poSiGo;
            ToolStripSeparator sep6;
            ToolStripLabel poSum;
            ToolStripSeparator sep7;
            ToolStripLabel lbCond;
            ToolStripComboBox cbCond;
            ToolStripTextBox txCond;
            ToolStripButton btCond;
            ToolStripButton btBatch;
            ToolStripButton btImport;
            ToolStripButton btExport;
            ToolStripButton btMax;
            ToolStripSeparator spUserCol;
            ToolStripButton btUserCol;
            // Has no initial value; both branches of the visibility block below assign it before
            // it is read.
            bool toolVisible;

            // The grid is added first, so it sits at the front of the z-order. WinForms docks the
            // later-added top bars first, and the Fill-docked grid takes the space that remains.
            page.Controls.Add(grid = new FlexCell.Grid());
            navi = new BindingNavigator();
            page.Controls.Add(navi);
            // Resources are looked up on the DataList type, so the grid check images and the
            // navigator arrow images come from that form's resource file.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataList));
            _Tool = new ToolStrip();
            // _Tool is created even when it stays hidden, so the later code that reads _Tool.Items
            // and _Tool.Visible never meets a null strip. It is visible only if T allows insert or
            // update.
            _Tool.Visible = T.CanInsert || T.CanUpdate;
            if (_Tool.Visible)
            {
                // Matrix tables get the SKU scan bar. Other tables get the box-code bar only when
                // their ID is in Const.BOXSCAN; in every other case _Tool stays empty and is never
                // added to the page.
                if (T.IsMatrix)
                {
                    #region IsMatrix
                    ToolStripLabel lbSku = new System.Windows.Forms.ToolStripLabel();
                    ToolStripTextBox txSku = new System.Windows.Forms.ToolStripTextBox();
                    ToolStripTextBox txQty = new System.Windows.Forms.ToolStripTextBox();
                    ToolStripButton chkQty = new System.Windows.Forms.ToolStripButton();
                    ToolStripButton chkHav = new System.Windows.Forms.ToolStripButton();
                    ToolStripButton btSkuAdd = new System.Windows.Forms.ToolStripButton();
                    ToolStripButton btScan = new System.Windows.Forms.ToolStripButton();
                    ToolStripButton btDoc = new System.Windows.Forms.ToolStripButton();
                    ToolStripButton btAdd = new System.Windows.Forms.ToolStripButton();
                    _Tool.Name = "toolSku";
                    _Tool.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.white;
                    _Tool.Font = new System.Drawing.Font("宋体", 10F);
                    _Tool.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
                    _Tool.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
                    // 
                    // lbSku
                    // 
                    lbSku.Text = Func.StrConv("扫码：");
                    // The label has a click handler, so clicking the caption runs lbSku_Click.
                    lbSku.Click += new System.EventHandler(this.lbSku_Click);
                    lbSku.AutoSize = true;
                    // 
                    // txSku
                    // 
                    txSku.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    txSku.Size = new System.Drawing.Size(150, 21);
                    // Under Mono a tool strip text box is as wide as its text: the minimum keeps the designed width.
                    txSku.TextBox.MinimumSize = new System.Drawing.Size(150, 0);
                    txSku.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txSku_KeyDown);
                    txSku.CharacterCasing = CharacterCasing.Upper;
                    txSku.Font = new Font("宋体", 10F);
                    // The SKU box, the quantity box and the box-code box all share txSku_GotFocus.
                    txSku.GotFocus += new System.EventHandler(this.txSku_GotFocus);
                    // The text-changed and lost-focus handlers are attached only in SKU mode and
                    // when system flag 3149 is set. Without them, the SKU box reacts only to key
                    // presses and focus.
                    if (T.IsSkuMode && _UI.FM.GetSysFlg(3149))
                    {
                        txSku.TextChanged += new System.EventHandler(this.txSku_TextChanged);
                        txSku.LostFocus += new System.EventHandler(this.txSku_LostFocus);
                    }
                    // 
                    // txQty
                    // 
                    txQty.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    txQty.Size = new System.Drawing.Size(55, 21);
                    // Keeps the quantity box at 55 pixels for the same reason as the SKU box.
                    txQty.TextBox.MinimumSize = new System.Drawing.Size(55, 0);
                    txQty.Font = new Font("宋体", 10F, FontStyle.Bold, GraphicsUnit.Point, (byte)(134));
                    txQty.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                    // The quantity starts at 1, and txQty_KeyPress filters what the user can type.
                    txQty.Text = "1";
                    txQty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txQty_KeyPress);
                    txQty.GotFocus += new System.EventHandler(this.txSku_GotFocus);
                    // For the table TSQL.TMPRETAILDT, both scan boxes switch to 16-point text
                    // instead of 10.
                    if (T.ID == TSQL.TMPRETAILDT)
                    {
                        txSku.Font = new Font("宋体", 16F);
                        txQty.Font = new Font("宋体", 16F, FontStyle.Bold, GraphicsUnit.Point, (byte)(134));
                    }
                    // 
                    // chkQty
                    // 
                    chkQty.Size = new System.Drawing.Size(94, 23);
                    chkQty.Name = "chkQty";
                    chkQty.Text = Func.StrConv("确认数量");
                    chkQty.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
                    chkQty.ImageScaling = ToolStripItemImageScaling.None;
                    chkQty.Click += new System.EventHandler(this.chkQty_Click);
                    // 
                    // chkHav
                    // 
                    chkHav.Size = new System.Drawing.Size(94, 23);
                    chkHav.Name = "chkHav";
                    chkHav.Text = Func.StrConv("有货");
                    chkHav.ToolTipText = "智能提示过滤有货的款号";
                    chkHav.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
                    chkHav.ImageScaling = ToolStripItemImageScaling.None;
                    // The stock toggle shares chkQty_Click with the quantity-confirm toggle. Both
                    // start with the unchecked image.
                    chkHav.Click += new System.EventHandler(this.chkQty_Click);
                    // 
                    // btSkuAdd
                    // 
                    btSkuAdd.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
                    btSkuAdd.Text = Func.StrConv("扫入");
                    btSkuAdd.Click += new System.EventHandler(this.btSkuAdd_Click);
                    // 
                    // btScan
                    // 
                    btScan.Image = global::Normetro.Frame.WinUI.Properties.Resources.sku;
                    btScan.Text = Func.StrConv("急速扫描");
                    btScan.Click += new System.EventHandler(this.btScan_Click);
                    // 
                    // btDoc
                    // 
                    btDoc.Image = global::Normetro.Frame.WinUI.Properties.Resources.table;
                    btDoc.Text = Func.StrConv("全矩阵");
                    btDoc.Click += new System.EventHandler(this.btDoc_Click);
                    // 
                    // btAdd
                    // 
                    btAdd.Image = global::Normetro.Frame.WinUI.Properties.Resources.insert;
                    btAdd.Text = Func.StrConv("添加");
                    // This Add button reuses the insert handler instead of having its own.
                    btAdd.Click += new System.EventHandler(this.btInsert_Click);
                    //
                    // toolSku
                    // 
                    _Tool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { lbSku, txSku, txQty, chkQty, chkHav, btSkuAdd, new System.Windows.Forms.ToolStripSeparator(), btScan, btAdd, btDoc});
                    // The matrix-detail button is added only when there is an owner _PB, the
                    // owner's table ID is not 734, and the owner's table has ShowType.BusPrint.
                    // The later code finds this button by its name, btRdlcDt.
                    if(_PB != null && _PB.T.ID != 734 && _PB.T.ShowTypes(ShowType.BusPrint))
                    {
                        ToolStripButton btRdlcDt = new System.Windows.Forms.ToolStripButton();
                        btRdlcDt.Image = global::Normetro.Frame.WinUI.Properties.Resources.module;
                        btRdlcDt.Name = "btRdlcDt";
                        btRdlcDt.Text = Func.StrConv("矩阵明细");
                        btRdlcDt.Click += new System.EventHandler(this.btRdlcDt_Click);
                        _Tool.Items.Add(btRdlcDt);
                        // The hidden Fill-docked panel is local and not stored in any field. Once
                        // it is added, it can be reached only through page.Controls.
                        Panel panel1;
                        panel1 = new System.Windows.Forms.Panel();
                        panel1.Dock = System.Windows.Forms.DockStyle.Fill;
                        panel1.Visible = false;
                        page.Controls.Add(panel1);
                    }
                    // _Tool is added after the grid and the navigator, so it takes the top edge
                    // before the navigator does.
                    page.Controls.Add(_Tool);
                    #endregion
                }
                else if (Const.BOXSCAN.Contains(T.ID))
                {
                    #region 扫箱码
                    // 
                    // lbBox
                    // 
                    ToolStripLabel lbBox = new System.Windows.Forms.ToolStripLabel();
                    // The box-code layout has only a label, an input box and a confirm button. It
                    // has no quantity box and no toggles.
                    ToolStripTextBox txBox = new System.Windows.Forms.ToolStripTextBox();
                    ToolStripButton btBoxAdd = new System.Windows.Forms.ToolStripButton();
                    _Tool.Name = "toolSku";
                    _Tool.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.white;
                    _Tool.Font = new System.Drawing.Font("宋体", 10F);
                    _Tool.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
                    _Tool.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
                    lbBox.Text = Func.StrConv("扫箱码：");
                    lbBox.AutoSize = true;
                    // 
                    // txBox
                    // 
                    txBox.Size = new System.Drawing.Size(150, 21);
                    txBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txBox_KeyDown);
                    txBox.CharacterCasing = CharacterCasing.Upper;
                    txBox.Font = new Font("宋体", 10F);
                    txBox.GotFocus += new System.EventHandler(this.txSku_GotFocus);
                    // 
                    // btBoxAdd
                    // 
                    btBoxAdd.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
                    btBoxAdd.Text = Func.StrConv("扫入");
                    btBoxAdd.Click += new System.EventHandler(this.btBoxAdd_Click);
                    //
                    // toolSku
                    // 
                    _Tool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { lbBox, txBox, btBoxAdd});
                    page.Controls.Add(_Tool);
                    #endregion
                }
            }
                // 
                // grid
                // 
                grid.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
                grid.DefaultFont = new System.Drawing.Font("宋体", 9F);
                grid.Dock = System.Windows.Forms.DockStyle.Fill;
                grid.Font = new System.Drawing.Font("宋体", 10F);
                // Sets a light gray gridline, with equal red, green and blue components of 192.
                grid.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
                grid.ImeMode = System.Windows.Forms.ImeMode.NoControl;
                grid.Name = "grid1";
                // The grid starts with two rows; GridInit, which runs later, works on this grid.
                grid.Rows = 2;
                grid.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
                // 
                // navi
                // 
                ((System.ComponentModel.ISupportInitialize)(navi)).BeginInit();
                navi.SuspendLayout();
                navi.Font = new Font("宋体", 10F);
                navi.AutoSize = true;
                navi.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
                navi.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.white;
                // The order of this array is the order shown on the navigator. Each local is
                // assigned inside the initializer, so none of them can be used before this
                // statement.
                navi.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolSelAll = new System.Windows.Forms.ToolStripButton(),
            btFirst = new System.Windows.Forms.ToolStripButton(),
            btPrev = new System.Windows.Forms.ToolStripButton(),
            sep1 = new System.Windows.Forms.ToolStripSeparator(),
            poGo = new System.Windows.Forms.ToolStripTextBox(),
            sep3 = new System.Windows.Forms.ToolStripSeparator(),
            btNext = new System.Windows.Forms.ToolStripButton(),
            btLast = new System.Windows.Forms.ToolStripButton(),
            sep5 = new System.Windows.Forms.ToolStripSeparator(),
            poSiGo = new System.Windows.Forms.ToolStripComboBox(),
            sep6 = new System.Windows.Forms.ToolStripSeparator(),
            poSum = new System.Windows.Forms.ToolStripLabel(),
            sep7 = new System.Windows.Forms.ToolStripSeparator(),
            btRefresh = new System.Windows.Forms.ToolStripButton(),
            lbCond = new System.Windows.Forms.ToolStripLabel(),
            cbCond = new System.Windows.Forms.ToolStripComboBox(),
            txCond = new System.Windows.Forms.ToolStripTextBox(),
            btCond = new System.Windows.Forms.ToolStripButton(),
            btBatch = new System.Windows.Forms.ToolStripButton(),
            spUserCol = new System.Windows.Forms.ToolStripSeparator(),
            btInsert = new System.Windows.Forms.ToolStripButton(),
            btDelete,
            btExport = new System.Windows.Forms.ToolStripButton(),
            btImport = new System.Windows.Forms.ToolStripButton(),
            new System.Windows.Forms.ToolStripSeparator(),
            btUserCol = new System.Windows.Forms.ToolStripButton(),
            new System.Windows.Forms.ToolStripSeparator(),
            btMax = new System.Windows.Forms.ToolStripButton()
            });
                // A BindingNavigator drives these four buttons and the position box against its
                // BindingSource. No BindingSource is assigned in this method.
                navi.MoveFirstItem = btFirst;
                navi.MoveLastItem = btLast;
                navi.MoveNextItem = btNext;
                navi.MovePreviousItem = btPrev;
                navi.PositionItem = poGo;
                navi.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
                // 
                // toolSelAll
                // 
                toolSelAll.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
                toolSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                toolSelAll.Name = "toolSelAll";
                toolSelAll.Size = new System.Drawing.Size(50, 22);
                toolSelAll.Text = Func.StrConv("全选");
                // 
                // toolFirst
                // 
                btFirst.Image = ((System.Drawing.Image)(resources.GetObject("toolFirst.Image")));
                btFirst.Name = "toolFirst";
                btFirst.RightToLeftAutoMirrorImage = true;
                btFirst.Size = new System.Drawing.Size(23, 22);
                // 
                // toolPrev
                // 
                btPrev.Image = ((System.Drawing.Image)(resources.GetObject("toolPrev.Image")));
                btPrev.Name = "toolPrev";
                btPrev.RightToLeftAutoMirrorImage = true;
                btPrev.Size = new System.Drawing.Size(23, 22);
                // 
                // toolPrevSp
                // 
                sep1.Name = "toolPrevSp";
                sep1.Size = new System.Drawing.Size(6, 25);
                // 
                // toolPage
                // 
                poGo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                // The position box has AutoSize off, so its fixed 30-pixel width holds whatever
                // text it contains.
                poGo.AccessibleName = Func.StrConv("位置");
                poGo.AutoSize = false;
                poGo.Name = "toolPage";
                poGo.Size = new System.Drawing.Size(30, 21);
                // The position box shows 0 until paging sets a real value.
                poGo.Text = "0";
                poGo.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                poGo.ToolTipText = Func.StrConv("当前位置");
                // 
                // toolNextSp
                // 
                sep3.Name = "toolNextSp";
                sep3.Size = new System.Drawing.Size(6, 25);
                // 
                // toolNext
                // 
                btNext.Image = ((System.Drawing.Image)(resources.GetObject("toolNext.Image")));
                btNext.Name = "toolNext";
                btNext.RightToLeftAutoMirrorImage = true;
                btNext.Size = new System.Drawing.Size(23, 22);
                // 
                // toolLast
                // 
                btLast.Image = ((System.Drawing.Image)(resources.GetObject("toolLast.Image")));
                btLast.Name = "toolLast";
                btLast.RightToLeftAutoMirrorImage = true;
                btLast.Size = new System.Drawing.Size(23, 22);
                // 
                // toolPageSp
                // 
                sep5.Name = "toolPageSp";
                sep5.Size = new System.Drawing.Size(6, 25);
                // 
                // toolPageSize
                // 
                poSiGo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                poSiGo.Name = "toolPageSize";
                poSiGo.Size = new System.Drawing.Size(75, 25);
                poSiGo.Font = new System.Drawing.Font(poSiGo.Font.Name, 10F);
                // 
                // toolSumSp
                // 
                sep6.Name = "toolSumSp";
                sep6.Size = new System.Drawing.Size(6, 25);
                // 
                // toolSum
                // 
                poSum.BackColor = System.Drawing.SystemColors.Window;
                poSum.Name = "toolSum";
                poSum.Size = new System.Drawing.Size(189, 22);
                // Placeholder summary showing zero records and page 0 of 0.
                poSum.Text = "共有 0 条信息，当前 0/0 页";
                // 
                // toolRefreshSp
                // 
                sep7.Name = "toolRefreshSp";
                sep7.Size = new System.Drawing.Size(6, 25);
                // 
                // toolRefresh
                // 
                btRefresh.Image = global::Normetro.Frame.WinUI.Properties.Resources.refresh;
                btRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
                btRefresh.Name = "toolRefresh";
                btRefresh.Size = new System.Drawing.Size(55, 22);
                btRefresh.Text = Const.Refresh;
                // 
                // lbCond
                // 
                lbCond.BackColor = System.Drawing.SystemColors.Window;
                lbCond.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                lbCond.Text = Func.StrConv("条件");
                // 
                // toolCondKey
                // 
                cbCond.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                cbCond.Name = "toolCondKey";
                cbCond.Size = new System.Drawing.Size(75, 25);
                cbCond.Font = new System.Drawing.Font(cbCond.Font.Name, 10F);
                // 
                // toolCondVal
                // 
                txCond.AutoSize = false;
                txCond.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                txCond.Name = "toolCondVal";
                txCond.Size = new System.Drawing.Size(50, 21);
                txCond.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                // Pressing a key in the search value box goes to Search_KeyDown.
                txCond.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Search_KeyDown);
                // 
                // toolCond
                // 
                btCond.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
                btCond.ImageTransparentColor = System.Drawing.Color.Magenta;
                btCond.Name = "toolCond";
                btCond.Size = new System.Drawing.Size(22, 22);
                btCond.ToolTipText = Const.Search;
                // 
                // toolBatch
                // 
                btBatch.Image = global::Normetro.Frame.WinUI.Properties.Resources.equalizer;
                btBatch.ImageTransparentColor = System.Drawing.Color.Magenta;
                btBatch.Name = "toolBatch";
                btBatch.Size = new System.Drawing.Size(22, 22);
                btBatch.ToolTipText = Const.Update;
                // This separator has no Name, unlike the other navigator separators.
                spUserCol.Size = new System.Drawing.Size(6, 25);
                // 
                // toolInsert
                // 
                btInsert.Image = global::Normetro.Frame.WinUI.Properties.Resources.insert;
                btInsert.Name = "toolInsert";
                btInsert.Size = new System.Drawing.Size(65, 22);
                btInsert.Text = Const.Insert;
                // 
                // toolDelete
                // 
                btDelete.Image = global::Normetro.Frame.WinUI.Properties.Resources.delete;
                btDelete.Name = "toolDelete";
                btDelete.Text = Const.Delete;
                // 
                // toolImport
                // 
                btImport.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
                btImport.Name = "toolImport";
                btImport.Text = Const.Import;
                // 
                // toolExport
                // 
                btExport.Image = global::Normetro.Frame.WinUI.Properties.Resources.export;
                btExport.Name = "toolExport";
                btExport.Text = Const.Export;
                // 
                // toolUserCol
                // 
                btUserCol.Image = global::Normetro.Frame.WinUI.Properties.Resources.table;
                btUserCol.Name = "toolUserCol";
                btUserCol.Text = Func.StrConv("设置");
                // 
                // toolMax
                // 
                btMax.Image = global::Normetro.Frame.WinUI.Properties.Resources.max;
                btMax.Name = "toolMax";
                btMax.Text = Func.StrConv("全屏");
                navi.ResumeLayout(false);
                navi.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(navi)).EndInit();


                // The navigator is stored in _Navi, and _txSqlx is created, before GetListSQL and
                // NaviInit are called. _txSqlx is not added to any control here.
                _Navi = navi;
                _txSqlx = new TextBox();
                GetListSQL();
                NaviInit();
                // In panel view, Controls.Clear removes the grid, the navigator, the scan strip
                // and any hidden panel. Only a new scrollable panelView and the navigator are
                // added back, so _Tool is no longer on the page in this mode. grid becomes null,
                // and GridInit is skipped.
                if (T.Memo == "PANELVIEW")
                {
                    grid = null;
                    page.Controls.Clear();
                    panelView = new Panel();
                    panelView.AutoScroll = true;
                    panelView.Dock = DockStyle.Fill;
                    panelView.BackColor = Const.BGLABEL;
                    page.Controls.Add(panelView);
                    page.Controls.Add(navi);
                }
                else
                    GridInit();
                #endregion
                // Each key in _sqlls adds its DispName to the search-field picker, in the order
                // the dictionary enumerates them.
                foreach (Column col in _sqlls.Keys)
                    cbCond.Items.Add(col.DispName);
                // _sqlls must contain at least one column. Setting index 0 on an empty combo box
                // throws ArgumentOutOfRangeException.
                cbCond.SelectedIndex = 0;//执行绑定数据方法并初始化结果集，要穿过这行初始化。
                // Editing buttons appear when there is no owner _PB, when the owner can save, or
                // when _PB.Always is set. Otherwise the else branch hides batch, delete, import,
                // insert and the scan strip together.
                if (_PB == null || _PB.canSave || _PB.Always)
                {
                    // The chained assignment gives import, the scan strip and toolVisible the same
                    // value. This overrides the earlier _Tool.Visible, which was set from the same
                    // rule.
                    btImport.Visible = _Tool.Visible = toolVisible = T.CanInsert || T.CanUpdate;
                    btInsert.Visible = T.CanInsert;
                    // Delete is shown only if T has the Delete action. On tables with HasIsDel,
                    // the button keeps its place but reads as recycle and uses the void image.
                    btDelete.Visible = T.HasAct(ActionType.Delete);
                    if (T.ShowTypes(ShowType.NoImport)) btImport.Visible = false;
                    if (T.HasIsDel)
                    {
                        btDelete.Text = Const.Recycle;
                        btDelete.Image = global::Normetro.Frame.WinUI.Properties.Resources._void;
                    }
                    // The batch-update button appears only when an owner exists and can save. No
                    // code here sets it visible for a standalone list.
                    if (_PB != null && _PB.canSave) btBatch.Visible = true;
                }
                else
                    btBatch.Visible = btDelete.Visible = btImport.Visible = btInsert.Visible = _Tool.Visible = toolVisible = false;

                // When the strip would be hidden but the matrix-detail button was added, every
                // other strip item is hidden and the strip is shown. Only that button stays
                // usable. For example, a read-only matrix page under a BusPrint owner shows a
                // strip with just the matrix-detail button.
                if (!toolVisible && _Tool.Items["btRdlcDt"] != null)
                {
                    foreach (ToolStripItem item in _Tool.Items)
                    {
                        if (item.Name != "btRdlcDt") item.Visible = false;
                    }
                    _Tool.Visible = true;
                }


                // Export visibility depends only on T's Export action, not on the owner's save
                // state. The POS block below can still hide it.
                btExport.Visible = T.HasAct(ActionType.Export);
                // The strip has items only in the matrix or box-code layouts. When
                // Const.SHOWCHKQTY is set, chkQty_Click runs once with null sender and event args,
                // as if the user had clicked.
                if (_Tool.Items.Count > 0 && Const.SHOWCHKQTY) chkQty_Click(null, null);
                // On a PosMain screen, the grid gets 32-pixel rows and 11-point text (if a grid
                // exists), and the navigator drops its paging, search, export, import and batch
                // items.
                if (_UI is PosMain)
                {
                    if (grid != null)
                    {
                        grid.DefaultRowHeight = 32;
                        grid.DefaultFont = new Font("宋体", 11F);
                    }
                    btFirst.Visible = btPrev.Visible = sep1.Visible = poGo.Visible = sep3.Visible = btNext.Visible
                = btLast.Visible = sep5.Visible = poSiGo.Visible = sep6.Visible = poSum.Visible
                = lbCond.Visible = cbCond.Visible = txCond.Visible = btCond.Visible
                = btExport.Visible = btImport.Visible = btBatch.Visible = false;
                    // AutoSize is turned off so the fixed 35-pixel height takes effect.
                    navi.AutoSize = false;
                    navi.Height = 35;
                    ToolStripButton btShop = new System.Windows.Forms.ToolStripButton();
                    btShop.Image = global::Normetro.Frame.WinUI.Properties.Resources.selector;
                    btShop.Name = "btShop";
                    btShop.Text = Func.StrConv("店铺");

                    ToolStripButton btRet = new System.Windows.Forms.ToolStripButton();
                    btRet.Image = global::Normetro.Frame.WinUI.Properties.Resources.unsubmit;
                    btRet.Name = "btRet";
                    btRet.Text = Func.StrConv("退货");

                    navi.Items.Add(btShop);
                    navi.Items.Add(btRet);
                    // The cast cannot fail, because this block runs only when _UI is PosMain. The
                    // pickup and cancel-order pair appears if retail type 16 is enabled or the POS
                    // has PosOrder.
                    if (_UI.FM.HasRetailType(16) || ((PosMain)_UI).PosOrder)
                    {
                        ToolStripButton btOrd = new System.Windows.Forms.ToolStripButton();
                        btOrd.Image = global::Normetro.Frame.WinUI.Properties.Resources.submit;
                        btOrd.Name = "btOrd";
                        btOrd.Text = Func.StrConv("取货");

                        ToolStripButton btOrdRet = new System.Windows.Forms.ToolStripButton();
                        btOrdRet.Image = global::Normetro.Frame.WinUI.Properties.Resources._void;
                        btOrdRet.Name = "btOrdRet";
                        btOrdRet.Text = Func.StrConv("退订");

                        navi.Items.Add(btOrd);
                        navi.Items.Add(btOrdRet);
                    }
                    // Adds three buttons. Their names, btTmpOrdPay, btTmpOrd and btTmpOrdRet,
                    // differ from those of the pair above, even though two of the captions are the
                    // same.
                    if (_UI.FM.GetSysFlg(3937))//预订订金
                    {
                        ToolStripButton btOrdP = new System.Windows.Forms.ToolStripButton();
                        btOrdP.Image = global::Normetro.Frame.WinUI.Properties.Resources.time;
                        btOrdP.Name = "btTmpOrdPay";
                        btOrdP.Text = Func.StrConv("付订金");

                        ToolStripButton btOrdO = new System.Windows.Forms.ToolStripButton();
                        btOrdO.Image = global::Normetro.Frame.WinUI.Properties.Resources.submit;
                        btOrdO.Name = "btTmpOrd";
                        btOrdO.Text = Func.StrConv("取货");

                        ToolStripButton btOrdOR = new System.Windows.Forms.ToolStripButton();
                        btOrdOR.Image = global::Normetro.Frame.WinUI.Properties.Resources._void;
                        btOrdOR.Name = "btTmpOrdRet";
                        btOrdOR.Text = Func.StrConv("退订");

                        navi.Items.Add(btOrdP);
                        navi.Items.Add(btOrdO);
                        navi.Items.Add(btOrdOR);
                    }
                    // When system variable 3947 is not null, one button is added for each row that
                    // GetPosStart2 returns for the current user. Each button gets its image from
                    // the icon column, its caption from the dispname column, and its name from
                    // btPosStart_ followed by the row's ID.
                    if (!Func.IsNull(_UI.FM.GetSysVar(3947)))
                    {
                        DataTable dtPs = _DB.ExecuteDataTable("GetPosStart2", _UserId);
                        foreach (DataRow dr in dtPs.Rows)
                        {
                            ToolStripButton btPs = new System.Windows.Forms.ToolStripButton();
                            btPs.Image = _UI.GetImage(dr["icon"]);
                            btPs.Name = "btPosStart_" + (dr["ID"]);
                            btPs.Text = dr["dispname"].ToString();
                            navi.Items.Add(btPs);
                        }
                    }
                    //匹配用户权限显示按钮
                    string isShow = _DB.ExecuteScalar("GetSameMods", "1990,742,267,1604,2155,2239,2240", _UserId);
                    if (isShow.Substring(0, 1) == "1")
                    {
                        ToolStripButton moneyButton = new System.Windows.Forms.ToolStripButton();
                        moneyButton.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
                        moneyButton.Name = "btVipAmtAdj";
                        moneyButton.Text = Func.StrConv("充值");
                        navi.Items.Add(moneyButton);
                    }
                    if (isShow.Substring(1, 1) == "1")
                    {
                        ToolStripButton btMatrixStock = new System.Windows.Forms.ToolStripButton();
                        btMatrixStock.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttocube;
                        btMatrixStock.Name = "btMatrixStock";
                        btMatrixStock.Text = Func.StrConv("库存");
                        navi.Items.Add(btMatrixStock);
                    }
                    if (isShow.Substring(2, 1) == "1")
                    {
                        ToolStripButton btRetailList = new System.Windows.Forms.ToolStripButton();
                        btRetailList.Image = global::Normetro.Frame.WinUI.Properties.Resources.report;
                        btRetailList.Name = "btRetailList";
                        btRetailList.Text = Func.StrConv("零售");
                        navi.Items.Add(btRetailList);
                    }
                    if (isShow.Substring(3, 1) == "1")
                    {
                        ToolStripButton btQDRetail = new System.Windows.Forms.ToolStripButton();
                        btQDRetail.Image = global::Normetro.Frame.WinUI.Properties.Resources.news;
                        btQDRetail.Name = "btQDRetail";
                        btQDRetail.Text = Func.StrConv("全渠道下单");
                        navi.Items.Add(btQDRetail);
                    }
                    if (isShow.Substring(4, 1) == "1")
                    {
                        ToolStripButton btQDOut = new System.Windows.Forms.ToolStripButton();
                        btQDOut.Image = global::Normetro.Frame.WinUI.Properties.Resources._out;
                        btQDOut.Name = "btQDOut";
                        btQDOut.Text = Func.StrConv("全渠道发货");
                        navi.Items.Add(btQDOut);
                    }
                    if (isShow.Substring(5, 1) == "1")
                    {
                        ToolStripButton btDeposit= new System.Windows.Forms.ToolStripButton();
                        btDeposit.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
                        btDeposit.Name = "btDeposit";
                        btDeposit.Text = Func.StrConv("寄存");
                        navi.Items.Add(btDeposit);
                    }
                    if (isShow.Substring(6, 1) == "1")
                    {
                        ToolStripButton btDepositOut = new System.Windows.Forms.ToolStripButton();
                        btDepositOut.Image = global::Normetro.Frame.WinUI.Properties.Resources.export;
                        btDepositOut.Name = "btDepositOut";
                        btDepositOut.Text = Func.StrConv("领取");
                        navi.Items.Add(btDepositOut);
                    }
                    

                    ToolStripButton btNavi = new System.Windows.Forms.ToolStripButton();
                    btNavi.Image = global::Normetro.Frame.WinUI.Properties.Resources.table;
                    btNavi.Name = "btNavi";
                    btNavi.Text = Func.StrConv("店务导航");
                    navi.Items.Add(btNavi);
                    // btMax is already in navi.Items. Adding it again moves it to the end, so the
                    // full-screen button follows the store-navigation button.
                    navi.Items.Add(btMax);

                    ToolStripButton btFavs = new System.Windows.Forms.ToolStripButton();
                    btFavs.Image = global::Normetro.Frame.WinUI.Properties.Resources.favs;
                    btFavs.Name = "btFavs";
                    btFavs.Text = Func.StrConv("收藏");
                    navi.Items.Add(btFavs);


                    ToolStripButton btClose = new System.Windows.Forms.ToolStripButton();
                    btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
                    btClose.Name = "btClose";
                    btClose.Text = Func.StrConv("关闭");
                    navi.Items.Add(btClose);


                    // A red, bold, auto-sized label at the end of the POS navigator. It is named
                    // txRetailSum and starts empty.
                    ToolStripLabel lbRetailSum = new ToolStripLabel();
                    lbRetailSum.AutoSize = true;
                    lbRetailSum.Name = "txRetailSum";
                    lbRetailSum.Font = new Font("宋体", 12, FontStyle.Bold, GraphicsUnit.Point, (byte)(134));
                    lbRetailSum.ForeColor = Color.Red;
                    navi.Items.Add(lbRetailSum);
                }
                else if (Const.HEADGRID && _Tool.Items.ContainsKey("btRdlcDt"))
                {
                    btRdlcDt_Click(null, null);
                }

                // Runs after every navigator item, including the POS buttons, has been added, so
                // it receives the navigator in its final form.
                Navi2Pad(navi);
        }
    }
}
