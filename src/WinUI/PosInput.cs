/*
 * One dialog serves two modes, chosen by POSInputType. VIP mode shows only the text box and binds
 * a card or mobile number to the current sale. Employee mode loads the store's salespeople into a
 * multi-select list bound to dtInput. Enter in the text box selects a matching employee, or
 * presses OK when the box is empty or the mode is VIP. OK writes the result through
 * PosMain.Instance and closes with OK only after that step succeeds, so a failure keeps the dialog
 * open.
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
    /// POS 输入框（联网）：VIP 输入卡号或手机号；营业员从本店营业员列表中选择（可多选，多选时按比例分摊）。
    /// lsInput 的数据源是 ID/NAME 两列的表，PosEmps 读取它的 SelectedItems。
    /// </summary>
    public class PosInput : FormBase
    {
        protected GroupBox gbMain;
        protected Label lbHead;
        public TextBox txInput;
        public ListBox lsInput;
        protected Panel panel1;
        protected Button btOK;
        protected Button btCancel;
        protected DataTable dtInput;

        public POSInputType InputType;
        /// <summary>营业员分摊结果（多选时经 PosEmps 录入比例，单选时 100%）</summary>
        public PosEmps PosEmps;

        public PosInput() : this(POSInputType.Emp) { }

        public PosInput(POSInputType type)
        {
            InputType = type;
            InitializeComponent();
            dtInput = new DataTable();
            dtInput.Columns.Add("ID");
            dtInput.Columns.Add("NAME");
            lsInput.DisplayMember = "NAME";
            lsInput.ValueMember = "ID";
            // DataSource is set after both columns exist, so DisplayMember and ValueMember resolve
            // to NAME and ID.
            lsInput.DataSource = dtInput;
        }

        private void InitializeComponent()
        {
            this.gbMain = new GroupBox();
            this.lbHead = new Label();
            this.txInput = new TextBox();
            this.lsInput = new ListBox();
            this.panel1 = new Panel();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // gbMain
            this.gbMain.Controls.Add(this.lsInput);
            this.gbMain.Controls.Add(this.txInput);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Controls.Add(this.lbHead);
            this.gbMain.Location = new Point(130, 8);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Size = new Size(330, 440);
            this.gbMain.TabStop = false;
            // lbHead
            this.lbHead.BackColor = Const.SKIN;
            this.lbHead.Dock = DockStyle.Top;
            this.lbHead.Font = new Font("宋体", 12F, FontStyle.Bold);
            this.lbHead.ForeColor = Color.White;
            this.lbHead.Name = "lbHead";
            this.lbHead.Padding = new Padding(10, 0, 0, 0);
            this.lbHead.Size = new Size(314, 40);
            this.lbHead.TextAlign = ContentAlignment.MiddleLeft;
            // txInput
            this.txInput.Dock = DockStyle.Top;
            this.txInput.Font = new Font("宋体", 15F, FontStyle.Bold);
            this.txInput.Name = "txInput";
            this.txInput.KeyDown += new KeyEventHandler(this.txInput_KeyDown);
            // lsInput
            this.lsInput.Dock = DockStyle.Fill;
            this.lsInput.Font = new Font("宋体", 12F);
            this.lsInput.IntegralHeight = false;
            this.lsInput.ItemHeight = 20;
            this.lsInput.Name = "lsInput";
            this.lsInput.SelectionMode = SelectionMode.MultiExtended;
            this.lsInput.DoubleClick += new EventHandler(this.lsInput_DoubleClick);
            // panel1
            this.panel1.BackColor = Const.SKIN;
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(314, 50);
            // btOK
            this.btOK.BackColor = Color.FromArgb(181, 199, 222);
            this.btOK.FlatStyle = FlatStyle.Flat;
            this.btOK.Font = new Font("宋体", 10.5F);
            this.btOK.Location = new Point(57, 8);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(87, 36);
            this.btOK.Text = "确定";
            this.btOK.UseVisualStyleBackColor = false;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            // btCancel
            this.btCancel.BackColor = Color.FromArgb(181, 199, 222);
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.FlatStyle = FlatStyle.Flat;
            this.btCancel.Font = new Font("宋体", 10.5F);
            this.btCancel.Location = new Point(169, 8);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(87, 36);
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // PosInput
            this.AutoScaleBaseSize = new Size(6, 14);
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(592, 473);
            this.Controls.Add(this.gbMain);
            this.Name = "PosInput";
            this.Padding = new Padding(3);
            this.Text = "输入";
            this.SizeChanged += new EventHandler(this.Pos_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public override void OnLoad()
        {
            bool vip = InputType == POSInputType.VIP;
            Text = lbHead.Text = vip ? "请输入VIP卡号或手机号" : "请选择营业员";
            lsInput.Visible = !vip;
            // The list is loaded once per instance. PosMain reuses the dialog, so later openings
            // keep the same employees.
            if (!vip && dtInput.Rows.Count == 0) LoadList();
            txInput.Text = "";
            txInput.Focus();
        }

        /// <summary>载入本店营业员（ID, NAME）</summary>
        protected virtual void LoadList()
        {
            try
            {
                // Without an open PosMain, store 0 is queried.
                int storeId = PosMain.Instance == null ? 0 : PosMain.Instance.StoreId;
                DataTable dt = DB.ExecuteDataSet("PosEmp_Get", CID, storeId).Tables[0];
                dtInput.Rows.Clear();
                foreach (DataRow dr in dt.Rows) dtInput.Rows.Add(dr["ID"], dr["NAME"]);
                // Clearing leaves no employee selected after binding.
                lsInput.ClearSelected();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>输入营业员编号或姓名后回车：选中匹配的一项</summary>
        protected virtual void FindItem(string text)
        {
            for (int i = 0; i < dtInput.Rows.Count; i++)
            {
                DataRow dr = dtInput.Rows[i];
                if (text.Equals(Func.ConvertStr(dr["ID"]), StringComparison.OrdinalIgnoreCase)
                    || text.Equals(Func.ConvertStr(dr["NAME"]), StringComparison.OrdinalIgnoreCase))
                {
                    // In MultiExtended mode SetSelected adds to the current selection, so entering
                    // several codes builds a multi-employee choice. The first row whose ID or NAME
                    // matches wins.
                    lsInput.SetSelected(i, true);
                    return;
                }
            }
            ShowWarning("找不到营业员：{0}", text);
        }

        private void txInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            string text = txInput.Text.Trim();
            // In VIP mode Enter submits whatever was typed. In employee mode an empty box submits
            // the current selection.
            if (InputType == POSInputType.VIP || text == "")
                btOK.PerformClick();
            else
            {
                FindItem(text);
                // The box is cleared after every lookup, even a failed one, ready for the next
                // code.
                txInput.Text = "";
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        private void lsInput_DoubleClick(object sender, EventArgs e)
        {
            btOK.PerformClick();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (InputType == POSInputType.VIP)
                {
                    if (!AcceptVip(txInput.Text.Trim())) return;
                }
                else
                {
                    if (lsInput.SelectedItems.Count == 0) { ShowWarning("请选择营业员！"); return; }
                    if (!AcceptEmps()) return;
                }
                // Reached only when the accept step returned true; a false return leaves the
                // dialog open for correction.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>按卡号或手机号找到 VIP 并写入当前零售单</summary>
        protected virtual bool AcceptVip(string vipno)
        {
            PosMain pm = PosMain.Instance;
            int vipId = 0;
            // An empty entry keeps vipId at 0, which clears the VIP from the sale below.
            if (vipno != "")
            {
                // The same text is matched against card number and mobile; max(id) picks the
                // highest id when several records match.
                vipId = Func.ConvertInt(DB.ExecuteScalarStr(
                    "select max(id) from defvip where cid=:1 and (vipno=:2 or mobil=:3)", CID, vipno, vipno));
                if (vipId == 0)
                {
                    // The unmatched entry is kept in VipKey for a later VIP creation; the method
                    // returns whatever ShowWarning returns.
                    pm.VipKey = vipno;
                    return ShowWarning("找不到VIP：{0}", vipno);
                }
            }
            // DBNull clears vipid on the bill when no VIP was chosen.
            DB.ExecuteNonQueryStr("update tmpretail set vipid=:1 where id=:2", vipId == 0 ? (object)DBNull.Value : vipId, pm.ItemId);
            pm.ShowVip(vipId == 0 ? null : DB.ExecuteDataRow("GetPosVipById2", vipId, pm.ItemId));
            return true;
        }

        /// <summary>一个营业员占 100%；多个时打开 PosEmps 录入分摊比例</summary>
        protected bool AcceptEmps()
        {
            PosEmps = new PosEmps();
            // The dialog is registered as InEmpOff or InEmp, so PosEmps can reach the dialog's
            // list.
            if (this is OffPosInput) PosEmps.InEmpOff = (OffPosInput)this;
            else PosEmps.InEmp = this;
            // A single selection is stored as 100 without opening PosEmps.
            if (lsInput.SelectedItems.Count == 1)
            {
                DataRowView dr = (DataRowView)lsInput.SelectedItems[0];
                PosEmps.Emps = new Dictionary<string, decimal>();
                PosEmps.Emps.Add(Func.ConvertStr(dr["ID"]), 100);
                PosEmps.EmpsName = Func.ConvertStr(dr["NAME"]);
            }
            else
            {
                // Init runs on Load, after the InEmp or InEmpOff assignment above.
                PosEmps.Load += delegate { PosEmps.Init(); };
                // Cancelling the split dialog returns false, and nothing is written.
                if (PosEmps.ShowDialog(this) != DialogResult.OK) return false;
            }
            ShowEmps(PosEmps.Emps, PosEmps.EmpsName);
            return true;
        }

        /// <summary>把营业员分摊写入当前零售单</summary>
        protected virtual void ShowEmps(Dictionary<string, decimal> emps, string name)
        {
            PosMain.Instance.ShowEmps(emps, name);
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Pos_SizeChanged(object sender, EventArgs e)
        {
            gbMain.Left = (Width - gbMain.Width) / 2;
            // Centres the group horizontally and lifts it a tenth of the form height above centre.
            // Example: form height 600 and group height 440 give top = 80 - 60 = 20.
            gbMain.Top = (Height - gbMain.Height) / 2 - Height / 10;
        }
    }
}
