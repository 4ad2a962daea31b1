/*
 * Shows a password-change form for the signed-in operator, for another SysUser row, or for a
 * DEFVIP or DEFCARD record, chosen by Query (a record id, zero meaning the current user) and
 * Query2 (the table tag). OnLoad fills the user field and keeps the stored password in
 * _sourcePswd. Enter moves focus through the fields and saves from the last one, as the OK button
 * does. OnSave checks the confirmation and the old password against _sourcePswd, then writes the
 * encrypted new password through userWait1 and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class ChangePswd : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private GroupBox groupBox1;
        private ComboBox cbType;
        private TextBox txConfirm;
        private TextBox txChange;
        private TextBox txPass;
        private TextBox txUser;
        private Label lbPass;
        private Label lbConfirm;
        private Label lbChange;
        private Label lbUser;
        private ToolStrip toolAct;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private GroupBox gbMain;
        /// <summary>
        /// Password as read at load time, in stored form; OnSave compares the typed old password
        /// with it, and the double-click handler decrypts it.
        /// </summary>
        private string _sourcePswd;

        public ChangePswd()
        {
            InitializeComponent();
        }
       
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.txConfirm = new System.Windows.Forms.TextBox();
            this.txChange = new System.Windows.Forms.TextBox();
            this.txPass = new System.Windows.Forms.TextBox();
            this.txUser = new System.Windows.Forms.TextBox();
            this.lbPass = new System.Windows.Forms.Label();
            this.lbConfirm = new System.Windows.Forms.Label();
            this.lbChange = new System.Windows.Forms.Label();
            this.lbUser = new System.Windows.Forms.Label();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.gbMain.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.groupBox1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "修改密码";
            this.gbMain.SizeChanged += new System.EventHandler(this.gbMain_SizeChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.toolAct);
            this.groupBox1.Controls.Add(this.cbType);
            this.groupBox1.Controls.Add(this.txConfirm);
            this.groupBox1.Controls.Add(this.txChange);
            this.groupBox1.Controls.Add(this.txPass);
            this.groupBox1.Controls.Add(this.txUser);
            this.groupBox1.Controls.Add(this.lbPass);
            this.groupBox1.Controls.Add(this.lbConfirm);
            this.groupBox1.Controls.Add(this.lbChange);
            this.groupBox1.Controls.Add(this.lbUser);
            this.groupBox1.Location = new System.Drawing.Point(78, 86);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.groupBox1.Size = new System.Drawing.Size(413, 217);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "修改密码";
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(48, 51);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(63, 21);
            this.cbType.TabIndex = 15;
            this.cbType.Visible = false;
            // 
            // txConfirm
            // 
            this.txConfirm.Location = new System.Drawing.Point(117, 146);
            this.txConfirm.Name = "txConfirm";
            this.txConfirm.PasswordChar = '*';
            this.txConfirm.Size = new System.Drawing.Size(247, 23);
            this.txConfirm.TabIndex = 14;
            // 
            // txChange
            // 
            this.txChange.Location = new System.Drawing.Point(117, 119);
            this.txChange.Name = "txChange";
            this.txChange.PasswordChar = '*';
            this.txChange.Size = new System.Drawing.Size(247, 23);
            this.txChange.TabIndex = 13;
            // 
            // txPass
            // 
            this.txPass.Location = new System.Drawing.Point(117, 78);
            this.txPass.Name = "txPass";
            this.txPass.PasswordChar = '*';
            this.txPass.Size = new System.Drawing.Size(247, 23);
            this.txPass.TabIndex = 12;
            // 
            // txUser
            // 
            this.txUser.Location = new System.Drawing.Point(117, 51);
            this.txUser.Name = "txUser";
            this.txUser.ReadOnly = true;
            this.txUser.Size = new System.Drawing.Size(247, 23);
            this.txUser.TabIndex = 11;
            // 
            // lbPass
            // 
            this.lbPass.AutoSize = true;
            this.lbPass.Location = new System.Drawing.Point(59, 81);
            this.lbPass.Name = "lbPass";
            this.lbPass.Size = new System.Drawing.Size(49, 14);
            this.lbPass.TabIndex = 7;
            this.lbPass.Text = "lbPass";
            // 
            // lbConfirm
            // 
            this.lbConfirm.AutoSize = true;
            this.lbConfirm.Location = new System.Drawing.Point(59, 149);
            this.lbConfirm.Name = "lbConfirm";
            this.lbConfirm.Size = new System.Drawing.Size(70, 14);
            this.lbConfirm.TabIndex = 6;
            this.lbConfirm.Text = "lbConfirm";
            // 
            // lbChange
            // 
            this.lbChange.AutoSize = true;
            this.lbChange.Location = new System.Drawing.Point(59, 122);
            this.lbChange.Name = "lbChange";
            this.lbChange.Size = new System.Drawing.Size(63, 14);
            this.lbChange.TabIndex = 8;
            this.lbChange.Text = "lbChange";
            // 
            // lbUser
            // 
            this.lbUser.AutoSize = true;
            this.lbUser.Location = new System.Drawing.Point(59, 54);
            this.lbUser.Name = "lbUser";
            this.lbUser.Size = new System.Drawing.Size(49, 14);
            this.lbUser.TabIndex = 9;
            this.lbUser.Text = "lbUser";
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(567, 337);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(580, 361);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // toolAct
            // 
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Dock = System.Windows.Forms.DockStyle.None;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btOK,
            this.toolStripSeparator5,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(117, 172);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(154, 30);
            this.toolAct.TabIndex = 16;
            this.toolAct.Text = "tools";
            // 
            // btOK
            // 
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(55, 27);
            this.btOK.Text = "确定";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // ChangePswd
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "ChangePswd";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }

        public override void OnLoad()
        {
            lbUser.Text = "用户";
            lbPass.Text = "原始密码";
            lbChange.Text = "修改密码";
            lbConfirm.Text = "确认密码";

            // 指定代理处理密码双击，自动解密功能
            if (!Func.Release())
                lbPass.MouseDoubleClick += new MouseEventHandler(lbPass_MouseDoubleClick);


            // Query is the target record id; zero means the signed-in user is changing their own
            // password.
            int id = Query;
            if (id != 0)
            {
                // For member or card records the row comes from defpswdview, which supplies the
                // label text, name and stored password.
                if (Query2 != null && "DEFVIP,DEFCARD".Contains(Query2))
                {
                    DataRow dr = DB.ExecuteDataRowStr("select * from defpswdview where id=:p1 and tname=:p2", id, Query2);
                    lbUser.Text = dr["DispName"].ToString();
                    txUser.Text = dr["Name"].ToString();
                    _sourcePswd = Func.ConvertStr(dr["Pswd"]);

                    // 根据参数决定是否允许输入旧密码
                    if (!FM.GetSysVar(1015).Contains(Query2))
                    {
                        txPass.Text = Func.Decrypt(_sourcePswd);
                        txPass.ReadOnly = true;
                        txChange.Focus();
                    }
                    else
                        txPass.Focus();
                }
                else
                {
                    DataRow dr = DB.ExecuteDataRowStr("select * from sysuser where id=:p1", id);
                    // With no matching row the fields stay blank and _sourcePswd stays null.
                    if (dr != null)
                    {
                        txUser.Text = dr["UserCode"] + " - " + dr["UserName"];
                        _sourcePswd = Func.ConvertStr(dr["LoginPswd"]);
                        txPass.Text = Func.Decrypt(_sourcePswd);
                        txPass.ReadOnly = true;
                        txChange.Focus();
                    }
                }
            }
            else
            {
                // Writing the user's own id back into Query makes OnSave update that user's
                // SysUser row.
                Query = User.ID;
                txUser.Text = User.FullName;
                _sourcePswd = User.LoginPswd;
                txPass.Focus();
            }

            this.Text = "修改密码";
            this.Icon = GetIcon(MenuType.ChangePswd);
            this.KeyPreview = true;
            // KeyPreview lets the form see Enter before the focused text box does, which drives
            // ChangePswd_KeyDown.
            this.KeyDown += new KeyEventHandler(ChangePswd_KeyDown);
        }
        private void lbPass_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowWarning(Func.Decrypt(_sourcePswd));
        }
        private void ChangePswd_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter steps through user, old, new and confirm in that order, and on the confirm
            // field it saves.
            if (e.KeyCode == Keys.Enter)
            {
                if (txUser.Focused)
                {
                    txPass.Focus();
                    txPass.SelectAll();
                }
                else if (txPass.Focused)
                {
                    txChange.Focus();
                    txChange.SelectAll();
                }
                else if (txChange.Focused)
                {
                    txConfirm.Focus();
                    txConfirm.SelectAll();
                }
                else if (txConfirm.Focused)
                    OnSave();
            }
        }
        private bool OnSave()
        {
            string sPar;    // 原始密码
            string sPass;   // 修改密码
            string sConfirm;// 确认密码
            sPar = txPass.Text;
            sPass = txChange.Text;
            sConfirm = txConfirm.Text;
            // Two empty fields are equal, so they also pass this check.
            if (sPass != sConfirm)
                return ShowWarning("登录密码和确认密码不一致，请输入两遍相同密码");

            // The new password is encrypted once and the same value goes to whichever table is
            // updated; the old password then passes if it equals _sourcePswd as typed or once
            // encrypted.
            string changePswd = Func.Encrypt(sPass);

            // 验证旧密码
            if (sPar != _sourcePswd && Func.Encrypt(sPar) != _sourcePswd)
                return ShowWarning("密码验证错误，请重试");

            // 修改新密码
            userWait1.RunAync(delegate()
            {
                // Query2 picks the table: defvip, defcard, or SysUser for any other value,
                // including null.
                if (Query2 == "DEFVIP" || Query2 == "DEFCARD")
                {
                    // 修改会员和卡
                    if (Query2 == "DEFVIP")
                        DB.ExecuteNonQueryStr("UPDATE defvip SET vipPswd=:1 WHERE id=:2", changePswd, Query);
                    else
                        DB.ExecuteNonQueryStr("UPDATE defcard SET cardPswd=:1 WHERE id=:2", changePswd, Query);

                }
                else
                {
                    // 修改操作人密码
                    DB.ExecuteNonQueryStr("UPDATE SysUser SET LoginPswd=:1 WHERE ID=:2", changePswd, Query);
                    // Keeping the cached User.LoginPswd in step means a second change in the same
                    // session is checked against the new password.
                    if (Query == User.ID)
                        User.LoginPswd = changePswd;
                }
                userWait1.ShowMessage("密码修改成功", 0.5);
            }
            , delegate()
            {
                // The second delegate given to RunAync sets DialogResult.OK and closes the form.
                this.DialogResult = DialogResult.OK;
                this.Close();
            });
            return true;
        }
        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing "用户" locks the name to the signed-in user; any other choice clears it for
            // typing.
            txUser.ReadOnly = (cbType.Text == "用户");
            if (txUser.ReadOnly)
            {
                txUser.Text = User.FullName;
                txPass.Focus();
            }
            else
            {
                txUser.Text = "";
                txUser.Focus();
            }
        }

        private void gbMain_SizeChanged(object sender, EventArgs e)
        {
            // 居中布局
            groupBox1.Left = (this.Width - groupBox1.Width) / 2;
            // For a form 600 wide and 400 high: Left = (600 - 413) / 2 = 93, Top = (400 - 217) / 2
            // - 40 = 91 - 40 = 51, which sets the box slightly above centre.
            groupBox1.Top = (this.Height - groupBox1.Height) / 2 - this.Height / 10;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            OnSave();
        }
        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
