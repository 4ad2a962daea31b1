/*
 * Pushes product, outbound-order and inbound-receipt data from the database to a remote logistics
 * endpoint, one XML message per record. Each upload method reads pages of rows from a stored
 * procedure, fills an XML template with escaped column values, and posts it form-encoded with a
 * keyed MD5 digest. The reply's Success and ErrorMessage nodes decide what is logged and, for
 * orders, the status written back to the source row. Uploads run from buttons or from a timer
 * whose interval and last-run time are kept in system settings. A separate pane posts raw text to
 * another handler and shows the reply.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Drawing;
using System.Net;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class YTZTest : FormBase
    {
        #region 界面定义

        private System.Windows.Forms.Button btSetStyle;
        private System.Windows.Forms.DateTimePicker dtBeg;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txCode;
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.DateTimePicker dtEnd;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel plChild;
        private GroupBox groupBox1;
        private NumericUpDown txSpan;
        private DateTimePicker dtLast;
        private Label label5;
        private Label label4;
        private Button btAuto;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btSetIn;
        private System.Windows.Forms.Button btSetOut;
        private GroupBox groupBox2;
        private TextBox txOut;
        private Label label6;
        private Panel panel1;
        private Button btApi;
        private TextBox txIn;
        private Label label7;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Button btUp;

        #endregion

        /// <summary>
        /// Placeholders {0} to {6} take the first seven columns of a row in column order; extra
        /// columns are ignored, and fewer columns make string.Format throw.
        /// </summary>
        private const string DEFSTYLE = "<ProductInfo>\r\n<customerId>CROSS-EC</customerId>\r\n<category></category>\r\n<sp_code>{0}</sp_code>\r\n<spuCode>{1}</spuCode>\r\n<prod_name>{2}</prod_name>\r\n<barCode></barCode>\r\n<sku_code></sku_code>\r\n<sku_name></sku_name>\r\n<goodSpec></goodSpec>\r\n<itemId></itemId>\r\n<department></department>\r\n<volume></volume>\r\n<weight>0</weight>\r\n<property>{3}</property>\r\n<color>{4}</color>\r\n<unit>{5}</unit>\r\n<packageSpec></packageSpec>\r\n<Sprice>{6}</Sprice>\r\n<ControlId>N</ControlId>\r\n</ProductInfo>";
        /// <summary>
        /// The doubled braces around the items placeholder survive the first string.Format as {0},
        /// so the item XML can be put in its place after the header is filled.
        /// </summary>
        private const string BUSOUT = "<OrderInfo>\r\n<customerId>CROSS-EC</customerId>\r\n<warehouseCode>ILC-SH</warehouseCode>\r\n<orderCode>{0}</orderCode>\r\n<extTradeId>2231691983</extTradeId>\r\n<orderType>NORMAL</orderType>\r\n<totalAmount>{1}</totalAmount>\r\n<note>{2}</note>\r\n<recipient>\r\n<name>{3}</name>\r\n<postalCode></postalCode>\r\n<phoneNumber>{4}</phoneNumber>\r\n<mobileNumber>{4}</mobileNumber>\r\n<Province>{5}</Province>\r\n<City>{6}</City>\r\n<District>{7}</District>\r\n<shippingAddress>{8}</shippingAddress>\r\n</recipient>\r\n<items>{{0}}</items></OrderInfo>";
        /// <summary>
        /// Filled once per detail row from its first four columns; the results are concatenated
        /// into the items element.
        /// </summary>
        private const string BUSOUTDT = "<item>\r\n<itemSkuCode>{0}</itemSkuCode>\r\n<itemName>{1}</itemName>\r\n<itemQuantity>{2}</itemQuantity>\r\n<itemUnitPrice>{3}</itemUnitPrice>\r\n</item>";
        /// <summary>
        /// Uses {0} to {8}, so master rows need at least nine columns; column 8 fills tmsShippingNo
        /// although it sits before the note.
        /// </summary>
        private const string BUSIN = "<AsnInfo>\r\n<customerId>CROSS-EC</customerId>\r\n<warehouseCode>ILC-SH</warehouseCode>\r\n<asnCode>{0}</asnCode>\r\n<extTradeId></extTradeId>\r\n<receiptType>一般入库</receiptType>\r\n<tmsShippingNo>{8}</tmsShippingNo>\r\n<note>{1}</note>\r\n<sender>\r\n<name>{2}</name>\r\n<postalCode></postalCode>\r\n<phoneNumber>{3}</phoneNumber>\r\n<mobileNumber>{3}</mobileNumber>\r\n<Province>{4}</Province>\r\n<City>{5}</City>\r\n<District>{6}</District>\r\n<shippingAddress>{7}</shippingAddress>\r\n</sender>\r\n<items>{{0}}</items></AsnInfo>";
        private const string BUSINDT = "<item>\r\n<itemSkuCode>{0}</itemSkuCode>\r\n<itemName>{1}</itemName>\r\n<itemQuantity>{2}</itemQuantity>\r\n</item>";

        /// <summary>
        /// Upper bound on pages per run; the loops normally stop earlier at the first empty page.
        /// </summary>
        private int PAGEMAX = 500;

        public YTZTest()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btUp = new System.Windows.Forms.Button();
            this.dtBeg = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txCode = new System.Windows.Forms.TextBox();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txOut = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btApi = new System.Windows.Forms.Button();
            this.txIn = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txSpan = new System.Windows.Forms.NumericUpDown();
            this.dtLast = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btAuto = new System.Windows.Forms.Button();
            this.dtEnd = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.btSetIn = new System.Windows.Forms.Button();
            this.btSetOut = new System.Windows.Forms.Button();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.gbMain.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).BeginInit();
            this.SuspendLayout();
            // 
            // btUp
            // 
            this.btUp.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btUp.Location = new System.Drawing.Point(64, 122);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(157, 45);
            this.btUp.TabIndex = 0;
            this.btUp.Text = "上传款号";
            this.btUp.UseVisualStyleBackColor = true;
            this.btUp.Click += new System.EventHandler(this.button1_Click);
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
            this.gbMain.Controls.Add(this.groupBox2);
            this.gbMain.Controls.Add(this.groupBox1);
            this.gbMain.Controls.Add(this.dtEnd);
            this.gbMain.Controls.Add(this.label3);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.txCode);
            this.gbMain.Controls.Add(this.dtBeg);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.btSetIn);
            this.gbMain.Controls.Add(this.btSetOut);
            this.gbMain.Controls.Add(this.btUp);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(1200, 677);
            this.gbMain.TabIndex = 5;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "电商物流接口控制台";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txOut);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.txIn);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Location = new System.Drawing.Point(584, 43);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(468, 573);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "被动接口测试";
            // 
            // txOut
            // 
            this.txOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txOut.Location = new System.Drawing.Point(3, 330);
            this.txOut.Multiline = true;
            this.txOut.Name = "txOut";
            this.txOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txOut.Size = new System.Drawing.Size(462, 240);
            this.txOut.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(3, 305);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(462, 25);
            this.label6.TabIndex = 8;
            this.label6.Text = "返回数据：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btApi);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 271);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(4);
            this.panel1.Size = new System.Drawing.Size(462, 34);
            this.panel1.TabIndex = 7;
            // 
            // btApi
            // 
            this.btApi.Dock = System.Windows.Forms.DockStyle.Left;
            this.btApi.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btApi.Location = new System.Drawing.Point(4, 4);
            this.btApi.Name = "btApi";
            this.btApi.Size = new System.Drawing.Size(119, 26);
            this.btApi.TabIndex = 7;
            this.btApi.Text = "接收数据";
            this.btApi.UseVisualStyleBackColor = true;
            this.btApi.Click += new System.EventHandler(this.btApi_Click);
            // 
            // txIn
            // 
            this.txIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.txIn.Location = new System.Drawing.Point(3, 42);
            this.txIn.Multiline = true;
            this.txIn.Name = "txIn";
            this.txIn.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txIn.Size = new System.Drawing.Size(462, 229);
            this.txIn.TabIndex = 6;
            // 
            // label7
            // 
            this.label7.Dock = System.Windows.Forms.DockStyle.Top;
            this.label7.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new System.Drawing.Point(3, 17);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(462, 25);
            this.label7.TabIndex = 2;
            this.label7.Text = "请求数据：";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txSpan);
            this.groupBox1.Controls.Add(this.dtLast);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btAuto);
            this.groupBox1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox1.Location = new System.Drawing.Point(35, 346);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 270);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "自动执行";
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
            1,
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
            this.label4.Text = "上次执行：";
            // 
            // btAuto
            // 
            this.btAuto.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btAuto.ForeColor = System.Drawing.Color.Red;
            this.btAuto.Location = new System.Drawing.Point(105, 141);
            this.btAuto.Name = "btAuto";
            this.btAuto.Size = new System.Drawing.Size(270, 88);
            this.btAuto.TabIndex = 0;
            this.btAuto.Text = "未启动，点击开始";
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
            // btSetIn
            // 
            this.btSetIn.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetIn.Location = new System.Drawing.Point(279, 195);
            this.btSetIn.Name = "btSetIn";
            this.btSetIn.Size = new System.Drawing.Size(157, 45);
            this.btSetIn.TabIndex = 0;
            this.btSetIn.Text = "上传入库单";
            this.btSetIn.UseVisualStyleBackColor = true;
            this.btSetIn.Click += new System.EventHandler(this.button1_Click);
            // 
            // btSetOut
            // 
            this.btSetOut.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSetOut.Location = new System.Drawing.Point(64, 195);
            this.btSetOut.Name = "btSetOut";
            this.btSetOut.Size = new System.Drawing.Size(157, 45);
            this.btSetOut.TabIndex = 0;
            this.btSetOut.Text = "上传出库单";
            this.btSetOut.UseVisualStyleBackColor = true;
            this.btSetOut.Click += new System.EventHandler(this.button1_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(9, 23);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(1188, 651);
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
            this.userWait1.Size = new System.Drawing.Size(1200, 677);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // YTZTest
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1206, 683);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Name = "YTZTest";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Restores the settings that btAuto_Click and timer1_Tick write back: 3355 holds the
        /// interval and 3356 the last-run time. The end picker becomes tomorrow at midnight so
        /// today's records fall inside the manual range. Assigning txSpan.Value throws if the
        /// stored interval is outside 1 to 24.
        /// </summary>
        public override void OnLoad()
        {
            dtEnd.Value = DateTime.Today.AddDays(1);
            URL = FM.GetSysVar(3350);
            KEY = FM.GetSysVar(3351);
            isSetStyle = FM.GetSysFlg(3354);
            txSpan.Value = FM.GetSysInt(3355);
            dtLast.Value = Func.ConvertDate(FM.GetSysVar(3356), DateTime.Now);

        }

        /// <summary>
        /// Shared by all three upload buttons. Each comma-separated code runs its own full upload,
        /// so "A,B" makes two passes; an empty box yields one pass with an empty code, and spaces
        /// are not trimmed.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string[] str = this.txCode.Text.Split(',');
            for (int i = 0; i < str.Length; i++)
            {
                string a = str[i];
                if (sender == btUp)
                    SetStyle(dtBeg.Value, dtEnd.Value, a);
                else if (sender == btSetOut)
                    SetOut(dtBeg.Value, dtEnd.Value, a);
                else if (sender == btSetIn)
                    SetIn(dtBeg.Value, dtEnd.Value, a);
            }
            FormMain.Instance.OpenModule(1695);

        }

        #region 上传

        /// <summary>
        /// Page numbers start at 1 and are passed with CID, the range and the code, so the
        /// procedure returns one page per call. Any exception, including an unparseable reply in
        /// LogRow, ends the whole run and skips the summary.
        /// </summary>
        public void SetStyle(DateTime lastTime, DateTime endTime ,string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    DataSet ds = DB.ExecuteTrans("YTZStyle_Get", i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        break;
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string a = PostHttp(string.Format(DEFSTYLE, XmlValues(row.ItemArray)));
                        // Column 1 of the row is used as the key in the log line.
                        LogRow("上传条码", a, row[1].ToString(), ref failed);
                    }
                }
                LogSum("上传条码", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传款号失败", ex.Message);
            }
        }

        public void SetOut(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    // Table 0 holds order masters and table 1 their detail rows, linked by
                    // MASTERID.
                    DataSet ds = DB.ExecuteTransMT("YTZGetOut", 2, i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        break;
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string param = string.Format(BUSOUT, XmlValues(row.ItemArray));
                        string detail = "";
                        // id selects the detail rows and the row updated by LogEC, while masterid
                        // is only used as the log key.
                        string id = row["id"].ToString();
                        string value = row["masterid"].ToString();

                        DataRow[] rows = ds.Tables[1].Select("MASTERID=" + id);
                        // A master with no details still counts in cnt but is neither posted,
                        // logged nor counted as failed.
                        if (rows.Length > 0)
                        {
                            foreach (DataRow row2 in rows)
                                detail += string.Format(BUSOUTDT, XmlValues(row2.ItemArray));
                            if (detail != "")
                            {
                                // Fills the items placeholder left by the doubled braces.
                                param = param.Replace("<items>{0}</items>", "<items>" + detail + "</items>");
                                string a = PostHttp(param);
                                LogRow("上传出库单", a, value, ref failed);
                                LogEC("ECRETAIL", a, id);
                            }
                        }
                    }
                }
                LogSum("上传出库单", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传出库单", ex.Message);
            }
        }

        public void SetIn(DateTime lastTime, DateTime endTime, string code)
        {
            try
            {
                int cnt = 0;
                int failed = 0;
                for (int i = 1; i <= PAGEMAX; i++)
                {
                    // Same paging and table layout as SetOut, but an exception for one master is
                    // handled inside the loop so later masters still run.
                    DataSet ds = DB.ExecuteTransMT("YTZGetIn", 2, i, CID, lastTime, endTime, code);
                    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        break;
                    cnt += ds.Tables[0].Rows.Count;
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string param = string.Format(BUSIN, XmlValues(row.ItemArray));
                        string detail = "";
                        string id = row["id"].ToString();
                        string value = row["masterid"].ToString();
                        try
                        {
                            DataRow[] rows = ds.Tables[1].Select("MASTERID=" + id);
                            if (rows.Length > 0)
                            {
                                foreach (DataRow row2 in rows)
                                    detail += string.Format(BUSINDT, XmlValues(row2.ItemArray));
                                if (detail != "")
                                {
                                    param = param.Replace("<items>{0}</items>", "<items>" + detail + "</items>");
                                    string a = PostHttp(param);
                                    LogRow("上传入库单", a, value, ref failed);
                                    LogEC("ECRETURN", a, id);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure such as an HTTP error or an unparseable reply marks the
                            // row status2=8 with the first 200 characters of the message.
                            failed += 1;
                            DB.ExecuteNonQueryStr("update ECRETURN set status2=8, errmsg=substr(:1,1,200) where id=:2", ex.Message, id);
                        }
                    }
                }
                LogSum("上传入库单", lastTime, endTime, cnt, failed);
            }
            catch (Exception ex)
            {
                Logger("上传入库单", ex.Message);
            }
        }

        /// <summary>
        /// Escapes the five XML special characters in string values, so "A&amp;B" becomes
        /// "A&amp;amp;B". Non-string values, such as numbers or DBNull, pass through unchanged, and
        /// string.Format renders DBNull as an empty string.
        /// </summary>
        private static object[] XmlValues(object[] values)
        {
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                string s = values[i] as string;
                result[i] = s != null ? System.Security.SecurityElement.Escape(s) : values[i];
            }
            return result;
        }

        /// <summary>
        /// Writes status2=4 when Success converts to true, and status2=8 with the truncated
        /// ErrorMessage otherwise. A reply without a Success node leaves the row unchanged. Any
        /// exception is swallowed, so the upload loop is never stopped here. The table name is
        /// concatenated, so callers pass only the fixed names.
        /// </summary>
        private void LogEC(string table, string xml, string id)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode node = doc.SelectSingleNode("//Success");
                if (node != null)
                {
                    if (!Func.ConvertFlg(node.InnerText))
                    {
                        string err = doc.SelectSingleNode("//ErrorMessage").InnerText;
                        DB.ExecuteNonQueryStr("update " + table + " set status2=8, errmsg=substr(:1,1,200) where id=:2", err, id);
                    }
                    else
                    {
                        DB.ExecuteNonQueryStr("update " + table + " set status2=4 where id=:1", id);
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Unlike LogEC, exceptions from parsing or from a missing ErrorMessage node propagate to
        /// the caller. A reply without a Success node counts as a failure.
        /// </summary>
        private void LogRow(string title, string xml, string key, ref int failed)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode node = doc.SelectSingleNode("//Success");
            if (node != null)
            {
                if (!Func.ConvertFlg(node.InnerText))
                {
                    failed += 1;
                    Logger(title + "失败", key + " " + doc.SelectSingleNode("//ErrorMessage").InnerText);
                }
                else
                    Logger(title + "成功", key);
            }
            else
            {
                failed += 1;
                Logger(title + "失败", "找不到返回值");
            }
        }

        #endregion

        /// <summary>
        /// The form body has two fields: the URL-encoded XML and the URL-encoded Base64 digest,
        /// which needs encoding because Base64 can contain +, / and =.
        /// </summary>
        private string PostHttp(string xml)
        {
            string param = "logistics_interface=" + GetUrl(xml)
                + "&data_digest=" + GetUrl(GetMd5(xml));
            return PostHttp(param, this.URL);
        }

        /// <summary>
        /// The body is already percent-encoded ASCII, so GBK encoding leaves it byte-for-byte.
        /// GetResponse throws WebException on timeout (20 seconds) or an error status, and callers
        /// handle that through their own try blocks.
        /// </summary>
        private string PostHttp(string param, string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.Timeout = 20000;

            byte[] bs = System.Text.Encoding.GetEncoding("GBK").GetBytes(param);
            request.ContentLength = bs.Length;
            Stream newStream = request.GetRequestStream();
            newStream.Write(bs, 0, bs.Length);

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            // The reply is decoded as GBK to match the encoding used for the request.
            StreamReader streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("GBK"));
            string result = streamReader.ReadToEnd();
            response.Close();
            streamReader.Close();
            request.Abort();
            response.Close();
            return result;
        }

        /// <summary>
        /// Percent-encodes non-ASCII characters as their GBK bytes, and spaces become "+".
        /// </summary>
        private string GetUrl(string xml)
        {
            return HttpUtility.UrlEncode(xml, System.Text.Encoding.GetEncoding("GBK"));
        }

        /// <summary>
        /// Appends KEY to the XML before hashing, so the receiver needs the same key to verify. The
        /// hash uses UTF-8 bytes even though the field is sent GBK-encoded, and the 16-byte hash
        /// becomes a 24-character Base64 string.
        /// </summary>
        private string GetMd5(string xml)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xml + KEY);
            bytes = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(bytes);
            return Convert.ToBase64String(bytes);
        }

        public void Logger(string action, string masterid)
        {
            Logger(1742, action, masterid);
        }

        /// <summary>
        /// Writes nothing when no rows were read. With 5 rows and 2 failures it appends "，失败 2 条";
        /// with 0 failures that tail is omitted.
        /// </summary>
        private void LogSum(string title, DateTime lastTime, DateTime endTime, int cnt, int failed)
        {
            if (cnt > 0)
                Logger(title, lastTime.ToString("yyyy-MM-dd HH:mm:ss") + " 到 " + endTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + title + " " + cnt + " 条" + (failed > 0 ? "，失败 " + failed + " 条" : ""));
        }

        
        #region 自动执行

        /// <summary>
        /// Endpoint and digest key loaded in OnLoad; every PostHttp(xml) call depends on them.
        /// </summary>
        private string URL;
        private string KEY;
        /// <summary>
        /// When false, timed runs skip product uploads.
        /// </summary>
        private bool isSetStyle;

        /// <summary>
        /// Saves the interval to setting 3355 before starting, so OnLoad restores it next time.
        /// Minutes become milliseconds, so 5 gives 300000. The first run happens one interval after
        /// starting, not at once.
        /// </summary>
        private void btAuto_Click(object sender, EventArgs e)
        {
            if (!timer1.Enabled)
            {
                DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=3355 and cid=:2", txSpan.Value, CID);
                timer1.Interval = 60000 * Func.ConvertInt(txSpan.Value);
                timer1.Enabled = true;
                btAuto.Text = "正在进行，点击中止。";
                btAuto.ForeColor = Color.Green;
            }
            else
            {
                timer1.Enabled = false;
                btAuto.Text = "未启动，点击开始";
                btAuto.ForeColor = Color.Red;
            }
        }
        /// <summary>
        /// Runs on the UI thread as a WinForms timer event, so ticks do not overlap and the form is
        /// blocked during uploads. The current time is captured first, so each run covers last-run
        /// to now and the next run starts where this one ended.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            DateTime lastTime = DateTime.Now;
            try
            {
                DateTime last = dtLast.Value;
                if (isSetStyle)
                    this.SetStyle(last, lastTime, "");
                // An empty code is passed so the procedures are not filtered by code.
                SetOut(last, lastTime, "");
                SetIn(last, lastTime, "");
              
                Logger("电商物流接口服务", "定时执行完成");
            }
            catch (Exception ex)
            {
                Logger("电商物流接口服务", ex.Message);
            }
            finally
            {
                // Advances the last-run time even after an exception, so a failed window is not
                // covered again by the next tick. The setting is saved as text so OnLoad can read
                // it back.
                try
                {
                    dtLast.Value = lastTime;
                    DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=3356 and cid=:2", lastTime.ToString("yyyy-MM-dd HH:mm:ss"), CID);
                }
                catch { }
            }
        }

        /// <summary>
        /// Stops the timer so no tick fires against a disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.timer1 != null)
                this.timer1.Enabled = false;
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Sends the request box text unchanged as the interface content, with the same keyed
        /// digest, to the handler under DB.POSTURL. Exceptions are not caught here.
        /// </summary>
        private void btApi_Click(object sender, EventArgs e)
        {
            string param = "logistics_interface=" + GetUrl(txIn.Text)
                + "&data_digest=" + GetUrl(GetMd5(txIn.Text));
            txOut.Text = PostHttp(param, DB.POSTURL + "/ytzapi.ashx");
            
        }
    }
}
