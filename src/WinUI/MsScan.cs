/*
 * Collects the unique codes scanned for one SKU of a bound document in a locked grid, with an
 * optional second column for a related code. OnLoad wires the text boxes and runs LoadData, which
 * reads B and SkuId, so both must be set before the form loads. Each accepted scan is checked
 * against the rows already in the grid, added by AddRowOne and appended to a local history text
 * file, which btHis_Click can load back into the grid. Importing packs the grid rows into an XML
 * string, runs a formatted SQL statement in the background through userWait1, stores the returned
 * id in B.SelId and closes the form with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using FlexCell;
using Column = FlexCell.Column;
using Normetro.Frame.Common;
using System.IO;
using System.Drawing.Printing;

namespace Normetro.Frame.WinUI
{
	/// <summary>
	/// 唯一码扫描
	/// </summary>
	public class MsScan : FormBase
	{
        /// <summary>
        /// 绑定的单据
        /// </summary>
        public Builder B;

        /// <summary>
        /// 货品ID
        /// </summary>
        public int SkuId;
        #region 组件变量

        private System.Windows.Forms.ToolStrip toolAct;
		private System.Windows.Forms.ToolStripSeparator toolStripButton3;
		private System.Windows.Forms.ToolStripLabel lbcode;
		private System.Windows.Forms.ToolStripButton btSkuAdd;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripTextBox txCode;
		private System.Windows.Forms.ToolStripButton btImport;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btClose;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripLabel lbSku;
        private System.Windows.Forms.ToolStripButton btHis;
        #endregion

        private Grid grid1;
        private GroupBox gbMain;
        
        Table T;
        bool hasCode2 = false;//关联码
        DataTable _table;
        private UserWait userWait1;
        DataRow[] _rows;

        private ToolStripLabel lbCode2;
        private ToolStripTextBox txCode2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btDelete;

		public MsScan()
		{
			InitializeComponent();
		}

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsScan));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.lbcode = new System.Windows.Forms.ToolStripLabel();
            this.txCode = new System.Windows.Forms.ToolStripTextBox();
            this.lbCode2 = new System.Windows.Forms.ToolStripLabel();
            this.txCode2 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripSeparator();
            this.btSkuAdd = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.lbSku = new System.Windows.Forms.ToolStripLabel();
            this.btHis = new System.Windows.Forms.ToolStripButton();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(957, 367);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "唯一码扫描";
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.Cols = 3;
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 12F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 65);
            this.grid1.Name = "grid1";
            this.grid1.Rows = 1;
            this.grid1.Size = new System.Drawing.Size(941, 294);
            this.grid1.TabIndex = 10;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbcode,
            this.txCode,
            this.lbCode2,
            this.txCode2,
            this.toolStripButton3,
            this.btSkuAdd,
            this.toolStripSeparator3,
            this.btDelete,
            this.toolStripSeparator5,
            this.btImport,
            this.toolStripSeparator1,
            this.btClose,
            this.toolStripSeparator2,
            this.lbSku,
            this.btHis});
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(941, 46);
            this.toolAct.TabIndex = 3;
            this.toolAct.Text = "tools";
            // 
            // lbcode
            // 
            this.lbcode.Name = "lbcode";
            this.lbcode.Size = new System.Drawing.Size(63, 43);
            this.lbcode.Text = "唯一码：";
            // 
            // txCode
            // 
            this.txCode.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txCode.Font = new System.Drawing.Font("宋体", 14F);
            this.txCode.Name = "txCode";
            this.txCode.Size = new System.Drawing.Size(160, 46);
            this.txCode.TextBox.MinimumSize = new System.Drawing.Size(160, 0);
            // 
            // lbCode2
            // 
            this.lbCode2.Name = "lbCode2";
            this.lbCode2.Size = new System.Drawing.Size(63, 43);
            this.lbCode2.Text = "关联码：";
            this.lbCode2.Visible = false;
            // 
            // txCode2
            // 
            this.txCode2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txCode2.Font = new System.Drawing.Font("宋体", 14F);
            this.txCode2.Name = "txCode2";
            this.txCode2.Size = new System.Drawing.Size(160, 46);
            this.txCode2.TextBox.MinimumSize = new System.Drawing.Size(160, 0);
            this.txCode2.Visible = false;
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(6, 46);
            // 
            // btSkuAdd
            // 
            this.btSkuAdd.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btSkuAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSkuAdd.Name = "btSkuAdd";
            this.btSkuAdd.Size = new System.Drawing.Size(55, 43);
            this.btSkuAdd.Text = global::Normetro.Frame.Common.Func.StrConv("扫入");
            this.btSkuAdd.Click += new System.EventHandler(this.btSkuAdd_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 46);
            // 
            // btDelete
            // 
            this.btDelete.Image = global::Normetro.Frame.WinUI.Properties.Resources.delete;
            this.btDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(55, 43);
            this.btDelete.Text = "删除";
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 46);
            // 
            // btImport
            // 
            this.btImport.Image = global::Normetro.Frame.WinUI.Properties.Resources.import;
            this.btImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btImport.Name = "btImport";
            this.btImport.Size = new System.Drawing.Size(83, 43);
            this.btImport.Text = "加入单据";
            this.btImport.Click += new System.EventHandler(this.btImport_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 46);
            // 
            // btClose
            // 
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(55, 43);
            this.btClose.Text = "关闭";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 46);
            // 
            // lbSku
            // 
            this.lbSku.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbSku.ForeColor = System.Drawing.Color.Red;
            this.lbSku.Name = "lbSku";
            this.lbSku.Size = new System.Drawing.Size(59, 43);
            this.lbSku.Text = "条码：";
            // 
            // btHis
            // 
            this.btHis.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btHis.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btHis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btHis.Name = "btHis";
            this.btHis.Size = new System.Drawing.Size(83, 43);
            this.btHis.Text = "找回历史";
            this.btHis.Click += new System.EventHandler(this.btHis_Click);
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
            this.userWait1.Size = new System.Drawing.Size(954, 361);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // MsScan
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(963, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MsScan";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "唯一码扫描";
            this.gbMain.ResumeLayout(false);
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }


		#endregion
        /// <summary>
        /// Both text boxes upper-case their input and share one GotFocus handler that selects the
        /// existing text. A failure in LoadData is shown as a warning, so the form still opens.
        /// </summary>
        public override void OnLoad()
        {
            txCode.KeyDown += new KeyEventHandler(txCode_KeyDown);
            txCode.CharacterCasing = CharacterCasing.Upper;
            txCode.GotFocus += new EventHandler(txCode_GotFocus);
            txCode.Focus();

            txCode2.KeyDown += new KeyEventHandler(txCode2_KeyDown);
            txCode2.CharacterCasing = CharacterCasing.Upper;
            txCode2.GotFocus += new EventHandler(txCode_GotFocus);

            grid1.DisplayFocusRect = false;
            grid1.SelectionMode = SelectionModeEnum.RowsScrolling;

            try
            {
                LoadData();
            }
            catch (Exception e)
            {
                ShowWarning(e);
            }
        }

        private void LoadData()
        {
            // hasCode2 is read once here and later decides whether the second column is shown,
            // whether duplicates are checked there and which XML shape btImport_Click builds.
            hasCode2 = FM.GetSysFlg(4135);
            T = this.B.T;
            // Shows the SKU and its name joined by two spaces, looked up by SkuId.
            this.lbSku.Text = DB.ExecuteScalarStr("select sku||'  '||skuname from defskuview where id=:1",SkuId);
            //TABLE
            grid1.DefaultRowHeight = 32;
            grid1.Locked = true;
            grid1.DisplayRowNumber = true;
            // Row 0 is the header, so data rows start at index 1. Column 1 holds the unique code
            // and column 2 is added only when hasCode2 is set.
            grid1.Cols = 2;
            grid1.Cell(0, 1).Text = "唯一码";
            Column c = grid1.Column(1);
            c.Width = 180;
            c.Alignment = AlignmentEnum.GeneralLeft;
            if (hasCode2)
            {
                lbCode2.Visible = txCode2.Visible = true;
                grid1.Cols = 3;
                grid1.Cell(0, 2).Text = "关联码";
                c = grid1.Column(2);
                c.Width = 180;
                c.Alignment = AlignmentEnum.GeneralLeft;
            }
        }

        //单据扫描
        private void DoSkuAdd()
        {
            try
            {
                string code=txCode.Text.Trim();
                string code2 = txCode2.Text.Trim();
                if (Func.IsNull(code))
                {
                    Func.ThrowExp("请输入唯一码");
                }
                // Walks every data row and compares the trimmed text exactly. Func.ThrowExp jumps
                // straight to the catch below, which sets the focus.
                for (int row = 1; row < grid1.Rows; row++)
                {
                    if (grid1.Cell(row, 1).Text == code)
                    {
                        grid1.Cell(row, 1).SetFocus();
                        Func.ThrowExp("唯一码已扫入");
                    }
                }
                if (hasCode2)
                {
                    if (Func.IsNull(code2))
                    {
                        Func.ThrowExp("请输入关联码");
                    }
                    // The related code must also be unique across rows, checked the same way.
                    for (int row = 1; row < grid1.Rows; row++)
                    {
                        if (grid1.Cell(row, 2).Text == code2)
                        {
                            grid1.Cell(row, 2).SetFocus();
                            Func.ThrowExp("关联码已扫入");
                        }
                    }
                }
                AddRowOne(code, code2);
                Func.Ding(true);
                txCode.Text = "";
                txCode2.Text = "";
                txCode.Focus();
                //记录历史
                try
                {
                    // Each history line is code, a tab, code2 and CRLF. When hasCode2 is off,
                    // code2 is empty and the line ends with the tab. A failed write is ignored, so
                    // the scan still counts.
                    Func.WriteFile(TmpFile, code + "\t" + code2 + "\r\n", FileMode.Append);
                }
                catch (Exception exp)
                {
                    exp.ToString();
                }
            }
            catch (Exception e)
            {
                Func.Ding(false);
                ShowWarning(e);
                // Focus goes by the message text: errors whose text mentions the related code
                // return to the second box, and all others return to the first.
                if (e.Message.Contains("关联码"))
                {
                    txCode2.SelectAll();
                    txCode2.Focus();
                }
                else
                {
                    txCode.SelectAll();
                    txCode.Focus();
                }
            }
        }

        private void AddRowOne(string code, string code2)
        {
            // Adds one row and fills the new last row, e.g. with only the header Rows goes from 1
            // to 2 and row 1 is written.
            grid1.Rows = grid1.Rows + 1;
            grid1.Cell(grid1.Rows - 1, 1).Text = code;
            // An empty code2 leaves column 2 blank.
            if (!Func.IsNull(code2)) grid1.Cell(grid1.Rows-1,2).Text=code2;
        }
        void txCode_GotFocus(object sender, EventArgs e)
        {
            if(sender==txCode)txCode.SelectAll();else txCode2.SelectAll();
        }

        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter on an empty box offers to import the grid instead of scanning.
                if (e.KeyCode == Keys.Enter)
                {
                    string code = txCode.Text.Trim();
                    if (Func.IsNull(code))
                    {
                        if(ShowQuestion("扫描的唯一码加入单据明细中？"))btImport_Click(sender,e);
                        return;
                    }
                    // A digit-only entry of one or two characters imports an empty "<T></T>" list
                    // with that number as the quantity, e.g. "12" gives qty 12.
                    if (Func.IsDigital(code)&&code.Length<3)
                    {
                        ImportQty("<T></T>", Func.ConvertInt(txCode.Text.Trim()));
                    }
                    if (hasCode2)
                    {
                        // Looks up the related code with the named command, using the code and
                        // SkuId. If one is found, it fills txCode2 and adds the row. Otherwise
                        // focus moves to txCode2, and pressing Enter there runs DoSkuAdd.
                        string code2 = DB.ExecuteScalar("GetMasterCode2", code, SkuId);
                        if (!Func.IsNull(code2))
                        {
                            txCode2.Text = code2;
                            DoSkuAdd();
                        }
                        else
                        {
                            txCode2.SelectAll();
                            txCode2.Focus();
                        }
                    }
                    else DoSkuAdd();
                                        
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }

        private void txCode2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                DoSkuAdd();
            }
        }
        private void btSkuAdd_Click(object sender, EventArgs e)
        {
            DoSkuAdd();
        }

        private void ImportQty(string xml,int qty)
        {
            try
            {
                userWait1.RunAync(() =>
                {
                    // For BUSBATCH the logical table name is used. Every other table uses
                    // RealTable.
                    string realTable = (T.TableName == "BUSBATCH" ? T.TableName : T.RealTable);
                    // TSQL.MSSCAN is filled with, in order: the real table, two saved-state
                    // fragments of T, the chosen table name, the parent builder's saved state, the
                    // SKU and quantity column names, B.IsSkuAdd2 and Query.
                    string sql = string.Format(TSQL.MSSCAN, T.RealTable,T.ExecSaved(1),T.ExecSaved(0), realTable, B._PB.ExecSaved(), T.ColSkuId, T.ColQty,B.IsSkuAdd2,this.Query);
                    // Bound parameters are SkuId, the XML, the quantity and the parent item id.
                    B.SelId=DB.ExecuteScalarSql(sql, SkuId,xml,qty,B._PB._ItemId);
                }, () =>
                {
                    // Runs after the work finishes. It refreshes the document unless its UI is a
                    // DataEdit, then closes with OK.
                    Func.Ding(true);
                    if (!(B._UI is DataEdit))B.DoSearch();
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
                );
            }
            catch (Exception e)
            {
                ShowWarning(e);
            }
        }

		private void btImport_Click(object sender, EventArgs e)
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int row = 1; row < grid1.Rows; row++)
				{
                    // e.g. rows A1 and A2 without hasCode2 give
                    // "<R><C>A1</C></R><R><C>A2</C></R>", wrapped in T below with qty 2.
                    if (hasCode2)sb.AppendFormat("<R><C>{0}</C><D>{1}</D></R>", grid1.Cell(row, 1).Text,grid1.Cell(row,2).Text);
                    else sb.AppendFormat("<R><C>{0}</C></R>", grid1.Cell(row, 1).Text);
				}
                // An empty builder means the grid has only its header row.
                if (sb.Length == 0)
                {
                    ShowWarning("扫描数量为空！");
                    return;
                }
				string xml="<T>"+sb+"</T>";
                int qty = grid1.Rows - 1;
                ImportQty(xml ,qty);
			}
			catch (Exception exp)
			{
                ShowWarning(exp);
			}
		}

        private void btClose_Click(object sender, EventArgs e)
        {
            // Rows == 1 means nothing has been scanned, so the form closes without asking.
            if (grid1.Rows == 1 || ShowQuestion("扫描数不会加入单据中，确定要关闭吗？"))
            {
                this.Close();
            }
        }

        private void btHis_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog fd = new OpenFileDialog();
                fd.InitialDirectory = Func.Local.ToString();
                fd.Multiselect = false;
                fd.Filter = Func.StrConv("急速扫描") + "(*.txt)|*.txt";
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    string s = Func.ReadFile(fd.FileName);
                    // Splitting on both CR and LF with empty entries removed yields one entry per
                    // CRLF line. Rows are appended without the duplicate checks used by DoSkuAdd.
                    string[] rows = s.Split("\r\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < rows.Length; i++)
                    {
                        string row = rows[i];
                        string[] cols = row.Split('\t');
                        AddRowOne(cols[0], cols[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// The name is built once per form from the local folder and the current time, with colons
        /// replaced by semicolons. Every scan in this form's session appends to the same file.
        /// </summary>
        string tmpFile = null;
        string TmpFile
        {
            get 
            {
                if (tmpFile == null)tmpFile = Func.Local + "唯一码扫描" + Normetro.Frame.Common.Const.NOW.Replace(":", ";") + ".txt";
                return tmpFile;
            }
            set 
            {
                tmpFile = value;
            }
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            // Row 0 is the header and is never removed.
            int row = grid1.ActiveCell.Row;
            if (row > 0)grid1.RemoveItem(row);
        }


    }
}
