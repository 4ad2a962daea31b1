/*
 * A developer tool window: text typed into the left box (txOrig) is turned into output in the
 * right box (txDest) by the vertical tool strip's actions and the buttons above. The actions
 * include text rewrites, JSON formatting, JPG batch zooming, HTTP POST, local SQL, encryption, and
 * Java-like to Swift declaration conversion. OnLoad builds the `edit` field editor, which the
 * other handlers depend on. Its text is the target URL for the POST action, and its tag is the id
 * list that DoProcs splices into its company query. userWait1 runs DoProcs' per-server loop and
 * shows progress. timer1 sends a database heartbeat once btConn enables it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using System.Net;
using System.Web;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace Normetro.Frame.WinUI
{
    public class UserTool : FormBase
    {
        /// <summary>
        /// Wait overlay covering the same area as gbMain. It is hidden until DoProcs runs its batch
        /// through it.
        /// </summary>
        private UserWait userWait1;
        private System.Windows.Forms.TextBox txDest;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btChange;
        private System.Windows.Forms.ToolStripButton btJson;
        private System.Windows.Forms.ToolStripButton btVue;
        private System.Windows.Forms.TextBox txOrig;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btKill;
        private System.Windows.Forms.Button btKillExcel;
        private System.Windows.Forms.Button btConn;
        private System.Windows.Forms.ToolStripButton btSql;
        private System.Windows.Forms.ToolStripButton btRequest;
        private System.Windows.Forms.ToolStripButton btZip;
        private System.Windows.Forms.ToolStripButton btProc;
        private System.Windows.Forms.ToolStripButton btSqls;
        private System.Windows.Forms.ToolStripButton btProcs;
        private System.Windows.Forms.ToolStripButton btEncypt;
        private System.Windows.Forms.ToolStripButton btSwift;
        private System.Windows.Forms.Button btDoCube;
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Panel plChild;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Multi-value field editor created in OnLoad, so it stays null until OnLoad has run. Its
        /// Control text and its edit tag are read by btRequest and DoProcs.
        /// </summary>
        private PanelEx edit;

        public UserTool()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// txOrig docks left and txDest fills the rest, so the output box takes whatever width the
        /// input box and the tool strip leave. All tool strip buttons route through
        /// toolStrip1_ItemClicked by Name, so a renamed button stops working unless its switch case
        /// is renamed too.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserTool));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.txDest = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btJson = new System.Windows.Forms.ToolStripButton();
            this.btVue = new System.Windows.Forms.ToolStripButton();
            this.btChange = new System.Windows.Forms.ToolStripButton();
            this.btSql = new System.Windows.Forms.ToolStripButton();
            this.btRequest = new System.Windows.Forms.ToolStripButton();
            this.btZip = new System.Windows.Forms.ToolStripButton();
            this.btProc = new System.Windows.Forms.ToolStripButton();
            this.btProcs = new System.Windows.Forms.ToolStripButton();
            this.btSqls = new System.Windows.Forms.ToolStripButton();
            this.btEncypt = new System.Windows.Forms.ToolStripButton();
            this.btSwift = new System.Windows.Forms.ToolStripButton();
            this.txOrig = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btKillExcel = new System.Windows.Forms.Button();
            this.btConn = new System.Windows.Forms.Button();
            this.btKill = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.btDoCube = new System.Windows.Forms.Button();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.txDest);
            this.gbMain.Controls.Add(this.toolStrip1);
            this.gbMain.Controls.Add(this.txOrig);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Const.Search;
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
            this.userWait1.TabIndex = 5;
            this.userWait1.Visible = false;
            // 
            // txDest
            // 
            this.txDest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txDest.Location = new System.Drawing.Point(418, 171);
            this.txDest.MaxLength = 2147483647;
            this.txDest.Multiline = true;
            this.txDest.Name = "txDest";
            this.txDest.Size = new System.Drawing.Size(160, 188);
            this.txDest.TabIndex = 3;
            this.txDest.ScrollBars = ScrollBars.Vertical;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btVue,
            this.btJson,
            this.btChange,
            this.btSql,
            this.btRequest,
            this.btZip,
            this.btEncypt,
            this.btSwift,
            this.btProc,
            this.btSqls,
            this.btProcs});
            this.toolStrip1.Location = new System.Drawing.Point(341, 171);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(77, 188);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // btJson
            // 
            this.btJson.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btJson.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btJson.Image = ((System.Drawing.Image)(resources.GetObject("btJson.Image")));
            this.btJson.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btJson.Name = "btJson";
            this.btJson.Size = new System.Drawing.Size(74, 20);
            this.btJson.Text = "Json格式化";
            // 
            // btVue
            // 
            this.btVue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btVue.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btVue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btVue.Name = "btVue";
            this.btVue.Size = new System.Drawing.Size(74, 20);
            this.btVue.Text = "Vue格式化";
            // 
            // btChange
            // 
            this.btChange.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btChange.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btChange.Image = ((System.Drawing.Image)(resources.GetObject("btChange.Image")));
            this.btChange.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btChange.Name = "btChange";
            this.btChange.Size = new System.Drawing.Size(74, 20);
            this.btChange.Text = "建表转化";
            // 
            // btSql
            // 
            this.btSql.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btSql.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSql.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btSql.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSql.Name = "btSql";
            this.btSql.Size = new System.Drawing.Size(74, 20);
            this.btSql.Text = "执行SQL";
            // 
            // btRequest
            // 
            this.btRequest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btRequest.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btRequest.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btRequest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRequest.Name = "btRequest";
            this.btRequest.Size = new System.Drawing.Size(74, 20);
            this.btRequest.Text = "调用接口";
            // 
            // btZip
            // 
            this.btZip.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btZip.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btZip.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btZip.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btZip.Name = "btZip";
            this.btZip.Size = new System.Drawing.Size(74, 20);
            this.btZip.Text = "压缩图片";
            // 
            // btProc
            // 
            this.btProc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btProc.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btProc.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btProc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btProc.Name = "btProc";
            this.btProc.Size = new System.Drawing.Size(74, 20);
            this.btProc.Text = "生成存储过程";
            // 
            // btProcs
            // 
            this.btProcs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btProcs.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btProcs.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btProcs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btProcs.Name = "btProcs";
            this.btProcs.Size = new System.Drawing.Size(74, 20);
            this.btProcs.Text = "选中账套生成存储过程";
            // 
            // btSqls
            // 
            this.btSqls.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btSqls.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSqls.Image = ((System.Drawing.Image)(resources.GetObject("btSql.Image")));
            this.btSqls.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSqls.Name = "btSqls";
            this.btSqls.Size = new System.Drawing.Size(74, 20);
            this.btSqls.Text = "选中账套执行SQL";
            // 
            // btEncypt
            // 
            this.btEncypt.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btEncypt.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btEncypt.Image = ((System.Drawing.Image)(resources.GetObject("btEncypt.Image")));
            this.btEncypt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btEncypt.Name = "btEncypt";
            this.btEncypt.Size = new System.Drawing.Size(74, 20);
            this.btEncypt.Text = "加解密";
            // 
            // btSwift
            // 
            this.btSwift.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btSwift.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSwift.Image = ((System.Drawing.Image)(resources.GetObject("btEncypt.Image")));
            this.btSwift.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSwift.Name = "btSwift";
            this.btSwift.Size = new System.Drawing.Size(74, 20);
            this.btSwift.Text = "Swift编码";
            // 
            // txOrig
            // 
            this.txOrig.Dock = System.Windows.Forms.DockStyle.Left;
            this.txOrig.Location = new System.Drawing.Point(8, 171);
            this.txOrig.MaxLength = 2147483647;
            this.txOrig.Multiline = true;
            this.txOrig.Name = "txOrig";
            this.txOrig.Size = new System.Drawing.Size(333, 188);
            this.txOrig.TabIndex = 1;
            this.txOrig.ScrollBars = ScrollBars.Vertical;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(btDoCube);
            this.panel1.Controls.Add(this.btConn);
            this.panel1.Controls.Add(this.btKillExcel);
            this.panel1.Controls.Add(this.btKill);
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(570, 152);
            this.panel1.TabIndex = 0;
            // 
            // btKillExcel
            // 
            this.btKillExcel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btKillExcel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btKillExcel.Location = new System.Drawing.Point(97, 0);
            this.btKillExcel.Name = "btKillExcel";
            this.btKillExcel.Size = new System.Drawing.Size(88, 25);
            this.btKillExcel.TabIndex = 3;
            this.btKillExcel.Text = "关闭Excel";
            this.btKillExcel.UseVisualStyleBackColor = true;
            this.btKillExcel.Click += new System.EventHandler(this.btKillExcel_Click);
            // 
            // btConn
            // 
            this.btConn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btConn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btConn.Location = new System.Drawing.Point(200, 0);
            this.btConn.Name = "btConn";
            this.btConn.Size = new System.Drawing.Size(88, 25);
            this.btConn.TabIndex = 3;
            this.btConn.Text = "DB心跳";
            this.btConn.UseVisualStyleBackColor = true;
            this.btConn.Click += new System.EventHandler(this.btConn_Click);
            // 
            // btKill
            // 
            this.btKill.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btKill.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btKill.Location = new System.Drawing.Point(3, 0);
            this.btKill.Name = "btKill";
            this.btKill.Size = new System.Drawing.Size(88, 25);
            this.btKill.TabIndex = 3;
            this.btKill.Text = "关闭Trace";
            this.btKill.UseVisualStyleBackColor = true;
            this.btKill.Click += new System.EventHandler(this.btKill_Click);
            // 
            // btClose
            // 
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btClose.Location = new System.Drawing.Point(500, 0);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(70, 25);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "关闭　";
            this.btClose.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btDoCube
            // 
            this.btDoCube.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDoCube.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btDoCube.Location = new System.Drawing.Point(3, 55);
            this.btDoCube.Name = "btDoCube";
            this.btDoCube.Size = new System.Drawing.Size(88, 25);
            this.btDoCube.TabIndex = 3;
            this.btDoCube.Text = "DoCube测试";
            this.btDoCube.UseVisualStyleBackColor = true;
            this.btDoCube.Click += new System.EventHandler(this.btDoCube_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(8, 19);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(573, 343);
            this.plChild.TabIndex = 10;
            // 
            // UserTool
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.userWait1);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "UserTool";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.Text = "系统工具";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// The extra panel is placed at y=55 in panel1, beside btDoCube, and holds the editor built
        /// for the MASTERID column.
        /// </summary>
        public override void OnLoad()
        {
            Panel panel = new Panel();
            panel.Location = new Point(100, 55);
            panel.Size = new Size(750, 90);
            this.panel1.Controls.Add(panel);
            Builder builder = new Builder(this, 1939);
            Column column = builder.T["MASTERID"];
            column.ColSpan = 3;
            column.Multi = true;
            column.RowSpan = 2;
            // The column is made multi-line and spans 3 columns and 2 rows before PanelEx is built
            // from it.
            this.edit = new PanelEx(builder, column);
            this.edit._multi = true;
            this.edit.GetEdit("");
            this.edit.Dock = DockStyle.Fill;
            ((TextBox)this.edit.Control).ReadOnly = false;
            panel.Controls.Add(edit);
            // When Func.Release() returns true, the editor and the SQL, procedure and encrypt
            // buttons are hidden. btRequest stays visible and still reads the hidden editor's
            // text.
            this.edit.Visible = this.btSql.Visible = this.btProc.Visible = this.btSqls.Visible = this.btProcs.Visible = this.btEncypt.Visible = !Func.Release();
            this.txOrig.Enter += new EventHandler(tx_Enter);
            this.txDest.Enter += new EventHandler(tx_Enter);
        }

        /// <summary>
        /// SelectAll is deferred with BeginInvoke so it runs after focus handling finishes. A mouse
        /// click that gives focus would otherwise reset the selection that Enter just made.
        /// </summary>
        private void tx_Enter(object sender, EventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                (sender as TextBox).SelectAll();
            }));
        }

        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatch is by item Name string, not by reference, so each case label must match a
            // button's Name exactly.
            switch (e.ClickedItem.Name)
            {
                case "btVue":
                    // Joins lines with spaces and then deletes each run of two spaces. For
                    // example, "a\r\n  b" becomes "a   b" and then "a b". The result is also
                    // copied to the clipboard.
                    txDest.Text = txOrig.Text.Replace("\r\n", " ").Replace("  ", "");
                    txDest.Focus();
                    Clipboard.SetText(txDest.Text);
                    break;
                case "btJson":
                    // Unescapes \" and \/ and strips surrounding quotes, so an escaped JSON string
                    // literal can be formatted. For example, "{\"a\":1}" becomes {"a":1}.
                    txDest.Text = Func.JSONFORMAT(txOrig.Text.Replace("\\\"", "\"").Replace("\\/", "/").Trim('"'));
                    break;
                case "btChange":
                    // nvarchar is first renamed to an interim word, so the later varchar
                    // replacement cannot hit inside it. Both then become nvarchar2. Traced
                    // example: "[dbo].[T] ([ID] [int] NOT NULL, [Name] [nvarchar](50))" gives "T
                    // (ID number(10) NOT NULL,CID number(10) NOT NULL, Name nvarchar2(50))". The
                    // final replace only matches when the id column is written exactly as "ID int
                    // NOT NULL,".
                    txDest.Text = txOrig.Text.Replace("[dbo].", "").Replace("[", "").Replace("]", "").Replace("InsertTime", "createtime").Replace("datetime", "date").Replace("datetime", "number(8)").Replace("uniqueidentifier", "number(10)").Replace("nvarchar", "normetro").Replace("varchar", "normetro").Replace("normetro", "nvarchar2").Replace("int", "number(10)").Replace("bit", "number(1)").Replace("money", "number(18,2)").Replace("ID number(10) NOT NULL,", "ID number(10) NOT NULL,CID number(10) NOT NULL,");
                    break;
                case "btZip":
                    {
                        InputBox box = new InputBox();
                        box.Label = "压缩的尺寸(K)";
                        if (box.Open())
                        {
                            // txOrig must hold a folder path. Only *.jpg files directly in it are
                            // processed, and results go to a "0" subfolder under the same file
                            // names.
                            DirectoryInfo dir = new DirectoryInfo(txOrig.Text);
                            var path = txOrig.Text + "\\0\\";
                            Func.CreateDir(path);
                            FileInfo[] imgs = dir.GetFiles("*.jpg");
                            for (int i = 0; i < imgs.Length; i++)
                            {
                                var img = imgs[i];
                                // The size typed into the input box is passed through
                                // Func.ConvertInt as the target size.
                                Func.ImageZoom(img.FullName, path + img.Name, Func.ConvertInt(box.Value), 0, false);
                            }
                        }
                    }
                    break;
                case "btRequest":
                    try
                    {
                        // The editor's text is the URL, and txOrig is sent as the UTF-8 body. The
                        // 20000 ms timeout is 20 seconds.
                        var postUrl =edit.Control.Text;
                        var request = (HttpWebRequest)WebRequest.Create(postUrl);
                        request.Method = "POST";
                        request.Timeout = 20000;
                        var sendData = Encoding.UTF8.GetBytes(txOrig.Text);
                        request.ContentLength = sendData.Length;
                        var stream = request.GetRequestStream();
                        stream.Write(sendData, 0, sendData.Length);
                        stream.Close();
                        var webResponse = (HttpWebResponse)request.GetResponse();
                        var reader = new StreamReader(webResponse.GetResponseStream());
                        var res = reader.ReadToEnd();
                        webResponse.Close();
                        reader.Close();
                        request.Abort();
                        webResponse.Close();
                        txDest.Text = res;
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a bad URL or an HTTP error status, shows only the
                        // exception message.
                        txDest.Text = ex.Message;
                    }
                    break;
                case "btSql":
                    try
                    {
                        // Statements split on ';' run in order. The first exception stops the
                        // rest, and any statements already run are not undone.
                        foreach (var sql in txOrig.Text.Split(';'))
                        {
                            DB.ExecuteNonQueryStr(sql);
                        }
                        
                        txDest.Text = Const.NOW + "\r\n执行成功。";
                    }
                    catch (Exception ex)
                    {
                        txDest.Text = Const.NOW + "\r\n" + ex.ToString();
                    }
                    break;
                case "btProc":
                    try
                    {
                        // The whole text is sent as one statement, so semicolons inside a
                        // procedure body are not split.
                        DB.ExecuteNonQueryStr(txOrig.Text);
                        txDest.Text = Const.NOW + "\r\n执行成功。";
                    }
                    catch (Exception ex)
                    {
                        txDest.Text = Const.NOW + "\r\n" + ex.ToString();
                    }
                    break;
                case "btProcs":
                    DoProcs(true);
                    break;
                case "btSqls":
                    DoProcs(false);
                    break;
                case "btEncypt":
                    // Text longer than 32 characters is treated as ciphertext and decrypted.
                    // Anything up to 32 characters is encrypted.
                    if (txOrig.Text.Length > 32)
                        txDest.Text = Func.Decrypt(txOrig.Text);
                    else
                        txDest.Text = Func.Encrypt(txOrig.Text);
                    break;
                case "btSwift":
                    DoSwift();
                    break;
            }
        }
        /// <summary>
        /// isProc=true sends txOrig to each server as one statement. false splits it into
        /// statements and counts failures per server. Locals rst, success and failed are shared by
        /// both lambdas, and the second lambda writes them to txDest.
        /// </summary>
        private void DoProcs(bool isProc)
        {
            try
            {
                string rst = "";
                int success = 0;
                int failed = 0;
                // The editor's tag is inserted raw into the IN(...) list. It must be a
                // comma-separated id list, or the query fails.
                string sql = edit.GetEditTag();
                string orig = txOrig.Text;
                userWait1.RunAync((() =>
                {
                    // One row per distinct url, excluding urls starting with 192 or 127, with the
                    // largest company code for that url. Rows are ordered by url.
                    var urls = DB.ExecuteDataSetStr(@"select * from (select url,max(companycode) code from SYSCOMPANYALL where url not like '192%' and url not like '127%' and id in("+sql+") group by url ) t order by url").Tables[0];

                    var total = urls.Rows.Count;
                    var cur = 0;
                    foreach (DataRow row in urls.Rows)
                    {
                        cur++;
                        var url = row[0].ToString();
                        var code = row[1].ToString();
                        try
                        {
                            var http = new Common.HttpProvider();
                            http.TimeOut = 5;
                            http.SetPostUrl(url);
                            // Logs in with the row's company code, then stores the returned token
                            // on the provider for the calls that follow. A failure here sends that
                            // server to the catch and counts it as failed.
                            var ret = http.ExecuteDataRow("CheckLogin", row[1].ToString(), "000", Func.Encrypt(Const.MD52), Func.IPHostv4, "SUP");
                            http.TOKEN = ret["token"].ToString();
                            string ret2 = "";
                            if (isProc)
                            {
                                http.ExecuteNonQueryStr(orig);
                            }
                            else
                            {
                                // Splits on ";\r\n", so the last statement keeps its trailing ';'.
                                // TrimEnd removes it. A failing statement is recorded, and the
                                // loop moves on to the next one.
                                string[] sqls = orig.Split(new string[] { ";\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                int total2 = sqls.Length;
                                int failed2 = 0;
                                string ss = "";
                                foreach (var sql2 in sqls)
                                {
                                    try { http.ExecuteNonQueryStr(sql2.TrimEnd(';')); }
                                    catch {
                                        failed2++;
                                        ss += sql2+"\r\n";
                                    }
                                }
                                // For example, 1 failure out of 3 gives " sql异常 1/3", followed by
                                // the failed statements one per line.
                                ret2 = " sql异常 " + failed2 + "/" + total2;
                                if (failed2 > 0)
                                    ret2 += "\r\n" + ss;
                            }
                            var msg = url + " " + code + " 执行成功 " + cur + "/" + total + ret2;
                            userWait1.ShowMessage(msg);
                            rst += msg+"\r\n------------------\r\n";
                            success++;
                        }
                        catch (Exception ex)
                        {
                            var msg = url + " " + code + " 执行失败 " + cur + "/" + total + "\r\n" + ex.Message;
                            userWait1.ShowMessage(msg);
                            rst += msg + "\r\n------------------\r\n";
                            failed++;
                        }
                    }
                }),(() =>
                {
                    // Runs after the loop and prints every server's message and the success and
                    // failure totals.
                    txDest.Text = Const.NOW + "\r\n\r\n" + rst + "\r\n合计:成功 " + success + " 失败 " + failed;
                }));
            }
            catch (Exception ex)
            {
                // Only catches errors raised while setting up the run, such as reading the editor
                // tag.
                txDest.Text = Const.NOW + "\r\n" + ex.ToString();
            }   
        }
        /// <summary>
        /// Converts Java-like declaration lines to Swift, one line at a time. Lines with 2 or fewer
        /// tokens, lines ending in ';' that have parentheses, and lines that fail to convert are
        /// copied unchanged.
        /// </summary>
        private void DoSwift()
        {
            var t = txOrig.Text;
            List<string> rst = new List<string>();
            // Splitting on the characters \r and \n separately and dropping empty entries removes
            // blank lines from the output.
            foreach (var s in t.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                var sql = s;
                var notes = sql.Trim().Trim('\t').Split(" ".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                if (notes.Length > 2)
                {
                    if (sql.Contains("(") && sql.Contains(")"))
                    {
                        if (sql.Trim().EndsWith(";"))
                            rst.Add(sql);
                        else
                        {
                            // Uses the first "(" and first ")", so only the first parameter list
                            // is read.
                            int start = sql.IndexOf("(");
                            int end = sql.IndexOf(")");
                            string param = sql.Substring(start + 1, end - start - 1);
                            string proc = sql.Substring(0, start);
                            var att = proc.Trim().Split(' ');
                            if (att.Length > 2)
                            {
                                try
                                {
                                    // Traced example: "public static int add(int a, int b) throws
                                    // E {" gives att [public, static, int, add] and then "static
                                    // func add(_ a: Int, _ b: Int) throws  -> Int". "public void
                                    // run()" gives "func run()". If "static" is present but there
                                    // are too few tokens, att[3] throws and the line is kept
                                    // unchanged.
                                    string funcDef = att[1] == "static" ? "static func " + att[3] : "func " + att[2];
                                    string retType = att[1] == "static" ? att[2] : att[1];
                                    retType = retType == "void" ? "" : " -> " + DoSwiftType(retType);
                                    string paramDef = "()";
                                    if (!Func.IsNull(param))
                                    {
                                        List<string> sg = new List<string>();
                                        foreach (var s2 in param.Split(','))
                                        {
                                            var au = s2.Trim().Split(' ');
                                            // Each parameter must be "type name". A parameter with
                                            // one token throws, and the catch keeps the original
                                            // line.
                                            sg.Add("_ " + au[1] + ": " + DoSwiftType(au[0]));
                                        }
                                        paramDef = "(" + Func.Join(sg, ", ") + ")";
                                    }
                                    string throws = sql.Contains("throws") ? " throws " : "";
                                    rst.Add(funcDef + paramDef + throws + retType);
                                }
                                catch { rst.Add(sql); }
                            }
                            else
                                rst.Add(sql);
                        }
                    }
                    else if (notes[2].EndsWith(";"))
                    {
                        // A field whose name token ends with ';' becomes an optional var. Up to
                        // two trailing tokens are appended without spaces. For example, "private
                        // String name; //x" becomes "var name: String?//x". A field with an
                        // initializer, such as "int n = 0;", is left unchanged.
                        rst.Add("var " + notes[2].TrimEnd(';') + ": " + DoSwiftType(notes[1]) + "?" + (notes.Length > 3 ? notes[3] :"") + (notes.Length > 4 ? notes[4] : ""));
                    }
                    else
                        rst.Add(sql);
                }
                else
                    rst.Add(sql);
            }
            txDest.Text = Func.Join(rst, "\r\n");
            Clipboard.SetText(txDest.Text);
        }
        /// <summary>
        /// Exact names are matched case-insensitively. Other names only get substring replacements.
        /// For example, "Object[]" becomes "Any[]", and "Object..." becomes "Any...", which then
        /// becomes "[String]? = nil".
        /// </summary>
        private string DoSwiftType(string d)
        {
            switch (d.ToLower())
            {
                case "int": return "Int";
                case "boolean": return "Bool";
                case "double": return "Double";
                case "object": return "Any";
            }
            return d.Replace("Object","Any").Replace("object","Any").Replace("Any...","[String]? = nil");
        }
        
        /// <summary>
        /// Builds a new one-table DataSet on each read. The id column auto-increments from the
        /// default seed 0, so the rows are (0, "item 0") and (1, "item 1"). AcceptChanges marks
        /// them as unchanged.
        /// </summary>
        public static DataSet TestData
        {
            get
            {
                DataSet ds1 = new DataSet("dataSet");
                DataTable dt1 = new DataTable();
                DataColumn dc1 = new DataColumn("id", System.Type.GetType("System.Int32"));
                dc1.AutoIncrement = true; // 自动增加     
                DataColumn dc2 = new DataColumn("item");
                dt1.Columns.Add(dc1);
                dt1.Columns.Add(dc2);
                ds1.Tables.Add(dt1);
                for (int i = 0; i < 2; i++)
                {
                    DataRow dr1 = dt1.NewRow();
                    dr1["item"] = "item " + i;
                    dt1.Rows.Add(dr1);
                }
                ds1.AcceptChanges();
                return ds1;
            }
        }

        /// <summary>
        /// Round-trips TestData through JSON inside a JsonOut, then converts sample XML to JSON
        /// with the root element omitted and back to XML and a DataSet. All results stay in locals.
        /// </summary>
        public static void test()
        {
            DataSet ds = TestData;

            JsonOut jo = new JsonOut();
            jo.data = ds;
            string jstr = JsonConvert.SerializeObject(jo,Newtonsoft.Json.Formatting.None);
            JsonOut outr = JsonConvert.DeserializeObject<JsonOut>(jstr);

            string s0 = JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.None);
            // Each assignment replaces the previous s0, so only the last sample string remains.
            s0 = "{\"BusPur\":[{\"id\":0,\"item\":\"text 0\"}],\"BusPurDt\":[{\"id\":0,\"item\":\"item 0\"}]}";
            s0 = "{\"BusPur\":[{\"appkey\":\"YOUR_APP_KEY\",\"BusPur2\":[{\"appkey\":\"YOUR_APP_KEY\",\"sessionkey\":\"YOUR_SESSION_KEY\"}],\"sessionkey\":\"YOUR_SESSION_KEY\"}]}";

            string XmlString = "<xml><success>true</success><buspurs><masterid>123123</masterid><buspurdts><sku>123123</sku><qty>11</qty></buspurdts><buspurdts><sku></sku><qty>11</qty></buspurdts></buspurs><buspurs><masterid>123123</masterid><buspurdts><sku>123123</sku><qty>11</qty></buspurdts><buspurdts><sku></sku><qty>11</qty></buspurdts></buspurs></xml>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XmlString);
            string jsonText = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented, true);

            XmlDocument doc2 =    JsonConvert.DeserializeXmlNode(jsonText);


            DataSet ds2 = JsonConvert.DeserializeObject<DataSet>(jsonText);
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btKill_Click(object sender, EventArgs e)
        {
            Func.KillProc("IntelliTrace");
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs every 60 s once btConn enables the timer. Nothing in this form disables it
            // again.
            DB.ExecuteScalarStr("select 1 from dual");
        }

        private void btConn_Click(object sender, EventArgs e)
        {
            if (!this.timer1.Enabled)
            {
                timer1.Interval = 60000;
                this.timer1.Enabled = true;
                this.btConn.Text = "心跳已启动";
            }
        }

        private void btKillExcel_Click(object sender, EventArgs e)
        {
            if (this.ShowQuestion("是否关闭所有Excel进程？"))
                Func.KillProc("EXCEL");
        }

        private void btDoCube_Click(object sender, EventArgs e)
        {
            int cubeid = Func.ConvertInt(txOrig.Text);
            if (cubeid == 0)
            {
                ShowWarning("请输入SYSCUBE的ID号");
                return;
            }
            // Loads the cube row joined to its table's loading column by id and passes that row to
            // DoCube.
            var rst = DB.ExecuteDataRowStr(@"select a.*,b.loading from syscube a, systable b where a.tableid=b.id and a.id=:p1", cubeid);
            DoCube(rst);
        }
    }
}
