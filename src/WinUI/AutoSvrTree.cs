/*
 * Shows the configured AUTOSVR entries as a tree of servers with company IDs beneath them, and
 * lets the user add or delete entries. Each entry is a server text immediately followed by a
 * 6-character company ID, and entries are stored comma-joined in the AUTOSVR app setting. Add and
 * delete both rewrite that setting from SVRS and then rebuild the tree via btRef_Click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public partial class AutoSvrTree : FormBase
    {
        /// <summary>
        /// Sorted in-memory copy of the AUTOSVR entries; btRef_Click rebuilds it from the setting.
        /// </summary>
        public List<string> SVRS = new List<string>();
        public AutoSvrTree()
        {
            InitializeComponent();
        }
        public override void OnLoad()
        {
            btRef_Click(null, null);
        }

        /// <summary>
        /// Closing is cancelled unless the user confirms.
        /// </summary>
        private void AutoSvrTree_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!ShowQuestion("确定要关闭")) e.Cancel = true;
        }

        private void btRef_Click(object sender, EventArgs e)
        {
            SVRS.Clear();
            tv.Nodes.Clear();
            string svrs = FormBase.GetAppSet("AUTOSVR");
            if (!Func.IsNull(svrs))
            {
                // The split entry "srvA000123" yields server "srvA" and company "000123". A new
                // server node starts only when this text differs from the previous entry's, so the
                // loop relies on the sort to keep a server's entries together. The blank starting
                // node only serves for that first comparison.
                SVRS.AddRange(svrs.Split(','));
                SVRS.Sort();
                TreeNode svr = new TreeNode("");
                foreach (string s in SVRS)
                {
                    string ip = s.Substring(0, s.Length - 6);
                    string cid = s.Substring(s.Length - 6);
                    if (svr.Text != ip)
                    {
                        svr = new TreeNode(ip);
                        tv.Nodes.Add(svr);
                    }
                    TreeNode cmp = new TreeNode(cid);
                    svr.Nodes.Add(cmp);
                }
            }
            tv.ExpandAll();
            AutoSvr.Instance.ShowItem();
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            // A selected server node or company node supplies the server; only when nothing usable
            // is selected is the user asked for one.
            string svr = "";
            TreeNode sel = tv.SelectedNode;
            if (sel != null)
            {
                if (sel.Level == 0) svr = sel.Text;
                else if (sel.Level == 1) svr = sel.Parent.Text;
            }

            InputBox inp = new InputBox();
            if (svr == "")
            {
                inp.Label = "请输入服务器地址";
                if (inp.Open()) svr = inp.Value;
            }

            if (svr != "")
            {
                inp = new InputBox();
                inp.Label = "请输入公司ID";
                if (inp.Open())
                {
                    // Exactly 6 characters are required because btRef_Click splits the company ID
                    // off as the last 6 characters.
                    if (inp.Value.Length != 6) ShowWarning("请输入6位公司ID");
                    else
                    {
                        svr += inp.Value;
                        if (SVRS.Contains(svr)) ShowWarning("公司账套已存在");
                        else
                        {
                            SVRS.Add(svr);
                            SVRS.Sort();
                            FormBase.SetAppSet("AUTOSVR", String.Join(",", SVRS.ToArray()));
                            btRef_Click(null, null);
                        }
                    }
                }
            }
        }

        private void btDel_Click(object sender, EventArgs e)
        {
            TreeNode sel = tv.SelectedNode;
            // Only company nodes (level 1) can be deleted; the stored entry is rebuilt as parent
            // text plus node text.
            if (sel != null && sel.Level == 1)
            {
                if (ShowQuestion("是否删除账套 " + sel.Text))
                {
                    string add = sel.Parent.Text + sel.Text;
                    SVRS.Remove(add);
                    SVRS.Sort();
                    FormBase.SetAppSet("AUTOSVR", String.Join(",", SVRS.ToArray()));
                    btRef_Click(null, null);
                }
            }
        }
        
    }
}
