/*
 * Builds a sales dashboard for one store and register. On load it reads the saved store and
 * register number from the settings and checks the store against the database. If the check fails
 * it opens a store-setup child form. Otherwise it calls the "PosNavi_Get" procedure for the chosen
 * period (today, yesterday, this week or this month) and fills the summary labels, a progress bar
 * and a two-column set of grids. ButtonType is the shared state: 0 builds the dynamic controls
 * once, and 1 to 4 only refresh them, so LoadControl must run before any LoadData or LoadDataGrid
 * on those controls.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FlexCell;
using Column = FlexCell.Column;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosNavi : FormBase
    {
        /// <summary>
        /// Store code read from the "Store" app setting; OnLoad passes it to the store lookup
        /// query.
        /// </summary>
        public string Store;
        /// <summary>
        /// Register number from the "StoreNo" app setting; OnLoad accepts it only when it is
        /// exactly one character long.
        /// </summary>
        public string StoreNo;
        /// <summary>
        /// Database id of the store, or 0 when the lookup failed or returned nothing; it is passed
        /// to every data procedure.
        /// </summary>
        public int StoreId;
        /// <summary>
        /// Period selector sent to the procedures: 0 on first load, where LoadMain also builds the
        /// dynamic controls, then 1 to 4 for the four period buttons in the order bt_Click lists
        /// them.
        /// </summary>
        private int ButtonType = 0;
        /// <summary>
        /// Store-setup form, created on first use and then reused so that its FormClosing handler
        /// is attached only once.
        /// </summary>
        private PosStore store;

      	private Panel plChild;
      	private UserWait userWait1;
        private GroupBox gbMain;
        private TableLayoutPanel plTop;
        private Panel plBtn;
        private Label lbRight;
        private Button btPos;
        private Button btMonth;
        private Button btWeek;
        private Button btYesterday;
        private Button btToday;
        private Label lbLeft;
        private TableLayoutPanel plSum;
        private Panel plLeft;
        private Panel plAmt;
        private TableLayoutPanel plRight;
        private Panel plPerc;
        private ProgressBar pbPerc;
        private Label txPerc;
        private Panel plSplit;
        private Label lbTarget;
        private Label txTarget;
        private Label txAmt;
        private Label lbAmt;
        private TableLayoutPanel plData;
        private Panel plScroll;
        private TableLayoutPanel plMain;

        public PosNavi()
        {
            InitializeComponent();
        }
        
        
        private void InitializeComponent() {
            this.plTop = new System.Windows.Forms.TableLayoutPanel();
            this.plBtn = new System.Windows.Forms.Panel();
            this.btToday = new System.Windows.Forms.Button();
            this.lbLeft = new System.Windows.Forms.Label();
            this.lbRight = new System.Windows.Forms.Label();
            this.btYesterday = new System.Windows.Forms.Button();
            this.btWeek = new System.Windows.Forms.Button();
            this.btMonth = new System.Windows.Forms.Button();
            this.btPos = new System.Windows.Forms.Button();
            this.plSum = new System.Windows.Forms.TableLayoutPanel();
            this.plLeft = new System.Windows.Forms.Panel();
            this.plAmt = new System.Windows.Forms.Panel();
            this.plPerc = new System.Windows.Forms.Panel();
            this.txPerc = new System.Windows.Forms.Label();
            this.pbPerc = new System.Windows.Forms.ProgressBar();
            this.plSplit = new System.Windows.Forms.Panel();
            this.plRight = new System.Windows.Forms.TableLayoutPanel();
            this.lbAmt = new System.Windows.Forms.Label();
            this.txAmt = new System.Windows.Forms.Label();
            this.txTarget = new System.Windows.Forms.Label();
            this.lbTarget = new System.Windows.Forms.Label();
            this.plData = new System.Windows.Forms.TableLayoutPanel();
            this.plScroll = new System.Windows.Forms.Panel();
            this.plMain = new System.Windows.Forms.TableLayoutPanel();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.plTop.SuspendLayout();
            this.plBtn.SuspendLayout();
            this.plSum.SuspendLayout();
            this.plLeft.SuspendLayout();
            this.plAmt.SuspendLayout();
            this.plPerc.SuspendLayout();
            this.plScroll.SuspendLayout();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            
            this.plTop.BackColor = Const.SKIN;
            this.plTop.ColumnCount = 3;
            this.plTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.plTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plTop.Controls.Add(this.lbRight, 2, 0);
            this.plTop.Controls.Add(this.plBtn, 1, 0);
            this.plTop.Controls.Add(this.lbLeft, 0, 0);
            this.plTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.plTop.Location = new System.Drawing.Point(0, 0);
            this.plTop.Name = "plTop";
            this.plTop.RowCount = 1;
            this.plTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.plTop.Size = new System.Drawing.Size(1027, 56);
            this.plTop.TabIndex = 0;
            
            this.plBtn.Controls.Add(this.btPos);
            this.plBtn.Controls.Add(this.btMonth);
            this.plBtn.Controls.Add(this.btWeek);
            this.plBtn.Controls.Add(this.btYesterday);
            this.plBtn.Controls.Add(this.btToday);
            this.plBtn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plBtn.Location = new System.Drawing.Point(346, 3);
            this.plBtn.Name = "plBtn";
            this.plBtn.Size = new System.Drawing.Size(335, 50);
            this.plBtn.TabIndex = 1;
            this.plBtn.Text = "button2";
            
            this.btToday.BackColor = System.Drawing.Color.Transparent;
            this.btToday.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btToday.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btToday.ForeColor = System.Drawing.Color.White;
            this.btToday.Location = new System.Drawing.Point(3, 9);
            this.btToday.Name = "btToday";
            this.btToday.Size = new System.Drawing.Size(57, 33);
            this.btToday.TabIndex = 1;
            this.btToday.Text = "今日";
            this.btToday.UseVisualStyleBackColor = false;
            this.btToday.Click += new System.EventHandler(this.bt_Click);
            
            this.lbLeft.AutoSize = true;
            this.lbLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbLeft.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbLeft.ForeColor = System.Drawing.Color.White;
            this.lbLeft.Location = new System.Drawing.Point(3, 0);
            this.lbLeft.Name = "lbLeft";
            this.lbLeft.Size = new System.Drawing.Size(54, 56);
            this.lbLeft.TabIndex = 2;
            this.lbLeft.Text = "店铺";
            this.lbLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.lbRight.AutoSize = true;
            this.lbRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.lbRight.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbRight.ForeColor = System.Drawing.Color.White;
            this.lbRight.Location = new System.Drawing.Point(970, 0);
            this.lbRight.Name = "lbRight";
            this.lbRight.Size = new System.Drawing.Size(54, 56);
            this.lbRight.TabIndex = 3;
            this.lbRight.Text = "员工";
            this.lbRight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.btYesterday.BackColor = System.Drawing.Color.Transparent;
            this.btYesterday.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btYesterday.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btYesterday.ForeColor = System.Drawing.Color.White;
            this.btYesterday.Location = new System.Drawing.Point(66, 9);
            this.btYesterday.Name = "btYesterday";
            this.btYesterday.Size = new System.Drawing.Size(57, 33);
            this.btYesterday.TabIndex = 1;
            this.btYesterday.Text = "昨日";
            this.btYesterday.UseVisualStyleBackColor = false;
            this.btYesterday.Click += new System.EventHandler(this.bt_Click);
            
            this.btWeek.BackColor = System.Drawing.Color.Transparent;
            this.btWeek.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btWeek.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btWeek.ForeColor = System.Drawing.Color.White;
            this.btWeek.Location = new System.Drawing.Point(129, 9);
            this.btWeek.Name = "btWeek";
            this.btWeek.Size = new System.Drawing.Size(57, 33);
            this.btWeek.TabIndex = 1;
            this.btWeek.Text = "本周";
            this.btWeek.UseVisualStyleBackColor = false;
            this.btWeek.Click += new System.EventHandler(this.bt_Click);

            this.btMonth.BackColor = System.Drawing.Color.Transparent;
            this.btMonth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btMonth.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btMonth.ForeColor = System.Drawing.Color.White;
            this.btMonth.Location = new System.Drawing.Point(192, 9);
            this.btMonth.Name = "btMonth";
            this.btMonth.Size = new System.Drawing.Size(57, 33);
            this.btMonth.TabIndex = 1;
            this.btMonth.Text = "本月";
            this.btMonth.UseVisualStyleBackColor = false;
            this.btMonth.Click += new System.EventHandler(this.bt_Click);
            
            this.btPos.BackColor = System.Drawing.Color.Transparent;
            this.btPos.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPos.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btPos.ForeColor = System.Drawing.Color.White;
            this.btPos.Location = new System.Drawing.Point(255, 9);
            this.btPos.Name = "btPos";
            this.btPos.Size = new System.Drawing.Size(74, 33);
            this.btPos.TabIndex = 1;
            this.btPos.Text = "收银台";
            this.btPos.UseVisualStyleBackColor = false;
            this.btPos.Click += new System.EventHandler(this.btPos_Click);
            
            this.plSum.ColumnCount = 3;
            this.plSum.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plSum.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.plSum.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plSum.Controls.Add(this.plRight, 2, 0);
            this.plSum.Controls.Add(this.plLeft, 0, 0);
            this.plSum.Controls.Add(this.plSplit, 1, 0);
            this.plSum.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSum.Location = new System.Drawing.Point(0, 56);
            this.plSum.Name = "plSum";
            this.plSum.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.plSum.RowCount = 1;
            this.plSum.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.plSum.Size = new System.Drawing.Size(1042, 107);
            this.plSum.TabIndex = 1;
            
            this.plLeft.Controls.Add(this.plData);
            this.plLeft.Controls.Add(this.plPerc);
            this.plLeft.Controls.Add(this.plAmt);
            this.plLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plLeft.Location = new System.Drawing.Point(23, 3);
            this.plLeft.Name = "plLeft";
            this.plLeft.Size = new System.Drawing.Size(460, 101);
            this.plLeft.TabIndex = 0;
            
            this.plAmt.Controls.Add(this.lbTarget);
            this.plAmt.Controls.Add(this.txTarget);
            this.plAmt.Controls.Add(this.txAmt);
            this.plAmt.Controls.Add(this.lbAmt);
            this.plAmt.Dock = System.Windows.Forms.DockStyle.Top;
            this.plAmt.Location = new System.Drawing.Point(0, 0);
            this.plAmt.Name = "plAmt";
            this.plAmt.Padding = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.plAmt.Size = new System.Drawing.Size(460, 44);
            this.plAmt.TabIndex = 0;
            
            this.plPerc.Controls.Add(this.pbPerc);
            this.plPerc.Controls.Add(this.txPerc);
            this.plPerc.Dock = System.Windows.Forms.DockStyle.Top;
            this.plPerc.Location = new System.Drawing.Point(0, 44);
            this.plPerc.Name = "plPerc";
            this.plPerc.Size = new System.Drawing.Size(460, 14);
            this.plPerc.TabIndex = 1;
            
            this.txPerc.AutoSize = true;
            this.txPerc.Dock = System.Windows.Forms.DockStyle.Right;
            this.txPerc.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txPerc.Location = new System.Drawing.Point(425, 0);
            this.txPerc.Name = "txPerc";
            this.txPerc.Size = new System.Drawing.Size(35, 14);
            this.txPerc.TabIndex = 4;
            this.txPerc.Text = "100%";
            this.txPerc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            
            this.pbPerc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbPerc.Location = new System.Drawing.Point(0, 0);
            this.pbPerc.Name = "pbPerc";
            this.pbPerc.Size = new System.Drawing.Size(425, 14);
            this.pbPerc.Value = 10;
            this.pbPerc.TabIndex = 5;
            
            this.plSplit.Location = new System.Drawing.Point(489, 3);
            this.plSplit.Name = "plSplit";
            this.plSplit.Size = new System.Drawing.Size(64, 100);
            this.plSplit.TabIndex = 1;
            
            this.plRight.ColumnCount = 1;
            this.plRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.plRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.plRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.plRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plRight.Location = new System.Drawing.Point(559, 3);
            this.plRight.Name = "plRight";
            this.plRight.RowCount = 2;
            this.plRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plRight.Size = new System.Drawing.Size(460, 101);
            this.plRight.TabIndex = 3;
            
            this.lbAmt.AutoSize = true;
            this.lbAmt.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbAmt.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbAmt.Location = new System.Drawing.Point(0, 15);
            this.lbAmt.Name = "lbAmt";
            this.lbAmt.Size = new System.Drawing.Size(40, 16);
            this.lbAmt.TabIndex = 4;
            this.lbAmt.Text = "业绩";
            this.lbAmt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.txAmt.AutoSize = true;
            this.txAmt.Dock = System.Windows.Forms.DockStyle.Left;
            this.txAmt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txAmt.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txAmt.Location = new System.Drawing.Point(40, 15);
            this.txAmt.Name = "txAmt";
            this.txAmt.Size = new System.Drawing.Size(41, 20);
            this.txAmt.TabIndex = 5;
            this.txAmt.Text = "￥0";
            this.txAmt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.txTarget.AutoSize = true;
            this.txTarget.Dock = System.Windows.Forms.DockStyle.Right;
            this.txTarget.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txTarget.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.txTarget.Location = new System.Drawing.Point(419, 15);
            this.txTarget.Name = "txTarget";
            this.txTarget.Size = new System.Drawing.Size(41, 20);
            this.txTarget.TabIndex = 6;
            this.txTarget.Text = "￥0";
            this.txTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.lbTarget.AutoSize = true;
            this.lbTarget.Dock = System.Windows.Forms.DockStyle.Right;
            this.lbTarget.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbTarget.Location = new System.Drawing.Point(379, 15);
            this.lbTarget.Name = "lbTarget";
            this.lbTarget.Size = new System.Drawing.Size(40, 16);
            this.lbTarget.TabIndex = 7;
            this.lbTarget.Text = "指标";
            this.lbTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.plData.ColumnCount = 1;
            this.plData.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.plData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plData.Location = new System.Drawing.Point(0, 58);
            this.plData.Name = "plData";
            this.plData.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.plData.RowCount = 1;
            this.plData.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.plData.Size = new System.Drawing.Size(460, 43);
            this.plData.TabIndex = 4;
            
            this.plScroll.AutoScroll = true;
            this.plScroll.Controls.Add(this.plMain);
            this.plScroll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plScroll.Location = new System.Drawing.Point(0, 163);
            this.plScroll.Name = "plScroll";
            this.plScroll.Size = new System.Drawing.Size(1042, 378);
            this.plScroll.TabIndex = 2;
            
            this.plMain.AutoSize = true;
            this.plMain.ColumnCount = 2;
            this.plMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.plMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.plMain.RowCount = 2;
            this.plMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.plMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.plMain.Size = new System.Drawing.Size(1042, 230);
            this.plMain.TabIndex = 3;
            
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(582, 381);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            
            this.gbMain.Controls.Add(this.plScroll);
            this.gbMain.Controls.Add(this.plSum);
            this.gbMain.Controls.Add(this.plTop);
            this.plTop.ResumeLayout(false);
            this.plTop.PerformLayout();
            
            this.plChild.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(566, 354);
            this.plChild.TabIndex = 11;
            
            this.userWait1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(576, 375);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(588, 387);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "FormExample2";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.plTop.ResumeLayout(false);
            this.plTop.PerformLayout();
            this.plBtn.ResumeLayout(false);
            this.plSum.ResumeLayout(false);
            this.plLeft.ResumeLayout(false);
            this.plAmt.ResumeLayout(false);
            this.plAmt.PerformLayout();
            this.plPerc.ResumeLayout(false);
            this.plPerc.PerformLayout();
            this.plScroll.ResumeLayout(false);
            this.plScroll.PerformLayout();
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Validates the settings and resolves StoreId before anything is loaded, because every
        /// procedure call depends on StoreId and StoreNo.
        /// </summary>
        public override void OnLoad()
        {
            Store = GetAppSet("Store");
            StoreNo = GetAppSet("StoreNo");
            if (string.IsNullOrEmpty(Store) || string.IsNullOrEmpty(StoreNo) || StoreNo.Length != 1)
            {
                ShowMessage("首次使用时先设置店铺和POS机号");
                btStore_Click();
            }
            else
            {
                try
                {
                    // Takes the first returned row: column 0 is the id and column 1 is the store
                    // name shown on the left. An empty result or a failed query ends in the catch
                    // below.
                    DataRow rw = DB.ExecuteDataRowStr("select a.id,a.storename from defstore a, TABLE(GETSTORE(:p1,8)) b where a.ispos=1 and a.cid=:p2 and a.store=:p3 and a.id=b.id", UserId, CID, Store);
                    StoreId = Func.ConvertInt(rw[0]);
                    lbLeft.Text = rw[1].ToString();
                    lbRight.Text = User.UserName + " 工号：" + User.UserCode;
                }
                catch
                {
                    // Any failure in the lookup is treated as "store not found" and handled by the
                    // StoreId check that follows.
                    StoreId = 0;
                }
                if (StoreId == 0)
                {
                    ShowMessage("店铺编号 " + Store + " 未找到，请重设！");
                    // The store setting is cleared so that the next start asks for setup again
                    // instead of retrying the same code.
                    SetAppSet("Store", "");
                    btStore_Click();
                }
                else
                {
                    // LoadMain runs while ButtonType is still 0, so it builds the controls and
                    // loads every grid. Only after that does the form switch to the today period
                    // (1), marked by leaving the today button transparent.
                    LoadMain();
                    btYesterday.BackColor = btWeek.BackColor = btMonth.BackColor = Const.CONTROL;
                    ButtonType = 1;
                }
            }
        }

      	 /// <summary>
      	 /// Opens the store-setup form as a child of this form, creating it and hooking its closing
      	 /// event only on the first call.
      	 /// </summary>
      	 protected void btStore_Click()
     	{
	       if (store == null) 
	       {
	           store = new PosStore();
	           store.FormClosing += new FormClosingEventHandler(PosStore_FormClosing);
	       }
	       OpenChild(store);
    	}
    

       private void PosStore_FormClosing(object sender, FormClosingEventArgs e)
       {
           // Closing the setup form with OK also closes this form.
           if (store.DialogResult == DialogResult.OK) this.Close();
       }
         
        
        /// <summary>
        /// Highlights the clicked period button and greys the others. ButtonType becomes the
        /// clicked button's 1-based position, because i is incremented before the comparison: the
        /// yesterday button gives 2.
        /// </summary>
        private void bt_Click(object sender, EventArgs e)
        {
            try
            {
                int i = 0;
                foreach (Button bt in new Button[]{btToday,btYesterday,btWeek,btMonth})
                {
                    bt.BackColor = bt.Equals(sender) ? Color.Transparent : Const.CONTROL;
                    i++;
                    if (bt.Equals(sender)) ButtonType = i;
                }
                LoadMain();
            }
            catch (Exception err){
            	ShowWarning(err);
            }
        }
        
        
        /// <summary>
        /// One procedure call supplies all four tables. Tables 0 to 3 feed the header, the plData
        /// items, the plRight counters and the grid definitions, in that order.
        /// </summary>
        private void LoadMain()
        {
            DataSet ds = DB.ExecuteDataSetMT("PosNavi_Get", 4, StoreId, StoreNo, UserId, ButtonType);
            // The dynamic controls are built only while ButtonType is 0. Later calls reuse them
            // and find them by name or by position.
            if (ButtonType == 0) LoadControl(ds);
            LoadData(ds);
        }

        /// <summary>
        /// Creates the controls whose number depends on the data, using the same table order that
        /// LoadData later reads back.
        /// </summary>
        private void LoadControl(DataSet ds)
        {
            DataTable tb = ds.Tables[0];
            DataRow rw = tb.Rows[0];
            lbLeft.Text += rw[0].ToString() + rw[1];

            tb = ds.Tables[1]; 
            int count = tb.Rows.Count;
            // Each item gets an equal share of the width. For example, 4 rows give 25% per column.
            plData.ColumnCount = count;
            plData.ColumnStyles.Clear();
            for (int i = 0; i < count; i++)
            {
                plData.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / count));
                plData.Controls.Add(GetData(tb.Rows[i][0].ToString()));
            }

            tb = ds.Tables[2]; 
            count = tb.Rows.Count;
            plRight.ColumnCount = count;
            plRight.ColumnStyles.Clear();
            for (int i = 0; i < count; i++)
            {
                plRight.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / count));
                // The A and B names let LoadData find the upper and lower labels of column i by
                // name.
                plRight.Controls.Add(GetQty1("A" + i), i, 0);
                plRight.Controls.Add(GetQty2("B" + i), i, 1);
            }

            tb = ds.Tables[3];
            count = tb.Rows.Count;
            if (count > 0)
            {
                // Grids are laid out two per row. For example, 5 definitions give 3 pairs:
                // (5-1)/2+1 = 3.
                plMain.RowCount = (count - 1) / 2 + 1;
                plMain.RowStyles.Clear();
                for (int i = 0; i < plMain.RowCount;i++ )
                {
                    // Each pair uses two layout rows: a 36-pixel title bar and a grid row that is
                    // 300 pixels when Func.IsPad is set and 230 otherwise.
                    plMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
                    plMain.RowStyles.Add(new RowStyle(SizeType.Absolute, Func.IsPad ? 300 : 230));
                }

                Builder bd = new Builder();
                for (int i = 0; i < count; i++)
                {
                    rw = tb.Rows[i];
                    // Item i goes to column i%2 of pair i/2. For example, item 4 lands in column 0
                    // with its title at row 4 and its grid at row 5.
                    int row = i / 2, col = i % 2;

                    // 画标题
                    Panel tool = new Panel();
                    tool.Name = "Tool" + i;
                    tool.Dock = DockStyle.Fill;
                    // The wider inner margin on the side facing the other column leaves a gap
                    // between the two columns.
                    tool.Margin = col == 0 ? new Padding(3, 10, 20, 0) : new Padding(20, 10, 3, 0);
                    plMain.Controls.Add(tool, col, row * 2);

                    PictureBox pb = new PictureBox();
                    pb.Dock = DockStyle.Left;
                    pb.Image = GetImage(rw["ico"]);
                    pb.AutoSize = true;
                    pb.Padding = new Padding(0, 5, 0, 0);

                    Label lb = new Label();
                    lb.Padding = new Padding(3, 5, 0, 0);
                    lb.Text = rw["name"].ToString();
                    lb.AutoSize = true;
                    lb.Dock = DockStyle.Left;
                    lb.Font = new Font("宋体", 11.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);

                    Button bt = new Button();
                    bt.BackColor = Const.SKIN;
                    bt.FlatStyle = FlatStyle.Flat;
                    bt.ForeColor = Color.White;
                    bt.AutoSize = true;
                    bt.Width = 10;
                    bt.Text = "刷新";
                    // The button name carries the grid index, which btRefresh_Click parses back
                    // into a number.
                    bt.Name = "Refresh" + i;
                    bt.Dock = DockStyle.Left;
                    bt.Click += new EventHandler(btRefresh_Click);

                    // All three are docked left. The last control added is docked first, so the
                    // picture sits at the far left, then the caption, then the refresh button.
                    tool.Controls.Add(bt);
                    tool.Controls.Add(lb);
                    tool.Controls.Add(pb);

                    // 画表格
                    Grid grid = new Grid();
                    bd.CreateGrid(false, grid);
                    grid.AllowUserSort = Func.ConvertFlg(rw["issort"]);
                    // The grid's Tag holds the procedure name that LoadDataGrid later runs for
                    // this grid.
                    grid.Tag = rw["proc"];
                    grid.Name = "Grid" + i;
                    grid.Locked = true;
                    grid.SelectionMode = SelectionModeEnum.ByRow;
                    grid.Dock = DockStyle.Fill;
                    grid.Margin = col == 0 ? new Padding(3, 0, 20, 3) : new Padding(20, 0, 3, 3);
                    plMain.Controls.Add(grid, col, row * 2 + 1);
                }
            }
        }

        /// <summary>
        /// Writes the values in place, relying on the controls that LoadControl built from the same
        /// table layout.
        /// </summary>
        private void LoadData(DataSet ds)
        {
            // Table 0 rows 1 and 2 hold caption/value pairs for the amount and the target. Column
            // 1 of row 3 holds the completion percentage.
            DataTable tb = ds.Tables[0]; DataRow rw = tb.Rows[1];

            lbAmt.Text = rw[0].ToString(); txAmt.Text = rw[1].ToString();
            rw = tb.Rows[2]; lbTarget.Text = rw[0].ToString(); txTarget.Text = rw[1].ToString();
            decimal amt = Func.ConvertMoney(tb.Rows[3][1].ToString());
            // The text shows the full figure and only the bar is capped. For example, 135 shows
            // "135%" with a full bar.
            txPerc.Text = amt + "%"; if (amt > 100) amt = 100; pbPerc.Value = (int)amt;

            tb = ds.Tables[1]; int count = tb.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                // The Controls[0] of each item panel is the value label, because GetData adds it
                // before the title.
                Panel pl = (Panel)plData.Controls[i];
                ((Label)pl.Controls[0]).Text = tb.Rows[i][1].ToString();
            }

            tb = ds.Tables[2]; count = tb.Rows.Count; 
            for (int i = 0; i < count; i++)
            {
                Label lb = (Label)plRight.Controls["A" + i];
                lb.Text = tb.Rows[i][0].ToString();
                lb = (Label)plRight.Controls["B" + i];
                lb.Text = tb.Rows[i][1].ToString();
            }

            for (int i = 0; i < ds.Tables[3].Rows.Count; i++)
            {
                // The first load fills every grid. After that, only definitions whose isswitch
                // flag is set are reloaded when the period changes.
                if (ButtonType == 0 || Func.ConvertFlg(ds.Tables[3].Rows[i]["isswitch"])) LoadDataGrid(i);
            }
        }

        /// <summary>
        /// Fills the grid with this index from its Tag procedure. Table 0 of the result describes
        /// the columns and table 2 holds the rows. Any exception turns the grid into a two-cell
        /// message display.
        /// </summary>
        private void LoadDataGrid(int index)
        {
            Grid g = (Grid)plMain.Controls["Grid" + index];
            try
            {
                string proc = g.Tag.ToString();
                if (!Func.HasProc(proc)) return;

                // A grid that currently has exactly two columns gets 0 instead of the period
                // value.
                int type = g.Cols == 2 ? 0 : ButtonType;
                g.ExtendLastCol = false;
                DataSet ds = DB.ExecuteTransMT(proc, 3, StoreId, StoreNo, UserId, type);

                // 画列头
                DataTable tb = ds.Tables[0];
                if (tb.Rows.Count > 0)
                {
                    g.AutoRedraw = false;
                    g.Rows = 1; g.Cols = tb.Rows.Count + 1;
                    for (int i = 1; i <= tb.Rows.Count; i++)
                    {
                        DataRow rw = tb.Rows[i - 1];
                        Column col = g.Column(i);
                        g.Cell(0, i).Text = rw[0].ToString();
                        // The configured width is scaled by 1.1. For example, 80 becomes 88.
                        col.Width = (short)(Func.ConvertInt(Func.ConvertInt(rw[1].ToString()) * 1.1, 100));
                        switch (Func.ConvertInt(rw[2]))
                        {
                            case 0: col.Alignment = AlignmentEnum.CenterGeneral; break;
                            // Alignment code 0 centres the column. Code 1 right-aligns it as a
                            // numeric column using the format string in column 3; other codes keep
                            // the default.
                            case 1: col.Alignment = AlignmentEnum.RightGeneral; col.Mask = MaskEnum.Numeric; col.FormatString = rw[3].ToString(); break;
                        }
                    }
                    g.AutoRedraw = true;
                }

                // 画数据
                tb = ds.Tables[2];
                if (tb.Rows.Count > 0)
                {
                    g.AutoRedraw = false;
                    // A TableID column enables opening a record on double-click. A first column
                    // named TOTAL enables collapsible total rows.
                    bool hasId = tb.Columns.Contains("TableID"), hasTotal = tb.Columns[0].ColumnName.Equals("TOTAL");

                    if (hasId)
                    {
                        // The handler is removed before it is added so that reloading the grid
                        // never attaches it twice.
                        g.DoubleClick -= g_DoubleClick;
                        g.DoubleClick += g_DoubleClick;
                    }
                    if (hasTotal)
                    {
                        g.Column(0).Visible = true;
                        g.Column(0).Width = 18;
                        g.DoubleClick -= g_total_DoubleClick;
                        g.DoubleClick += g_total_DoubleClick;
                    }

                    g.Rows = tb.Rows.Count + 1;
                    for (int i = 0; i < tb.Rows.Count; i++)
                    {
                        int k = i + 1;
                        for (int j = 1; j < g.Cols; j++)
                        {
                            // Data column j-1 goes to grid column j, because grid column 0 is
                            // reserved for the expand marker.
                            g.Cell(k, j).Text = tb.Rows[i][j - 1].ToString();
                        }

                        if (hasTotal)
                        {
                            if (Func.ConvertFlg(tb.Rows[i]["TOTAL"]))
                            {
                                g.Cell(k, 0).Text = "+";
                                g.Range(k, 2, k, g.Cols - 1).FontBold = true;
                            }
                            else
                            {
                                for (int j = 2; j < g.Cols; j++)
                                {
                                    // A detail row blanks its leading values from column 2 onward
                                    // while they repeat the row above or the row above is empty.
                                    // For example, a row ("A","X") after ("A","W") keeps only "X".
                                    if (g.Cell(k, j).Text.Equals(g.Cell(k - 1, j).Text) || Func.IsNull(g.Cell(k - 1, j).Text)) g.Cell(k, j).Text = "";
                                    else break;
                                }
                                // Detail rows start hidden and are shown by g_total_DoubleClick on
                                // the total row above them.
                                g.Row(k).Visible = false;
                            }
                        }

                        if (hasId) g.Cell(k, 1).Tag = tb.Rows[i]["TableID"].ToString();
                    }
                    g.AutoRedraw = true;
                }
                else
                    g.Rows = 1;

                g.Refresh();
            }
            catch (Exception err)
            {
                g.Rows = g.Cols = 2; g.ExtendLastCol = true;
                g.Cell(1, 1).WrapText = true;
                g.Cell(0, 1).Text = "异常信息";
                g.Cell(1, 1).Text = err.Message;
                g.Row(1).Height = (short)(g.Height - 30);
            }
        }

        /// <summary>
        /// Opens the record on the active row. The table id comes from the Tag of column 1 and the
        /// record id from that cell's text.
        /// </summary>
        private void g_DoubleClick(object Sender, EventArgs e)
        {
            Grid g = (Grid)Sender;
            int table_id = Func.ConvertInt(g.Cell(g.ActiveCell.Row, 1).Tag);
            int rec_id = Func.ConvertInt(g.Cell(g.ActiveCell.Row, 1).Text);
            OpenEdit(table_id, rec_id);
        }

        /// <summary>
        /// Toggles the marker between "+" and "-" and shows or hides the rows below. It stops at
        /// the first row whose column 1, the TOTAL value, is not "0", which is the next total row.
        /// </summary>
        private void g_total_DoubleClick(object Sender, EventArgs e)
        {
            Grid g = (Grid)Sender;
            int row = g.ActiveCell.Row;
            if (Func.IsNull(g.Cell(row, 0).Text)) return;

            bool flg = g.Cell(row, 0).Text.Equals("+");
            g.Cell(row, 0).Text = flg ? "-" : "+";
            for (int i = row + 1; i < g.Rows; i++)
            {
                if (g.Cell(i, 1).Text.Equals("0")) g.Row(i).Visible = flg;
                else break;
            }
        }
        
        
        private void btRefresh_Click(object sender, EventArgs e)
        {
            // Recovers the grid index from a name such as "Refresh3".
            int index = Func.ConvertInt(((Button)sender).Name.Replace("Refresh", ""));
            LoadDataGrid(index);
        }

        /// <summary>
        /// Builds one plData item: a title label and a value label docked left. The value label is
        /// added first and is therefore Controls[0].
        /// </summary>
        private Panel GetData(string title)
        {
            Label lbTitle = new Label();
            Label lbData = new Label();
            Panel pl = new Panel();
            pl.Controls.Add(lbData);
            pl.Controls.Add(lbTitle);
            pl.Dock = DockStyle.Fill;
            pl.Padding = new Padding(0, 8, 0, 0);

            lbTitle.Text = title;
            lbTitle.AutoSize = true;
            lbTitle.Dock = DockStyle.Left;
            lbTitle.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            lbTitle.TextAlign = ContentAlignment.MiddleLeft;

            lbData.AutoSize = true;
            lbData.Dock = DockStyle.Left;
            lbData.Font = new Font("宋体", 10.5F, FontStyle.Bold, GraphicsUnit.Point, (byte)134);
            lbData.ForeColor = Color.FromArgb(255, 128, 0);
            lbData.TextAlign = ContentAlignment.MiddleLeft;

            return pl;
        }

        /// <summary>
        /// Upper label of a plRight column, aligned to the bottom so it sits against the label
        /// below.
        /// </summary>
        private Label GetQty1(string name)
        {
            Label rt = new Label();
            rt.Name = name;
            rt.Dock = DockStyle.Fill;
            rt.Font = new Font("宋体", 15.75F, FontStyle.Bold, GraphicsUnit.Point, (byte)134);
            rt.TextAlign = ContentAlignment.BottomCenter;
            return rt;
        }

        private Label GetQty2(string name)
        {
            Label rt = new Label();
            rt.Name = name;
            rt.Dock = DockStyle.Fill;
            rt.Font = new Font("宋体", 15.75F, FontStyle.Bold, GraphicsUnit.Point, (byte)134);
            rt.ForeColor = Color.FromArgb(255, 128, 0);
            rt.TextAlign = ContentAlignment.MiddleCenter;
            return rt;
        }
        
        
        /// <summary>
        /// Creates the shared PosMain instance if it is missing. The module id opened depends on
        /// whether that instance's runtime type is exactly PosMain.
        /// </summary>
        private void btPos_Click(object sender, EventArgs e)
        {
            if (PosMain.Instance == null) PosMain.Instance = new PosMain();
            FormMain.Instance.OpenModule(PosMain.Instance.GetType() == typeof(PosMain) ? 728 : 2236);
        }
    }

}
