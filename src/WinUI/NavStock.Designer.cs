namespace Normetro.Frame.WinUI
{
    partial class NavStock
    {
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (gs != null))
            {
                gs.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavStock));
            this.p0274 = new PictureBoxEx();
            this.p274 = new PictureBoxEx();
            this.p0000274 = new PictureBoxEx();
            this.p00000274 = new PictureBoxEx();
            this.p742 = new PictureBoxEx();
            this.p455 = new PictureBoxEx();
            this.p00274 = new PictureBoxEx();
            this.p000274 = new PictureBoxEx();
            this.p819 = new PictureBoxEx();
            this.p352 = new PictureBoxEx();
            this.p438 = new PictureBoxEx();
            this.p147 = new PictureBoxEx();
            this.p00147 = new PictureBoxEx();
            this.p0147 = new PictureBoxEx();
            this.p000147 = new PictureBoxEx();
            this.p0000147 = new PictureBoxEx();
            this.p00000147 = new PictureBoxEx();
            ((System.ComponentModel.ISupportInitialize)(this.p0274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0000274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00000274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p742)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p455)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p000274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p819)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p352)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p438)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p000147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0000147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00000147)).BeginInit();
            this.SuspendLayout();
            // 
            // p0274
            // 
            this.p0274.BIG = false;
            this.p0274.Location = new System.Drawing.Point(154, 85);
            this.p0274.Name = "p0274";
            this.p0274.Size = new System.Drawing.Size(42, 42);
            this.p0274.TabIndex = 4;
            this.p0274.TabStop = false;
            // 
            // p274
            // 
            this.p274.BIG = false;
            this.p274.Location = new System.Drawing.Point(427, 168);
            this.p274.Name = "p274";
            this.p274.Size = new System.Drawing.Size(42, 42);
            this.p274.TabIndex = 4;
            this.p274.TabStop = false;
            // 
            // p0000274
            // 
            this.p0000274.BIG = false;
            this.p0000274.Location = new System.Drawing.Point(560, 85);
            this.p0000274.Name = "p0000274";
            this.p0000274.Size = new System.Drawing.Size(42, 42);
            this.p0000274.TabIndex = 4;
            this.p0000274.TabStop = false;
            // 
            // p00000274
            // 
            this.p00000274.BIG = false;
            this.p00000274.Location = new System.Drawing.Point(700, 85);
            this.p00000274.Name = "p00000274";
            this.p00000274.Size = new System.Drawing.Size(42, 42);
            this.p00000274.TabIndex = 4;
            this.p00000274.TabStop = false;
            // 
            // p742
            // 
            this.p742.BIG = false;
            this.p742.Location = new System.Drawing.Point(560, 287);
            this.p742.Name = "p742";
            this.p742.Size = new System.Drawing.Size(42, 42);
            this.p742.TabIndex = 4;
            this.p742.TabStop = false;
            // 
            // p455
            // 
            this.p455.BIG = false;
            this.p455.Location = new System.Drawing.Point(700, 168);
            this.p455.Name = "p455";
            this.p455.Size = new System.Drawing.Size(42, 42);
            this.p455.TabIndex = 4;
            this.p455.TabStop = false;
            // 
            // p00274
            // 
            this.p00274.BIG = false;
            this.p00274.Location = new System.Drawing.Point(288, 85);
            this.p00274.Name = "p00274";
            this.p00274.Size = new System.Drawing.Size(42, 42);
            this.p00274.TabIndex = 4;
            this.p00274.TabStop = false;
            // 
            // p000274
            // 
            this.p000274.BIG = false;
            this.p000274.Location = new System.Drawing.Point(429, 85);
            this.p000274.Name = "p000274";
            this.p000274.Size = new System.Drawing.Size(42, 42);
            this.p000274.TabIndex = 4;
            this.p000274.TabStop = false;
            // 
            // p819
            // 
            this.p819.BIG = false;
            this.p819.Location = new System.Drawing.Point(425, 287);
            this.p819.Name = "p819";
            this.p819.Size = new System.Drawing.Size(42, 42);
            this.p819.TabIndex = 4;
            this.p819.TabStop = false;
            // 
            // p352
            // 
            this.p352.BIG = false;
            this.p352.Location = new System.Drawing.Point(281, 393);
            this.p352.Name = "p352";
            this.p352.Size = new System.Drawing.Size(42, 42);
            this.p352.TabIndex = 4;
            this.p352.TabStop = false;
            // 
            // p438
            // 
            this.p438.BIG = false;
            this.p438.Location = new System.Drawing.Point(700, 393);
            this.p438.Name = "p438";
            this.p438.Size = new System.Drawing.Size(42, 42);
            this.p438.TabIndex = 4;
            this.p438.TabStop = false;
            // 
            // p147
            // 
            this.p147.BIG = false;
            this.p147.Location = new System.Drawing.Point(429, 392);
            this.p147.Name = "p147";
            this.p147.Size = new System.Drawing.Size(42, 42);
            this.p147.TabIndex = 4;
            this.p147.TabStop = false;
            // 
            // p00147
            // 
            this.p00147.BIG = false;
            this.p00147.Location = new System.Drawing.Point(288, 510);
            this.p00147.Name = "p00147";
            this.p00147.Size = new System.Drawing.Size(42, 42);
            this.p00147.TabIndex = 4;
            this.p00147.TabStop = false;
            // 
            // p0147
            // 
            this.p0147.BIG = false;
            this.p0147.Location = new System.Drawing.Point(154, 510);
            this.p0147.Name = "p0147";
            this.p0147.Size = new System.Drawing.Size(42, 42);
            this.p0147.TabIndex = 4;
            this.p0147.TabStop = false;
            // 
            // p000147
            // 
            this.p000147.BIG = false;
            this.p000147.Location = new System.Drawing.Point(425, 510);
            this.p000147.Name = "p000147";
            this.p000147.Size = new System.Drawing.Size(42, 42);
            this.p000147.TabIndex = 4;
            this.p000147.TabStop = false;
            // 
            // p0000147
            // 
            this.p0000147.BIG = false;
            this.p0000147.Location = new System.Drawing.Point(560, 510);
            this.p0000147.Name = "p0000147";
            this.p0000147.Size = new System.Drawing.Size(42, 42);
            this.p0000147.TabIndex = 4;
            this.p0000147.TabStop = false;
            // 
            // p00000147
            // 
            this.p00000147.BIG = false;
            this.p00000147.Location = new System.Drawing.Point(700, 510);
            this.p00000147.Name = "p00000147";
            this.p00000147.Size = new System.Drawing.Size(42, 42);
            this.p00000147.TabIndex = 4;
            this.p00000147.TabStop = false;
            // 
            // NavStock
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(865, 620);
            this.Controls.Add(this.p00000274);
            this.Controls.Add(this.p352);
            this.Controls.Add(this.p0147);
            this.Controls.Add(this.p00000147);
            this.Controls.Add(this.p0000147);
            this.Controls.Add(this.p000147);
            this.Controls.Add(this.p00147);
            this.Controls.Add(this.p147);
            this.Controls.Add(this.p438);
            this.Controls.Add(this.p819);
            this.Controls.Add(this.p742);
            this.Controls.Add(this.p455);
            this.Controls.Add(this.p0000274);
            this.Controls.Add(this.p274);
            this.Controls.Add(this.p000274);
            this.Controls.Add(this.p00274);
            this.Controls.Add(this.p0274);
            this.Name = "NavStock";
            ((System.ComponentModel.ISupportInitialize)(this.p0274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0000274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00000274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p742)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p455)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p000274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p819)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p352)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p438)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p000147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0000147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p00000147)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private static NavStock frm;
        private PictureBoxEx p0274;
        private PictureBoxEx p274;
        private PictureBoxEx p0000274;
        private PictureBoxEx p00000274;
        private PictureBoxEx p742;
        private PictureBoxEx p455;
        private PictureBoxEx p00274;
        private PictureBoxEx p000274;
        private PictureBoxEx p819;
        private PictureBoxEx p352;
        private PictureBoxEx p438;
        private PictureBoxEx p147;
        private PictureBoxEx p00147;
        private PictureBoxEx p0147;
        private PictureBoxEx p000147;
        private PictureBoxEx p0000147;
        private PictureBoxEx p00000147;


        public static NavStock Instance(System.Data.DataRow dr)
        {
            if (frm == null || frm.IsDisposed)
            {
                frm = new NavStock();
                frm.Text = dr["DispName"].ToString();
                frm.Icon = frm.GetIcon(dr["Icon"].ToString());
            }
            return frm;
        }
    }
}
