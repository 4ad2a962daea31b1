/*
 * Builds a left-docked navigation pane listing a module's second- and third-level menu rows,
 * loaded from the SysModule_GetSub procedure. GetSub builds one scrolling panel per module id on
 * its first request and caches it in lsTop; later calls only switch which cached panel is visible.
 * Inside a panel, each header row becomes a coloured label, and the rows after it become entries
 * in a hidden sub-panel that opens when that header is clicked. Clicking an entry opens its module
 * through FormMain. Header labels are also kept in lsTwo so that SetSkin can recolour them.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class MenuTree : FormBase
    {
        /// <summary>
        /// Keyed by module id; each panel is built once, so database menu changes do not show for a
        /// module already loaded.
        /// </summary>
        Dictionary<int, Panel> lsTop = new Dictionary<int, Panel>();
        /// <summary>
        /// Holds header labels only; entry labels keep their white and hover colours.
        /// </summary>
        List<Label> lsTwo = new List<Label>();

        public MenuTree()
        {
            InitializeComponent();
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft;
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(192, 426);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Name = "MenuTree";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.ResumeLayout(false);

        }

        public override void OnLoad()
        {
            Text = "功能菜单";
            Icon = GetIcon("MenuTree.ico");
        }
        public void SetSkin()
        {
            foreach (Label item in lsTwo)
                item.BackColor = Const.SKIN;
        }


        /// <summary>
        /// 加载模块的二级、三级菜单
        /// </summary>
        /// <param name="modid">模块ID</param>
        public void GetSub(int modid)
        {
            if (!lsTop.ContainsKey(modid))
            {
                Panel spTop = new Panel();
                spTop.AutoScroll = true;
                spTop.Dock = DockStyle.Fill;
                this.Controls.Add(spTop);
                lsTop.Add(modid, spTop);

                DataSet ds = DB.ExecuteDataSet("SysModule_GetSub", UserId, modid);
                Panel plSub = new Panel();
                List<Panel> lsTree = new List<Panel>();
                List<Panel> lsLab = new List<Panel>();
                Label firstLab = null;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // An AllLevel of length 7 marks a header; any other length is an entry for the
                    // most recent header, so rows must arrive with each header before its entries.
                    // Entries seen before any header go into the initial plSub, which is never
                    // placed in the pane.
                    if (row["AllLevel"].ToString().Length == 7)
                    {
                        // Flushes the entries collected for the previous header into that header's
                        // sub-panel before a new group starts.
                        if (plSub != null && lsLab.Count > 0) plSub.Controls.AddRange(lsLab.ToArray());

                        Panel pl = new Panel();
                        pl.Height = 28;
                        pl.Dock = DockStyle.Top;
                        pl.Padding = new Padding(0, 1, 0, 1);
                        // Inserting at index 0 reverses the list; with DockStyle.Top the last
                        // control added docks topmost, so the reversal makes rows appear in query
                        // order with each header above its sub-panel.
                        lsTree.Insert(0, pl);

                        Label lab = new Label();
                        lab.Text = row["DispName"].ToString().StrConv();
                        lab.Tag = row;
                        lab.Dock = DockStyle.Fill;
                        lab.ForeColor = Const.WHITE;
                        lab.BackColor = Const.SKIN;
                        lab.TextAlign = ContentAlignment.MiddleLeft;
                        lab.Cursor = Cursors.Hand;
                        lab.Click += new System.EventHandler(this.lab_Click);
                        lab.Padding = new Padding(8, 0, 0, 0);
                        lsTwo.Add(lab);
                        pl.Controls.Add(lab);
                        if (firstLab == null) firstLab = lab;

                        if (Func.IsPad)
                        {
                            pl.Height = 36;
                            lab.Font = new Font("宋体", 12);
                        }
                        plSub = new Panel();
                        plSub.Dock = DockStyle.Top;
                        plSub.AutoSize = true;
                        // The Tag links this sub-panel to its header panel; lab_Click uses that
                        // link to decide which sub-panel to toggle.
                        plSub.Tag = pl;
                        plSub.Visible = false;
                        lsTree.Insert(0, plSub);
                        lsLab = new List<Panel>();
                    }
                    else
                    {
                        ContentType ct = (ContentType)Func.ConvertInt(row["ContentType"]);
                        // Custom entries whose ModuleDiag is rejected by IsObject are skipped and
                        // never appear in the menu.
                        if (ct == ContentType.Custom && !IsObject(Func.ConvertStr(row["ModuleDiag"])))
                        {
                            continue;
                        }

                        Panel pl = new Panel();
                        pl.Height = 28;
                        pl.Dock = DockStyle.Top;
                        pl.Padding = new Padding(8, 0, 0, 0);
                        lsLab.Insert(0, pl);

                        Label lab = new Label();
                        lab.Text = row["DispName"].ToString().StrConv();
                        lab.Dock = DockStyle.Fill;
                        lab.ForeColor = Const.GRAY;
                        lab.TextAlign = ContentAlignment.MiddleLeft;
                        lab.Cursor = Cursors.Hand;

                        lab.MouseEnter += new System.EventHandler(this.lab_MouseEnter);
                        lab.MouseLeave += new System.EventHandler(this.lab_MouseLeave);
                        lab.Click += new System.EventHandler(this.labSub_Click);
                        lab.Tag = row;
                        pl.Controls.Add(lab);

                        //加入菜单项图标
                        PictureBox picTree = new PictureBox();
                        picTree.SizeMode = PictureBoxSizeMode.CenterImage;
                        picTree.Image = GetImage(row["Icon"]);
                        picTree.Width = 20;
                        picTree.Dock = DockStyle.Left;
                        pl.Controls.Add(picTree);

                        if (Func.IsPad)
                        {
                            pl.Height = 36;
                            lab.Font = new Font("宋体", 12);
                        }
                    }
                }

                //添加父菜单
                spTop.Controls.AddRange(lsTree.ToArray());
                if (plSub != null && lsLab.Count > 0) plSub.Controls.AddRange(lsLab.ToArray());
                // lsTree ends with the first header and, just before it, that header's sub-panel.
                // For rows H1, e1, H2 it is [sub2, H2, sub1, H1], so index 2 (sub1) is shown and
                // H1's label goes to OpenNav.
                if (lsTree.Count > 1)
                {
                    lsTree[lsTree.Count - 2].Visible = true;
                    OpenNav(lsTree[lsTree.Count - 1].Controls[0]);
                }
            }
            // Runs on every call, whether cached or new, so only the requested module's panel is
            // visible.
            foreach (int key in lsTop.Keys)
                lsTop[key].Visible = modid == key;
        }
        private void labSub_Click(object sender, System.EventArgs e)
        {
            object tag = (sender as Control).Tag;
            if (tag is DataRow)
                FormMain.Instance.OpenModule(tag as DataRow);
        }

        /// <summary>
        /// Toggles the clicked header's own sub-panel and hides all others, so at most one group
        /// stays open; header panels have no Tag and are left alone.
        /// </summary>
        private void lab_Click(object sender, System.EventArgs e)
        {
            Control pl = (sender as Control).Parent;
            foreach (Panel tw in pl.Parent.Controls)
                if (tw.Tag != null)
                    if (tw.Tag.Equals(pl)) tw.Visible = !tw.Visible;
                    else tw.Visible = false;
            OpenNav(sender as Control);
        }

        private void OpenNav(Control label)
        {
            if (!User.XE && User.CopyRight == 2)
            {
                DataRow row = label.Tag as DataRow;
                int modid = row["ID"].ConvertInt();
                FormBase frm = null;
                if (modid == 535) frm = NavPur.Instance(row);
                else if (modid == 420) frm = NavSale.Instance(row);
                else if (modid == 137) frm = NavStock.Instance(row);
                if (frm != null)
                {
                    FormMain.Instance.OpenMdi(frm);
                }
            }
        }

        private void lab_MouseLeave(object sender, System.EventArgs e)
        {
            Panel pl = (sender as Control).Parent as Panel;
            pl.BackColor = Color.White;
        }

        /// <summary>
        /// Highlights the panel under the mouse and resets every sibling to white; MouseLeave
        /// resets only the panel being left.
        /// </summary>
        private void lab_MouseEnter(object sender, System.EventArgs e)
        {
            Panel pl = (sender as Control).Parent as Panel;
            foreach (Panel item in pl.Parent.Controls)
                if (item.Equals(pl))
                    item.BackColor = SystemColors.GradientActiveCaption;
                else
                    item.BackColor = Color.White;
        }
    }
}
