/*
 * Runs a dialog that connects to a UHF RFID reader over a serial port, collects tag codes and
 * hands them back through Tag. Load adopts any incoming List<string> as IDS, then a one-shot timer
 * connects and starts an inventory round. The native library calls ReaderCallback, which passes
 * 0x2a reports to OnInventory. OnInventory turns the payload into an EPC hex string, drops repeats
 * within the round, converts it with epc2code and passes it to ScanRfid, which may check it
 * against the database before adding it to IDS and updating the labels through Invoke. disconnect
 * stops the round and closes the handle; it runs from Cancel, OK, FormClosing and Dispose, and
 * does nothing once the handle is zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using System.Runtime.InteropServices;
using System.Threading;

namespace Normetro.Frame.WinUI
{
    public partial class RfidBox2 : Form
    {
        private Button btScan;
        private Button btListen;

        public Normetro.Frame.Common.Builder B;
        public ReaderAPI.UHFReaderReportCallback callback;

        /// <summary>
        /// Accepted codes, including any passed in through Tag; written under tagLock and returned
        /// through Tag on OK.
        /// </summary>
        public List<string> IDS = new List<string>();
        /// <summary>
        /// Codes rejected by the database check, kept so they are not checked again.
        /// </summary>
        public List<string> ERR = new List<string>();
        private int orig = 0;   //原数据
        /// <summary>
        /// When true, ScanRfid skips the database check even for the retail table.
        /// </summary>
        public bool isret = false;

        /// <summary>
        /// Native reader handle; IntPtr.Zero means no open connection, which Connect, disconnect
        /// and Consumer all test.
        /// </summary>
        private IntPtr zeroHandler = IntPtr.Zero;
        private Thread consumerThread = null;
        private Boolean consumer_running = false;
        private ThreadSafeQueue<ReportData> tagQueue = new ThreadSafeQueue<ReportData>();
        /// <summary>
        /// EPCs already handled in the current inventory round; cleared each time InventoryTimer
        /// starts a round.
        /// </summary>
        private HashSet<string> epcSet = new HashSet<string>();
        /// <summary>
        /// Guards epcSet, writes to IDS and the copy taken in btOpen_Click.
        /// </summary>
        private readonly object tagLock = new object();
        private Boolean isInventory = false;
        private byte readerUid = 0;



        public RfidBox2()
        {
            InitializeComponent();
        }

        private void RRfidBox2_Load(object sender, EventArgs e)
        {
            btScan.Visible = false;
            btListen.Visible = false;

            if (this.Tag is List<string>)
            {
                // The cast keeps the same list object, so codes added here also land in the
                // caller's list.
                IDS = (List<string>)this.Tag;
                orig = IDS.Count;
            }
            lbDoc.Text = "原有：" + orig;

            // Connecting runs from the tick, after Load returns; the tick handler stops the timer
            // so it fires only once.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 500;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }


        void timer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Forms.Timer).Stop();

            connectByUart(B._UI.FM.GetSysVar(6033));
        }


        /// <summary>
        /// Both buttons restart the inventory round, which also forgets which EPCs were already
        /// seen.
        /// </summary>
        private void btScan_Click(object sender, EventArgs e)
        {
            InventoryTimer(false);
        }



        private void btListen_Click(object sender, EventArgs e)
        {
            InventoryTimer(true);
        }

        /// <summary>
        /// Skips codes already accepted or already rejected. It is reached from reader reports, so
        /// label updates go through lbSum.Invoke to run on the thread that owns the controls.
        /// </summary>
        private void ScanRfid(string id)
        {
            if (Func.IsNull(id))
                return;
            if (!IDS.Contains(id) && !ERR.Contains(id))
            {
                bool isok = true;
                // Only the retail table (TMPRETAIL) with isret false is checked. Any non-empty result, including text
                // from a thrown exception, rejects the code.
                if (B.T.ID == PosMain.TMPRETAIL && !isret)
                {//销售出库
                    string err = "";
                    try
                    {
                        // Calls RFID_Check with the table id, item id, user id and the code
                        // wrapped in a small XML document; a non-empty reply is the rejection text
                        // shown in lbMsg.
                        err = B._DB.ExecuteScalar("RFID_Check", B.T.ID, B._ItemId, B._UserId, "<T><data>" + id + "</data></T>");
                    }
                    catch (Exception err1)
                    {
                        err = Func.GetErrOne(err1);
                    }
                    if (!Func.IsNull(err))
                    {
                        ERR.Add(id);
                        isok = false;
                        lbSum.Invoke(new UserWait.InvokeHandler(ShowErr), err);
                    }
                }
                if (isok)
                {
                    lock (tagLock) IDS.Add(id);
                    lbSum.Invoke(new UserWait.InvokeHandler(ShowSum), 1);
                }
            }
        }
        /// <summary>
        /// Removes message n from lbMsg. Splitting on the characters of "\r\n" yields an empty
        /// entry after each line, so message n sits at index n*2: for "a\r\nb\r\n", n=1 gives r=2
        /// and leaves "a\r\n". Empty entries are dropped when rebuilding.
        /// </summary>
        private bool MoveErr(object n)
        {
            int r = Func.ConvertInt(n) * 2;
            string[] ss = lbMsg.Text.Split("\r\n".ToCharArray());
            string om = "";
            for (int i = 0; i < ss.Length; i++)
            {
                if (i.Equals(r)) continue;
                if (!Func.IsNull(ss[i]))
                {
                    om += ss[i] + "\r\n";
                }
            }
            lbMsg.Text = om;
            return false;
        }

        private bool ShowErr(object n)
        {
            lbMsg.Text += n + "\r\n";
            return false;
        }

        /// <summary>
        /// Counts only codes added in this session: with orig 3 and IDS holding 5, lbSum reads 2
        /// and lbDoc shows both totals.
        /// </summary>
        private bool ShowSum(object n)
        {
            if (Func.ConvertInt(n) > 0)
            {
                lbSum.Text = (IDS.Count - orig).ToString();
                lbDoc.Text = "原有：" + orig + "，合计：" + IDS.Count;
                Func.Ding(true);
            }
            return this.Visible;
        }

        private void btCanel_Click(object sender, EventArgs e)
        {
            disconnect();
            Close();
        }

        private void btOpen_Click(object sender, EventArgs e)
        {
            System.Text.StringBuilder bu = new System.Text.StringBuilder();
            string[] ids;
            // Copies the list under the lock so the loop does not walk IDS while reader reports
            // may add to it.
            lock (tagLock) ids = IDS.ToArray();
            foreach (string id in ids)
                bu.Append(id + "\r\n");
            B._UI.ShowMsgBox(bu.ToString());
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            disconnect();
            this.Tag = IDS;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void RfidBox2_FormClosing(object sender, FormClosingEventArgs e)
        {
            disconnect();
        }

        /// <summary>
        /// Order matters: the round stops, the consumer flag drops, the queue empties and any
        /// consumer thread is joined before the handle is closed and zeroed, so a second call
        /// returns at the first check.
        /// </summary>
        private void disconnect()
        {
            if (IntPtr.Zero == zeroHandler) return;
            
            if (isInventory)
                StopInventory();
            consumer_running = false;
            tagQueue.Clear();
            if (consumerThread != null)
            {
                consumerThread.Join();
                consumerThread = null;
            }
            ReaderAPI.UHFReader_Close(ref zeroHandler);

            zeroHandler = IntPtr.Zero;
        }
        

        private void connectByUart(String p)
        {
            String portName = p;
            String uartBaudrate = "115200";
            int uartAddr = 1;
            // Only the port name varies; address 1, 115200 baud, 8 data bits, 1 stop bit and
            // parity 0 are fixed.
            String connStr = String.Format("CommType = COM; ComPath ={0}; Address ={1}; Baud ={2}; Databits = 8; Stopbits = 1; Parity = 0", portName, uartAddr, uartBaudrate);
            if (Connect(connStr))
            {
            }
        }
        private bool Connect(String devInfo)
        {
            // Refuses a second connection while a handle is open.
            if (IntPtr.Zero != zeroHandler)
            {
                return false;
            }

            UInt32 len = (UInt32)devInfo.Length;
            
            // Keeping the delegate in a field keeps it reachable for the garbage collector while
            // native code holds a pointer to it.
            this.callback = new ReaderAPI.UHFReaderReportCallback(ReaderCallback);
            uint ret = ReaderAPI.UHFReader_Connect(ref zeroHandler, devInfo, len,callback);
            if (0x0 != ret)
            {
                this.lbMsg.Text= "读卡器链接失败!";
                zeroHandler = IntPtr.Zero;
                return false;
            }

            InventoryTimer(true);
            return true;
        }
        /// <summary>
        /// Stops any running round and starts a new one for readerUid, then clears epcSet so tags
        /// from the previous round are reported again; ScanRfid still filters codes already in IDS
        /// or ERR. On failure the error code is shown and epcSet is left as it was. The 500 ms
        /// sleep blocks the calling thread.
        /// </summary>
        private void InventoryTimer(bool isListen =false)
        {
            StopInventory();
             
            UInt32 ret = ReaderAPI.UHFReader_Inventory(zeroHandler, readerUid);
            if (0 != ret)
            {
                this.lbMsg.Text = string.Format("读取RFID失败，代码:{0}" ,ret);
                return;
            }
            lock (tagLock) epcSet.Clear();
            isInventory = true;
            Thread.Sleep(500);
        }
        private  void ReaderCallback(byte reader_id, UInt32 report_cmd_code, IntPtr report_data, UInt32 report_data_len)
        {
            ReportData reportData = new ReportData(reader_id, report_cmd_code, null);
            // A zero pointer leaves data null; otherwise report_data_len bytes are copied into a
            // managed array.
            if (report_data.ToInt64() != 0)
            {
                byte[] dataBytes = new byte[report_data_len];
                Marshal.Copy(report_data, dataBytes, 0, (int)report_data_len);
                reportData.data = dataBytes;
            }
            if ((0x2a == reportData.cmdCode))
                OnInventory(reportData);
        
        }

        class ReportData
        {
            public UInt32 readerId;
            public UInt32 cmdCode;
            public byte[] data;
            public ReportData(UInt32 readerId, UInt32 cmdCode, byte[] data)
            {
                this.readerId = readerId;
                this.cmdCode = cmdCode;
                this.data = data;
            }
        }


        /// <summary>
        /// Polls tagQueue every 50 ms while consumer_running holds, returning early when the handle
        /// is zero or a null entry is dequeued.
        /// </summary>
        private void Consumer()
        {
            while (consumer_running)
            {
                if (zeroHandler== IntPtr.Zero)
                {
                    return;
                }
                if (tagQueue.Count == 0)
                    Thread.Sleep(50);
                else
                {
                    ReportData reportData = tagQueue.Dequeue();
                    if (reportData == null)
                        return;
                    if ((0x2a == reportData.cmdCode))
                        OnInventory(reportData);
                }
            }

        }

        /// <summary>
        /// Every member locks one private object; Dequeue on an empty queue throws, as
        /// Queue&lt;T&gt; does.
        /// </summary>
        public class ThreadSafeQueue<T>
        {
            private Queue<T> _queue = new Queue<T>();
            private object _lockObject = new object();

            public void Enqueue(T item)
            {
                lock (_lockObject)
                {
                    _queue.Enqueue(item);
                }
            }

            public T Dequeue()
            {
                lock (_lockObject)
                {
                    return _queue.Dequeue();
                }
            }
            public void Clear()
            {
                lock (_lockObject)
                {
                    _queue.Clear();
                    return;
                }
            }
            public int Count
            {
                get
                {
                    lock (_lockObject)
                    {
                        return _queue.Count;
                    }
                }
            }
        }

      


        /// <summary>
        /// Writes length bytes from offset as two uppercase hex digits each, e.g. {0x0A, 0xFF}
        /// gives "0AFF"; a null array gives "".
        /// </summary>
        public static string BytesToHexString(byte[] ba, int offset, int length)
        {
            if (null == ba)
            {
                return ("");
            }
            else
            {
                var sb = new System.Text.StringBuilder(length * 2);
                for (int i = 0; i < length; ++i)
                {
                    sb.AppendFormat("{0:X2}", ba[offset + i]);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reports of exactly 2 bytes are ignored. The EPC is read from byte 2 for Length-7 bytes,
        /// leaving out 2 leading and 5 trailing bytes: a 19-byte report yields 12 bytes, the 24 hex
        /// characters epc2code accepts.
        /// </summary>
        private void OnInventory(ReportData reportData)
        {
            if (reportData.data.Length == 2)
                return;
            int epcLen = reportData.data.Length;
            string epc = BytesToHexString(reportData.data, 2, epcLen - 7);

            bool added;
            // HashSet.Add returns false for a repeat, so each EPC reaches ScanRfid once per round.
            lock (tagLock) added = epcSet.Add(epc);
            if (added)
            {
                string code = epc2code(epc);
                ScanRfid(code);
            }
        }
        /// <summary>
        /// On failure the code is shown and isInventory is left unchanged.
        /// </summary>
        private void StopInventory()
        {
            UInt32 ret = ReaderAPI.UHFReader_StopInventory(zeroHandler, readerUid);
            if ( 0 != ret)
            {
                lbMsg.Text = string.Format("停止读卡器失败，代码:{0}", ret);
                return;
            }
            isInventory = false;
        }

       /// <summary>
       /// Only 24-character EPCs starting with "3138" are converted; any other gives "".
       /// </summary>
       private string epc2code(string epc)
       {
            if (epc.StartsWith("3138")&& epc.Length==24)
            {
                string newepc = epc.Substring(4, 12);
                // Hex characters 4–15 give a 48-bit value; since + binds tighter than >>, the next
                // line computes hx >> 2.
                ulong hx = ulong.Parse(newepc, System.Globalization.NumberStyles.HexNumber);
                ulong id = 0;
                id = id + hx >> 2;

                string newepc2 = epc.Substring(16);
                ulong cc = ulong.Parse(newepc2, System.Globalization.NumberStyles.HexNumber);
                // The last 8 hex characters fill five decimal places: hx=0x1000 gives 1024, and
                // with cc=5 the id is 102400005.
                id = id * 100000 + cc;
                string xx = id.ToString();

                // Decimal digits 1–2 plus 54 become one character: for "102400005" that is
                // 2+54=56, '8', giving "18400005". A decimal string under 3 characters makes
                // Substring throw.
                string cc2 = xx.Substring(1, 2);

                int zc2 = int.Parse(cc2) - 23+77;
                char rs2 = (char)zc2;
                string xxx = "1"+rs2 + xx.Substring(3);

                return  xxx;
            }

            return "";
       }


    }

}
