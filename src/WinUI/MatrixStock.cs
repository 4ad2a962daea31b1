/*
 * Stock list with a colour-by-size matrix that can be toggled on below it. OnLoad creates the
 * builder in the background, then sets up the list, adds the matrix button and searches. The
 * button takes the style and store of the current row and fetches GetMatrixGrid3. BuildMatrix then
 * pivots the result into one row per colour, with a column per size and a total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 库存查询列表（模块窗体，TableId 为库存表）：与 DataList 一样按条件分页查询；
    /// "矩阵"按钮把当前行款式在该店仓的库存按 颜色 × 尺码 显示在下方（GetMatrixGrid3）。
    /// </summary>
    public class MatrixStock : FormBase
    {
        private ListLayout ui;
        private DataGridView gridMatrix;

        public MatrixStock()
        {
            ui = ListLayout.Build(this, true, true);
            Name = "MatrixStock";
            Text = "库存";
            gridMatrix = new DataGridView();
            gridMatrix.Name = "gridMatrix";
            gridMatrix.Dock = DockStyle.Bottom;
            gridMatrix.Height = 160;
            gridMatrix.ReadOnly = true;
            gridMatrix.AllowUserToAddRows = gridMatrix.AllowUserToDeleteRows = false;
            gridMatrix.RowHeadersVisible = false;
            gridMatrix.BackgroundColor = SystemColors.Window;
            gridMatrix.Visible = false;
            ui.gbMain.Controls.Add(gridMatrix);
            // Docking follows z-order from back to front. With grid1 brought to front last, it is
            // laid out after gridMatrix has taken its bottom strip.
            gridMatrix.BringToFront();
            ui.grid1.BringToFront();
        }

        public override void OnLoad()
        {
            try
            {
                ui.gbMain.SuspendLayout();
                ui.userWait1.RunAync(delegate
                {
                    // Only the builder is made in the work delegate. List setup, the toolbar
                    // change and the search wait for the completion delegate, which also resumes
                    // layout.
                    B = new Builder(this, TableId, Cascade);
                }, delegate
                {
                    B.GetListInit();
                    ui.toolAct.Items.Add(new ToolStripSeparator());
                    ToolStripButton bt = ListLayout.Button("btMatrix", "矩阵", Properties.Resources.exporttocube, true);
                    bt.Click += delegate { ShowMatrix(); };
                    ui.toolAct.Items.Add(bt);
                    B.DoSearch();
                    ui.gbMain.ResumeLayout(true);
                });
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>当前行款式(STYLEID)在当前行店仓(STOREID)的 颜色 × 尺码 库存</summary>
        private void ShowMatrix()
        {
            // A second click just hides the matrix without querying again.
            if (gridMatrix.Visible)
            {
                gridMatrix.Visible = false;
                return;
            }
            DataRow row = MatrixSku.ActiveRow(B);
            string fxStyle = B.GetFx("STYLEID"), fxStore = B.GetFx("STOREID");
            // An empty name from GetFx counts as the column being absent. A missing style column
            // stops here; a missing store column sends store 0.
            if (row == null || fxStyle == "")
            {
                ShowWarning("请选择有款式的记录！");
                return;
            }
            object styleId = row[fxStyle];
            object storeId = fxStore == "" ? (object)0 : row[fxStore];
            DataTable matrix = null;
            ui.userWait1.RunAync(delegate
            {
                DataSet ds = DB.ExecuteDataSetMT("GetMatrixGrid3", 4, styleId, storeId, 0, 0, 0);
                matrix = BuildMatrix(ds);
            }, delegate
            {
                gridMatrix.DataSource = matrix;
                gridMatrix.Visible = true;
            });
        }

        /// <summary>
        /// 表0：SKU(ID, ClrId, SizeId, ClrFName)；表1：每个 SKU 的库存行(第0列 SKU ID，第1列库存)；
        /// 表3：尺码顺序(SizeId, SizeFName)。行为颜色，列为尺码，最后一列合计。
        /// </summary>
        private static DataTable BuildMatrix(DataSet ds)
        {
            DataTable m = new DataTable();
            m.Columns.Add("颜色");
            List<object> sizeIds = new List<object>();
            foreach (DataRow dr in ds.Tables[3].Rows)
            {
                sizeIds.Add(dr["SizeId"].ToString());
                // Duplicate size names get the ID appended; e.g. two sizes named M with IDs 5 and
                // 9 give columns M and M_9.
                m.Columns.Add(Func.ConvertStr(dr["SizeFName"]) + (m.Columns.Contains(Func.ConvertStr(dr["SizeFName"])) ? "_" + dr["SizeId"] : ""), typeof(decimal));
            }
            m.Columns.Add("合计", typeof(decimal));
            Dictionary<string, decimal> stock = new Dictionary<string, decimal>();
            foreach (DataRow dr in ds.Tables[1].Rows)
                stock[dr[0].ToString()] = Func.ConvertMoney(dr.ItemArray.Length > 1 ? dr[1] : 0, 0);
            Dictionary<string, DataRow> colours = new Dictionary<string, DataRow>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string clr = dr["ClrId"].ToString();
                DataRow line;
                if (!colours.TryGetValue(clr, out line))
                {
                    line = m.NewRow();
                    line[0] = dr["ClrFName"];
                    // The decimal total starts at 0 rather than DBNull, so the cast below can add
                    // to it.
                    line[m.Columns.Count - 1] = 0m;
                    m.Rows.Add(line);
                    colours.Add(clr, line);
                }
                // sizeIds holds the sizes in column order, so size index i is matrix column i + 1,
                // after the colour column.
                int col = sizeIds.IndexOf(dr["SizeId"].ToString());
                decimal qty;
                // A SKU whose size is missing from table 3, or that has no stock row, leaves its
                // cell blank.
                if (col < 0 || !stock.TryGetValue(dr["ID"].ToString(), out qty)) continue;
                line[col + 1] = qty;
                // E.g. Red with 3 in S and 5 in M gives the row Red, 3, 5, with total 8.
                line[m.Columns.Count - 1] = (decimal)line[m.Columns.Count - 1] + qty;
            }
            return m;
        }
    }
}
