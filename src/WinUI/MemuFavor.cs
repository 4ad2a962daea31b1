/*
 * Shows the current user's favourite modules and the modules matching a search key as grids of
 * clickable tiles, six to a row. A search runs the SysFavor_Get procedure with UserId and the key;
 * its first table fills the favourites grid and an optional second table fills the search grid.
 * Each tile built by AddItem stores the module ID in its panel's Tag. A left click opens that
 * module, and a right click on a favourite records its ID in ModuleId and shows a menu whose
 * cancel item deletes the favourite and reruns the search. The form is reached through Instance
 * and only closes when Func.EXIT is set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class MemuFavor : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private Panel panel1;
        private Button btSearch;
        private Button btMax;
        private TextBox txKey;
        private Label label1;
        private Panel panel2;
        private Label lbTitle2;
        private TableLayoutPanel plFavor;
        private Label lbTitle;
        private TableLayoutPanel plSearch;
        private Button btClose;
        private ContextMenuStrip contextMenuStrip1;
        private IContainer components;
        private ToolStripMenuItem btCancel;
        private GroupBox gbMain;

        /// <summary>
        /// The one form handed out by Instance.
        /// </summary>
        private static MemuFavor _instance;
        /// <summary>
        /// Written by pic_MouseClick before the menu is shown and read by btCancel_Click, so the
        /// delete acts on the tile clicked last.
        /// </summary>
        private int ModuleId = 0;

        public MemuFavor()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.gbMain = new GroupBox();
            this.panel2 = new Panel();
            this.plSearch = new TableLayoutPanel();
            this.lbTitle2 = new Label();
            this.plFavor = new TableLayoutPanel();
            this.lbTitle = new Label();
            this.panel1 = new Panel();
            this.btClose = new Button();
            this.btSearch = new Button();
            this.btMax = new Button();
            this.txKey = new TextBox();
            this.label1 = new Label();
            this.plChild = new Panel();
            this.userWait1 = new UserWait();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.btCancel = new ToolStripMenuItem();
            this.gbMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.panel2);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Location = new Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Size = new Size(582, 381);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Controls.Add(this.plSearch);
            this.panel2.Controls.Add(this.lbTitle2);
            this.panel2.Controls.Add(this.plFavor);
            this.panel2.Controls.Add(this.lbTitle);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(8, 56);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(566, 317);
            this.panel2.TabIndex = 3;
            // 
            // plSearch
            // 
            this.plSearch.ColumnCount = 6;
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plSearch.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 17.5F));
            this.plSearch.Dock = DockStyle.Top;
            this.plSearch.Location = new Point(0, 50);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new Size(566, 0);
            this.plSearch.TabIndex = 5;
            // 
            // lbTitle2
            // 
            this.lbTitle2.BackColor = Color.White;
            this.lbTitle2.Dock = DockStyle.Top;
            this.lbTitle2.Font = new Font("宋体", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.lbTitle2.Location = new Point(0, 25);
            this.lbTitle2.Name = "lbTitle2";
            this.lbTitle2.Size = new Size(566, 25);
            this.lbTitle2.TabIndex = 4;
            this.lbTitle2.Text = "查询结果";
            this.lbTitle2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // plFavor
            // 
            this.plFavor.ColumnCount = 6;
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.5F));
            this.plFavor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 17.5F));
            this.plFavor.Dock = DockStyle.Top;
            this.plFavor.Location = new Point(0, 25);
            this.plFavor.Name = "plFavor";
            this.plFavor.Size = new Size(566, 0);
            this.plFavor.TabIndex = 3;
            // 
            // lbTitle
            // 
            this.lbTitle.Dock = DockStyle.Top;
            this.lbTitle.Font = new Font("宋体", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.lbTitle.Location = new Point(0, 0);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new Size(566, 25);
            this.lbTitle.TabIndex = 2;
            this.lbTitle.Text = "我的收藏";
            this.lbTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Controls.Add(this.btSearch);
            this.panel1.Controls.Add(this.btMax);
            this.panel1.Controls.Add(this.txKey);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(566, 37);
            this.panel1.TabIndex = 0;
            // 
            // btClose
            // 
            this.btClose.DialogResult = DialogResult.Cancel;
            this.btClose.FlatStyle = FlatStyle.Flat;
            this.btClose.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btClose.Location = new Point(436, 0);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(75, 29);
            this.btClose.TabIndex = 2;
            this.btClose.Text = "关闭";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            this.btClose.Visible = false;
            // 
            // btSearch
            // 
            this.btSearch.FlatStyle = FlatStyle.Flat;
            this.btSearch.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btSearch.Location = new Point(355, 0);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new Size(75, 29);
            this.btSearch.TabIndex = 2;
            this.btSearch.Text = Const.Search;
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new EventHandler(this.btSearch_Click);
            // 
            // btMax
            // 
            this.btMax.FlatStyle = FlatStyle.Flat;
            this.btMax.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btMax.Location = new Point(435, 0);
            this.btMax.Name = "btMax";
            this.btMax.Size = new Size(75, 29);
            this.btMax.TabIndex = 2;
            this.btMax.Text = Const.Full;
            this.btMax.UseVisualStyleBackColor = true;
            this.btMax.Click += new EventHandler(this.btMax_Click);
            // 
            // txKey
            // 
            this.txKey.BorderStyle = BorderStyle.FixedSingle;
            this.txKey.Dock = DockStyle.Left;
            this.txKey.Font = new Font("宋体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.txKey.Location = new Point(80, 0);
            this.txKey.Name = "txKey";
            this.txKey.Size = new Size(269, 29);
            this.txKey.TabIndex = 1;
            this.txKey.TextAlign = HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.Dock = DockStyle.Left;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(80, 37);
            this.label1.TabIndex = 0;
            this.label1.Text = "查询菜单：";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // plChild
            // 
            this.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plChild.Location = new Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(566, 354);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new Padding(25);
            this.userWait1.Size = new Size(576, 375);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.btCancel });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(153, 50);
            this.contextMenuStrip1.Text = "取消收藏";
            this.contextMenuStrip1.ItemClicked += new ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // btCancel
            // 
            this.btCancel.Font = new Font("宋体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(152, 24);
            this.btCancel.Text = "取消收藏";
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // 
            // MemuFavor
            // 
            this.AcceptButton = this.btSearch;
            this.AutoScaleBaseSize = new Size(7, 16);
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.btClose;
            this.ClientSize = new Size(588, 387);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new Font("宋体", 10F);
            this.Name = "MemuFavor";
            this.Padding = new Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets upper-case entry for the key box, applies the skin colours and fills both grids at
        /// once by running the search.
        /// </summary>
        public override void OnLoad()
        {
            this.Text = "我的收藏";
            this.Icon = GetIcon("favs.ico");
            txKey.CharacterCasing = CharacterCasing.Upper;
            SetSkin();
            btSearch_Click(null, null);
        }

        public void SetSkin()
        {
            lbTitle.ForeColor = lbTitle2.ForeColor = Const.WHITE;
            lbTitle.BackColor = lbTitle2.BackColor = Const.SKIN;
        }

        private void btMax_Click(object sender, EventArgs e)
        {
            FormMain.Instance.FrmMaxMin();
        }

        /// <summary>
        /// Both grids start at height 0 and are sized here: rows = (count - 1) / 6 + 1 at 80 pixels
        /// each, so 13 tiles give 12 / 6 + 1 = 3 rows and a height of 240. With no rows a grid
        /// keeps RowCount 0 and height 20. The second result table is used only when present.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                int itemHeight = 80;
                string key = txKey.Text.Trim();
                DataSet ds = DB.ExecuteDataSetMT("SysFavor_Get", 2, new object[] { UserId, key });

                plFavor.SuspendLayout();
                plFavor.Controls.Clear();
                plFavor.RowStyles.Clear();
                plFavor.RowCount = 0;
                plFavor.Height = 20;
                int rowCount = ds.Tables[0].Rows.Count;
                if (rowCount > 0)
                {
                    plFavor.RowCount = (rowCount - 1) / 6 + 1;
                    plFavor.Height = plFavor.RowCount * itemHeight;
                    for (int i = 0; i < plFavor.RowCount; i++)
                    {
                        plFavor.RowStyles.Add(new RowStyle(SizeType.Absolute, itemHeight));
                    }
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        plFavor.Controls.Add(AddItem(row));
                    }
                }
                plFavor.ResumeLayout(true);

                plSearch.Controls.Clear();
                plSearch.RowStyles.Clear();
                plSearch.RowCount = 0;
                plSearch.Height = 20;
                if (ds.Tables.Count > 1)
                {
                    rowCount = ds.Tables[1].Rows.Count;
                    if (rowCount > 0)
                    {
                        plSearch.RowCount = (rowCount - 1) / 6 + 1;
                        plSearch.Height = plSearch.RowCount * itemHeight;
                        for (int i = 0; i < plSearch.RowCount; i++)
                        {
                            plSearch.RowStyles.Add(new RowStyle(SizeType.Absolute, itemHeight));
                        }
                        foreach (DataRow row in ds.Tables[1].Rows)
                        {
                            plSearch.Controls.Add(AddItem(row));
                        }
                    }
                }

                txKey.Focus();
                txKey.SelectAll();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// The label fills the tile and the 32-pixel icon is docked on top; the panel, label and
        /// picture all share one click handler, so a click anywhere on the tile works. A tooltip is
        /// added only when the result has a PNAME column.
        /// </summary>
        private Panel AddItem(DataRow dr)
        {
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.Padding = new Padding(12);
            panel.BackColor = Const.BGLABEL;
            panel.Tag = dr["ID"];
            panel.MouseClick += new MouseEventHandler(pic_MouseClick);

            Label label = new Label();
            label.Text = Func.StrConv(dr["DispName"].ToString());
            label.Dock = DockStyle.Fill;
            label.ForeColor = Const.GRAY;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.MouseClick += new MouseEventHandler(pic_MouseClick);
            panel.Controls.Add(label);

            PictureBox picture = new PictureBox();
            picture.SizeMode = PictureBoxSizeMode.CenterImage;
            picture.Height = 32;
            picture.Image = GetImage(dr["Icon"].ToString(), true);
            picture.Dock = DockStyle.Top;
            picture.MouseClick += new MouseEventHandler(pic_MouseClick);
            panel.Controls.Add(picture);

            if (dr.Table.Columns.Contains("PNAME"))
            {
                ToolTip tip = new ToolTip();
                tip.SetToolTip(picture, dr["PNAME"].ToString());
            }
            return panel;
        }

        /// <summary>
        /// When a label or picture is clicked, it steps up to the parent panel to read the ID. The
        /// menu appears only for tiles whose panel sits in plFavor, so search results cannot be
        /// removed, and it is placed at e.X and e.Y, which are in the clicked control's
        /// coordinates.
        /// </summary>
        private void pic_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                Control item = (Control)sender;
                if (!(item is Panel))
                {
                    item = item.Parent;
                }
                ModuleId = Func.ConvertInt(item.Tag);
                if (e.Button == MouseButtons.Left)
                {
                    FormMain.Instance.OpenModule(ModuleId);
                }
                else if (e.Button == MouseButtons.Right && item.Parent.Name == "plFavor")
                {
                    contextMenuStrip1.Show((Control)sender, e.X, e.Y);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a new form when none exists or the last one was disposed; otherwise the same
        /// instance is returned.
        /// </summary>
        public static MemuFavor Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed)
                {
                    _instance = new MemuFavor();
                }
                return _instance;
            }
        }

        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        /// <summary>
        /// After the user confirms, deletes the row for this user and ModuleId, using :1 and :2 as
        /// positional parameters, then reruns the search to refresh both grids.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            if (ShowQuestion("确定要取消收藏？", new object[0]))
            {
                DB.ExecuteNonQueryStr("delete from SysFavor where userid=:1 and moduleid=:2", new object[] { UserId, ModuleId });
                btSearch_Click(null, null);
            }
        }

        /// <summary>
        /// Cancels the close unless Func.EXIT is set, so the form stays alive; base.OnClosing still
        /// runs and sees Cancel already set.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Func.EXIT)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
