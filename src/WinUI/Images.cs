/*
 * A user control that shows the images of one record of a sub-table as a grid of 150-pixel
 * thumbnails, and lets the user add, replace, delete, reorder, colour-tag and open them. OnLoadSub
 * must run first: it builds the controls, takes B, PB and the Image1 column from the SubTable, and
 * loads the grid. The selection lives in SelRow and SelBox; clicking a thumbnail sets them and
 * every editing button reads them. Adding and replacing go through a TransBox upload, and closing
 * that box with OK runs the statements queued in exec and reloads the grid. Delete, move and
 * colour calls write to the database at once and patch the grid in place.
 */
using Normetro.Frame.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI
{
    public class Images : UserBase, ISubTable
    {
        #region 界面

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btNext;
        private System.Windows.Forms.Button btPrev;
        private System.Windows.Forms.Button btDelete;
        private System.Windows.Forms.Button btUpdate;
        private System.Windows.Forms.Button btInsert;
        private System.Windows.Forms.Button btRefresh;
        private System.Windows.Forms.Button btOrig;
        private System.Windows.Forms.Button btClr;
        private System.Windows.Forms.ComboBox ddlClr;
        private System.Windows.Forms.FlowLayoutPanel flow1;

        /// <summary>
        /// Builds the toolbar and the thumbnail panel. btClr and ddlClr start hidden; OnLoadSub
        /// shows them only when the table has a CLRID column.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btClr = new System.Windows.Forms.Button();
            this.ddlClr = new System.Windows.Forms.ComboBox();
            this.btOrig = new System.Windows.Forms.Button();
            this.btRefresh = new System.Windows.Forms.Button();
            this.btNext = new System.Windows.Forms.Button();
            this.btPrev = new System.Windows.Forms.Button();
            this.btDelete = new System.Windows.Forms.Button();
            this.btUpdate = new System.Windows.Forms.Button();
            this.btInsert = new System.Windows.Forms.Button();
            this.flow1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btClr);
            this.panel1.Controls.Add(this.ddlClr);
            this.panel1.Controls.Add(this.btOrig);
            this.panel1.Controls.Add(this.btRefresh);
            this.panel1.Controls.Add(this.btNext);
            this.panel1.Controls.Add(this.btPrev);
            this.panel1.Controls.Add(this.btDelete);
            this.panel1.Controls.Add(this.btUpdate);
            this.panel1.Controls.Add(this.btInsert);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3);
            this.panel1.Size = new System.Drawing.Size(808, 42);
            this.panel1.TabIndex = 0;
            // 
            // btClr
            // 
            this.btClr.Dock = System.Windows.Forms.DockStyle.Left;
            this.btClr.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btClr.Location = new System.Drawing.Point(677, 3);
            this.btClr.Name = "btClr";
            this.btClr.Size = new System.Drawing.Size(85, 36);
            this.btClr.TabIndex = 8;
            this.btClr.Text = "绑定颜色";
            this.btClr.UseVisualStyleBackColor = true;
            this.btClr.Visible = false;
            this.btClr.Click += new System.EventHandler(this.btClr_Click);
            // 
            // ddlClr
            // 
            this.ddlClr.Dock = System.Windows.Forms.DockStyle.Left;
            this.ddlClr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlClr.Font = new System.Drawing.Font("宋体", 14F);
            this.ddlClr.FormattingEnabled = true;
            this.ddlClr.Location = new System.Drawing.Point(538, 3);
            this.ddlClr.Name = "ddlClr";
            this.ddlClr.Size = new System.Drawing.Size(139, 27);
            this.ddlClr.TabIndex = 7;
            this.ddlClr.Visible = false;
            // 
            // btOrig
            // 
            this.btOrig.Dock = System.Windows.Forms.DockStyle.Left;
            this.btOrig.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOrig.Location = new System.Drawing.Point(453, 3);
            this.btOrig.Name = "btOrig";
            this.btOrig.Size = new System.Drawing.Size(85, 36);
            this.btOrig.TabIndex = 6;
            this.btOrig.Text = "看大图";
            this.btOrig.UseVisualStyleBackColor = true;
            this.btOrig.Click += new System.EventHandler(this.btOrig_Click);
            // 
            // btRefresh
            // 
            this.btRefresh.Dock = System.Windows.Forms.DockStyle.Left;
            this.btRefresh.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btRefresh.Location = new System.Drawing.Point(378, 3);
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(75, 36);
            this.btRefresh.TabIndex = 5;
            this.btRefresh.Text = "刷新";
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            // 
            // btNext
            // 
            this.btNext.Dock = System.Windows.Forms.DockStyle.Left;
            this.btNext.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btNext.Location = new System.Drawing.Point(303, 3);
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(75, 36);
            this.btNext.TabIndex = 4;
            this.btNext.Text = "后移";
            this.btNext.UseVisualStyleBackColor = true;
            this.btNext.Click += new System.EventHandler(this.btNext_Click);
            // 
            // btPrev
            // 
            this.btPrev.Dock = System.Windows.Forms.DockStyle.Left;
            this.btPrev.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btPrev.Location = new System.Drawing.Point(228, 3);
            this.btPrev.Name = "btPrev";
            this.btPrev.Size = new System.Drawing.Size(75, 36);
            this.btPrev.TabIndex = 3;
            this.btPrev.Text = "前移";
            this.btPrev.UseVisualStyleBackColor = true;
            this.btPrev.Click += new System.EventHandler(this.btPrev_Click);
            // 
            // btDelete
            // 
            this.btDelete.Dock = System.Windows.Forms.DockStyle.Left;
            this.btDelete.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btDelete.Location = new System.Drawing.Point(153, 3);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(75, 36);
            this.btDelete.TabIndex = 2;
            this.btDelete.Text = "删除";
            this.btDelete.UseVisualStyleBackColor = true;
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // btUpdate
            // 
            this.btUpdate.Dock = System.Windows.Forms.DockStyle.Left;
            this.btUpdate.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btUpdate.Location = new System.Drawing.Point(78, 3);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(75, 36);
            this.btUpdate.TabIndex = 1;
            this.btUpdate.Text = "修改";
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // btInsert
            // 
            this.btInsert.Dock = System.Windows.Forms.DockStyle.Left;
            this.btInsert.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btInsert.Location = new System.Drawing.Point(3, 3);
            this.btInsert.Name = "btInsert";
            this.btInsert.Size = new System.Drawing.Size(75, 36);
            this.btInsert.TabIndex = 0;
            this.btInsert.Text = "添加";
            this.btInsert.UseVisualStyleBackColor = true;
            this.btInsert.Click += new System.EventHandler(this.btInsert_Click);
            // 
            // flow1
            // 
            this.flow1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.flow1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flow1.Location = new System.Drawing.Point(3, 45);
            this.flow1.Name = "flow1";
            this.flow1.Size = new System.Drawing.Size(808, 256);
            this.flow1.TabIndex = 1;
            // 
            // Images
            // 
            this.Controls.Add(this.flow1);
            this.Controls.Add(this.panel1);
            this.Name = "Images";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(814, 304);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region 子表处理

        Builder PB;
        Builder B;
        SubTable _sub; //当前行响应的子表对象
        /// <summary>
        /// SelRow and SelBox are set together from one thumbnail in bt_Click and cleared together
        /// in btRefresh_Click, so SelBox.Tag is the same DataRow as SelRow.
        /// </summary>
        DataRow SelRow;
        PictureBox SelBox;
        /// <summary>
        /// The table's Image1 column: its CascadeFilter is the file-dialog filter, and its
        /// CustomFormat and Precision feed the size limits in UpFiles.
        /// </summary>
        Column InvokeC;
        /// <summary>
        /// Statements waiting for the current upload. Each insert or update rebuilds the list, and
        /// only box_FormClosed runs it.
        /// </summary>
        List<string> exec;

        /// <summary>
        /// Must be the first call on this control, because every handler below reads B, PB and
        /// InvokeC, and they are set only here.
        /// </summary>
        public void OnLoadSub(SubTable sub)
        {
            InitializeComponent();

            //去掉水平滚动条
            this.flow1.HorizontalScroll.Maximum = 0;
            this.flow1.AutoScroll = true;

            _sub = sub;
            B = sub.B;
            PB = sub.B._PB;
            this.InvokeC = B.T.Columns["Image1"];

            // Runs only after the fields above are set, since the refresh reads B and PB.
            btRefresh_Click(null, null);

            //如果让录入者选颜色，得容许用户先录入颜色，并能取到颜色
            if (B.T.ContainsName("CLRID"))
            {
                ddlClr.Visible = btClr.Visible = true;
                // The colour list is limited to this table and the current item id; ID is the
                // stored value and CLRNAME is the shown text.
                DataTable dt = B._DB.ExecuteDataTable("Images_GetClr", B.T.ID, PB._ItemId);
                ddlClr.DataSource = dt;
                ddlClr.ValueMember = "ID";
                ddlClr.DisplayMember = "CLRNAME";
            }
        }
        #endregion

        #region 上传处理，

        /// <summary>
        /// Queues each selected file for upload and pairs it with one Images_Insert statement under
        /// the current item. Nothing reaches the database until the transfer box closes with OK.
        /// </summary>
        private void btInsert_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = InvokeC.CascadeFilter;
                ofd.Multiselect = true;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string[] files = ofd.FileNames;
                    if (files.Length == 0) return;

                    TransBox box = new TransBox();
                    box.FormClosed += box_FormClosed;

                    box.IsUpload = true; //只传不下
                    box.Files.Clear();

                    Table PT = InvokeC.Table;
                    // Replacing the list drops statements left from any earlier box that never
                    // closed with OK.
                    this.exec = new List<string>();
                    foreach (string localFile in files)
                    {
                         string NowName = UpFiles(box, localFile, InvokeC, PT.RealTable, false);

                        FileInfo fi = new FileInfo(localFile);
                        // Quotes are doubled so that a name like a'b.jpg stays one SQL literal,
                        // 'a''b.jpg'.
                        exec.Add(string.Format("Images_Insert({0},{1},'{2}','{3}');",
                            PT.ID, PB._ItemId, fi.Name.Replace("'", "''"), NowName.Replace("'", "''")));
                    }
                    Form.OpenChild(box); //用户看到列表
                }
            }

            catch (Exception ex) { Form.ShowWarning(ex); }
        }
        //返回相对路径文件
        public static string UpFiles(TransBox box, string localFile, Column C, string table, bool useOrig)
        {
            // The size limit in kilobytes is system setting 3201, unless the column's CustomFormat
            // holds a positive number, which then takes over.
            int maxSize = Func.UI.FM.GetSysInt(3201);
            if (Func.ConvertInt(C.CustomFormat) > 0) maxSize = Func.ConvertInt(C.CustomFormat);

            int miniSize = C.Precision;// 缩略图尺寸

            string cmpFile = localFile;
            string miniFile = "";

            //1、压缩文件
            FileInfo fi = new FileInfo(cmpFile);
            // File length in kilobytes: a 2,560,000-byte file gives 2500. With a limit of 2000 it
            // is shrunk into a copy under Func.Local, and that copy is uploaded instead of the
            // source.
            int sz = Func.ConvertInt(fi.Length / (double)(1024));

            string cmp;
            //先按大图进行压缩上传
            if (sz > maxSize)
            {
                cmp = Func.Local + fi.Name;
                Func.ImageZoom(cmpFile, cmp, maxSize);
                cmpFile = cmp;
                fi = new FileInfo(cmpFile);
            }

            // A thumbnail is made from the possibly shrunk file only when the column's Precision
            // is positive. It is stored under the same name in a 0 subfolder beside the main
            // image.
            if (miniSize > 0)
            {
                miniFile = Func.Local + "_mini_" + fi.Name;
                Func.ImageZoom(cmpFile, miniFile, 0, miniSize, true);
            }

            // NOWEXT is to the second: later files of one upload also take their place in it.
            string NowName = Const.NOWEXT + (box.Files.Count > 0 ? "_" + box.Files.Count : "") + fi.Extension;
            // With useOrig the stored name is the source file name, because a shrunk copy keeps
            // fi.Name.
            if (useOrig) NowName = new FileInfo(cmpFile).Name;
            // Remote paths are grouped first by company and then by table, giving
            // \company\table\name. Only the main image path is returned, not the thumbnail path.
            string local = string.Format(@"\{0}\{1}\", FormBase.User.Company, table);
            string relative = local + NowName;

            box.Files.Add(relative, new SysFile(cmpFile)); //压缩图

            if (!Func.IsNull(miniFile))
                box.Files.Add(local + @"0\" + NowName, new SysFile(miniFile)); //缩略图
            return relative;
        }
        #endregion

        #region 完事了，更新UI界面

        void box_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The transfer window closes with OK only once every file is uploaded.
            if (((Form)sender).DialogResult != DialogResult.OK) return;
            try
            {
                // Runs every queued statement as one anonymous DECLARE/BEGIN/END block in a single
                // call, then reloads the grid so new or replaced images show up.
                B._DB.ExecuteNonQueryStr("DECLARE\r\n" + string.Empty +
                    "\r\nBEGIN\r\n" + Func.JoinX(exec) + "\r\nEND;");

                btRefresh_Click(null, null);
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }
        #endregion

        #region 修改功能
        /// <summary>
        /// Replaces the selected image and accepts one file only. The queued Images_Update is keyed
        /// by the selected row's ID rather than the item id. It reuses the same upload and close
        /// path as adding.
        /// </summary>
        private void btUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelRow != null && flow1.Controls.Count > 0)
                {
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Filter = InvokeC.CascadeFilter;
                    ofd.Multiselect = false;
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        string[] files = ofd.FileNames;
                        if (files.Length == 0) return;

                        TransBox box = new TransBox();
                        box.FormClosed += box_FormClosed;

                        box.IsUpload = true; //只传不下
                        box.Files.Clear();

                        Table PT = InvokeC.Table;
                        this.exec = new List<string>();
                        foreach (string localFile in files)
                        {
                            string NowName = UpFiles(box, localFile, InvokeC, PT.RealTable, false);
                            FileInfo fi = new FileInfo(localFile);
                            exec.Add(string.Format("Images_Update({0},{1},'{2}','{3}');",
                                PT.ID, SelRow["ID"], fi.Name.Replace("'", "''"), NowName.Replace("'", "''")));
                        }
                        Form.OpenChild(box); //用户看到列表
                    }
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }
        #endregion

        #region 删除功能
        /// <summary>
        /// Deletes at once after confirmation, then selects a neighbouring box so the buttons keep
        /// a target.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelRow != null && flow1.Controls.Contains(SelBox) && Form.ShowQuestion("是否删除? 注意删除后不可恢复！"))
                {
                    B._DB.ExecuteNonQuery("Images_Delete", B.T.ID, SelRow["ID"]);
                    int last = flow1.Controls.IndexOf(SelBox);
                    flow1.Controls.Remove(SelBox);

                    // Keeps the same slot where possible. With four boxes, deleting index 1
                    // selects the box that moved into index 1. Deleting index 3 leaves three
                    // boxes, so 3 is clamped to 2. When no boxes remain, nothing is clicked.
                    if (last >= flow1.Controls.Count && flow1.Controls.Count > 0) last = flow1.Controls.Count - 1;
                    if (last >= 0 && last < flow1.Controls.Count)
                        bt_Click(flow1.Controls[last], null);
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }

        #endregion

        #region 移动位置
        private void btPrev_Click(object sender, EventArgs e)
        {
            try
            {
                // The database order and the panel order change together, so no reload is needed;
                // the box at index 0 is not moved.
                if (SelRow != null && flow1.Controls.IndexOf(SelBox) > 0)
                {
                    B._DB.ExecuteNonQuery("Images_Move", B.T.ID, PB._ItemId, SelRow["ID"], -1);
                    flow1.Controls.SetChildIndex(SelBox, flow1.Controls.IndexOf(SelBox) - 1);
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelRow != null)
                {
                    // Mirrors btPrev_Click with a step of +1, in both the database call and the
                    // panel order.
                    B._DB.ExecuteNonQuery("Images_Move", B.T.ID, PB._ItemId, SelRow["ID"], 1);
                    flow1.Controls.SetChildIndex(SelBox, flow1.Controls.IndexOf(SelBox) + 1);
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }
        #endregion

        #region 查看和选择
        void btRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // The old boxes and rows are discarded, so the selection must be cleared with
                // them.
                SelRow = null;
                SelBox = null;
                flow1.Controls.Clear();
                foreach (DataRow dr in B._DB.ExecuteDataTable("Images_Get", B.T.ID, PB._ItemId).Rows)
                {
                    PictureBox bt = new PictureBox();
                    // Each box keeps its DataRow in Tag; bt_Click and bt_Paint read it back from
                    // there. Images load from the Image1_File column through Func.LoadAsync.
                    bt.Tag = dr;
                    bt.BackColor = Const.WHITE;
                    bt.Margin = new Padding(3);
                    bt.Cursor = Cursors.Hand;
                    bt.Width = bt.Height = 150;
                    bt.SizeMode = PictureBoxSizeMode.Zoom;
                    Func.LoadAsync(bt, dr["Image1_File"].ToString());
                    bt.Click += bt_Click;
                    bt.Paint += bt_Paint; //画图与名称
                    flow1.Controls.Add(bt);
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }

        void bt_Click(object sender, EventArgs e)
        {
            PictureBox bt = (PictureBox)sender;
            // The FixedSingle border marks the selection, and at most one box has it. That is why
            // the loop stops at the first bordered box. Clicking the box that is already selected
            // changes nothing.
            if (bt.BorderStyle != BorderStyle.FixedSingle)
            {
                foreach (PictureBox b in flow1.Controls)
                    if (b.BorderStyle == BorderStyle.FixedSingle)
                    {
                        b.BorderStyle = BorderStyle.None;
                        break;
                    }

                bt.BorderStyle = BorderStyle.FixedSingle;
                SelBox = bt;
                SelRow = (DataRow)bt.Tag;
            }
        }

        //重绘一下图片上的文字
        void bt_Paint(object sender, PaintEventArgs e)
        {

            // Paints over the loaded image. When the row has a non-empty clrname, the name sits on
            // a translucent white strip (alpha 200 of 255) that covers the bottom 25 pixels of the
            // 150-pixel box, starting at y 125.
            PictureBox bt = (PictureBox)sender;
            if (bt.Tag is DataRow)
            {
                DataRow dr = (DataRow)bt.Tag;
                if (dr.Table.Columns.Contains("clrname"))
                {
                    string clr = Func.ConvertStr(dr["clrname"]);
                    if (!Func.IsNull(clr))
                    {
                        e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(200, Color.White)), 1, 125, 148, 25);
                        e.Graphics.DrawString(clr, new Font("宋体", 12), Brushes.Black, new Point(5, 128));
                    }
                }
            }

            // The selected box also gets a 2-pixel red frame on top of its single border.
            if (bt.BorderStyle == BorderStyle.FixedSingle)
            {
                Pen pen = new Pen(Color.Red, 2);
                e.Graphics.DrawRectangle(pen, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.X + e.ClipRectangle.Width - 1, e.ClipRectangle.Y + e.ClipRectangle.Height - 1);
            }
        }
        #endregion

        #region 看大图
        /// <summary>
        /// Downloads the file in the selected row's Image1_path into a local folder named after
        /// Image1. Once the transfer finishes without error, box_Completed opens the file. Rows
        /// with an empty Image1 are skipped.
        /// </summary>
        private void btOrig_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelRow != null)
                {
                    string f = Func.ConvertStr(SelRow["Image1"]);
                    string f2 = Func.ConvertStr(SelRow["Image1_path"]);
                    if (string.IsNullOrEmpty(f)) return;

                    TransBox box = new TransBox();
                    box.LocalSaveFolder = @"..\Local\" + f;//设置本地文件夹
                    box.AddFile(f2);
                    box.Completed += box_Completed;

                    Form.OpenChild(box); //下载框，再打开
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }
        void box_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                string path = ((Transfer.FileTransferBase)sender).LocalFilePath;
                Form.ProcessStart(path);
            }
        }
        #endregion

        /// <summary>
        /// Saves the chosen colour for the selected image. It then writes the shown name into the
        /// DataRow held in SelBox.Tag and repaints, so bt_Paint shows the new name without a
        /// reload.
        /// </summary>
        private void btClr_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelRow != null && flow1.Controls.Count > 0)
                {
                    B._DB.ExecuteNonQuery("Images_SetClr", B.T.ID, SelRow["ID"], ddlClr.SelectedValue);

                    DataRow dr = (DataRow)SelBox.Tag;
                    dr["clrname"] = ddlClr.Text;
                    SelBox.Refresh();
                }
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }
    }
}
