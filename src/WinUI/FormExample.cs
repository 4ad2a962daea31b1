/*
 * A minimal FormBase form holding one group box that fills it, titled with Const.Search. It does
 * nothing when loaded.
 */
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;
using FlexCell;
using LitJson;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace Normetro.Frame.WinUI
{
    public class FormExample : FormBase
    {
        private GroupBox gbMain;
        public FormExample()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Normetro.Frame.Common.Const.Search;

            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "UserAdmin";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Empty override, so nothing is fetched or shown on load.
        /// </summary>
        public override void OnLoad()
        {

        }
    }

}
