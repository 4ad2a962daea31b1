namespace Normetro.Frame.WinUI
{
    partial class AutoSvrTree
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSvrTree));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btRef = new System.Windows.Forms.Button();
            this.btDel = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.tv = new System.Windows.Forms.TreeView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btRef);
            this.panel1.Controls.Add(this.btDel);
            this.panel1.Controls.Add(this.btAdd);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(8);
            this.panel1.Size = new System.Drawing.Size(384, 44);
            this.panel1.TabIndex = 0;
            // 
            // btRef
            // 
            this.btRef.Dock = System.Windows.Forms.DockStyle.Left;
            this.btRef.Location = new System.Drawing.Point(158, 8);
            this.btRef.Name = "btRef";
            this.btRef.Size = new System.Drawing.Size(75, 28);
            this.btRef.TabIndex = 2;
            this.btRef.Text = "刷新";
            this.btRef.UseVisualStyleBackColor = true;
            this.btRef.Click += new System.EventHandler(this.btRef_Click);
            // 
            // btDel
            // 
            this.btDel.Dock = System.Windows.Forms.DockStyle.Left;
            this.btDel.Location = new System.Drawing.Point(83, 8);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(75, 28);
            this.btDel.TabIndex = 1;
            this.btDel.Text = "删除账套";
            this.btDel.UseVisualStyleBackColor = true;
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btAdd
            // 
            this.btAdd.Dock = System.Windows.Forms.DockStyle.Left;
            this.btAdd.Location = new System.Drawing.Point(8, 8);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(75, 28);
            this.btAdd.TabIndex = 0;
            this.btAdd.Text = "添加账套";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // tv
            // 
            this.tv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tv.Location = new System.Drawing.Point(0, 44);
            this.tv.Name = "tv";
            this.tv.Size = new System.Drawing.Size(384, 317);
            this.tv.TabIndex = 1;
            // 
            // AutoSvrTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.tv);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSvrTree";
            this.Text = "服务列表";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoSvrTree_FormClosing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btRef;
        private System.Windows.Forms.Button btDel;
        private System.Windows.Forms.Button btAdd;
        private System.Windows.Forms.TreeView tv;
    }
}
