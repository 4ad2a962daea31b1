/*
 * Provides a console form whose buttons each run one QKHelper operation, such as fetching stores
 * or pushing stock prices. Most pass the chosen time range, and fetching VIPs also passes the
 * comma-separated codes. The helper is built in OnLoad, and after each operation module 770 is
 * opened.
 */
using System;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI
{
    public class QKTest : FormBase
    {        
        /// <summary>
        /// Created in OnLoad, so every button handler relies on OnLoad having run first.
        /// </summary>
        QKHelper qk;

        private Button btGetStore;
        private Button btGetRetail;
        private DateTimePicker dtBeg;
        private Label label1;
        private Label label2;
        private TextBox txCode;
        private GroupBox gbMain;
        private DateTimePicker dtEnd;
        private Label label3;
        private Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private Button btSetVipType;
        private Button btGetVip;
        private Button btSetStock;
        public QKTest()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.btGetStore = new System.Windows.Forms.Button();
            this.btGetRetail = new System.Windows.Forms.Button();
            this.btSetStock = new System.Windows.Forms.Button();
            this.dtBeg = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txCode = new System.Windows.Forms.TextBox();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.dtEnd = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.btSetVipType = new System.Windows.Forms.Button();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.btGetVip = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // btGetStore
            // 
            this.btGetStore.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGetStore.Location = new System.Drawing.Point(65, 185);
            this.btGetStore.Name = "btGetStore";
            this.btGetStore.Size = new System.Drawing.Size(157, 45);
            this.btGetStore.TabIndex = 0;
            this.btGetStore.Text = "获取店铺";
            this.btGetStore.UseVisualStyleBackColor = true;
            this.btGetStore.Click += new System.EventHandler(this.button1_Click);
            // 
            // btGetRetail
            // 
            this.btGetRetail.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGetRetail.Location = new System.Drawing.Point(65, 119);
            this.btGetRetail.Name = "btGetRetail";
            this.btGetRetail.Size = new System.Drawing.Size(157, 45);
            this.btGetRetail.TabIndex = 0;
            this.btGetRetail.Text = "获取时间内订单";
            this.btGetRetail.UseVisualStyleBackColor = true;
            this.btGetRetail.Click += new System.EventHandler(this.button1_Click);
            // 
            // btSetStock
            // 
            this.btSetStock.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetStock.Location = new System.Drawing.Point(259, 119);
            this.btSetStock.Name = "btSetStock";
            this.btSetStock.Size = new System.Drawing.Size(179, 45);
            this.btSetStock.TabIndex = 0;
            this.btSetStock.Text = "上传时间内库存价格";
            this.btSetStock.UseVisualStyleBackColor = true;
            this.btSetStock.Click += new System.EventHandler(this.button1_Click);
            // 
            // dtBeg
            // 
            this.dtBeg.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtBeg.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtBeg.Location = new System.Drawing.Point(146, 43);
            this.dtBeg.Name = "dtBeg";
            this.dtBeg.Size = new System.Drawing.Size(151, 21);
            this.dtBeg.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(43, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "时间范围：";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(24, 81);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 27);
            this.label2.TabIndex = 3;
            this.label2.Text = "编号（逗号分隔）：";
            // 
            // txCode
            // 
            this.txCode.Location = new System.Drawing.Point(146, 78);
            this.txCode.Name = "txCode";
            this.txCode.Size = new System.Drawing.Size(325, 21);
            this.txCode.TabIndex = 4;
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.dtEnd);
            this.gbMain.Controls.Add(this.label3);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.btSetVipType);
            this.gbMain.Controls.Add(this.btSetStock);
            this.gbMain.Controls.Add(this.txCode);
            this.gbMain.Controls.Add(this.dtBeg);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.btGetVip);
            this.gbMain.Controls.Add(this.btGetRetail);
            this.gbMain.Controls.Add(this.btGetStore);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(720, 511);
            this.gbMain.TabIndex = 5;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "洽客接口控制台";
            // 
            // dtEnd
            // 
            this.dtEnd.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtEnd.Location = new System.Drawing.Point(326, 43);
            this.dtEnd.Name = "dtEnd";
            this.dtEnd.Size = new System.Drawing.Size(145, 21);
            this.dtEnd.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(300, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "到";
            // 
            // btSetVipType
            // 
            this.btSetVipType.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetVipType.Location = new System.Drawing.Point(259, 185);
            this.btSetVipType.Name = "btSetVipType";
            this.btSetVipType.Size = new System.Drawing.Size(212, 45);
            this.btSetVipType.TabIndex = 0;
            this.btSetVipType.Text = "上传时间内VIP类型变更";
            this.btSetVipType.UseVisualStyleBackColor = true;
            this.btSetVipType.Click += new System.EventHandler(this.button1_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(9, 23);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(708, 485);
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
            this.userWait1.Size = new System.Drawing.Size(720, 511);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // btGetVip
            // 
            this.btGetVip.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGetVip.Location = new System.Drawing.Point(65, 254);
            this.btGetVip.Name = "btGetVip";
            this.btGetVip.Size = new System.Drawing.Size(157, 45);
            this.btGetVip.TabIndex = 0;
            this.btGetVip.Text = "获取时间内VIP";
            this.btGetVip.UseVisualStyleBackColor = true;
            this.btGetVip.Click += new System.EventHandler(this.button1_Click);
            // 
            // QKTest
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(726, 517);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Name = "QKTest";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.ResumeLayout(false);

        }

        public override void OnLoad()
        {
            qk = new QKHelper(CID,DB);
            // The range end defaults to midnight tomorrow, so records from all of today fall
            // inside it.
            dtEnd.Value = DateTime.Today.AddDays(1);
        }

        /// <summary>
        /// One handler serves all five buttons and picks the QKHelper call by comparing the sender
        /// with each button field.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (sender == btGetStore)
                qk.GetStore();
            else if (sender == btGetRetail)
                qk.GetRetail(dtBeg.Value, dtEnd.Value);
            else if (sender == btSetStock)
                qk.SetStock(dtBeg.Value, dtEnd.Value);
            else if (sender == btSetVipType)
                qk.SetVipType(dtBeg.Value, dtEnd.Value);
            else if (sender == btGetVip)
                qk.GetVip(dtBeg.Value, dtEnd.Value, txCode.Text);
            FormMain.Instance.OpenModule(770);
        }

    }
}
