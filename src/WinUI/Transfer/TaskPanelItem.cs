/*
 * A fixed-layout row control for one transfer task, filled from a TaskPanelOperation. It holds an
 * icon, a bold title, a progress bar that stays hidden until shown, and a grey status line.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI.Transfer
{
    /// <summary>
    /// 任务面板中的一行：状态图标、任务名、进度条和状态文字。
    /// 控件名为 "pnl" + 去掉横线的 Guid，TaskPanel 按此名查找。
    /// </summary>
    public class TaskPanelItem : UserControl
    {
        public TaskPanelOperation op;
        public PictureBox pictureBox1;
        public Label lblTitle;
        public ProgressBar progressBar1;
        public Label lblStatus;

        public TaskPanelItem()
        {
            InitializeComponent();
        }

        public TaskPanelItem(TaskPanelOperation op)
            : this()
        {
            this.op = op;
            // Hyphens are removed from the Guid when the control's name is built.
            this.Name = "pnl" + op.Guid.Replace("-", "");
            this.lblTitle.Text = op.Text;
            this.progressBar1.Style = op.ProgressStyle;
            this.lblStatus.Text = "Waiting...";
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new PictureBox();
            this.lblTitle = new Label();
            this.progressBar1 = new ProgressBar();
            this.lblStatus = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new Point(6, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(16, 16);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTitle.AutoEllipsis = true;
            this.lblTitle.Font = new Font("宋体", 9F, FontStyle.Bold);
            this.lblTitle.Location = new Point(28, 8);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(340, 16);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar1.Location = new Point(28, 28);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(340, 14);
            this.progressBar1.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.ForeColor = Color.DimGray;
            this.lblStatus.Location = new Point(28, 46);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(340, 16);
            // 
            // TaskPanelItem
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblStatus);
            this.Font = new Font("宋体", 9F);
            this.Name = "TaskPanelItem";
            this.Size = new Size(372, 70);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
