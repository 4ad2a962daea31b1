/*
 * Builds the main window of the offline point-of-sale program: a maximized MDI container with a
 * toolbar, a status bar and a docking panel, all laid out in InitializeComponent. OnLoad then
 * loads the translation table, fills the status labels, adds a right-aligned settings drop-down
 * and opens the POS form in the dock panel. Each settings menu item is routed through others_Click
 * by its Tag. Refresh closes the docked windows, trims the toolbar and runs OnLoad again, so
 * OnLoad has to work when repeated. Closing can be blocked or confirmed while retail rows are
 * still waiting to be uploaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;
using WeifenLuo.WinFormsUI.Docking;

namespace Normetro.Frame.WinUI
{
    public class OffFormMain : FormBase
    {
        #region 定义变量
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator1;
        private StatusStrip statusStrip1;
        private DockPanel dockPanel1;
        private ToolStripDropDownButton btLogo;
        private ToolStripStatusLabel statusUser;
        private ToolStripStatusLabel statusMonth;
        private ToolStripStatusLabel statusInfo;
        /// <summary>
        /// Backing field for Instance; it is created on the first read of Instance and reused after
        /// that.
        /// </summary>
        private static OffFormMain instance;
        #endregion

        #region 构造和初始化
        public OffFormMain()
        {
            // 该调用是 Windows 窗体设计器所必需的。
            InitializeComponent();
        }

        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btLogo = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusUser = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusMonth = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();

            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Window;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btLogo,
            this.toolStripSeparator1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(792, 62);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btLogo
            // 
            this.btLogo.AutoSize = false;
            this.btLogo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btLogo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btLogo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btLogo.Name = "btLogo";
            this.btLogo.ShowDropDownArrow = false;
            this.btLogo.Size = new System.Drawing.Size(194, 59);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 62);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusUser,
            this.statusMonth,
            this.statusInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 548);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(792, 25);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
           
            // 
            // statusUser
            // 
            this.statusUser.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusUser.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusUser.Image = global::Normetro.Frame.WinUI.Properties.Resources.login;
            this.statusUser.Name = "statusUser";
            this.statusUser.Size = new System.Drawing.Size(85, 20);
            this.statusUser.Text = "statusUser";
            this.statusUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusMonth
            // 
            this.statusMonth.AutoSize = false;
            this.statusMonth.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusMonth.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusMonth.Image = global::Normetro.Frame.WinUI.Properties.Resources.calendar;
            this.statusMonth.TextAlign = ContentAlignment.MiddleCenter;
            this.statusMonth.ImageAlign = ContentAlignment.MiddleCenter;
            this.statusMonth.Name = "statusMonth";
            this.statusMonth.Size = new System.Drawing.Size(150, 20);
            this.statusMonth.Text = "statusMonth";
            // 
            // statusInfo
            // 
            this.statusInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusInfo.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusInfo.Image = global::Normetro.Frame.WinUI.Properties.Resources.about;
            this.statusInfo.ImageAlign = ContentAlignment.MiddleLeft;
            this.statusInfo.Name = "statusInfo";
            this.statusInfo.Size = new System.Drawing.Size(541, 20);
            this.statusInfo.Spring = true;
            this.statusInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dockPanel1
            // 
            this.dockPanel1.ActiveAutoHideContent = null;
            this.dockPanel1.AllowEndUserNestedDocking = false;
            this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel1.DockBackColor = System.Drawing.SystemColors.AppWorkspace;
            this.dockPanel1.DockLeftPortion = 200D;
            this.dockPanel1.Location = new System.Drawing.Point(0, 62);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.ShowDocumentIcon = true;
            this.dockPanel1.Size = new System.Drawing.Size(792, 486);
            DockPanelSkin s = new DockPanelSkin();
            AutoHideStripSkin h = new AutoHideStripSkin();
            TabGradient ac = new TabGradient();
            DockPanelGradient g = new DockPanelGradient();
            g.StartColor = SystemColors.ControlLight;
            g.EndColor = SystemColors.ControlLight;
            h.DockStripGradient = g;
            ac.TextColor = SystemColors.ControlDarkDark;
            ac.StartColor = SystemColors.Control;
            ac.EndColor = SystemColors.Control;
            h.TabGradient = ac;
            s.AutoHideStripSkin = h;
            DockPaneStripSkin e = new DockPaneStripSkin();
            DockPaneStripGradient i = new DockPaneStripGradient();
            ac = new TabGradient();
            ac.TextColor = SystemColors.ControlText;
            ac.StartColor = SystemColors.ControlLightLight;
            ac.EndColor = SystemColors.ControlLightLight;
            i.ActiveTabGradient = ac;
            DockPanelGradient k2 = new DockPanelGradient();
            k2.StartColor = SystemColors.Control;
            k2.EndColor = SystemColors.Control;
            i.DockStripGradient = k2;
            ac = new TabGradient();
            ac.TextColor = SystemColors.ControlText;
            ac.StartColor = SystemColors.ControlLight;
            ac.EndColor = SystemColors.ControlLight;
            i.InactiveTabGradient = ac;
            e.DocumentGradient = i;
            DockPaneStripToolWindowGradient j = new DockPaneStripToolWindowGradient();
            ac = new TabGradient();
            ac.TextColor = SystemColors.ActiveCaptionText;
            ac.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            ac.StartColor = SystemColors.GradientActiveCaption;
            ac.EndColor = SystemColors.ActiveCaption;
            j.ActiveCaptionGradient = ac;
            TabGradient ac2 = new TabGradient();
            ac2.TextColor = SystemColors.ControlText;
            ac2.StartColor = SystemColors.Control;
            ac2.EndColor = SystemColors.Control;
            j.ActiveTabGradient = ac2;
            DockPanelGradient n2 = new DockPanelGradient();
            n2.StartColor = SystemColors.ControlLight;
            n2.EndColor = SystemColors.ControlLight;
            j.DockStripGradient = n2;
            TabGradient ac3 = new TabGradient();
            ac3.TextColor = SystemColors.ControlText;
            ac3.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            ac3.StartColor = SystemColors.GradientInactiveCaption;
            ac3.EndColor = SystemColors.GradientInactiveCaption;
            j.InactiveCaptionGradient = ac3;
            TabGradient ac4 = new TabGradient();
            ac4.TextColor = SystemColors.ControlDarkDark;
            ac4.StartColor = Color.Transparent;
            ac4.EndColor = Color.Transparent;
            j.InactiveTabGradient = ac4;
            e.ToolWindowGradient = j;
            s.DockPaneStripSkin = e;
            this.dockPanel1.Theme = new SkinTheme(s);
            this.dockPanel1.TabIndex = 4;

            // 
            // OffFormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(792, 573);
            this.Controls.Add(this.dockPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.IsMdiContainer = true;
            this.Name = "FormMain";
            this.ShowInTaskbar = true;
            this.Text = CheckLogin.SYSName;
            this.WindowState = FormWindowState.Maximized;
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(OffFormMain_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region 初始化窗体
        /// <summary>
        /// Runs again from OnRefresh after the toolbar has been trimmed. An exception at any step
        /// skips the remaining steps and is shown as a warning.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                // Sets Func.Lang, and Func.LangDB if it is not set yet, before any Func.StrConv
                // call in this method.
                InitLangDB();

                toolStrip1.BackColor = Const.SKIN;
                this.Text = Func.StrConv("离线POS");
                this.statusUser.Text = FormBase.User.UserCode;
                // DayOfWeek counts from Sunday as 0, so it indexes the seven-character string
                // directly. For example, Wednesday is 3, which picks "三".
                this.statusMonth.Text = DateTime.Now.ToString("D") + " 星期" + "日一二三四五六"[(int)DateTime.Now.DayOfWeek];
                btLogo.Image = GetImage48("logodrp" + GetAppSet("CopyRight") + ".png");

                //添加其他菜单
                AddOther("用户设置,消息,刷新,重新登录," + Func.StrConv("退出"), "others,message,refresh,login,exit");
                // A new POS form is created on every load and stored in OffPosMain.Instance, which
                // OnClosing later uses to reach its SDF for the upload count.
                OffPosMain frm=new OffPosMain ();
                OffPosMain.Instance = frm;
                frm.Icon = GetIcon("pos.ico");
                this.OpenMdi(frm);

                // When system flag 3980 is set, the toolbar visibility is toggled through the
                // shared instance.
                if (FM.GetSysFlg(3980))
                    Instance.FrmMaxMin();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void OffFormMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F1 shows or hides the toolbar. This works while a child window has focus because
            // InitializeComponent sets KeyPreview to true.
            if (e.Alt && e.KeyCode == Keys.F1)
            {
                this.toolStrip1.Visible = !this.toolStrip1.Visible;
            }
        }

        public void FrmMaxMin()
        {
            // Keys.F1 | Keys.Alt gives KeyCode F1 with the Alt modifier set, so the handler above
            // treats this call as a real Alt+F1 press.
            this.OffFormMain_KeyDown(this, new KeyEventArgs(Keys.F1 | Keys.Alt));
        }
        /// <summary>
        /// System value 3946 sets the exit rule. Zero or less skips the check. A value of 2 blocks
        /// closing while any unuploaded rows exist. Any other positive value asks the user first.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            int mode = this.FM.GetSysInt(3946);
            if (mode > 0)
            {
                // Counts rows in busretail with status 2, isup 0 and isdel 0. This relies on
                // OffPosMain.Instance having been set by OnLoad.
                int cnt = Func.ConvertInt(OffPosMain.Instance.SDF.ExecuteScalar(
                    "select count(1) from busretail where status=2 and isup=0 and isdel=0"));
                if (cnt > 0)
                {
                    if (mode == 2)
                    {
                        this.ShowWarning(Func.StrConv("有 {0} 条单据未上传，请先上传零售单！"), cnt);
                        e.Cancel = true;
                    }
                    else
                    {
                        if (!this.ShowQuestion(Func.StrConv("有 {0} 条单据未上传，是否继续退出？"), cnt))
                            e.Cancel = true;
                    }
                }
            }
        }
        #endregion

        #region 添加其他菜单
        /// <summary>
        /// text and icon are parallel comma-separated lists: text entry i is paired with icon entry
        /// i. The icon list needs at least as many entries as the text list.
        /// </summary>
        private void AddOther(string text, string icon)
        {
            ToolStripDropDownButton btOther = new ToolStripDropDownButton();
            btOther.Text = "设置";
            btOther.Alignment = ToolStripItemAlignment.Right;
            btOther.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            btOther.TextImageRelation = TextImageRelation.ImageAboveText;
            btOther.Image = GetImage48("others.png");
            btOther.ImageScaling = ToolStripItemImageScaling.None;
            btOther.AutoSize = false;
            btOther.ShowDropDownArrow = false;
            btOther.Size = new Size(80, 64);
            // Right-aligned, so it sits at the far end of the toolbar after the logo and the
            // separator. OnRefresh removes it again before OnLoad adds a new one.
            this.toolStrip1.Items.Add(btOther);

            string[] texts = text.Split(',');
            string[] icons = icon.Split(',');
            for (int i = 0; i < texts.Length; i++)
            {
                ToolStripMenuItem btChild = new ToolStripMenuItem(Func.StrConv(texts[i]), GetImage(icons[i] + ".ico"),
                    new EventHandler(others_Click));
                btChild.AutoSize = false;
                // The Tag keeps the entry exactly as it was passed in, before the StrConv applied
                // to the caption, and others_Click switches on this value.
                btChild.Tag = texts[i];
                btChild.Size = new Size(152, 30);
                btChild.ImageScaling = ToolStripItemImageScaling.None;
                btChild.Font = new Font("宋体", 12f);
                btOther.DropDown.Items.Add(btChild);
            }
        }

        private void others_Click(object sender, EventArgs e)
        {
            string info = Func.ConvertStr(((ToolStripMenuItem)sender).Tag);
            // A tag that matches no case does nothing.
            switch (info)
            {
                case "用户设置":
                    this.OpenMdi(OffUserSetup.Instance);
                    break;
                case "消息":
                    // Opens page 536 through FormMain.Instance rather than through this form.
                    FormMain.Instance.OpenMdi(536);
                    break;
                case "刷新":
                    if (this.ShowQuestion("该操作将关闭所有的窗口，是否继续？"))
                        this.OnRefresh();

                    break;
                case "重新登录":
                    if (this.ShowQuestion("该操作将关闭所有的窗口，是否继续？"))
                        Application.Restart();
                    break;
                case "退出":
                    if (this.ShowQuestion(Func.StrConv("是否要退出系统？")))
                        this.Close();
                    break;
            }
        }

        private void OnRefresh()
        {
            // Walks backwards because closing a content removes it from Contents, which would
            // shift the later indexes during a forward loop.
            for (int i = this.dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                var handler = this.dockPanel1.Contents[i].DockHandler;

                DockContent dockContent = handler.Content as DockContent;
                // PosImage windows are only hidden, so they stay in the dock panel across a
                // refresh. Everything else is closed.
                if (dockContent is PosImage)
                    handler.IsHidden = true;
                else
                    handler.Close();
            }

            this.FM.OnRefresh();
            // Keeps indexes 0 and 1 (btLogo and the separator) and removes everything after them,
            // including the settings button. This stops OnLoad from adding a duplicate.
            for (int i = this.toolStrip1.Items.Count - 1; i > 1; i--)
                this.toolStrip1.Items.RemoveAt(i);

            this.OnLoad();
        }

        #endregion

        #region 对外调用接口
        /// <summary> 窗体首次加载前
        /// </summary>
        public static OffFormMain Instance
        {
            get
            {
                // Creates the form on the first read, so every later caller shares the same
                // window.
                if (instance == null)
                    instance = new OffFormMain();
                return instance;
            }
        }

        public void OpenMdi(UIBase child)
        {
            // The child must also be a FormBase, because the cast throws otherwise. It is shown as
            // a document inside dockPanel1.
            FormBase formBase = (FormBase)child;
            formBase.Show(dockPanel1);
        }
        /// <summary>
        /// Reads and writes the Spring status label, which stretches to fill the space left in the
        /// status bar.
        /// </summary>
        public string StatusInfo
        {
            get { return statusInfo.Text; }
            set { statusInfo.Text = value; }
        }
        #endregion


        /// <summary>
        /// Func.Lang is read from the PosLang setting on every call. The table is built only when
        /// Lang is non-empty and no table exists yet, so a refresh keeps the first table.
        /// </summary>
        private void InitLangDB()
        {
            Func.Lang = GetAppSet("PosLang");
            if (!Func.IsNull(Func.Lang) && Func.LangDB == null)
            {
                // Keys are the Chinese source strings passed to Func.StrConv, and values are their
                // English text. The {0}-style placeholders must match between each key and its
                // value.
                Func.LangDB = new System.Collections.Hashtable{ {"离线POS","Offline Pos"}, {"F10:处理挂单","F10:Unhung"}, { "F11:修改日期","F11:Date"}, { "F12:选择VIP","F12:VIP"}, { "F1:功能","F1:Other"}, { "F2:开新单","F2:New"}, { "F3:营业员","F3:Sales"}, { "F4:挂单","F4:Hung"}, { "F5:付款","F5:Pay"}, { "F6:状态切换","F6:Status"}, { "F7:改数量","F7:Qty"}, { "F8:改金额","F8:Amount"}, { "F9:总额折扣","F9:Discount"}, { "POS挂单","POS Pending orders"}, { "POS收银","POS"}, { "VIP卡号","VIP NO."}, { "VIP名字","VIP NAME"}, { "VIP客户","VIP"}, { "作废","Invalid"}, { "保存","Save"}, { "修改","Update"}, { "修改日期","Date"}, { "全不选","None"}, { "全选","All"}, { "全部","ALL"}, { "全额","Full"}, { "共有 {0} 条，{1}/{2} 页","{0} results，{1}/{2} pages"}, { "关闭","Close"}, { "其他","OTHER"}, { "其他功能","OTHER"}, { "冲账","Reverse"}, { "列表","List"}, { "创建时间","Create Time"}, { "删除","Delete"}, { "刷新","Refresh"}, { "功能","Setting"}, { "单据日期","Date"}, { "单据编号","BillNo"}, { "原价","Original"}, { "原价金额","Original"}, { "取消","Cancel"}, { "取消(&C)","Cancel(&C)"}, { "取消查询","Cancel"}, { "合计","Total"}, { "否","NO"}, { "品名","Name"}, { "处理挂单","Unhung"}, { "备注","Memo"}, { "姓名","Spell"}, { "导入","Import"}, { "导出","Export"}, { "尺寸","Size"}, { "序号","No."}, { "应付总额","Pay"}, { "应收","Actual"}, { "店仓","Store"}, { "店员","Clerk"}, { "店铺","Shop"}, { "店铺设置","Shop Set"}, { "开新单","New"}, { "急速扫描","QuickScan"}, { "成交价","Price"}, { "成交金额","Amount"}, { "手机","Moblie"}, { "打印","Print"}, { "打印设置","PrintSet"}, { "打印预览","PrintView"}, { "扫入","OK"}, { "找零","Charge"}, { "折扣(%)","Discount"}, { "挂单","Hung"}, { "挂起","Holding"}, { "提交","Submit"}, { "提交并打印","Submit&Print"}, { "提示","Prompt"}, { "数量","Qty"}, { "日期","DATE"}, { "是","YES"}, { "更多","Other"}, { "条码","Sku"}, { "查看或新增VIP","VIP Info"}, { "标准价","Price"}, { "款号","Style"}, { "添加","Insert"}, { "清空","Clear"}, { "状态","State"}, { "状态切换","Switch"}, { "确定","OK"}, { "确定(&O)","OK(&O)"}, { "确定要{0}吗？","To do {0}?"}, { "确认","Confirm"}, { "确认数量","Qty"}, { "营业员","Sales"}, { "行/页","Rows"}, { "警告","Warning"}, { "记账","Count"}, { "记账日期","Billing date"}, { "重付","Repay"}, { "重付(&R)","Repay(&R)"}, { "金额","Amount"}, { "零售价","TagPrice"}, { "零售单","BillNo"}, { "零售店铺","Shop"}, { "零售数量","Retail quantity"}, { "零售明细查询","Retail details search"}, { "零售查询","Retail Search"}, { "颜色","Color"}, { "是否要退出系统？","Do you want to quit the system?"}, { "有 {0} 条单据未上传，请先上传零售单！","{0} retail waiting upload, can not exit"}, { "有 {0} 条单据未上传，是否继续退出？","{0} retail waiting upload, continue exit？"}, { "没有零售数据！","no retail"}, {" 今日收款：" ," Collection today："}, {" 条码不存在或已作废！","Sku does not exist or has been abolished"}, { "确定要删除选中项？","Confirm to delete the selected item"}, { "确认要上传 {0} 条零售单？","Confirm to upload {0} Retails"}, { "上传 {0}/{1} 条零售单","Upload {0}/{1} Retails"}, { "没有未上传的零售单！","No Unuploaded Retails"}, { "上传零售单成功 {0} 条，失败 {1} 条","Upload Retails Success {0} and Failing {1}"}, { "零售状态","Status"}, { "上传零售单","Retail Upload"}, { "促销","Promotion"}, { "属性","Attribute"}, { "扫码：","Scan:"}, { "全屏","FullScreen"}, { "请输入 ","Select "}, { "数量不能小于等于零！","Qty must not be less than or equal to zero"}, { "客订数量必须是 1 ！","Order qty must 1"}, { "成交价不能高于标准价","Price must less than TagPrice"}, { "修改明细","Edit details"}, { "优惠金额","Reduction"}, { "添加条码","Add Sku"}, { "请选择要添加的条码！","Please select sku to add"}, { "查询","Search"}, { "连续！","Continue"}, { "零售明细","Retail Detail"}, { "付款方式","Pay type"}, { "唯一码","Unique code"}, { "还原","Recycle"}, { "上传","Upload"}, { "已上传","Uploaded"}, { "上传时间","Upload Time"}, { "收银员","Cashier"}, { "收银时间","Charge Time"}, { "分摊比例","Apportionment"}, { "付款金额不能超过未付金额！","Payment should not exceed unpaid amount"}, { "找零金额不能超过 100 元！","The amount of change can't exceed 100 yuan."}, { "付款金额小于总金额，请继续付款！","Payment amount is less than the total amount, please continue to pay"}, { "付款金额不等于总金额，请检查付款！","Payment amount is not equal to the total amount, please check the payment."}, { "已付款总额","Payed"}, { "未付款总额","Left"}};
            }
        }
    }
}
