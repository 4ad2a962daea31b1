using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace WinUI.Tests
{
    /// <summary>
    /// A listener on 127.0.0.1 that speaks the client's API.ashx protocol: gzip JSON in, gzip JSON out.
    /// Each request is recorded; Reply decides the answer.
    /// </summary>
    public sealed class ApiListener : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        public readonly List<JObject> Requests = new List<JObject>();
        public Func<JObject, object> Reply = req => new { success = true, error = "", scale = "", data = new { } };
        public readonly int Port;

        public ApiListener()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _http.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _http.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>The Url setting for this listener (host:port/path, so no default path is added)</summary>
        public string Url { get { return "127.0.0.1:" + Port + "/app"; } }

        private void Loop()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _http.GetContext(); }
                catch { return; }
                string body;
                using (GZipStream gz = new GZipStream(ctx.Request.InputStream, CompressionMode.Decompress))
                using (StreamReader r = new StreamReader(gz, Encoding.UTF8))
                    body = r.ReadToEnd();
                JObject req = JObject.Parse(body);
                req["path"] = ctx.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(req);
                byte[] json = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(Reply(req)));
                MemoryStream ms = new MemoryStream();
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(json, 0, json.Length);
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = ms.Length;
                ctx.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ctx.Response.Close();
            }
        }

        public JObject Find(string query)
        {
            lock (Requests) return Requests.Find(r => (string)r["query"] == query);
        }

        public void Dispose() { _http.Close(); }
    }

    /// <summary>
    /// Drives a modal window as a user would: steps run one by one from a UI timer, message boxes
    /// that the program shows are read and closed, and their texts collected in Messages.
    /// </summary>
    public sealed class UiScript
    {
        public readonly List<string> Messages = new List<string>();
        private readonly Queue<Func<bool>> _steps = new Queue<Func<bool>>();
        private static readonly FieldInfo MsgText = typeof(Form).Assembly
            .GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>A step is retried on each tick until it returns true.</summary>
        public UiScript Then(Func<bool> step) { _steps.Enqueue(step); return this; }

        public UiScript Then(Action step) { return Then(() => { step(); return true; }); }

        private int _expected;

        public const string ExitQuestion = "是否要退出系统？";

        /// <summary>Waits until the next message box has been shown (and closed).</summary>
        public UiScript ThenMessage()
        {
            int n = ++_expected;
            return Then(() => Messages.Count >= n);
        }

        /// <summary>
        /// Runs open (which shows a modal window) while the steps are played; fails after the timeout.
        /// The ticks come from a thread and are posted to the UI thread, so they also run inside the
        /// nested loop of a message box that a step opened. After the timeout every tick closes what is
        /// open (modal windows as cancelled) until open returns, and the failure names the windows it saw.
        /// </summary>
        public void Run(Action open, int timeoutMs = 20000)
        {
            // A script is a run of the program, which has not been told to exit yet.
            Normetro.Frame.Common.Func.EXIT = false;
            Control marshal = new Control();
            marshal.CreateControl();
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            bool busy = false, stop = false;
            string seen = null;
            Action tick = delegate
            {
                foreach (Form f in new List<Form>(EnumForms()))
                    if (f.GetType() == MsgText.DeclaringType && f.Visible && !(Gui.YesPending > 0 && Gui.IsQuestion(f)))
                    {
                        // Closing the main window ends a test: its question is answered yes. Mono's Application.Exit, which
                        // the yes runs, asks it again from inside; that one is answered no, so the main window just closes.
                        string text = (string)MsgText.GetValue(f);
                        if (text == ExitQuestion && Normetro.Frame.Common.Func.EXIT) { f.Close(); continue; }
                        Messages.Add(text);
                        if (text == ExitQuestion) f.DialogResult = DialogResult.Yes;
                        else f.Close();
                    }
                if (busy || stop) return;
                if (DateTime.Now > end)
                {
                    if (seen == null) seen = string.Join(", ", new List<Form>(EnumForms()).FindAll(f => f.Visible).ConvertAll(f => f.GetType().Name + " '" + f.Text + "'"));
                    CloseAll();
                    return;
                }
                busy = true;
                try { if (_steps.Count > 0 && _steps.Peek()()) _steps.Dequeue(); }
                finally { busy = false; }
            };
            Thread pump = new Thread(() =>
            {
                while (!stop)
                {
                    Thread.Sleep(100);
                    try { marshal.BeginInvoke(tick); }
                    catch (InvalidOperationException) { return; }
                }
            }) { IsBackground = true };
            pump.Start();
            try
            {
                open();
                // A window that opens without a modal loop leaves the remaining steps to this loop.
                while (_steps.Count > 0 && seen == null) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { stop = true; pump.Join(); marshal.Dispose(); }
            if (DateTime.Now > end) throw new TimeoutException("UI script timed out with " + _steps.Count + " steps left; open: " + seen);
        }

        private static IEnumerable<Form> EnumForms()
        {
            foreach (Form f in Application.OpenForms) yield return f;
        }

        private static void CloseAll()
        {
            foreach (Form f in new List<Form>(EnumForms()))
            {
                if (f.Modal) f.DialogResult = DialogResult.Cancel;
                f.Close();
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }
    }
}

namespace WinUI.Tests
{
    /// <summary>The controls under a window, and what a user does with the mouse where Mono's own calls fall short.</summary>
    public static class Gui
    {
        /// <summary>Every control of type T under root, depth first.</summary>
        public static List<T> All<T>(Control root) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control c in root.Controls)
            {
                if (c is T) found.Add((T)c);
                found.AddRange(All<T>(c));
            }
            return found;
        }

        /// <summary>The tool strip item of that name under root, drop-down items included, or null.</summary>
        public static ToolStripItem Tool(Control root, string name)
        {
            foreach (ToolStrip ts in All<ToolStrip>(root))
            {
                ToolStripItem found = Tool(ts.Items, name);
                if (found != null) return found;
            }
            return null;
        }

        static ToolStripItem Tool(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem it in items)
            {
                if (it.Name == name) return it;
                ToolStripDropDownItem dd = it as ToolStripDropDownItem;
                ToolStripItem found = dd == null ? null : Tool(dd.DropDownItems, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// A click on a tool strip item as the mouse gives it: its strip's ItemClicked and its own Click
        /// (Mono's PerformClick raises only the latter).
        /// </summary>
        public static void Click(ToolStripItem item)
        {
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(item.Owner, new object[] { new ToolStripItemClickedEventArgs(item) });
            item.PerformClick();
        }

        /// <summary>
        /// Answers yes to the next question box whose text starts with prefix (a 1 ms timer ticks inside its
        /// modal loop; UiScript's tick, which would close it, meaning no, leaves questions alone meanwhile), and keeps its text.
        /// </summary>
        public static void AnswerYes(List<string> asked, string prefix = "", int seconds = 2)
        {
            Answer(asked, DialogResult.Yes, prefix, seconds);
        }

        /// <summary>As AnswerYes, with the answer given.</summary>
        public static void Answer(List<string> asked, DialogResult answer, string prefix = "", int seconds = 2)
        {
            FieldInfo text = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 1 };
            DateTime end = DateTime.Now.AddSeconds(seconds);
            YesPending++;
            t.Tick += delegate
            {
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                    if (f.GetType() == text.DeclaringType && f.Visible && ((string)text.GetValue(f)).StartsWith(prefix))
                    {
                        asked.Add((string)text.GetValue(f));
                        f.DialogResult = answer;
                        t.Dispose();
                        YesPending--;
                        return;
                    }
                if (DateTime.Now > end) { t.Dispose(); YesPending--; }
            };
            t.Start();
        }

        /// <summary>Questions that an AnswerYes is waiting to answer: UiScript's tick leaves those open (else it would close them, meaning no).</summary>
        internal static int YesPending;

        internal static bool IsQuestion(Form box)
        {
            object kind = box.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            return (MessageBoxButtons)kind == MessageBoxButtons.YesNo || (MessageBoxButtons)kind == MessageBoxButtons.YesNoCancel;
        }
    }
}
