/*
 * Runs an offline point-of-sale screen on two local SQL CE databases: PosBase holds item, price
 * and promotion data, and PosRetail holds the sales bills. OnLoad prepares the base database and
 * the grid, then a one-shot timer creates the sales database and opens the first bill through F2.
 * Each scan goes through OnAddSku, which calls GetInsertSql for the lowest promotional price, then
 * DtSave to compute the amounts, then OnRefresh to reload both the grid and DataTable. F5 computes
 * a rounded total in GetFAmount and opens the payment form. When that form closes with OK, the
 * bill is saved, RoundDoc spreads the rounding difference, the bill is marked status 2, printed,
 * and a new bill is opened. DoUpload later sends every status-2 bill that has not been uploaded to
 * the server, one bill at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Normetro.Frame.Common;
using System.Data;
using Normetro.Frame.WinUI.Properties;
using FlexCell;
using Column = FlexCell.Column;
using System.Drawing;
using Microsoft.Reporting.WinForms;
using Newtonsoft.Json;

namespace Normetro.Frame.WinUI
{
    using Func = Normetro.Frame.Common.Func;

    /// <summary>
    /// The form is normally reached through the lazily created Instance property. The current bill
    /// id lives in the txMasterId text box and is read through MasterId by every SQL statement that
    /// touches the bill.
    /// </summary>
    public class OffPosMain : FormBase
    {
        /// <summary>
        /// Alignment code for the numeric columns in CreateGrid; the ct array casts it to
        /// FlexCell's AlignmentEnum.
        /// </summary>
        private const int COLS = 14;
        /// <summary>
        /// Comma-separated status values ready for an SQL "in (...)" list. The "8,64" set matches
        /// the statuses that GetFAmount and RoundDoc leave out of rounding.
        /// </summary>
        public const string S_RETAIL = "1,16";
        public const string S_RETAILRET = "8,64";
        public const string S_STOCK = "1,2,4,32";
        public const string S_MINDIS = "1,2,4,16";
        public const string S_REFER = "8,32,64";
        public const string S_NAME = "8,16,64";

        /// <summary>
        /// 门店POS端
        /// </summary>
        public OffPosMain()
        {
            InitializeComponent();
        }
        #region 窗口部件
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Panel plFoot;
        private System.Windows.Forms.Panel plTop;
        private System.Windows.Forms.ToolStrip tool2;
        private System.Windows.Forms.ToolStripButton btF7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton btF8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton btF9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton btF10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton btF11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripButton btF12;
        private System.Windows.Forms.ToolStrip tool1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton btF2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btF3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btF4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btF5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btF6;
        private System.Windows.Forms.ToolStripDropDownButton btF1;
        private System.Windows.Forms.ToolStripMenuItem btUpload;
        private System.Windows.Forms.ToolStrip toolAct;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripTextBox txSku;
        private System.Windows.Forms.ToolStripButton btAddSku;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton btSelAll;
        private System.Windows.Forms.ToolStripSeparator spAddSql;
        private System.Windows.Forms.ToolStripButton btRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripButton3;
        private System.Windows.Forms.ToolStripButton btAddSkus;
        private System.Windows.Forms.ToolStripSeparator spNot;
        private System.Windows.Forms.ToolStripButton btDel;
        private System.Windows.Forms.ToolStripButton btUp;
        private System.Windows.Forms.ToolStripButton btRe;
        private System.Windows.Forms.ToolStripButton btMax;
        private FlexCell.Grid grid1;
        private System.Windows.Forms.TextBox txVipNo;
        private System.Windows.Forms.TextBox txBillDate;
        private System.Windows.Forms.TextBox txEmps;
        private System.Windows.Forms.TextBox txStore;
        private System.Windows.Forms.TextBox txRemark;
        private System.Windows.Forms.TextBox txStatusDt;
        private System.Windows.Forms.TextBox txMasterId;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripMenuItem btRetail;
        public Normetro.Frame.Common.Builder B2;
        #endregion
        #region 成员变量
        //当前的输入控件
        public OffPosInput inEmp;
        public OffPosInput inVip;
        private OffPosEdit eAmount; //改金额
        private OffPosEdit ePrice; //改折扣
        private OffPosEdit eQty; //改数量
        /// <summary>
        /// Qty, RAmount and FAmount are the bill sums filled by GetFAmount. FAmount is rounded
        /// according to system setting 3910, and FRound keeps the unrounded total minus FAmount for
        /// RoundDoc to spread.
        /// </summary>
        public decimal Qty;
        public decimal RAmount;
        public decimal FAmount;
        public decimal FRound;
        public FX FX;
        private System.Windows.Forms.Timer timer;

        //常规变量
        public string Store;
        public string StoreNo;
        public string StoreName;
        public int StoreId;
        public int VipId;
        public int ItemId;
        /// <summary>
        /// Backing field for the Instance singleton.
        /// </summary>
        private static OffPosMain pos;
        /// <summary>
        /// Report viewer reused across POSPrint calls when a printer name is configured. It stays
        /// null, and is retried on the next call, if LoadRdlcOff returns null.
        /// </summary>
        private RdlcViewer _rdlc; //分离打印时的报表
        private PosDate posDate;
        /// <summary>
        /// Detail lines of the current bill as last loaded by OnRefresh. Row i of this table is
        /// grid row i+1, because grid row 0 is the header and the grid's last row is the totals
        /// row.
        /// </summary>
        public DataTable DataTable;
        private OffPosPay inPay;
        private PosStore store;
        /// <summary>
        /// Both database paths are relative to the working directory. SDB is only read after
        /// CreateSDB; SDF is created in timer_Tick.
        /// </summary>
        public SqlCeProvider SDB = new SqlCeProvider("..\\Log\\PosBase.sdf");
        public SqlCeProvider SDF = new SqlCeProvider("..\\Log\\PosRetail.sdf");
        /// <summary>
        /// Status stamped on each newly scanned line and cycled by F6. OnAddSku gives status 8 a
        /// quantity of -1 and status 16 a quantity of 0; every other status gets 1.
        /// </summary>
        public int StatusDt = 1;
        private bool selAll = false;
        #endregion

        #region 重载函数
        /// <summary>
        /// The order matters here: CreateSDB runs before anything reads item data, and the grid
        /// exists before the timer fires. The sales database and the first bill are deferred to
        /// timer_Tick, so they run after this method has returned. Any exception is shown as a
        /// warning instead of aborting the load.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                CreateSDB();
                Func.POSShow(-1);
                Store = GetAppSet("Store");
                StoreNo = GetAppSet("StoreNo");
                StoreName = GetAppSet("StoreName");
                // Falls back to the store code when no store name is configured.
                txStore.Text = String.IsNullOrEmpty(StoreName) ? Store : StoreName;
                // The bill date is kept as yyyyMMdd text. F2 uses it for new bill headers, and
                // ShowPayDay filters on it.
                txBillDate.Text = DateTime.Today.ToString("yyyyMMdd");
                txStatusDt.Text = "正常";
                FM.CreateOffStatus();
                CreateGrid();

                // On disposal the handler clears the status text and turns off the customer
                // display.
                this.Disposed += new EventHandler(POSMain_Disposed);

                //3. 延迟载入
                timer = new Timer(gs);
                timer.Tick += new EventHandler(timer_Tick);
                // With a 10 ms interval the tick arrives almost at once; timer_Tick disables the
                // timer, so it runs only once.
                timer.Interval = 10;
                timer.Enabled = true;
            }
            catch (Exception e)
            {
                ShowWarning(e);
            }
        }

        /// <summary>
        /// The inEmp and inVip inputs are created before F2, because F2 reads inEmp.PosEmps to copy
        /// the salespeople onto the new bill.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            CreateSDF();
            inVip = new OffPosInput(POSInputType.VIP);
            inEmp = new OffPosInput(POSInputType.Emp);
            F2();
            txSku.Focus();
        }

        /// <summary>
        /// 没有基础资料库时创建空库（表结构同服务端 DOPOSZIP 打包的 PosBase.sdf）
        /// </summary>
        private void CreateSDB()
        {
            // An existing file is left as it is, so the schema below is only applied to a
            // brand-new database.
            if (Func.ExistsFile(SDB.DBPath)) return;
            SDB.Create();
            // The base tables hold items, system parameters, print templates, and the promotion
            // header with its store, style, SKU and attribute rules that GetInsertSql queries.
            SDB.ExecuteNonQuery("CREATE TABLE [DEFSKU] (SKU NVARCHAR(50) primary key, DPRICE numeric(14,2), STYLE NVARCHAR(50), SKUNAME NVARCHAR(100), ATTRIB NVARCHAR(100));\r\nCREATE TABLE [SYSPARM] (PARMCODE NVARCHAR(50) primary key, PARMNAME NVARCHAR(50), PARMVALUE NVARCHAR(1000), PARMPREID INT, PROFILE BIT NOT NULL);\r\nCREATE TABLE [SYSTEMPLATE] (PNAME NVARCHAR(50), PDIR int, PSIZE int, PWIDTH int, PHEIGHT int, PSQL ntext, PXML ntext);\r\nCREATE TABLE [DEFSKUOUT] (SKUOUT NVARCHAR(50) primary key);\r\nCREATE TABLE [DEFPOSONE] (ID int primary key, DISNAME NVARCHAR(50), ALLSTORE BIT,DATEBEG int, DATEEND int);\r\nCREATE TABLE [DEFPOSONESTORE] (MASTERID int, STORE NVARCHAR(50));\r\nCREATE TABLE [DEFPOSONESTYLE] (MASTERID int, STYLE NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2));\r\nCREATE TABLE [DEFPOSONESKU] (MASTERID int, SKU NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2));\r\nCREATE TABLE [DEFPOSONEATTRIB] (MASTERID int, ATTRIB NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2));\r\n");
        }

        /// <summary>
        /// 创建SDF数据表
        /// </summary>
        private void CreateSDF()
        {
            // This runs on every start. It builds the retail schema only when the file is missing,
            // then tries to add the ONEID and ONENAME columns, swallowing the error when they
            // already exist. When setting 3926 is positive it deletes rows from all five tables
            // whose CREATETIME is earlier than today minus that many months; a value of 3, for
            // example, keeps the last three months.
            if (!Func.ExistsFile(SDF.DBPath))
            {
                SDF.Create();
                // BUSRETAILDTMS has the primary key (MASTERID, MASTERCODE), so the same full
                // scanned code can be recorded only once per bill.
                SDF.ExecuteNonQuery("CREATE TABLE [BUSRETAIL] (MASTERID NVARCHAR(50) NOT NULL primary key, STORE NVARCHAR(50) NOT NULL, BILLDATE NVARCHAR(8) NOT NULL, VIPNO NVARCHAR(50), EMPS NVARCHAR(50), REMARK NVARCHAR(200), STATUS int not null default 1, QTY numeric(13,3) NOT NULL default 0, DAMOUNT numeric(14,2) NOT NULL default 0, FAMOUNT numeric(14,2) NOT NULL default 0, SUBMITER NVARCHAR(50), SUBMITDATE datetime, ISUP bit not null default 0, UPTIME datetime, CREATETIME datetime not null default getdate(), ISDEL bit not null default 0); \r\nCREATE TABLE [BUSRETAILDT] (ID int identity primary key, MASTERID NVARCHAR(50) NOT NULL, SKU NVARCHAR(50) NOT NULL, SKUNAME NVARCHAR(100), STYLE NVARCHAR(50), ATTRIB NVARCHAR(100), DPRICE numeric(14,2), FPRICE numeric(16,4), QTY numeric(13,3) NOT NULL default 0, DAMOUNT numeric(14,2), FAMOUNT numeric(14,2), STATUS int NOT NULL,  CREATETIME datetime not null default getdate());\r\ncreate index  IX_BUSRETAILDT on BUSRETAILDT(MASTERID);\r\ncreate index  IX_BUSRETAILDT2 on BUSRETAILDT(SKU);\r\nCREATE TABLE [BUSRETAILDTPAY] (MASTERID NVARCHAR(50) NOT NULL, PAYTYPENAME NVARCHAR(50) NOT NULL, AMOUNT numeric(14,2) NOT NULL default 0,  CREATETIME datetime not null default getdate());\r\ncreate index  IX_BUSRETAILDTPAY on BUSRETAILDTPAY(MASTERID);\r\nCREATE TABLE [BUSRETAILDTEMP] (MASTERID NVARCHAR(50) NOT NULL, EMP NVARCHAR(50) NOT NULL, DISCOUNT numeric(14,2) NOT NULL default 0,  CREATETIME datetime not null default getdate());\r\ncreate index  IX_BUSRETAILDTEMP on BUSRETAILDTEMP(MASTERID);\r\nCREATE TABLE [BUSRETAILDTMS] (MASTERID NVARCHAR(50) NOT NULL, SKU NVARCHAR(50) NOT NULL, MASTERCODE NVARCHAR(50) NOT NULL,  CREATETIME datetime not null default getdate());\r\nALTER TABLE [BUSRETAILDTMS] ADD PRIMARY KEY (MASTERID, MASTERCODE);\r\n");
            }
            //V3.0.2022.216
            try { SDF.ExecuteNonQuery("ALTER TABLE [BUSRETAILDT] ADD ONEID INT;\r\nALTER TABLE [BUSRETAILDT] ADD ONENAME NVARCHAR(50);"); }
            catch {}
            //最多保存几月数据
            if (FM.GetSysInt(3926) > 0) SDF.ExecuteNonQuery("delete BUSRETAIL where CREATETIME<'{0}';\r\ndelete BUSRETAILDT where CREATETIME<'{0}';\r\ndelete BUSRETAILDTPAY where CREATETIME<'{0}';\r\ndelete BUSRETAILDTEMP where CREATETIME<'{0}';\r\ndelete BUSRETAILDTMS where CREATETIME<'{0}'", DateTime.Today.AddMonths(-FM.GetSysInt(3926)).ToString("yyyy-MM-dd"));
        }

        #endregion

        #region 界面部件
        /// <summary>
        /// Designer layout. KeyPreview is set so that PosMain_KeyDown sees function keys before the
        /// focused control does. All three tool strips dispatch on item names, so renaming a button
        /// changes which action it runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OffPosMain));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.txSku = new System.Windows.Forms.ToolStripTextBox();
            this.btAddSku = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.btSelAll = new System.Windows.Forms.ToolStripButton();
            this.spAddSql = new System.Windows.Forms.ToolStripSeparator();
            this.btRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripSeparator();
            this.btAddSkus = new System.Windows.Forms.ToolStripButton();
            this.spNot = new System.Windows.Forms.ToolStripSeparator();
            this.btDel = new System.Windows.Forms.ToolStripButton();
            this.btUp = new System.Windows.Forms.ToolStripButton();
            this.btRe = new System.Windows.Forms.ToolStripButton();
            this.btMax = new System.Windows.Forms.ToolStripButton();
            this.plFoot = new System.Windows.Forms.Panel();
            this.tool2 = new System.Windows.Forms.ToolStrip();
            this.btF7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btF8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btF9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btF10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btF11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.btF12 = new System.Windows.Forms.ToolStripButton();
            this.tool1 = new System.Windows.Forms.ToolStrip();
            this.btF1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.btUpload = new System.Windows.Forms.ToolStripMenuItem();
            this.btRetail = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btF2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btF3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btF4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btF5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btF6 = new System.Windows.Forms.ToolStripButton();
            this.plTop = new System.Windows.Forms.Panel();
            this.txVipNo = new System.Windows.Forms.TextBox();
            this.txBillDate = new System.Windows.Forms.TextBox();
            this.txEmps = new System.Windows.Forms.TextBox();
            this.txStore = new System.Windows.Forms.TextBox();
            this.txRemark = new System.Windows.Forms.TextBox();
            this.txStatusDt = new System.Windows.Forms.TextBox();
            this.txMasterId = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.plFoot.SuspendLayout();
            this.tool2.SuspendLayout();
            this.tool1.SuspendLayout();
            this.plTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.plFoot);
            this.gbMain.Controls.Add(this.plTop);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(786, 567);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Func.StrConv("离线POS");
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 155);
            this.grid1.Name = "grid1";
            this.grid1.Size = new System.Drawing.Size(770, 291);
            this.grid1.TabIndex = 4;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.txSku,
            this.btAddSku,
            this.toolStripLabel1,
            this.btSelAll,
            this.spAddSql,
            this.btRefresh,
            this.toolStripButton3,
            this.btAddSkus,
            this.spNot,
            this.btDel,
            new System.Windows.Forms.ToolStripSeparator(),
            this.btUp,
            this.btRe,
            new System.Windows.Forms.ToolStripSeparator(),
            this.btMax});
            this.toolAct.Location = new System.Drawing.Point(8, 125);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(770, 30);
            this.toolAct.TabIndex = 3;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(49, 27);
            this.toolStripLabel2.Text = Func.StrConv(Func.StrConv("扫码："));
            // 
            // txSku
            // 
            this.txSku.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txSku.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txSku.Font = new System.Drawing.Font("宋体", 11F);
            this.txSku.Name = "txSku";
            this.txSku.Size = new System.Drawing.Size(130, 30);
            this.txSku.TextBox.MinimumSize = new System.Drawing.Size(130, 0);
            this.txSku.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txSku_KeyDown);
            // 
            // btAddSku
            // 
            this.btAddSku.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btAddSku.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btAddSku.Name = "btAddSku";
            this.btAddSku.Size = new System.Drawing.Size(55, 27);
            this.btAddSku.Text = Func.StrConv(Func.StrConv("扫入"));
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(77, 27);
            this.toolStripLabel1.Text = "";
            // 
            // btSelAll
            // 
            this.btSelAll.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btSelAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSelAll.Name = "btSelAll";
            this.btSelAll.Size = new System.Drawing.Size(50, 27);
            this.btSelAll.Text = Func.StrConv("全选");
            // 
            // spAddSql
            // 
            this.spAddSql.Name = "spAddSql";
            this.spAddSql.Size = new System.Drawing.Size(6, 30);
            // 
            // btRefresh
            // 
            this.btRefresh.Image = global::Normetro.Frame.WinUI.Properties.Resources.refresh;
            this.btRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(55, 27);
            this.btRefresh.Text = Func.StrConv("刷新");
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(6, 30);
            // 
            // btAddSkus
            // 
            this.btAddSkus.Image = global::Normetro.Frame.WinUI.Properties.Resources.insert;
            this.btAddSkus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btAddSkus.Name = "btAddSkus";
            this.btAddSkus.Size = new System.Drawing.Size(55, 27);
            this.btAddSkus.Text = Func.StrConv("添加");
            // 
            // spNot
            // 
            this.spNot.Name = "spNot";
            this.spNot.Size = new System.Drawing.Size(6, 30);
            // 
            // btDel
            // 
            this.btDel.Image = global::Normetro.Frame.WinUI.Properties.Resources.delete;
            this.btDel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(55, 27);
            this.btDel.Text = Func.StrConv("删除");
            // 
            // btUp
            // 
            this.btUp.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
            this.btUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(55, 27);
            this.btUp.Text = Func.StrConv("上传零售单");
            // 
            // btRe
            // 
            this.btRe.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btRe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRe.Name = "btRe";
            this.btRe.Size = new System.Drawing.Size(55, 27);
            this.btRe.Text = Func.StrConv("零售查询");
            // 
            // btMax
            // 
            this.btMax.Image = global::Normetro.Frame.WinUI.Properties.Resources.max;
            this.btMax.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btMax.Name = "btMax";
            this.btMax.Size = new System.Drawing.Size(55, 27);
            this.btMax.Text = Func.StrConv("全屏");
            // 
            // plFoot
            // 
            this.plFoot.Controls.Add(this.tool2);
            this.plFoot.Controls.Add(this.tool1);
            this.plFoot.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.plFoot.Location = new System.Drawing.Point(8, 446);
            this.plFoot.Name = "plFoot";
            this.plFoot.Padding = new System.Windows.Forms.Padding(2, 8, 0, 8);
            this.plFoot.Size = new System.Drawing.Size(770, 113);
            this.plFoot.TabIndex = 1;
            // 
            // tool2
            // 
            this.tool2.AutoSize = false;
            this.tool2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.tool2.Font = new System.Drawing.Font("宋体", 11F);
            this.tool2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tool2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btF7,
            this.toolStripSeparator6,
            this.btF8,
            this.toolStripSeparator7,
            this.btF9,
            this.toolStripSeparator8,
            this.btF10,
            this.toolStripSeparator9,
            this.btF11,
            this.toolStripSeparator10,
            this.btF12});
            this.tool2.Location = new System.Drawing.Point(2, 58);
            this.tool2.Name = "tool2";
            this.tool2.Size = new System.Drawing.Size(768, 50);
            this.tool2.TabIndex = 5;
            this.tool2.Text = "tools";
            this.tool2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tool_ItemClicked);
            // 
            // btF7
            // 
            this.btF7.AutoSize = false;
            this.btF7.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF7.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF7.Name = "btF7";
            this.btF7.Size = new System.Drawing.Size(120, 48);
            this.btF7.Text = Func.StrConv("F7:改数量");
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 50);
            // 
            // btF8
            // 
            this.btF8.AutoSize = false;
            this.btF8.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF8.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF8.Name = "btF8";
            this.btF8.Size = new System.Drawing.Size(120, 48);
            this.btF8.Text = Func.StrConv("F8:改金额");
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 50);
            // 
            // btF9
            // 
            this.btF9.AutoSize = false;
            this.btF9.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF9.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF9.Name = "btF9";
            this.btF9.Size = new System.Drawing.Size(120, 48);
            this.btF9.Text = Func.StrConv("F9:总额折扣");
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 50);
            // 
            // btF10
            // 
            this.btF10.AutoSize = false;
            this.btF10.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF10.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF10.Name = "btF10";
            this.btF10.Size = new System.Drawing.Size(120, 48);
            this.btF10.Text = Func.StrConv("F10:处理挂单");
            this.btF10.Visible = false;
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 50);
            this.toolStripSeparator9.Visible = false;
            // 
            // btF11
            // 
            this.btF11.AutoSize = false;
            this.btF11.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF11.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF11.Name = "btF11";
            this.btF11.Size = new System.Drawing.Size(120, 48);
            this.btF11.Text = Func.StrConv("F11:修改日期");
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 50);
            // 
            // btF12
            // 
            this.btF12.AutoSize = false;
            this.btF12.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF12.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF12.Name = "btF12";
            this.btF12.Size = new System.Drawing.Size(120, 48);
            this.btF12.Text = Func.StrConv("F12:选择VIP");
            // 
            // tool1
            // 
            this.tool1.AutoSize = false;
            this.tool1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.tool1.Font = new System.Drawing.Font("宋体", 11F);
            this.tool1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tool1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btF1,
            this.toolStripSeparator5,
            this.btF2,
            this.toolStripSeparator1,
            this.btF3,
            this.toolStripSeparator2,
            this.btF4,
            this.toolStripSeparator3,
            this.btF5,
            this.toolStripSeparator4,
            this.btF6});
            this.tool1.Location = new System.Drawing.Point(2, 8);
            this.tool1.Name = "tool1";
            this.tool1.Size = new System.Drawing.Size(768, 50);
            this.tool1.TabIndex = 4;
            this.tool1.Text = "tools";
            this.tool1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tool_ItemClicked);
            // 
            // btF1
            // 
            this.btF1.AutoSize = false;
            this.btF1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btF1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btUpload,
            this.btRetail});
            this.btF1.Image = ((System.Drawing.Image)(resources.GetObject("btF1.Image")));
            this.btF1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF1.Name = "btF1";
            this.btF1.Size = new System.Drawing.Size(120, 48);
            this.btF1.Text = Func.StrConv("F1:功能");
            // 
            // btUpload
            // 
            this.btUpload.AutoSize = false;
            this.btUpload.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
            this.btUpload.Name = "btUpload";
            this.btUpload.Size = new System.Drawing.Size(152, 30);
            this.btUpload.Text = Func.StrConv("上传零售单");
            this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
            // 
            // btRetail
            // 
            this.btRetail.AutoSize = false;
            this.btRetail.Font = new System.Drawing.Font("宋体", 11F);
            this.btRetail.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btRetail.Name = "btRetail";
            this.btRetail.Size = new System.Drawing.Size(152, 30);
            this.btRetail.Text = Func.StrConv("零售查询");
            this.btRetail.Click += new System.EventHandler(this.btRetail_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 50);
            // 
            // btF2
            // 
            this.btF2.AutoSize = false;
            this.btF2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF2.Name = "btF2";
            this.btF2.Size = new System.Drawing.Size(120, 48);
            this.btF2.Text = Func.StrConv("F2:开新单");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 50);
            // 
            // btF3
            // 
            this.btF3.AutoSize = false;
            this.btF3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF3.Name = "btF3";
            this.btF3.Size = new System.Drawing.Size(120, 48);
            this.btF3.Text = Func.StrConv("F3:营业员");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 50);
            // 
            // btF4
            // 
            this.btF4.AutoSize = false;
            this.btF4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF4.Name = "btF4";
            this.btF4.Size = new System.Drawing.Size(120, 48);
            this.btF4.Text = Func.StrConv("F4:挂单");
            this.btF4.Visible = false;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 50);
            this.toolStripSeparator3.Visible = false;
            // 
            // btF5
            // 
            this.btF5.AutoSize = false;
            this.btF5.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF5.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF5.Name = "btF5";
            this.btF5.Size = new System.Drawing.Size(120, 48);
            this.btF5.Text = Func.StrConv("F5:付款");
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 50);
            // 
            // btF6
            // 
            this.btF6.AutoSize = false;
            this.btF6.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btF6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btF6.Name = "btF6";
            this.btF6.Size = new System.Drawing.Size(120, 48);
            this.btF6.Text = Func.StrConv("F6:状态切换");
            // 
            // plTop
            // 
            this.plTop.Controls.Add(this.txVipNo);
            this.plTop.Controls.Add(this.txBillDate);
            this.plTop.Controls.Add(this.txEmps);
            this.plTop.Controls.Add(this.txStore);
            this.plTop.Controls.Add(this.txRemark);
            this.plTop.Controls.Add(this.txStatusDt);
            this.plTop.Controls.Add(this.txMasterId);
            this.plTop.Controls.Add(this.label6);
            this.plTop.Controls.Add(this.label3);
            this.plTop.Controls.Add(this.label5);
            this.plTop.Controls.Add(this.label2);
            this.plTop.Controls.Add(this.label7);
            this.plTop.Controls.Add(this.label4);
            this.plTop.Controls.Add(this.label1);
            this.plTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.plTop.Font = new System.Drawing.Font("宋体", 10F);
            this.plTop.Location = new System.Drawing.Point(8, 19);
            this.plTop.Name = "plTop";
            this.plTop.Size = new System.Drawing.Size(770, 106);
            this.plTop.TabIndex = 0;
            // 
            // txVipNo
            // 
            this.txVipNo.BackColor = System.Drawing.SystemColors.Window;
            this.txVipNo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txVipNo.Font = new System.Drawing.Font("宋体", 11F);
            this.txVipNo.Location = new System.Drawing.Point(552, 40);
            this.txVipNo.Name = "txVipNo";
            this.txVipNo.ReadOnly = true;
            this.txVipNo.Size = new System.Drawing.Size(168, 17);
            this.txVipNo.TabIndex = 1;
            // 
            // txBillDate
            // 
            this.txBillDate.BackColor = System.Drawing.SystemColors.Window;
            this.txBillDate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txBillDate.Font = new System.Drawing.Font("宋体", 11F);
            this.txBillDate.Location = new System.Drawing.Point(552, 10);
            this.txBillDate.Name = "txBillDate";
            this.txBillDate.ReadOnly = true;
            this.txBillDate.Size = new System.Drawing.Size(168, 17);
            this.txBillDate.TabIndex = 1;
            // 
            // txEmps
            // 
            this.txEmps.BackColor = System.Drawing.SystemColors.Window;
            this.txEmps.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txEmps.Font = new System.Drawing.Font("宋体", 11F);
            this.txEmps.Location = new System.Drawing.Point(312, 40);
            this.txEmps.Name = "txEmps";
            this.txEmps.ReadOnly = true;
            this.txEmps.Size = new System.Drawing.Size(168, 17);
            this.txEmps.TabIndex = 1;
            // 
            // txStore
            // 
            this.txStore.BackColor = System.Drawing.SystemColors.Window;
            this.txStore.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txStore.Font = new System.Drawing.Font("宋体", 11F);
            this.txStore.Location = new System.Drawing.Point(312, 10);
            this.txStore.Name = "txStore";
            this.txStore.ReadOnly = true;
            this.txStore.Size = new System.Drawing.Size(168, 17);
            this.txStore.TabIndex = 1;
            // 
            // txRemark
            // 
            this.txRemark.BackColor = System.Drawing.SystemColors.Window;
            this.txRemark.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txRemark.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txRemark.Location = new System.Drawing.Point(72, 69);
            this.txRemark.Name = "txRemark";
            this.txRemark.Size = new System.Drawing.Size(408, 25);
            this.txRemark.TabIndex = 1;
            // 
            // txStatusDt
            // 
            this.txStatusDt.BackColor = System.Drawing.SystemColors.Window;
            this.txStatusDt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txStatusDt.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txStatusDt.Location = new System.Drawing.Point(72, 40);
            this.txStatusDt.Name = "txStatusDt";
            this.txStatusDt.ReadOnly = true;
            this.txStatusDt.Size = new System.Drawing.Size(168, 18);
            this.txStatusDt.TabIndex = 1;
            // 
            // txMasterId
            // 
            this.txMasterId.BackColor = System.Drawing.SystemColors.Window;
            this.txMasterId.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txMasterId.Font = new System.Drawing.Font("宋体", 11F);
            this.txMasterId.Location = new System.Drawing.Point(72, 10);
            this.txMasterId.Name = "txMasterId";
            this.txMasterId.ReadOnly = true;
            this.txMasterId.Size = new System.Drawing.Size(168, 17);
            this.txMasterId.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("宋体", 11F);
            this.label6.Location = new System.Drawing.Point(480, 35);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(72, 30);
            this.label6.TabIndex = 0;
            this.label6.Text = Func.StrConv("VIP客户");
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("宋体", 11F);
            this.label3.Location = new System.Drawing.Point(480, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 30);
            this.label3.TabIndex = 0;
            this.label3.Text = Func.StrConv("单据日期");
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("宋体", 11F);
            this.label5.Location = new System.Drawing.Point(240, 35);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 30);
            this.label5.TabIndex = 0;
            this.label5.Text = Func.StrConv("营业员");
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("宋体", 11F);
            this.label2.Location = new System.Drawing.Point(240, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 30);
            this.label2.TabIndex = 0;
            this.label2.Text = Func.StrConv("零售店铺");
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("宋体", 11F);
            this.label7.Location = new System.Drawing.Point(0, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 30);
            this.label7.TabIndex = 0;
            this.label7.Text = Func.StrConv("备注");
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("宋体", 11F);
            this.label4.Location = new System.Drawing.Point(0, 35);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 30);
            this.label4.TabIndex = 0;
            this.label4.Text = Func.StrConv("零售状态");
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("宋体", 11F);
            this.label1.Location = new System.Drawing.Point(0, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 30);
            this.label1.TabIndex = 0;
            this.label1.Text = Func.StrConv("单据编号");
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(770, 540);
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
            this.userWait1.Size = new System.Drawing.Size(780, 561);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // OffPosMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(792, 573);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.KeyPreview = true;
            this.Name = "OffPosMain";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = Func.StrConv("离线POS");
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PosMain_KeyDown);
            this.gbMain.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.plFoot.ResumeLayout(false);
            this.tool2.ResumeLayout(false);
            this.tool2.PerformLayout();
            this.tool1.ResumeLayout(false);
            this.tool1.PerformLayout();
            this.plTop.ResumeLayout(false);
            this.plTop.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Column 0 shows row numbers, and columns 1 to 14 must follow the field order of
        /// OnRefresh's first SELECT: chk, sku, skuname, qty, dprice, discount, fprice, famount,
        /// damount, status, onename, style, attrib, ID. OnDelete reads the line ID from column 14.
        /// </summary>
        private void CreateGrid()
        {
            grid1.DefaultRowHeight = 32;
            grid1.DisplayFocusRect = false;
            grid1.BackColor = Color.White;
            grid1.SelectionBorderColor = Color.White;
            grid1.BackColorBkg = Color.White;
            grid1.BackColorSel = Const.READONLY;
            grid1.BackColorActiveCellSel = Const.READONLY;
            grid1.ExtendLastCol = false;
            grid1.MultiSelect = false;
            grid1.PageSetup.PrintFixedRow = true;
            grid1.AllowUserResizing = ResizeEnum.flexResizeBoth;
            grid1.Font = new System.Drawing.Font("宋体", 11f);
            grid1.DefaultFont = new System.Drawing.Font("宋体", 11f);
            grid1.DisplayRowNumber = grid1.DisplayRowArrow = true;
            grid1.SelectionMode = SelectionModeEnum.flexSelectionByRow;
            grid1.AllowUserSort = false;
            grid1.Rows = 1;
            grid1.Column(0).Width = 33;
            #region 定义表格的列
            string[] fc =
                {
                    "","条码","品名",
                    "数量","零售价","折扣(%)","成交价","成交金额","原价金额",
                    "状态",
                    "促销","款号","属性","ID"
                };
            // Header captions are translated only when a language is set.
            if (!Func.IsNull(Func.Lang))
                for (int i = 0; i < fc.Length; i++)
                    fc[i] = Func.StrConv(fc[i]);
            // The ID column is given width 0, so it holds data without being visible.
            int[] ws =
                {26,120,150,50,80,80,80,80,80,50,100,90,90,0};
            int[] ct = { 10, 6, 6, COLS, COLS, COLS, COLS, COLS, COLS, 10, 6, 6, 6, 10 };
            // The discount column uses a percent format because OnRefresh computes fprice/dprice
            // as a ratio; 0.85 is shown as 85.00%.
            string[] fd =   {"",    "",    "",    "0.###",  "0.00", "0.00%", "0.00##", "0.00", "0.00", "0", "", "", "", "0"};
            // One extra column is added for the row-number column 0, which gives 15 in total.
            grid1.Cols = fc.Length + 1;
            for (int i = 0; i < fc.Length; i++)
            {
                Column co = grid1.Column(i + 1);
                co.Locked = true;
                co.Width = (short)ws[i];
                co.Alignment = (AlignmentEnum)(short)ct[i];
                co.FormatString = fd[i];
                // Only columns with a number format get a numeric input mask.
                if (!String.IsNullOrEmpty(fd[i])) co.Mask = MaskEnum.flexMaskNumeric;
                grid1.Cell(0, i + 1).Text = fc[i];
            }
            // Every column is locked except the check box column, which the cashier ticks to
            // choose lines for OnDelete.
            grid1.Column(1).CellType = CellTypeEnum.flexCellCheckBox;
            grid1.Column(1).Locked = false;
            #endregion
        }


        #endregion

        #region 逻辑关系

        /// <summary>
        /// When setting 3903 is positive and the row has an ID, this reads that line's FPrice from
        /// busretaildt and passes it to Func.POSShow with mode 1.
        /// </summary>
        private void B_DoSkuAdded(object sender, EventArgs e)
        {
            B2.SelId = ((DataRow)sender)["ID"].ToString();
            if (sender is DataRow && FM.GetSysInt(3903) > 0 && B2.SelId != "")
            {
                string fprice = DB.ExecuteScalarStr("Select FPrice from busretaildt where id=:1", B2.SelId);
                Func.POSShow(1, fprice);
            }
        }

        /// <summary>
        /// Mode 0 clears the customer display and mode -2 closes it, following the same calls used
        /// in F2.
        /// </summary>
        private void POSMain_Disposed(object sender, System.EventArgs e)
        {
            FormMain.Instance.StatusInfo = "";
            //取消客显
            Func.POSShow(0);
            Func.POSShow(-2); // 关闭屏显
        }

        /// <summary>
        /// The getter creates the form on first use; the setter lets a caller replace or reset the
        /// shared instance.
        /// </summary>
        public static OffPosMain Instance
        {
            get
            {
                if (pos == null)
                    pos = new OffPosMain();
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        public void CloseInput()
        {
        }

        public void KeyClick(Keys key)
        {
            KeyClick(key, false);
        }
        public void KeyClick(Keys key, bool control)
        {
            int key2 = (int)key;
            if (control) key2 += 131072;
        }
        /// <summary>
        /// Item names carry a two-letter "bt" prefix, so Substring(2) gives "F2", "F7" and so on.
        /// The F1 drop-down is skipped here because its menu items have their own click handlers.
        /// </summary>
        private void tool_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            string fn = e.ClickedItem.Name.Substring(2);
            if (fn != "F1") ItemClicked(fn);
        }

        /// <summary>
        /// Both the function-key bar and PosMain_KeyDown come through here. Names without a case,
        /// such as F4 and F10 whose buttons are hidden, do nothing. Focus always returns to the
        /// scan box, and any exception becomes a warning.
        /// </summary>
        private void ItemClicked(String fn)
        {
            try
            {
                switch (fn)
                {
                    case "F1":
                        F1();
                        break;
                    case "F2":
                        F2();
                        break;
                    case "F3":
                        F3();
                        break;
                    case "F5":
                        F5();
                        break;
                    case "F6":
                        F6();
                        break;
                    case "F7":
                    case "F8":
                    case "F9":
                        F789(fn);
                        break;
                    case "F11":
                        F11();
                        break;
                    case "F12":
                        F12();
                        break;
                }
                txSku.Focus();
            }
            catch (Exception e)
            {
                ShowWarning(e);
            }
        }

        private void F1()
        {
            // Shows or hides the whole function-key footer.
            plFoot.Visible = !plFoot.Visible;
        }

        private void F2()// 开新单
        {
            try
            {
                // The bill id is "K", then today's yyyyMMdd, then Store and StoreNo, then a
                // three-digit sequence.
                string d = "K" + DateTime.Today.ToString("yyyyMMdd") + Store + StoreNo;
                // The pattern '{0}___' matches exactly three characters after the prefix, and only
                // submitted (status 2) bills count. Unsubmitted bills therefore never advance the
                // number.
                string m = SDF.ExecuteScalar("select max(masterid) from busretail where status=2 and masterid like '{0}___'", d);
                if (string.IsNullOrEmpty(m)) MasterId = d + "001";
                else
                {
                    // For example, if the max is prefix+"007", removing the prefix leaves 7; 7+1
                    // gives "0008", and its last three characters give "008".
                    string x = "000" + (Func.ConvertInt(m.Replace(d, "")) + 1);
                    MasterId = d + x.Substring(x.Length - 3);
                }
                // An unsubmitted bill may already hold this id, so any leftover rows in all five
                // tables are cleared before the header is inserted.
                SDF.ExecuteNonQuery("delete busretail where masterid='{0}'; delete busretaildt where masterid='{0}';delete busretaildtpay where masterid='{0}';delete busretaildtemp where masterid='{0}';delete busretaildtms where masterid='{0}'", MasterId);
                SDF.ExecuteNonQuery("insert into busretail(masterid,store,billdate) values('{0}','{1}','{2}')", MasterId, Store, BillDate);
                // Salespeople chosen earlier are copied onto the new bill, so they carry over from
                // one sale to the next.
                if (inEmp.PosEmps != null)
                    ShowEmp(inEmp.PosEmps.Emps, txEmps.Text);
                txVipNo.Text = txRemark.Text = "";
                txStatusDt.Text = "正常";
                StatusDt = 1;
                txSku.Focus();
                // Loads the empty bill, which resets DataTable and leaves the grid with only its
                // totals row.
                OnRefresh();
                Func.POSShow(0); // 关闭屏显
                ShowPayDay();
            }
            catch (Exception error)
            {
                ShowWarning(error);
            }
        }

        /// <summary>
        /// Totals today's payments, grouped by payment type, for submitted bills in this store by
        /// the current user, and shows them in the main status bar. Only one result table is
        /// queried here, so the monthly part of BusPayDay never applies from this caller.
        /// </summary>
        private void ShowPayDay()
        {
            DataSet ds = SDF.ExecuteDataSet(@"select a.PayTypeName, sum(a.Amount) Amount
from BusRetailDtPay a, BusRetail c
where a.MasterId=c.MasterId and c.Status=2
and c.BillDate='{0}' and c.Submiter='{1}' and c.Store='{2}'
group by a.PayTypeName
order by a.PayTypeName", BillDate, FormBase.User.UserCode, Store);
            OffFormMain.Instance.StatusInfo = BusPayDay(ds);
        }

        /// <summary>
        /// Builds the status-bar text from table 0 (payment name, amount). An optional table 1
        /// carries a completed amount and an optional table 2 carries a target. Setting 3985 equal
        /// to 2 returns an empty string. For rows 现金 100, 找零 -20 and 微信 50, amt is 130, 找零 is
        /// folded into 现金 to give 80, and the keys become "现金:80" and "微信:50".
        /// </summary>
        public static string BusPayDay(DataSet ds)
        {
            if (Func.UI.FM.GetSysInt(3985) == 2) return ""; // 零售收款“不显示”
            FixedList t = new FixedList();
            decimal amt = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                amt += Func.ConvertMoney(dr[1]);
                // 找零 may come before 现金 (the order of the names depends on the collation), so both add up by key.
                if (dr[0].Equals("找零")) t.Merge("现金", Func.ConvertMoney(t["现金"]) + Func.ConvertMoney(dr[1]));
                else t.Merge(dr[0], Func.ConvertMoney(t[dr[0]]) + Func.ConvertMoney(dr[1]));
            }

            // Keys are rewritten in place to "name:amount" and then joined with ideographic
            // spaces.
            for (int i = 0; i < t.Count; i++)
                t.Keys[i] += ":" + Func.ConvertMoney(t[i]).ToString("0.##");

            string str = Func.StrConv(" 今日收款：") + amt.ToString("0.##") + "\u3000"
                + Func.ToArray(t.Keys, "\u3000");

            // The monthly figure is appended only when it is nonzero. When a positive target
            // exists, it is followed by the target and a percentage; for example, 3000 against
            // 10000 gives "/10000(30%)".
            if (ds.Tables.Count > 1)
            {
                decimal w = Func.ConvertMoney(ds.Tables[1].Rows[0][0]);
                decimal c = 0; if (ds.Tables.Count > 2) c = Func.ConvertMoney(ds.Tables[2].Rows[0][0]);
                if (w != 0)
                {
                    str += String.Format("\u3000本月完成 {0:0.##}", w);
                    if (c > 0) str += String.Format("/{0:0.##}({1:0}%)", c, w / c * 100);
                }
            }

            return str;
        }

        private void F3()
        {
            // Opens the salesperson input and places the cursor in its text box.
            OpenChild(inEmp);
            inEmp.txInput.Focus();
        }

        public bool NoData { get { return DataTable.Rows.Count == 0; } }

        private void F5()
        {
            // Payment is refused while the bill has no lines.
            if (!NoData)//F5收银
            {
                OpenPay();
            }
            else
                ShowWarning(Func.StrConv("没有零售数据！"));
        }

        /// <summary>
        /// Either way this ends in OpenPay: directly when the form was not closed with OK, or as
        /// the callback handed to B2.DoSearch when it was.
        /// </summary>
        private void list_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (((FormBase)sender).DialogResult == DialogResult.OK)
                B2.DoSearch(true, OpenPay);
            else
                OpenPay();
        }

        private void OpenPay()
        {
            // Sets FAmount and FRound before the payment form reads FAmount; RoundDoc later
            // depends on that same FRound.
            GetFAmount(DataTable);
            // The OffPosPay getter creates the form on demand and attaches inPay_FormClosing,
            // which does the saving.
            inPay = OffPosPay;
            inPay.MasterId = MasterId;
            inPay.FAmount = FAmount;
            inPay.LoadPayed(true);
            OpenChild(inPay);
            // 模态打开的付款窗口再次显示会重跑 OnLoad：每单用新的付款窗口
            inPay.Dispose();
            inPay = null;
        }

        /// <summary>
        /// Only an OK close finishes the sale. The bill id is copied into a local first, because F2
        /// in the follow-up delegate replaces MasterId.
        /// </summary>
        private void inPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (inPay.DialogResult == DialogResult.OK)
            {
                SaveDoc();
                string masterid = MasterId;
                userWait1.RunAync(delegate()
                {
                    // RoundDoc runs before the sums, so the header totals include the adjusted
                    // line. Setting status 2 is what lets F2 numbering, ShowPayDay and DoUpload
                    // see the bill.
                    RoundDoc();
                    DataRow dr = SDF.ExecuteDataRow("select sum(qty), sum(famount), sum(damount) from busretaildt where masterid='{0}'", masterid);
                    SDF.ExecuteNonQuery("update busretail set status=2, submiter='{0}', submitdate=getdate(), qty={1}, famount={2}, damount={3} where masterid='{4}'", FormBase.User.UserCode, dr[0], dr[1], dr[2], masterid);
                }, delegate()
                {
                    // Opens the cash drawer first when flag 3916 is set, then prints, then starts
                    // the next bill.
                    if (FM.GetSysFlg(3916)) Func.POSDrawCash(this);
                    POSPrint(masterid);
                    F2(); // 开新单
                });
            }
        }

        public void POSPrint(string masterid)
        {
            POSPrint(masterid, this);
        }
        /// <summary>
        /// Does nothing unless flag 3902 is set. Setting 3904 gives the copy count, defaulting to
        /// 1, and setting 3900 gives the printer name. With no printer name, a fresh viewer is
        /// opened as a child window, once; with a printer name, the cached viewer reloads the bill
        /// and prints it once per copy.
        /// </summary>
        public void POSPrint(string masterid, FormBase parent)
        {
            if (!FM.GetSysFlg(3902)) return;
            //打印次数
            int copies = FM.GetSysInt(3904, 1);
            //打印机名
            string p = FM.GetSysVar(3900);
            if (_rdlc == null)
            {
                _rdlc = new RdlcViewer();
                _rdlc = _rdlc.LoadRdlcOff();
            }
            if (_rdlc != null)
            {
                if (string.IsNullOrEmpty(p))
                {
                    RdlcViewer rdlc = new RdlcViewer();
                    rdlc.LoadRdlcOff();
                    if(rdlc.LoadDataOff(masterid, StoreName)) parent.OpenChild(rdlc);
                }
                else
                {
                    for (int i = 0; i < copies; i++)
                    {
                        if (_rdlc.LoadDataOff(masterid, StoreName))
                            _rdlc.Print(p);
                    }
                }
            }
        }

        /// <summary>
        /// Sums come from the in-memory DataTable, and an empty table sums to 0 through the
        /// ConvertMoney default. Rounding applies only when at least one line has a status outside
        /// 8 and 64.
        /// </summary>
        private void GetFAmount(DataTable dt)
        {
            if (dt == null) return;
            Qty = Func.ConvertMoney(dt.Compute("SUM(QTY)", ""), 0);
            RAmount = Func.ConvertMoney(dt.Compute("SUM(DAmount)", ""), 0);
            FAmount = Func.ConvertMoney(dt.Compute("SUM(FAmount)", ""), 0);
            FRound = FAmount;
            if (dt.Select("Status not in(8,64)").Length > 0)
            {
                // Setting 3910 chooses the rounding: 0 and 1 floor or round to whole units, 2 and
                // 3 to tenths, 4 and 5 to cents; any other value leaves the total unrounded. For
                // example, 123.46 with mode 0 gives FAmount 123 and FRound 0.46, and with mode 3
                // gives 123.5 and FRound -0.04.
                switch (FM.GetSysInt(3910))
                {
                    case 0: FAmount = Math.Floor(FAmount); break;
                    case 1: FAmount = Func.Round(FAmount, 0); break;
                    case 2: FAmount = Math.Floor(FAmount * 10) / 10; break;
                    case 3: FAmount = Func.Round(FAmount, 1); break;
                    case 4: FAmount = Math.Floor(FAmount * 100) / 100; break;
                    case 5: FAmount = Func.Round(FAmount, 2); break;
                }
            }
            FRound -= FAmount;
        }

        /// <summary>
        /// 将抹零差额分摊到一行明细的成交价上
        /// </summary>
        private void RoundDoc()
        {
            // FRound only becomes nonzero when GetFAmount saw a line outside statuses 8 and 64,
            // and only such lines are chosen here.
            if (FRound == 0) return;
            //分摊差额
            DataRow dr = SDF.ExecuteDataRow("select ID, FPrice, case status when 16 then 1 else qty end Qty from busretailDt where MasterId='" + MasterId + "' and status not in (8,64) order by abs(round(famount,0)-famount) desc, famount desc");
            // The line total is lowered by FRound and spread back over the quantity. For example,
            // FPrice 45.46 with quantity 1 and FRound 0.46 becomes 45.00.
            decimal newPrice = (Func.ConvertMoney(dr[1]) * Func.ConvertMoney(dr[2]) - FRound) / Func.ConvertMoney(dr[2]);
            SDF.ExecuteNonQuery("update busretailDt set FPrice={0} where ID={1}", newPrice, dr[0]);
            // Recomputes DAMOUNT and FAMOUNT for that one line by its ID.
            DtSave("", dr[0]);
        }
        private void SaveDoc()
        {
            SaveDoc(false);
        }
        private void SaveDoc(bool isHang)
        {
            // Only the remark is written here; the other header fields are saved as they change,
            // in F2, ShowEmp and ShowVip.
            SDF.ExecuteNonQuery("update busretail set remark='{0}' where masterid='{1}'", SqlStr(txRemark.Text), MasterId);
        }

        /// <summary>
        /// Advances StatusDt to the next key of FM.StatusDts and wraps to the first key after the
        /// last one. The status box shows the matching value.
        /// </summary>
        private void F6()
        {
            //单据状态
            FixedList dic = FM.StatusDts;
            int index = dic.IndexOfKey(StatusDt);
            index++;
            if (index >= dic.Count) index = 0;
            StatusDt = Func.ConvertInt(dic.Keys[index]);
            txStatusDt.Text = dic.Values[index].ToString();
        }

        /// <summary>
        /// Row 0 is the header and the last grid row is the totals row, so only rows 1 to Rows-2
        /// map to DataTable.Rows[row - 1]. Each edit form is created once and reused, and all three
        /// share eQty_FormClosing.
        /// </summary>
        private void F789(string key) //改数量，改金额，打折
        {
            int row = grid1.ActiveCell.Row;
            if (row > 0 && row < grid1.Rows - 1) //不能是空白区域，不能是小结
            {
                DataRow dr = DataTable.Rows[row - 1];
                OffPosEdit item = null;
                if (key == "F7")
                {
                    if (eQty == null)
                    {
                        eQty = new OffPosEdit(Keys.F7);
                        eQty.FormClosing += new FormClosingEventHandler(eQty_FormClosing);
                    }
                    item = eQty;
                }
                else if (key == "F8")
                {
                    if (ePrice == null)
                    {
                        ePrice = new OffPosEdit(Keys.F8);
                        ePrice.FormClosing += new FormClosingEventHandler(eQty_FormClosing);
                    }
                    item = ePrice;
                }
                else
                {
                    if (eAmount == null)
                    {
                        eAmount = new OffPosEdit(Keys.F9);
                        eAmount.FormClosing += new FormClosingEventHandler(eQty_FormClosing);
                    }
                    item = eAmount;
                }
                // The editor receives every line of the bill together with the selected line.
                item.LoadData(DataTable.Select(), dr);
                OpenChild(item);
                item.OnActive();
            }
        }


        /// <summary>
        /// Reloads the grid after any edit form closes, whatever the dialog result, so changed
        /// lines show up.
        /// </summary>
        private void eQty_FormClosing(object sender, FormClosingEventArgs e)
        {
            OffPosEdit inQty = (OffPosEdit)sender;
            OnRefresh();
        }

        private void F11()
        {
            // The date form is created once and reloaded with the current bill date each time it
            // opens.
            if (posDate == null)
            {
                posDate = new PosDate();
            }
            posDate.LoadDate(BillDate);
            OpenChild(posDate);
        }

        /// <summary>
        /// Backed by the read-only text box, so the displayed id and the id used in SQL are always
        /// the same.
        /// </summary>
        public String MasterId
        {
            get { return txMasterId.Text; }
            set { txMasterId.Text = value; }
        }
        public string BillDate { get { return txBillDate.Text; } set { txBillDate.Text = value; } }

        private void F12()
        {
            OpenChild(inVip);
            inVip.txInput.Focus();
        }


        /// <summary>
        /// Returns an empty array instead of querying an empty table.
        /// </summary>
        private DataRow[] DataSelect(String filter)
        {
            if (DataTable.Rows.Count > 0)
                return DataTable.Select(filter);
            else
                return new DataRow[0];
        }

        /// <summary>
        /// Builds one script: set the header's salesperson text, delete the bill's salesperson
        /// rows, and insert one row per entry with its discount. The doubled braces '{{0}}' survive
        /// the inner Format as {0}, which SDF.ExecuteNonQuery then fills with MasterId; an entry
        /// "E1" with 50 becomes "insert ... values('{0}','E1', 50);".
        /// </summary>
        public void ShowEmp(Dictionary<string, decimal> emps, string name)
        {
            List<string> sql = new List<string>();
            sql.Add("update busretail set emps='" + SqlStr(name) + "' where masterid='{0}';");
            sql.Add("delete from busretaildtemp where masterid='{0}';");
            if (emps != null)
            {
                foreach (string key in emps.Keys)
                {
                    sql.Add(string.Format("insert into busretaildtemp(masterid,emp,discount) values('{{0}}','{0}', {1});", SqlStr(key), emps[key]));
                }
            }
            SDF.ExecuteNonQuery(Func.JoinX(sql), MasterId);
            txEmps.Text = name;
        }

        /// <summary>
        /// The VIP number is shown and stored on the current bill header.
        /// </summary>
        public void ShowVip(string vipno)
        {
            txVipNo.Text = vipno;
            SDF.ExecuteNonQuery("update busretail set vipno='{0}' where masterid='{1}'", SqlStr(vipno), MasterId);
        }



        /// <summary>
        /// Creates the payment form on demand and attaches the closing handler exactly once per
        /// instance. OpenPay disposes and nulls inPay after each sale, so the next sale gets a new
        /// form.
        /// </summary>
        public OffPosPay OffPosPay
        {
            get
            {
                if (inPay == null)
                {
                    inPay = new OffPosPay();
                    inPay.FormClosing += new FormClosingEventHandler(inPay_FormClosing);
                }
                return inPay;
            }
        }

        private void btStore_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Closes the main form when the store dialog returns OK.
        /// </summary>
        private void PosStore_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (store.DialogResult == DialogResult.OK) Close();
        }

        /// <summary>
        /// Function keys are handled only while plChild holds no controls, so keys pressed while a
        /// child panel is open do not start another action. Alt+Enter opens the cash drawer.
        /// </summary>
        private void PosMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
            {
                if (plChild.Controls.Count == 0)
                    ItemClicked(e.KeyCode.ToString());
            }
            else if (e.Alt && e.KeyCode == Keys.Return)
            {
                Func.POSDrawCash(this);
            }
        }

        #endregion

        #region 2019-04-16

        /// <summary>
        /// Items are dispatched by their name without the "bt" prefix. Up and Re do the same as the
        /// F1 menu's upload and retail query items.
        /// </summary>
        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                switch (e.ClickedItem.Name.Substring(2))
                {
                    case "AddSku":
                        OnAddSku();
                        break;
                    case "SelAll":
                        selAll = !selAll;
                        e.ClickedItem.Image = selAll ? Resources._checked : Resources._unchecked;
                        // Toggles the check box on data rows only, skipping header row 0 and the
                        // totals row.
                        for (int x = 1; x < grid1.Rows - 1; x++) grid1.Cell(x, 1).Text = selAll ? "1" : "0";
                        break;
                    case "Refresh":
                        OnRefresh();
                        break;
                    case "AddSkus":
                        OnAddSkus();
                        break;
                    case "Del":
                        OnDelete();
                        break;
                    case "Max":
                        OffFormMain.Instance.FrmMaxMin();
                        break;
                    case "Up":
                        DoUpload(userWait1);
                        break;
                    case "Re":
                        OffFormMain.Instance.OpenMdi(OffPosRetail.Instance);
                        break;
                }
            } catch (Exception error)
            {
                ShowWarning(error);
            }
        }

        /// <summary>
        /// The scanned text is upper-cased, trimmed and passed through Func.ToDBC before lookup; an
        /// empty scan is ignored.
        /// </summary>
        public void OnAddSku()
        {
            string sku = Func.ToDBC(txSku.Text.ToUpper().Trim());
            if (String.IsNullOrEmpty(sku)) return;
            //判断寻码规则 2019-06-09
            int sub = FM.GetSysInt(4051);
            string ms = "";
            // When setting 4051 is positive and the code is at least 4052 characters long, the
            // full code is kept in ms, the last 4051 characters are cut off, and any leading
            // characters found in the 4053 set are trimmed. With 4, 10 and "0", "00ABC12345"
            // becomes "00ABC1" and then "ABC1".
            if (sub > 0)
            {
                int iLen = FM.GetSysInt(4052);
                string section = FM.GetSysVar(4053);
                if (sku.Length >= iLen)
                {
                    ms = sku;
                    sku = sku.Substring(0, sku.Length - sub);
                    if (section != "") sku = sku.TrimStart(section.ToCharArray());
                }
            }
            DataRow dr = SDB.ExecuteDataRow("select * from defsku where sku='{0}'", SqlStr(sku));
            if (dr == null)
            {
                Func.Ding(false);
                txSku.SelectAll();
                txSku.Focus();
                // Unknown codes beep a failure, keep the text selected for rescanning, and insert
                // nothing.
                ShowWarning(sku + Func.StrConv(" 条码不存在或已作废！"));
            }
            else
            {
                int qty = 1;
                if (StatusDt == 8) qty = -1;
                if (StatusDt == 16) qty = 0;
                string insertSQL = GetInsertSql(dr, sku, qty);
                // A kept full code is recorded in busretaildtms. Repeating the same full code on
                // one bill violates that table's key, and the call throws before DtSave runs.
                if (ms != "") insertSQL += String.Format(";insert into busretaildtms(masterid,sku,mastercode) values('{0}','{1}','{2}')", MasterId, SqlStr(sku), SqlStr(ms));
                SDF.ExecuteNonQuery(insertSQL);
                // Recomputes the amounts of every line of this SKU on the bill, including the new
                // one.
                DtSave(sku, 0);
                Func.Ding(true);
                SetFocus();
            }
        }
        /// <summary>
        /// Starts from the retail price and checks promotions matched by attribute, SKU and style.
        /// A promotion counts when today's yyyyMMdd lies within its date range and it covers all
        /// stores or lists this store. The lowest resulting price wins and a later tie never
        /// replaces an earlier one; with no match, ONEID is written as SQL null.
        /// </summary>
        public string GetInsertSql(DataRow dr, string sku, int qty)
        {
            decimal dprice = Func.ConvertMoney(dr["dprice"]);
            decimal fprice = dprice;
            string oneid = "null";
            string oneName = "";
            //取sku新专场
            foreach (string cond in new string[] { "ATTRIB", "SKU", "STYLE" })
            {
                // The {3} placeholder picks both the rule table (defposoneattrib, defposonesku or
                // defposonestyle) and the column compared with the item's value.
                string strsql = string.Format("select a.id,a.disname,c.distype, c.EXECONTENT from defposone a, defposone{3} c where '{0}' between a.datebeg and a.dateend and (a.allstore=1 or exists(select 1 from defposonestore b where a.id=b.masterid and b.store='{1}')) and a.id=c.masterid and c.{3}='{2}'", System.DateTime.Today.ToString("yyyyMMdd"), SqlStr(Store), SqlStr(dr[cond]), cond);
                DataTable dtone = SDB.ExecuteDataSet(strsql).Tables[0];
                foreach (DataRow drone in dtone.Rows)
                {
                    decimal price = GetDisType(Func.ConvertInt(drone["DISTYPE"]), dprice, Func.ConvertMoney(drone["EXECONTENT"]));
                    // For example, a retail price of 200 with a type 1 rule of 80 gives 160 and a
                    // plain cut of 50 gives 150, so 150 and that promotion's id and name are kept.
                    if (fprice > price) { fprice = price; oneid = drone["ID"].ToString(); oneName = drone["DisName"].ToString(); }
                }
            }
            return string.Format("insert into busretaildt(masterid,sku,skuname,style,attrib,qty,dprice,fprice,status,oneid,onename) values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}',{9},'{10}')", MasterId, SqlStr(sku), SqlStr(dr["skuname"]), SqlStr(dr["style"]), SqlStr(dr["attrib"]), qty, dr["dprice"], fprice, StatusDt, oneid, SqlStr(oneName));
        }
        /// <summary>
        /// Type 1 takes a percentage of the price, type 2 uses exec as the price itself, and any
        /// other type subtracts exec. With price 200 and exec 80, these give 160, 80 and 120.
        /// </summary>
        private decimal GetDisType(int DISTYPE, decimal price, decimal exec)
        {
            switch (DISTYPE)
            {
                //1：折扣   
                //2：正价特价  
                //3：直降   
                default:
                    return price - exec;
                case 2:
                    return exec;
                case 1:
                    return price * exec / 100;
            }
        }

        private static string SqlStr(object value)
        {
            // Null becomes an empty string, and single quotes are doubled for use inside SQL
            // string literals.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Rows-2 is the last data row, because the totals row is last, so focus lands on the line
        /// just scanned.
        /// </summary>
        public void SetFocus()
        {
            txSku.Text = "";
            txSku.Focus();
            OnRefresh();
            grid1.Cell(grid1.Rows - 2, 2).SetFocus();
        }

        /// <summary>
        /// A positive obj selects a single line by ID; otherwise all lines of the current bill are
        /// updated, narrowed by SKU when one is given. FAMOUNT rounds fprice × qty to cents: for
        /// example, 33.3333 × 3 gives 100.00. Status 16 lines use 1 as their quantity.
        /// </summary>
        public void DtSave(string sku, object obj)
        {
            int iPos = Func.ConvertInt(obj);
            string wh = iPos > 0 ? "ID=" + iPos : "masterid='" + MasterId + "'";
            if (!string.IsNullOrEmpty(sku)) wh += " and sku='" + SqlStr(sku) + "'";
            SDF.ExecuteNonQuery("update busretaildt set damount=dprice*case status when 16 then 1 else qty end, famount=round(fprice*case status when 16 then 1 else qty end,2) where " + wh);

        }

        public void OnRefresh()
        {
            int row = grid1.ActiveCell.Row;
            // The first query returns the lines in scan order, and a zero retail price gives a
            // discount of 0 instead of a division. The second query returns a single totals row
            // laid out in the same column positions.
            DataSet ds = SDF.ExecuteDataSet("select 0 chk, sku,skuname,qty,dprice,case dprice when 0 then 0 else fprice/dprice end DISCOUNT,fprice, FAMOUNT, DAMOUNT, status, onename, style, attrib, ID from busretaildt where masterid='{0}' order by createtime; select 0 chk, null,null,sum(qty) QTY,null,null,null, sum(FAMOUNT) FAMOUNT, sum(DAMOUNT) DAMOUNT from busretaildt where masterid='{0}'", MasterId);
            DataTable = ds.Tables[0];
            grid1.Rows = 1;
            foreach (DataRow dr in DataTable.Rows)
            {
                List<object> row1 = new List<object>(dr.ItemArray);
                // Index 9 is the status column; its code is replaced by its display text from
                // FM.StatusDts.
                row1[9] = FM.StatusDts[row1[9]];
                grid1.AddItem(String.Join("\t", row1.ConvertAll<string>(x => x.ToString()).ToArray()), false);
            }
            DataRow dr2 = ds.Tables[1].Rows[0];
            List<object> row2 = new List<object>(dr2.ItemArray);
            // The totals row is always appended last, which is why the rest of the form treats
            // grid row Rows-1 as not selectable.
            grid1.AddItem(String.Join("\t", row2.ConvertAll<string>(x => x.ToString()).ToArray()), false);

            grid1.Refresh();
            // The previous selection is restored only if that row number is still a data row.
            if (row > 0 && row < grid1.Rows - 1) grid1.Cell(row, 2).SetFocus();
        }

        /// <summary>
        /// Deletes every ticked line by the ID in column 14. With nothing ticked, it falls back to
        /// the active row when that row is a data row. All deletes run as one script after the
        /// cashier confirms.
        /// </summary>
        public void OnDelete()
        {
            if (ShowQuestion("确定要删除选中项？"))
            {
                List<string> l = new List<string>();
                for (int x = 1; x < grid1.Rows - 1; x++)
                    if (grid1.Cell(x, 1).Text == "1")
                        l.Add(string.Format("delete busretaildt where id={0};", grid1.Cell(x, 14).Text));
                if (l.Count == 0 && grid1.ActiveCell.Row > 0 && grid1.ActiveCell.Row < grid1.Rows - 1)
                    l.Add(string.Format("delete busretaildt where id={0};", grid1.Cell(grid1.ActiveCell.Row, 14).Text));
                if (l.Count > 0)
                {
                    SDF.ExecuteNonQuery(Func.Join(l, ""));
                    OnRefresh();
                }
            }
        }

        OffPosAddSku _addSku;
        /// <summary>
        /// The add form is created once and reused.
        /// </summary>
        public void OnAddSkus()
        {
            if (_addSku == null)
            {
                _addSku = new OffPosAddSku();
            }
            OpenChild(_addSku);
        }
        private void txSku_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter in the scan box adds the item, and errors such as a duplicate full code
                // become warnings.
                if (e.KeyCode == Keys.Return)
                {
                    OnAddSku();
                }
            }
            catch (Exception error)
            {
                ShowWarning(error);
            }
        }
        private void btUpload_Click(object sender, EventArgs e)
        {
            DoUpload(userWait1);
        }
        /// <summary>
        /// Counts submitted bills that are neither uploaded nor deleted and asks for confirmation.
        /// When DB.TOKEN is empty, it logs in first and sets OffPos on the user. It returns after
        /// the question whether or not the user agreed; the warning appears only when the count is
        /// zero.
        /// </summary>
        public void DoUpload(UserWait userWait1)
        {
            try
            {
                //上传所有未上传零售单
                int cnt = Func.ConvertInt(SDF.ExecuteScalar("select count(1) from busretail where status=2 and isup=0 and isdel=0"));
                if (cnt > 0)
                {
                    if (ShowQuestion(Func.StrConv("确认要上传 {0} 条零售单？"), cnt))
                    {
                        int i, suc;
                        if (String.IsNullOrEmpty(DB.TOKEN) ){ CheckLogin.Login(); FormBase.User.OffPos = true; }
                        i = 0; suc = 0;
                        userWait1.RunAync(delegate() {
                            // Bills are sent oldest submission first, each in its own try, so one
                            // failure does not stop the rest.
                            DataSet ds = SDF.ExecuteDataSet("select masterid from busretail where status=2 and isup=0 and isdel=0 order by submitdate");
                            DataSet ds2;
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                try
                                {
                                    userWait1.ShowMessage(String.Format(Func.StrConv("上传 {0}/{1} 条零售单"), ++i, cnt));
                                    // Each bill is read as seven tables in a fixed order: header,
                                    // lines, payments, two empty payment-shaped tables,
                                    // salespeople, and full scanned codes. The XML of the result
                                    // of Func.GetMin on that set goes to impstr_busretail.
                                    ds2 = SDF.ExecuteDataSet(@"select MASTERID,BILLDATE,STORE,VIPNO,REMARK,STATUS,0 ISBATCH,0 ISFEE, 0 ISANTI, submiter CREATER, convert(nchar(19),createtime,120) CREATETIME, SUBMITER, convert(nchar(19),SUBMITDATE,120) SUBMITDATE from busretail where masterid='{0}'; select SKU,QTY,DPRICE,DPRICE as RPRICE, FPRICE, STATUS,ONEID, 0 QTYRET,0 STATUSORD, convert(nchar(19),createtime,120) CREATETIME from busretaildt where masterid='{0}'; select PAYTYPENAME,AMOUNT from busretaildtpay where masterid='{0}'; select PAYTYPENAME,AMOUNT from busretaildtpay where 1=0; select PAYTYPENAME,AMOUNT from busretaildtpay where 1=0; select EMP, DISCOUNT from busretaildtemp where masterid='{0}'; select sku,mastercode from busretaildtms where masterid='{0}'", dr[0]);
                                    DB.ExecuteNonQuery("impstr_busretail", FormBase.User.CID, Func.GetMin(ds2).GetXml());
                                    SDF.ExecuteNonQuery("update busretail set isup=1, uptime=getdate() where masterid='{0}'", dr[0]);
                                    suc++;
                                }
                                catch (Exception error)
                                {
                                    //服务端已存在该单据
                                    if (error.Message.Contains("单据已存在！"))
                                    {
                                        // A bill the server reports as already existing is marked
                                        // uploaded so it is not sent again, but it still counts as
                                        // a failure in the final message.
                                        SDF.ExecuteNonQuery("update busretail set isup=1, uptime=getdate() where masterid='{0}'", dr[0]);
                                    }
                                    userWait1.ShowMessage(error.Message, 0.5);
                                }
                            }
                        }, delegate()
                        {
                            // Failures are cnt minus successes. If the uploader sits on the retail
                            // query form, that form's search is rerun to show the new upload
                            // flags.
                            ShowMessage(Func.StrConv("上传零售单成功 {0} 条，失败 {1} 条"), suc, cnt - suc);
                            if (userWait1.FindForm() is OffPosRetail)  ((OffPosRetail)userWait1.FindForm()).OnSearch();
                        });
                    }
                    return;
                }
                ShowWarning("没有未上传的零售单！");
            }
            catch (Exception error)
            {
                ShowWarning(error);
            }
        }

        private void btRetail_Click(object sender, EventArgs e)
        {
            // Opens the shared retail query form inside the main window.
            OffFormMain.Instance.OpenMdi(OffPosRetail.Instance);
        }
        #endregion

        #region 2019-07-17
        /// <summary>
        /// Applies the same styling as the private CreateGrid to another grid, using the caller's
        /// captions, widths, alignment codes and formats. Every array must be at least as long as
        /// ts. Unlike the private version, it unlocks the grid, adds no check box column, and does
        /// not translate captions.
        /// </summary>
        public void CreateGrid(FlexCell.Grid grid, string[] ts, int[] ws, int[] rs, string[] fs)
        {
            grid.DefaultRowHeight = 32;
            grid.DisplayFocusRect = false;
            grid.BackColor = Color.White;
            grid.SelectionBorderColor = Color.White;
            grid.BackColorBkg = Color.White;
            grid.BackColorSel = Const.READONLY;
            grid.BackColorActiveCellSel = Const.READONLY;
            grid.Locked = false;
            grid.ExtendLastCol = false;
            grid.MultiSelect = false;
            grid.PageSetup.PrintFixedRow = true;
            grid.AllowUserResizing = ResizeEnum.flexResizeBoth;
            grid.Font = new System.Drawing.Font("宋体", 11f);
            grid.DefaultFont = new System.Drawing.Font("宋体", 11f);
            grid.DisplayRowNumber = grid.DisplayRowArrow = true;
            grid.SelectionMode = SelectionModeEnum.flexSelectionByRow;
            grid.AllowUserSort = false;
            grid.Rows = 1;
            grid.Column(0).Width = 33;
            grid.Cols = ts.Length + 1;
            for (int i = 0; i < ts.Length; i++)
            {
                Column co = grid.Column(i + 1);
                co.Locked = true;
                co.Width = (short)ws[i];
                co.Alignment = (AlignmentEnum)(short)rs[i];
                co.FormatString = fs[i];
                if (!String.IsNullOrEmpty(fs[i])) co.Mask = MaskEnum.flexMaskNumeric;
                grid.Cell(0, i + 1).Text = ts[i];
            }
        }
        #endregion
    }
}
