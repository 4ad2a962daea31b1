/*
 * A search list form whose controls are filled and driven by a Builder. It lays out a search
 * panel, an action toolbar, a paging navigator, a FlexCell grid and a read-only text line. OnLoad
 * passes two actions to the UserWait control's RunAync. The first creates the Builder from
 * TableId, Cascade and PB. The second initialises the list and then either shows the mass tool or
 * runs a search. The key and double-click handlers work through the same Builder. DoRefresh throws
 * away every control and reruns InitializeComponent and OnLoad, which rebuilds the form from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Normetro.Frame.Common;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI
{
    public class DataList : FormBase
    {
        private Normetro.Frame.Common.UserWait userWait1;
        private IContainer components;
        private GroupBox gbMain;
        private FlexCell.Grid grid1;
        private TextBox txSqlx;
        private BindingNavigator toolNavi;
        private ToolStripButton toolFirst;
        private ToolStripButton toolPrev;
        private ToolStripSeparator toolPrevSp;
        private ToolStripTextBox toolPage;
        private ToolStripSeparator toolNextSp;
        private ToolStripButton toolNext;
        private ToolStripButton toolLast;
        private ToolStripSeparator toolPageSp;
        private ToolStripComboBox toolPageSize;
        private ToolStripSeparator toolSumSp;
        private ToolStripLabel toolSum;
        private ToolStripLabel toolMsg;
        private ToolStripSeparator toolRefreshSp;
        private ToolStripButton toolRefresh;
        private ToolStrip toolAct;
        private Panel plSearch;
        private Panel plChild;
        private ToolStripButton toolSelAll;
        /// <summary>
        /// Passed as the fourth argument when OnLoad constructs the Builder stored in B.
        /// </summary>
        public Builder PB;

        public DataList()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataList));
            this.plSearch = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.txSqlx = new System.Windows.Forms.TextBox();
            this.toolNavi = new System.Windows.Forms.BindingNavigator(this.components);
            this.toolSelAll = new System.Windows.Forms.ToolStripButton();
            this.toolFirst = new System.Windows.Forms.ToolStripButton();
            this.toolPrev = new System.Windows.Forms.ToolStripButton();
            this.toolPrevSp = new System.Windows.Forms.ToolStripSeparator();
            this.toolPage = new System.Windows.Forms.ToolStripTextBox();
            this.toolNextSp = new System.Windows.Forms.ToolStripSeparator();
            this.toolNext = new System.Windows.Forms.ToolStripButton();
            this.toolLast = new System.Windows.Forms.ToolStripButton();
            this.toolPageSp = new System.Windows.Forms.ToolStripSeparator();
            this.toolPageSize = new System.Windows.Forms.ToolStripComboBox();
            this.toolSumSp = new System.Windows.Forms.ToolStripSeparator();
            this.toolSum = new System.Windows.Forms.ToolStripLabel();
            this.toolMsg = new System.Windows.Forms.ToolStripLabel();
            this.toolRefreshSp = new System.Windows.Forms.ToolStripSeparator();
            this.toolRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).BeginInit();
            this.toolNavi.SuspendLayout();
            this.SuspendLayout();
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSearch.Location = new System.Drawing.Point(8, 19);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new System.Drawing.Size(570, 0);
            this.plSearch.TabIndex = 0;
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(3, 3);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(586, 367);
            this.userWait1.TabIndex = 5;
            this.userWait1.Visible = false;
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.txSqlx);
            this.gbMain.Controls.Add(this.toolNavi);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 7;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Normetro.Frame.Common.Const.Search;
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 74);
            this.grid1.Name = "grid1";
            this.grid1.Rows = 2;
            this.grid1.Size = new System.Drawing.Size(570, 268);
            this.grid1.TabIndex = 9;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            this.txSqlx.BackColor = System.Drawing.SystemColors.Window;
            this.txSqlx.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txSqlx.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txSqlx.Font = new System.Drawing.Font("宋体", 11F);
            this.txSqlx.Location = new System.Drawing.Point(8, 342);
            this.txSqlx.Name = "txSqlx";
            this.txSqlx.ReadOnly = true;
            this.txSqlx.Size = new System.Drawing.Size(570, 17);
            this.txSqlx.TabIndex = 8;
            this.toolNavi.AddNewItem = null;
            this.toolNavi.AutoSize = false;
            this.toolNavi.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.white;
            this.toolNavi.CountItem = null;
            this.toolNavi.DeleteItem = null;
            this.toolNavi.Font = new System.Drawing.Font("宋体", 10F);
            this.toolNavi.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolNavi.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolSelAll,
            this.toolFirst,
            this.toolPrev,
            this.toolPrevSp,
            this.toolPage,
            this.toolNextSp,
            this.toolNext,
            this.toolLast,
            this.toolPageSp,
            this.toolPageSize,
            this.toolSumSp,
            this.toolSum,
            this.toolRefreshSp,
            this.toolRefresh,
            this.toolMsg});
            this.toolNavi.Location = new System.Drawing.Point(8, 49);
            this.toolNavi.MoveFirstItem = this.toolFirst;
            this.toolNavi.MoveLastItem = this.toolLast;
            this.toolNavi.MoveNextItem = this.toolNext;
            this.toolNavi.MovePreviousItem = this.toolPrev;
            this.toolNavi.Name = "toolNavi";
            this.toolNavi.PositionItem = this.toolPage;
            this.toolNavi.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolNavi.Size = new System.Drawing.Size(570, 25);
            this.toolNavi.TabIndex = 7;
            this.toolNavi.Text = "bindingNavigator1";
            this.toolSelAll.Image = Func.CheckImage(false);
            this.toolSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolSelAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolSelAll.Name = "toolSelAll";
            this.toolSelAll.Size = new System.Drawing.Size(50, 22);
            this.toolSelAll.Text = Func.StrConv("全选");
            this.toolFirst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolFirst.Image = ((System.Drawing.Image)(resources.GetObject("toolFirst.Image")));
            this.toolFirst.Name = "toolFirst";
            this.toolFirst.RightToLeftAutoMirrorImage = true;
            this.toolFirst.Size = new System.Drawing.Size(23, 22);
            this.toolPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolPrev.Image = ((System.Drawing.Image)(resources.GetObject("toolPrev.Image")));
            this.toolPrev.Name = "toolPrev";
            this.toolPrev.RightToLeftAutoMirrorImage = true;
            this.toolPrev.Size = new System.Drawing.Size(23, 22);
            this.toolPrevSp.Name = "toolPrevSp";
            this.toolPrevSp.Size = new System.Drawing.Size(6, 25);
            this.toolPage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.toolPage.AccessibleName = "位置";
            this.toolPage.AutoSize = false;
            this.toolPage.Name = "toolPage";
            this.toolPage.Size = new System.Drawing.Size(30, 21);
            this.toolPage.Text = "0";
            this.toolPage.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolNextSp.Name = "toolNextSp";
            this.toolNextSp.Size = new System.Drawing.Size(6, 25);
            this.toolNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolNext.Image = ((System.Drawing.Image)(resources.GetObject("toolNext.Image")));
            this.toolNext.Name = "toolNext";
            this.toolNext.RightToLeftAutoMirrorImage = true;
            this.toolNext.Size = new System.Drawing.Size(23, 22);
            this.toolLast.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolLast.Image = ((System.Drawing.Image)(resources.GetObject("toolLast.Image")));
            this.toolLast.Name = "toolLast";
            this.toolLast.RightToLeftAutoMirrorImage = true;
            this.toolLast.Size = new System.Drawing.Size(23, 22);
            this.toolPageSp.Name = "toolPageSp";
            this.toolPageSp.Size = new System.Drawing.Size(6, 25);
            this.toolPageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolPageSize.Name = "toolPageSize";
            this.toolPageSize.Size = new System.Drawing.Size(75, 25);
            this.toolSumSp.Name = "toolSumSp";
            this.toolSumSp.Size = new System.Drawing.Size(6, 25);
            this.toolSum.BackColor = System.Drawing.SystemColors.Window;
            this.toolSum.Name = "toolSum";
            this.toolSum.Size = new System.Drawing.Size(189, 22);
            this.toolSum.Text = "共有 0 条信息，当前 0/0 页";
            this.toolMsg.BackColor = System.Drawing.SystemColors.Window;
            this.toolMsg.Name = "toolMsg";
            this.toolMsg.Size = new System.Drawing.Size(189, 22);
            this.toolMsg.ForeColor = System.Drawing.Color.Red;
            this.toolRefreshSp.Name = "toolRefreshSp";
            this.toolRefreshSp.Size = new System.Drawing.Size(6, 25);
            this.toolRefresh.Image = global::Normetro.Frame.WinUI.Properties.Resources.refresh;
            this.toolRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolRefresh.Name = "toolRefresh";
            this.toolRefresh.Size = new System.Drawing.Size(55, 22);
            this.toolRefresh.Text = Normetro.Frame.Common.Const.Refresh;
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(570, 30);
            this.toolAct.TabIndex = 2;
            this.toolAct.Text = "tools";
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(5, 16);
            this.plChild.Name = "plChild";
            if (MemuFavor.Instance != null)
                this.plChild.Size = MemuFavor.Instance.ClientSize - new System.Drawing.Size(10, 20);
            else
                this.plChild.Size = new System.Drawing.Size(573, 343);
            this.plChild.TabIndex = 10;
            this.plChild.Font = new System.Drawing.Font("宋体", 10F);
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            if (MemuFavor.Instance != null) this.ClientSize = MemuFavor.Instance.ClientSize;
            else this.ClientSize = new System.Drawing.Size(800, 668);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "DataList";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.DoubleClick -= new System.EventHandler(this.DataList_DoubleClick);
            this.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.DataList_KeyDown);
            this.DoubleClick += new System.EventHandler(this.DataList_DoubleClick);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataList_KeyDown);
            this.KeyPreview = true;
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).EndInit();
            this.toolNavi.ResumeLayout(true);
            this.plChild.ResumeLayout(true);
            this.gbMain.ResumeLayout(true);
            this.userWait1.Size = this.plChild.Size;
            this.userWait1.ResumeLayout(true);
            this.ResumeLayout(true);
        }

        public override void OnLoad()
        {

            try
            {
                // Layout stays suspended until the second action resumes it. That action resumes
                // it even when B.T is null.
                this.gbMain.SuspendLayout();
                userWait1.RunAync(() =>
                {
                    B = new Builder(this, TableId, Cascade, PB);
                },
                () =>
                {
                    B.GetListInit();
                    // With no B.T, neither the mass tool nor a search runs, so the grid stays
                    // empty.
                    if (B.T != null)
                    {
                        if (B.T.IsMassList)                         
                            B.ShowMassTool();
                        else
                            B.DoSearch();
                    }
                    this.gbMain.ResumeLayout(true);
                });
            }
            catch (Exception e)
            {
                this.ShowWarning(e);
            }
        }

        /// <summary>
        /// Runs before child controls see the key because InitializeComponent sets KeyPreview.
        /// Ctrl+S saves all. Insert moves focus to the search master's text box and selects its
        /// text, which requires that control to be a TextBox.
        /// </summary>
        public void DataList_KeyDown(object sender, KeyEventArgs e)
        {
            if (B != null)
            {
                if (e.Control && e.KeyCode == Keys.S)
                {
                    B.DoSaveAll();
                }
                else if (e.KeyCode == Keys.Insert && B._SearchMaster != null)
                {
                    TextBox C = (TextBox)B._SearchMaster.Control;
                    C.Focus();
                    C.SelectAll();
                }
            }
         }

        public void DataList_DoubleClick(object sender, EventArgs e)
        {
            // Only when Func.IsSuper() is true does double-clicking the form open the table editor
            // for TableId.
            if (Func.IsSuper())
            {
                DataEdit edit = B.OpenEdit(550, TableId);
                if (edit != null)
                    edit.FormClosed += new FormClosedEventHandler(edit_FormClosed);
            }
        }

        private void edit_FormClosed(object sender, FormClosedEventArgs e)
        {
            // When the editor closes, this table's entry is dropped from FM.Tables.
            FM.Tables.Remove(TableId);
        }

        public void DoRefresh()
        {
            this.SuspendLayout();
            this.Controls.Clear();
            // InitializeComponent removes the DoubleClick and KeyDown handlers before adding them,
            // so repeated refreshes never attach either handler twice.
            InitializeComponent();
            OnLoad();
            // Sets the client area to the form's outer size and then sizes the group box to match.
            ClientSize = Size;
            this.gbMain.ClientSize = Size;
            this.ResumeLayout(true);
        }
    }
}
