/*
 * Edit form that builds a Builder for TableId and hands it ItemId, IsAdd and IsContinue, under a
 * toolbar and a scrolling area made of a top panel, sub-table tabs and a bottom panel. OnLoad
 * checks the table's action flags, suspends layout and passes Builder construction and OnLoaded to
 * userWait1.RunAync. OnLoaded fills the form through B, resumes layout and starts a one-shot timer
 * for focus and scrolling. DoRefresh rebuilds every control by running InitializeComponent and
 * OnLoad again.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Normetro.Frame.Common;
using FlexCell;

namespace Normetro.Frame.WinUI
{
    public class DataEdit : FormBase
    {
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.ToolStrip toolAct;
        private System.Windows.Forms.ToolStripButton btSave;
        private System.Windows.Forms.ToolStripSeparator spSave;
        private System.Windows.Forms.ToolStripButton btRecycle;
        private System.Windows.Forms.ToolStripSeparator spRecycle;
        private System.Windows.Forms.ToolStripButton btRevert;
        private System.Windows.Forms.ToolStripSeparator spRevert;
        private System.Windows.Forms.ToolStripButton btDelete;
        private System.Windows.Forms.ToolStripSeparator spDelete;
        private System.Windows.Forms.ToolStripButton btSubmit;
        private System.Windows.Forms.ToolStripSeparator spSubmit;
        private System.Windows.Forms.ToolStripButton btUnsubmit;
        private System.Windows.Forms.ToolStripSeparator spUnsubmit;
        private System.Windows.Forms.ToolStripButton btSubmitPrint;
        private System.Windows.Forms.ToolStripSeparator spSubmitPrint;
        private System.Windows.Forms.ToolStripButton btFlow;
        private System.Windows.Forms.ToolStripSeparator spFlow;
        private System.Windows.Forms.ToolStripButton btPrint;
        private System.Windows.Forms.ToolStripSeparator spPrint;
        private System.Windows.Forms.ToolStripDropDownButton btOthers;
        private System.Windows.Forms.ToolStripMenuItem btCopyTo;
        private System.Windows.Forms.ToolStripSeparator spImpAnti;
        private System.Windows.Forms.ToolStripMenuItem btImpAnti;
        private System.Windows.Forms.ToolStripSeparator spPrintSet;
        private System.Windows.Forms.ToolStripMenuItem btPrintSet;
        private System.Windows.Forms.ToolStripSeparator spPrintView;
        private System.Windows.Forms.ToolStripMenuItem btPrintView;
        private System.Windows.Forms.ToolStripSeparator spBusPrint;
        private System.Windows.Forms.ToolStripMenuItem btBusPrint;
        private System.Windows.Forms.ToolStripSeparator spRdlcGrid;
        private System.Windows.Forms.ToolStripMenuItem btRdlcGrid;
        private System.Windows.Forms.ToolStripSeparator spOthers;
        private System.Windows.Forms.ToolStripButton btRefresh;
        private System.Windows.Forms.ToolStripSeparator spRefresh;
        private System.Windows.Forms.ToolStripButton btPrev;
        private System.Windows.Forms.ToolStripSeparator spPrev;
        private System.Windows.Forms.ToolStripButton btNext;
        private System.Windows.Forms.ToolStripSeparator spNext;
        private System.Windows.Forms.ToolStripButton btClose;
        private System.Windows.Forms.Panel plScoll;
        private System.Windows.Forms.TabControl tabSubItem;
        private System.Windows.Forms.Panel plBtm;
        private System.Windows.Forms.Panel plTop;
        private System.Windows.Forms.Panel plChild;
        private System.Windows.Forms.ToolStripButton btContinue;
        private System.Windows.Forms.ToolStripSeparator spContinue;
        public Normetro.Frame.Common.UserWait userWait1;

        /// <summary>
        /// Passed to B.GetEditInit together with IsAdd and IsContinue; IsAdd also keeps the
        /// Prev/Next buttons hidden.
        /// </summary>
        public int ItemId;
        public bool IsAdd;
        public bool IsContinue;
        public Builder PB;
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Set by DoRefresh so that the not-exists error closes the form at once instead of warning
        /// first.
        /// </summary>
        private bool isRefresh = false;

        public DataEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every action button starts hidden except Refresh and Close, and only Close gets a click
        /// handler here. KeyDown is subscribed here too, which is why DoRefresh unsubscribes before
        /// calling this again.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(DataEdit));
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plScoll = new System.Windows.Forms.Panel();
            this.plBtm = new System.Windows.Forms.Panel();
            this.tabSubItem = new System.Windows.Forms.TabControl();
            this.plTop = new System.Windows.Forms.Panel();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btSave = new System.Windows.Forms.ToolStripButton();
            this.spSave = new System.Windows.Forms.ToolStripSeparator();
            this.btRecycle = new System.Windows.Forms.ToolStripButton();
            this.spRecycle = new System.Windows.Forms.ToolStripSeparator();
            this.btRevert = new System.Windows.Forms.ToolStripButton();
            this.spRevert = new System.Windows.Forms.ToolStripSeparator();
            this.btDelete = new System.Windows.Forms.ToolStripButton();
            this.spDelete = new System.Windows.Forms.ToolStripSeparator();
            this.btSubmit = new System.Windows.Forms.ToolStripButton();
            this.spSubmit = new System.Windows.Forms.ToolStripSeparator();
            this.btUnsubmit = new System.Windows.Forms.ToolStripButton();
            this.spUnsubmit = new System.Windows.Forms.ToolStripSeparator();
            this.btSubmitPrint = new System.Windows.Forms.ToolStripButton();
            this.spSubmitPrint = new System.Windows.Forms.ToolStripSeparator();
            this.btFlow = new System.Windows.Forms.ToolStripButton();
            this.spFlow = new System.Windows.Forms.ToolStripSeparator();
            this.btPrint = new System.Windows.Forms.ToolStripButton();
            this.spPrint = new System.Windows.Forms.ToolStripSeparator();
            this.btOthers = new System.Windows.Forms.ToolStripDropDownButton();
            this.btCopyTo = new System.Windows.Forms.ToolStripMenuItem();
            this.spImpAnti = new System.Windows.Forms.ToolStripSeparator();
            this.btImpAnti = new System.Windows.Forms.ToolStripMenuItem();
            this.spPrintSet = new System.Windows.Forms.ToolStripSeparator();
            this.btPrintSet = new System.Windows.Forms.ToolStripMenuItem();
            this.spPrintView = new System.Windows.Forms.ToolStripSeparator();
            this.btPrintView = new System.Windows.Forms.ToolStripMenuItem();
            this.spBusPrint = new System.Windows.Forms.ToolStripSeparator();
            this.btBusPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.spRdlcGrid = new System.Windows.Forms.ToolStripSeparator();
            this.btRdlcGrid = new System.Windows.Forms.ToolStripMenuItem();
            this.spOthers = new System.Windows.Forms.ToolStripSeparator();
            this.btRefresh = new System.Windows.Forms.ToolStripButton();
            this.spRefresh = new System.Windows.Forms.ToolStripSeparator();
            this.btPrev = new System.Windows.Forms.ToolStripButton();
            this.spPrev = new System.Windows.Forms.ToolStripSeparator();
            this.btNext = new System.Windows.Forms.ToolStripButton();
            this.spNext = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.spContinue = new System.Windows.Forms.ToolStripSeparator();
            this.btContinue = new System.Windows.Forms.ToolStripButton();
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.plScoll.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((
                System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(0, 0);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(821, 429);
            this.userWait1.TabIndex = 6;
            this.userWait1.Visible = false;
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plScoll);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(812, 417);
            this.gbMain.TabIndex = 7;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "编辑";
            // 
            // plScoll
            // 
            this.plScoll.AutoScroll = true;
            this.plScoll.Controls.Add(this.plBtm);
            this.plScoll.Controls.Add(this.tabSubItem);
            this.plScoll.Controls.Add(this.plTop);
            this.plScoll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plScoll.Location = new System.Drawing.Point(8, 49);
            this.plScoll.Name = "plScoll";
            this.plScoll.Size = new System.Drawing.Size(796, 360);
            this.plScoll.TabIndex = 4;
            // 
            // plBtm
            // 
            this.plBtm.AutoSize = true;
            this.plBtm.Dock = System.Windows.Forms.DockStyle.Top;
            this.plBtm.Location = new System.Drawing.Point(0, 380);
            this.plBtm.Name = "plBtm";
            this.plBtm.Size = new System.Drawing.Size(780, 0);
            this.plBtm.TabIndex = 6;
            // 
            // tabSubItem
            // 
            this.tabSubItem.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabSubItem.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabSubItem.ItemSize = new System.Drawing.Size(68, 24);
            this.tabSubItem.Location = new System.Drawing.Point(0, 0);
            this.tabSubItem.Multiline = true;
            this.tabSubItem.Name = "tabSubItem";
            this.tabSubItem.SelectedIndex = 0;
            this.tabSubItem.Size = new System.Drawing.Size(780, 400);
            this.tabSubItem.TabIndex = 2;
            this.tabSubItem.Visible = false;
            this.tabSubItem.DoubleClick += new System.EventHandler(this.tabSubItem_DoubleClick);
            // 
            // plTop
            // 
            this.plTop.AutoSize = true;
            this.plTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.plTop.Location = new System.Drawing.Point(0, 0);
            this.plTop.Name = "plTop";
            this.plTop.Size = new System.Drawing.Size(780, 0);
            this.plTop.TabIndex = 5;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btSave,
            this.spSave,
            this.btRecycle,
            this.spRecycle,
            this.btRevert,
            this.spRevert,
            this.btDelete,
            this.spDelete,
            this.btSubmit,
            this.spSubmit,
            this.btUnsubmit,
            this.spUnsubmit,
            this.btSubmitPrint,
            this.spSubmitPrint,
            this.btFlow,
            this.spFlow,
            this.btPrint,
            this.spPrint,
            this.btOthers,
            this.spOthers,
            this.btRefresh,
            this.spRefresh,
            this.btPrev,
            this.spPrev,
            this.btNext,
            this.spNext,
            this.btClose,
            this.spContinue,
            this.btContinue});
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(796, 30);
            this.toolAct.TabIndex = 5;
            this.toolAct.Text = "tools";
            // 
            // btSave
            // 
            this.btSave.Image = global::Normetro.Frame.WinUI.Properties.Resources.save;
            this.btSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(55, 27);
            this.btSave.Text = Const.Save;
            this.btSave.Visible = false;
            this.spSave.Name = "spSave";
            this.spSave.Size = new System.Drawing.Size(6, 30);
            this.spSave.Visible = false;
            // 
            // btRecycle
            // 
            this.btRecycle.Image = global::Normetro.Frame.WinUI.Properties.Resources._void;
            this.btRecycle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRecycle.Name = "btRecycle";
            this.btRecycle.Size = new System.Drawing.Size(55, 27);
            this.btRecycle.Text = Const.Recycle;
            this.btRecycle.Visible = false;
            this.spRecycle.Name = "spRecycle";
            this.spRecycle.Size = new System.Drawing.Size(6, 30);
            this.spRecycle.Visible = false;
            // 
            // btRevert
            // 
            this.btRevert.Image = global::Normetro.Frame.WinUI.Properties.Resources.revert;
            this.btRevert.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRevert.Name = "btRevert";
            this.btRevert.Size = new System.Drawing.Size(55, 27);
            this.btRevert.Text = Const.Revert;
            this.btRevert.Visible = false;
            this.spRevert.Name = "spRevert";
            this.spRevert.Size = new System.Drawing.Size(6, 30);
            this.spRevert.Visible = false;
            // 
            // btDelete
            // 
            this.btDelete.Image = (global::Normetro.Frame.WinUI.Properties.Resources.delete);
            this.btDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(55, 27);
            this.btDelete.Text = Const.Delete;
            this.btDelete.Visible = false;
            this.spDelete.Name = "spDelete";
            this.spDelete.Size = new System.Drawing.Size(6, 30);
            this.spDelete.Visible = false;
            // 
            // btSubmit
            // 
            this.btSubmit.Image = (global::Normetro.Frame.WinUI.Properties.Resources.submit);
            this.btSubmit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSubmit.Name = "btSubmit";
            this.btSubmit.Size = new System.Drawing.Size(55, 27);
            this.btSubmit.Text = Const.Submit;
            this.btSubmit.Visible = false;
            this.spSubmit.Name = "spSubmit";
            this.spSubmit.Size = new System.Drawing.Size(6, 30);
            this.spSubmit.Visible = false;
            // 
            // btUnsubmit
            // 
            this.btUnsubmit.Image = (global::Normetro.Frame.WinUI.Properties.Resources.unsubmit);
            this.btUnsubmit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUnsubmit.Name = "btUnsubmit";
            this.btUnsubmit.Size = new System.Drawing.Size(83, 27);
            this.btUnsubmit.Text = Const.Unsubmit;
            this.btUnsubmit.Visible = false;
            this.spUnsubmit.Name = "spUnsubmit";
            this.spUnsubmit.Size = new System.Drawing.Size(6, 30);
            this.spUnsubmit.Visible = false;
            // 
            // btSubmitPrint
            // 
            this.btSubmitPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btSubmitPrint.Image = ((System.Drawing.Image)(resources.GetObject("btSubmitPrint.Image")));
            this.btSubmitPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSubmitPrint.Name = "btSubmitPrint";
            this.btSubmitPrint.Size = new System.Drawing.Size(81, 27);
            this.btSubmitPrint.Text = Normetro.Frame.Common.Func.StrConv("提交并打印");
            this.btSubmitPrint.Visible = false;
            this.spSubmitPrint.Name = "spSubmitPrint";
            this.spSubmitPrint.Size = new System.Drawing.Size(6, 30);
            this.spSubmitPrint.Visible = false;
            // 
            // btFlow
            // 
            this.btFlow.Image = global::Normetro.Frame.WinUI.Properties.Resources.flow;
            this.btFlow.Name = "btFlow";
            this.btFlow.Size = new System.Drawing.Size(81, 27);
            this.btFlow.Text = Normetro.Frame.Common.Func.StrConv("流程办理"); //流程办理
            this.btFlow.Visible = false;
            this.spFlow.Name = "spFlow";
            this.spFlow.Size = new System.Drawing.Size(6, 30);
            this.spFlow.Visible = false;
            // 
            // btPrint
            // 
            this.btPrint.Image = (global::Normetro.Frame.WinUI.Properties.Resources.print);
            this.btPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btPrint.Name = "btPrint";
            this.btPrint.Size = new System.Drawing.Size(55, 27);
            this.btPrint.Text = Const.Print;
            this.btPrint.Visible = false;
            this.spPrint.Name = "spPrint";
            this.spPrint.Size = new System.Drawing.Size(6, 30);
            this.spPrint.Visible = false;
            // 
            // btOthers
            // 
            this.btOthers.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btCopyTo,
            this.spImpAnti,
            this.btImpAnti,
            this.spPrintSet,
            this.btPrintSet,
            this.spPrintView,
            this.btPrintView,
            this.spBusPrint,
            this.btBusPrint,
            this.spRdlcGrid,
            this.btRdlcGrid});
            this.btOthers.Image = global::Normetro.Frame.WinUI.Properties.Resources.others;
            this.btOthers.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOthers.Name = "btOthers";
            this.btOthers.Size = new System.Drawing.Size(64, 27);
            this.btOthers.Text = Const.Others;
            this.btOthers.Visible = false;
            // 
            // btCopyTo
            // 
            this.btCopyTo.Font = new System.Drawing.Font("宋体", 12F);
            this.btCopyTo.Image = (global::Normetro.Frame.WinUI.Properties.Resources.imcopy);
            this.btCopyTo.Name = "btCopyTo";
            this.btCopyTo.Size = new System.Drawing.Size(139, 22);
            this.btCopyTo.Text = Const.Copyto;
            this.btCopyTo.Visible = false;
            // 
            // spImpAnti
            // 
            this.spImpAnti.Name = "spImpAnti";
            this.spImpAnti.Size = new System.Drawing.Size(136, 6);
            this.spImpAnti.Visible = false;
            // 
            // btImpAnti
            // 
            this.btImpAnti.Font = new System.Drawing.Font("宋体", 12F);
            this.btImpAnti.Image = (global::Normetro.Frame.WinUI.Properties.Resources.impanti);
            this.btImpAnti.Name = "btImpAnti";
            this.btImpAnti.Size = new System.Drawing.Size(139, 22);
            this.btImpAnti.Text = Const.ImpAnti;
            this.btImpAnti.Visible = false;
            // 
            // spPrintSet
            // 
            this.spPrintSet.Name = "spPrintSet";
            this.spPrintSet.Size = new System.Drawing.Size(136, 6);
            this.spPrintSet.Visible = false;
            // 
            // btPrintSet
            // 
            this.btPrintSet.Font = new System.Drawing.Font("宋体", 12F);
            this.btPrintSet.Image = (global::Normetro.Frame.WinUI.Properties.Resources.pagesetup);
            this.btPrintSet.Name = "btPrintSet";
            this.btPrintSet.Size = new System.Drawing.Size(139, 22);
            this.btPrintSet.Text = Const.PrintSet;
            this.btPrintSet.Visible = false;
            // 
            // spPrintView
            // 
            this.spPrintView.Name = "spPrintView";
            this.spPrintView.Size = new System.Drawing.Size(136, 6);
            this.spPrintView.Visible = false;
            // 
            // btPrintView
            // 
            this.btPrintView.Font = new System.Drawing.Font("宋体", 12F);
            this.btPrintView.Image = (global::Normetro.Frame.WinUI.Properties.Resources.printpreview);
            this.btPrintView.Name = "btPrintView";
            this.btPrintView.Size = new System.Drawing.Size(139, 22);
            this.btPrintView.Text = Const.PrintView;
            this.btPrintView.Visible = false;
            // 
            // spBusPrint
            // 
            this.spBusPrint.Name = "spBusPrint";
            this.spBusPrint.Size = new System.Drawing.Size(136, 6);
            this.spBusPrint.Visible = false;
            // 
            // btBusPrint
            // 
            this.btBusPrint.Font = new System.Drawing.Font("宋体", 12F);
            this.btBusPrint.Image = (global::Normetro.Frame.WinUI.Properties.Resources.equalizer);
            this.btBusPrint.Name = "btBusPrint";
            this.btBusPrint.Size = new System.Drawing.Size(139, 22);
            this.btBusPrint.Text = Const.BusPrint;
            this.btBusPrint.Visible = false;
            // 
            // spRdlcGrid
            // 
            this.spRdlcGrid.Name = "spRdlcGrid";
            this.spRdlcGrid.Size = new System.Drawing.Size(136, 6);
            this.spRdlcGrid.Visible = false;
            // 
            // btRdlcGrid
            // 
            this.btRdlcGrid.Font = new System.Drawing.Font("宋体", 12F);
            this.btRdlcGrid.Image = global::Normetro.Frame.WinUI.Properties.Resources.module;
            this.btRdlcGrid.Name = "btRdlcGrid";
            this.btRdlcGrid.Size = new System.Drawing.Size(139, 22);
            this.btRdlcGrid.Text = Const.RdlcGrid;
            this.btRdlcGrid.Visible = false;
            // 
            // spOthers
            // 
            this.spOthers.Name = "spOthers";
            this.spOthers.Size = new System.Drawing.Size(6, 30);
            this.spOthers.Visible = false;
            // 
            // btRefresh
            // 
            this.btRefresh.Image = (global::Normetro.Frame.WinUI.Properties.Resources.refresh);
            this.btRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(55, 27);
            this.btRefresh.Text = Const.Refresh;
            // 
            // spRefresh
            // 
            this.spRefresh.Name = "spRefresh";
            this.spRefresh.Size = new System.Drawing.Size(6, 30);
            // 
            // btPrev
            // 
            this.btPrev.Image = global::Normetro.Frame.WinUI.Properties.Resources.goup;
            this.btPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btPrev.Name = "btPrev";
            this.btPrev.Size = new System.Drawing.Size(55, 27);
            this.btPrev.Text = Const.Prev;
            this.btPrev.Visible = false;
            this.spPrev.Name = "spPrev";
            this.spPrev.Size = new System.Drawing.Size(6, 30);
            this.spPrev.Visible = false;
            // 
            // btNext
            // 
            this.btNext.Image = (global::Normetro.Frame.WinUI.Properties.Resources.godown);
            this.btNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(55, 27);
            this.btNext.Text = Const.Next;
            this.btNext.Visible = false;
            this.spNext.Name = "spNext";
            this.spNext.Size = new System.Drawing.Size(6, 30);
            this.spNext.Visible = false;
            // 
            // btClose
            // 
            this.btClose.Image = (global::Normetro.Frame.WinUI.Properties.Resources.close);
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = Const.Close;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // spContinue
            // 
            this.spContinue.Name = "spContinue";
            this.spContinue.Size = new System.Drawing.Size(6, 30);
            this.spContinue.Visible = false;
            // 
            // btContinue
            // 
            this.btContinue.Image = Func.CheckImage(false);
            this.btContinue.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btContinue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btContinue.Name = "btContinue";
            this.btContinue.Size = new System.Drawing.Size(78, 27);
            this.btContinue.Text = Const.Continue;
            this.btContinue.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.btContinue.Visible = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.plChild.Location = new System.Drawing.Point(8, 19);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(802, 396);
            this.plChild.TabIndex = 11;
            // 
            // DataEdit
            // 
            this.KeyPreview = true;
            this.KeyDown += DataEdit_KeyDown;
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(818, 423);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "DataEdit";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(true);
            this.plScoll.ResumeLayout(true);
            this.toolAct.ResumeLayout(true);
            this.ResumeLayout();
        }

        public override void OnLoad()
        {
            try
            {
                // These four suspends are balanced by the resumes in OnLoaded. gbMain is suspended
                // a second time below and resumed a second time in the completion delegate.
                gbMain.SuspendLayout();
                plScoll.SuspendLayout();
                toolAct.SuspendLayout();
                SuspendLayout();

                Table t = FM.Tables[TableId];
                // For these table IDs, when Func.Release() is false, ActionType is overwritten
                // with ActionType1 before the check below.
                if ((t.ID == 524 || t.ID == 550 || t.ID == 548) && !Func.Release()) 
                {
                    t.ActionType = t.ActionType1;
                }
                // Throws when the NotExists bit is set in ActionType1 and ActionType is NA.
                // DoException matches the thrown text exactly, so both strings must stay
                // identical.
                if (((int)t.ActionType1 & (int)ActionType.NotExists) > 0 // 存在性判断
                    && t.ActionType == ActionType.NA  // 根据数据权限进行判断
                   ) Func.ThrowExp("数据不存在或无权限！");

                gbMain.SuspendLayout();
                // OnLoaded reads B, so it depends on the first delegate having assigned it.
                userWait1.RunAync(delegate
                {
                    B = new Builder(this, TableId, Cascade, PB);
                }
                , delegate
                {
                    OnLoaded();
                    gbMain.ResumeLayout(true);
                });
            }
            catch (Exception ex)
            {
                DoException(ex);
            }
        }

        public void OnLoaded()
        {
            try
            {
                Table t = FM.Tables[TableId];
                B.GetEditInit(ItemId, IsAdd, IsContinue);
                B.GetEditSub();
                // Only tables whose name ends in PARM get the after-save re-encryption.
                if (t.TableName.EndsWith("PARM"))
                    B.AfterSave += B_AfterSave;

                gbMain.ResumeLayout(true);
                plScoll.ResumeLayout(true);
                toolAct.ResumeLayout(true);
                ResumeLayout(true);

                //光标自动定位及滚动条
                timer = new Timer(gs);
                timer.Tick += timer_Tick;
                timer.Interval = 10;
                timer.Enabled = true;

                // Record stepping is offered only when the owner is a DataList and an existing
                // record is open.
                if (ParentForm is DataList && !IsAdd)
                {
                    btPrev.Visible = spPrev.Visible = btNext.Visible = spNext.Visible = true;
                }
            }
            catch (Exception ex)
            {
                DoException(ex);
            }
        }

        private void DoException(Exception ex)
        {
            // During a refresh the form closes silently. Otherwise the warning is shown first, and
            // a 100 ms timer then closes the form through t1_Tick.
            if (ex.Message == "数据不存在或无权限！")
            {
                if (isRefresh) Close();
                else
                {
                    ShowWarning(ex);
                    Timer t1 = new Timer();
                    t1.Tick += t1_Tick;
                    t1.Interval = 100;
                    t1.Enabled = true;
                }
            }
            else ShowWarning(ex);
        }

        private void DataEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview lets the form see these keys before the focused control. Ctrl+S saves,
            // and any other Ctrl combination goes to B.DoShortCut. Keys are ignored until B
            // exists.
            if (e.Control)
            {
                if (B != null)
                {
                    if (e.KeyCode == Keys.S) // 保存
                    {
                        B.DoSave();
                    }
                    else
                    {
                        B.DoShortCut(e.KeyCode);  
                    }
                }
            }
        }

        private void t1_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void B_AfterSave(object sender, EventArgs e)
        {
            // The sender must be a List<PanelEx>, or the cast throws. code stays 0 when no
            // PARMCODE panel is present, so nothing is written in that case.
            List<int> ll = new List<int>(new int[] { 1014, 3302, 3626, 3653, 3802, 4803 });
            int code = 0; string val = "";
            foreach (PanelEx p in (List<PanelEx>)sender)
            {
                if (p.C.ColumnName == "PARMCODE")
                    code = Func.ConvertInt(p.GetEditVal());
                else if (p.C.ColumnName == "PARMVALUE")
                    val = p.GetEditVal();
            }
            if (ll.Contains(code) && val.Length != 35) // 加密参数保存之后进行加密并刷新
            {
                // Placeholders are bound in order: the encrypted value, then code, then CID.
                DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=:2 and cid=:3", Func.Encrypt(val), code, CID);
                DoRefresh();
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick runs only once per load.
            timer.Enabled = false;
            B.FocusScan();
            B.GetEditAfter();
            plScoll.ScrollControlIntoView(plTop);
        }

        public void DoRefresh()
        {
            // InitializeComponent subscribes DataEdit_KeyDown again. Without this removal, each
            // shortcut would run once more for every refresh.
            KeyDown -= DataEdit_KeyDown;
            isRefresh = true;
            Controls.Clear();
            InitializeComponent();
            OnLoad();

            // InitializeComponent resets the client size to 818x423, so the current outer size is
            // applied again.
            ClientSize = Size;
            gbMain.ClientSize = Size;
            plChild.ClientSize = Size;
        }

        //返回当前选中的子表
        public SubTable GetSubTable()
        {
            // Returns null when no tab is selected. Otherwise the tab's Tag must hold a SubTable.
            if (tabSubItem.SelectedTab != null)
            {
                return (SubTable)tabSubItem.SelectedTab.Tag;
            }
            return null;
        }

        private void tabSubItem_DoubleClick(object sender, EventArgs e)
        {
            if (Func.IsSuper()) // 超管打开数据字典进行编辑
            {
                // This local B hides the form's B field. SelectedTab is assumed non-null here.
                SubTable B = (SubTable)tabSubItem.SelectedTab.Tag;
                DataEdit edit = B.B.OpenEdit(550, B.TableId, false);
                if (edit != null)
                    edit.FormClosed += edit_FormClosed;
            }
        }

        void edit_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Uses the tab selected when the child form closes, which may differ from the tab that
            // opened it.
            SubTable B = (SubTable)tabSubItem.SelectedTab.Tag;
            this.B.TS.Remove(B.TableId);
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
