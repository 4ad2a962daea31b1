/*
 * Lists the style, colour and ratio lines from BusSale_Ratio_Get for this document in a grid where
 * only the pack count can be typed. On confirm, the edited lines are sent as XML to the
 * TSQL.RATADD script in the background. The loaded table is accepted right after loading, so
 * GetChanges on confirm returns only the rows the user touched.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 销售单按配码(比例)录入：BusSale_Ratio_Get(表ID, 单据ID, 用户) 列出可录入的 款式/颜色/配码 行
    /// (STYLEID、CLRID、RATID 及显示列，QTY 为录入的套数)，确定后把录入了套数的行按 TSQL.RATADD
    /// 追加到单据的配码明细表(实际表名+DTRAT)。关闭后调用方刷新当前子页。
    /// </summary>
    public class BusSale_Ratio : FormBase
    {
        private DataGridView grid;
        private Button btOK, btCancel;
        private UserWait userWait1;
        /// <summary>
        /// Source of the grid; it stays null if loading failed, and btOK_Click checks for that.
        /// </summary>
        private DataTable lines;

        public BusSale_Ratio()
        {
            grid = new DataGridView();
            btOK = new Button();
            btCancel = new Button();
            userWait1 = new UserWait();
            Panel plBtm = new Panel();
            SuspendLayout();
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            plBtm.Dock = DockStyle.Bottom;
            plBtm.Height = 40;
            btOK.Text = "确定";
            btOK.Location = new Point(420, 6);
            btOK.Size = new Size(80, 28);
            btOK.Click += btOK_Click;
            btCancel.Text = "取消";
            btCancel.Location = new Point(506, 6);
            btCancel.Size = new Size(80, 28);
            btCancel.Click += delegate { Close(); };
            plBtm.Controls.AddRange(new Control[] { btOK, btCancel });
            userWait1.Name = "userWait1";
            userWait1.Dock = DockStyle.Fill;
            userWait1.Visible = false;
            Controls.Add(userWait1);
            Controls.Add(grid);
            Controls.Add(plBtm);
            BackColor = SystemColors.Window;
            ClientSize = new Size(592, 420);
            Font = new Font("宋体", 10F);
            Name = "BusSale_Ratio";
            Text = "配码录入";
            CancelButton = btCancel;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            try
            {
                lines = DB.ExecuteDataTable("BusSale_Ratio_Get", TableId, Query, UserId);
                // The QTY column is added when the procedure does not return one, so the grid
                // always has a column to type into.
                if (!lines.Columns.Contains("QTY")) lines.Columns.Add("QTY", typeof(decimal));
                // Marks every loaded row unchanged; without this, GetChanges in btOK_Click could
                // return every row rather than just the edited ones.
                lines.AcceptChanges();
                grid.DataSource = lines;
                foreach (DataGridViewColumn c in grid.Columns)
                {
                    // The hidden id columns stay in the table because each XML row is built from
                    // them.
                    c.ReadOnly = c.Name != "QTY";
                    if (c.Name == "STYLEID" || c.Name == "CLRID" || c.Name == "RATID") c.Visible = false;
                }
                grid.Columns["QTY"].HeaderText = "套数";
                grid.Columns["QTY"].DefaultCellStyle.ForeColor = Color.Blue;
            }
            catch (Exception ex)
            {
                // A failed load shows the error and closes the form, so the confirm button is
                // never reached with an empty grid.
                ShowWarning(ex);
                Close();
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            grid.EndEdit();
            // The row being typed in is still in its edit: end it, or its packs are not among the changes.
            if (lines != null) BindingContext[lines].EndCurrentEdit();
            StringBuilder sb = new StringBuilder();
            // GetChanges returns null when no row was edited, which ends in the "enter quantity"
            // warning below.
            DataTable changed = lines == null ? null : lines.GetChanges();
            if (changed != null)
                foreach (DataRow dr in changed.Rows)
                    if (Func.ConvertMoney(dr["QTY"], 0) != 0)
                        sb.AppendFormat("<R><S>{0}</S><C>{1}</C><R>{2}</R><Q>{3}</Q></R>", dr["STYLEID"], dr["CLRID"], dr["RATID"], Func.ConvertMoney(dr["QTY"], 0));
            if (sb.Length == 0)
            {
                ShowWarning("请输入数量！");
                return;
            }
            string xml = "<T>" + sb + "</T>";
            Table master = FM.Tables[TableId];
            // The ratio detail table is looked up by the master's real table name with "DTRAT"
            // appended; the input is refused if no such table exists.
            Table t = FM.Tables[master.RealTable + "DTRAT"];
            if (t == null)
            {
                ShowWarning("没有配码明细表 {0}DTRAT！", master.RealTable);
                return;
            }
            string exec = string.Format(TSQL.RATADD, t.RealTable, CID, Query, t.ExecSaved(1), t.ExecSaved(0),
                master.ExecSaved(0).Replace("v_id", Query.ToString()), t.ColQty);
            userWait1.RunAync(delegate
            {
                DB.ExecuteScalarSql(string.Format(TSQL.ORCL, "v_xml xmltype;v_id number(10);", exec), xml);
            }, delegate
            {
                // Runs only after the script returns; the caller sees OK and can refresh.
                Func.Ding(true);
                DialogResult = DialogResult.OK;
                Close();
            });
        }
    }
}
