namespace Normetro.Frame.WinUI
{
    partial class RfidBox2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            disconnect();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btOK = new System.Windows.Forms.Button();
            this.btCanel = new System.Windows.Forms.Button();
            this.lbSum = new System.Windows.Forms.Label();
            this.lbMsg = new System.Windows.Forms.TextBox();
            this.lbDoc = new System.Windows.Forms.Label();
            this.btOpen = new System.Windows.Forms.Button();
            this.btScan = new System.Windows.Forms.Button();
            this.btListen = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(178, 279);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(120, 60);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "导入单据(&S)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCanel
            // 
            this.btCanel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCanel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCanel.Location = new System.Drawing.Point(324, 279);
            this.btCanel.Name = "btCanel";
            this.btCanel.Size = new System.Drawing.Size(83, 60);
            this.btCanel.TabIndex = 1;
            this.btCanel.Text = "取消(&C)";
            this.btCanel.UseVisualStyleBackColor = true;
            this.btCanel.Click += new System.EventHandler(this.btCanel_Click);
            // 
            // lbSum
            // 
            this.lbSum.AutoSize = true;
            this.lbSum.Font = new System.Drawing.Font("宋体", 120F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbSum.Location = new System.Drawing.Point(205, 86);
            this.lbSum.Name = "lbSum";
            this.lbSum.Size = new System.Drawing.Size(149, 161);
            this.lbSum.TabIndex = 1;
            this.lbSum.Text = "0";
            // 
            // lbMsg
            // 
            this.lbMsg.BackColor = this.BackColor;
            this.lbMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbMsg.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMsg.ForeColor = System.Drawing.Color.Red;
            this.lbMsg.Location = new System.Drawing.Point(64, 342);
            this.lbMsg.Multiline = true;
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.ReadOnly = true;
            this.lbMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.lbMsg.Size = new System.Drawing.Size(463, 99);
            this.lbMsg.TabIndex = 2;
            // 
            // lbDoc
            // 
            this.lbDoc.AutoSize = true;
            this.lbDoc.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbDoc.Location = new System.Drawing.Point(10, 310);
            this.lbDoc.Name = "lbDoc";
            this.lbDoc.Size = new System.Drawing.Size(0, 15);
            this.lbDoc.TabIndex = 3;
            // 
            // btOpen
            // 
            this.btOpen.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOpen.Location = new System.Drawing.Point(502, 296);
            this.btOpen.Name = "btOpen";
            this.btOpen.Size = new System.Drawing.Size(70, 30);
            this.btOpen.TabIndex = 1;
            this.btOpen.Text = "打开(&O)";
            this.btOpen.UseVisualStyleBackColor = true;
            this.btOpen.Click += new System.EventHandler(this.btOpen_Click);
            // 
            // btScan
            // 
            this.btScan.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btScan.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btScan.Location = new System.Drawing.Point(413, 279);
            this.btScan.Name = "btScan";
            this.btScan.Size = new System.Drawing.Size(83, 60);
            this.btScan.TabIndex = 1;
            this.btScan.Text = "重读(&A)";
            this.btScan.UseVisualStyleBackColor = true;
            this.btScan.Click += new System.EventHandler(this.btScan_Click);
            // 
            // btListen
            // 
            this.btListen.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btListen.Location = new System.Drawing.Point(502, 248);
            this.btListen.Name = "btListen";
            this.btListen.Size = new System.Drawing.Size(70, 30);
            this.btListen.TabIndex = 1;
            this.btListen.Text = "监听(&Q)";
            this.btListen.UseVisualStyleBackColor = true;
            this.btListen.Click += new System.EventHandler(this.btListen_Click);
            // 
            // RfidBox2
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCanel;
            this.ClientSize = new System.Drawing.Size(584, 441);
            this.Controls.Add(this.lbMsg);
            this.Controls.Add(this.lbSum);
            this.Controls.Add(this.btScan);
            this.Controls.Add(this.btCanel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.lbDoc);
            this.Controls.Add(this.btListen);
            this.Controls.Add(this.btOpen);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RfidBox2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rfid扫码（新）";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RfidBox2_FormClosing);
            this.Load += new System.EventHandler(this.RRfidBox2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCanel;
        private System.Windows.Forms.Label lbSum;
        private System.Windows.Forms.TextBox lbMsg;
        private System.Windows.Forms.Label lbDoc;
        private System.Windows.Forms.Button btOpen;
    }
}
