/*
 * Navigation page that lays out ten picture icons over a background image and keeps a single
 * shared form instance.
 */
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI {
    public class NavPur : FormBase {
        #region 窗体变量声明

        private PictureBoxEx p73;
        private PictureBoxEx p491;
        private PictureBoxEx p147;
        private PictureBoxEx p157;
        private PictureBoxEx p261;
        private PictureBoxEx p402;
        private PictureBoxEx p0402;
        private PictureBoxEx p274;
        private PictureBoxEx p154;
        private PictureBoxEx p662;
        #endregion

        private static NavPur frm;

        /// <summary>
        /// Also disposes gs when disposing managed resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && gs != null) {
                gs.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavPur));
            this.p73 = new PictureBoxEx();
            this.p491 = new PictureBoxEx();
            this.p147 = new PictureBoxEx();
            this.p157 = new PictureBoxEx();
            this.p261 = new PictureBoxEx();
            this.p402 = new PictureBoxEx();
            this.p0402 = new PictureBoxEx();
            this.p274 = new PictureBoxEx();
            this.p154 = new PictureBoxEx();
            this.p662 = new PictureBoxEx();
            ((System.ComponentModel.ISupportInitialize)(this.p73)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p491)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p147)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p157)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p261)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p402)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0402)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p274)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p154)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p662)).BeginInit();
            this.SuspendLayout();
            // 
            // p73
            // 
            this.p73.BIG = false;
            this.p73.Location = new System.Drawing.Point(88, 130);
            this.p73.Name = "p73";
            this.p73.Size = new System.Drawing.Size(42, 42);
            this.p73.TabIndex = 2;
            this.p73.TabStop = false;
            // 
            // p491
            // 
            this.p491.BIG = false;
            this.p491.Location = new System.Drawing.Point(324, 130);
            this.p491.Name = "p491";
            this.p491.Size = new System.Drawing.Size(42, 42);
            this.p491.TabIndex = 2;
            this.p491.TabStop = false;
            // 
            // p147
            // 
            this.p147.BIG = false;
            this.p147.Location = new System.Drawing.Point(433, 130);
            this.p147.Name = "p147";
            this.p147.Size = new System.Drawing.Size(42, 42);
            this.p147.TabIndex = 2;
            this.p147.TabStop = false;
            // 
            // p157
            // 
            this.p157.BIG = true;
            this.p157.Location = new System.Drawing.Point(192, 117);
            this.p157.Name = "p157";
            this.p157.Size = new System.Drawing.Size(70, 70);
            this.p157.TabIndex = 3;
            this.p157.TabStop = false;
            // 
            // p261
            // 
            this.p261.BIG = false;
            this.p261.Location = new System.Drawing.Point(536, 130);
            this.p261.Name = "p261";
            this.p261.Size = new System.Drawing.Size(42, 42);
            this.p261.TabIndex = 2;
            this.p261.TabStop = false;
            // 
            // p402
            // 
            this.p402.BIG = false;
            this.p402.Location = new System.Drawing.Point(627, 130);
            this.p402.Name = "p402";
            this.p402.Size = new System.Drawing.Size(42, 42);
            this.p402.TabIndex = 2;
            this.p402.TabStop = false;
            // 
            // p0402
            // 
            this.p0402.BIG = false;
            this.p0402.Location = new System.Drawing.Point(560, 419);
            this.p0402.Name = "p0402";
            this.p0402.Size = new System.Drawing.Size(42, 42);
            this.p0402.TabIndex = 2;
            this.p0402.TabStop = false;
            // 
            // p274
            // 
            this.p274.BIG = false;
            this.p274.Location = new System.Drawing.Point(343, 419);
            this.p274.Name = "p274";
            this.p274.Size = new System.Drawing.Size(42, 42);
            this.p274.TabIndex = 2;
            this.p274.TabStop = false;
            // 
            // p154
            // 
            this.p154.BIG = false;
            this.p154.Location = new System.Drawing.Point(245, 419);
            this.p154.Name = "p154";
            this.p154.Size = new System.Drawing.Size(42, 42);
            this.p154.TabIndex = 2;
            this.p154.TabStop = false;
            // 
            // p662
            // 
            this.p662.BIG = false;
            this.p662.Location = new System.Drawing.Point(447, 419);
            this.p662.Name = "p662";
            this.p662.Size = new System.Drawing.Size(42, 42);
            this.p662.TabIndex = 2;
            this.p662.TabStop = false;
            // 
            // NavPur
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(766, 580);
            this.Controls.Add(this.p157);
            this.Controls.Add(this.p154);
            this.Controls.Add(this.p274);
            this.Controls.Add(this.p662);
            this.Controls.Add(this.p0402);
            this.Controls.Add(this.p402);
            this.Controls.Add(this.p261);
            this.Controls.Add(this.p147);
            this.Controls.Add(this.p491);
            this.Controls.Add(this.p73);
            this.Name = "NavPur";
            ((System.ComponentModel.ISupportInitialize)(this.p73)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p491)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p147)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p157)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p261)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p402)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p0402)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p274)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p154)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p662)).EndInit();
            this.ResumeLayout(false);

        }
        public NavPur() {
            InitializeComponent();
        }

        /// <summary>
        /// Reuses the stored form unless it is missing or disposed; only a new form takes its title
        /// and icon from the row's DispName and Icon columns.
        /// </summary>
        public static NavPur Instance(System.Data.DataRow dr) {
            if (frm == null || frm.IsDisposed) {
                frm = new NavPur();
                frm.Text = dr["DispName"].ToString();
                frm.Icon = frm.GetIcon(dr["Icon"].ToString());
            }
            return frm;
        }
    }
}
