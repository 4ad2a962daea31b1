/*
 * Runs a company's scheduled jobs on a one-minute timer and shows their results in a log window.
 * OnLoad splits SVR into a server URL and a trailing six-character company code, then looks up the
 * company ID and token. It then fills the job list and starts the timer, whose first pass runs at
 * once. Each pass fetches the jobs that are due and runs each one either as a public static method
 * found by reflection or as a posted procedure name, reporting failures back. Output and ShowTime
 * marshal to the UI thread when called from timer threads, and the _running flag keeps passes from
 * overlapping.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Normetro.Frame.Common;
using System.Threading;
using System.Data;
using System.Reflection;

namespace Normetro.Frame.WinUI
{
    public class AutoSvrItem : FormBase
    {
        /// <summary>
        /// Needs at least six characters, or Substring in OnLoad throws.
        /// </summary>
        public string SVR;
        public int CID;
        public string CCode;
        private System.Timers.Timer timer1;
        private HttpProvider _dp;
        /// <summary>
        /// 1 while a pass runs, 0 otherwise. It is changed only through Interlocked.
        /// </summary>
        private int _running;

        public AutoSvrItem()
        {
            InitializeComponent();
        }

        public override void OnLoad()
        {
            try
            {
                DB.SetPostUrl(SVR.Substring(0, SVR.Length - 6));
                DB.TimeOut = 60;
                this.CCode = SVR.Substring(SVR.Length - 6);
                DataRow dr = DB.ExecuteDataRow("CheckLogAuto", this.CCode);
                // This ID is passed to every later server call.
                CID = Func.ConvertInt(dr["ID"]);
                DB.TOKEN = dr["Token"].ToString();
                this.Text = CCode + " " + dr["CompanyName"];
                btRef_Click(null, null);

                Start();
            }
            catch (Exception ex)
            {
                Output("加载信息", ex);
            }
        }

        private void Start()
        {
            timer1 = new System.Timers.Timer();
            timer1.Elapsed += new System.Timers.ElapsedEventHandler(timer1_Elapsed);
            timer1.Interval = 60000;
            timer1.Enabled = true;
            // Runs the first pass now on the calling thread instead of waiting 60 seconds.
            timer1_Elapsed(timer1, null);
        }
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Returns once Dispose has disabled the timer, because a tick may already be queued.
            if (!timer1.Enabled) return;
            // A tick that arrives while the previous pass is still running is skipped.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;
            try
            {
                ShowTime();
                DataSet ds = DB.ExecuteDataSet("DefAuto_Run", CID);
                // 逐条依次执行
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int id = Func.ConvertInt(dr["id"]);
                    string name = dr["code"].ToString();
                    string auto = dr["name"].ToString();
                    DateTime lastTime = Func.ConvertDate(dr["lasttime"]);
                    try
                    {
                        // 优先搜索BLL下面的静态方法，采用反射执行它
                        // BLL.BILL+`BILL_Push()，或者BLL.BILL.BILL_Push()
                        if (name.Contains("."))
                        {
                            // The runtime types of these arguments choose the overload, so the
                            // target must be a public static method taking the CID int, DateTime,
                            // the id int and the provider's type.
                            object[] argv = new object[] { CID, lastTime, id, DB };
                            int n = name.LastIndexOf('.');
                            string cls = name.Substring(0, n);
                            // "BLL.BILL.BILL_Push()" gives class "BLL.BILL" and method
                            // "BILL_Push".
                            string fun = name.Substring(n + 1).Replace("()","");
                            Type tp = Func.GetTypeX(cls);
                            if (tp != null)
                            {
                                Type[] paramTypes=new Type[argv.Length];
                                for(int i=0;i<argv.Length;i++)
                                    paramTypes[i]=argv[i].GetType();
                                MethodInfo mi = tp.GetMethod(fun,
                                        BindingFlags.Static | BindingFlags.Public, null, paramTypes, null);
                                if (mi != null)
                                {
                                    mi.Invoke(null, argv);
                                    Output(auto, "执行成功");
                                }
                                else Output(auto, " 找不到类 " + cls + " 的静态函数 " + fun);
                            }
                            else Output(auto, " 找不到类 " + cls);

                        }
                        else // 否则以数据库中的存储过程为执行对象
                        {
                            DB.PostHttp("ExecuteNonQuery", 300, name, CID, lastTime, id);
                            Output(auto, "执行成功");
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            string msg = lastTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + Func.GetErrMsg(ex);
                            Output(auto, msg);
                            Logger(auto, msg);
                            // Reports the failed job id through DEFAUTO_Back. Errors while
                            // reporting are swallowed, so the remaining jobs still run.
                            DB.ExecuteNonQuery("DEFAUTO_Back", id);
                        }
                        catch (Exception ex2)
                        {
                            ex2.ToString();
                        }
                    }
                }
                // Refreshes only when jobs ran. From a timer thread, Refreshed is invoked on the
                // UI thread, since its two string parameters match OutputHandler.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // refresh
                    if (Thread.CurrentThread.IsBackground)
                    {
                        Invoke(new OutputHandler(Refreshed), "", "");
                    }
                    else
                        btRef_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Output("自动运行", ex);
                Logger("自动运行", Func.GetErrMsg(ex));
            }
            finally
            {
                // Reset in finally so that one failed pass cannot block every later tick.
                Interlocked.Exchange(ref _running, 0);
            }
        }

        void Output(string name, Exception ex)
        {
            Output(name, Func.GetErrMsg(ex));
        }
        delegate void OutputHandler(string name, string msg);
        void Output(string name, string msg)
        {
            if (IsDisposed) return;
            // Timer callbacks run on background pool threads, so this re-enters Output through
            // Invoke, which waits for the UI thread.
            if (Thread.CurrentThread.IsBackground)
            {
                OutputHandler d = new OutputHandler(Output);
                Invoke(d, name, msg);
            }
            else
            {
                // The box is cleared once it passes 1,048,576 characters. New entries are
                // prepended, so the newest is on top.
                if (txOut.Text.Length > 1024 * 1024) txOut.Text = "";
                string met = name + "：" + Const.NOW + "================\r\n" + msg + "\r\n\r\n";
                txOut.Text = met + txOut.Text;

                // Each entry is also appended to a daily file under the Log folder, named by date
                // and company code.
                string file = Func.RootDir + "\\Log\\SVC_" + DateTime.Now.ToString("yyyyMMdd") + "_" + CCode + ".sql";
                Func.WriteFile(file, met, System.IO.FileMode.Append);
            }
        }

        private void ShowTime()
        {
            if (IsDisposed) return;
            if (Thread.CurrentThread.IsBackground)
            {
                UserWait.AsyncRunHandler d = new UserWait.AsyncRunHandler(ShowTime);
                Invoke(d, null);
            }
            else
                dtLast.Value = DateTime.Now;
        }

        public void Logger(string action, string msg)
        {
            DB.ExecuteNonQuery("syslog_add", CID, 1839, action, msg, Func.MachineName);
        }

        public override IDataProvider DB
        {
            get
            {
                // Created once and reused, so the URL, timeout and token set in OnLoad stay on it.
                if (_dp == null)
                    _dp = new HttpProvider();
                return _dp;
            }
        }

        private void Refreshed(string name, string msg)
        {
            lsAuto.Items.Clear();
            foreach (DataRow dr in DB.ExecuteDataTable("DefAuto_Get", CID).Rows)
            {
                lsAuto.Items.Add(dr[0].ToString());
            }
        }

        public void btRef_Click(object sender, EventArgs e)
        {
            Refreshed(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            // Disabled first so that ticks arriving during disposal return at the check in
            // timer1_Elapsed.
            if (timer1 != null) timer1.Enabled = false;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSvrItem));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btRef = new System.Windows.Forms.Button();
            this.dtLast = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txOut = new System.Windows.Forms.TextBox();
            this.lsAuto = new System.Windows.Forms.ListBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btRef);
            this.panel1.Controls.Add(this.dtLast);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(384, 30);
            this.panel1.TabIndex = 0;
            // 
            // btRef
            // 
            this.btRef.Location = new System.Drawing.Point(246, 4);
            this.btRef.Name = "btRef";
            this.btRef.Size = new System.Drawing.Size(75, 23);
            this.btRef.TabIndex = 5;
            this.btRef.Text = "刷新";
            this.btRef.UseVisualStyleBackColor = true;
            this.btRef.Click += new System.EventHandler(this.btRef_Click);
            // 
            // dtLast
            // 
            this.dtLast.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtLast.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtLast.Location = new System.Drawing.Point(77, 5);
            this.dtLast.Name = "dtLast";
            this.dtLast.Size = new System.Drawing.Size(162, 21);
            this.dtLast.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(3, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(77, 14);
            this.label4.TabIndex = 4;
            this.label4.Text = "最近执行：";
            // 
            // label6
            // 
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(0, 118);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(384, 25);
            this.label6.TabIndex = 9;
            this.label6.Text = "自动运行日志：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txOut
            // 
            this.txOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txOut.Location = new System.Drawing.Point(0, 143);
            this.txOut.Multiline = true;
            this.txOut.Name = "txOut";
            this.txOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txOut.Size = new System.Drawing.Size(384, 218);
            this.txOut.TabIndex = 10;
            // 
            // lsAuto
            // 
            this.lsAuto.Dock = System.Windows.Forms.DockStyle.Top;
            this.lsAuto.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lsAuto.FormattingEnabled = true;
            this.lsAuto.ItemHeight = 24;
            this.lsAuto.Location = new System.Drawing.Point(0, 30);
            this.lsAuto.Name = "lsAuto";
            this.lsAuto.Size = new System.Drawing.Size(384, 150);
            this.lsAuto.TabIndex = 11;
            // 
            // AutoSvrItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.txOut);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lsAuto);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSvrItem";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txOut;
        private System.Windows.Forms.DateTimePicker dtLast;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btRef;
        private System.Windows.Forms.ListBox lsAuto;

        #endregion

    }
}
