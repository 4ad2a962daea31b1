using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Normetro.Frame;
using Normetro.Frame.Common;
using LitJson;
using WebSocketSharp;
namespace Normetro.Frame.WinUI
{
    public class RfidBoxWS : FormBase
    {
        private WebSocket clientWebSocket;
        static EventHandler rt;
        private Button btOK;
        private Button btCanel;
        private Label lbSum;
        private Label lbMsg;

        /// <summary>
        /// Holds distinct tag IDs in the order they were first read. Repeats are dropped with a
        /// linear Contains check.
        /// </summary>
        public List<string> IDS = new List<string>();
        public RfidBoxWS()
        {
            this.InitializeComponent();
        }

        public override void OnLoad()
        {
            base.OnLoad();
            // Takes the caller's list by reference. IDs already in it count as seen, and new IDs
            // are appended to that same list.
            if (Tag is List<string>)
                IDS = (List<string>)Tag;
            // Connect reports a failure to lbMsg instead of throwing, so the two Sends still run.
            // Any exception they raise is caught and logged too.
            this.Connect();
            Send("{\"id\":\"xxx\",\"m\":\"openDevice\"}");
            Send("{\"id\":\"xxx\",\"m\":\"start\",\"s\":\"0001\"}");

        }
        void Connect()
        {
            try
            {
                this.clientWebSocket = new WebSocket("ws://"+Query2 + "/rfid.api");
                this.clientWebSocket.OnMessage += OnData;
                this.clientWebSocket.OnOpen += (sender, e) =>
                {
                };
                this.clientWebSocket.OnError += (sender, e) =>
                {
                    Log("Connect: " + e.Message);
                };
                this.clientWebSocket.Connect();

            }
            catch (Exception ex)
            {
                Log("Connect: " + ex.Message);
            }
        }
        void Send(String msg)
        {
            try
            {
                string m = msg;
                this.clientWebSocket.Send(m);
            }
            catch (Exception e)
            {
                Log("Send:" + e.Message);
            }
        }
        void OnData(object sender, MessageEventArgs e)
        {
            string str = e.Data;
            try
            {
                // This is a substring test on the raw text. Any message containing "tag" is
                // parsed, and a failed parse is logged through the catch below.
                if (str != null && str.Contains("tag"))
                {
                    JsonData json = JsonMapper.ToObject(str);
                    // Only the first element is read. For example, {"tag":["E200"]} yields "E200".
                    string d = json["tag"][0].ToString();
                    if (!IDS.Contains(d))
                    {
                        IDS.Add(d);
                        Func.Ding(true);

                        lbSum.BeginInvoke(new Action(() =>
                        {
                            lbSum.Text = IDS.Count.ToString();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Log("OnData:" + ex.Message);
            }
        }

        /// <summary>
        /// BeginInvoke queues the text change onto lbMsg's UI thread, so this method can be called
        /// from socket callbacks.
        /// </summary>
        void Log(string message)
        {
            lbMsg.BeginInvoke(new Action(() =>
            {
                lbMsg.Text = message;
            }));
        }
        void Disconnect()
        {
            // Commands go in the reverse of the opening order: stop before closeDevice, and the
            // socket closes last.
            Send("{\"id\":\"xxx\",\"m\":\"stop\",\"s\":\"0001\"}");
            Send("{\"id\":\"xxx\",\"m\":\"closeDevice\"}");
            this.clientWebSocket.Close();
        }

        private void btCanel_Click(object sender, EventArgs e)
        {
            // The designer also sets this button's DialogResult to Cancel, so the caller sees
            // Cancel.
            Disconnect();
            this.Close();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // Tag is set before disconnecting, so the caller can read the collected list from Tag
            // once the dialog returns OK.
            this.Tag = IDS;
            Disconnect();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// A dialog closed by its title bar still stops the reader and closes the socket.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // When a button handler has already closed the socket, the state check prevents
            // sending stop and closeDevice a second time.
            if (clientWebSocket != null && clientWebSocket.ReadyState == WebSocketState.Open)
            {
                Disconnect();
            }
            base.OnFormClosed(e);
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

        #region Windows Form Designer generated code

        /// <summary>
        /// AcceptButton and CancelButton map Enter to btOK and Esc to btCanel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btOK = new System.Windows.Forms.Button();
            this.btCanel = new System.Windows.Forms.Button();
            this.lbSum = new System.Windows.Forms.Label();
            this.lbMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            this.btCanel.Text = "取消（&C)";
            this.btCanel.UseVisualStyleBackColor = true;
            this.btCanel.Click += new System.EventHandler(this.btCanel_Click);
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
            // lbMsg
            // 
            this.lbMsg.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMsg.ForeColor = System.Drawing.Color.Red;
            this.lbMsg.Location = new System.Drawing.Point(64, 342);
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.Size = new System.Drawing.Size(463, 99);
            this.lbMsg.TabIndex = 2;
            this.lbMsg.Text = "";
            // 
            // RfidBoxWS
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RfidBoxWS";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rfid扫码WS";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
