/*
 * Lists the current row's fields as name/value pairs in a two-column list. SetInfo walks the
 * document table definition b.T and shows only list-visible columns. For each one it looks the
 * value up under the builder's generated field name first, then under the plain column name, and
 * skips columns the row lacks. If nothing matched, the row's own columns are labelled from table
 * 327 instead.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 浮动窗口：按当前单据的表定义列出当前行的各字段（名称：值）。FormMain 在表格换行时调用 SetInfo。
    /// </summary>
    public class PosInfo : FormBase
    {
        private ListView lvInfo;

        public PosInfo()
        {
            lvInfo = new ListView();
            SuspendLayout();
            lvInfo.Dock = DockStyle.Fill;
            lvInfo.View = View.Details;
            lvInfo.FullRowSelect = true;
            lvInfo.GridLines = true;
            lvInfo.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvInfo.Font = new Font("宋体", 11F);
            lvInfo.Columns.Add("名称", 110);
            lvInfo.Columns.Add("内容", 180);
            lvInfo.Name = "lvInfo";
            ClientSize = new Size(300, 300);
            Controls.Add(lvInfo);
            Name = "PosInfo";
            Text = "商品信息";
            HideOnClose = true;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            Icon = GetIcon("others.ico");
        }

        /// <summary>dr 为 b 的列表行（列名为 b 生成的字段名），按 b.T 的列显示</summary>
        public void SetInfo(DataRow dr, Builder b)
        {
            // A missing row, builder or table definition leaves the previous contents on screen.
            if (dr == null || b == null || b.T == null) return;
            // Every path after BeginUpdate reaches EndUpdate; an early return placed between them
            // would leave the list frozen.
            lvInfo.BeginUpdate();
            lvInfo.Items.Clear();
            foreach (Column c in b.T.Columns)
            {
                if (!c.IsListDisp) continue;
                string fx = b.GetFx(c.ColumnName);
                // Example: if GetFx maps QTY to a generated name that the row contains, that name
                // is used. If the row has only QTY, QTY is used. If it has neither, the field is
                // skipped.
                string col = dr.Table.Columns.Contains(fx) ? fx : (dr.Table.Columns.Contains(c.ColumnName) ? c.ColumnName : null);
                if (col == null) continue;
                ListViewItem item = new ListViewItem(Func.StrConv(c.DispName));
                item.SubItems.Add(Func.ConvertStr(dr[col]));
                lvInfo.Items.Add(item);
            }
            // 款式/条码编辑器（矩阵、调拨、配货）送来的行不是单据的字段：按款式表（327）的列名显示，
            // 其 ID 是编辑器自己的键，不显示
            Table style = lvInfo.Items.Count == 0 ? FM.Tables[327] : null;
            if (style != null)
                foreach (DataColumn dc in dr.Table.Columns)
                {
                    // Row columns with no match in table 327 are skipped, and the list follows the
                    // row's column order.
                    Column c = style.Columns[dc.ColumnName];
                    if (c == null || c.ColumnName == "ID") continue;
                    ListViewItem item = new ListViewItem(Func.StrConv(c.DispName));
                    item.SubItems.Add(Func.ConvertStr(dr[dc]));
                    lvInfo.Items.Add(item);
                }
            lvInfo.EndUpdate();
        }
    }
}
