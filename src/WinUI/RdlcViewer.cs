/*
 * Loads an RDLC print template into a ReportViewer, fills it with query results, and then
 * previews, prints, exports or sends the report to cloud printing. A template is loaded first
 * (LoadRdlc, or LoadRdlcOff offline). Loading fixes _temp, _xml and the namespace manager m.
 * LoadData uses all three to bind tables, barcode images, size text and report parameters. The
 * print path renders EMF pages into m_streams and replays them through a PrintDocument, while
 * export and cloud printing render PDF or Excel bytes. Templates whose PSize is 64 skip the report
 * viewer and write a tab-separated data file for an external program started through
 * InvokeBarTend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using System.IO;
using System.Drawing;
using System.Data;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Normetro.Frame.Common;
using System.Xml;
using System.Diagnostics;
using System.Text;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// Form that owns one ReportViewer plus export, cloud-print and close buttons, and keeps the
    /// loaded template and data set between the load, print and export calls.
    /// </summary>
    public class RdlcViewer : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private ReportViewer rdlc;
        private GroupBox gbMain;
        private Button btClose;
        private Button btPdf;
        private Button btYM;
        private Button btExcel;

        /// <summary>
        /// Printer name passed to the external program in InvokeBarTend; when set, that program is
        /// told to print directly instead of only opening the data.
        /// </summary>
        public string Printer;
        /// <summary>
        /// Called after a successful print with the printed id, either _ItemId as text or the raw
        /// ids string.
        /// </summary>
        public CloseHandler AfterPrint;
        /// <summary>
        /// The id text last passed to LoadData, used for the AfterPrint callback when _ItemId is
        /// not positive.
        /// </summary>
        public string ids;

        /// <summary>
        /// In web mode only the ReportViewer is created, so the buttons and panels stay null and
        /// only rendering members can be used.
        /// </summary>
        public RdlcViewer()
        {
            if (Func.IsWeb) rdlc = new ReportViewer();
            else InitializeComponent();
        }

        private void InitializeComponent()
        {
            gbMain = new GroupBox();
            rdlc = new ReportViewer();
            btPdf = new Button();
            btYM = new Button();
            btExcel = new Button();
            btClose = new Button();
            plChild = new Panel();
            userWait1 = new UserWait();
            gbMain.SuspendLayout();
            SuspendLayout();
            // 
            // gbMain
            // 
            gbMain.Controls.Add(btYM);
            gbMain.Controls.Add(btPdf);
            gbMain.Controls.Add(btExcel);
            gbMain.Controls.Add(btClose);
            gbMain.Controls.Add(rdlc);
            gbMain.Dock = DockStyle.Fill;
            gbMain.Location = new Point(3, 3);
            gbMain.Name = "gbMain";
            gbMain.Padding = new Padding(8, 3, 8, 8);
            gbMain.Size = new Size(952, 384);
            gbMain.TabIndex = 8;
            gbMain.TabStop = false;
            gbMain.Text = "打印预览";
            // 
            // btPdf
            // 
            btPdf.FlatStyle = FlatStyle.Flat;
            btPdf.Image = Properties.Resources.exporttopdf;
            btPdf.ImageAlign = ContentAlignment.MiddleLeft;
            btPdf.Location = new Point(859, 18);
            btPdf.Name = "btPdf";
            btPdf.Size = new Size(82, 25);
            btPdf.TabIndex = 1;
            btPdf.Text = "导出PDF";
            btPdf.TextAlign = ContentAlignment.MiddleRight;
            btPdf.UseVisualStyleBackColor = true;
            btPdf.Click += new EventHandler(btPdf_Click);
            // 
            // btYM
            // 
            btYM.FlatStyle = FlatStyle.Flat;
            btYM.Image = Properties.Resources.print;
            btYM.ImageAlign = ContentAlignment.MiddleLeft;
            btYM.Location = new Point(950, 18);
            btYM.Name = "btYM";
            btYM.Size = new Size(72, 25);
            btYM.TabIndex = 1;
            btYM.Text = "云打印";
            btYM.TextAlign = ContentAlignment.MiddleRight;
            btYM.UseVisualStyleBackColor = true;
            btYM.Click += new EventHandler(btYM_Click);
            // 
            // btExcel
            // 
            btExcel.FlatStyle = FlatStyle.Flat;
            btExcel.Image = Properties.Resources.exporttoexcel;
            btExcel.ImageAlign = ContentAlignment.MiddleLeft;
            btExcel.Location = new Point(756, 18);
            btExcel.Name = "btExcel";
            btExcel.Size = new Size(97, 25);
            btExcel.TabIndex = 1;
            btExcel.Text = "导出EXCEL";
            btExcel.TextAlign = ContentAlignment.MiddleRight;
            btExcel.UseVisualStyleBackColor = true;
            btExcel.Click += new EventHandler(btExcel_Click);
            // 
            // btClose
            // 
            btClose.FlatStyle = FlatStyle.Flat;
            btClose.Image = Properties.Resources.close;
            btClose.ImageAlign = ContentAlignment.MiddleLeft;
            btClose.Location = new Point(680, 18);
            btClose.Name = "btClose";
            btClose.Size = new Size(70, 25);
            btClose.TabIndex = 1;
            btClose.Text = "关闭";
            btClose.TextAlign = ContentAlignment.MiddleRight;
            btClose.UseVisualStyleBackColor = true;
            btClose.Click += new EventHandler(btClose_Click);
            // 
            // rdlc
            // 
            rdlc.Dock = DockStyle.Fill;
            rdlc.Location = new Point(8, 19);
            rdlc.Name = "rdlc";
            rdlc.Size = new Size(762, 357);
            rdlc.TabIndex = 0;
            rdlc.Print += new CancelEventHandler(rdlc_Print);
            // 
            // plChild
            // 
            plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            plChild.Location = new Point(11, 22);
            plChild.Name = "plChild";
            plChild.Size = new Size(936, 357);
            plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            userWait1.BackColor = Color.Transparent;
            userWait1.Location = new Point(6, 6);
            userWait1.Name = "userWait1";
            userWait1.Padding = new Padding(25);
            userWait1.Size = new Size(946, 378);
            userWait1.TabIndex = 12;
            userWait1.Visible = false;
            // 
            // RdlcViewer
            // 
            AutoScaleBaseSize = new Size(7, 16);
            BackColor = SystemColors.Window;
            ClientSize = new Size(958, 390);
            Controls.Add(gbMain);
            Controls.Add(userWait1);
            Controls.Add(plChild);
            Font = new Font("宋体", 10f);
            Name = "RdlcViewer";
            Padding = new Padding(3);
            Text = "打印预览";
            gbMain.ResumeLayout(false);
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            // Online, the template and data are loaded on demand from Query and _ItemId unless a
            // caller already set them; offline callers must call LoadRdlcOff and LoadDataOff
            // before the form loads.
            if (!User.OffPos)
            {
                if (_temp == null) LoadRdlc();
                if (_data == null) LoadData(_ItemId);
            }
            Icon = Properties.Resources.main;
            ShowPreview();
        }

        private Template _temp = null;
        public Template Template { get { return _temp; } }
        private DataSet _data = null;
        private XmlDocument _xml = null;
        private XmlNamespaceManager m = null;
        /// <summary>
        /// _ItemId above zero enables the print-count update in AddPrintTimes; _N is the copy count
        /// that LoadData stores.
        /// </summary>
        public int _ItemId = 0, _N = 0;
        public string _PName = null;

        #region 加载数据报表模板

        /// <summary>
        /// Offline template lookup: the template name comes from system variable 3901 and is
        /// matched in systemplate with single quotes doubled. Returns null after a warning when no
        /// row matches, otherwise returns this so calls can be chained.
        /// </summary>
        public RdlcViewer LoadRdlcOff()
        {
            string pname = FM.GetSysVar(3901);
            DataRow drt = OffPosMain.Instance.SDB.ExecuteDataRow(
                "select * from systemplate where pname='{0}'", pname == null ? null : pname.Replace("'", "''"));
            if (drt == null)
            {
                ShowWarning("找不到打印模板 " + pname);
                return null;
            }
            Template temp = new Template();
            temp.Load(0, drt);
            LoadRdlc(temp);
            return this;
        }

        /// <summary>
        /// 加载对应表单的打印模板和数据
        /// </summary>
        public void LoadRdlc()
        {
            LoadRdlc(new Template(Query));
        }

        /// <summary>
        /// 加载指定的打印模板
        /// </summary>
        public void LoadRdlc(int cid, int userid, IDataProvider dp)
        {
            LoadRdlc(new Template(Query, cid, userid, dp));
        }

        /// <summary>
        /// Stores the template and prepares its report definition; every later LoadData call
        /// depends on _xml and m set here.
        /// </summary>
        public void LoadRdlc(Template temp)
        {
            _temp = temp;
            _xml = new XmlDocument();
            // PSize 64 templates are not report definitions: PXml then holds a program path used
            // by InvokeBarTend, so nothing is parsed.
            if (_temp.PSize == 64) return;
            _xml.LoadXml(_temp.PXml);
            m = new XmlNamespaceManager(_xml.NameTable);
            m.AddNamespace("ns", 
                "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");

            XmlNode xn = _xml.SelectSingleNode("//ns:Report", m);
            XmlNode xm1 = xn.SelectSingleNode("ns:PageWidth", m);
            XmlNode xm2 = xn.SelectSingleNode("ns:PageHeight", m);

            string size = "";
            // PSize 1 takes the width and height stored on the template, for example 80 and 60,
            // which gives size "80x60".
            if (_temp.PSize == 1)  //自定义纸张大小
            {
                if (_temp.PWidth <= 0 || _temp.PHeight <= 0)
                    Func.ThrowExp("打印模板【" + _temp.PName + "】自定义纸张时，宽高要大于零");
                size = _temp.PWidth + "x" + _temp.PHeight;
            }
            else if (_temp.PSize > 1)
            {
                // For other sizes, the status text must carry the dimensions in parentheses: a
                // text such as "A4(210x297)" is cut after '(' and trimmed of ')' to "210x297", and
                // the two parts are stored back into PWidth and PHeight.
                size = Statuses.Create(125, temp.CID, temp.DB).GetText(_temp.PSize);
                string paper = size.Substring(size.IndexOf('(') + 1);
                size = paper.TrimEnd(')');
                _temp.PWidth = Func.ConvertInt(size.Split('x')[0]);
                _temp.PHeight = Func.ConvertInt(size.Split('x')[1]);
            }
            // An empty size (PSize 0 or below) keeps the page width and height already in the
            // template.
            if (size.Length > 1)
            {
                xm1 = xn.ModifyChild("PageWidth", size.Split('x')[0] + "mm");
                xm2 = xn.ModifyChild("PageHeight", size.Split('x')[1] + "mm");
            }
            // Landscape swaps the two page values, so 210mm by 297mm becomes 297mm by 210mm.
            if (_temp.PDir == 2) //横向打印
            {
                string tmp = xm1.InnerText;
                xm1.InnerText = xm2.InnerText;
                xm2.InnerText = tmp;
            }

            // 处理中文字体问题
            XmlNodeList xnl = _xml.SelectNodes("//ns:Textbox", m);
            // Each Textbox without a FontFamily is given 宋体 so the Chinese text renders with that
            // font; a missing Style element is created with the font inside it.
            foreach (XmlNode node in xnl)
            {
                XmlNode xn1 = node.SelectSingleNode("ns:Style", m);
                if (xn1 == null) 
                    node.AppendChild("Style", "<FontFamily>宋体</FontFamily>");
                else if (xn1.SelectSingleNode("ns:FontFamily", m) == null) 
                    xn1.AppendChild("FontFamily", "宋体");
            }

            // The edited XML is loaded as the local report definition; external images are enabled
            // so report images can point outside the report.
            rdlc.LocalReport.LoadReportDefinition(new StringReader(_xml.OuterXml));
            rdlc.LocalReport.EnableExternalImages = true;
        }

        /// <summary>
        /// Writes the first table as tab-separated text, with a header line of column names and
        /// then one line per row. It saves this to Func.Local as PName plus id plus ".txt" and
        /// starts the program in PXml with the .btw file of the same PName from that program's
        /// folder. It always returns false after counting the print.
        /// </summary>
        private bool InvokeBarTend(DataSet _data, string id)
        {
            StringBuilder sb = new StringBuilder();
            List<string> temp = new List<string>();
            foreach (DataColumn dc in _data.Tables[0].Columns)
                temp.Add(dc.ColumnName);
            sb.AppendLine(temp.Join("\t"));
            foreach (DataRow dr in _data.Tables[0].Rows)
            {
                temp = new List<string>();
                foreach (object o in dr.ItemArray)
                    temp.Add(o.ConvertStr());
                sb.AppendLine(temp.Join("\t"));
            }
            string nf = Func.Local + _temp.PName + id + ".txt";
            Func.WriteFile(nf, sb.ToString(), FileMode.Create);

            string xml = _temp.PXml;
            // The folder part keeps the trailing backslash, so a PXml of "C:\x\app.exe" gives
            // "C:\x\" and the label file "C:\x\" + PName + ".btw".
            string path = xml.Substring(0, xml.LastIndexOf('\\') + 1);
            string para = "/f=\"" + path + _temp.PName + ".btw\"" + 
                " /d=\"" + nf + "\"";
            if (!string.IsNullOrEmpty(Printer))
                para += " /PRN=\"" + Printer + "\" /P /X"; //直接打印条码

            Process.Start(xml, para);
            AddPrintTimes();
            return false;
        }

        /// <summary>
        /// Offline data load: runs the template SQL against the offline data source with the master
        /// id and store name as arguments, then binds the result like any other data set.
        /// </summary>
        public bool LoadDataOff(string masterid, string storeName)
        {
            DataSet ds = OffPosMain.Instance.SDF.ExecuteDataSet(_temp.PSql, masterid, storeName);
            return LoadData(ds);
        }

        /// <summary>
        /// 加载指定Id的数据
        /// </summary>
        /// <param name="id">标识id值</param>
        /// <returns></returns>
        public bool LoadData(int id)
        {
            _ItemId = id;
            return LoadData(id.ToString(), 0);
        }

        /// <summary>
        /// 加载指定id和份数的数据
        /// </summary>
        /// <param name="n">打印份数</param>
        /// <returns></returns>
        public bool LoadData(int id, int n)
        {
            _ItemId = id;
            return LoadData(id.ToString(), n);
        }

        public bool LoadData(string id)
        {
            return LoadData(id, 0);
        }

        public bool LoadData(string id, int n)
        {
            return LoadData(id, n, false);
        }

        /// <summary>
        /// Builds the query by plain text substitution of $ID$ and $USERID$ in the template SQL, so
        /// id must already be in the form the SQL expects. One id string may therefore stand for
        /// several records when the SQL allows it.
        /// </summary>
        public bool LoadData(string id, int n, bool throwEx)
        {
            ids = id;
            _N = n;
            DataSet ds = _temp.DB.ExecuteDataSetStrMT(
                _temp.PSql.Replace("$ID$", id).Replace("$USERID$", _temp.USERID + ""));

            // A positive copy count adds a constant expression column "N" to the first table; with
            // n = 3 every row reads "3".
            if (n > 0) ds.Tables[0].Columns.Add("N", typeof(string), n.ToString());

            if (_temp.PSize == 64) return InvokeBarTend(ds, id);
            else return LoadData(ds, throwEx);
        }

        public bool LoadData(DataSet ds)
        {
            return LoadData(ds, false);
        }

        /// <summary>
        /// Binds a data set to the loaded report and returns true on success. On any failure it
        /// either rethrows through Func.ThrowExp when throwEx is set or returns the result of
        /// ShowWarning.
        /// </summary>
        public bool LoadData(DataSet ds, bool throwEx)
        {
            try
            {
                _data = ds;
                int i = 0;
                Hashtable hash = new Hashtable();

                // Tables are matched to the report's DataSet elements by position: the first
                // element takes Tables[0] and that element's Name, and so on.
                foreach (XmlNode xn in _xml.SelectNodes("//ns:DataSet", m))
                {
                    DataTable dtx = _data.Tables[i++];
                    dtx.TableName = xn.Attributes["Name"].Value;
                    foreach (XmlNode xn1 in xn.SelectNodes("ns:Fields//ns:Field", m))
                    {
                        string fn = xn1.Attributes["Name"].Value.ToUpper();
                        // A report field ending in _BARCODE becomes a byte[] column filled with a
                        // bitmap of the column the field name points to.
                        if (fn.EndsWith("_BARCODE"))
                        {
                            DataColumn dc = new DataColumn(fn, typeof(byte[]));
                            dtx.Columns.Add(dc);
                            bool hasCheck = fn.EndsWith("_V_BARCODE");
                            // The source column name is the field name with _V_BARCODE or _BARCODE
                            // removed, and a trailing _X, _Y or _Z picks the encoder and is also
                            // stripped. For example, ITEM_X_V_BARCODE reads column ITEM with the
                            // Code128x encoder and check flag set.
                            string fn1 = hasCheck ? fn.Replace("_V_BARCODE", "") : fn.Replace("_BARCODE", "");
                            bool isCodeX = fn1.EndsWith("_X");
                            bool isCodeY = fn1.EndsWith("_Y");
                            bool isCodeZ = fn1.EndsWith("_Z");
                            if (isCodeX || isCodeY || isCodeZ) fn1 = fn1.Substring(0, fn1.Length - 2);
                            foreach (DataRow dr in dtx.Rows)
                            {
                                string s = dr[fn1].ToString();
                                // Images are cached by their text for the whole call, so a value
                                // repeated across rows or tables is encoded once.
                                if (!hash.ContainsKey(s))
                                {
                                    Bitmap bmp = null;
                                    Image img = null;
                                    if (isCodeX)
                                    {
                                        Code128x e = new Code128x();
                                        bmp = e.GetCodeImage(s, hasCheck);
                                    }
                                    else if (isCodeY)
                                    {
                                        Code128y e = new Code128y();
                                        bmp = e.GetCodeImage(s, Code128y.Encode.Code128A);
                                    }
                                    else if (isCodeZ)
                                    {
                                        Code128z z = new Code128z(s, Code128z.TYPES.AUTO);
                                        bmp = z.GetCode128Image(1, (float)40, (float)0);
                                    }
                                    else
                                        img = new Barcode()
                                        {
                                            BarWidth = 1
                                        }.
                                        Encode(TYPE.CODE128, s, Color.Black, Color.White, 290, 40);

                                    // Every image is stored as BMP bytes, because the report reads
                                    // barcode columns as byte arrays.
                                    MemoryStream ms = new MemoryStream();
                                    if (bmp != null) bmp.Save(ms, ImageFormat.Bmp);
                                    else if (img != null) img.Save(ms, ImageFormat.Bmp);
                                    hash.Add(s, ms.ToArray());
                                }
                                dr[fn] = hash[s];
                            }
                        }
                    }
                }

                string sizes = "";
                // Only templates whose name starts with 矩阵合并 get merged size text: the second
                // table is used when present, otherwise the first.
                if (_temp.PName.StartsWith("矩阵合并"))
                {
                    int p3104 = Func.ConvertInt(GetSysVar(3104));
                    if (ds.Tables.Count > 1)
                        sizes = AddSizes(ds.Tables[1], p3104, _temp.DB, _temp.CID);
                    else sizes = AddSizes(ds.Tables[0], p3104, _temp.DB, _temp.CID);
                }
                // The merged size-group names become a constant column "sizegnames" on the first
                // table.
                if (!sizes.IsNull())
                    _data.Tables[0].Columns.Add("sizegnames", typeof(string), "'" + sizes + "'");

                User user = FormBase.User;
                // With no logged-in user, the user's permission value and company code are read
                // for the template's USERID so column hiding and POSTURL still work.
                if (user == null)
                {
                    user = new User();
                    DataRow dr = _temp.DB.ExecuteDataRowStr(
                        "select a.userpara, b.companycode from sysuser a, syscompany b where a.cid=b.id and a.id=:1",
                        _temp.USERID);
                    user.UserPara = dr[0].ConvertInt();
                    user.Company = dr[1].ToString();
                }
                HideColumn(user); //根据操作用户权限隐藏报表上金额集列

                // Every table, including any column added above, is registered as a report data
                // source under its table name.
                rdlc.LocalReport.DataSources.Clear();
                foreach (DataTable dt in _data.Tables)
                    rdlc.LocalReport.DataSources.Add(new ReportDataSource(dt.TableName, dt));
                ReportParameterInfoCollection paras = rdlc.LocalReport.GetParameters();
                List<ReportParameter> pms = new List<ReportParameter>();
                // An empty first table raises an error, which the catch below turns into a warning
                // or a rethrow.
                if (_data.Tables[0].Rows.Count == 0) Func.ThrowExp("找不到打印的数据！");
                DataRow dr1 = _data.Tables[0].Rows[0];
                // Each report parameter is filled from the first row's column of the same name
                // when one exists. If not, a few names get system values, and any other name gets
                // the text 未赋值.
                foreach (ReportParameterInfo pm in paras)
                {
                    string s1 = pm.Name, s2 = s1.ToUpper();
                    if (dr1.Table.Columns.Contains(s1))
                        pms.Add(new ReportParameter(s1, dr1[s1].ConvertStr()));
                    else if (s2.Equals("POSTURL")) pms.Add(new ReportParameter(s1, _temp.DB.POSTURL +
                        "/Server/" + user.Company));
                    else if (s2.Equals("TITLE")) pms.Add(new ReportParameter(s1, GetSysVar(3105)));
                    else if (s2.Equals("POSHEAD")) pms.Add(new ReportParameter(s1, GetSysVar(3952)));
                    else if (s2.Equals("POSFOOT")) pms.Add(new ReportParameter(s1, GetSysVar(3953)));
                    else pms.Add(new ReportParameter(s1, "未赋值"));
                }
                rdlc.LocalReport.SetParameters(pms.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                if (throwEx) { Func.ThrowExp(ex); return false; }
                return ShowWarning(ex);
            }
        }

        private string GetSysVar(int code)
        {
            // Web mode reads the system variable through the SysParm_Get procedure for the
            // template user; desktop mode uses FM.GetSysVar.
            if (Func.IsWeb) return _temp.DB.ExecuteScalar("SysParm_Get", code, _temp.USERID);
            return FM.GetSysVar(code);
        }

        /// <summary>
        /// Removes price, amount and discount columns from tables the user should not see priced,
        /// as decided per table below.
        /// </summary>
        private void HideColumn(User user)
        {
            foreach (DataTable dt in _data.Tables)
            {
                bool queryPurPrice = false, querySalePrice = false;
                string tname = dt.TableName.ToUpper(); //判断表名称
                string caption = ""; //判断表头标题
                // For BUSOUT and BUSIN tables the first cell of the first table is used as the
                // caption, so a caption containing 采购 or 销售 decides the hiding.
                if (tname.StartsWith("BUSOUT") || tname.StartsWith("BUSIN"))
                    if (_data.Tables.Count > 0 && _data.Tables[0].Rows.Count > 0)
                        caption = _data.Tables[0].Rows[0][0].ToString();

                // Permission 16 marks BUSPUR tables, or a caption with 采购, for hiding; permission
                // 32 does the same for BUSSAL tables or a caption with 销售.
                if (user.HasPermis(16))
                {
                    queryPurPrice = tname.StartsWith("BUSPUR");
                    if (caption.Contains("采购")) queryPurPrice = true;
                }
                if (user.HasPermis(32))
                {
                    querySalePrice = tname.StartsWith("BUSSAL");
                    if (caption.Contains("销售")) querySalePrice = true;
                }

                if (queryPurPrice || querySalePrice)
                {
                    // Walks from the last column down so RemoveAt does not shift columns not yet
                    // checked.
                    for (int i = dt.Columns.Count - 1; i >= 0; i--)
                    {
                        string cname = dt.Columns[i].ToString().ToUpper();
                        if (cname.StartsWith("FPRICE") || cname.StartsWith("FAMOUNT") || cname == "DISCOUNT") 
                            dt.Columns.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// 用尺码明细找出尺码组里的尺码，合并为一个字段
        /// </summary>
        /// <param name="p3104">尺码组合并方式</param>
        /// <returns></returns>
        public static string AddSizes(DataTable dt, int p3104, IDataProvider dp, int cid)
        {
            // Fills a Sizes column with multi-line size text for each SizeCol and a SizeCrlf
            // column holding the matching number of line breaks. It returns size-group names only
            // when the GetSizes procedure supplies them, and returns an empty string when the
            // table has no SizeCol column.
            if (!dt.Columns.Contains("SizeCol")) return "";

            DataView dv = dt.DefaultView;
            DataColumnCollection dcc = dv.Table.Columns;
            if (!dcc.Contains("Sizes")) dcc.Add("Sizes", typeof(string));
            if (!dcc.Contains("SizeCrlf")) dcc.Add("SizeCrlf", typeof(string));
            string sizegnames = "";

            // A positive p3104 lets the GetSizes procedure build the text; the value 1 sends the
            // distinct SizeGId values as a comma-wrapped list such as ",3,7,", while other
            // positive values send just ",".
            if (p3104 > 0)
            {
                string ids = ",";
                if (p3104 == 1) //合并尺寸组使用
                {
                    foreach (DataRow dr in dv.ToTable(true, "SizeGId").Rows)
                        ids += dr["SizeGId"] + ",";
                }
                DataSet ds1 = dp.ExecuteTrans("GetSizes", cid, ids);
                // A first result row whose first column is "0" carries the size-group names in its
                // second column and is removed before the remaining rows are used as the
                // SizeCol-to-text map.
                if (ds1.Tables[0].Rows[0][0].ToString() == "0")
                {
                    sizegnames = ds1.Tables[0].Rows[0][1].ToString();
                    ds1.Tables[0].Rows.RemoveAt(0);
                }
                Dictionary<object, object> hash = new Dictionary<object, object>();
                foreach (DataRow dr in ds1.Tables[0].Rows) hash.Add(dr[0], dr[1]);
                foreach (DataRowView drv in dv) drv["Sizes"] = hash[drv["SizeCol"]];

                // SizeCol values absent from the data get new rows carrying only SizeCol and
                // Sizes, so every size column returned by the procedure appears in the report.
                foreach (DataRow dr in dv.ToTable(true, "SizeCol").Rows)
                    hash.Remove(dr["SizeCol"]);
                foreach (object o in hash.Keys)
                {
                    DataRowView drv = dv.AddNew();
                    drv["SizeCol"] = o;
                    drv["Sizes"] = hash[o];
                    drv.EndEdit();
                }

                // The line-break count follows the first remaining row: text "S\r\nM\r\nL" splits
                // on '\r' into 3 parts, giving 2 copies of "\r\n".
                int len = ds1.Tables[0].Rows[0][1].ToString().Split('\r').Length;
                dcc["SizeCrlf"].Expression = Func.StrCopy("\r\n", len - 1).Quot();
            }
            else
            {
                // Without the procedure, a grid is built with one row per distinct SizeCol and one
                // column per distinct SizeGId, both sorted, holding SizeName or a single space.
                ArrayList list1 = new ArrayList(), list2 = new ArrayList();
                foreach (DataRow dr in dv.ToTable(true, "SizeCol").Rows)
                    if (!dr["SizeCol"].Equals(DBNull.Value)) list1.Add(dr["SizeCol"]);
                foreach (DataRow dr in dv.ToTable(true, "SizeGId").Rows)
                    if (!dr["SizeGId"].Equals(DBNull.Value)) list2.Add(dr["SizeGId"]);
                list1.Sort();
                list2.Sort();
                // With two or more size groups, SizeCrlf holds one fewer line break than there are
                // groups.
                if (list2.Count > 1)
                    dcc["SizeCrlf"].Expression = Func.StrCopy("\r\n", list2.Count - 1).Quot();

                string[][] matrix = new string[list1.Count][];
                for (int i = 0; i < matrix.Length; i++)
                {
                    matrix[i] = new string[list2.Count];
                    for (int j = 0; j < matrix[i].Length; j++)
                        matrix[i][j] = " ";
                }
                string f = "SizeName";
                foreach (DataRow dr in dv.ToTable(true, "SizeCol", "SizeGId", f).Rows)
                    if (!dr["SizeCol"].Equals(DBNull.Value))
                        matrix[list1.IndexOf(dr["SizeCol"])][list2.IndexOf(dr["SizeGId"])] = dr[f].ToString();
                // Each SizeCol's text joins its grid cells with line breaks, for example "S\r\n38"
                // for groups whose sizes are S and 38.
                string[] ss = new string[list1.Count];
                for (int i = 0; i < ss.Length; i++) ss[i] = string.Join("\r\n", matrix[i]);
                foreach (DataRowView drv in dv)
                    if (!drv["SizeCol"].Equals(DBNull.Value))
                        drv["Sizes"] = ss[list1.IndexOf(drv["SizeCol"])];
            }
            return sizegnames;
        }
        #endregion

        #region 打印预览
        /// <summary>
        /// Switches the viewer to print layout fitted to page width; errors only raise a warning.
        /// </summary>
        private void ShowPreview()
        {
            try
            {
                if (rdlc != null)
                {
                    rdlc.SetDisplayMode(DisplayMode.PrintLayout);
                    rdlc.ZoomMode = ZoomMode.PageWidth;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Replaces the viewer's own print with a print dialog that allows page ranges and
        /// selection, then prints through Print. The viewer's print is cancelled unless Func.EXIT
        /// is set.
        /// </summary>
        private void rdlc_Print(object sender, CancelEventArgs e)
        {
            PrintDialog pd = new PrintDialog();
            pd.AllowSelection = true;
            pd.AllowSomePages = true;
            if (pd.ShowDialog() == DialogResult.OK)
            {
                string printerName = pd.PrinterSettings.PrinterName;
                Print(printerName, pd.PrinterSettings);
            }
            if (!Func.EXIT) if (e != null) e.Cancel = true;
        }
        #endregion

        #region 打印处理
        private int m_currentPageIndex;   //要打印的页码
        /// <summary>
        /// Created by each Print(string, PrinterSettings) call, filled by CreateStream during
        /// rendering, then closed and set to null once printing ends.
        /// </summary>
        private IList<Stream> m_streams;  //存储要打印的内容

        /// <summary>
        /// 开始打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ev"></param>
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            // Called once per sheet by PrintDocument; m_currentPageIndex is the zero-based index
            // into m_streams of the next page to draw.
            PrinterSettings ps = ev.PageSettings.PrinterSettings;
            if (ps.PrintRange == PrintRange.SomePages)
            {
                if (m_currentPageIndex >= ps.ToPage) return;
                // For a page range the first call jumps to FromPage, so FromPage 2 starts at
                // stream index 1.
                if (m_currentPageIndex == 0) m_currentPageIndex = ps.FromPage - 1;
            }
            // Selection prints only the page currently shown in the viewer.
            if (ps.PrintRange == PrintRange.Selection)
                m_currentPageIndex = rdlc.CurrentPage - 1;

            // Stops drawing when the index runs past the rendered pages.
            if (m_currentPageIndex >= m_streams.Count) return;

            //Metafile: 此类用于定义操作系统图形图元文件。
            //图元文件包含一系列可以通过其中一个 System.Drawing.Graphics.EnumerateMetafile(System.Drawing.Imaging.Metafile,System.Drawing.Point[],System.Drawing.Graphics.EnumerateMetafileProc,System.IntPtr) 方法 重播的图形方法调用(例如，绘制线条和形状等方法)。从 System.Drawing.Graphics 类可以 找到这些方法。图元文件还可以包含一些对重播过程没有直接影响的记录 (EmfRecordType.Comment、EmfRecordType.BeginGroup、EmfRecordType.EndGroup、 EmfRecordType.MultiFormatStart、EmfRecordType.MultiFormatSection 和 EmfRecordType.MultiFormatEnd)。
            
            //Stream构造函数：构造对由字节数组初始化的一个指定的、可写入或具有指定的首选容量的新流。
            Metafile mf = new Metafile(m_streams[m_currentPageIndex]);

            //Rectangle结构：Rectangle的大小并存储它的位置。
            //Left, Top: 矩形左上角的 x 坐标。
            //PageBounds: System.Drawing.Printing.PageSettings.PageBounds 属性、System.Drawing.Printing.PageSettings.HardMarginX 属性和 System.Drawing.Printing.PageSettings.HardMarginY。
            //Width, Height: 此 System.Drawing.Rectangle 的宽度和高度。
            Rectangle r = new Rectangle(ev.PageBounds.Left - (int)ev.PageSettings.HardMarginX,
                                        ev.PageBounds.Top - (int)ev.PageSettings.HardMarginY,
                                        mf.Width, mf.Height);

            // Advanced before drawing, so the checks below compare the count of pages already
            // drawn.
            m_currentPageIndex++;

            //Graphics.DrawImage 方法 (Image, Rectangle)：在指定矩形中指定的位置上绘制指定的 Image，必要时缩放该图像。
            ev.Graphics.DrawImage(mf, r);

            // For a range, printing stops once the page count reaches ToPage. A selection always
            // stops after one sheet, and otherwise more sheets are requested until every stream is
            // drawn.
            if (ps.PrintRange == PrintRange.SomePages)
            {
                if (m_currentPageIndex >= ps.ToPage) ev.HasMorePages = false;
            }
            else if (ps.PrintRange == PrintRange.Selection)
                ev.HasMorePages = false;
            else ev.HasMorePages = m_currentPageIndex < m_streams.Count;
        }

        /// <summary>
        /// Stream factory handed to LocalReport.Render; each rendered page gets a new memory stream
        /// appended to m_streams in page order.
        /// </summary>
        private Stream CreateStream(string name, string fileNameExtension,
            Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            m_streams.Add(stream);
            return stream;
        }

        public bool Print(string printerName)
        {
            try
            {
                // A printer name starting with "YM:" goes to cloud printing, which looks up its
                // own printer for this table and user instead of using this name.
                if (printerName.StartsWith("YM:"))
                {
                    btYM_Click(null, null);
                    return true;
                }
                return Print(printerName, null);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }
        /// <summary>
        /// Renders the report as EMF pages and prints them through a PrintDocument on the named
        /// printer. Dialog settings, when given, replace the printer settings. Returns false after
        /// a warning when nothing rendered, the printer is invalid, or printing fails.
        /// </summary>
        public bool Print(string printerName, PrinterSettings settings)
        {
            try
            {
                Warning[] warnings;
                string deviceInfo = "<DeviceInfo><OutputFormat>EMF</OutputFormat></DeviceInfo>";
                m_streams = new List<Stream>();

                // Every page is written into its own stream through CreateStream; positions are
                // reset to the start so each Metafile reads from the beginning.
                rdlc.LocalReport.Render("Image", deviceInfo, CreateStream, out warnings);
                foreach (Stream stream in m_streams)
                    stream.Position = 0;

                if (m_streams == null || m_streams.Count == 0)
                    return ShowWarning("打印内容为空，请重试！");

                //PrintDocument类 : 执行一个用于描述要打印出页面的打印操作。
                PrintDocument pd = new PrintDocument();

                //获取或设置 PrintController，用于在打印过程中控制 PrintDocument 的打印方式。
                pd.PrintController = new StandardPrintController();

                //获取或设置执行打印操作的打印机的名称。（没有打印服务时 Mono 在此抛出 NullReferenceException）
                try { pd.PrinterSettings.PrinterName = printerName; }
                catch (NullReferenceException) { return ShowWarning("找不到打印机 {0}，请重新选择默认打印机！", printerName); }

                // Every PDir value other than 1 prints in landscape.
                bool landscape = (_temp.PDir == 1) ? false : true;
                pd.DefaultPageSettings.Landscape = landscape; //根据_temp.PDir来设置

                //获取或设置打印文档时所用的打印机设置。
                if (settings != null) pd.PrinterSettings = settings;
                pd.PrinterSettings.DefaultPageSettings.Landscape = landscape;

                if (!pd.PrinterSettings.IsValid)
                    return ShowWarning("找不到打印机 {0}，请重新选择默认打印机！", printerName);

                //设置自定义纸张尺寸
                if (_temp != null)
                {
                    int width = 0, height = 0;
                    // Sizes are in millimetres: 1 takes the template's own values, 2, 4 and 8 are
                    // fixed sizes, and 3 and any other value keep the printer's default paper.
                    switch (_temp.PSize)
                    {
                        case 1:
                            width = _temp.PWidth; height = _temp.PHeight;
                            break;
                        case 2: width = 210; height = 297; break;
                        case 4: width = 240; height = 140; break;
                        case 8: width = 240; height = 2240; break;
                        case 3: break;
                    }
                    // Millimetres become hundredths of an inch: 210 mm gives 210 / 25.4 * 100,
                    // about 826.8, before Func.ConvertInt.
                    if (width > 0)
                    {
                        //PaperSize(指定的纸张大小的StringId, width, height) : 水平宽度和垂直长度，以百分之一英寸为单位
                        PaperSize paperSize = new PaperSize("PS" + _temp.PSize,
                            Func.ConvertInt(width / 25.4 * 100), Func.ConvertInt(height / 25.4 * 100));
                        pd.DefaultPageSettings.PaperSize = paperSize;
                    }
                }

                m_currentPageIndex = 0;

                //PrintPageEvent : 当打印文档并对页进行采样时触发的事件。
                pd.PrintPage += new PrintPageEventHandler(PrintPage);
                // Runs PrintPage repeatedly; the streams are closed and the print counted only
                // after it returns.
                pd.Print();

                foreach (Stream stream in m_streams) stream.Close();
                m_streams = null;
                AddPrintTimes();
                return true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// After a print, a record with _ItemId and a table id raises its PrintTimes count and
        /// writes a 打印 log line in one database block, then calls AfterPrint with that id.
        /// Otherwise AfterPrint gets the ids string when one was loaded.
        /// </summary>
        private void AddPrintTimes()
        {
            if (_ItemId > 0 && TableId > 0)
            {
                Table table = FM.Tables[TableId];
                List<string> sb = new List<string>();
                // The id is bound once as parameter 1 into v_id, so both statements share it.
                sb.Add("v_id := :1;");
                // The count update is added only when the table defines PRINTTIMES; a null count
                // starts from 0.
                if (table.ContainsName("PRINTTIMES"))
                    sb.Add("update {0} set PrintTimes=nvl(PrintTimes,0)+1 where ID=v_id;".
                        FormatStr(table.RealTable));
                sb.Add(string.Format(Builder.AddLog, TableId, "打印"));
                DB.ExecuteNonQueryStr(
                    string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", "v_id number(10);", Func.JoinX(sb)),
                    _ItemId);
                if (AfterPrint != null) AfterPrint(_ItemId.ToString());
            }
            else if (AfterPrint != null && !ids.IsNull()) AfterPrint(ids);
        }
        #endregion

        #region 导出处理
        private void btExcel_Click(object sender, EventArgs e)
        {
            ExportFile(true);
        }
        #endregion

        #region 云打印
        private void btYM_Click(object sender, EventArgs e)
        {
            try
            {
                // The configured printer for this table and user must carry the "YM:" prefix,
                // which is cut off before sending.
                string printer = Builder.GetPrinter(TableId, UserId, DB);
                if (!printer.StartsWith("YM:")) Func.ThrowExp("打印机名称 " + printer + " 需要 YM: 开头");
                PrintYM(printer.Substring(3), CID, DB);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Renders the report to PDF and passes the bytes with the template width and height to
        /// YMHelper for the given company and data provider.
        /// </summary>
        public void PrintYM(string printer, int cid, IDataProvider dp)
        {
            Warning[] warnings;
            string[] streamIds;
            string mimeType = "", encoding = "", extension = "";

            byte[] bytes = rdlc.LocalReport.Render("pdf", null,
                out mimeType, out encoding, out extension, out streamIds, out warnings);

            YMHelper ym = new YMHelper(cid, dp);
            ym.PrintFile(printer, bytes, _temp.PWidth, _temp.PHeight);
        }
        #endregion

        #region PDF导出

        private void btPdf_Click(object sender, EventArgs e)
        {
            ExportFile(false);
        }
        #endregion

        #region 导出处理
        /// <summary>
        /// Renders the report as Excel or PDF, writes it under Func.Local and opens it.
        /// </summary>
        private void ExportFile(bool isExcel)
        {
            try
            {
                Warning[] warnings;
                string[] streamIds;
                string mimeType = "", encoding = "", extension = "";

                string fileName = isExcel ? ".xls" : ".pdf";
                byte[] bytes = rdlc.LocalReport.Render(isExcel ? "Excel" : "pdf", null,
                    out mimeType, out encoding, out extension, out streamIds, out warnings);

                // The file name starts with 零售单 for offline POS with a table id, otherwise with
                // the table's display name.
                string name1 = (User.OffPos && TableId > 0) ? "零售单" : FM.Tables[TableId].DispName;
                // It then adds the first row's MASTERID when present, or Const.NOWEXT, so repeated
                // exports of the same record overwrite one file.
                if (_data.Tables.Count > 0 && _data.Tables[0].Columns.Contains("MASTERID"))
                    name1 += "-" + _data.Tables[0].Rows[0]["MASTERID"].ToString();
                else name1 += "-" + Normetro.Frame.Common.Const.NOWEXT;
                fileName = Func.Local + name1 + fileName;
                FileStream fs = new FileStream(fileName, FileMode.Create);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();

                ProcessStart(fileName);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
        #endregion
    }
}
