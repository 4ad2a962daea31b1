/*
 * Builds a form with a fill-docked group box, an all-edge-anchored child panel over it, and a
 * hidden wait control added first, so it sits frontmost.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI
{
	public class FormExample2 : FormBase
	{
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private GroupBox gbMain;

        public FormExample2()
		{
			InitializeComponent();
		} 
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(582, 381);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(566, 354);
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
            this.userWait1.Size = new System.Drawing.Size(576, 375);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // FormExample2
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(588, 387);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "FormExample2";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.ResumeLayout(false);

        }
		
		public override void OnLoad()
		{
		}

    }
}
