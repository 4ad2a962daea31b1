/*
 * Overlays a form with a wait panel while a work delegate runs on a background thread, then either
 * hides itself or shows an error. RunAync stores the work, completion and close handlers, resets
 * IsCancel, Position and _rst, and starts Run. Run calls the work, marshals the completion to the
 * UI thread, then calls ShowMessage with "true", which ChangeMsg treats as the signal to hide and
 * refocus the previously active control. An exception instead shows its text with a close button,
 * whose click invokes the close handler. Work code polls IsCancel and reports progress through
 * SetAlarm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Normetro.Frame.WinUI;
namespace Normetro.Frame.Common
{
    public class UserWait : UserControl
    {
        public delegate void AsyncRunHandler();
        public delegate void ChangeTextHandler(object msg);
        public delegate void CompletedHandler();
        public delegate bool InvokeHandler(object msg);
        private TextBox txMsg;
        private Button btClose;
        private PictureBox picLoad;
        private Panel panel1;
        private CloseHandler pn = null;
        private AsyncRunHandler work;
        private CompletedHandler completed;

        private Thread t;
        /// <summary>
        /// 运行时是否要用到剪切板
        /// </summary>
        public bool STA = false;
        public Control _active = null;
        public bool HasErr = false;
        /// <summary>运行中按 Esc 请求取消，工作方法自行检查</summary>
        public bool IsCancel = false;
        /// <summary>进度当前位置（SetAlarm）</summary>
        public long Position = 0;
        /// <summary>本次运行最后显示的消息，默认“操作完成！”</summary>
        public string _rst = "";
        public bool Canceling { get { return IsCancel; } }

        public UserWait()
        {
            InitializeComponent();
            // With the transparent BackColor and the extended style set in CreateParams, this lets
            // the form behind show around the message panel.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque |
            ControlStyles.SupportsTransparentBackColor |
            ControlStyles.AllPaintingInWmPaint, true);
            this.BackColor = Color.Transparent;
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.picLoad = new System.Windows.Forms.PictureBox();
            this.btClose = new System.Windows.Forms.Button();
            this.txMsg = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoad)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.picLoad);
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Controls.Add(this.txMsg);
            this.panel1.Location = new System.Drawing.Point(95, 123);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(400, 70);
            this.panel1.TabIndex = 0;
            // 
            // picLoad
            // 
            this.picLoad.Image = global::Normetro.Frame.WinUI.Properties.Resources.loading;
            this.picLoad.Location = new System.Drawing.Point(24, 13);
            this.picLoad.Name = "picLoad";
            this.picLoad.Size = new System.Drawing.Size(32, 32);
            this.picLoad.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picLoad.TabIndex = 1;
            this.picLoad.TabStop = false;
            // 
            // btClose
            // 
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btClose.Location = new System.Drawing.Point(328, 43);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(70, 25);
            this.btClose.TabIndex = 2;
            this.btClose.Text = "关闭　";
            this.btClose.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Visible = false;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            this.txMsg.Click += new System.EventHandler(this.Cancel_Click);
            this.picLoad.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // txMsg
            // 
            this.txMsg.BackColor = System.Drawing.SystemColors.Window;
            this.txMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txMsg.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txMsg.ForeColor = System.Drawing.Color.Red;
            this.txMsg.Location = new System.Drawing.Point(0, 0);
            this.txMsg.Multiline = true;
            this.txMsg.Name = "txMsg";
            this.txMsg.ReadOnly = true;
            this.txMsg.Size = new System.Drawing.Size(400, 70);
            this.txMsg.TabIndex = 0;
            this.txMsg.Text = "系统正在查询，请稍候！";
            this.txMsg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // UserWait
            // 
            this.Controls.Add(this.panel1);
            this.Name = "UserWait";
            this.Padding = new System.Windows.Forms.Padding(25);
            this.Size = new System.Drawing.Size(600, 400);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoad)).EndInit();
            this.ResumeLayout(false);

        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Once the close button shows, Return or Escape dismisses the panel; while work runs,
            // Escape only sets IsCancel, and the key still reaches the base handler.
            if (this.Visible && this.btClose.Visible)
                if (keyData == Keys.Return || keyData == Keys.Escape)
                    btClose_Click(null, null);
            if (this.Visible && !this.btClose.Visible && keyData == Keys.Escape)
                IsCancel = true;
            return base.ProcessDialogKey(keyData);
        }

        public event CloseHandler closed
        {
            // Combines the handler with the current list and retries the compare-exchange until no
            // other thread changed pn in between; RunAync later replaces pn with its CloseMethod
            // argument, dropping handlers added here before it.
            add
            {
                CloseHandler comparand;
                CloseHandler original;

                original = pn;
                do
                {
                    comparand = original;
                    CloseHandler value2 = (CloseHandler)Delegate.Combine(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<CloseHandler>(ref pn, value2, comparand);
                } while (original != comparand);
            }
            remove
            {
                CloseHandler comparand;
                CloseHandler original;
                original = pn;
                do
                {
                    comparand = original;
                    CloseHandler value2 = (CloseHandler)Delegate.Remove(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<CloseHandler>(ref pn, value2, comparand);
                } while (original != comparand);
            }
        }

        public void RunAync(AsyncRunHandler WorkMethod)
        {
            RunAync(WorkMethod, null);
        }
        public void RunAync(AsyncRunHandler WorkMethod, CompletedHandler CompletedMethod)
        {
            RunAync(WorkMethod, CompletedMethod, null);
        }
        public void RunAync(AsyncRunHandler WorkMethod, CompletedHandler CompletedMethod, CloseHandler CloseMethod)
        {
            // A call made while a run is in progress, such as from inside the work method, runs
            // the work synchronously on the caller's thread and invokes the completion, with no
            // new thread or state reset.
            if (this.Visible && t != null && t.IsAlive)
            {
                if (WorkMethod != null) WorkMethod();
                if (CompletedMethod != null) Invoke(CompletedMethod);
                return;
            }
            // The control must sit on a form, since FindForm's result is used directly.
            _active = FindForm().ActiveControl;
            ChangeMsg(null);
            IsCancel = false; Position = 0; _rst = "操作完成！";
            work = WorkMethod;
            completed = CompletedMethod;

            pn = CloseMethod;
            if (t != null && t.IsAlive) t.Abort();
            this.Visible = true;
            BringToFront();
            btClose.Visible = false;
            picLoad.Focus();
            t = new System.Threading.Thread(Run);
            t.IsBackground = true;
            // Clipboard access needs a single-threaded apartment, and the state must be set before
            // Start.
            if (STA) t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
        private void Run()
        {
            try
            {
                if (work != null) work();
                // Invoke blocks the worker until the completion has run on the UI thread, so the
                // panel hides only afterwards; an exception thrown there is caught below as well.
                if (completed != null) Invoke(completed);
                ShowMessage("true");
            }
            catch (Exception k)
            {
                ShowMessage(k);
            }
        }

        public void ShowMessage(object Msg)
        {
            // "true" is the success signal rather than a message, so it is kept out of _rst;
            // without a window handle nothing is shown.
            if (Msg is string && (string)Msg != "true") _rst = (string)Msg;
            if (IsHandleCreated)
            {
                ChangeTextHandler NewText = new ChangeTextHandler(ChangeMsg);
                this.Invoke(NewText, Msg);
            }
        }

        public void ShowMessage(object Msg, double delay)
        {
            if (Msg is string) _rst = (string)Msg;
            if (IsHandleCreated)
            {
                ChangeTextHandler NewText = new ChangeTextHandler(ChangeMsg);
                this.Invoke(NewText, Msg);
                // delay is in seconds and is scaled for Func.Sleep, e.g. 1.5 becomes 1500, pausing
                // the calling thread after the text shows; unlike the other overload, even "true"
                // is stored in _rst.
                if (delay > 0) Func.Sleep(Func.ConvertInt(delay * 1000));
            }
        }

        private void ChangeMsg(object msg)
        {
            // Error mode: smaller left-aligned text, no loading icon, and a focused close button
            // so Return or Escape dismisses it.
            if (msg is Exception)
            {
                HasErr = true;
                Exception k = (Exception)msg;
                string s = Func.GetErrMsg(k).Replace("\n", "\r\n");
                if (s.Length > 0)
                {
                    txMsg.Text = Func.GetUnique(s);
                }
                else txMsg.Text = "空";
                txMsg.Font = new Font("宋体", 10f);
                txMsg.TextAlign = HorizontalAlignment.Left;
                picLoad.Visible = false;
                btClose.Visible = true;
                btClose.Focus();

                Application.DoEvents();
            }
            else
            {
                if (msg == null)
                {
                    msg = "系统正在查询，请稍候！";
                }

                if (msg.ToString() == "true")
                {
                    HasErr = false;
                    this.Visible = false;
                    if (_active != null && _active.CanFocus)
                        _active.Focus();
                }
                else
                {
                    // Any other text, including SetAlarm progress, is shown in waiting mode with
                    // the loading icon and still sets HasErr.
                    HasErr = true;
                    string m = msg.ToString().Replace("\n", "\r\n");
                    // Users whose Func.UI.UserId is 1 see the text as given; others see it passed
                    // through Func.GetErrMsg.
                    txMsg.Text = Func.UI.UserId == 1 ? m : Func.GetErrMsg(m);
                    txMsg.Font = new Font("宋体", 15f);
                    txMsg.TextAlign = HorizontalAlignment.Center;
                    btClose.Visible = false;
                    picLoad.Visible = true;
                    btClose.Focus();
                    Application.DoEvents();
                }
            }
        }

        public string Msg
        {
            get { return txMsg.Text; }
        }

        /// <summary>
        /// 运行中点击消息或等待图标请求取消
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            // Clicks count as a cancel request only while work runs; once the close button is
            // visible they do nothing.
            if (!btClose.Visible) IsCancel = true;
        }

        /// <summary>
        /// 显示进度 position / all（可在后台线程调用），Esc 取消
        /// </summary>
        public void SetAlarm(long position, long all)
        {
            Position = position;
            if (IsHandleCreated)
                Invoke(new ChangeTextHandler(ChangeMsg), string.Format("正在处理 {0} / {1}，按 Esc 键或点击此处取消", position, all));
        }

        /// <summary>
        /// 是否确认（可在后台线程调用）
        /// </summary>
        public static bool yesnoMsg(Builder b, string msg)
        {
            Control ui = b._UI;
            // From another thread the question is marshalled to b._UI's thread and the boxed bool
            // result unwrapped.
            if (ui.InvokeRequired)
                return (bool)ui.Invoke(new InvokeHandler(m => b.ShowQuestion((string)m)), msg);
            return b.ShowQuestion(msg);
        }

        /// <summary>
        /// 工具栏上名为 name 的输入框，没有时新建一个（提示为 tip）加到工具栏末尾
        /// </summary>
        public static ToolStripTextBox FindToolStripItem(ToolStrip strip, string name, string tip)
        {
            // Nested items are searched too; if the first match is not a text box, a new one with
            // the same name is still added.
            ToolStripItem[] items = strip.Items.Find(name, true);
            if (items.Length > 0 && items[0] is ToolStripTextBox)
                return (ToolStripTextBox)items[0];
            ToolStripTextBox tx = new ToolStripTextBox();
            tx.Name = name;
            tx.ToolTipText = tip;
            tx.Size = new Size(160, 27);
            strip.Items.Add(tx);
            return tx;
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Visible = false;

            if (_active != null && _active.CanFocus)
                _active.Focus();

            if (pn != null)
            {
                Invoke(pn, txMsg.Text);
                pn = null;//最多一次
            }
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams ret = base.CreateParams;
                ret.ExStyle |= 0x20;//WS_EX_TRANSPARENT
                return ret;
            }
        }
        /// <summary>
        /// Pins the panel 8 pixels from the right edge, e.g. width 600 gives Left = 600 - 400 - 8 =
        /// 192, and places it lower on a DataEdit form.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        { 
            if (ParentForm is DataEdit)
            { 
                panel1.Top = 55;
                panel1.Left = Width - panel1.Width - 8;
            }
            else
            { 
                panel1.Top = 13;
            panel1.Left = Width - panel1.Width - 8;}
        }
    }
    public static class ToolStripInput
    {
        /// <summary>
        /// 输入框获得焦点并提示 prompt：回车调用 ok，Esc 调用 cancel（再次调用时替换之前的处理）
        /// </summary>
        public static void ShowInputBox(this ToolStripTextBox tx, string prompt, EventHandler ok, EventHandler cancel)
        {
            // The handler is kept in Tag so the next call can detach it; any earlier Tag value is
            // overwritten.
            KeyEventHandler old = tx.Tag as KeyEventHandler;
            if (old != null) tx.KeyDown -= old;
            KeyEventHandler h = delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Keeps Enter or Escape from also reaching the text box as a key press.
                    e.SuppressKeyPress = true;
                    if (ok != null) ok(tx, e);
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    if (cancel != null) cancel(tx, e);
                }
            };
            tx.Tag = h;
            tx.KeyDown += h;
            tx.ToolTipText = prompt;
            tx.Visible = true;
            tx.Focus();
        }
    }
}
