/*
 * Shows a report-viewer window that builds a query from a report template, runs it in the
 * background and lets the user filter, refresh, export or close. On load, LoadRdlc prepares the
 * viewer and stores a SQL template in the viewer's Tag. OnSearch then adds the toolbar filters,
 * and Search swaps in the IDs, fills the data source and refreshes. LoadRdlc must run before
 * Search, because Search reads that Tag. ExportFile renders the current report to a file, lays out
 * header fields in it through Excel automation, and opens the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Reflection;
using System.IO;
using System.Data;
using Normetro.Frame.Common;
using Microsoft.Reporting.WinForms;
using Microsoft.Reporting;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Excel = Microsoft.Office.Interop.Excel;
namespace Normetro.Frame.WinUI
{
    public class RdlcGrid : FormBase
    {
        private System.Windows.Forms.Panel plChild;
        private UserWait userWait1;
        private ToolStrip toolAct;
        private ToolStripButton btSearch;
        private ToolStripSeparator toolStripButton3;
        private ToolStripButton btExcel;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private System.Windows.Forms.GroupBox gbMain;
        private ToolStripLabel toolStripLabel1;
        private ToolStripTextBox txStyle;
        private ToolStripLabel toolStripLabel2;
        private ToolStripTextBox txStyleName;
        private ToolStripLabel toolStripLabel3;
        private ToolStripTextBox txClrName;
        private ToolStripSeparator toolStripSeparator1;
        private Microsoft.Reporting.WinForms.ReportViewer rdlc;
        /// <summary>
        /// Replaces the $ID$ placeholder in the stored SQL on every search; it may hold several IDs
        /// separated by commas.
        /// </summary>
        public string IDS;
        Table T;
        /// <summary>
        /// Static cache behind the Template property, so every RdlcGrid in the process shares one
        /// template that is loaded once.
        /// </summary>
        static  Template _Template;
        public RdlcGrid()
        {
            InitializeComponent();
        }
        void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.rdlc = new Microsoft.Reporting.WinForms.ReportViewer();
            this.rdlc.Dock=DockStyle.Fill;
            this.toolStripButton3 = new System.Windows.Forms.ToolStripSeparator();
            this.btExcel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.txStyle = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.txStyleName = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.txClrName = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.rdlc);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(762, 444);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Normetro.Frame.Common.Const.Search;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.txStyle,
            this.toolStripLabel2,
            this.txStyleName,
            this.toolStripLabel3,
            this.txClrName,
            this.toolStripSeparator1,
            this.btSearch,
            this.toolStripButton3,
            this.btExcel,
            this.toolStripSeparator5,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(746, 30);
            this.toolAct.TabIndex = 8;
            this.toolAct.Text = "tools";
            // 
            // btSearch
            // 
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(55, 27);
            this.btSearch.Text = Normetro.Frame.Common.Const.Search;
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(6, 30);
            // 
            // btExcel
            // 
            this.btExcel.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttoexcel;
            this.btExcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btExcel.Name = "btExcel";
            this.btExcel.Size = new System.Drawing.Size(90, 27);
            this.btExcel.Text = "导出Excel";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(55, 27);
            this.btClose.Text = "关闭";
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(746, 417);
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
            this.userWait1.Size = new System.Drawing.Size(756, 438);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(49, 27);
            this.toolStripLabel1.Text = "款号：";
            // 
            // txStyle
            // 
            this.txStyle.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txStyle.Name = "txStyle";
            this.txStyle.Size = new System.Drawing.Size(100, 30);
            this.txStyle.TextBox.MinimumSize = new System.Drawing.Size(100, 0);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(49, 27);
            this.toolStripLabel2.Text = "品名：";
            // 
            // txStyleName
            // 
            this.txStyleName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txStyleName.Name = "txStyleName";
            this.txStyleName.Size = new System.Drawing.Size(100, 30);
            this.txStyleName.TextBox.MinimumSize = new System.Drawing.Size(100, 0);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(49, 27);
            this.toolStripLabel3.Text = "颜色：";
            // 
            // txClrName
            // 
            this.txClrName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txClrName.Name = "txClrName";
            this.txClrName.Size = new System.Drawing.Size(100, 30);
            this.txClrName.TextBox.MinimumSize = new System.Drawing.Size(100, 0);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // RdlcGrid
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(768, 450);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "RdlcGrid";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }

        public override void OnLoad()
        {
            try
            {
                toolAct.ItemClicked += new ToolStripItemClickedEventHandler(toolAct_ItemClicked);
                this.KeyDown += new KeyEventHandler(RdlcGrid_KeyDown);
                // KeyPreview lets the form see Enter before the focused toolbar text box does, so
                // pressing Enter in any filter field runs a search.
                this.KeyPreview = true;                
                // LoadRdlc has to come before OnSearch, because it writes the SQL template into
                // rdlc.Tag and Search reads it from there.
                T = LoadRdlc(rdlc, B);
                OnSearch();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
        /// <summary>
        /// 打开Rdlc报表
        /// </summary>
        /// <param name="rdlc"></param>
        /// <param name="B"></param>
        public static Table LoadRdlc(Microsoft.Reporting.WinForms.ReportViewer rdlc,Builder B)
        {
            rdlc.Reset();
            // Reset clears the previous definition and data sources, so the template layout is
            // loaded fresh each time.
            rdlc.LocalReport.LoadReportDefinition(new StringReader(Template.PXml));
            Table T = B.T;
            string tname = T.TableName;
            string rname = T.RealTable;
            Table dt;
            //调用明细表
            dt = Func.UI.FM.Tables[tname + "DT"];
            if (dt == null && rname != tname)
            {
                tname = rname + "DT";
                dt = Func.UI.FM.Tables[tname];
                if (dt == null)
                {
                    B.ShowWarning("找不到明细表" + tname);
                    return null;
                }
            }
            //有金额吗
            string sDisc = dt.ContainsName("DISCOUNT")?",a.discount":",1.0 discount";
            sDisc +=  dt.ContainsName("FPRICE")?",a.FPrice":",a.dprice FPrice";
            // Strips "QTY" from the quantity column name to get its suffix. For example, "QTY2"
            // gives "2", so the amount column becomes "amount2", or "famount2" when FPRICE exists.
            string sQty = dt.ColQty.Replace("QTY", "");
            string sAmt = "amount" + sQty;
            string isFp = "0";
            if (dt.ContainsName("FPRICE"))
            {
                sAmt  = "famount" + sQty;
                isFp = "1";
            }
            List<ReportParameter> ps = new List<ReportParameter>();
            // HasFPrice is "1" only when the table has an FPRICE column; the report receives it as
            // a string.
            ps.Add(new ReportParameter("HasFPrice", isFp));
            rdlc.LocalReport.SetParameters(ps.ToArray());
            // Fills the template placeholders with the real table, the discount and price
            // expressions, the quantity suffix and the amount column. The result is kept in Tag
            // for Search.
            rdlc.Tag = string.Format(Template.PSql, rname, sDisc, sQty, sAmt);
            return dt;
        }
        void RdlcGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                OnSearch();
            }
        }
        void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Drops the two-letter prefix, so "btSearch" matches "Search". Labels, text boxes and
            // separators produce strings that match no case and are ignored.
            switch (e.ClickedItem.Name.Substring(2))
            {
                case "Search": OnSearch(); break;
                case "Excel": ExportFile(rdlc, B, true); break;
                case "Close": this.Close(); break;
            }
        }
        void OnSearch()
        {
            string where = "";
            // Each non-empty filter adds one " and …" condition; empty boxes add nothing. Search
            // then appends this text after the ID-substituted SQL.
            if (!string.IsNullOrEmpty(txStyle.Text)) where += " and " + Func.GetCodeSql("style", txStyle.Text);
            if (!string.IsNullOrEmpty(txStyleName.Text)) where += " and " + Func.GetCodeSql("styleName", txStyleName.Text);
            if (!string.IsNullOrEmpty(txClrName.Text)) where += " and " + Func.GetCodeSql("clrname", txClrName.Text);
            Search(userWait1, rdlc, IDS, where);
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="rdlc"></param>
        /// <param name="ids">主单ID范围值，可以多个用逗号分隔</param>
        public static void Search(UserWait userWait1,ReportViewer rdlc,string ids,string where)
        {
            int zoom = rdlc.ZoomPercent;
            // Replaces every $ID$ in the stored template with ids and appends the extra
            // conditions.
            string sql = rdlc.Tag.ToString().Replace("$ID$",ids) + where;
            rdlc.LocalReport.DataSources.Clear();
            DataSet data = null;
            // The first delegate runs the query and AddSizes on the wait control's worker. The
            // second delegate binds the first result table under the data source name "BusOutDt"
            // that the report expects.
            userWait1.RunAync(delegate() { data = Func.UI.DB.ExecuteDataSetStr(sql); RdlcViewer.AddSizes(data.Tables[0],Func.UI.FM.GetSysInt(3104),Func.UI.DB,Func.UI.CID);},
                delegate() { 
                    rdlc.LocalReport.DataSources.Add(new ReportDataSource("BusOutDt", data.Tables[0]));
                    // ShowDocumentMapButton serves as a first-run flag. The first search switches
                    // to print layout at page width and clears the flag, so later searches only
                    // call RefreshReport.
                    if (rdlc.ShowDocumentMapButton)
                    {
                        rdlc.SetDisplayMode(DisplayMode.PrintLayout);
                        rdlc.ZoomMode = ZoomMode.PageWidth;
                        rdlc.ShowDocumentMapButton = false;
                    }
                    else rdlc.RefreshReport();
                });
        }

        /// <summary>
        /// 系统提供接口导出对应的rdlc报表
        /// </summary>
        /// <param name="rdlc">rdlc</param>
        /// <param name="b">表头数据</param>
        /// <param name="isExcel">是否导出excel</param>
        public static void ExportFile(Microsoft.Reporting.WinForms.ReportViewer rdlc, Builder b, bool isExcel)
        {
            try
            {
                string tableName = "";
                if (b != null) tableName = b.T.DispName;


                Microsoft.Reporting.WinForms.Warning[] w;
                string[] s;
                string _Encoding;
                string _FileExt;
                string _MimeType;
                // Renders with the "Excel" or "pdf" format, and the output bytes are written
                // straight to a file.
                byte[] buff = rdlc.LocalReport.Render(isExcel ? "Excel" : "pdf", null, out  _MimeType, out  _Encoding, out  _FileExt, out s, out w);
                string AFileName = isExcel ? ".xls" : ".pdf";

                tableName += "-" + Const.NOWEXT;
                // The file path is Func.Local, then the display name, a dash, Const.NOWEXT and the
                // extension, for example Local + "Orders-" + NOWEXT + ".xls".
                tableName = Func.Local + tableName;
                tableName += AFileName;

                FileStream stream = new FileStream(tableName, FileMode.Create);
                stream.Write(buff, 0, buff.Length);

                stream.Close();

                object Nothing = System.Reflection.Missing.Value;
                Excel.Workbook oBook = Func.ExcelOpen(tableName);
                Excel.Range tempRange = null;

                #region 删除空列
                //取所有列数;
                Excel.Worksheet oSheet = (Excel.Worksheet)oBook.ActiveSheet;
                int Count = oSheet.UsedRange.Columns.Count;
                int TempCount = Count - 1;
                // Walks columns from right to left, so deleting a column never shifts a column
                // that has not been checked yet. Columns whose width converts to exactly 1 are
                // removed.
                for (; TempCount > 0; TempCount--)
                {
                    tempRange = (Excel.Range)oSheet.Cells[1, TempCount];
                    if (Func.ConvertMoney(tempRange.ColumnWidth) == 1)
                        tempRange.EntireColumn.Delete(0);
                }
                #endregion

                #region 判断表体宽度,打印顶部得知在插入位置
                //打印顶部的宽度位置
                List<int> iColumn;
                int index;
                decimal w1;
                if (b != null && b._plTop != null)
                {
                    // Splits the sheet into header slots. It adds up column widths from column 1,
                    // and each time the total passes 28 it starts a slot at the next column. For
                    // example, widths 10, 10, 10 give a slot at column 4. It stops once four slot
                    // starts exist.
                    iColumn = new List<int>();
                    iColumn.Add(1);
                    index = 1;
                    w1 = 0;
                    while (true)
                    {
                        tempRange = (Excel.Range)oSheet.Cells[1, index++];
                        w1 += Func.ConvertMoney(tempRange.ColumnWidth);
                        if (w1 >28)
                        {
                            w1 = 0;
                            iColumn.Add(index);
                            if (iColumn.Count >= 4)
                            {
                                break;
                            }
                        }

                    }
                    //插入顶部区域
                    int rowInsert = b._plTop.Height / 30;
                    tempRange = (Excel.Range)oSheet.Cells[1, 1];
                    TempCount = 0;
                    for (; TempCount < rowInsert; TempCount++)
                    {
                        tempRange.EntireRow.Insert(Excel.XlDirection.xlUp, Excel.XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
                        tempRange = (Excel.Range)oSheet.Cells[1, 1];
                        tempRange.RowHeight = 25;
                    }
                    //开始导表头
                    foreach (Control c in b._plTop.Controls)
                    {
                        if (c is PanelEx)
                        {
                            PanelEx pl = (PanelEx)c;
                            string val = pl.C.DispName + "：" + pl.GetEditVal();
                            // Maps each header field's pixel position to a cell. The horizontal
                            // slot is Left divided by Const.WIDTH. The row is (Top - 16) / 30 + 1,
                            // so a Top of 46 lands in row 2.
                            int x = pl.Left / Const.WIDTH;
                            int y = (pl.Top - 16) / 30 + 1;
                            tempRange = (Excel.Range)oSheet.Cells[y, iColumn[x]];
                            tempRange.WrapText = false;
                            tempRange.Style.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                            tempRange.Value2 = val;
                        }

                    }
                }
                
                #endregion

                Microsoft.Office.Interop.Excel.Application oApp = oBook.Application;
                // Saves and closes the workbook, then quits Excel. Dropping the references and
                // calling GC.Collect releases the automation objects before the file is opened.
                oBook.Close(true, Nothing, Nothing);
                oBook = null;
                oApp.Quit();
                oApp = null;
                GC.Collect();

                //导出后显示导出excel文件
                Func.UI.ProcessStart(tableName);
            }
            catch (Exception e)
            {
                Func.UI.ShowWarning(e);
            }
        }

        /// <summary>
        /// 报表内容
        /// </summary>
        public static Normetro.Frame.Common.Template Template
        {
            get {
                if (_Template== null)
                {
                    // Asks the database procedure "GetTempDef" for the current user's template ID
                    // and builds the template only on the first access.
                    int tmpid = Func.ConvertInt(Func.UI.DB.ExecuteScalar("GetTempDef", 714, Func.UI.UserId));
                    _Template= new Template(tmpid);
                }
                return _Template; 
            }
        }

    }
}
