/*
 * A dialog collects RFID tag IDs while the reader keeps scanning. OnLoad takes any starting list
 * from Tag and starts a background loop on userWait1. Each pass calls ScanRfid and then runs
 * ShowSum on the UI thread, and the loop ends once ShowSum returns false. For the TMPRETAIL
 * template, each new tag is checked with RFID_Check first, and rejected tags go to ERR with a
 * message in lbMsg. btOK hands IDS back through Tag with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using Normetro.Frame.Common;
using Newtonsoft.Json;

namespace Normetro.Frame.WinUI
{
    public class RfidBox : FormBase
    {
        private UserWait userWait1;
        private Button btOK;
        private Button btCanel;
        private Label lbSum;
        private TextBox lbMsg;
        private Label lbDoc;
        private Button btOpen;
        /// <summary>
        /// Written by the background loop and read by the UI; the Add in ScanRfid and the copy in
        /// btOpen_Click both lock on this list.
        /// </summary>
        public List<string> IDS = new List<string>();
        /// <summary>
        /// Rejected tags stay here so they are not rechecked on every pass; entry i matches the
        /// i-th message written to lbMsg.
        /// </summary>
        public List<string> ERR = new List<string>();
        int orig = 0;
        public RfidBox()
        {
            InitializeComponent();
        }
        public override void OnLoad()
        {
            base.OnLoad();
            // When Tag holds a list, IDS becomes that same object, so scanned tags are appended to
            // the caller's list; otherwise orig stays 0.
            if (Tag is List<string>)
            {
                IDS = (List<string>)Tag;
                orig = IDS.Count;
            }

            lbDoc.Text = "原有：" + orig;


            userWait1.RunAync((UserWait.AsyncRunHandler)delegate()
            {
                while (true)
                {
                    int rst = ScanRfid();
                    object o = userWait1.Invoke(new UserWait.InvokeHandler(ShowSum), rst);
                    if (Func.ConvertFlg(o) == false) break;
                    Func.Sleep(10);
                }
            }, (UserWait.CompletedHandler)delegate()
            {
            }
            );
        }

        int ScanRfid()
        {
            // The reader result is a JSON array of tag strings; empty entries are skipped below.
            string str = Builder.RFID_Get(Query2);
            List<string> l = JsonConvert.DeserializeObject<List<string>>(str);

            int rst = 0;
            foreach (string j in l)
            {
                if (Func.IsNull(j)) continue;
                if (IDS.Contains(j) == false && ERR.Contains(j) == false)
                {
                    bool add = true;
                    if (B.T.ID == PosMain.TMPRETAIL)
                    {
                        string err = "";
                        // Any non-empty result, or the message of a thrown exception, counts as a
                        // rejection.
                        try { err = B._DB.ExecuteScalar("RFID_Check", B.T.ID, B._ItemId, B._UserId, "<T><data>" + j + "</data></T>"); }
                        catch (Exception ex) { err = Func.GetErrOne(ex); }

                        if (Func.IsNull(err) == false)
                        {
                            ERR.Add(j);
                            add = false;
                            userWait1.Invoke(new UserWait.InvokeHandler(ShowErr), err);
                        }

                    }
                    if (add)
                    {
                        lock (IDS) IDS.Add(j);
                        rst++;
                    }
                }
            }

            // Walking backwards keeps RemoveAt from shifting unvisited indexes. A rejected tag
            // missing from this read is dropped, so it is checked again if it comes back.
            if (B.T.ID == PosMain.TMPRETAIL)
            {
                for (int i = ERR.Count - 1; i >= 0; i--)
                {
                    string j = ERR[i];
                    if (l.Contains(j) == false)
                    {
                        ERR.RemoveAt(i);
                        userWait1.Invoke(new UserWait.InvokeHandler(MoveErr), i);
                    }
                }
            }

            return rst;
        }

        bool MoveErr(object n)
        {
            // Splitting on both '\r' and '\n' leaves an empty item after each line, so
            // "A\r\nB\r\n" gives ["A","","B","",""] and error 1 sits at index 2.
            int i = Func.ConvertInt(n) * 2;
            string[] txt = lbMsg.Text.Split("\r\n".ToCharArray());
            string rst = "";
            for (int j = 0; j < txt.Length; j++) if (j.Equals(i) == false && Func.IsNull(txt[j]) == false) rst += txt[j] + "\r\n";
            lbMsg.Text = rst;
            return false;
        }


        bool ShowErr(object n)
        {
            lbMsg.Text += n + "\r\n";
            return false;
        }

        bool ShowSum(object n)
        {
            // Counters, beep and speech update only when this pass added tags; lbSum shows tags
            // added since opening, not the total.
            if (Func.ConvertInt(n) > 0)
            {
                lbSum.Text = (this.IDS.Count - orig).ToString();
                lbDoc.Text = "原有：" + orig + "，合计：" + IDS.Count;
                Func.Ding(true);
                Func.Speaking(lbSum.Text);
            }
            // Returning Visible is what stops the scan loop once the dialog is hidden or closed.
            return Visible;
        }

        private void btCanel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btOpen_Click(object sender, EventArgs e)
        {
            StringBuilder s = new StringBuilder();
            string[] ids;
            lock (IDS) ids = IDS.ToArray();
            foreach (string j in ids) s.Append(j + "\r\n");
            ShowMsgBox(s.ToString());
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            Tag = IDS;
            DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btOK = new System.Windows.Forms.Button();
            this.btCanel = new System.Windows.Forms.Button();
            this.lbSum = new System.Windows.Forms.Label();
            this.lbMsg = new System.Windows.Forms.TextBox();
            this.lbDoc = new System.Windows.Forms.Label();
            this.btOpen = new System.Windows.Forms.Button();

            this.userWait1 = new UserWait();
            this.SuspendLayout();

            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(10, 0);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(0);
            this.userWait1.Size = new System.Drawing.Size(500, 90);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // btOK
            // 
            this.btOK.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(178, 279);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(150, 60);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "导入单据(&S)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCanel
            // 
            this.btCanel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCanel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCanel.Location = new System.Drawing.Point(373, 279);
            this.btCanel.Name = "btCanel";
            this.btCanel.Size = new System.Drawing.Size(97, 60);
            this.btCanel.TabIndex = 1;
            this.btCanel.Text = "取消(&C)";
            this.btCanel.UseVisualStyleBackColor = true;
            this.btCanel.Click += new System.EventHandler(this.btCanel_Click);
            // 
            // btOpen
            // 
            this.btOpen.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOpen.Location = new System.Drawing.Point(480, 300);
            this.btOpen.Name = "btOpen";
            this.btOpen.Size = new System.Drawing.Size(70, 30);
            this.btOpen.TabIndex = 1;
            this.btOpen.Text = "打开(&O)";
            this.btOpen.UseVisualStyleBackColor = true;
            this.btOpen.Click += new System.EventHandler(this.btOpen_Click);
            // 
            // lbSum
            // 
            this.lbSum.AutoSize = true;
            this.lbSum.Font = new System.Drawing.Font("宋体", 120F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbSum.Location = new System.Drawing.Point(205, 86);
            this.lbSum.Name = "lbSum";
            this.lbSum.Size = new System.Drawing.Size(149, 161);
            this.lbSum.TabIndex = 1;
            this.lbSum.Text = "0";
            // 
            // lbDoc
            // 
            this.lbDoc.AutoSize = true;
            this.lbDoc.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbDoc.Location = new System.Drawing.Point(10, 310);
            this.lbDoc.Name = "lbDoc";
            // 
            // lbMsg
            // 
            this.lbMsg.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMsg.ForeColor = System.Drawing.Color.Red;
            this.lbMsg.Location = new System.Drawing.Point(64, 342);
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.Size = new System.Drawing.Size(463, 99);
            this.lbMsg.TabIndex = 2;

            this.lbMsg.BorderStyle = BorderStyle.FixedSingle;
            this.lbMsg.ReadOnly = true;
            this.lbMsg.Multiline = true;
            this.lbMsg.ScrollBars = ScrollBars.Vertical;
            this.lbMsg.BackColor = this.BackColor;

            // 
            // RfidBox
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCanel;
            this.ClientSize = new System.Drawing.Size(584, 441);

            this.Controls.Add(this.lbMsg);
            this.Controls.Add(this.lbSum);
            this.Controls.Add(this.btCanel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.lbDoc);
            this.Controls.Add(this.btOpen);
            this.Controls.Add(this.userWait1);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RfidBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rfid扫码";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
