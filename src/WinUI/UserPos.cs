/*
 * Lets the user pick which POS toolbar buttons to hide and set the cash drawer port. OnLoad copies
 * the buttons of the POS main toolbar into a local strip, checking those already named in
 * Const.USERPOSTOOL. Clicking a button toggles its check, and Save writes the checked names back
 * as one joined string, calls PosMain.HideTool and closes. The port is edited through an input box
 * and stored in Const.USERPOSCASH.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// UserPos 的摘要说明
    /// </summary>
    public class UserPos : FormBase
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btDraw;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.ToolStrip Tool;
        private Label label1;
        private GroupBox gbMain;

        public UserPos()
        {
            InitializeComponent();
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.Tool = new System.Windows.Forms.ToolStrip();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btDraw = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.Tool);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "POS设置";
            // 
            // Tool
            // 
            this.Tool.Location = new System.Drawing.Point(8, 101);
            this.Tool.Name = "Tool";
            this.Tool.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.Tool.Size = new System.Drawing.Size(570, 25);
            this.Tool.TabIndex = 1;
            this.Tool.Text = "toolStrip1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(8, 80);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(274, 21);
            this.label1.TabIndex = 2;
            this.label1.Text = "隐藏POS收银工具栏上的按钮";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btDraw);
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(570, 61);
            this.panel1.TabIndex = 0;
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(123, 13);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(85, 32);
            this.btCancel.TabIndex = 0;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btDraw
            // 
            this.btDraw.Location = new System.Drawing.Point(236, 13);
            this.btDraw.Name = "btDraw";
            this.btDraw.Size = new System.Drawing.Size(85, 32);
            this.btDraw.TabIndex = 0;
            this.btDraw.Text = "钱箱端口";
            this.btDraw.UseVisualStyleBackColor = true;
            this.btDraw.Click += new System.EventHandler(this.btDraw_Click);
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(16, 13);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(84, 32);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "保存";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // UserPos
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "UserPos";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        public override void OnLoad()
        {            
            Tool.Font = Frame.Common.Const.ToolFont;
            Tool.AutoSize = false;
            Tool.Height = 45;
            Tool.ItemClicked += new ToolStripItemClickedEventHandler(Tool_ItemClicked);
            List<string> tlist = new List<string>();
            if (!Func.IsNull(Const.USERPOSTOOL)) foreach (string a in Const.USERPOSTOOL.Split(',')) tlist.Add(a);
            // Hidden buttons are not visible, so names already in the hidden list are taken as
            // well, letting them still appear and be unchecked; toolUserCol is never offered.
            foreach (ToolStripItem x in PosMain.Instance.B2._Navi.Items)
                if (x is ToolStripButton && (x.Visible || tlist.Contains(x.Name)) && x.Name != "toolUserCol")
                {
                    ToolStripButton y = new ToolStripButton();
                    y.Image = x.Image;
                    y.Name = x.Name;
                    y.Text = x.Text;
                    y.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    y.TextImageRelation = TextImageRelation.ImageAboveText;
                    // A checked button marks one to hide.
                    y.Checked = tlist.Contains(x.Name);
                    Tool.Items.Add(y);
                }
        }

        private void Tool_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem is ToolStripButton)
            {
                ToolStripButton btn = (ToolStripButton)e.ClickedItem;
                // Clicking only flips the check; nothing is stored until Save.
                btn.Checked = !btn.Checked;
            }
        }

        private void btDraw_Click(object sender, EventArgs e)
        {
            InputBox box = new InputBox();
            box.Label = "钱箱打印机端口，一般是 LPT1 或 USB001...，设置CASH=特定收银机";
            box.Value = Frame.Common.Const.USERPOSCASH;
            if (box.Open())
            {
                // The port is stored only when the input box returns true.
                Frame.Common.Const.USERPOSCASH = box.Value;
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            List<string> tlist = new List<string>();
            foreach (ToolStripItem x in Tool.Items)
            {
                if (x is ToolStripButton)
                {
                    ToolStripButton y = (ToolStripButton)x;
                    if (y.Checked) tlist.Add(x.Name);
                }
            }
            // Keeps the previous list so it can be passed to HideTool after the new one is stored.
            string z = Const.USERPOSTOOL;
            Const.USERPOSTOOL = Func.Join(tlist);
            PosMain.Instance.HideTool(z);              
            Close();
        }
    }
}
