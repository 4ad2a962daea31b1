/*
 * Lets the cashier assemble the exchange items for the current POS item under one discount rule,
 * kept as TmpDisEx rows on the database. OnLoad clears leftover rows for POS.ItemId. Each scanned
 * or picked SKU is added through AddPosTmpDisEx, and DoSearch then reloads the grid. Quantity
 * edits and deletions write to TmpDisEx directly. Every refresh shows or hides the execute button
 * from a flag the query returns, and that button runs ExePosTmpDisEx. DISID, DISNAME and SCALE
 * must be set by the caller before the form loads, because the title and every procedure call read
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class DisEditEx : Normetro.Frame.WinUI.FormBase
    {
        private System.Windows.Forms.Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.DataGridView dataGrid1;
        private System.Windows.Forms.DataGridViewTextBoxColumn eID;
        private System.Windows.Forms.DataGridViewTextBoxColumn eSku;
        private System.Windows.Forms.DataGridViewTextBoxColumn eStyleName;
        private System.Windows.Forms.DataGridViewTextBoxColumn eDPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn eDiscount;
        private System.Windows.Forms.DataGridViewTextBoxColumn eFPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn eQty;
        protected System.Windows.Forms.DataGridViewTextBoxColumn eStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn eStyle;
        private System.Windows.Forms.DataGridViewTextBoxColumn eClr;
        private System.Windows.Forms.DataGridViewTextBoxColumn eSize;
        protected System.Windows.Forms.Panel panel2;
        protected System.Windows.Forms.CheckBox ckOrd;
        protected System.Windows.Forms.TextBox txSku;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Button btDel;
        protected System.Windows.Forms.Button btOK;
        protected System.Windows.Forms.Button btCancel;
        protected System.Windows.Forms.Button btSku;
        protected System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.GroupBox gbMain;

        public int DISID;                               // 指定单据ID
        public string DISNAME;                          // 单据名称
        private Selector selSku;

        public int SCALE = 1;                           // 缺省倍数

        /// <summary>
        /// Shared POS singleton; its ItemId keys every TmpDisEx read and write in this form.
        /// </summary>
        private PosMain POS = PosMain.Instance;

        public DisEditEx()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dataGrid1 = new System.Windows.Forms.DataGridView();
            this.eID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eSku = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eStyleName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eDPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eDiscount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eFPrice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eStyle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eClr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2 = new System.Windows.Forms.Panel();
            this.ckOrd = new System.Windows.Forms.CheckBox();
            this.txSku = new System.Windows.Forms.TextBox();
            this.btDel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lbTitle = new System.Windows.Forms.Label();
            this.plChild = new System.Windows.Forms.Panel();
            this.btSku = new System.Windows.Forms.Button();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(843, 474);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "换购商品";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.dataGrid1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lbTitle);
            this.panel1.Location = new System.Drawing.Point(48, 53);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(743, 380);
            this.panel1.TabIndex = 0;
            // 
            // dataGrid1
            // 
            this.dataGrid1.AllowUserToAddRows = false;
            this.dataGrid1.ColumnHeadersHeight = 24;
            this.dataGrid1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.eID,
            this.eSku,
            this.eStyleName,
            this.eDPrice,
            this.eDiscount,
            this.eFPrice,
            this.eQty,
            this.eStatus,
            this.eStyle,
            this.eClr,
            this.eSize});
            this.dataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid1.Location = new System.Drawing.Point(0, 35);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.RowTemplate.Height = 23;
            this.dataGrid1.Size = new System.Drawing.Size(743, 303);
            this.dataGrid1.TabIndex = 7;
            this.dataGrid1.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dataGrid1_RowPrePaint);
            this.dataGrid1.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGrid1_DataError);
            this.dataGrid1.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.dataGrid1_CellParsing);
            this.dataGrid1.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGrid1_UserDeletingRow);
            // 
            // eID
            // 
            this.eID.DataPropertyName = "ID";
            this.eID.HeaderText = "ID";
            this.eID.Name = "eID";
            this.eID.ReadOnly = true;
            this.eID.Visible = false;
            // 
            // eSku
            // 
            this.eSku.DataPropertyName = "SKU";
            this.eSku.HeaderText = "条码";
            this.eSku.Name = "eSku";
            this.eSku.ReadOnly = true;
            this.eSku.Width = 120;
            // 
            // eStyleName
            // 
            this.eStyleName.DataPropertyName = "StyleName";
            this.eStyleName.HeaderText = "品名";
            this.eStyleName.Name = "eStyleName";
            this.eStyleName.ReadOnly = true;
            this.eStyleName.Width = 120;
            // 
            // eDPrice
            // 
            this.eDPrice.DataPropertyName = "RPrice";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle1.Format = "N2";
            dataGridViewCellStyle1.NullValue = "0";
            this.eDPrice.DefaultCellStyle = dataGridViewCellStyle1;
            this.eDPrice.HeaderText = "原价";
            this.eDPrice.Name = "eDPrice";
            this.eDPrice.ReadOnly = true;
            this.eDPrice.Width = 80;
            // 
            // eDiscount
            // 
            this.eDiscount.DataPropertyName = "Discount";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.Format = "0％";
            dataGridViewCellStyle2.NullValue = "0";
            this.eDiscount.DefaultCellStyle = dataGridViewCellStyle2;
            this.eDiscount.HeaderText = "折扣";
            this.eDiscount.Name = "eDiscount";
            this.eDiscount.ReadOnly = true;
            this.eDiscount.Width = 70;
            // 
            // eFPrice
            // 
            this.eFPrice.DataPropertyName = "FPrice";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle3.Format = "N2";
            dataGridViewCellStyle3.NullValue = "0";
            this.eFPrice.DefaultCellStyle = dataGridViewCellStyle3;
            this.eFPrice.HeaderText = "成交价";
            this.eFPrice.Name = "eFPrice";
            this.eFPrice.ReadOnly = true;
            this.eFPrice.Width = 80;
            // 
            // eQty
            // 
            this.eQty.DataPropertyName = "Qty";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.Format = "0.###";
            dataGridViewCellStyle4.NullValue = "0";
            this.eQty.DefaultCellStyle = dataGridViewCellStyle4;
            this.eQty.HeaderText = "数量";
            this.eQty.Name = "eQty";
            this.eQty.ReadOnly = false;
            this.eQty.Width = 60;
            // 
            // eStatus
            // 
            this.eStatus.DataPropertyName = "StatusName";
            this.eStatus.HeaderText = "状态";
            this.eStatus.Name = "eStatus";
            this.eStatus.ReadOnly = true;
            this.eStatus.Width = 50;
            // 
            // eStyle
            // 
            this.eStyle.DataPropertyName = "Style";
            this.eStyle.HeaderText = "款号";
            this.eStyle.Name = "eStyle";
            this.eStyle.ReadOnly = true;
            this.eStyle.Width = 90;
            // 
            // eClr
            // 
            this.eClr.DataPropertyName = "ClrName";
            this.eClr.HeaderText = "颜色";
            this.eClr.Name = "eClr";
            this.eClr.ReadOnly = true;
            this.eClr.Width = 60;
            // 
            // eSize
            // 
            this.eSize.DataPropertyName = "SizeName";
            this.eSize.HeaderText = "尺寸";
            this.eSize.Name = "eSize";
            this.eSize.ReadOnly = true;
            this.eSize.Width = 60;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.ckOrd);
            this.panel2.Controls.Add(this.txSku);
            this.panel2.Controls.Add(this.btSku);
            this.panel2.Controls.Add(this.btDel);
            this.panel2.Controls.Add(this.btOK);
            this.panel2.Controls.Add(this.btCancel);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 338);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.panel2.Size = new System.Drawing.Size(743, 42);
            this.panel2.TabIndex = 6;
            // 
            // ckOrd
            // 
            this.ckOrd.AutoSize = true;
            this.ckOrd.Location = new System.Drawing.Point(267, 10);
            this.ckOrd.Name = "ckOrd";
            this.ckOrd.Size = new System.Drawing.Size(54, 18);
            this.ckOrd.TabIndex = 1;
            this.ckOrd.Text = "客订";
            // 
            // txSku
            // 
            this.txSku.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSku.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txSku.Location = new System.Drawing.Point(62, 8);
            this.txSku.Name = "txSku";
            this.txSku.Size = new System.Drawing.Size(165, 23);
            this.txSku.TabIndex = 0;
            this.txSku.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txSku_KeyDown);
            // 
            // btSku
            // 
            this.btSku.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSku.Location = new System.Drawing.Point(230, 8);
            this.btSku.Name = "btSku";
            this.btSku.Size = new System.Drawing.Size(30, 24);
            this.btSku.TabIndex = 2;
            this.btSku.Text = "…";
            this.btSku.UseVisualStyleBackColor = true;
            this.btSku.Click += new System.EventHandler(this.btSku_Click);
            // 
            // btDel
            // 
            this.btDel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDel.Location = new System.Drawing.Point(493, 8);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(75, 24);
            this.btDel.TabIndex = 2;
            this.btDel.Text = "删除(&D)";
            this.btDel.UseVisualStyleBackColor = true;
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btOK
            // 
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(322, 5);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 31);
            this.btOK.TabIndex = 3;
            this.btOK.Text = "执行(&O)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Visible = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Location = new System.Drawing.Point(409, 8);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 24);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "取消(&C)";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(11, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = Normetro.Frame.Common.Func.StrConv("扫码：");
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbTitle
            // 
            this.lbTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbTitle.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbTitle.Location = new System.Drawing.Point(0, 0);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(743, 35);
            this.lbTitle.TabIndex = 5;
            this.lbTitle.Text = "lbTitle";
            this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(827, 447);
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
            this.userWait1.Size = new System.Drawing.Size(837, 468);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // DisEditEx
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(849, 480);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "DisEditEx";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DisEditGrp_KeyUp);
            this.gbMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds the title from DISNAME and SCALE. For example, SCALE 3 appends "(3倍)", while
        /// SCALE 1 appends nothing.
        /// </summary>
        public override void OnLoad()
        {
            dataGrid1.EditMode = DataGridViewEditMode.EditOnEnter;

            lbTitle.Text = "换购商品 - " + DISNAME +
                (SCALE > 1 ? "(" + SCALE + "倍)" : "");

            // 去除遗留数据
            DB.ExecuteNonQueryStr("delete from TmpDisEx where masterid=:1", new object[] { POS.ItemId });

            txSku.Focus();

            // 客订权限
            ckOrd.Visible = FM.HasRetailType(16);

            // 店统时, 自动选中
            if (POS.PosOrder)
            {
                // In store-order mode the checkbox is forced visible, checked and locked, so every
                // scan is added as a customer order.
                ckOrd.Visible = ckOrd.Checked = true;
                ckOrd.Enabled = false;
            }
        }

        /// <summary>
        /// Opens a single-select SKU picker whose choices are limited to the union of the SKU
        /// queries stored for rule DISID.
        /// </summary>
        protected virtual void btSku_Click(object sender, System.EventArgs e)
        {
            try
            {
                selSku = new Selector();
                selSku.Multi = false;
                selSku.TableId = 297;

                string s = "";
                foreach (DataRow dr in DB.ExecuteDataSetStr("select skus_sql from DEFPOSDISEXP where masterid=:1", new object[] { DISID }).Tables[0].Rows)
                {
                    // Joins the stored SQL fragments. Two rows A and B give "A UNION B", which
                    // then fills the IN (...) filter.
                    if (!s.IsNull()) s += " UNION ";
                    s += dr[0].ToString();
                }

                selSku.Cascade = String.Format("DEFSKUVIEW.ID IN ({0})", s);
                selSku.FormClosing += new FormClosingEventHandler(selSku_FormClosing);
                OpenChild(selSku);
            }
            catch (Exception err)
            {
                ShowWarning(err);
            }
        }

        /// <summary>
        /// After a confirmed pick, feeds the chosen SKU through the same Enter path as a scan, so
        /// adding and refreshing stay in one place.
        /// </summary>
        private void selSku_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (selSku.DialogResult == DialogResult.OK)
            {
                txSku.Text = selSku.B.ActiveDisp;
                txSku_KeyDown(txSku, new KeyEventArgs(Keys.Enter));
            }
        }

        /// <summary>
        /// Routes grid row deletion to btDel_Click and cancels the grid's own removal, because the
        /// rows are reloaded from TmpDisEx by DoSearch.
        /// </summary>
        protected void dataGrid1_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            btDel_Click(sender, e);
            e.Cancel = true;
        }

        protected virtual void btDel_Click(object sender, System.EventArgs e)
        {
            List<int> ids = new List<int>();
            // Collects IDs per selected cell, so a row with several selected cells adds its ID
            // more than once. The SQL IN list accepts the repeats.
            foreach (DataGridViewCell cell in dataGrid1.SelectedCells)
                ids.Add(dataGrid1.Rows[cell.RowIndex].Cells["eID"].Value.ConvertInt());
            if (ids.Count > 0)
            {
                DB.ExecuteNonQueryStr(String.Format("delete from TmpDisEx where id in ({0})", Func.Join(ids)), new object[0]);
                DoSearch();
            }
        }

        private void btOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Applies the collected TmpDisEx rows for this item and rule. The form closes with
                // OK only if this call does not throw.
                DB.ExecuteNonQuery("ExePosTmpDisEx", new object[] { POS.ItemId, DISID });
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception err)
            {
                ShowWarning(err);
            }
        }

        private void btCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void DisEditGrp_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) this.Close();
        }

        private void txSku_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                try
                {
                    string s = txSku.Text.Trim().ToUpper();
                    // An empty scan does nothing, with no sound and no warning.
                    if (s.Length == 0) return;

                    // Passes 1 or 0 for the customer-order checkbox. On success the box is cleared
                    // for the next scan; on failure the text stays selected for a retry.
                    DB.ExecuteNonQuery("AddPosTmpDisEx", new object[] { POS.ItemId, DISID, s, ckOrd.Checked ? 1 : 0 });
                    DoSearch();

                    Func.Ding(true);
                    txSku.Text = "";
                    txSku.Focus();
                }
                catch (Exception err)
                {
                    Func.Ding(false);
                    txSku.SelectAll();
                    txSku.Focus();
                    Func.UI.ShowWarning(err);
                }
            }
        }

        /// <summary>
        /// Runs the query in the first delegate through userWait1, then binds the result in the
        /// second delegate.
        /// </summary>
        private void DoSearch()
        {
            DataSet ds = null;
            userWait1.RunAync(
                delegate()
                {
                    // Prefers GETPOSTMPDISEX2 when it exists, since only that procedure takes
                    // SCALE. The older procedure gets just the item and the rule.
                    if (Func.HasProc("GETPOSTMPDISEX2"))
                        ds = DB.ExecuteDataSetMT("GetPosTmpDisEx2", 2, new object[] { POS.ItemId, DISID, SCALE });
                    else
                        ds = DB.ExecuteDataSetMT("GetPosTmpDisEx", 2, new object[] { POS.ItemId, DISID });
                },
                delegate()
                {
                    // With no rows, the current table is emptied rather than replaced, so the
                    // bound columns stay in place.
                    if (ds.Tables[0].Rows.Count > 0)
                        dataGrid1.DataSource = ds.Tables[0];
                    else
                        ((DataTable)dataGrid1.DataSource).Rows.Clear();

                    // The first cell of the second result table is the flag that shows or hides
                    // the execute button.
                    btOK.Visible = ds.Tables[1].Rows[0][0].ConvertFlg();
                }
            );
        }

        /// <summary>
        /// Writes the edited quantity, read as an integer, straight to TmpDisEx. It then reruns the
        /// query only to update the execute button, and the grid itself is not rebound here.
        /// </summary>
        private void dataGrid1_CellParsing(object sender, System.Windows.Forms.DataGridViewCellParsingEventArgs e)
        {
            DataGridViewCellCollection cells = dataGrid1.Rows[e.RowIndex].Cells;
            DB.ExecuteNonQueryStr(
                String.Format("update TmpDisEx set qty={0} where id={1}",
                cells["eQty"].EditedFormattedValue.ConvertInt(), cells["eID"].Value.ConvertInt()), new object[0]);

            DataSet ds = Func.HasProc("GETPOSTMPDISEX2")
                ? DB.ExecuteDataSetMT("GetPosTmpDisEx2", 2, new object[] { POS.ItemId, DISID, SCALE })
                : DB.ExecuteDataSetMT("GetPosTmpDisEx", 2, new object[] { POS.ItemId, DISID });
            btOK.Visible = ds.Tables[1].Rows[0][0].ConvertFlg();
            // Moves focus to the execute button once the list qualifies, so the next keystroke can
            // confirm it.
            if (btOK.Visible) btOK.Focus();
        }

        private void dataGrid1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            ShowWarning(e.Exception);
        }

        /// <summary>
        /// Colours rows whose status text is 客订 green.
        /// </summary>
        private void dataGrid1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (e.RowIndex <= (dataGrid1.Rows.Count - 1))
            {
                DataGridViewRow row = dataGrid1.Rows[e.RowIndex];
                if (row.Cells["eStatus"].Value.Equals("客订"))
                {
                    row.DefaultCellStyle.ForeColor = Color.Green;
                }
            }
        }
    }
}
