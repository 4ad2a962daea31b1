/*
 * Runs scheduled jobs from a WinForms console on a timer. The start button claims system variable
 * 3011 for this machine and user, runs one pass at once, then repeats every few minutes until
 * stopped, and stopping clears the claim. Each pass reads job rows from DefAuto_Run and runs each
 * row in one of two ways. A code of the form Type.Method() is run as a public static method found
 * by reflection; any other code is run as a stored procedure. Results go to the on-screen log and
 * a database log. The public static methods taking (int cid, DateTime last, int autoId,
 * IDataProvider db) are jobs of this kind: messaging, the SMS queue and timed tasks, purchase and
 * retail exchange with remote endpoints, and timed-out after-sale refunds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Drawing;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using LitJson;
using log4net;

namespace Normetro.Frame.WinUI
{
	public class Auto:Normetro.Frame.WinUI.FormBase
	{
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Panel plChild;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Cycle length in minutes; the designer limits it to 1 through 24, and the start handler
        /// turns it into the timer interval.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txSpan;
        /// <summary>
        /// Shows when the latest pass began; every tick overwrites it.
        /// </summary>
        private System.Windows.Forms.DateTimePicker dtLast;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btAuto;
        /// <summary>
        /// Drives the repeated passes; it is enabled only after the start handler has passed the
        /// ownership check on variable 3011.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox2;
        /// <summary>
        /// On-screen log; the newest entry is at the top, and the text is cleared once it grows
        /// past about one million characters.
        /// </summary>
        private TextBox txOut;
        private Label label6;
        /// <summary>
        /// Shows the holder of variable 3011 as "machine - user", reloaded after every start and
        /// stop.
        /// </summary>
        private Label lbuser;
        private Normetro.Frame.Common.UserWait userWait1;

		public Auto()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Builds the controls from the designer. txSpan's Minimum of 1 and Maximum of 24 keep the
		/// timer interval between 60000 and 1440000 ms.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txOut = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txSpan = new System.Windows.Forms.NumericUpDown();
            this.dtLast = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btAuto = new System.Windows.Forms.Button();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lbuser = new System.Windows.Forms.Label();
            this.gbMain.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).BeginInit();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.groupBox2);
            this.gbMain.Controls.Add(this.groupBox1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(661, 668);
            this.gbMain.TabIndex = 5;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "自动运行控制台";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.txOut);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(3, 308);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(655, 357);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "日志";
            // 
            // txOut
            // 
            this.txOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txOut.Location = new System.Drawing.Point(3, 42);
            this.txOut.Multiline = true;
            this.txOut.Name = "txOut";
            this.txOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txOut.Size = new System.Drawing.Size(649, 312);
            this.txOut.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(3, 17);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(649, 25);
            this.label6.TabIndex = 8;
            this.label6.Text = "自动运行日志：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txSpan);
            this.groupBox1.Controls.Add(this.dtLast);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lbuser);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btAuto);
            this.groupBox1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox1.Location = new System.Drawing.Point(47, 26);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 251);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "自动运行设置";
            // 
            // txSpan
            // 
            this.txSpan.Location = new System.Drawing.Point(255, 99);
            this.txSpan.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.txSpan.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.txSpan.Name = "txSpan";
            this.txSpan.Size = new System.Drawing.Size(120, 26);
            this.txSpan.TabIndex = 3;
            this.txSpan.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txSpan.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dtLast
            // 
            this.dtLast.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtLast.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtLast.Location = new System.Drawing.Point(187, 63);
            this.dtLast.Name = "dtLast";
            this.dtLast.Size = new System.Drawing.Size(188, 26);
            this.dtLast.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(88, 106);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(161, 16);
            this.label5.TabIndex = 2;
            this.label5.Text = "执行周期（分钟）：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(88, 68);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(93, 16);
            this.label4.TabIndex = 2;
            this.label4.Text = "最近执行：";
            // 
            // btAuto
            // 
            this.btAuto.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btAuto.ForeColor = System.Drawing.Color.Red;
            this.btAuto.Location = new System.Drawing.Point(105, 141);
            this.btAuto.Name = "btAuto";
            this.btAuto.Size = new System.Drawing.Size(270, 88);
            this.btAuto.TabIndex = 0;
            this.btAuto.Text = "未启动，点击开始";
            this.btAuto.UseVisualStyleBackColor = true;
            this.btAuto.Click += new System.EventHandler(this.btAuto_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(9, 23);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(649, 642);
            this.plChild.TabIndex = 12;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(3, 3);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(661, 668);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lbuser
            // 
            this.lbuser.AutoSize = true;
            this.lbuser.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbuser.Location = new System.Drawing.Point(88, 30);
            this.lbuser.Name = "lbuser";
            this.lbuser.Size = new System.Drawing.Size(76, 16);
            this.lbuser.TabIndex = 2;
            this.lbuser.Text = "执行人：";
            // 
            // Auto
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(667, 674);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Name = "Auto";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txSpan)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Runs when the form loads. It stamps the current time and shows who holds the run claim,
        /// so a user can see if another machine is already running before pressing start.
        /// </summary>
        public override void OnLoad()
        {
            dtLast.Value = DateTime.Now;
            LoadUser();
        }
        private void LoadUser()
        {
            // Reads system variable 3011 for this tenant; an empty value leaves only the label
            // prefix.
            lbuser.Text = "执行人：" + DB.GetSysVar(3011, CID);
        }

        /// <summary>
        /// Forwards to the three-argument Logger overload with 1839 as its first argument, so the
        /// tick handler's error entries all carry that id.
        /// </summary>
        public void Logger(string action, string masterid)
        {
            Logger(1839, action, masterid);
        }

        private void btAuto_Click(object sender, EventArgs e)
        {
            try
            {
                if (!timer1.Enabled)
                {
                    // Variable 3011 acts as a lock across machines. Starting is allowed only when
                    // it is empty or already holds this machine and user, so two consoles cannot
                    // run the same jobs at once.
                    string s = DB.GetSysVar(3011, CID);
                    string myUser = Func.MachineName + " - " + FormBase.User.UserName;
                    if (Func.IsNull(s) || s == myUser)
                    {
                        // Runs one pass right away; without this call the first pass would wait a
                        // full interval after the click.
                        timer1_Tick(sender, e);
                        // Converts minutes to milliseconds, for example a span of 5 gives 300000
                        // ms.
                        timer1.Interval = 60000 * Func.ConvertInt(txSpan.Value);
                        timer1.Enabled = true;
                        btAuto.Text = "正在进行，点击中止。";
                        btAuto.ForeColor = Color.Green;
                        Output("自动运行开始", "");
                        // The claim is written only after the timer is running, so a failure in an
                        // earlier step leaves the variable unchanged.
                        DB.SetSysVar(3011, CID, myUser);
                        LoadUser();
                    }
                    else ShowWarning("已有其他人在执行，请先中止，或清空3011参数");
                }
                else
                {
                    timer1.Enabled = false;
                    btAuto.Text = "未启动，点击开始";
                    btAuto.ForeColor = Color.Red;
                    Output("自动运行中止", "");
                    // Clearing the variable releases the lock so another machine can start.
                    DB.SetSysVar(3011, CID, "");
                    LoadUser();
                }
            }
            catch (Exception ex)
            {
                // Any failure in either branch, including the database calls, is shown to the user
                // and does not close the form.
                ShowWarning(ex);
            }

        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // DefAuto_Run returns rows with columns id, code, name and lasttime; lasttime is
                // passed to each job as its "last" argument.
                dtLast.Value = DateTime.Now;
                DataSet ds = DB.ExecuteDataSet("DefAuto_Run", CID);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each row is run in its own try, so one failing job does not stop the jobs
                    // after it in the same pass.
                    int id = Func.ConvertInt(dr["id"]);
                    string code = dr["code"].ToString();
                    string name = dr["name"].ToString();
                    DateTime last = Func.ConvertDate(dr["lasttime"]);
                    //根据名字生成类型
                    try
                    {
                        // A dot marks a method job. For example "Auto.SmsSend()" splits into type
                        // "Auto" and method "SmsSend". Only the first two segments are used.
                        if (code.Contains("."))
                        {
                            // The four arguments are the tenant id, the row's last time, the row
                            // id and the data provider, in the order the job methods declare them.
                            object[] ps = { CID, last, id, DB };
                            String[] mm = code.Split(new char[] { '.' });
                            String tp = mm[0];
                            Type type = Func.GetTypeX(tp);
                            // If the type or the method cannot be resolved, the row is skipped
                            // with no log entry and no "success" output.
                            if (type != null)
                            {
                                String mn = mm[1].Replace("()", "");
                                List<Type> tt = new List<Type>();
                                // The lookup uses the runtime types of the four arguments, so a
                                // job method must be public and static and accept these four
                                // values in this order.
                                foreach (var p in ps)
                                    tt.Add(p.GetType());
                                System.Reflection.MethodInfo methed = type.GetMethod(mn, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, tt.ToArray(), null);
                                if (methed != null)
                                {
                                    methed.Invoke(null, ps);
                                    Output(name, "执行成功");
                                }

                            }
                        }
                        else
                        {
                            // Without a dot, the code is taken as a stored procedure name and
                            // called with tenant id, last time and row id.
                            DB.ExecuteNonQuery(code, CID, last, id);
                            Output(name, "执行成功");
                        }
                    }
                    catch (Exception eex)
                    {
                        try
                        {
                            // The error text is prefixed with the job's last time. It goes to the
                            // screen and to the log, and DEFAUTO_Back is then called with the row
                            // id.
                            string msg = last.ToString("yyyy-MM-dd HH:mm:ss") + " " + Func.GetErrMsg(eex);
                            Output(name, msg);
                            Logger(name, msg);
                            DB.ExecuteNonQuery("DEFAUTO_Back", id);
                        }
                        catch (Exception logerr)
                        {
                            // If logging or DEFAUTO_Back itself fails, the error is dropped so the
                            // loop can go on to the next job.
                            logerr.ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Reached only when DefAuto_Run itself or reading its rows fails; the pass ends
                // and the timer stays enabled for the next tick.
                Output("自动运行", ex);
                Logger("自动运行", Func.GetErrMsg(ex));
            }
        }
        private void Output(string name, Exception ex)
        {
            Output(name, Func.GetErrMsg(ex));
        }
        private void Output(string name, string msg)
        {
            // Clearing the whole text at 1048576 characters keeps the prepend below from growing
            // the text box without limit.
            if (txOut.Text.Length > 1048576) txOut.Text = "";
            // Each entry is a header line with the name and Const.NOW, then the message and a
            // blank line, placed before the older text.
            txOut.Text = name + "：" + Const.NOW + "================\r\n" + msg + "\r\n\r\n" + txOut.Text;
        }

        protected override void Dispose(bool disposing)
        {
            // Turning the timer off first keeps a tick from running against controls that are
            // being disposed.
            if (timer1 != null)
                timer1.Enabled = false;
            base.Dispose(disposing);
        }

        /// <summary>
        /// 推送企业微信消息
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void CRM_QYSendMsg(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // The first result table's first row gives the token, post URL and agent id, in column
            // order. Each row of the second table becomes one JSON post, with the token sent as
            // both ccode and access_token.
            DataSet ds = db.ExecuteTransMT("Crm_QYSendMsg", 2, cid, last);
            DataRow dr = ds.Tables[0].Rows[0];
            string access_token = dr[0].ToString();
            string url = dr[1].ToString();
            string agentid = dr[2].ToString();

            foreach (DataRow d in ds.Tables[1].Rows)
            {
                var js = new LitJson.JsonData();
                js["api"] = "QYSendMsg";
                js["ccode"] = access_token;
                js["agentid"] = agentid;
                js["qyopenid"] = d["QYOPENID"].ToString();
                js["remark"] = d["REMARK"].ToString();
                js["access_token"] = access_token;
                APITest.PostHttpJS(LitJson.JsonMapper.ToJson(js), url, "application/json");
            }
        }

        /// <summary>
        /// 测试抛出异常
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void Test(int cid, DateTime last, int autoId, IDataProvider db)
        {
            Func.ThrowExp("自动运行抛出异常");
        }

        /// <summary>
        /// 指定时刻按会员生成微信推送
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void _180615(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // remark2 of this job's defauto row holds a time of day in HH:mm form. The job does
            // work only on a tick inside that minute, for example "09:30".
            string givetime = db.ExecuteScalarStr("select remark2 from defauto where id=:1", autoId);
            if (DateTime.Now.ToString("HH:mm") != givetime) return;

            // remark of the same row is passed to OracleProvider, and GetOpenId is run through
            // that provider instead of db.
            string constr = db.ExecuteScalarStr("select remark from defauto where id=:1", autoId);
            OracleProvider dp = new OracleProvider(constr);
            foreach (DataRow dr in db.ExecuteDataSetStr("select ID,REMARK from WXNEWS where REMARK is not null order by remark").Tables[0].Rows)
            {
                string wxnewid = dr["ID"].ToString();
                string member = dr["REMARK"].ToString();
                // Only WXNEWS rows whose REMARK is all digits are processed; for each one, the
                // open ids found for that member are sent to WXSEND_Create as XML.
                if (Func.IsDigital(member))
                {
                    DataSet ds = dp.ExecuteTrans("GetOpenId", member);
                    db.ExecuteNonQuery("WXSEND_Create", wxnewid, Func.GetXml(ds));
                }
            }
        }

        /// <summary>
        /// 短信队列后台发送
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void SmsSend(int cid, DateTime last, int autoId, IDataProvider db)
        {
            try
            {
                // SmsSend_GetQueue returns the request payload; an empty result means nothing is
                // queued and no request is made.
                string pars = db.ExecuteScalar("SmsSend_GetQueue", cid);
                if (!Func.IsNull(pars))
                {
                    string scale = db.PostHttp("SmsSends", pars).scale;
                    if (!Func.IsNull(scale))
                        Logger(db, cid, 1298, "消息后台发送", scale);
                }
            }
            catch (Exception e)
            {
                // Errors are logged here and not rethrown, so the tick handler still reports this
                // job as having run.
                Logger(db, cid, 1298, "消息后台发送失败", e.Message);
            }
        }

        /// <summary>
        /// 固定时间任务执行
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void SmsTask(int cid, DateTime last, int autoId, IDataProvider db)
        {
            // Only tasks whose IsValid returns true are run. Each one runs through the overload
            // below, whose own try keeps one task's failure from stopping the rest.
            foreach (SmsTask task in Normetro.Frame.WinUI.SmsTask.GetTasks(db, cid))
            {
                if (task.IsValid())
                    SmsTask(db, task);
            }
        }

        /// <summary>
        /// 固定时间任务执行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="task"></param>
        public static void SmsTask(IDataProvider db, SmsTask task)
        {
            try
            {
                // The task's own procedure builds the payload from the task id. The trigger is
                // logged as successful before any message is posted.
                string pars = db.ExecuteScalar(task.TaskProc, task.ID);
                Logger(db, task.CID, 1298, "定时触发成功", task.TaskName);
                if (!Func.IsNull(pars))
                {
                    string scale = db.PostHttp("SmsSends", pars).scale;
                    if (!Func.IsNull(scale))
                        Logger(db, task.CID, 1298, "定时触发消息", task.TaskName + "：" + scale);
                }
            }
            catch (Exception e)
            {
                Logger(db, task.CID, 1298, "定时触发失败", task.TaskName + "：" + e.Message);
            }
        }

        /// <summary>
        /// 进销存服务自动触发方法调用以下方法
        /// </summary>
        /// <param name="cid">租户ID</param>
        /// <param name="last">最近一次自动同步的时间点</param>
        /// <param name="autoId">定时同步主表ID</param>
        /// <param name="db">数据库连接实例</param>
        public static void ApiBuy(int cid, DateTime last, int autoId, IDataProvider db)
        {
            try
            {
                #region 采购、采退、零售
                // Each APIBUY row for this tenant is one remote endpoint. Because the try wraps
                // the whole loop, an exception in one endpoint also skips the endpoints after it.
                foreach (DataRow dr in db.ExecuteDataSetStr("select id from APIBUY where cid=:1", cid).Tables[0].Rows)
                {
                    int id = Func.ConvertInt(dr[0]);
                    // A fresh JSON object is built before each of the three steps, because each
                    // step changes it (api, code and the added table keys).
                    var js = GetAPIBuyer(db, id, false, last);
                    APIBUY_PUR(js, db, cid);

                    js = GetAPIBuyer(db, id, false, last);
                    APIBUY_PURRET(js, db, cid);

                    js = GetAPIBuyer(db, id, false, last);
                    APIBUY_RETAIL(js, db, cid);
                }
                #endregion 采购、采退、零售
            }
            catch (Exception e)
            {
                Logger(db, cid, 2738, "数据交换", e.Message); //其他操作
            }
        }

        public static void APIBUY_RETAIL(LitJson.JsonData js, IDataProvider dp, int cid)
        {
            js["api"] = "apibuy_retailadd.n";
            // With no code, a first call with empty code and the modify window lists the document
            // codes; each code is then uploaded on its own.
            if (Func.IsNull(js["code"].ToString()))
            {
                DataSet d = dp.ExecuteDataSetMT("apibuy_retail", 2, cid, js["id"].ToString(), "", js["modifybeg"].ToString(), js["modifyend"].ToString());
                foreach (DataRow dr in d.Tables[0].Rows)
                    apibuy_retail(dp, cid, js, dr[0].ToString());
            }
            else apibuy_retail(dp, cid, js, js["code"].ToString());
        }

        private static void apibuy_retail(IDataProvider dp, int cid, LitJson.JsonData js, string code)
        {
            // The second call passes the code and empty dates to get the document itself. Each
            // result table is put into the JSON under its table name, replacing what the previous
            // code left there.
            DataSet ds = dp.ExecuteDataSetMT("apibuy_retail", 2, cid, js["id"].ToString(), code, "", "");
            foreach (DataTable dt in ds.Tables)
                js[dt.TableName] = Func.DT2JSON(dt, true, true);
            // The post is sent only when the second table has rows.
            if (ds.Tables[1].Rows.Count > 0)
            {
                LitJson.JsonData res = LitJson.JsonMapper.ToObject(APITest.PostHttpJS(js.ToJson(), js["url"].ToString(), "application/json"));
                // On failure the code and the remote error are logged; on success the local
                // busretail row is marked issync=1.
                if (!Func.ConvertFlg(res["success"])) Logger(dp, cid, 2738, "上传零售单失败", code + " " + res["error"].ToString());  //其他操作
                else
                {
                    dp.ExecuteNonQueryStr("update busretail set issync=1 where cid=:1 and masterid=:2", cid, code);
                }
            }
        }

        public static void APIBUY_PURRET(LitJson.JsonData js, IDataProvider dp, int cid)
        {
            js["api"] = "apibuy_purretadd.n";
            // Same flow as retail, but each return document is posted even when its tables are
            // empty.
            if (Func.IsNull(js["code"].ToString()))
            {
                DataSet d = dp.ExecuteDataSetMT("apibuy_purret", 2, cid, js["id"].ToString(), "", js["modifybeg"].ToString(), js["modifyend"].ToString());
                foreach (DataRow dr in d.Tables[0].Rows)
                    apibuy_purret(dp, cid, js, dr[0].ToString());
            }
            else apibuy_purret(dp, cid, js, js["code"].ToString());
        }

        private static void apibuy_purret(IDataProvider dp, int cid, LitJson.JsonData js, string code)
        {
            DataSet ds = dp.ExecuteDataSetMT("apibuy_purret", 2, cid, js["id"].ToString(), code, "", "");
            foreach (DataTable dt in ds.Tables)
                js[dt.TableName] = Func.DT2JSON(dt, true, true);
            LitJson.JsonData res = LitJson.JsonMapper.ToObject(APITest.PostHttpJS(js.ToJson(), js["url"].ToString(), "application/json"));
            // A failed upload is logged and the loop goes on. A success marks the buspurret row
            // issync=1.
            if (!Func.ConvertFlg(res["success"])) Logger(dp, cid, 2738, "上传退货单失败", code + " " + res["error"].ToString());  //其他操作
            else
            {
                dp.ExecuteNonQueryStr("update buspurret set issync=1 where cid=:1 and masterid=:2", cid, code);
            }
        }

        public static void APIBUY_PUR(JsonData js, IDataProvider dp, int cid)
        {
            // Unlike retail and returns, purchases are downloaded. The first post, with empty
            // code, returns a list under "data", and a remote failure throws, ending ApiBuy's
            // pass.
            js["api"] = "apibuy_pur.tt4";
            string url = js["url"].ToString();
            var res = JsonMapper.ToObject(APITest.PostHttpJS(js.ToJson(), url, "application/json"));
            if (!Func.ConvertFlg(res["success"])) Func.ThrowExp(res["error"].ToString());
            if (Func.IsNull(js["code"].ToString()))
            {
                int i;
                // For each listed item, the code is set to its masterid and posted again to fetch
                // that purchase, which apibuy_puradd stores as XML. Errors are logged per item and
                // the loop continues.
                for (i = 0; i < res["data"].Count; i++)
                {
                    js["code"] = res["data"][i]["masterid"].ToString();
                    try
                    {
                        var dd = JsonMapper.ToObject(APITest.PostHttpJS(js.ToJson(), url, "application/json"));
                        if (!Func.ConvertFlg(dd["success"])) Func.ThrowExp(dd["error"].ToString());
                        dp.ExecuteScalar("apibuy_puradd", cid, js["id"].ToString(), Func.JSON2XML(dd));
                    }
                    catch (Exception e)
                    {
                        Logger(dp, cid, 2738, "下载采购单", e.Message);  //其他操作
                    }
                }
            }
            else
            {
                // With a code already set, the first response is that single purchase and is
                // stored directly.
                dp.ExecuteScalar("apibuy_puradd", cid, js["id"].ToString(), Func.JSON2XML(res));
            }
        }

        public static JsonData GetAPIBuyer(IDataProvider dp, int id, bool isTest, DateTime last)
        {
            // Builds the request from one APIBUY row and maps CCODE to appid and secret to appkey.
            DataRow dr = dp.ExecuteDataRowStr("select * from APIBUY where id=:1", id);
            JsonData js = new JsonData();
            js["id"] = dr["id"].ToString();
            js["appid"] = dr["CCODE"].ToString();
            string url = dr["url"].ToString();
            js["url"] = "http://" + url + (url.Contains("/") ? "" : "/eBoss_YUN/ebossapi.ashx");
            js["buyer"] = dr["buyer"].ToString();
            js["appkey"] = dr["secret"].ToString();
            js["isattr"] = dr["isattr"].ToString();
            js["code"] = "";
            // Test mode takes the code and window from pcode, pbeg and pend. Otherwise the window
            // runs from the job's last time to one minute after now.
            if (isTest)
            {
                js["code"] = Func.ConvertStr(dr["pcode"]);
                js["modifybeg"] = Func.ConvertDate(dr["pbeg"]).ToString("yyyy-MM-dd HH:mm:ss");
                js["modifyend"] = Func.ConvertDate(dr["pend"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                js["modifybeg"] = last.ToString("yyyy-MM-dd HH:mm:ss");
                js["modifyend"] = DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return js;
        }

        public static void Logger(IDataProvider db, int cid, int tableid, string action, string masterid)
        {
            // Writes a syslog row with the tenant, the given table id, the action text, the detail
            // text and this machine's name.
            db.ExecuteNonQuery("syslog_add", cid, tableid, action, masterid, Func.MachineName);
        }

        /// <summary>
        /// 微商城订单售后超时自动退款(包括已存在的申请)
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="last"></param>
        /// <param name="autoId"></param>
        /// <param name="db"></param>
        public static void WSC_Refund(int cid, DateTime last, int autoId, IDataProvider db)
        {
            try
            {
                // Payment configs are built lazily, one per store, and kept for the whole pass.
                // VSP and WeChat configs are kept in separate dictionaries, chosen by the row's
                // isvsp flag.
                Dictionary<int, WxPayConfig> cfgs = null;
                Dictionary<int, VspPayConfig> svps = null;
                foreach (DataRow dr in db.ExecuteDataTable("Auto_WSC_refund", cid).Rows)
                {
                    int storeid = Func.ConvertInt(dr["storeid"]);
                    bool isvsp = Func.ConvertFlg(dr["isvsp"]);
                    if (isvsp)
                    {
                        if (svps == null || !svps.ContainsKey(storeid))
                        {
                            if (svps == null) svps = new Dictionary<int, VspPayConfig>();
                            VspPayConfig v = new VspPayConfig(db, storeid, true, true);
                            svps.Add(storeid, v);
                        }
                    }
                    else
                    {
                        if (cfgs == null || !cfgs.ContainsKey(storeid))
                        {
                            if (cfgs == null) cfgs = new Dictionary<int, WxPayConfig>();
                            WxPayConfig w = new WxPayConfig(db, storeid, true, true, true);
                            cfgs.Add(storeid, w);
                        }
                    }
                    string masterid = dr["masterid"].ToString();
                    try
                    {
                        // statusret of 1 selects WSRETURN_OK, any other value WSRETURN_IN. It is
                        // called with the row id and 1 before any refund is attempted.
                        string actname = (Func.ConvertInt(dr["statusret"]).Equals(1) ? "WSRETURN_OK" : "WSRETURN_IN");
                        db.ExecuteNonQuery(actname, new object[] { dr["id"], 1 });
                        string ORIGS = "";
                        // Origs is read only when the result table has that column; otherwise the
                        // whole amount is refunded against the row's orderno.
                        if (dr.Table.Columns.Contains("Origs"))
                            ORIGS = Func.ConvertStr(dr["Origs"]);
                        if (isvsp)
                            WSC_Refund_VSP(svps[storeid], dr, ORIGS);
                        else WSC_Refund_WX(cfgs[storeid], dr, ORIGS);
                    }
                    catch (Exception e)
                    {
                        // Per-row errors are logged with the masterid, and the next row is
                        // processed.
                        Logger(db, cid, 2399, "微商城售后超时自动退款", masterid + ":" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger(db, cid, 2399, "微商城售后超时自动退款", e.Message);
            }
        }
        private static void WSC_Refund_VSP(VspPayConfig config, DataRow dr, string ORIGS)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (Func.IsNull(ORIGS))
            {
                // Amounts are in cents: a famount of 12.34 becomes 1234.
                result = config.refund(Convert.ToInt64(Func.ConvertMoney(dr["famount"]) * 100), dr["masterid"].ToString(), dr["orderno"].ToString(), "");
            }
            else
            {
                var famount = Func.ConvertMoney(dr["famount"]);
                // Origs is a list of "tradeNo|amount" pairs, and the refund is spread over them in
                // order. For example, famount 150 with "A|100,B|80" refunds 100 on A, then the
                // remaining 50 on B, and stops.
                foreach (string org in ORIGS.Split(new char[] { ',' }))
                {
                    var s = org.Split(new char[] { '|' });
                    var amount = Func.ConvertMoney(s[1]);
                    var refundAmt = famount > amount ? amount : famount;
                    result = config.refund(Convert.ToInt64(refundAmt * 100), dr["masterid"].ToString(), s[0], "");
                    if (famount > amount)
                        famount -= amount;
                    else break;
                }
            }
        }

        private static void WSC_Refund_WX(WxPayConfig config, DataRow dr, string ORIGS)
        {
            WxPayData result = new WxPayData();
            if (Func.IsNull(ORIGS))
            {
                WxPayData req = new WxPayData();
                req.SetValue("out_trade_no", dr["orderno"].ToString());
                // total_fee is the original paid amount from orig and refund_fee is famount, both
                // in cents.
                req.SetValue("total_fee", Func.ConvertInt(Func.ConvertMoney(dr["orig"]) * 100));
                req.SetValue("refund_fee", Func.ConvertInt(Func.ConvertMoney(dr["famount"]) * 100));
                req.SetValue("out_refund_no", dr["masterid"].ToString());
                req.SetValue("op_user_id", config.MCHID);
                result = config.Refund(req, 6);
            }
            else
            {
                var famount = Func.ConvertMoney(dr["famount"]);
                foreach (string org in ORIGS.Split(new char[] { ',' }))
                {
                    var s = org.Split(new char[] { '|' });
                    // A trade number ending in "X" gives an out_refund_no of masterid plus "X", so
                    // its refund number differs from the plain masterid.
                    var No = s[0].EndsWith("X") ? "X" : "";
                    var amount = Func.ConvertMoney(s[1]);
                    var refundAmt = famount > amount ? amount : famount;
                    WxPayData req = new WxPayData();
                    req.SetValue("out_trade_no", s[0]);
                    req.SetValue("total_fee", Func.ConvertInt(amount * 100));
                    req.SetValue("refund_fee", Func.ConvertInt(refundAmt * 100));
                    req.SetValue("out_refund_no", dr["masterid"].ToString() + No);
                    req.SetValue("op_user_id", config.MCHID);
                    result = config.Refund(req, 6);
                    // A failed refund stops the spreading, and the check after the loop turns it
                    // into an exception that WSC_Refund logs for this row.
                    if (!result.Success) break;
                    if (famount > amount)
                        famount -= amount;
                    else break;
                }
            }
            if (!result.Success) Func.ThrowExp(result.ErrMsg);
        }
	}
}
