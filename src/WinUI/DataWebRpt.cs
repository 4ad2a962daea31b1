/*
 * Builds a web report from the current search of builder B, saves it through the SysWebRpt_add
 * procedure, and shows it in an embedded browser tab or an external browser. OnLoad creates B, the
 * history builder B2 and userWeb, so it must run before any toolbar click. Clicks reach OnClicked
 * through toolAct_ItemClicked, which turns any exception into a warning.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// DataWebRpt 页面
    /// </summary>
    public class DataWebRpt : FormBase
    {
        #region 窗口变量声明

        private System.Windows.Forms.Panel plChild;

        private Common.UserWait userWait1;
        private System.Windows.Forms.Panel plSearch;

        private TabControl tabSubItem;
        private Panel plAct;
        private ToolStrip toolAct;
        private ToolStripButton btWebRpt;
        private ToolStripSeparator spSetup;
        private ToolStripButton btClose;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btOpenHis;
        private ToolStripButton btWeb;
        private ToolStripSeparator toolStripSeparator2;
        private GroupBox gbMain;
        private Normetro.Frame.Common.Builder B2;
        private UserWeb userWeb;
        #endregion


        /// <summary>
        /// 构造函数
        /// </summary>
        public DataWebRpt()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.tabSubItem = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.plAct = new System.Windows.Forms.Panel();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btWebRpt = new System.Windows.Forms.ToolStripButton();
            this.spSetup = new System.Windows.Forms.ToolStripSeparator();
            this.btOpenHis = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.plSearch = new System.Windows.Forms.Panel();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btWeb = new System.Windows.Forms.ToolStripButton();
            this.gbMain.SuspendLayout();
            this.tabSubItem.SuspendLayout();
            this.plAct.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.tabSubItem);
            this.gbMain.Controls.Add(this.plAct);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "报表";
            // 
            // tabSubItem
            // 
            this.tabSubItem.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabSubItem.Controls.Add(this.tabPage1);
            this.tabSubItem.Controls.Add(this.tabPage2);
            this.tabSubItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabSubItem.ItemSize = new System.Drawing.Size(68, 24);
            this.tabSubItem.Location = new System.Drawing.Point(8, 91);
            this.tabSubItem.Multiline = true;
            this.tabSubItem.Name = "tabSubItem";
            this.tabSubItem.SelectedIndex = 0;
            this.tabSubItem.Size = new System.Drawing.Size(570, 268);
            this.tabSubItem.TabIndex = 5;
            this.tabSubItem.Visible = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 28);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(562, 236);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "生成报表";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 28);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(562, 238);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "报表数据";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // plAct
            // 
            this.plAct.Controls.Add(this.toolAct);
            this.plAct.Dock = System.Windows.Forms.DockStyle.Top;
            this.plAct.Location = new System.Drawing.Point(8, 19);
            this.plAct.Name = "plAct";
            this.plAct.Padding = new System.Windows.Forms.Padding(20, 10, 0, 0);
            this.plAct.Size = new System.Drawing.Size(570, 72);
            this.plAct.TabIndex = 4;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btWebRpt,
            this.spSetup,
            this.btOpenHis,
            this.toolStripSeparator1,
            this.btWeb,
            this.toolStripSeparator2,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(20, 10);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(550, 51);
            this.toolAct.TabIndex = 3;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // btWebRpt
            // 
            this.btWebRpt.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btWebRpt.Image = global::Normetro.Frame.WinUI.Properties.Resources.report32;
            this.btWebRpt.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btWebRpt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btWebRpt.Name = "btWebRpt";
            this.btWebRpt.Size = new System.Drawing.Size(108, 48);
            this.btWebRpt.Text = "生成报表";
            // 
            // spSetup
            // 
            this.spSetup.Name = "spSetup";
            this.spSetup.Size = new System.Drawing.Size(6, 51);
            // 
            // btOpenHis
            // 
            this.btOpenHis.Font = new System.Drawing.Font("宋体", 12F);
            this.btOpenHis.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttohtml32;
            this.btOpenHis.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btOpenHis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOpenHis.Name = "btOpenHis";
            this.btOpenHis.Size = new System.Drawing.Size(108, 48);
            this.btOpenHis.Text = "打开历史";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 51);
            // 
            // btClose
            // 
            this.btClose.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close32;
            this.btClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(92, 48);
            this.btClose.Text = " 关闭 ";
            // 
            // plSearch
            // 
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSearch.Location = new System.Drawing.Point(8, 19);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new System.Drawing.Size(570, 0);
            this.plSearch.TabIndex = 1;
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
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(580, 361);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 51);
            // 
            // btWeb
            // 
            this.btWeb.Font = new System.Drawing.Font("宋体", 12F);
            this.btWeb.Image = global::Normetro.Frame.WinUI.Properties.Resources.web32;
            this.btWeb.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btWeb.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btWeb.Name = "btWeb";
            this.btWeb.Size = new System.Drawing.Size(140, 48);
            this.btWeb.Text = "外部浏览器打开";
            // 
            // DataWebRpt
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "DataWebRpt";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.tabSubItem.ResumeLayout(false);
            this.plAct.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 窗体装载
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                B = new Normetro.Frame.Common.Builder(this, TableId);
                B.GetCubeInit();
                // Limits the history list to rows for this table created by the current user.
                string w = string.Format("SYSWEBRPT.TABLEID={0} AND SYSWEBRPT.CREATEID={1}", TableId, UserId);
                B2 = new Normetro.Frame.Common.Builder(this, 2374, w, null);
                B2.GetEditSubInit(this.tabSubItem.TabPages[0]);
                B2.DoSearch();
                // The tab control is hidden at design time and only shown once the history grid
                // has been built.
                this.tabSubItem.Visible = true;

                // The browser control is created here, so the WebRpt and OpenHis actions depend on
                // OnLoad having succeeded.
                userWeb = new UserWeb();
                tabPage2.Controls.Add(userWeb);
            }
            catch (System.Exception err)
            {
                ShowWarning(err);
            }
        }

        private void OnClicked(ToolStripItem item)
        {
            // Drops the two-letter prefix, so "btWebRpt" becomes "WebRpt"; names with no matching
            // case, such as "spSetup", do nothing.
            var name = item.Name.Substring(2);
            switch (name)
            {
                case "WebRpt":
                    {
                        List<string> sqls = B.GetSearchSql();
                        List<string> cube = B.GetSearchCube();
                        
                        // Assumes the search returns at least two strings; the second is stored as
                        // the memo, cut to its first 255 characters.
                        var FileMemo = sqls[1];
                        if (FileMemo.Length > 255) FileMemo = FileMemo.Substring(0, 255);
                        // Cube parts are joined with no separator and wrapped in a T element.
                        var SQL2 = "<T>" + Normetro.Frame.Common.Func.Join(cube, "") + "</T>";

                        var id = "";

                        // The first delegate does the insert and stores the returned id in the
                        // captured variable; the second uses that id afterwards.
                        userWait1.RunAync( //启动异步
                            ()=> {
                                id = DB.ExecuteScalar("SysWebRpt_add", UserId, TableId, FileMemo, SQL2);
                            },
                            ()=> {
                                // An empty id skips opening the report, but the history grid is
                                // still refreshed and row 1 focused.
                                if (!Func.IsNull(id))
                                {
                                    tabSubItem.SelectedIndex = 1;
                                    userWeb.LoadUrl(WebUrl, id);
                                }
                                B2.DoSearch();
                                B2.FocusRow(1);
                            }
                        );
                    }
                    break;
                case "OpenHis":
                    {
                        // Does nothing unless a history row is selected.
                        if (B2.IsSelRow())
                        {
                            tabSubItem.SelectedIndex = 1;
                            userWeb.LoadUrl(WebUrl, "" + B2.ActiveId);
                        }
                    }
                    break;
                case "Web":
                    {
                        if (B2.IsSelRow())
                        {
                            // Appends "&id=", so WebUrl must already carry a query string.
                            ProcessStart(WebUrl + "&id=" + B2.ActiveId);
                        }
                    }
                    break;
                case "Close":
                    {
                        Close();
                    }
                    break;
            }
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                OnClicked(e.ClickedItem);
            }
            catch (System.Exception err)
            {
                ShowWarning(err);
            }
        }
        /// 打开编辑窗口
        public void DataWebRpt_DoubleClick(object sender, EventArgs e)
        {
            // Only users passing IsSuper can open the edit window.
            if (Normetro.Frame.Common.Func.IsSuper())
            {
                DataEdit edit = OpenEdit(550, TableId);
                if (edit != null) edit.FormClosed += new FormClosedEventHandler(edit_FormClosed);
            }
        }
        private void edit_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Removes this table's entry from FM.Tables once the edit window closes.
            FM.Tables.Remove(TableId);
        }

    }
}
