/*
 * Uploads a chosen file to the server and has the server import it into table TableId, listing the
 * current user's import records for that table. OnLoad builds the B2 list filtered by table and
 * creator. The Import button opens a file dialog and hands a TransBox upload to B2. When the
 * upload finishes without error, DoImport posts SysImport with the uploaded path and then
 * refreshes B2 and the caller's list B. The background toggle only changes a flag sent to the
 * server.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 导入：列出本表(TableId)本人的导入记录(SYSIMPORT，双击打开)，"导入文件"把选中的文件上传到
    /// 服务器 \公司\IMPORT\，再由服务器(PostHttp "SysImport")装载并逐行导入(TSQL.IMPORT)，
    /// 结果写回导入记录。B 为调用方列表的构造器，Query 为父单据ID(导入明细时)，导入后刷新 B。
    /// </summary>
    public class SysImport : FormBase
    {
        private ListLayout ui;
        private ToolStripButton btAsync;
        /// <summary>导入记录列表的构造器</summary>
        public Builder B2;

        public SysImport()
        {
            ui = ListLayout.Build(this, true, true);
            Name = "SysImport";
            Text = "导入";
            btAsync = ListLayout.Button("btAsync", "后台执行", Func.CheckImage(false, true), true);
            ui.toolAct.Items.AddRange(new ToolStripItem[] {
                ListLayout.Button("btImport", Const.Import, Properties.Resources.import, true),
                ListLayout.Sep("sp1"),
                btAsync,
                ListLayout.Sep("sp2"),
                ListLayout.Button("btClose", Const.Close, Properties.Resources.close, true)
            });
            ui.toolAct.ItemClicked += toolAct_ItemClicked;
        }

        public override void OnLoad()
        {
            try
            {
                Table imp = FM.Tables["SYSIMPORT"];
                // Without SYSIMPORT, the thrown error is shown by the catch and B2 stays unset.
                if (imp == null) Func.ThrowExp("没有导入记录表 SYSIMPORT");
                // Lists only this table's records that were created by this user.
                string wx = string.Format("SYSIMPORT.TABLEID={0} AND SYSIMPORT.CREATEID={1}", TableId, UserId);
                B2 = new Builder(this, imp.ID, wx);
                B2.GetListInit();
                Table t = FM.Tables[TableId];
                ui.gbMain.Text = (t == null ? "" : t.DispName) + " - 导入";
                B2.DoSearch();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "btAsync":
                    // The button acts as a checkbox. Its Checked state is read later in DoImport
                    // and sent to the server as 1 or 0.
                    btAsync.Checked = !btAsync.Checked;
                    btAsync.Image = Func.CheckImage(btAsync.Checked, true);
                    break;
                case "btImport":
                    ChooseFile();
                    break;
                case "btClose":
                    Close();
                    break;
            }
        }

        private void ChooseFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "导入文件(*.xlsx;*.xls;*.csv;*.txt)|*.xlsx;*.xls;*.csv;*.txt|所有文件|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The server path is \Company\IMPORT\ followed by the user id, Const.NOWEXT and
                // the local file's extension, so uploads from different users get different names.
                string remote = string.Format("\\{0}\\IMPORT\\{1}_{2}{3}", User.Company, UserId, Const.NOWEXT, Path.GetExtension(dlg.FileName));
                TransBox box = new TransBox();
                box.IsUpload = true;
                box.Files.Add(remote, new SysFile(dlg.FileName));
                box.Completed += box_Completed;
                B2.OpenChild(box);
            }
        }

        private void box_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only an upload without an error triggers the import. The sender's Guid is the
            // server-relative path the file was stored under, and it is passed along with the
            // local path. BeginInvoke runs DoImport on the form's thread.
            if (e.Error == null)
                BeginInvoke(new Action<string, string>(DoImport), ((Transfer.FileTransferUpload)sender).Guid, ((Transfer.FileTransferBase)sender).LocalFilePath);
        }

        /// <summary>服务器导入已上传的文件，结果写回 SYSIMPORT 并返回说明</summary>
        private void DoImport(string remote, string local)
        {
            JsonOut jout = null;
            ui.userWait1.RunAync(delegate
            {
                // The server receives the async flag, the user, the table, the parent id Query,
                // Cascade (empty when unset), the server path and only the file name of the local
                // path.
                jout = DB.PostHttp("SysImport", 600, "", btAsync.Checked ? 1 : 0, UserId, TableId, Query,
                    Func.IsNull(Cascade) ? "" : Cascade, remote, Path.GetFileName(local));
            }, delegate
            {
                B2.DoSearch();
                if (B != null) B.DoSearch();
                // A non-empty scale in the reply is shown to the user. On failure only the import
                // list is refreshed, since the server may still have written a record.
                if (jout != null && !Func.IsNull(jout.scale)) ShowMessage(jout.scale);
            }, delegate (string msg) { B2.DoSearch(); });
        }
    }
}
