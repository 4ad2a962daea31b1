namespace Normetro.Frame.WinUI
{
    partial class FlowConsole
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbMsg = new System.Windows.Forms.Label();
            this.cbNode = new System.Windows.Forms.ComboBox();
            this.lbMemo = new System.Windows.Forms.Label();
            this.txMemo = new System.Windows.Forms.TextBox();
            this.lbNode = new System.Windows.Forms.Label();
            this.cbBack = new System.Windows.Forms.ComboBox();
            this.lbBackType = new System.Windows.Forms.Label();
            this.btContinue = new System.Windows.Forms.Button();
            this.btBack = new System.Windows.Forms.Button();
            this.btNext = new System.Windows.Forms.Button();
            this.btFetch = new System.Windows.Forms.Button();
            this.btDone = new System.Windows.Forms.Button();
            this.btUnsubmit = new System.Windows.Forms.Button();
            this.btConti = new System.Windows.Forms.Button();
            this.plBack = new PanelX();
            this.btGoBack = new System.Windows.Forms.Button();
            this.plAct = new PanelX();
            this.plUser = new PanelX();
            this.plNext = new PanelX();
            this.lbNext = new System.Windows.Forms.Label();
            this.lbCur = new System.Windows.Forms.Label();
            this.plBack.SuspendLayout();
            this.plAct.SuspendLayout();
            this.plNext.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbMsg
            // 
            this.lbMsg.BackColor = System.Drawing.Color.White;
            this.lbMsg.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbMsg.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMsg.ForeColor = System.Drawing.Color.Red;
            this.lbMsg.Location = new System.Drawing.Point(3, 3);
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.Size = new System.Drawing.Size(594, 40);
            this.lbMsg.TabIndex = 6;
            this.lbMsg.Text = "显示信息";
            this.lbMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbMsg.Visible = false;
            // 
            // cbNode
            // 
            this.cbNode.Dock = System.Windows.Forms.DockStyle.Left;
            this.cbNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNode.FormattingEnabled = true;
            this.cbNode.Location = new System.Drawing.Point(264, 8);
            this.cbNode.Name = "cbNode";
            this.cbNode.Size = new System.Drawing.Size(120, 20);
            this.cbNode.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbNode.TabIndex = 8;
            // 
            // lbMemo
            // 
            this.lbMemo.AutoSize = true;
            this.lbMemo.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbMemo.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMemo.ForeColor = System.Drawing.Color.Black;
            this.lbMemo.Location = new System.Drawing.Point(246, 4);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lbMemo.Size = new System.Drawing.Size(77, 18);
            this.lbMemo.TabIndex = 4;
            this.lbMemo.Text = "流转意见：";
            this.lbMemo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txMemo
            // 
            this.txMemo.Dock = System.Windows.Forms.DockStyle.Left;
            this.txMemo.Location = new System.Drawing.Point(323, 4);
            this.txMemo.Name = "txMemo";
            this.txMemo.Size = new System.Drawing.Size(200, 21);
            this.txMemo.TabIndex = 5;
            this.txMemo.Text = "同意";
            // 
            // lbNode
            // 
            this.lbNode.AutoSize = true;
            this.lbNode.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbNode.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbNode.ForeColor = System.Drawing.Color.Black;
            this.lbNode.Location = new System.Drawing.Point(187, 8);
            this.lbNode.Name = "lbNode";
            this.lbNode.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lbNode.Size = new System.Drawing.Size(77, 18);
            this.lbNode.TabIndex = 7;
            this.lbNode.Text = "回退节点：";
            this.lbNode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbBack
            // 
            this.cbBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.cbBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBack.FormattingEnabled = true;
            this.cbBack.Location = new System.Drawing.Point(107, 8);
            this.cbBack.Name = "cbBack";
            this.cbBack.Size = new System.Drawing.Size(90, 20);
            this.cbBack.TabIndex = 6;
            this.cbBack.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbBack.SelectedIndexChanged += new System.EventHandler(this.cbBack_SelectedIndexChanged);
            // 
            // lbBackType
            // 
            this.lbBackType.AutoSize = true;
            this.lbBackType.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbBackType.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbBackType.ForeColor = System.Drawing.Color.Black;
            this.lbBackType.Location = new System.Drawing.Point(30, 8);
            this.lbBackType.Name = "lbBackType";
            this.lbBackType.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.lbBackType.Size = new System.Drawing.Size(77, 18);
            this.lbBackType.TabIndex = 5;
            this.lbBackType.Text = "回退方式：";
            this.lbBackType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btContinue
            // 
            this.btContinue.Dock = System.Windows.Forms.DockStyle.Left;
            this.btContinue.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btContinue.Location = new System.Drawing.Point(156, 4);
            this.btContinue.Name = "btContinue";
            this.btContinue.Size = new System.Drawing.Size(90, 27);
            this.btContinue.TabIndex = 2;
            this.btContinue.Text = "继续填写";
            this.btContinue.UseVisualStyleBackColor = true;
            this.btContinue.Click += new System.EventHandler(this.btContinue_Click);
            // 
            // btBack
            // 
            this.btBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.btBack.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btBack.Location = new System.Drawing.Point(81, 4);
            this.btBack.Name = "btBack";
            this.btBack.Size = new System.Drawing.Size(75, 27);
            this.btBack.TabIndex = 1;
            this.btBack.Text = "回退";
            this.btBack.UseVisualStyleBackColor = true;
            this.btBack.Click += new System.EventHandler(this.btBack_Click);
            this.btBack.Visible = false;
            // 
            // btNext
            // 
            this.btNext.Dock = System.Windows.Forms.DockStyle.Left;
            this.btNext.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btNext.Location = new System.Drawing.Point(8, 4);
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(73, 27);
            this.btNext.TabIndex = 0;
            this.btNext.Text = "提交";
            this.btNext.UseVisualStyleBackColor = true;
            this.btNext.Click += new System.EventHandler(this.btNext_Click);
            this.btNext.Visible = false;
            // 
            // btFetch
            // 
            this.btFetch.Dock = System.Windows.Forms.DockStyle.Left;
            this.btFetch.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btFetch.Location = new System.Drawing.Point(8, 4);
            this.btFetch.Name = "btFetch";
            this.btFetch.Size = new System.Drawing.Size(73, 27);
            this.btFetch.TabIndex = 0;
            this.btFetch.Text = "取回";
            this.btFetch.UseVisualStyleBackColor = true;
            this.btFetch.Click += new System.EventHandler(this.btFetch_Click);
            this.btFetch.Visible = false;
            // 
            // btDone
            // 
            this.btDone.Dock = System.Windows.Forms.DockStyle.Left;
            this.btDone.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btDone.Location = new System.Drawing.Point(8, 4);
            this.btDone.Name = "btDone";
            this.btDone.Size = new System.Drawing.Size(73, 27);
            this.btDone.TabIndex = 0;
            this.btDone.Text = "完成";
            this.btDone.UseVisualStyleBackColor = true;
            this.btDone.Click += new System.EventHandler(this.btDone_Click);
            this.btDone.Visible = false;
            // 
            // btUnsubmit
            // 
            this.btUnsubmit.Dock = System.Windows.Forms.DockStyle.Left;
            this.btUnsubmit.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btUnsubmit.Location = new System.Drawing.Point(8, 4);
            this.btUnsubmit.Name = "btUnsubmit";
            this.btUnsubmit.Size = new System.Drawing.Size(100, 27);
            this.btUnsubmit.TabIndex = 0;
            this.btUnsubmit.Text = "撤销结束";
            this.btUnsubmit.UseVisualStyleBackColor = true;
            this.btUnsubmit.Click += new System.EventHandler(this.btFetch_Click);
            this.btUnsubmit.Visible = false;
            // 
            // btConti
            // 
            this.btConti.Dock = System.Windows.Forms.DockStyle.Left;
            this.btConti.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btConti.Location = new System.Drawing.Point(8, 4);
            this.btConti.Name = "btConti";
            this.btConti.Size = new System.Drawing.Size(100, 27);
            this.btConti.TabIndex = 0;
            this.btConti.Text = "查看单据";
            this.btConti.UseVisualStyleBackColor = true;
            this.btConti.Click += new System.EventHandler(this.btContinue_Click);
            this.btConti.Visible = false;
            // 
            // plBack
            // 
            this.plBack.BackColor = System.Drawing.SystemColors.Control;
            this.plBack.Controls.Add(this.btGoBack);
            this.plBack.Controls.Add(this.cbNode);
            this.plBack.Controls.Add(this.lbNode);
            this.plBack.Controls.Add(this.cbBack);
            this.plBack.Controls.Add(this.lbBackType);
            this.plBack.Dock = System.Windows.Forms.DockStyle.Top;
            this.plBack.Location = new System.Drawing.Point(3, 146);
            this.plBack.Name = "plBack";
            this.plBack.Padding = new System.Windows.Forms.Padding(30, 8, 0, 0);
            this.plBack.Size = new System.Drawing.Size(594, 34);
            this.plBack.TabIndex = 11;
            // 
            // btGoBack
            // 
            this.btGoBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.btGoBack.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGoBack.Location = new System.Drawing.Point(384, 8);
            this.btGoBack.Name = "btGoBack";
            this.btGoBack.Size = new System.Drawing.Size(72, 26);
            this.btGoBack.TabIndex = 9;
            this.btGoBack.Text = "执行回退";
            this.btGoBack.UseVisualStyleBackColor = true;
            this.btGoBack.Click += new System.EventHandler(this.btGoBack_Click);
            // 
            // plAct
            // 
            this.plAct.BackColor = System.Drawing.SystemColors.Control;
            this.plAct.Controls.Add(this.btFetch);
            this.plAct.Controls.Add(this.txMemo);
            this.plAct.Controls.Add(this.lbMemo);
            this.plAct.Controls.Add(this.btContinue);
            this.plAct.Controls.Add(this.btBack);
            this.plAct.Controls.Add(this.btNext);
            this.plAct.Controls.Add(this.btDone);
            this.plAct.Dock = System.Windows.Forms.DockStyle.Top;
            this.plAct.Location = new System.Drawing.Point(3, 111);
            this.plAct.Name = "plAct";
            this.plAct.Padding = new System.Windows.Forms.Padding(8, 4, 8, 4);
            this.plAct.Size = new System.Drawing.Size(594, 35);
            this.plAct.TabIndex = 10;
            // 
            // plUser
            // 
            this.plUser.AutoSize = true;
            this.plUser.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.plUser.BackColor = System.Drawing.SystemColors.Control;
            this.plUser.Dock = System.Windows.Forms.DockStyle.Top;
            this.plUser.Location = new System.Drawing.Point(3, 103);
            this.plUser.Name = "plUser";
            this.plUser.Padding = new System.Windows.Forms.Padding(4);
            this.plUser.Size = new System.Drawing.Size(594, 8);
            this.plUser.TabIndex = 9;
            this.plUser.Visible = false;
            // 
            // plNext
            // 
            this.plNext.BackColor = System.Drawing.Color.White;
            this.plNext.Controls.Add(this.lbNext);
            this.plNext.Dock = System.Windows.Forms.DockStyle.Top;
            this.plNext.Location = new System.Drawing.Point(3, 73);
            this.plNext.Name = "plNext";
            this.plNext.Padding = new System.Windows.Forms.Padding(3);
            this.plNext.Size = new System.Drawing.Size(594, 30);
            this.plNext.TabIndex = 8;
            this.plNext.Visible = false;
            // 
            // lbNext
            // 
            this.lbNext.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbNext.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbNext.ForeColor = System.Drawing.Color.Black;
            this.lbNext.Location = new System.Drawing.Point(3, 3);
            this.lbNext.Name = "lbNext";
            this.lbNext.Size = new System.Drawing.Size(77, 24);
            this.lbNext.TabIndex = 5;
            this.lbNext.Text = "选择下一步：";
            this.lbNext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbCur
            // 
            this.lbCur.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbCur.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbCur.ForeColor = System.Drawing.Color.Black;
            this.lbCur.Location = new System.Drawing.Point(3, 43);
            this.lbCur.Name = "lbCur";
            this.lbCur.Size = new System.Drawing.Size(594, 30);
            this.lbCur.TabIndex = 7;
            this.lbCur.Text = "当前节点";
            this.lbCur.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FlowConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.plBack);
            this.Controls.Add(this.plAct);
            this.Controls.Add(this.plUser);
            this.Controls.Add(this.plNext);
            this.Controls.Add(this.lbCur);
            this.Controls.Add(this.lbMsg);
            this.Controls.Add(this.btUnsubmit);
            this.Controls.Add(this.btConti);
            this.plBack.Visible = false;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FlowConsole";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(600, 250);
            this.plBack.ResumeLayout(false);
            this.plBack.PerformLayout();
            this.plAct.ResumeLayout(false);
            this.plAct.PerformLayout();
            this.plNext.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbMsg;
        private System.Windows.Forms.ComboBox cbNode;
        private System.Windows.Forms.Label lbMemo;
        private System.Windows.Forms.TextBox txMemo;
        private System.Windows.Forms.Label lbNode;
        private System.Windows.Forms.ComboBox cbBack;
        private System.Windows.Forms.Label lbBackType;
        private System.Windows.Forms.Button btContinue;
        private System.Windows.Forms.Button btBack;
        private System.Windows.Forms.Button btNext;
        private System.Windows.Forms.Button btFetch;
        private System.Windows.Forms.Button btDone;
        private System.Windows.Forms.Button btUnsubmit;
        private System.Windows.Forms.Button btConti;
        private PanelX plBack;
        private System.Windows.Forms.Button btGoBack;
        private PanelX plAct;
        private PanelX plUser;
        private PanelX plNext;
        private System.Windows.Forms.Label lbCur;
        private System.Windows.Forms.Label lbNext;
    }
}
