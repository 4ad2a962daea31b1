/*
 * Shows one product picture with its style label in a small window. SetImage takes a grid row,
 * puts the first STYLE, STYLENAME or SKU value in the label, and passes the address from ImagePath
 * to Func.LoadAsync. Value and ImagePath are static, so PosImages reuses them on rows it builds
 * itself. ImagePath prefers any non-empty picture column in the row. It falls back to the
 * GetStyleImage database call, keyed by style, only when no such column has a value.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 浮动窗口：显示当前商品（行）的图片。FormMain 在表格换行时调用 SetImage(row)。
    /// </summary>
    public class PosImage : FormBase
    {
        private PictureBox picImage;
        private Label lbName;

        public PosImage()
        {
            picImage = new PictureBox();
            lbName = new Label();
            SuspendLayout();
            picImage.Dock = DockStyle.Fill;
            picImage.SizeMode = PictureBoxSizeMode.Zoom;
            picImage.BackColor = Color.White;
            picImage.Name = "picImage";
            lbName.Dock = DockStyle.Bottom;
            lbName.Height = 24;
            lbName.TextAlign = ContentAlignment.MiddleCenter;
            lbName.Font = new Font("宋体", 11F);
            lbName.Name = "lbName";
            ClientSize = new Size(300, 300);
            Controls.Add(picImage);
            Controls.Add(lbName);
            Name = "PosImage";
            Text = "商品图片";
            HideOnClose = true;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            Icon = GetIcon("others.ico");
        }

        /// <summary>显示行中商品的图片：有图片路径列（IMAGE/PICTURE/…_PATH）时直接用，否则按款号向服务器取</summary>
        public void SetImage(DataRow dr)
        {
            if (dr == null) return;
            string style = Value(dr, "STYLE", "STYLENAME", "SKU");
            lbName.Text = style;
            Func.LoadAsync(picImage, ImagePath(DB, dr));
        }

        internal static string Value(DataRow dr, params string[] names)
        {
            // Names are tried in the order given, and every column is scanned for each name, so an
            // earlier name wins even if a later one comes first in the table. A column qualified
            // as TABLE.NAME also matches. Example: names STYLE, SKU with columns SKU and T.STYLE
            // returns the T.STYLE value.
            foreach (string n in names)
                foreach (DataColumn c in dr.Table.Columns)
                    if (c.ColumnName.Equals(n, StringComparison.OrdinalIgnoreCase) || c.ColumnName.EndsWith("." + n, StringComparison.OrdinalIgnoreCase))
                        return Func.ConvertStr(dr[c]);
            // Empty when no column matches, which SetImage shows as a blank label.
            return "";
        }

        /// <summary>行的图片地址：图片列，或按款号（STYLE/STYLEID）查询 GetStyleImage</summary>
        internal static string ImagePath(IDataProvider db, DataRow dr)
        {
            foreach (DataColumn c in dr.Table.Columns)
            {
                string n = c.ColumnName.ToUpper();
                // Any column ending in _PATH counts, so the first non-empty picture column in
                // column order wins.
                if (n.EndsWith("_PATH") || n == "IMAGE" || n == "PICTURE" || n == "IMAGEPATH" || n == "PIC")
                {
                    string v = Func.ConvertStr(dr[c]);
                    if (!Func.IsNull(v)) return v;
                }
            }
            // STYLEID is tried before STYLE.
            string style = Value(dr, "STYLEID", "STYLE");
            if (Func.IsNull(style)) return "";
            // Any database failure yields an empty address instead of an exception, so a failed
            // lookup does not interrupt the caller.
            try { return Func.ConvertStr(db.ExecuteScalar("GetStyleImage", Func.UI.CID, style)); }
            catch { return ""; }
        }
    }
}
