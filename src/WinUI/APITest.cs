/*
 * Provides a console form for calling HTTP interfaces by hand. OnLoad reads the systableapi rows
 * into ds and lists each as "code name" in the combo box in row order, so the combo index is also
 * the row index. Picking an entry loads that row's sample request with APPID and APPKEY filled in.
 * The button posts the request text and shows the response. Codes starting with "eboss." go to
 * ebossapi.ashx, and other codes go to "<code>.ashx".
 */
using System;
using System.Windows.Forms;
using System.Text;
using Normetro.Frame.Common;
using System.Data;

namespace Normetro.Frame.WinUI
{
    public class APITest : FormBase
    {
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txOut;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btApi;
        private System.Windows.Forms.ComboBox cbApi;
        private System.Windows.Forms.TextBox txIn;
        /// <summary>
        /// Starts as an empty DataSet and is replaced by the query result in OnLoad; the event
        /// handlers read rows from it by combo index.
        /// </summary>
        private System.Data.DataSet ds=new DataSet();
        private Common.UserWait userWait1;
        
        public APITest()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.txOut = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btApi = new System.Windows.Forms.Button();
            this.cbApi = new System.Windows.Forms.ComboBox();
            this.txIn = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.txOut);
            this.gbMain.Controls.Add(this.label2);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Controls.Add(this.txIn);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(606, 453);
            this.gbMain.TabIndex = 6;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "接口控制台";
            // 
            // txOut
            // 
            this.txOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txOut.Location = new System.Drawing.Point(3, 264);
            this.txOut.Multiline = true;
            this.txOut.Name = "txOut";
            this.txOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txOut.Size = new System.Drawing.Size(600, 186);
            this.txOut.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(3, 239);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(600, 25);
            this.label2.TabIndex = 8;
            this.label2.Text = "返回数据：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btApi);
            this.panel1.Controls.Add(this.cbApi);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 205);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(4);
            this.panel1.Size = new System.Drawing.Size(600, 34);
            this.panel1.TabIndex = 7;
            // 
            // btApi
            // 
            this.btApi.Dock = System.Windows.Forms.DockStyle.Left;
            this.btApi.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btApi.Location = new System.Drawing.Point(426, 4);
            this.btApi.Name = "btApi";
            this.btApi.Size = new System.Drawing.Size(119, 26);
            this.btApi.TabIndex = 7;
            this.btApi.Text = "调用接口";
            this.btApi.UseVisualStyleBackColor = true;
            this.btApi.Click += new System.EventHandler(this.btApi_Click);
            // 
            // cbApi
            // 
            this.cbApi.Dock = System.Windows.Forms.DockStyle.Left;
            this.cbApi.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbApi.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbApi.FormattingEnabled = true;
            this.cbApi.Location = new System.Drawing.Point(4, 4);
            this.cbApi.Name = "cbApi";
            this.cbApi.Size = new System.Drawing.Size(422, 24);
            this.cbApi.TabIndex = 6;
            this.cbApi.SelectedIndexChanged += new System.EventHandler(this.cbApi_SelectedIndexChanged);
            // 
            // txIn
            // 
            this.txIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.txIn.Location = new System.Drawing.Point(3, 42);
            this.txIn.Multiline = true;
            this.txIn.Name = "txIn";
            this.txIn.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txIn.Size = new System.Drawing.Size(600, 163);
            this.txIn.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(3, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(600, 25);
            this.label1.TabIndex = 2;
            this.label1.Text = "请求数据：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(0, 0);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(609, 456);
            this.userWait1.TabIndex = 14;
            this.userWait1.Visible = false;
            // 
            // APITest
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(612, 459);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Name = "APITest";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "FormBase";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #region 窗体控制方法
        public override void OnLoad()
        {
            // The first delegate only queries and the second only touches controls, so the control
            // updates stay in the second delegate.
            userWait1.RunAync(delegate()
            {
                ds = DB.ExecuteDataSetStr("select * from systableapi order by APICODE");
            }, delegate()
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    cbApi.Items.Add(dr["apicode"] + " " + dr["apiname"]);
                }
                // Setting the index raises SelectedIndexChanged, which fills the request box. With
                // no systableapi rows, index 0 is out of range and this throws.
                cbApi.SelectedIndex = 0;
            });
        }
        #endregion
        #region 事件
        private void cbApi_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Relies on combo items having been added in the same order as ds rows.
            txIn.Text = ds.Tables[0].Rows[cbApi.SelectedIndex]["apitest"].ToString()
                .Replace("APPID", User.Company).Replace("APPKEY", User.AppKey);
            txOut.Text = "";
        }

        private void btApi_Click(object sender, EventArgs e)
        {
            // Only leading and trailing underscores are removed; the text still holds "code name".
            String api = cbApi.Text.Trim('_');
            string s = txIn.Text;
            userWait1.RunAync(delegate()
            {
                if (api.StartsWith("eboss."))
                    s = PostHttp(s);
                else
                {
                    // Takes the code before the first space, so an entry "abc Query" posts to
                    // abc.ashx.
                    s = PostHttp(s, api.Split(' ')[0] + ".ashx");
                    // Responses that already contain line breaks are shown as returned; others go
                    // through JSONFORMAT for display.
                    if (!s.Contains("\r\n"))//后台会返回美化格式
                        s = Func.JSONFORMAT(s);
                }
            }, delegate()
            {
                txOut.Text = s;
            });
            
        }

        public string PostHttp(string body)
        {
            return PostHttp(body, "ebossapi.ashx");
        }
        public string PostHttp(string body, string ashx)
        {
            return PostHttpJS(body, DB.POSTURL + "/" + ashx, "application/json");
        }
        #endregion
        #region http请求
        /// <summary>
        /// Sends the body as UTF-8 with ContentLength set before writing, waits up to 20 seconds
        /// and returns the whole response text; a non-success status makes GetResponse throw
        /// WebException.
        /// </summary>
        public static string PostHttpJS(string body, string url, string type="application/json")
        {
            System.Net.HttpWebRequest vHttpWebRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
            vHttpWebRequest.ContentType = type;
            vHttpWebRequest.Method = "POST";
            vHttpWebRequest.Timeout = 20000;

            Byte[] vBuffer = Encoding.UTF8.GetBytes(body);
            vHttpWebRequest.ContentLength = vBuffer.Length;
            using (System.IO.Stream vRequestStream = vHttpWebRequest.GetRequestStream()) vRequestStream.Write(vBuffer, 0, vBuffer.Length);
            System.Net.HttpWebResponse vHttpWebResponse = (System.Net.HttpWebResponse)vHttpWebRequest.GetResponse();
            System.IO.StreamReader vStreamReader = new System.IO.StreamReader(vHttpWebResponse.GetResponseStream());
            string result = vStreamReader.ReadToEnd();
            vHttpWebResponse.Close();
            vStreamReader.Close();
            vHttpWebRequest.Abort();
            vHttpWebResponse.Close();
            return result;
        }
        #endregion
    }
}
