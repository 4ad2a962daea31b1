/*
 * Lists this table's export records for the current user and runs exports on the server in the
 * background, then downloads and opens the resulting file. OnLoad builds a Builder filtered by
 * table and user, puts it in a new tab and searches. toolAct_ItemClicked dispatches toolbar items
 * by name: toggles, folder, close, or an export request. The caller sets SQL, FieldInfo and _B
 * before exporting; _B is also read in OnLoad when flag 4050 is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Normetro.Frame.WinUI.Transfer;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;
using FlexCell;

namespace Normetro.Frame.WinUI
{
    public partial class SysExport : FormBase
    {
        /// <summary>
        /// Backed by the read-only text box; exports send at most its first 500 characters.
        /// </summary>
        public string FileMemo
        {
            get { return txSqlx.Text; }
            set { txSqlx.Text = value; }
        }         

        /// <summary>
        /// With print on, _B supplies the table, column count and parent item id for the print SQL.
        /// </summary>
        public Builder _B;
        public string SQL;
        public string FieldInfo;

        public SysExport()
        {
            InitializeComponent();
        }

        public override void OnLoad()
        {
            // With TableId 12 and UserId 5 this gives "SYSEXPORT.TABLEID=12 AND
            // SYSEXPORT.CREATEID=5".
            string wx = string.Format("SYSEXPORT.TABLEID={0} AND SYSEXPORT.CREATEID={1}", TableId, UserId);
            B = new Builder(this, 602, wx, null);

            gbMain.Text = FM.Tables[TableId].DispName + " - 导出";

            TabPage tp = new TabPage();
            tp.BackColor = System.Drawing.SystemColors.Window;
            tp.Padding = new System.Windows.Forms.Padding(3);
            tp.Text = B.T.DispName;
            tabSubItem.TabPages.Add(tp);
            // Runs after the page is added, because it is given SelectedTab, which is then the new
            // page.
            B.GetEditSubInit(tabSubItem.SelectedTab);
            B.DoSearch();

            tabSubItem.Visible = true;

            //打印开关切换
            if (FM.GetSysFlg(4050) && _B._PB != null && _B._PB.T.ShowTypes(ShowType.BusPrint))
                btPrint.Visible = spPrint.Visible = true;
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Button names begin with "bt", so "btAsync" yields "Async".
            string s = e.ClickedItem.Name.Substring(2);
            switch (s)
            {
                case "Async":
                    btAsync.Checked = !btAsync.Checked;
                    // Returns so toggling never falls through to the export path.
                    btAsync.Image = Func.CheckImage(btAsync.Checked, true); return;
                case "Print":
                    btPrint.Checked = !btPrint.Checked;
                    btPrint.Image = Func.CheckImage(btPrint.Checked, true); return;
                case "WSE":
                    ProcessStart("http://downloads.example/server/WSE3.0.msi"); return;
                case "Dir":
                    System.Diagnostics.Process.Start("Explorer.exe", Func.Local.ToString()); return;
                case "Close":
                    Close(); return;
            }

            string text = e.ClickedItem.Text;
            // "导出Excel" passes; other items fail this test and do nothing.
            if (text.Length > 2 && text.Substring(0, 2) == "导出")
            {
                // "btExpxlsx" gives ".xlsx", "btExpcsv" gives ".csv".
                string fileExt = "." + e.ClickedItem.Name.Substring(5);
                string fileMemo = (FileMemo.Length > 500) ? FileMemo.Substring(0, 500) : FileMemo;

                JsonOut jout = new JsonOut();

                // The work runs off the UI thread. The second and third delegates both refresh the
                // list.
                this.userWait1.RunAync(
                    delegate()
                    {
                        // Quotes are stripped because the memo is formatted into a SQL string.
                        DB.ExecuteNonQueryStr(string.Format(Builder.AddLog2,
                            TableId, text, fileMemo.Replace("'", "")));

                        // Printing replaces FieldInfo and SQL with the template's XML and its PSql
                        // filled from _B.
                        if (btPrint.Checked)
                        {
                            var temp = this.FM.RdlcViewers[735].Template;
                            string prn = string.Format(temp.PSql, _B.T.RealTable,
                                _B.T.ColQty, _B._PB._ItemId);
                            jout = this.DB.PostHttp("SysExport", 60, "",
                                btAsync.Checked ? 1 : 0, fileExt, UserId, TableId, fileMemo,
                                temp.PXml, prn);
                        }
                        else
                            jout = this.DB.PostHttp("SysExport", 60, "",
                                btAsync.Checked ? 1 : 0, fileExt, UserId, TableId, fileMemo,
                                FieldInfo, SQL);
                    },
                    delegate()
                    {
                        // Expects scale as "name\tfile" (the local file name under Func.Local, then the
                        // server file); any other shape skips the download but still refreshes the list.
                        string[] ss = Func.ConvertStr(jout.scale).Split('\t');
                        if (jout.success && ss.Length == 2)
                        {
                            TransBox fbox = new TransBox();
                            fbox.LocalSaveFolder = Func.Local + ss[0];
                            fbox.AddFile(ss[1]);
                            // Once the transfer completes, box_Completed opens the downloaded
                            // file.
                            fbox.Completed += new RunWorkerCompletedEventHandler(box_Completed);
                            OpenChild(fbox);
                        }
                        B.DoSearch();
                    },
                    delegate(string g) { B.DoSearch(); }
                );
            }
        }

        void box_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed transfer opens nothing.
            if (e.Error == null)
            {
                string fileName = ((FileTransferBase)sender).LocalFilePath;

                ProcessStart(fileName);
            }
        }
    }
}
