/*
 * Collects many barcodes at once from typing, scanning, pasting or a text file, and merges them
 * into the current document's detail rows in one database call. Every edit of the text box reruns
 * ReadSkus through ShowCount, so the footer always shows the merged totals. btOK_Click reads them
 * once more, turns them into XML and runs the formatted script in the background. OnLoad must find
 * a builder and a document id first, or the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 批量扫描：一次录入(扫描、粘贴或从文本文件导入)多个条码，每行"条码"或"条码,数量"，
    /// 确定后按 TSQL.BATCHSCAN 合并到单据明细（B 为明细表的构造器，Query 为单据ID，未设时取 B._PB）。
    /// 唯一码表(T.IsMS)同时记录唯一码(TSQL.BATCHSCANMS)。
    /// </summary>
    public class BatchScan : FormBase
    {
        private TextBox txSkus;
        private Label lbInfo;
        private Button btFile, btOK, btCancel;
        /// <summary>
        /// Hidden until the merge runs; it is added to Controls before txSkus, so it sits in front
        /// of the text box when shown.
        /// </summary>
        private UserWait userWait1;

        public BatchScan()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            txSkus = new TextBox();
            lbInfo = new Label();
            btFile = new Button();
            btOK = new Button();
            btCancel = new Button();
            userWait1 = new UserWait();
            Panel plBtm = new Panel();
            SuspendLayout();
            txSkus.Dock = DockStyle.Fill;
            txSkus.Multiline = true;
            txSkus.ScrollBars = ScrollBars.Vertical;
            txSkus.Font = new Font("宋体", 12F);
            txSkus.Name = "txSkus";
            txSkus.TextChanged += delegate { ShowCount(); };
            plBtm.Dock = DockStyle.Bottom;
            plBtm.Height = 40;
            lbInfo.Location = new Point(6, 12);
            lbInfo.Size = new Size(200, 20);
            lbInfo.Name = "lbInfo";
            btFile.Text = "导入文件";
            btFile.Location = new Point(214, 6);
            btFile.Size = new Size(80, 28);
            btFile.Click += btFile_Click;
            btOK.Text = "确定";
            btOK.Location = new Point(300, 6);
            btOK.Size = new Size(80, 28);
            btOK.Click += btOK_Click;
            btCancel.Text = "取消";
            btCancel.Location = new Point(386, 6);
            btCancel.Size = new Size(80, 28);
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Click += delegate { Close(); };
            plBtm.Controls.AddRange(new Control[] { lbInfo, btFile, btOK, btCancel });
            userWait1.Name = "userWait1";
            userWait1.Visible = false;
            userWait1.Dock = DockStyle.Fill;
            Controls.Add(userWait1);
            Controls.Add(txSkus);
            Controls.Add(plBtm);
            BackColor = SystemColors.Window;
            ClientSize = new Size(472, 420);
            Font = new Font("宋体", 10F);
            Name = "BatchScan";
            Text = "批量扫描（每行：条码 或 条码,数量）";
            CancelButton = btCancel;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            // The document id falls back to the parent builder's item id; if it is still 0 after
            // that, the form warns and closes before anything can be sent.
            if (Query == 0 && B != null && B._PB != null) Query = B._PB._ItemId;
            if (B == null || Query == 0)
            {
                ShowWarning("请先保存单据！");
                Close();
                return;
            }
            ShowCount();
        }

        /// <summary>条码→数量，相同条码合并</summary>
        private Dictionary<string, decimal> ReadSkus()
        {
            Dictionary<string, decimal> skus = new Dictionary<string, decimal>();
            foreach (string line in txSkus.Lines)
            {
                // Splits on comma, full-width comma, tab or space and drops empty pieces, so blank
                // lines are skipped and any fields after the second are ignored.
                string[] ss = line.Trim().Split(new char[] { ',', '，', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length == 0) continue;
                string sku = ss[0].ToUpper();
                decimal qty = ss.Length > 1 ? Func.ConvertMoney(ss[1], 1) : 1;
                decimal old;
                skus.TryGetValue(sku, out old);
                // Codes are upper-cased before merging: the lines "ab12,3", "AB12" and "cd9 2"
                // give AB12=4 and CD9=2, which ShowCount reports as 2 codes and 6 pieces.
                skus[sku] = old + qty;
            }
            return skus;
        }

        private void ShowCount()
        {
            Dictionary<string, decimal> skus = ReadSkus();
            decimal sum = 0;
            foreach (decimal q in skus.Values) sum += q;
            lbInfo.Text = string.Format("{0} 个条码，共 {1} 件", skus.Count, sum.ToString("0.###"));
        }

        private void btFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "文本文件|*.txt;*.csv|所有文件|*.*";
                // A line break is added only when text is already present, so the first imported
                // line never joins the last typed one.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txSkus.AppendText((txSkus.Text.Length > 0 ? "\r\n" : "") + File.ReadAllText(dlg.FileName, Encoding.Default));
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            Dictionary<string, decimal> skus = ReadSkus();
            if (skus.Count == 0)
            {
                ShowWarning("请输入条码！");
                return;
            }
            StringBuilder sb = new StringBuilder();
            // Each code is XML-escaped so that characters such as & or < cannot break the <T>
            // document.
            foreach (KeyValuePair<string, decimal> kv in skus)
                sb.AppendFormat("<R><S>{0}</S><Q>{1}</Q></R>", System.Security.SecurityElement.Escape(kv.Key), kv.Value);
            string xml = "<T>" + sb + "</T>";
            Table t = B.T;
            int masterId = Query;
            string parentSaved = B._PB == null ? "" : B._PB.ExecSaved();
            string ms = t.IsMS() ? string.Format(TSQL.BATCHSCANMS, t.RealTable, CID, masterId) : "";
            // The "--MS" marker in the script becomes the unique-code statement for IsMS tables
            // and is removed otherwise.
            string exec = string.Format(TSQL.BATCHSCAN, t.RealTable, CID, masterId, t.ExecSaved(1), t.ExecSaved(0), parentSaved,
                t.ColSkuId, t.ColQty, "", UserId).Replace("--MS", ms);
            string vars = "v_xml xmltype;v_id number(10);v_skuid number(10);v_isms number(1);v_cnt number(10);";
            userWait1.RunAync(delegate
            {
                B.SelId = DB.ExecuteScalarSql(string.Format(TSQL.ORCL, vars, exec), xml);
            }, delegate
            {
                Func.Ding(true);
                DialogResult = DialogResult.OK;
                Close();
            });
        }
    }
}
