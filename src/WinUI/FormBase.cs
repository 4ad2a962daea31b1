/*
 * Base for every docking form. All instances share one static data provider, frame manager,
 * logged-in user and image cache, while builder, table and module settings belong to each form.
 * The constructor hooks Load so a subclass's OnLoad runs only at runtime. The message helpers
 * format their arguments and pass the text through StrConv before showing it. Butn runs long work
 * on a background thread and posts results back to the form with BeginInvoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Normetro.Frame.Common;
using WeifenLuo.WinFormsUI.Docking;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 所有窗体的基类：停靠窗体，实现 UIBase。共享一个应用服务器连接(DB)、框架缓存(FM)和登录用户(User)。
    /// </summary>
    public class FormBase : DockContent, UIBase
    {
        /// <summary>
        /// Static, so every form talks through the same provider instance. The virtual DB property
        /// lets a subclass supply another.
        /// </summary>
        private static IDataProvider _db = new HttpProvider();
        private static FrameManager _fm = new FrameManager();
        public static User User { get; set; }
        /// <summary>
        /// Image cache keyed by file name, shared by all forms and filled by GetImage. Nothing here
        /// removes or disposes its entries.
        /// </summary>
        public static Hashtable IMAGES { get; set; }

        protected IContainer components = new Container();
        /// <summary>
        /// Containers held in gs are disposed with the form in Dispose below.
        /// </summary>
        protected IContainer gs = new Container();

        public FormBase()
        {
            if (IMAGES == null) IMAGES = new Hashtable();
            // The DesignMode check keeps the form designer from running subclass load logic that
            // reaches the server.
            Load += delegate { if (!DesignMode) OnLoad(); };
        }

        /// <summary>窗体释放时一并释放 gs 中的定时器，关闭后不再触发</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) gs.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>窗体加载时调用，子类重写</summary>
        public virtual void OnLoad() { }

        public virtual IDataProvider DB { get { return _db; } }
        public FrameManager FM { get { return _fm; } }
        public Builder B { get; set; }
        /// <summary>
        /// CID and UserId return 0 when no user is logged in, instead of throwing.
        /// </summary>
        public int CID { get { return User == null ? 0 : User.CID; } }
        public int UserId { get { return User == null ? 0 : User.ID; } }
        public int TableId { get; set; }
        public int ModuleId { get; set; }
        public string Cascade { get; set; }
        public string WebUrl { get; set; }
        public int Query { get; set; }
        public string Query2 { get; set; }
        public string GetEditAfterKey { get; set; }
        public string FocusSearchCol { get; set; }
        public bool HasCloseEvent { get; set; }
        public bool HasCloseEventCustom { get; set; }

        private Butn _butn;
        /// <summary>长操作按钮状态：防重复点击，并在后台线程执行</summary>
        public Butn Butn { get { return _butn ?? (_butn = new Butn(this)); } }

        #region 本机设置（exe 的 appSettings）
        private static Configuration _config;

        /// <summary>exe 的配置文件，读写同一个对象（Mono 的 RefreshSection 不会重读文件）</summary>
        private static Configuration Config
        {
            get
            {
                // Opened once and reused by both GetAppSet and SetAppSet, so a value written by
                // SetAppSet is read back from the same object.
                if (_config == null)
                {
                    ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                    map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    _config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return _config;
            }
        }

        public static string GetAppSet(string key)
        {
            KeyValueConfigurationElement e = Config.AppSettings.Settings[key];
            // A missing key or a null value both return an empty string, never null.
            return e == null || e.Value == null ? "" : e.Value;
        }

        public static void SetAppSet(string key, string value)
        {
            // The key is added if absent and otherwise updated. Only modified sections are saved,
            // then appSettings is refreshed for ConfigurationManager readers.
            if (Config.AppSettings.Settings[key] == null) Config.AppSettings.Settings.Add(key, value);
            else Config.AppSettings.Settings[key].Value = value;
            Config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
        #endregion

        #region 消息
        public bool ShowWarning(Exception ex)
        {
            return ShowWarning(ex.GetErrMsg());
        }

        public bool ShowWarning(string message, params object[] args)
        {
            // Always returns false, so a validation method can end with return ShowWarning(...).
            // ShowMessage always returns true.
            MessageBox.Show(this, Format(message, args).StrConv(), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        public bool ShowMessage(string message, params object[] args)
        {
            MessageBox.Show(this, Format(message, args).StrConv(), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }

        public bool ShowQuestion(string message, params object[] args)
        {
            return MessageBox.Show(this, Format(message, args).StrConv(), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public bool ShowMsgBox(object msg)
        {
            // An Exception goes to the warning box and yields false. Anything else is converted to
            // text and yields true.
            return msg is Exception ? ShowWarning((Exception)msg) : ShowMessage(Func.ConvertStr(msg));
        }

        private static string Format(string message, object[] args)
        {
            // Without arguments the message is used verbatim, so text containing braces such as
            // "a{b" shows as is instead of failing in string.Format.
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }
        #endregion

        /// <summary>模态打开，确定返回 true</summary>
        public bool Open()
        {
            // Cancel, closing the window or any other result gives false.
            return ShowDialog() == DialogResult.OK;
        }

        /// <summary>在本窗体的子面板中打开，没有构造器时模态打开</summary>
        public void OpenChild(FormBase child)
        {
            // With a builder the child opens in this form's panel and the call returns at once.
            // Without one it opens modally, owned by this form.
            if (B != null) B.OpenChild(child);
            else child.ShowDialog(this);
        }

        public DataEdit OpenEdit(int tableId, int id)
        {
            DataEdit edit = new DataEdit();
            edit.TableId = tableId;
            edit.ItemId = id;
            OpenChild(edit);
            return edit;
        }

        public Control GetControl(string name)
        {
            Control[] cs = Controls.Find(name, true);
            // The search includes nested controls and returns the first match, or null if none.
            return cs.Length > 0 ? cs[0] : null;
        }

        /// <summary>HideOnClose 的浮动窗（POS 图片、信息）关闭时只隐藏：FormMain 按 IsHidden 判断，下次再显示同一窗口</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a close by the user is turned into a hide. Closes by the application or the
            // system go ahead.
            if (HideOnClose && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        public void ProcessStart(string file)
        {
            ProcessStart(file, null);
        }

        public void ProcessStart(string file, string args)
        {
            try
            {
                if (args == null) Process.Start(file);
                else Process.Start(file, args);
            }
            catch (Exception ex)
            {
                // A failed launch shows the file name and error, and does not throw to the caller.
                ShowWarning(file + "\r\n" + ex.Message);
            }
        }

        public void Logger(int logType, string action, string detail)
        {
            // Each entry records the company ID and this machine's name.
            DB.ExecuteNonQuery("syslog_add", CID, logType, action, detail, Func.MachineName);
        }

        #region 实例与图片
        public object CreateInstance(string typeName)
        {
            Type type = FindType(typeName);
            if (type == null) Func.ThrowExp("找不到类 " + typeName);
            return Activator.CreateInstance(type);
        }

        public object CreateInstanceNull(string typeName)
        {
            Type type = FindType(typeName);
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>名称能打开：本程序的类、程序文件或网址</summary>
        public bool IsObject(string name)
        {
            if (name.IsNull()) return false;
            // Names with these prefixes count as openable without any existence check.
            if (name.StartsWith("$FILE$") || name.StartsWith("$URL") || name.StartsWith("http")) return true;
            return FindType(name) != null || File.Exists(name);
        }

        private static Type FindType(string typeName)
        {
            if (typeName.IsNull()) return null;
            // Names are tried as given, then in the WinUI and Common namespaces. For example,
            // "DataEdit" resolves as Normetro.Frame.WinUI.DataEdit. Without an assembly qualifier,
            // Type.GetType searches only this assembly and mscorlib.
            foreach (string name in new string[] { typeName, "Normetro.Frame.WinUI." + typeName, "Normetro.Frame.Common." + typeName })
            {
                try
                {
                    Type type = Type.GetType(name, false);
                    if (type != null) return type;
                }
                catch { }
            }
            return null;
        }

        /// <summary>图片目录 Images 下的图片，没有时为 null</summary>
        public Image GetImage(object name)
        {
            return GetImage(name, false);
        }

        public Image GetImage(object name, bool copy)
        {
            string file = Func.ConvertStr(name);
            if (file.IsNull()) return null;
            // A cache hit returns the shared instance without touching the disk.
            Image img = IMAGES[file] as Image;
            if (img == null)
            {
                string path = Path.Combine(Path.Combine(Func.BinDir, "Images"), file);
                if (!File.Exists(path)) return null;
                // Image.FromFile keeps the file open for as long as the image lives, and this
                // image is held in the cache.
                img = Image.FromFile(path);
                IMAGES[file] = img;
            }
            // With copy the caller gets its own Bitmap to dispose or change. Without it the caller
            // gets the shared cached image, which must not be disposed.
            return copy ? new Bitmap(img) : img;
        }

        public Image GetImage48(object name)
        {
            Image img = GetImage(name);
            // The image is scaled to exactly 48 by 48 whatever its aspect ratio, as a new bitmap.
            return img == null ? null : new Bitmap(img, 48, 48);
        }

        public Icon GetIcon(string name)
        {
            if (name.IsNull()) return null;
            // A name without a dot gets .ico appended, so "save" looks for Images/save.ico.
            if (!name.Contains(".")) name += ".ico";
            string path = Path.Combine(Path.Combine(Func.BinDir, "Images"), name);
            if (!File.Exists(path)) return null;
            // An unreadable icon file gives null instead of an exception.
            try { return new Icon(path); }
            catch { return null; }
        }

        public Icon GetIcon(MenuType type)
        {
            // The enum name is lower-cased and used as the icon file name.
            return GetIcon(type.ToString().ToLower() + ".ico");
        }
        #endregion

        public string GetActionName(ActionType type)
        {
            switch (type)
            {
                // Listed action types use the StrConv-converted constants. Any other type falls
                // back to its enum name.
                case ActionType.Search: return Const.Search.StrConv();
                case ActionType.Insert: return Const.Insert.StrConv();
                case ActionType.Update: return Const.Update.StrConv();
                case ActionType.Delete: return Const.Delete.StrConv();
                case ActionType.Submit: return Const.Submit.StrConv();
                case ActionType.Unsubmit: return Const.Unsubmit.StrConv();
                case ActionType.Revert: return Const.Revert.StrConv();
                case ActionType.Export: return Const.Export.StrConv();
                case ActionType.ImpAnti: return Const.ImpAnti.StrConv();
            }
            return type.ToString();
        }

        /// <summary>把当前模块加入我的收藏</summary>
        public void DoFavs()
        {
            DB.ExecuteNonQuery("SysFavor_Set", UserId, ModuleId);
            ShowMessage("已加入我的收藏！");
        }

        /// <summary>把结果集作为多维分析打开</summary>
        public void DoCube(DataRow row)
        {
            DataCube cube = new DataCube();
            // The row travels to the new window through Tag.
            cube.Tag = row;
            cube.Show(DockPanel);
        }

        public void SelectAll(Control ctrl)
        {
            ctrl.Focus();
            // NumericUpDown has no SelectAll, so its text is selected from 0 to its full length.
            if (ctrl is TextBoxBase) ((TextBoxBase)ctrl).SelectAll();
            else if (ctrl is NumericUpDown) ((NumericUpDown)ctrl).Select(0, ((NumericUpDown)ctrl).Text.Length);
        }

        /// <summary>只能输入大写字母数字</summary>
        public void SetLetter(TextBox tx)
        {
            tx.CharacterCasing = CharacterCasing.Upper;
            // Lower-case letters are converted as typed, and disabling the IME keeps composed
            // characters out.
            tx.ImeMode = ImeMode.Disable;
        }
    }

    /// <summary>
    /// 长操作：HadClicked 防止重复点击，LongRead 在后台线程执行，期间窗体显示等待光标。
    /// </summary>
    public class Butn
    {
        private readonly Form _form;
        public bool HadClicked;

        public Butn(Form form) { _form = form; }

        public void LongRead(Action action)
        {
            // A call made while an action is still running is ignored and does not queue.
            if (HadClicked) return;
            HadClicked = true;
            // The wait cursor is set on the calling thread, before the worker starts.
            _form.Cursor = Cursors.WaitCursor;
            Thread thread = new Thread(delegate ()
            {
                // The action runs off the UI thread, so it must reach controls through Invoke or
                // BeginInvoke. Errors are shown on the UI thread, which requires the form to
                // implement UIBase.
                try { action(); }
                catch (Exception ex) { _form.BeginInvoke(new Action(() => ((UIBase)_form).ShowWarning(ex))); }
                finally
                {
                    // Reset in finally, so a failed action does not block later clicks.
                    HadClicked = false;
                    _form.BeginInvoke(new Action(() => _form.Cursor = Cursors.Default));
                }
            });
            // A background thread does not keep the process alive when the application exits.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
