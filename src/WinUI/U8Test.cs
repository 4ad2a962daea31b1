/*
 * Moves business records between the local database and a remote XML interface at URL. It pulls
 * vendor and stock-in data into local stored procedures, and pushes inventory, customer,
 * department, sale, adjustment and receipt records out; sale, adjustment and receipt documents are
 * then audited with further calls. Local rows come from paged stored procedures called through DB,
 * each row is poured into an XML template, and PostHttp posts it and returns the reply, which
 * LogRow, LogVerify and LogSum turn into log lines. Templates are formatted twice: first with row
 * values, where doubled braces survive as {0}, {1} and {2}, then inside PostHttp with SENDER,
 * MAKER or a built body. OnLoad must run first, because it fills URL, SENDER, MAKER and GIFT,
 * which every request reads; buttons run one step with the range and code on screen, while the
 * timer runs the main steps in a fixed order from dtLast to now and stores the new end time.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using Normetro.Frame.Common;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using MSXML2;
using System.Web;

namespace Normetro.Frame.WinUI
{   
    /// <summary>
    /// Each step method takes its range and code as parameters rather than reading controls, which
    /// lets button_Click and timer1_Tick call the same methods with different inputs.
    /// </summary>
    public class U8Test : FormBase
    {
        private Button btGetProvide;
        private DateTimePicker dtBeg;
        private Label label1;
        private Label label2;
        private TextBox txCode;
        private GroupBox gbMain;
        private DateTimePicker dtEnd;
        private Label label3;
        private IContainer components;
        private Panel plChild;
        private GroupBox groupBox1;
        /// <summary>
        /// Run interval in minutes, limited by the designer to 1–24 and defaulting to 5;
        /// btAuto_Click converts it to milliseconds and stores it in sysparm 3335.
        /// </summary>
        private NumericUpDown txSpan;
        /// <summary>
        /// Start of the next automatic window, loaded from system variable 3336 in OnLoad and moved
        /// to each run's end time by timer1_Tick.
        /// </summary>
        private DateTimePicker dtLast;
        private Label label5;
        private Label label4;
        private Button btAuto;
        private Button btSetStore;
        private Button btSetStyle;
        private Button btSetAdj;
        private Button btSetSale;
        private Button btGetPur;
        private Button btSetBuerAdd;
        private Button btSetDept;
        private Button btSetBuyerMin;
        /// <summary>
        /// Drives automatic runs; only btAuto_Click enables it, and btAuto_Click and Dispose
        /// disable it.
        /// </summary>
        private Timer timer1;
        private UserWait userWait1;
        /// <summary>
        /// Single day used by the two retail-sum buttons instead of the dtBeg/dtEnd range; OnLoad
        /// sets it to yesterday.
        /// </summary>
        private DateTimePicker dtDay;
        private Button btSetRetailSum_Create;
        private Button btSetRetailSum;
        private Button btSetRetail;
        /// <summary>
        /// Endpoint for every PostHttp call, read from system variable 3330 in OnLoad; it stays
        /// null until then, and WebRequest.Create throws on null.
        /// </summary>
        private string URL;
        /// <summary>
        /// Fills the sender attribute ({0} in PostHttp's pass) of every request, and is also passed
        /// with CID to the local SET procedures.
        /// </summary>
        private string SENDER;
        /// <summary>
        /// Fills the {1} slot of add requests, where the templates use it as maker, operator,
        /// verifier or create/modify person.
        /// </summary>
        private string MAKER;
        /// <summary>
        /// Sale type written into the header of the zero-price sale subsets (ids suffixed -2 and
        /// -3) in SetSale.
        /// </summary>
        private string GIFT;
        /// <summary>
        /// Upper bound on pages fetched per paged stored procedure; the loops stop earlier at the
        /// first empty page, so there are at most 500 calls per procedure per run.
        /// </summary>
        private int PAGEMAX = 500;
        /// <summary>
        /// Builds the controls only; the request settings stay null until OnLoad runs.
        /// </summary>
        public U8Test()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Form designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btGetProvide = new System.Windows.Forms.Button();
            this.dtBeg = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txCode = new System.Windows.Forms.TextBox();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txSpan = new System.Windows.Forms.NumericUpDown();
            this.dtLast = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btAuto = new System.Windows.Forms.Button();
            this.dtEnd = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.dtDay = new System.Windows.Forms.DateTimePicker();
            this.btSetAdj = new System.Windows.Forms.Button();
            this.btSetRetailSum = new System.Windows.Forms.Button();
            this.btSetRetailSum_Create = new System.Windows.Forms.Button();
            this.btSetBuyerMin = new System.Windows.Forms.Button();
            this.btSetBuerAdd = new System.Windows.Forms.Button();
            this.btSetSale = new System.Windows.Forms.Button();
            this.btSetDept = new System.Windows.Forms.Button();
            this.btSetStore = new System.Windows.Forms.Button();
            this.btSetStyle = new System.Windows.Forms.Button();
            this.btGetPur = new System.Windows.Forms.Button();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.btSetRetail = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).BeginInit();
            this.SuspendLayout();
            // 
            // btGetProvide
            // 
            this.btGetProvide.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGetProvide.Location = new System.Drawing.Point(26, 120);
            this.btGetProvide.Name = "btGetProvide";
            this.btGetProvide.Size = new System.Drawing.Size(123, 32);
            this.btGetProvide.TabIndex = 0;
            this.btGetProvide.Text = "获取供应商";
            this.btGetProvide.UseVisualStyleBackColor = true;
            this.btGetProvide.Click += new System.EventHandler(this.button_Click);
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
            this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(24, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 27);
            this.label2.TabIndex = 3;
            this.label2.Text = "编号：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txCode
            // 
            this.txCode.Location = new System.Drawing.Point(146, 77);
            this.txCode.Name = "txCode";
            this.txCode.Size = new System.Drawing.Size(325, 21);
            this.txCode.TabIndex = 4;
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.groupBox1);
            this.gbMain.Controls.Add(this.dtEnd);
            this.gbMain.Controls.Add(this.label3);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.txCode);
            this.gbMain.Controls.Add(this.dtDay);
            this.gbMain.Controls.Add(this.dtBeg);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.btSetAdj);
            this.gbMain.Controls.Add(this.btSetRetail);
            this.gbMain.Controls.Add(this.btSetRetailSum);
            this.gbMain.Controls.Add(this.btSetRetailSum_Create);
            this.gbMain.Controls.Add(this.btSetBuyerMin);
            this.gbMain.Controls.Add(this.btSetBuerAdd);
            this.gbMain.Controls.Add(this.btSetSale);
            this.gbMain.Controls.Add(this.btSetDept);
            this.gbMain.Controls.Add(this.btSetStore);
            this.gbMain.Controls.Add(this.btSetStyle);
            this.gbMain.Controls.Add(this.btGetPur);
            this.gbMain.Controls.Add(this.btGetProvide);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(720, 574);
            this.gbMain.TabIndex = 5;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "U8控制台";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txSpan);
            this.groupBox1.Controls.Add(this.dtLast);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btAuto);
            this.groupBox1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox1.Location = new System.Drawing.Point(35, 331);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 218);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "自动运行";
            // 
            // txSpan
            // 
            this.txSpan.Location = new System.Drawing.Point(255, 81);
            this.txSpan.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.txSpan.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.txSpan.Name = "txSpan";
            this.txSpan.Size = new System.Drawing.Size(120, 26);
            this.txSpan.TabIndex = 3;
            this.txSpan.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txSpan.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // dtLast
            // 
            this.dtLast.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtLast.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtLast.Location = new System.Drawing.Point(187, 45);
            this.dtLast.Name = "dtLast";
            this.dtLast.Size = new System.Drawing.Size(188, 26);
            this.dtLast.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(88, 88);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(161, 16);
            this.label5.TabIndex = 2;
            this.label5.Text = "运行间隔（分钟）：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(88, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(93, 16);
            this.label4.TabIndex = 2;
            this.label4.Text = "上次运行：";
            // 
            // btAuto
            // 
            this.btAuto.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btAuto.ForeColor = System.Drawing.Color.Red;
            this.btAuto.Location = new System.Drawing.Point(105, 130);
            this.btAuto.Name = "btAuto";
            this.btAuto.Size = new System.Drawing.Size(270, 61);
            this.btAuto.TabIndex = 0;
            this.btAuto.Text = "服务未启动，点击开始";
            this.btAuto.UseVisualStyleBackColor = true;
            this.btAuto.Click += new System.EventHandler(this.btAuto_Click);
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
            // dtDay
            // 
            this.dtDay.CalendarFont = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.dtDay.CustomFormat = "yyyy-MM-dd";
            this.dtDay.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.dtDay.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtDay.Location = new System.Drawing.Point(26, 289);
            this.dtDay.Name = "dtDay";
            this.dtDay.Size = new System.Drawing.Size(123, 26);
            this.dtDay.TabIndex = 1;
            // 
            // btSetAdj
            // 
            this.btSetAdj.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetAdj.Location = new System.Drawing.Point(26, 236);
            this.btSetAdj.Name = "btSetAdj";
            this.btSetAdj.Size = new System.Drawing.Size(123, 32);
            this.btSetAdj.TabIndex = 0;
            this.btSetAdj.Text = "上传调整单";
            this.btSetAdj.UseVisualStyleBackColor = true;
            this.btSetAdj.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetRetailSum
            // 
            this.btSetRetailSum.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetRetailSum.Location = new System.Drawing.Point(326, 283);
            this.btSetRetailSum.Name = "btSetRetailSum";
            this.btSetRetailSum.Size = new System.Drawing.Size(167, 32);
            this.btSetRetailSum.TabIndex = 0;
            this.btSetRetailSum.Text = "上传零售单合计";
            this.btSetRetailSum.UseVisualStyleBackColor = true;
            this.btSetRetailSum.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetRetailSum_Create
            // 
            this.btSetRetailSum_Create.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetRetailSum_Create.Location = new System.Drawing.Point(161, 283);
            this.btSetRetailSum_Create.Name = "btSetRetailSum_Create";
            this.btSetRetailSum_Create.Size = new System.Drawing.Size(157, 32);
            this.btSetRetailSum_Create.TabIndex = 0;
            this.btSetRetailSum_Create.Text = "生成零售单合计";
            this.btSetRetailSum_Create.UseVisualStyleBackColor = true;
            this.btSetRetailSum_Create.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetBuyerMin
            // 
            this.btSetBuyerMin.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetBuyerMin.Location = new System.Drawing.Point(297, 236);
            this.btSetBuyerMin.Name = "btSetBuyerMin";
            this.btSetBuyerMin.Size = new System.Drawing.Size(163, 32);
            this.btSetBuyerMin.TabIndex = 0;
            this.btSetBuyerMin.Text = "上传经销商扣款单";
            this.btSetBuyerMin.UseVisualStyleBackColor = true;
            this.btSetBuyerMin.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetBuerAdd
            // 
            this.btSetBuerAdd.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetBuerAdd.Location = new System.Drawing.Point(161, 236);
            this.btSetBuerAdd.Name = "btSetBuerAdd";
            this.btSetBuerAdd.Size = new System.Drawing.Size(123, 32);
            this.btSetBuerAdd.TabIndex = 0;
            this.btSetBuerAdd.Text = "上传收款单";
            this.btSetBuerAdd.UseVisualStyleBackColor = true;
            this.btSetBuerAdd.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetSale
            // 
            this.btSetSale.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetSale.Location = new System.Drawing.Point(161, 180);
            this.btSetSale.Name = "btSetSale";
            this.btSetSale.Size = new System.Drawing.Size(152, 32);
            this.btSetSale.TabIndex = 0;
            this.btSetSale.Text = "上传销售单";
            this.btSetSale.UseVisualStyleBackColor = true;
            this.btSetSale.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetDept
            // 
            this.btSetDept.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetDept.Location = new System.Drawing.Point(429, 120);
            this.btSetDept.Name = "btSetDept";
            this.btSetDept.Size = new System.Drawing.Size(125, 32);
            this.btSetDept.TabIndex = 0;
            this.btSetDept.Text = "上传部门档案";
            this.btSetDept.UseVisualStyleBackColor = true;
            this.btSetDept.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetStore
            // 
            this.btSetStore.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetStore.Location = new System.Drawing.Point(297, 120);
            this.btSetStore.Name = "btSetStore";
            this.btSetStore.Size = new System.Drawing.Size(126, 32);
            this.btSetStore.TabIndex = 0;
            this.btSetStore.Text = "上传客户档案";
            this.btSetStore.UseVisualStyleBackColor = true;
            this.btSetStore.Click += new System.EventHandler(this.button_Click);
            // 
            // btSetStyle
            // 
            this.btSetStyle.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetStyle.Location = new System.Drawing.Point(161, 120);
            this.btSetStyle.Name = "btSetStyle";
            this.btSetStyle.Size = new System.Drawing.Size(123, 32);
            this.btSetStyle.TabIndex = 0;
            this.btSetStyle.Text = "上传存货档案";
            this.btSetStyle.UseVisualStyleBackColor = true;
            this.btSetStyle.Click += new System.EventHandler(this.button_Click);
            // 
            // btGetPur
            // 
            this.btGetPur.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btGetPur.Location = new System.Drawing.Point(26, 180);
            this.btGetPur.Name = "btGetPur";
            this.btGetPur.Size = new System.Drawing.Size(123, 32);
            this.btGetPur.TabIndex = 0;
            this.btGetPur.Text = "获取采购单";
            this.btGetPur.UseVisualStyleBackColor = true;
            this.btGetPur.Click += new System.EventHandler(this.button_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(9, 23);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(708, 548);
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
            this.userWait1.Size = new System.Drawing.Size(720, 574);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // btSetRetail
            // 
            this.btSetRetail.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetRetail.Location = new System.Drawing.Point(326, 180);
            this.btSetRetail.Name = "btSetRetail";
            this.btSetRetail.Size = new System.Drawing.Size(167, 32);
            this.btSetRetail.TabIndex = 0;
            this.btSetRetail.Text = "上传零售单";
            this.btSetRetail.UseVisualStyleBackColor = true;
            this.btSetRetail.Click += new System.EventHandler(this.button_Click);
            // 
            // U8Test
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(726, 580);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Name = "U8Test";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        public override void OnLoad()
        {
            // The manual range ends at tomorrow's midnight by default, so a range that starts
            // earlier today includes all of today's changes.
            this.dtEnd.Value = System.DateTime.Today.AddDays(1);
            FM.RemoveVar(3330, 3331, 3332,3339);
            URL = FM.GetSysVar(3330);
            SENDER = FM.GetSysVar(3331);
            MAKER = FM.GetSysVar(3332);
            GIFT = FM.GetSysVar(3339);
            // Last-run time stored by timer1_Tick under 3336; ConvertDate is given DateTime.Now as
            // its alternative value.
            dtLast.Value = Func.ConvertDate(FM.GetSysVar(3336), DateTime.Now);
            dtDay.Value = System.DateTime.Today.AddDays(-1);   
        }
  
        /// <summary>
        /// Posts an empty body synchronously (the third open argument is false) through the MSXML2
        /// COM client to a fixed localhost address and reads the reply text. It then releases the
        /// COM object, and any exception is logged under TEST.
        /// </summary>
        private void Test()
        {
            try
            {
                string xml = "";
                MSXML2.XMLHTTPClass xhr = new MSXML2.XMLHTTPClass();
                xhr = new MSXML2.XMLHTTPClass();
                xhr.open("POST", "http://localhost/u8eai/import.asp", false, null, null);
                xhr.send(xml);//把数据发送到 应用程序当中。
                //服务器处理完毕后返回到这里。
                string str = xhr.responseText;
                Marshal.FinalReleaseComObject(xhr);//把这个对象从内存当中清除掉。
            }
            catch (Exception ex)
            {
                Logger("TEST", ex.Message);
            }
        }
        /// <summary>
        /// Shared Click handler that identifies the button by comparing references with sender.
        /// Range steps get dtBeg, dtEnd and the trimmed code; the retail-sum pair gets dtDay, and
        /// the upload also gets the code. In GetProvide and GetPur a non-empty code replaces the
        /// date filter with an exact match, while the other steps pass it on to their stored
        /// procedures.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            string code = this.txCode.Text.Trim();
            if (sender == btGetProvide)
                GetProvide(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetStyle)
                SetStyle(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetStore)
                SetStore(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetDept)
                SetDept(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btGetPur)
                GetPur(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetSale)
                SetSale(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetAdj)
                SetAdj(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetBuerAdd)
                SetBuyerAdd(dtBeg.Value, dtEnd.Value, code);
            else if (sender == btSetBuyerMin)
                SetBuyerMin(dtBeg.Value, dtEnd.Value, code);
            else if (sender == this.btSetRetail)
                SetRetail(dtBeg.Value, dtEnd.Value, code);
            else if (sender == this.btSetRetailSum_Create)
                SetRetailSum_Create(dtDay.Value);
            else if (sender == this.btSetRetailSum)
                SetRetailSum(dtDay.Value, code);
            // Runs on the UI thread after whichever step was chosen has returned; every dispatched
            // step catches its own exceptions, so this is reached even when the step failed.
            FormMain.Instance.OpenModule(1562);
        }

        #region HTTP请求
        /// <summary>
        /// Formats the template with args, posts it as UTF-8 XML to URL and returns the whole reply
        /// as text. Because string.Format runs here, any literal brace left in sql must be doubled.
        /// Values in args are inserted as they stand, so a line body passed as an argument is not
        /// formatted a second time. For example, QuerySale passes SENDER and a masterid, which land
        /// in {0} and {1}.
        /// </summary>
        public string PostHttp(string sql, params string[] args)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.ContentType = "application/xml";
            request.Method = "POST";
            // 20-second limit; a timeout reaches the caller's catch as a WebException.
            request.Timeout = 20000;
            // A placeholder with no matching argument throws FormatException here, before any
            // network traffic.
            byte[] buffer = Encoding.UTF8.GetBytes(string.Format(sql, args));
            request.ContentLength = buffer.Length;
            using (Stream requestStream = request.GetRequestStream()) requestStream.Write(buffer, 0, buffer.Length);
            // GetResponse throws WebException on an error status, so only successful replies are
            // read below.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string str = sr.ReadToEnd();
            response.Close();
            sr.Close();
            request.Abort();
            response.Close();
            return str;
        }

        /// <summary>
        /// Pulls vendors through a sqlexe request and hands the returned rows to U8Provide_SET,
        /// whose scalar result is logged as the failure count.
        /// </summary>
        public void GetProvide(DateTime lastTime, DateTime endTime,string code)
        {
            try
            {
                // With an empty code the filter is modification time within the range; otherwise
                // it is an exact vendor code with single quotes doubled for the SQL literal, so
                // A'B becomes 'A''B'.
                string where = code == "" ? string.Format("dModifyDate between '{0}' and '{1}'",
                    lastTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    endTime.ToString("yyyy-MM-dd HH:mm:ss")) : string.Format("cvencode='{0}'", code.Replace("'", "''"));
                // {0} is SENDER and {1} the where clause; the column aliases PROVIDE, PROVIDENAME,
                // FULLNAME and PROVIDETYPE become the column names of the DataSet passed on.
                string xml = @"<?xml version=""1.0""?>
<ufinterface sender=""{0}"" receiver=""u8"" roottag=""sqlexe"" proc=""vendor"" codeexchanged=""n"" exportneedexch="""" paginate=""0"" maxdataitems=""20"" docid="""">
<sql value=""select cvencode PROVIDE,cvenname PROVIDENAME,cvenabbname FULLNAME,cvccode PROVIDETYPE from vendor where  {1}""></sql>
</ufinterface>";
                string res = PostHttp(xml, SENDER, where);
                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs or external references in the reply are not fetched while
                // loading; the same setting is used for every reply parsed in this class.
                doc.XmlResolver = null;
                doc.LoadXml(res);
                // LastChild is the root element, because the reply may begin with an XML
                // declaration; a root with no child means no data, and the step ends without
                // logging.
                if (doc.LastChild.FirstChild == null)
                    return;
                string cnt = doc.LastChild.FirstChild.OuterXml;
                // When the first child is an item element, the reply is a status reply rather than
                // data; it goes to LogRow and nothing is stored.
                if (cnt.StartsWith("<item"))
                {                   
                    LogRow("获取供应商", res);
                    return;
                }
                DataSet ds = Func.XML2DS(cnt);
                // A fragment that converts to no rows also ends the step without a summary.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
                // The whole DataSet goes to the procedure as one XML argument together with CID
                // and SENDER.
                int failed = Func.ConvertInt(DB.ExecuteScalar("U8Provide_SET", CID, SENDER, Func.GetXml(ds)));
                LogSum("获取供应商", lastTime, endTime, ds.Tables[0].Rows.Count, failed);
            }
            catch (Exception ex)
            {
                Logger("获取供应商", ex.Message);
            }
        }

        /// <summary>
        /// Runs twice, for voucher types "01" and "10". A sqlexe request first lists codes from
        /// rdrecord01 or rdrecord10, then each code is fetched in full through a StoreIn Query and
        /// stored with U8Pur_SET.
        /// </summary>
        public void GetPur(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                foreach (var proc in new string[] { "01", "10" })
                {           
                    // Same filter rule as GetProvide, applied to verify time or to an exact ccode.
                    string where = code == "" ? string.Format("dnverifytime between '{0}' and '{1}'",
                                        lastTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        endTime.ToString("yyyy-MM-dd HH:mm:ss")) : string.Format("ccode='{0}'", code.Replace("'", "''"));
                    string xml = @"<?xml version=""1.0""?>
<ufinterface sender=""{0}"" receiver=""u8"" roottag=""sqlexe"" proc=""vendor"" codeexchanged=""n"" exportneedexch="""" paginate=""0"" maxdataitems=""20"" docid="""">
<sql value=""select ccode PROVIDETYPE from rdrecord{1} where {2}""></sql>
</ufinterface>";
                    // proc fills {1}, so the table queried is rdrecord01 or rdrecord10.
                    string res = PostHttp(xml, SENDER, proc, where);
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(res);
                    // Here continue moves on to the next voucher type.
                    if (doc.LastChild.FirstChild == null) continue;
                    string cnt = doc.LastChild.FirstChild.OuterXml;
                    DataSet ds = Func.XML2DS(cnt);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) continue;
                    // The count is taken before the row loop because ds is reassigned for each
                    // detail reply below.
                    int cnt2 = ds.Tables[0].Rows.Count;
                    int failed = 0;
                    string title = "获取" + (proc == "01" ? "采购单" : "完工单");
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Built by concatenation rather than format: proc is inserted directly,
                        // while {0} and {1} are left for PostHttp, which fills them with SENDER
                        // and the code from column 0.
                        xml = @"<ufinterface sender=""{0}"" receiver=""u8"" roottag=""StoreIn"" proc=""Query"" codeexchanged=""n"" exportneedexch=""n"" paginate=""0"" ><StoreIn> <field display=""单据类型"" name=""cVouchType"" operation=""="" value=""" + proc + @""" logic=""and""/> <field display=""单据号"" name=""ccode"" operation=""="" value=""{1}"" logic=""""/></StoreIn></ufinterface>";
                        res = PostHttp(xml, SENDER, row[0].ToString());
                        doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(res);
                        // Inside the row loop, continue skips only this code.
                        if (doc.LastChild.FirstChild == null) continue;
                        cnt = doc.LastChild.FirstChild.OuterXml;
                        if (cnt.StartsWith("<item"))
                        {
                            LogRow(title, res);
                            continue;
                        }
                        ds = Func.XML2DS(cnt);
                        if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) continue;
                        // Each procedure call returns a failure count, and these are summed over
                        // the codes for LogSum.
                        failed += Func.ConvertInt(DB.ExecuteScalar("U8Pur_SET", CID, SENDER, Func.GetXml(ds)));
                    }
                    LogSum(title, lastTime, endTime, cnt2, failed);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends both voucher types and is logged under the purchase title.
                Logger("获取采购单", ex.Message);
            }

        }

        /// <summary>
        /// Pushes inventory records page by page from U8Style_Get. Each row becomes one add request
        /// sent with SENDER and MAKER, and LogRow counts the failed replies.
        /// </summary>
        public void SetStyle(DateTime lastTime, DateTime endTime,string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++ )
                {
                    // Pages are numbered from 1, with CID, the range and the code passed on
                    // unchanged.
                    DataSet ds = DB.ExecuteTrans("U8Style_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    // cnt counts rows fetched, not rows accepted.
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Row columns 0–12 fill the header by position, so U8Style_Get must return
                        // them in this order; column 6 fills every unit field. {{0}} and {{1}}
                        // become SENDER and MAKER in PostHttp. A row with fewer than 13 columns
                        // throws FormatException, which ends the whole step in the catch with no
                        // summary logged.
                        string xml = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""inventory"" proc=""add"" codeexchanged=""n"" exportneedexch=""n"">
<inventory>
<header>
    <code>{0}</code>
    <name>{1}</name>
    <sort_code>{2}</sort_code>
    <specs>{3}</specs>
    <unitgroup_code>{4}</unitgroup_code>
    <main_measure>{5}</main_measure>
    <assist_measure>{6}</assist_measure>
<puunit_code>{6}</puunit_code>
<saunit_code>{6}</saunit_code>
<stunit_code>{6}</stunit_code>
<caunit_code>{6}</caunit_code>
<cProductUnit>{6}</cProductUnit>
<cshopunit>{6}</cshopunit>
<InvAddCode>{7}</InvAddCode>
<cInvMnemCode>{8}</cInvMnemCode>
<main_supplier>{9}</main_supplier>    
<start_date>{10}</start_date>
<tax_rate>{11}</tax_rate>
<iimptaxrate>{12}</iimptaxrate>
    <sale_flag>1</sale_flag>
    <purchase_flag>1</purchase_flag>
    <selfmake_flag>1</selfmake_flag>
    <prod_consu_flag>0</prod_consu_flag>
    <in_making_flag>0</in_making_flag>
    <tax_serv_flag>0</tax_serv_flag>
    <suit_flag>0</suit_flag>
    <advance_period>0</advance_period>
    <qlty_guarantee_flag>0</qlty_guarantee_flag>
    <batch_flag>0</batch_flag>
    <entrust_flag>0</entrust_flag>
    <backlog_flag>0</backlog_flag>
    <discount_flag>0</discount_flag>
    <CreatePerson>{{1}}</CreatePerson>
    <ModifyPerson>{{1}}</ModifyPerson>
    <btrack>0</btrack>
    <bserial>0</bserial>
    <bbarcode>0</bbarcode>
    <unitgroup_type>0</unitgroup_type>
    <unitgroup_name>01</unitgroup_name>
    <ccomunitname>件</ccomunitname>
    <solitude>0</solitude>
    <specialties>0</specialties>
    <PropertyCheck>0</PropertyCheck>
    <bPlanInv>0</bPlanInv>
    <bProxyForeign>0</bProxyForeign>
    <bFeatureMatch>0</bFeatureMatch>
    <bATOModel>0</bATOModel>
    <bCheckItem>0</bCheckItem>
    <bPTOModel>0</bPTOModel>
    <bequipment>0</bequipment>
    <cPlanMethod>R</cPlanMethod>
    <bMPS>0</bMPS>
    <bROP>0</bROP>
    <bRePlan>0</bRePlan>
    <cSRPolicy>PE</cSRPolicy>
    <bBillUnite>0</bBillUnite>
    <bCutMantissa>0</bCutMantissa>
    <bInTotalCost>1</bInTotalCost>
    <iSupplyType>0</iSupplyType>
    <bOutInvDT>0</bOutInvDT>
    <bPeriodDT>0</bPeriodDT>
    <bBackInvDT>0</bBackInvDT>
    <bDTWarnInv>0</bDTWarnInv>
    <cshopunit>01</cshopunit>
    <bimportmedicine>0</bimportmedicine>
    <bfirstbusimedicine>0</bfirstbusimedicine>
    <bforeexpland>0</bforeexpland>
    <fconvertrate>1</fconvertrate>
    <binvmodel>0</binvmodel>
    
    <bexpsale>0</bexpsale>
    <bbommain>0</bbommain>
    <bbomsub>1</bbomsub>
    <bproductbill>0</bproductbill>
    <icheckatp>0</icheckatp>
    <bpiece>0</bpiece>
    <bsrvitem>0</bsrvitem>
    <bsrvfittings>0</bsrvfittings>
    <bspecialorder>0</bspecialorder>
    <btracksalebill>0</btracksalebill>
    <isurenesstype>1</isurenesstype>
    <binbyprocheck>1</binbyprocheck>
    <irequiretrackstyle>0</irequiretrackstyle>
    <ibomexpandunittype>1</ibomexpandunittype>
    <iexpiratdatecalcu>0</iexpiratdatecalcu>
    <finvciqexch>1</finvciqexch>
    <iwarrantyunit>0</iwarrantyunit>
    <bmaintenance>0</bmaintenance>
    <imaintenancecycleunit>0</imaintenancecycleunit>
    <binvkeypart>1</binvkeypart>
    <iacceptearlydays>999</iacceptearlydays>
    <bpuquota>0</bpuquota>
    <binvrohs>0</binvrohs>
    <bprjmat>0</bprjmat>
    <binvasset>0</binvasset>
    <bsrvproduct>0</bsrvproduct>
    <iacceptdelaydays>0</iacceptdelaydays>
    <idrawtype>0</idrawtype>
    <bSCkeyProjections>0</bSCkeyProjections>
    <iSupplyPeriodType>1</iSupplyPeriodType>
    <iAvailabilityDate>1</iAvailabilityDate>
    <bimport>0</bimport>
    <bsuitretail>0</bsuitretail>
    <bcoupon>0</bcoupon>
    <bstorecard>0</bstorecard>
    <bprocessproduct>0</bprocessproduct>
    <bprocessmaterial>0</bprocessmaterial>
    <froundfactor>0</froundfactor>
    <bchecksubitemcost>1</bchecksubitemcost>
    <bconsiderfreestock>1</bconsiderfreestock>
    <breceiptbydt>0</breceiptbydt>
    <bkccutmantissa>0</bkccutmantissa>
    <iPlanDefault>3</iPlanDefault>
    <iAllocatePrintDgt>4</iAllocatePrintDgt>
    <bCheckBatch>0</bCheckBatch>
    <bMngOldpart>0</bMngOldpart>
</header>
<body>
    <entry></entry>
</body>
</inventory>
</ufinterface>", EscapeRow(dr));
                        string res = PostHttp(xml,SENDER,MAKER);
                        // A reply with no item, or with succeed other than 0, adds one to failed.
                        LogRow("上传存货", res, ref failed);
                    }
                }
                LogSum("上传存货", lastTime, endTime, cnt,failed);
            }
            catch (Exception ex)
            {
                Logger("上传存货", ex.Message);
            }
        }

        /// <summary>
        /// Same paging and counting as SetStyle, fed by U8Store_Get. Columns 0–4 fill a customer
        /// add request.
        /// </summary>
        public void SetStore(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    DataSet ds = DB.ExecuteTrans("U8Store_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Column 0 is reused as head company, auth class, invoice company, credit
                        // company and invoice customer, and column 1 as both name and
                        // abbreviation.
                        string xml = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""customer"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<customer>
    <code>{0}</code>
    <name>{1}</name>
    <abbrname>{1}</abbrname>
    <sort_code>{2}</sort_code>
    <seed_date>{3}</seed_date>
    <discount_rate>0</discount_rate>
    <credit_amount>0</credit_amount>
    <credit_deadline>0</credit_deadline>
    <head_corp_code>{0}</head_corp_code>
    <tr_frequency>0</tr_frequency>
    <pricegrade>-1</pricegrade>
    <CreatePerson>{{1}}</CreatePerson>
    <ModifyPerson>{{1}}</ModifyPerson>
    <auth_class>{0}</auth_class>
    <InvoiceCompany>{0}</InvoiceCompany>
    <Credit>0</Credit>
    <CreditByHead>0</CreditByHead>
    <CreditDate>0</CreditDate>
    <LicenceDate>0</LicenceDate>
    <BusinessDate>0</BusinessDate>
    <Proxy>0</Proxy>
    <bLimitSale>0</bLimitSale>
    <bHomeBranch>0</bHomeBranch>
    <bCusState>0</bCusState>
    <ccusexch_name>人民币</ccusexch_name>
    <bshop>0</bshop>
    <bOnGPinStore>0</bOnGPinStore>
    <bcusdomestic>1</bcusdomestic>
    <bcusoverseas>0</bcusoverseas>
    <bserviceattribute>0</bserviceattribute>
    <ccuscreditcompany>{0}</ccuscreditcompany>
    <ccusmngtypecode>{4}</ccusmngtypecode>
    <brequestsign>0</brequestsign>
    <sa_invoicecustomersall>
        <sa_invoicecustomers>
            <ccuscode>{0}</ccuscode>
            <cinvoicecompany>{0}</cinvoicecompany>
            <autoid>1</autoid>
            <bdefault>True</bdefault>
        </sa_invoicecustomers>
    </sa_invoicecustomersall>
</customer>
</ufinterface>", EscapeRow(dr));
                        string res = PostHttp(xml, SENDER, MAKER);
                        LogRow("上传客户", res, ref failed);
                    }
                }
                LogSum("上传客户", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传客户", ex.Message);
            }
        }

        /// <summary>
        /// Same paging and counting as SetStyle, fed by U8Dept_Get, with columns 0–3. The template
        /// has no {1}, so only SENDER is passed.
        /// </summary>
        public void SetDept(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    DataSet ds = DB.ExecuteTrans("U8Dept_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        string xml = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""department"" proc=""add"" codeexchanged=""n"" exportneedexch=""n"">
<department>
    <code>{0}</code>
    <name>{1}</name>
    <cdeptype>{2}</cdeptype>
    <ddepbegindate>{3}</ddepbegindate>    
</department>
</ufinterface>", EscapeRow(dr));
                        string res = PostHttp(xml, SENDER);
                        LogRow("上传部门", res, ref failed);
                    }
                }
                LogSum("上传部门", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传部门", ex.Message);
            }
        }

        /// <summary>
        /// For callers that log a reply without counting it; the local counter is thrown away.
        /// </summary>
        private void LogRow(string title, string xml)
        {
            int failed = 0;
            LogRow(title, xml, ref failed);
        }

        /// <summary>
        /// Logs one add reply as success or failure and raises failed on failure.
        /// </summary>
        private void LogRow(string title, string xml, ref int failed)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // A reply that is not XML throws here, and the exception reaches the calling step's
            // catch.
            doc.LoadXml(xml);
            // The path is relative to the document, so it only matches an item directly under a
            // root ufinterface.
            XmlNode row = doc.SelectSingleNode("ufinterface/item");
            if (row != null)
            {
                string key = Func.SelectAttribute(row, "key");
                string succeed = Func.SelectAttribute(row, "succeed");
                string dsc = Func.SelectAttribute(row, "dsc");
                // Only succeed equal to "0" counts as success, and dsc is logged for any other
                // value; on success the key attribute is logged instead.
                if (succeed != "0")
                {
                    failed++;
                    Logger(title + "失败", dsc);
                }
                else
                    Logger(title + "成功", key);
            }
            else
            {
                // A reply with no item also counts as one failure.
                failed++;
                Logger(title + "失败","找不到返回值");
            }
        }

        /// <summary>
        /// Reads an audit reply. Success means the issuccess attribute of the first u8apireturn
        /// element equals "true" after ToLower, so "True" also passes.
        /// </summary>
        private void LogVerify(string title, string xml, string key, ref int failed)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNode row = doc.SelectSingleNode("//u8apireturn");
            string succeed = Func.SelectAttribute(row, "issuccess").ToLower();
            if (succeed != "true")
            {
                failed++;
                string dsc = "";
                // The path starts with //, so it searches the whole document for the first param
                // rather than only under row; error is tried only when there is no param.
                XmlNode n = row.SelectSingleNode("//param");
                if (n != null)
                    dsc = n.InnerText;
                else
                {
                    n = row.SelectSingleNode("//error");
                    if (n != null)
                        dsc = n.InnerText;
                }  
                // The key logged is the local id passed by the caller, not the remote voucher id.
                Logger(title + "审核失败", key+" "+dsc);
            }
            else
                Logger(title + "审核成功", key);
        }

        /// <summary>
        /// Logs one summary per step, and only when rows were fetched. For example, cnt 12 and
        /// failed 2 give the range, the title, "12 条" and "，失败 2 条"; with failed 0 the failure part
        /// is left out.
        /// </summary>
        private void LogSum(string title, DateTime lastTime, DateTime endTime, int cnt,int failed)
        {
            if (cnt > 0)
                Logger(title, lastTime.ToString("yyyy-MM-dd HH:mm:ss") + " 到 " + endTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + title + " " + cnt + " 条" + (failed > 0 ? "，失败 " + failed + " 条" : ""));
        }

        #endregion

        /// <summary>
        /// Row values as format arguments: text is encoded for XML and braces are doubled, so the
        /// second format pass in PostHttp leaves them as they are.
        /// </summary>
        private static object[] EscapeRow(DataRow dr)
        {
            // ItemArray returns a new array, so the replacements below leave the DataRow itself
            // unchanged.
            object[] items = dr.ItemArray;
            for (int i = 0; i < items.Length; i++)
                if (items[i] is string)
                    items[i] = HttpUtility.HtmlEncode((string)items[i]).Replace("{", "{{").Replace("}", "}}");
            return items;
        }

        /// <summary>
        /// Asks U8RetailSum_Create to build the day's totals locally for CID; nothing is posted
        /// here.
        /// </summary>
        public void SetRetailSum_Create(DateTime lastTime)
        {
            try
            {
                DB.ExecuteNonQuery("U8RetailSum_Create", CID, lastTime);
            }
            catch (Exception ex)
            {
                Logger("生成零售单合计", ex.Message);
            }
        }
        /// <summary>
        /// Uses the same day for both ends of the range and goes through the shared sale upload
        /// with U8RetailSum_Get, so receipts attached to the totals are pushed too.
        /// </summary>
        public void SetRetailSum(DateTime lastTime, string code)
        {
            try
            {
                SetSale("U8RetailSum_Get", lastTime, lastTime, code);
            }
            catch (Exception ex)
            {
                Logger("上传零售单合计", ex.Message);
            }
        }
        /// <summary>
        /// Shared sale upload. For each header it checks for duplicates, splits the lines into four
        /// subsets by quantity sign and zero price, and posts and audits one consignment per
        /// non-empty subset. There is no catch here, so an exception ends the remaining headers and
        /// pages without a summary and reaches the public caller's catch.
        /// </summary>
        private void SetSale(string proc, DateTime lastTime, DateTime endTime, string code)
        {
            int cnt = 0;
            int failed = 0;
            for (int i = 1; i <= PAGEMAX; i++)
            {
                // Three tables are read from the result: headers in 0, lines in 1 keyed by
                // MASTERID and, for the two retail procedures, receipts in 2 keyed by MID.
                DataSet ds = DB.ExecuteTransMT(proc, 3, i, CID, lastTime, endTime, code);
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    break;
                }
                cnt += ds.Tables[0].Rows.Count;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    //生成正常的
                    string xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>", EscapeRow(dr));
                    string xmlB = ""; //销售单明细
                    // Read before dr is changed below, so every suffix is added to the original
                    // id: 123 gives 123-1, 123-2 and 123-3, not 123-1-2.
                    string masterid = dr["masterid"].ToString();
                    // The duplicate check looks up the bare id and each suffixed id. If any is
                    // found, all four subsets and the attached receipts of this header are
                    // skipped, and the header counts once as failed.
                    if (QuerySale(masterid) != null || QuerySale(masterid + "-1") != null
                        || QuerySale(masterid + "-2") != null || QuerySale(masterid + "-3") != null)
                    {
                        Logger("上传销售单", masterid + "已存在");
                        failed++;
                        continue;
                    }
                    // First subset: positive quantity with a non-zero price, posted under the bare
                    // id. Lines with QTY equal to 0 fall into none of the four subsets and are
                    // never sent.
                    DataRow[] drs = ds.Tables[1].Select("MASTERID=" + dr[0] + @" AND QTY>0 AND FPRICE<>0");
                    if (drs.Length > 0)
                    {
                        foreach (DataRow dr2 in drs)
                        {
                            // Line columns 0–16 fill the entry by position without EscapeRow, and
                            // {4} and {9}–{12} appear twice. The text is passed to PostHttp as an
                            // argument, so it is not formatted again.
                            xmlB += string.Format(@"
<entry>
    <headid>{0}</headid>
    <warehouse_code>{1}</warehouse_code>
    <inventory_code>{2}</inventory_code>
    <quantity>{3}</quantity>
    <quotedprice>{4}</quotedprice>
    <retail_money>{4}</retail_money>    
    <taxprice>{5}</taxprice>
    <discount>{6}</discount>
    <discount1>{7}</discount1>
    <retail_price>{8}</retail_price>
    <sum>{9}</sum>
    <tax>{10}</tax>    
    <money>{11}</money>
    <price>{12}</price>
    <natsum>{9}</natsum>
    <nattax>{10}</nattax>    
    <natmoney>{11}</natmoney>
    <natprice>{12}</natprice>
    <unit_code>{13}</unit_code>
<unitrate>{14}</unitrate>
<num>{15}</num>
<taxrate>{16}</taxrate>
    <backflag>正常</backflag>
    <bqaneedcheck>否</bqaneedcheck>
    <bqaurgency>否</bqaurgency>
    <ExpiratDateCalcu>0</ExpiratDateCalcu>
    <bsaleprice>1</bsaleprice>
    <bgift>0</bgift>
    <fcusminprice>0</fcusminprice>
    <retailrealamount>0</retailrealamount>
    <retailsettleamount>0</retailsettleamount>
</entry>", dr2.ItemArray);
                        }
                        if (xmlB != "")
                        {
                            // returnflag, and below masterid and saletype, are written into dr
                            // itself, so each later header starts from what the previous subset
                            // left. Each subset sets returnflag again, and saletype stays GIFT
                            // from -2 into -3.
                            dr["returnflag"] = "0";
                            xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>", EscapeRow(dr));
                            //新增销售单需要制单人登录
                            string res = PostHttp(xmlH, SENDER, MAKER,xmlB);
                            // Uses the non-counting LogRow, so a failed add reaches failed only
                            // through VerifySale.
                            LogRow("上传销售单", res);
                            // When the add failed, VerifySale finds no voucher and neither logs
                            // nor counts.
                            VerifySale(masterid, ref failed);
                        }
                    }
                    xmlB = "";
                    // Second subset: negative quantity with a non-zero price, posted with
                    // returnflag 1 under id-1.
                    drs = ds.Tables[1].Select("MASTERID=" + dr[0] + @" AND QTY<0 AND FPRICE<>0");
                    if (drs.Length > 0)
                    {
                        foreach (DataRow dr2 in drs)
                        {
                            xmlB += string.Format(@"
<entry>
    <headid>{0}</headid>
    <warehouse_code>{1}</warehouse_code>
    <inventory_code>{2}</inventory_code>
    <quantity>{3}</quantity>
    <quotedprice>{4}</quotedprice>
    <retail_money>{4}</retail_money>    
    <taxprice>{5}</taxprice>
    <discount>{6}</discount>
    <discount1>{7}</discount1>
    <retail_price>{8}</retail_price>
    <sum>{9}</sum>
    <tax>{10}</tax>    
    <money>{11}</money>
    <price>{12}</price>
    <natsum>{9}</natsum>
    <nattax>{10}</nattax>    
    <natmoney>{11}</natmoney>
    <natprice>{12}</natprice>
    <unit_code>{13}</unit_code>
<unitrate>{14}</unitrate>
<num>{15}</num>
<taxrate>{16}</taxrate>
    <backflag>正常</backflag>
    <bqaneedcheck>否</bqaneedcheck>
    <bqaurgency>否</bqaurgency>
    <ExpiratDateCalcu>0</ExpiratDateCalcu>
    <bsaleprice>1</bsaleprice>
    <bgift>0</bgift>
    <fcusminprice>0</fcusminprice>
    <retailrealamount>0</retailrealamount>
    <retailsettleamount>0</retailsettleamount>
</entry>", dr2.ItemArray);
                        }
                        if (xmlB != "")
                        {
                            dr["returnflag"] = "1";
                            dr["masterid"] = masterid + "-1";
                            xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>", EscapeRow(dr));
                            //新增销售单需要制单人登录
                            string res = PostHttp(xmlH, SENDER, MAKER, xmlB);
                            LogRow("上传销售单", res);
                            VerifySale(masterid + "-1", ref failed);
                        }
                    }
                    xmlB = "";
                    // Third subset: positive quantity at zero price, posted under id-2 with sale
                    // type GIFT.
                    drs = ds.Tables[1].Select("MASTERID=" + dr[0] + @" AND QTY>0 AND FPRICE=0");
                    if (drs.Length > 0)
                    {
                        foreach (DataRow dr2 in drs)
                        {
                            xmlB += string.Format(@"
<entry>
    <headid>{0}</headid>
    <warehouse_code>{1}</warehouse_code>
    <inventory_code>{2}</inventory_code>
    <quantity>{3}</quantity>
    <quotedprice>{4}</quotedprice>
    <retail_money>{4}</retail_money>    
    <taxprice>{5}</taxprice>
    <discount>{6}</discount>
    <discount1>{7}</discount1>
    <retail_price>{8}</retail_price>
    <sum>{9}</sum>
    <tax>{10}</tax>    
    <money>{11}</money>
    <price>{12}</price>
    <natsum>{9}</natsum>
    <nattax>{10}</nattax>    
    <natmoney>{11}</natmoney>
    <natprice>{12}</natprice>
    <unit_code>{13}</unit_code>
<unitrate>{14}</unitrate>
<num>{15}</num>
<taxrate>{16}</taxrate>
    <backflag>正常</backflag>
    <bqaneedcheck>否</bqaneedcheck>
    <bqaurgency>否</bqaurgency>
    <ExpiratDateCalcu>0</ExpiratDateCalcu>
    <bsaleprice>1</bsaleprice>
    <bgift>0</bgift>
    <fcusminprice>0</fcusminprice>
    <retailrealamount>0</retailrealamount>
    <retailsettleamount>0</retailsettleamount>
</entry>", dr2.ItemArray);
                        }
                        if (xmlB != "")
                        {
                            dr["returnflag"] = "0";
                            dr["masterid"] = masterid + "-2";
                            dr["saletype"] = GIFT;
                            xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>", EscapeRow(dr));
                            //新增销售单需要制单人登录
                            string res = PostHttp(xmlH, SENDER, MAKER, xmlB);
                            LogRow("上传销售单", res);
                            VerifySale(masterid + "-2", ref failed);
                        }
                    }
                    xmlB = "";
                    // Fourth subset: negative quantity at zero price, posted under id-3 with
                    // returnflag 1 and GIFT.
                    drs = ds.Tables[1].Select("MASTERID=" + dr[0] + @" AND QTY<0 AND FPRICE=0");
                    if (drs.Length > 0)
                    {
                        foreach (DataRow dr2 in drs)
                        {
                            xmlB += string.Format(@"
<entry>
    <headid>{0}</headid>
    <warehouse_code>{1}</warehouse_code>
    <inventory_code>{2}</inventory_code>
    <quantity>{3}</quantity>
    <quotedprice>{4}</quotedprice>
    <retail_money>{4}</retail_money>    
    <taxprice>{5}</taxprice>
    <discount>{6}</discount>
    <discount1>{7}</discount1>
    <retail_price>{8}</retail_price>
    <sum>{9}</sum>
    <tax>{10}</tax>    
    <money>{11}</money>
    <price>{12}</price>
    <natsum>{9}</natsum>
    <nattax>{10}</nattax>    
    <natmoney>{11}</natmoney>
    <natprice>{12}</natprice>
    <unit_code>{13}</unit_code>
<unitrate>{14}</unitrate>
<num>{15}</num>
<taxrate>{16}</taxrate>
    <backflag>正常</backflag>
    <bqaneedcheck>否</bqaneedcheck>
    <bqaurgency>否</bqaurgency>
    <ExpiratDateCalcu>0</ExpiratDateCalcu>
    <bsaleprice>1</bsaleprice>
    <bgift>0</bgift>
    <fcusminprice>0</fcusminprice>
    <retailrealamount>0</retailrealamount>
    <retailsettleamount>0</retailsettleamount>
</entry>", dr2.ItemArray);
                        }
                        if (xmlB != "")
                        {
                            dr["returnflag"] = "1";
                            dr["masterid"] = masterid + "-3";
                            dr["saletype"] = GIFT;
                            xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>", EscapeRow(dr));
                            //新增销售单需要制单人登录
                            string res = PostHttp(xmlH, SENDER, MAKER, xmlB);
                            LogRow("上传销售单", res);
                            VerifySale(masterid + "-3", ref failed);
                        }
                    }
                    //处理零售单附带的收款单
                    if ((proc == "U8RetailSum_Get" || proc == "U8Retail_Get") && ds.Tables[2].Rows.Count > 0)
                    {
                        DataRow[] drs2 = ds.Tables[2].Select("MID=" + dr[0]);
                        if (drs2.Length > 0)
                        {
                            foreach (DataRow drr in drs2)
                            {
                                int failed2 = 0;
                                SetBuyerAdd( drr, ref failed2);
                            }
                        }
                    }
                }
            }
            // proc is appended to the title, as in 上传销售单U8Sale_Get, so each procedure gets its own
            // summary.
            LogSum("上传销售单"+proc, lastTime, endTime, cnt, failed);
        }
        /// <summary>
        /// Runs the shared upload for U8Sale_Get and then U8SalRet_Get; both sit in one try, so an
        /// exception in the first skips the second.
        /// </summary>
        public void SetSale(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                foreach (var proc in new string[] { "U8Sale_Get", "U8SalRet_Get" })
                {
                    SetSale(proc,lastTime, endTime, code);
                }
            }
            catch (Exception ex)
            {
                Logger("上传销售单", ex.Message);
            }
        }
        public void SetRetail(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                // Retail headers come from U8Retail_Get, which also brings along the attached
                // receipts handled at the end of each header.
                SetSale("U8Retail_Get", lastTime, endTime, code);
            }
            catch (Exception ex)
            {
                Logger("上传销售单", ex.Message);
            }
        }
        /// <summary>
        /// Audits one consignment: QuerySale gives the id node, Load fetches its header document,
        /// and Audit is sent with that document. Nothing is logged or counted when the voucher is
        /// not found.
        /// </summary>
        private void VerifySale(string masterid,ref int failed)
        {
            XmlNode n = QuerySale(masterid);
            if (n != null)
            {
                // The id element's text is the remote voucher id, sent as VouchID.
                string vouchid = n.InnerText;

                string xml = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""load"">
<u8apiservice>
    <apiurl value=""U8API/Consignment/Load""/>
    <context><param name=""VoucherType"" value=""9"" datatype=""int""/></context>
    <apiParams>  
        <param name=""VouchID"" value=""{1}"" datatype=""string""/>
        <param name=""blnAuth"" value=""true"" datatype=""bool""/>
    </apiParams>
    <returnParams>
        <param name=""domhead""/>
    </returnParams>
</u8apiservice>
</ufinterface>";
                string res = PostHttp(xml, SENDER, vouchid);
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(res);
                // domhead holds the returned header; if it is missing, the voucher is logged as
                // not existing and counted as failed.
                n = doc.SelectSingleNode("//param[@name='domhead']");
                if (n != null)
                {
                    // The header text is wrapped in an xml root carrying the rowset namespace
                    // declarations and then HTML-encoded, so the whole document fits inside the
                    // value attribute of the Audit request.
                    res = HttpUtility.HtmlEncode("<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\">" + n.InnerText + "</xml>");

                    xml = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""verify"">
<u8apiservice>
    <apiurl value=""U8API/Consignment/Audit""/>
    <context><param name=""VoucherType"" value=""9"" datatype=""int""/></context>
    <apiParams>            
        <param name=""domHead"" value=""{1}"" datatype=""ixmldomdocument2""/>
        <param name=""bVerify"" value=""true"" datatype=""bool""/>
    </apiParams>
    <returnParams>
        <param name=""domHead"" datatype=""ixmldomdocument2""/>
    </returnParams>
</u8apiservice>
</ufinterface>";
                    res = PostHttp(xml, SENDER, res);
                    // LogVerify judges the reply from u8apireturn and logs it against the local
                    // id, suffix included.
                    LogVerify("上传销售单", res, masterid, ref failed);
                }
                else
                {
                    Logger("上传销售单审核失败", masterid + " 不存在");
                    failed++;
                } 
            }
        }
        /// <summary>
        /// Pushes other-out documents from U8Adj_Get and then U8Pand_Get, which share one cnt, one
        /// failed and one summary. Each header is added with its lines, and the remote id taken
        /// from the add reply is sent to the otherout Audit call.
        /// </summary>
        public void SetAdj(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                foreach (var proc in new string[] { "U8Adj_Get","U8Pand_Get"})
                {
                    for (int i = 1; i <= PAGEMAX; i++)
                    {
                        // Two tables are read: headers in 0 and lines in 1, keyed by MASTERID.
                        DataSet ds = DB.ExecuteTransMT(proc, 2, i, CID, lastTime, endTime, code);
                        if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        {
                            break;
                        }
                        cnt += ds.Tables[0].Rows.Count;
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // Columns 0–10 fill the header by position; {10}, the receive code,
                            // sits out of order in the text but is still taken by index.
                            string xmlH = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""storeout"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<storeout>
    <header>
        <id>{0}</id>
        <receiveflag>{1}</receiveflag>
        <vouchtype>{2}</vouchtype>
        <businesstype>{3}</businesstype>
        <source>{4}</source>
        <receivecode>{10}</receivecode>
        <warehousecode>{5}</warehousecode>
        <date>{6}</date>
        <code>{7}</code>
        <departmentcode>{8}</departmentcode>
        <bomfirst>0</bomfirst>
        <bpufirst>0</bpufirst>
        <memory>{9}</memory>
        <maker>{{1}}</maker>
    </header>
    <body>{{2}}</body>
</storeout>
</ufinterface>", EscapeRow(dr));
                            string xmlB = ""; //调整单明细
                            string masterid = dr["masterid"].ToString();
                            // Duplicate check by bill code; an existing document counts as failed
                            // and its lines are not sent.
                            if (QueryStoreOut(masterid) != null)
                            {
                                Logger("上传调整单", masterid + "已存在");
                                failed++;
                                continue;
                            }
                            // All lines of the header are taken, with no quantity or price split;
                            // a header with no lines is still posted with an empty body.
                            DataRow[] drs = ds.Tables[1].Select("MASTERID=" + dr[0]);
                            foreach (DataRow dr2 in drs)
                            {
                                // Line columns 0–7 are used by position without EscapeRow.
                                xmlB += string.Format(@"
<entry>
    <id>{0}</id>
    <inventorycode>{1}</inventorycode>
    <quantity>{2}</quantity>
    <price>{3}</price>
    <cost>{4}</cost>
<assitantunit>{5}</assitantunit>
<irate>{6}</irate>
<number>{7}</number>
    <iexpiratdatecalcu>0</iexpiratdatecalcu>
</entry>", dr2.ItemArray);
                            }
                            string res = PostHttp(xmlH, SENDER, MAKER,xmlB);
                            // Non-counting LogRow; the audit below decides whether this header
                            // adds to failed.
                            LogRow("上传调整单", res);
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(res);
                            // The remote id comes from the u8key attribute of the reply's item;
                            // without it the document is logged as not existing and counted.
                            XmlNode row = doc.SelectSingleNode("ufinterface/item[@u8key]");
                            if (row != null)
                            {
                                string cvoucherid = Func.SelectAttribute(row, "u8key");
                                string xml = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" receiver=""u8"" roottag=""u8api"" proc=""verify"">
	<u8apiservice>
		<apiurl value=""U8API/otherout/Audit""/>
		<apiParams>
			<param name=""sVouchType"" value=""09"" datatype=""String""/>
			<param name=""VouchId"" value=""{1}"" datatype=""String""/>
			<param name=""cnnFrom"" datatype=""ADODB.Connection""/>
			<param name=""TimeStamp"" value="""" datatype=""String""/>
			<param name=""domMsg"" datatype=""IXMLDOMDocument2""/>
			<param name=""bCheck"" value=""false"" datatype=""bool""/>
			<param name=""bBeforCheckStock"" value=""false"" datatype=""bool""/>
			<param name=""bList"" value=""false"" datatype=""bool""/>
			<param name=""MakeWheres"" value="""" datatype=""ADODB.Connection""/>
			<param name=""sWebXml"" value="""" datatype=""String""/>
			<param name=""oGenVouchIds"" value="""" datatype=""ADODB.Connection""/>
		</apiParams>
		<returnParams>
			<param name=""errMsg""/>
		</returnParams>
	</u8apiservice>
</ufinterface>";
                                // {1} receives that u8key, and the voucher type is fixed at 09 in
                                // the template.
                                res = PostHttp(xml, SENDER, cvoucherid);
                                LogVerify("上传调整单", res, masterid, ref failed);
                            }
                            else
                            {
                                Logger("上传调整单审核失败", masterid + " 不存在");
                                failed++;
                            }                            
                        }
                    }
                }
                // The single summary covers both procedures' rows.
                LogSum("上传调整单", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传调整单", ex.Message);
            }
        }
        
        /// <summary>
        /// Pages U8BuyerAdd_Get and hands each row to the row version of SetBuyerAdd, which adds,
        /// looks up and signs one accept voucher. cnt counts rows, and failed collects duplicates
        /// and sign failures.
        /// </summary>
        public void SetBuyerAdd(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    DataSet ds = DB.ExecuteTrans("U8BuyerAdd_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        //生成收款单
                        SetBuyerAdd(dr, ref failed); 
                    }
                }
                LogSum("上传收款单", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传收款单", ex.Message);
            }
        }
        /// <summary>
        /// Same as the range SetBuyerAdd but fed by U8BuyerMin_Get; these rows also become accept
        /// vouchers, with the voucher type from column 8 and the entry type from column 9.
        /// </summary>
        public void SetBuyerMin(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    DataSet ds = DB.ExecuteTrans("U8BuyerMin_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        break;
                    }
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        //生成经销商扣费单
                        SetBuyerAdd(dr, ref failed);
                    }
                }
                LogSum("上传经销商扣款单", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传经销商扣款单", ex.Message);
            }
        }

        #region  U8处理单据
        //因为有函数调用,所以将收款单的生成过程单独写成函数
        private void SetBuyerAdd(DataRow dr, ref int failed)
        {
            //生成收款单
            string masterid = dr[0].ToString();
            // Column 0 is both the duplicate key and the vouchcode; QueryAccept returns the remote
            // mainid node, or null when the code is not found.
            XmlNode n = QueryAccept(masterid);
            //检查重复
            if (n == null)
            {
                // Columns 0–9 fill the voucher by position, and column 6 fills amount and
                // originalamount in both header and entry.
                string xml = string.Format(@"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""accept"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<accept>
    <header>        
        <vouchtype>{8}</vouchtype>
        <vouchcode>{0}</vouchcode>
        <vouchdate>{1}</vouchdate>
        <period>{2}</period>
        <customercode>{3}</customercode>
        <departmentcode>{4}</departmentcode>
        <balancecode>{7}</balancecode>
        <digest>{5}</digest>
        <foreigncurrency>人民币</foreigncurrency>
        <currencyrate>1</currencyrate>
        <amount>{6}</amount>
        <originalamount>{6}</originalamount>
        <operator>{{1}}</operator>
        <flag>AR</flag>
        <iamount_s>0</iamount_s>
        <startflag>0</startflag>
    </header>
    <body>
        <entry>
        <type>{9}</type>
        <customercode>{3}</customercode>
        <originalamount>{6}</originalamount>
        <amount>{6}</amount>
        <departmentcode>{4}</departmentcode>
        <iamt_s>0</iamt_s>
        <iramt_s>0</iramt_s>
        </entry>
    </body>
</accept>
</ufinterface>", EscapeRow(dr));
                string res = PostHttp(xml, SENDER, MAKER);
                // Non-counting LogRow; success is checked by querying again rather than by reading
                // the add reply.
                LogRow("上传收款单", res);
                // If the add failed, this lookup returns null and the row is neither signed nor
                // counted.
                n = QueryAccept(masterid);
                if (n != null)
                {
                    //审核
                    string cvoucherid = n.InnerText;
                    //先取ohead
                    xml = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""load"">
<u8apiservice>
    <apiurl value=""U8API/ARClose/GetVouchData""/>
    <context><param name=""VouchType"" value=""收款单"" datatype=""String""/></context>
    <apiParams>
        <param name=""linkid"" value=""{1}"" datatype=""string""/>
        <param name=""ohead"" value="""" datatype=""ixmldomdocument2""/>
        <param name=""obody"" value="""" datatype=""ixmldomdocument2""/>
        <param name=""xmlmsg"" value="""" datatype=""string""/>
    </apiParams>
    <returnParams>
        <param name=""ohead""/>
        <param name=""xmlmsg""/>
    </returnParams>
</u8apiservice>
</ufinterface>";
                    // GetVouchData is asked for the ohead document of that mainid, which is passed
                    // as linkid.
                    res = PostHttp(xml, SENDER, cvoucherid);
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(res);
                    n = doc.SelectSingleNode("//param[@name='ohead']");
                    if (n != null)
                    {
                        // Encoded so the returned header can sit inside the value attribute of the
                        // Sign request.
                        res = HttpUtility.HtmlEncode(n.InnerText);
                        xml = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""verify"">
<u8apiservice>
    <apiurl value=""U8API/ARClose/Sign""/>
    <context>
        <param name=""VouchType"" value=""收款单"" datatype=""string""/>
    </context>
    <apiParams>
        <param name=""ohead"" value=""{1}"" datatype=""ixmldomdocument2"" template=""oughtpayhead.xml""/>
        <param name=""xmlmsg"" value="""" datatype=""string""/>
    </apiParams>
    <returnParams>
        <param name=""xmlmsg""/>
    </returnParams>
</u8apiservice>
</ufinterface>";
                        res = PostHttp(xml, SENDER, res);
                        // LogVerify counts a failed sign against the local id.
                        LogVerify("上传收款单", res, masterid, ref failed);
                    }
                    else
                    {
                        Logger("上传收款单审核失败", masterid + " 不存在");
                        failed++;
                    }
                }
            }
            else
            {
                Logger("上传收款单", masterid + " 已存在");
                // A voucher already present is counted as failed and is not added again.
                failed++;
            }
        }
        #endregion

        #region U8查询单据
        /// <summary>
        /// Each query is its own round trip; this returns the first id element anywhere in the
        /// reply, or null when no other-out document has that bill code.
        /// </summary>
        private XmlNode QueryStoreOut(string masterid)
        {
            string xml = @"<ufinterface sender=""{0}"" receiver=""u8"" roottag=""storeout"" proc=""Query"" codeexchanged=""n"" exportneedexch=""n"" paginate=""0"" ><storeout> <field display=""单据号"" name=""cCode"" operation=""="" value=""{1}"" logic=""""/></storeout></ufinterface>";
            string res = PostHttp(xml, SENDER, masterid);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(res);
            return doc.SelectSingleNode("//id");
        }
        /// <summary>
        /// Looks up an accept voucher by cVouchID and returns the first mainid element, which
        /// SetBuyerAdd uses both as its duplicate test and as the linkid for signing.
        /// </summary>
        private XmlNode QueryAccept(string masterid)
        {
            string xml = @"<ufinterface sender=""{0}"" receiver=""u8"" roottag=""accept"" proc=""Query"" codeexchanged=""n"" exportneedexch=""n"" paginate=""0"" ><accept> <field display=""单据编号"" name=""cVouchID"" operation=""="" value=""{1}"" logic=""""/></accept></ufinterface>";
            string res = PostHttp(xml, SENDER, masterid);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(res);
            return doc.SelectSingleNode("//mainid");
        }
        /// <summary>
        /// Looks up a consignment by cdlcode; SetSale calls it up to four times per header before
        /// posting, and VerifySale calls it once more for each posted subset.
        /// </summary>
        private XmlNode QuerySale(string masterid)
        {
            string xml = @"<ufinterface sender=""{0}"" receiver=""u8"" roottag=""Consignment"" proc=""Query"" codeexchanged=""n"" exportneedexch=""n"" paginate=""0"" ><Consignment> <field display=""单据号"" name=""cdlcode"" operation=""="" value=""{1}"" logic=""""/></Consignment></ufinterface>";
            string res = PostHttp(xml, SENDER, masterid);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(res);
            return doc.SelectSingleNode("//id");
        }
        #endregion
        /// <summary>
        /// Hides the inherited two-argument Logger, so every log call in this class keeps only the
        /// first 300 characters of its message (a 450-character error keeps 300) and writes it
        /// through the three-argument overload with 1582.
        /// </summary>
        public new void Logger(string action, string masterid)
        {
            if (masterid.Length > 300)
                masterid = masterid.Substring(0, 300);
            Logger(1582, action, masterid);
        }
        /// <summary>
        /// Toggles automatic running. Starting stores the interval in sysparm 3335 for CID and sets
        /// the timer to minutes × 60000, so 5 gives 300000 ms; the first run comes one interval
        /// later, not at once.
        /// </summary>
        private void btAuto_Click(object sender, EventArgs e)
        {
            if (!timer1.Enabled)
            {
                DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=3335 and cid=:2",
                     this.txSpan.Value, CID);
                this.timer1.Interval = 60000 * Func.ConvertInt(this.txSpan.Value);
                this.timer1.Enabled = true;
                this.btAuto.Text = "服务正在进行，点击中止。";
                this.btAuto.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                this.timer1.Enabled = false;
                this.btAuto.Text = "服务未启动，点击开始";
                this.btAuto.ForeColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the form waits until every step finishes. The window is dtLast
        /// to now; each step catches its own errors, so one failing step does not stop the later
        /// ones, and the retail steps are not part of this sequence.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            DateTime lastTime = dtLast.Value;
            DateTime endTime = DateTime.Now;
            try
            {
                GetProvide(lastTime, endTime,"");
                GetPur(lastTime, endTime, "");
                SetStyle(lastTime, endTime, "");
                SetStore(lastTime, endTime, "");
                SetDept(lastTime, endTime, "");
                SetSale(lastTime, endTime, "");
                SetAdj(lastTime, endTime, "");
                SetBuyerAdd(lastTime, endTime, "");
                SetBuyerMin(lastTime, endTime, "");
                Logger("U8接口服务", "定时执行完成");
            }
            catch(Exception ex){
                Logger("U8接口服务",ex.Message);
            }
            finally
            {
                try
                {
                    // The finally moves dtLast and sysparm 3336 to this run's end even when steps
                    // failed, so the next run, and the next OnLoad, start here and that window is
                    // not fetched again automatically. The inner catch keeps a storage error from
                    // escaping the timer handler.
                    this.dtLast.Value = endTime;
                    DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=3336 and cid=:2",
                         endTime.ToString("yyyy-MM-dd HH:mm:ss"),CID );
                }
                catch { }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The timer is stopped before the base class disposes the components, so no tick fires
            // on a form that is being disposed.
            if (timer1 != null) timer1.Enabled = false;
            base.Dispose(disposing);
        }
    }
}
