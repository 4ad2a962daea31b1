namespace Normetro.Frame.WinUI
{
    partial class IMPTest
    {
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.txErr = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txSql2 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txSql1 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btDest = new System.Windows.Forms.Button();
            this.txDest = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btImp = new System.Windows.Forms.Button();
            this.plImp = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.plOrig = new System.Windows.Forms.Panel();
            this.btOrig = new System.Windows.Forms.Button();
            this.txOrig = new System.Windows.Forms.TextBox();
            this.cbConnType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.txErr);
            this.gbMain.Controls.Add(this.label6);
            this.gbMain.Controls.Add(this.txSql2);
            this.gbMain.Controls.Add(this.label5);
            this.gbMain.Controls.Add(this.txSql1);
            this.gbMain.Controls.Add(this.label4);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8);
            this.gbMain.Size = new System.Drawing.Size(746, 511);
            this.gbMain.TabIndex = 5;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "导入控制台";
            // 
            // txErr
            // 
            this.txErr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txErr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txErr.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txErr.Location = new System.Drawing.Point(8, 464);
            this.txErr.Multiline = true;
            this.txErr.Name = "txErr";
            this.txErr.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txErr.Size = new System.Drawing.Size(730, 39);
            this.txErr.TabIndex = 10;
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(8, 441);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(730, 23);
            this.label6.TabIndex = 9;
            this.label6.Text = "导入异常";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txSql2
            // 
            this.txSql2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSql2.Dock = System.Windows.Forms.DockStyle.Top;
            this.txSql2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txSql2.Location = new System.Drawing.Point(8, 317);
            this.txSql2.Multiline = true;
            this.txSql2.Name = "txSql2";
            this.txSql2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txSql2.Size = new System.Drawing.Size(730, 124);
            this.txSql2.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Top;
            this.label5.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(8, 294);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(730, 23);
            this.label5.TabIndex = 7;
            this.label5.Text = "数据SQL";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txSql1
            // 
            this.txSql1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSql1.Dock = System.Windows.Forms.DockStyle.Top;
            this.txSql1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txSql1.Location = new System.Drawing.Point(8, 250);
            this.txSql1.Multiline = true;
            this.txSql1.Name = "txSql1";
            this.txSql1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txSql1.Size = new System.Drawing.Size(730, 44);
            this.txSql1.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Top;
            this.label4.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(8, 227);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(730, 23);
            this.label4.TabIndex = 5;
            this.label4.Text = "主键SQL";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.btImp);
            this.panel1.Controls.Add(this.plImp);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 22);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(730, 205);
            this.panel1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btDest);
            this.groupBox2.Controls.Add(this.txDest);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Location = new System.Drawing.Point(373, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(335, 137);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "导入数据库";
            // 
            // btDest
            // 
            this.btDest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDest.Location = new System.Drawing.Point(243, 21);
            this.btDest.Name = "btDest";
            this.btDest.Size = new System.Drawing.Size(75, 23);
            this.btDest.TabIndex = 11;
            this.btDest.Text = "测试链接";
            this.btDest.UseVisualStyleBackColor = true;
            this.btDest.Click += new System.EventHandler(this.btDest_Click);
            // 
            // txDest
            // 
            this.txDest.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txDest.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txDest.Location = new System.Drawing.Point(22, 50);
            this.txDest.Name = "txDest";
            this.txDest.Size = new System.Drawing.Size(296, 26);
            this.txDest.TabIndex = 10;
            this.txDest.Text = "127.0.0.1,1521,orcl,eboss,<password>";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label9.Location = new System.Drawing.Point(17, 102);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(301, 14);
            this.label9.TabIndex = 9;
            this.label9.Text = "未安装客户端清空链接，用Http导入，速度较慢";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label8.Location = new System.Drawing.Point(17, 82);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(203, 14);
            this.label8.TabIndex = 9;
            this.label8.Text = "需要安装Oracle客户端，速度快\r\n";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new System.Drawing.Point(20, 27);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(203, 14);
            this.label7.TabIndex = 9;
            this.label7.Text = "链接：IP,端口,实例,账号,密码";
            // 
            // btImp
            // 
            this.btImp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btImp.Location = new System.Drawing.Point(352, 167);
            this.btImp.Name = "btImp";
            this.btImp.Size = new System.Drawing.Size(75, 23);
            this.btImp.TabIndex = 7;
            this.btImp.Text = "开始导入";
            this.btImp.UseVisualStyleBackColor = true;
            this.btImp.Click += new System.EventHandler(this.btImp_Click);
            // 
            // plImp
            // 
            this.plImp.Location = new System.Drawing.Point(24, 165);
            this.plImp.Name = "plImp";
            this.plImp.Size = new System.Drawing.Size(322, 26);
            this.plImp.TabIndex = 6;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.plOrig);
            this.groupBox1.Controls.Add(this.btOrig);
            this.groupBox1.Controls.Add(this.txOrig);
            this.groupBox1.Controls.Add(this.cbConnType);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(21, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(326, 137);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "导出数据库";
            // 
            // plOrig
            // 
            this.plOrig.Location = new System.Drawing.Point(23, 27);
            this.plOrig.Name = "plOrig";
            this.plOrig.Size = new System.Drawing.Size(168, 26);
            this.plOrig.TabIndex = 9;
            // 
            // btOrig
            // 
            this.btOrig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOrig.Location = new System.Drawing.Point(234, 62);
            this.btOrig.Name = "btOrig";
            this.btOrig.Size = new System.Drawing.Size(75, 23);
            this.btOrig.TabIndex = 8;
            this.btOrig.Text = "测试链接";
            this.btOrig.UseVisualStyleBackColor = true;
            this.btOrig.Click += new System.EventHandler(this.btOrig_Click);
            // 
            // txOrig
            // 
            this.txOrig.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txOrig.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txOrig.Location = new System.Drawing.Point(21, 88);
            this.txOrig.Name = "txOrig";
            this.txOrig.Size = new System.Drawing.Size(288, 26);
            this.txOrig.TabIndex = 5;
            this.txOrig.Text = "127.0.0.1,1433,eBoss_DRP,sa,<password>";
            // 
            // cbConnType
            // 
            this.cbConnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbConnType.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbConnType.FormattingEnabled = true;
            this.cbConnType.Items.AddRange(new object[] {
            "SqlServer",
            "Oracle"});
            this.cbConnType.Location = new System.Drawing.Point(197, 27);
            this.cbConnType.Name = "cbConnType";
            this.cbConnType.Size = new System.Drawing.Size(112, 24);
            this.cbConnType.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(19, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(189, 14);
            this.label1.TabIndex = 4;
            this.label1.Text = "链接：IP,端口,库,账号,密码";
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(9, 23);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(734, 485);
            this.plChild.TabIndex = 12;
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
            this.userWait1.Size = new System.Drawing.Size(746, 511);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // IMPTest
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 517);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Name = "IMPTest";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Panel plChild;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cbConnType;
        private System.Windows.Forms.TextBox txOrig;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txSql2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txSql1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btDest;
        private System.Windows.Forms.TextBox txDest;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btImp;
        private System.Windows.Forms.Panel plImp;
        private System.Windows.Forms.Button btOrig;
        private System.Windows.Forms.TextBox txErr;
        private System.Windows.Forms.Panel plOrig;
        private Normetro.Frame.Common.UserWait userWait1;
    }
}
