/*
 * Borderless form, kept out of the taskbar, showing a welcome line in large white text on the skin
 * colour. Whatever the till sends through Invoke replaces it.
 */
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 客显屏（第二显示器）：没有第二屏插件时使用，显示欢迎语和收银台送来的内容。
    /// </summary>
    public class PosBack : FormBase, IPosBack
    {
        private Label lbInfo;

        public PosBack()
        {
            lbInfo = new Label();
            lbInfo.Dock = DockStyle.Fill;
            lbInfo.Font = new Font("宋体", 36F, FontStyle.Bold);
            lbInfo.ForeColor = Const.WHITE;
            lbInfo.TextAlign = ContentAlignment.MiddleCenter;
            lbInfo.Text = "欢迎光临";
            BackColor = Const.SKIN;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Controls.Add(lbInfo);
        }

        /// <summary>显示收银台送来的内容（类型和单号），不返回结果</summary>
        public string Invoke(string id, string type)
        {
            // The type goes on the first line and the id on the second, both passed through
            // StrConv. The empty return fills the interface's string result.
            lbInfo.Text = (type + "\r\n" + id).StrConv();
            return "";
        }
    }
}
