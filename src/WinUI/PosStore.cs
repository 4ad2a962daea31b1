/*
 * Dialog for choosing the cashier store and POS device number, saved as app settings. OnLoad looks
 * up the name of the current Store setting and pre-fills two editors. OK runs Save, which maps the
 * name back to a store code, checks both values and writes Store, StoreName and StoreNo. Close is
 * refused until both settings exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 设置店铺
    /// </summary>
    public class PosStore : FormBase
    {
        private Panel plTop;
        private ToolStrip toolAct;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private Panel plChild;
        private GroupBox gbMain;
        PanelEx plStore = null;
        PanelEx plStoreNo = null;

        /// <summary>
        /// 设置收银店铺
        /// </summary>
        public PosStore()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plTop = new System.Windows.Forms.Panel();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // gbMain
            this.gbMain.Controls.Add(this.plTop);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Location = new System.Drawing.Point(98, 69);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(377, 216);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "设置店铺";
            // plTop
            this.plTop.Location = new System.Drawing.Point(74, 53);
            this.plTop.Name = "plTop";
            this.plTop.Size = new System.Drawing.Size(240, 76);
            this.plTop.TabIndex = 18;
            // toolAct
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Dock = System.Windows.Forms.DockStyle.None;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btOK,
            this.toolStripSeparator5,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(117, 146);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(123, 30);
            this.toolAct.TabIndex = 17;
            this.toolAct.Text = "tools";
            // btOK
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(55, 27);
            this.btOK.Text = "确定";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // toolStripSeparator5
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // btClose
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // plChild
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(6, 6);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(580, 361);
            this.plChild.TabIndex = 12;
            // PosStore
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosStore";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.SizeChanged += new System.EventHandler(this.Pos_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// 加载
        /// </summary>
        public override void OnLoad()
        {
            // max() yields a single name even if several defstore rows match the store code and
            // CID.
            string strstore = DB.ExecuteScalarStr("select max(storename) from defstore where store=:1 and cid=:2", FormBase.GetAppSet("Store"), this.CID);
            Builder bd = new Builder(this, 707);//设置POS机店铺
            plStore = new PanelEx(bd, bd.T["STOREID"]);//店铺
            plStore.GetEdit(strstore);
            plStore.Dock = DockStyle.Top;
            plStoreNo = new PanelEx(bd, bd.T["STORENO"]);//设备号
            plStoreNo.GetEdit(FormBase.GetAppSet("StoreNo"));
            plStoreNo.Dock = DockStyle.Top;
            // With both docked Top, the later-added plStore ends up above plStoreNo.
            plTop.Controls.Add(plStoreNo);
            plTop.Controls.Add(plStore);
            plStore.Control.Focus();
        }

        private void Pos_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the group box centred horizontally, e.g. Width 600 gives Left (600-377)/2 =
            // 111; the next line lifts it by a tenth of the height.
            gbMain.Left = (Width - gbMain.Width) / 2;
            gbMain.Top = (Height - gbMain.Height) / 2 - Height / 10;
        }
        private bool Save()
        {
            string StoreName = plStore.GetEditVal();
            // Reverse lookup from the chosen name; an unknown name yields an empty code and the
            // warning below.
            string Store = DB.ExecuteScalarStr("select max(store) from defstore where storename=:1 and cid=:2", StoreName, this.CID);
            string StoreNo = plStoreNo.GetEditVal();
            // StoreNo must be exactly one character from the pattern's class, so "7" passes and
            // "12" or "a" fail.
            if (String.IsNullOrEmpty(Store)) return ShowWarning("请选择收银店铺！");
            else if (!Frame.Common.Func.RegMatch(StoreNo, "^[0-9,A-Z]{1}$")) return ShowWarning("POS机号必须是一位数字或字母！");
            else
            {
                FormBase.SetAppSet("Store", Store);//根据指定唯一的收银店铺
                FormBase.SetAppSet("StoreName", StoreName);
                FormBase.SetAppSet("StoreNo", StoreNo);
                return true;
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Save returns false after showing a warning, leaving the dialog open for
                // correction.
                if (!this.Save()) return;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            // Checks the saved settings, not the editors, so closing is allowed only once a store
            // and device number were saved.
            if (String.IsNullOrEmpty(FormBase.GetAppSet("Store")) || String.IsNullOrEmpty(FormBase.GetAppSet("StoreNo")))
                ShowWarning("请先设置店铺和POS机号");
            else
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

    }
}
