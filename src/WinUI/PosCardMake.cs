/*
 * Card-writing form for one batch, identified by Query. OnLoad lists its cards through
 * DefCardMake_Get. Each Enter in the card box writes the typed or swiped number to the current
 * card with DefCardMake_Set, then reloads the list and moves to the next row, so cards can be done
 * one after another. Focus is kept on the card box throughout.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 制卡：列出制卡单(Query)的卡(DefCardMake_Get)，逐张刷卡/输入实体卡号写入(DefCardMake_Set)，
    /// 成功后自动移到下一张。关闭后调用方刷新子页。
    /// </summary>
    public class PosCardMake : FormBase
    {
        private DataGridView grid;
        private TextBox txCard;
        private Label lbCard;
        private Button btClose;
        private DataTable cards;

        public PosCardMake()
        {
            grid = new DataGridView();
            txCard = new TextBox();
            lbCard = new Label();
            btClose = new Button();
            Panel plTop = new Panel();
            SuspendLayout();
            plTop.Dock = DockStyle.Top;
            plTop.Height = 40;
            lbCard.Text = "刷卡/卡号：";
            lbCard.Location = new Point(6, 12);
            lbCard.AutoSize = true;
            txCard.Location = new Point(100, 8);
            txCard.Size = new Size(220, 23);
            txCard.Font = new Font("宋体", 12F);
            txCard.KeyDown += txCard_KeyDown;
            btClose.Text = Const.Close;
            btClose.Location = new Point(330, 6);
            btClose.Size = new Size(80, 28);
            btClose.Click += delegate { Close(); };
            plTop.Controls.AddRange(new Control[] { lbCard, txCard, btClose });
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            Controls.Add(grid);
            Controls.Add(plTop);
            BackColor = SystemColors.Window;
            ClientSize = new Size(600, 420);
            Font = new Font("宋体", 10F);
            Name = "PosCardMake";
            Text = "制卡";
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            try
            {
                cards = DB.ExecuteDataTable("DefCardMake_Get", Query, UserId);
                grid.DataSource = cards;
                // Focus starts in the card box so a swipe lands there.
                txCard.Focus();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void txCard_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            // The Enter key is consumed here rather than passed on to the text box.
            e.SuppressKeyPress = true;
            string no = txCard.Text.Trim();
            // Blank input, or an empty grid with no current row, does nothing.
            if (no.Length == 0 || grid.CurrentRow == null) return;
            DataRow dr = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
            try
            {
                // The first column of the current row identifies the card. The number is written
                // as typed, after trimming.
                DB.ExecuteNonQuery("DefCardMake_Set", Query, dr[0], no, UserId);
                Func.Ding(true);
                // The position is read before the list is reloaded and rebound. E.g. after writing
                // index 1 the cursor goes to index 2; after the last row this code selects no row.
                int index = grid.CurrentRow.Index;
                cards = DB.ExecuteDataTable("DefCardMake_Get", Query, UserId);
                grid.DataSource = cards;
                if (index + 1 < grid.Rows.Count) grid.CurrentCell = grid.Rows[index + 1].Cells[0];
                txCard.Text = "";
            }
            catch (Exception ex)
            {
                // On failure the text is selected, so the next swipe replaces it, and the list is
                // not reloaded.
                Func.Ding(false);
                ShowWarning(ex);
                txCard.SelectAll();
            }
            txCard.Focus();
        }
    }
}
