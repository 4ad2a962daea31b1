namespace Normetro.Frame.WinUI {
    partial class YZAPI {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.btnGo = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rtResponse = new System.Windows.Forms.RichTextBox();
            this.cbMain = new System.Windows.Forms.ComboBox();
            this.rtRequest = new System.Windows.Forms.RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnGo
            // 
            this.btnGo.Font = new System.Drawing.Font("宋体", 20F);
            this.btnGo.Location = new System.Drawing.Point(3, 3);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(106, 35);
            this.btnGo.TabIndex = 0;
            this.btnGo.Text = "POST";
            this.btnGo.UseVisualStyleBackColor = true;
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rtResponse);
            this.panel1.Controls.Add(this.cbMain);
            this.panel1.Controls.Add(this.rtRequest);
            this.panel1.Controls.Add(this.btnGo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(799, 626);
            this.panel1.TabIndex = 31;
            // 
            // rtResponse
            // 
            this.rtResponse.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtResponse.BackColor = System.Drawing.SystemColors.Info;
            this.rtResponse.Font = new System.Drawing.Font("宋体", 12F);
            this.rtResponse.Location = new System.Drawing.Point(352, 43);
            this.rtResponse.Name = "rtResponse";
            this.rtResponse.Size = new System.Drawing.Size(435, 580);
            this.rtResponse.TabIndex = 32;
            this.rtResponse.Text = "";
            // 
            // cbMain
            // 
            this.cbMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbMain.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.cbMain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMain.Font = new System.Drawing.Font("宋体", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbMain.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cbMain.FormattingEnabled = true;
            this.cbMain.Location = new System.Drawing.Point(115, 3);
            this.cbMain.Name = "cbMain";
            this.cbMain.Size = new System.Drawing.Size(672, 35);
            this.cbMain.TabIndex = 31;
            this.cbMain.SelectedIndexChanged += new System.EventHandler(this.cbMain_SelectedIndexChanged);
            // 
            // rtRequest
            // 
            this.rtRequest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.rtRequest.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.rtRequest.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rtRequest.Location = new System.Drawing.Point(3, 43);
            this.rtRequest.Name = "rtRequest";
            this.rtRequest.Size = new System.Drawing.Size(343, 580);
            this.rtRequest.TabIndex = 30;
            this.rtRequest.Text = "11";
            // 
            // YZAPI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(799, 626);
            this.Controls.Add(this.panel1);
            this.Name = "Test";
            this.Text = "有赞iPaaS接口测试";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RichTextBox rtRequest;
        private System.Windows.Forms.ComboBox cbMain;
        private System.Windows.Forms.RichTextBox rtResponse;
    }
}
