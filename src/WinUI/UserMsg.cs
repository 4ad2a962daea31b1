/*
 * Pops up one new-message row at the bottom right of the primary screen and closes itself after 30
 * seconds. OnLoad takes the title, body and sender from the first matching column names in ROW,
 * and builds the body from all field values when no body column exists. View closes the popup and,
 * when the main window exists, opens module 536 in it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 新消息提示（GetSysMsg2 的一行），在屏幕右下角弹出；“查看”打开消息模块（536）。
    /// </summary>
    public class UserMsg : FormBase
    {
        /// <summary>
        /// Must be set before the form loads. A null row keeps the default title and leaves the
        /// body empty.
        /// </summary>
        public DataRow ROW;
        private Label lbTitle;
        private TextBox txContent;
        private Button btView;
        private Button btClose;
        private Timer timer;

        public UserMsg()
        {
            lbTitle = new Label();
            txContent = new TextBox();
            btView = new Button();
            btClose = new Button();
            timer = new Timer();
            SuspendLayout();
            lbTitle.Dock = DockStyle.Top;
            lbTitle.Height = 28;
            lbTitle.BackColor = Const.SKIN;
            lbTitle.ForeColor = Color.White;
            lbTitle.Font = new Font("宋体", 10.5F, FontStyle.Bold);
            lbTitle.TextAlign = ContentAlignment.MiddleLeft;
            lbTitle.Padding = new Padding(8, 0, 0, 0);
            txContent.Multiline = true;
            txContent.ReadOnly = true;
            txContent.BorderStyle = BorderStyle.None;
            txContent.BackColor = Color.White;
            txContent.Font = new Font("宋体", 10.5F);
            txContent.ScrollBars = ScrollBars.Vertical;
            txContent.Location = new Point(10, 36);
            txContent.Size = new Size(300, 110);
            btView.Text = "查看";
            btView.Location = new Point(150, 152);
            btView.Size = new Size(75, 26);
            btView.Click += delegate { Close(); if (FormMain.Instance != null) FormMain.Instance.OpenMdi(536); };
            btClose.Text = "关闭";
            btClose.Location = new Point(235, 152);
            btClose.Size = new Size(75, 26);
            btClose.Click += delegate { Close(); };
            timer.Interval = 30000;
            // The interval is in milliseconds, so 30000 is 30 seconds. Disabling the timer first
            // keeps Tick from firing again.
            timer.Tick += delegate { timer.Enabled = false; Close(); };
            BackColor = Color.White;
            ClientSize = new Size(320, 186);
            Controls.Add(txContent);
            Controls.Add(btView);
            Controls.Add(btClose);
            Controls.Add(lbTitle);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Name = "UserMsg";
            Text = "消息";
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // Keeps a 4-pixel margin inside the bottom-right corner of the working area.
            Location = new Point(wa.Right - Width - 4, wa.Bottom - Height - 4);
            lbTitle.Text = "新消息";
            if (ROW != null)
            {
                string title = Col("TITLE", "SUBJECT", "MSGTITLE");
                string body = Col("CONTENT", "MSG", "MEMO", "MSGCONTENT");
                if (body == "")
                    foreach (object o in ROW.ItemArray) body += Func.ConvertStr(o) + "\r\n";
                if (title != "") lbTitle.Text = title;
                string sender = Col("SENDER", "CREATER");
                // When a sender is present, it goes on its own line after a blank line and a dash.
                txContent.Text = body + (sender == "" ? "" : "\r\n—— " + sender);
            }
            timer.Enabled = true;
        }

        private string Col(params string[] names)
        {
            foreach (string n in names)
                if (ROW.Table.Columns.Contains(n)) return Func.ConvertStr(ROW[n]);
            return "";
        }
    }
}
