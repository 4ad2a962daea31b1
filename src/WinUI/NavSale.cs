/*
 * A single shared form lists the sub-modules of one module group that the user can see. They
 * appear as captioned icons in rows of six, under bold section headings. Instance fixes the group
 * when the form is created, and OnLoad queries the items and lays them out in the order they are
 * returned.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 销售导航页（模块组 420）：同 NavPur，按用户可用的下级模块排成图标，点图标打开模块（PictureBoxEx 名为 "p"+模块ID）。
    /// </summary>
    public class NavSale : FormBase
    {
        private static NavSale frm;
        private int groupId;

        public NavSale()
        {
            SuspendLayout();
            AutoScroll = true;
            BackColor = Color.White;
            ClientSize = new Size(766, 580);
            Name = "NavSale";
            ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && gs != null) gs.Dispose();
            base.Dispose(disposing);
        }

        public override void OnLoad()
        {
            try
            {
                DataSet ds = DB.ExecuteDataSet("SysModule_GetSub", UserId, groupId);
                // Left margin is 40 and each column is 120 px wide. Each icon sits 29 px in from
                // its 100-px-wide caption.
                int x = 40, y = 30, col = 0;
                SuspendLayout();
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // 7 位层级是分组标题，其余是模块
                    if (row["AllLevel"].ToString().Length == 7)
                    {
                        // A heading after a partly filled line first moves down 110. After a full
                        // line col is already 0, so no extra gap is added.
                        if (col > 0) { y += 110; col = 0; }
                        Label head = new Label();
                        head.Text = row["DispName"].ToString().StrConv();
                        head.Font = new Font("宋体", 11F, FontStyle.Bold);
                        head.ForeColor = Const.SKIN;
                        head.Location = new Point(20, y);
                        head.AutoSize = true;
                        Controls.Add(head);
                        y += 30;
                        continue;
                    }
                    PictureBoxEx p = new PictureBoxEx();
                    p.Name = "p" + row["ID"];
                    p.BIG = false;
                    // E.g. col 2 puts the caption at x 280 and the icon at 309.
                    p.Location = new Point(x + col * 120 + 29, y);
                    p.Size = new Size(PictureBoxEx.X2, PictureBoxEx.X2);
                    Controls.Add(p);
                    Label lb = new Label();
                    lb.Text = row["DispName"].ToString().StrConv();
                    lb.TextAlign = ContentAlignment.TopCenter;
                    lb.Location = new Point(x + col * 120, y + 46);
                    lb.Size = new Size(100, 36);
                    Controls.Add(lb);
                    // The seventh icon wraps to col 0, 100 px lower.
                    if (++col == 6) { col = 0; y += 100; }
                }
                ResumeLayout(true);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>共用一个窗体，关闭后重建；标题、图标取自模块行 dr（DispName, Icon, ID）</summary>
        public static NavSale Instance(DataRow dr)
        {
            // Only a missing or disposed form is rebuilt. Later calls return the existing form
            // even for another row, so its group does not change.
            if (frm == null || frm.IsDisposed)
            {
                frm = new NavSale();
                frm.groupId = Func.ConvertInt(dr["ID"]);
                frm.Text = dr["DispName"].ToString();
                frm.Icon = frm.GetIcon(dr["Icon"].ToString());
            }
            return frm;
        }
    }
}
