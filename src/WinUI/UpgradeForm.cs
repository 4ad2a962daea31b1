/*
 * Shows the local version against the server's newest one and launches the separate upgrade
 * program. OnLoad reads the appSettings Version and asks GetNewVer for the company's latest
 * number, keeping it in remote. The Upgrade button looks for Upgrade.exe beside the binaries, asks
 * for confirmation, starts it with remote as its argument and exits the application.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 升级提示：显示本机版本（appSettings Version）和服务器最新版本（GetNewVer），
    /// “升级”启动程序目录下的升级程序 Upgrade.exe 并退出本程序（下载由升级程序完成）。
    /// IsAuto：发现新版本后自动打开。
    /// </summary>
    public class UpgradeForm : FormBase
    {
        public bool IsAuto;
        private Label lbInfo;
        private Button btUpgrade;
        private Button btClose;
        private PictureBox picLogo;
        /// <summary>
        /// The server version read in OnLoad. It stays 0 when the request fails.
        /// </summary>
        private int remote;

        public UpgradeForm()
        {
            lbInfo = new Label();
            btUpgrade = new Button();
            btClose = new Button();
            picLogo = new PictureBox();
            SuspendLayout();
            picLogo.Image = Properties.Resources.upgrade32;
            picLogo.Location = new Point(24, 24);
            picLogo.Size = new Size(48, 48);
            picLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            lbInfo.Location = new Point(90, 24);
            lbInfo.Size = new Size(330, 90);
            lbInfo.Font = new Font("宋体", 11F);
            btUpgrade.Text = "升级";
            btUpgrade.Location = new Point(240, 130);
            btUpgrade.Size = new Size(85, 30);
            btUpgrade.Click += new EventHandler(btUpgrade_Click);
            btClose.Text = "关闭";
            btClose.Location = new Point(335, 130);
            btClose.Size = new Size(85, 30);
            btClose.Click += delegate { Close(); };
            BackColor = SystemColors.Window;
            ClientSize = new Size(440, 180);
            Controls.Add(picLogo);
            Controls.Add(lbInfo);
            Controls.Add(btUpgrade);
            Controls.Add(btClose);
            Font = new Font("宋体", 10F);
            Name = "UpgradeForm";
            Text = "系统升级";
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            // A missing or non-numeric Version setting is treated as 2000.
            int local = Func.ConvertInt(GetAppSet("Version"), 2000);
            // Any failure shows the error text and disables Upgrade, so no version comparison is
            // made.
            try { remote = Func.ConvertInt(DB.PostHttp("GetNewVer", User.Company).scale); }
            catch (Exception ex) { lbInfo.Text = Func.GetErrMsg(ex); btUpgrade.Enabled = false; return; }
            // Upgrade stays enabled only when the server number is strictly greater than the local
            // one.
            if (remote > local)
                lbInfo.Text = string.Format("当前版本：{0}\r\n最新版本：{1}\r\n\r\n{2}", local, remote,
                    IsAuto ? "发现新版本，请点“升级”开始升级。" : "有新版本可以升级。");
            else
            {
                lbInfo.Text = string.Format("当前版本：{0}\r\n\r\n已经是最新版本。", local);
                btUpgrade.Enabled = false;
            }
        }

        private void btUpgrade_Click(object sender, EventArgs e)
        {
            string exe = Path.Combine(Func.BinDir, "Upgrade.exe");
            if (!File.Exists(exe))
            {
                ShowWarning("找不到升级程序：{0}", exe);
                return;
            }
            if (!ShowQuestion("升级需要退出本系统，是否继续？")) return;
            ProcessStart(exe, remote.ToString());
            Func.EXIT = true;
            // The application exits right after the start, leaving the upgrade program running on
            // its own.
            Application.Exit();
        }
    }
}
