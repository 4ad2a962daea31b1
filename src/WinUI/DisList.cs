/*
 * Shows the promotions a scanned barcode can join in a read-only grid and lets the cashier pick
 * one by double-click, Enter or the button. Every route ends in OK. OK adds the barcode to that
 * promotion's pending detail, then executes the promotion through two stored procedures. Only a
 * successful run closes the form with OK. The caller must set SKU and DataTable before showing the
 * form, because OnLoad binds them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// POS 扫入条码时可参加的促销列表(GetPosDis)。选一个促销：把条码加入该促销的待处理明细
    /// (AddPosTmpDisEx)，再执行促销(ExePosTmpDisEx)，窗体以 OK 关闭；条件未满足时服务器报错，
    /// 条码留在待处理明细中（可在促销录入中继续）。取消(不参加)时调用方按普通条码加入。
    /// </summary>
    public class DisList : FormBase
    {
        /// <summary>扫入的条码</summary>
        public string SKU;
        /// <summary>可参加的促销，ID 列(没有时第一列)为促销ID</summary>
        public DataTable DataTable;
        private DataGridView grid;
        private Button btOK, btCancel;

        public DisList()
        {
            grid = new DataGridView();
            btOK = new Button();
            btCancel = new Button();
            Panel plBtm = new Panel();
            SuspendLayout();
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // RowIndex is -1 for a header click, so only a double-click on a data row selects a
            // promotion.
            grid.CellDoubleClick += delegate (object s, DataGridViewCellEventArgs e) { if (e.RowIndex >= 0) OK(); };
            // The Enter key is marked handled here, so it selects the current promotion and the
            // grid does not also act on it.
            grid.KeyDown += delegate (object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { e.Handled = true; OK(); } };
            plBtm.Dock = DockStyle.Bottom;
            plBtm.Height = 40;
            btOK.Text = "参加促销";
            btOK.Location = new Point(250, 6);
            btOK.Size = new Size(90, 28);
            btOK.Click += delegate { OK(); };
            btCancel.Text = "不参加";
            btCancel.Location = new Point(346, 6);
            btCancel.Size = new Size(90, 28);
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            plBtm.Controls.AddRange(new Control[] { btOK, btCancel });
            Controls.Add(grid);
            Controls.Add(plBtm);
            BackColor = SystemColors.Window;
            ClientSize = new Size(442, 300);
            Font = new Font("宋体", 10F);
            Name = "DisList";
            Text = "促销选择";
            // CancelButton makes Esc run the same cancel path as the button.
            CancelButton = btCancel;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            Text = "促销选择 - " + SKU;
            // The result defaults to Cancel, so closing with the window's X means the barcode does
            // not join a promotion. Only a successful OK changes it.
            DialogResult = DialogResult.Cancel;
            grid.DataSource = DataTable;
            grid.Focus();
        }

        private void OK()
        {
            // With no table bound or no row selected, nothing is sent to the server.
            if (DataTable == null || grid.CurrentRow == null) return;
            // The grid is bound to a DataTable, so each bound item is a DataRowView whose Row is
            // the source record.
            DataRow dr = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
            DataColumnCollection cols = DataTable.Columns;
            int disId = Func.ConvertInt(cols.Contains("ID") ? dr["ID"] : dr[0]);
            try
            {
                int itemId = PosMain.Instance.ItemId;
                // The barcode must be added to the pending detail before ExePosTmpDisEx runs,
                // because the execute step only receives the document and promotion IDs.
                DB.ExecuteNonQuery("AddPosTmpDisEx", itemId, disId, SKU, 0);
                DB.ExecuteNonQuery("ExePosTmpDisEx", itemId, disId);
                Func.Ding(true);
            }
            catch (Exception ex)
            {
                // On failure the form stays open with DialogResult still Cancel. The cashier can
                // pick another promotion or cancel.
                Func.Ding(false);
                ShowWarning(ex);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
