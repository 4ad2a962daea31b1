/*
 * Provides path helpers anchored on the executable's directory and its parent, UTF-8 file I/O
 * without a BOM, JPEG recompression, simple HTTP calls, daily log files, and serial output to a
 * customer display and cash drawer. Caller paths built with backslashes go through FixPath so they
 * also work where the separator is '/'. Logging and device calls swallow every exception, so
 * failures there never reach the caller. File helpers throw, and the network helpers either throw
 * or return a fallback value.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Normetro.Frame.Common
{
    /// <summary>文件、路径、网络、日志、设备（客显、钱箱）</summary>
    public static partial class Func
    {
        #region 路径
        static readonly string sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>调用方常用 "\\" 拼接路径：在 Linux 上换成 "/"</summary>
        internal static string FixPath(string path)
        {
            if (path == null) return "";
            // Windows paths pass unchanged. Elsewhere every backslash becomes the separator,
            // including any that is part of a file name.
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>程序（exe）目录，以分隔符结尾</summary>
        public static string BinDir
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                return d.EndsWith(sep) ? d : d + sep;
            }
        }

        /// <summary>程序根目录（exe 目录的上级，存放 Local、Log、Server），不以分隔符结尾</summary>
        public static string RootDir
        {
            get
            {
                // The trailing separator is trimmed first because GetParent of "/opt/app/bin/"
                // returns "/opt/app/bin" itself; after trimming, BinDir "/opt/app/bin/" gives
                // "/opt/app". At a filesystem root the parent is null, so BinDir is used instead.
                DirectoryInfo di = Directory.GetParent(BinDir.TrimEnd(Path.DirectorySeparatorChar));
                return (di ?? new DirectoryInfo(BinDir)).FullName.TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        /// <summary>本地工作目录（导出、下载、临时文件），以分隔符结尾</summary>
        public static string Local
        {
            get
            {
                string d = Path.Combine(RootDir, "Local") + sep;
                // A failure to create the directory is ignored, so a later write into it is what
                // fails.
                try { Directory.CreateDirectory(d); } catch { }
                return d;
            }
        }

        /// <summary>相对路径按程序目录取全路径</summary>
        public static string GetFullPath(string file)
        {
            file = FixPath(file).Trim();
            if (file.Length == 0) return "";
            // Relative paths resolve against BinDir, not the current working directory.
            return Path.IsPathRooted(file) ? file : Path.Combine(BinDir, file);
        }

        /// <summary>文件名（本地路径或 URL 的最后一段）</summary>
        public static string GetFileName(string path)
        {
            if (IsNull(path)) return "";
            string p = path.Trim();
            int q = p.IndexOfAny(new[] { '?', '#' });
            if (q >= 0 && p.Contains("://")) p = p.Substring(0, q);
            int i = p.LastIndexOfAny(new[] { '/', '\\' });
            return i < 0 ? p : p.Substring(i + 1);
        }
        #endregion

        #region 文件
        public static bool ExistsFile(string path)
        {
            if (IsNull(path)) return false;
            // Any exception, such as one from invalid characters, gives false.
            try { return File.Exists(FixPath(path)); } catch { return false; }
        }

        public static string ReadFile(string path)
        {
            return File.ReadAllText(FixPath(path), Encoding.UTF8);
        }

        /// <summary>写文件（覆盖）</summary>
        public static void WriteFile(string path, object text)
        {
            WriteFile(path, ConvertStr(text), FileMode.Create);
        }

        public static void WriteFile(string path, string text, FileMode mode)
        {
            path = FixPath(path);
            CreateDir(path);
            // Any mode other than Append overwrites. FileShare.Read lets readers open the file
            // during the write.
            using (FileStream fs = new FileStream(path, mode == FileMode.Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter w = new StreamWriter(fs, new UTF8Encoding(false)))
                w.Write(text ?? "");
        }

        /// <summary>建立路径所在目录（路径以分隔符结尾时即该目录）</summary>
        public static void CreateDir(string dir)
        {
            if (IsNull(dir)) return;
            // GetDirectoryName of "a/b/" and of "a/b/c.txt" are both "a/b". A bare file name gives
            // "", so nothing is created.
            string d = Path.GetDirectoryName(FixPath(dir));
            if (!string.IsNullOrEmpty(d) && !Directory.Exists(d)) Directory.CreateDirectory(d);
        }

        public static void FileMove(string src, string dst)
        {
            src = FixPath(src); dst = FixPath(dst);
            CreateDir(dst);
            // The target is deleted first because File.Move will not overwrite. If the move then
            // fails, the old target is already gone.
            if (File.Exists(dst)) File.Delete(dst);
            File.Move(src, dst);
        }

        public static long FileLength(string path)
        {
            FileInfo fi = new FileInfo(FixPath(path));
            // A missing file reports 0, the same as an empty file.
            return fi.Exists ? fi.Length : 0;
        }

        /// <summary>1.5 KB / 2.31 MB</summary>
        public static string FormatSize(long bytes)
        {
            if (bytes < 1024) return bytes + " B";
            string[] u = { "KB", "MB", "GB", "TB" };
            double v = bytes;
            int i = -1;
            // Example: 1536 gives 1.5 KB and 2422210 gives 2.31 MB. Units stop at TB, and values
            // under 1024, including negative ones, print in bytes.
            while (v >= 1024 && i < u.Length - 1) { v /= 1024; i++; }
            return v.ToString("0.##") + " " + u[i];
        }

        /// <summary>
        /// 压缩图片：maxKB &gt; 0 时压到不超过该大小；size &gt; 0 时生成最长边为 size 的缩略图，
        /// crop 为真时居中裁成正方形
        /// </summary>
        public static void ImageZoom(string src, string dst, int maxKB)
        {
            ImageZoom(src, dst, maxKB, 0, false);
        }

        public static void ImageZoom(string src, string dst, int maxKB, int size, bool crop)
        {
            src = FixPath(src); dst = FixPath(dst);
            CreateDir(dst);
            // The source is read into memory so the file is not locked, which allows dst to equal
            // src.
            using (Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(src))))
            {
                Rectangle from = new Rectangle(0, 0, img.Width, img.Height);
                int w = img.Width, h = img.Height;
                if (size > 0)
                {
                    if (crop)
                    {
                        int s = Math.Min(w, h);
                        // An 800x600 image with size 200 is cropped from (100,0) to 600x600 and
                        // drawn at 200x200. When size exceeds the short side, the crop is kept at
                        // its own size and is not upscaled.
                        from = new Rectangle((w - s) / 2, (h - s) / 2, s, s);
                        w = h = Math.Min(s, size);
                    }
                    else if (Math.Max(w, h) > size)
                    {
                        // An 800x600 image with size 200 gives r 0.25 and 200x150, while an image
                        // already within size keeps its dimensions.
                        double r = (double)size / Math.Max(w, h);
                        w = Math.Max(1, (int)(w * r)); h = Math.Max(1, (int)(h * r));
                    }
                }
                long quality = 90;
                double scale = 1.0;
                while (true)
                {
                    int sw = Math.Max(1, (int)(w * scale)), sh = Math.Max(1, (int)(h * scale));
                    byte[] data;
                    using (Bitmap bmp = new Bitmap(sw, sh))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            // The white fill means transparent pixels come out white in the JPEG.
                            g.Clear(Color.White);
                            g.DrawImage(img, new Rectangle(0, 0, sw, sh), from, GraphicsUnit.Pixel);
                        }
                        data = SaveJpeg(bmp, quality);
                    }
                    // The loop always ends: once both sides are at most 16 pixels, the result is
                    // written whatever its size.
                    if (maxKB <= 0 || data.Length <= maxKB * 1024L || (sw <= 16 && sh <= 16))
                    {
                        File.WriteAllBytes(dst, data);
                        return;
                    }
                    // Quality drops 90, 80, 70, 60, 50; after that, each pass shrinks both sides
                    // by 0.8 at quality 50.
                    if (quality > 50) quality -= 10;
                    else scale *= 0.8;
                }
            }
        }

        static byte[] SaveJpeg(Bitmap bmp, long quality)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == ImageFormat.Jpeg.Guid);
                // Without a JPEG encoder, the image is saved at the default quality.
                if (codec == null) bmp.Save(ms, ImageFormat.Jpeg);
                else
                {
                    using (EncoderParameters ps = new EncoderParameters(1))
                    {
                        ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        bmp.Save(ms, codec, ps);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>结束指定名称的进程</summary>
        public static void KillProc(string name)
        {
            if (IsNull(name)) return;
            foreach (Process p in Process.GetProcessesByName(name))
            {
                // Kill failures, such as access denied or a process that has already exited, are
                // ignored, and each Process is disposed.
                try { p.Kill(); } catch { }
                finally { p.Dispose(); }
            }
        }
        #endregion

        #region 网络
        public static string MachineName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>本机名与 IPv4 地址，如 PC01(192.168.1.5)</summary>
        public static string IPHost
        {
            get
            {
                string ip = IPHostv4;
                return ip.Length == 0 ? MachineName : MachineName + "(" + ip + ")";
            }
        }

        /// <summary>本机第一个非回环 IPv4 地址</summary>
        public static string IPHostv4
        {
            get
            {
                try
                {
                    foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
                        if (a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) return a.ToString();
                }
                catch { }
                return "127.0.0.1";
            }
        }

        static WebClient NewClient()
        {
            WebClient wc = new WebClient();
            // UTF-8 decodes DownloadString replies and encodes UploadString bodies.
            wc.Encoding = Encoding.UTF8;
            return wc;
        }

        /// <summary>取 URL 的文字内容（如证书、私钥文件）</summary>
        public static string GetFileUrl(string url)
        {
            using (WebClient wc = NewClient()) return wc.DownloadString(url);
        }

        /// <summary>GET 请求，返回应答文字</summary>
        public static string GetResponse(string url)
        {
            // Only WeChat URLs can be redirected by the WXURL setting; other URLs pass through
            // unchanged.
            return GetFileUrl(WxUrl(url));
        }

        /// <summary>微信接口地址：设置 WXURL 有值时替换 api/qyapi.weixin.qq.com（如指向本机的替身）</summary>
        public static string WxUrl(string url)
        {
            string host = Normetro.Frame.WinUI.FormBase.GetAppSet("WXURL");
            // Only an https prefix at the start is matched. Trimming '/' and then adding one gives
            // exactly one slash whether or not the setting ends in '/'.
            return IsNull(host) ? url : System.Text.RegularExpressions.Regex.Replace(url, @"^https://(qy)?api\.weixin\.qq\.com/", host.TrimEnd('/') + "/");
        }

        /// <summary>百度智能云接口地址（智能地址）：设置 AIPURL 有值时替换 aip.baidubce.com（如指向本机的替身）</summary>
        public static string AipUrl(string url)
        {
            string host = Normetro.Frame.WinUI.FormBase.GetAppSet("AIPURL");
            // This follows the same prefix and slash rules as WxUrl.
            return IsNull(host) ? url : System.Text.RegularExpressions.Regex.Replace(url, @"^https://aip\.baidubce\.com/", host.TrimEnd('/') + "/");
        }

        /// <summary>下载为内存流（提示音等）</summary>
        public static Stream GetStreamUrl(string url)
        {
            // The whole body is buffered in memory, and the caller owns the returned stream.
            using (WebClient wc = NewClient()) return new MemoryStream(wc.DownloadData(url));
        }

        static HttpWebResponse Head(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "HEAD";
            req.Timeout = 10000;
            return (HttpWebResponse)req.GetResponse();
        }

        public static bool IsExistUrl(string url)
        {
            if (IsNull(url)) return false;
            try
            {
                // Only a final status of 200 counts. An error status throws a WebException, which
                // gives false.
                using (HttpWebResponse r = Head(url)) return r.StatusCode == HttpStatusCode.OK;
            }
            catch { return false; }
        }

        /// <summary>URL 文件大小，未知为 0</summary>
        public static long LengthUrl(string url)
        {
            try
            {
                // An unknown length reports -1, which is clamped to 0.
                using (HttpWebResponse r = Head(url)) return Math.Max(0, r.ContentLength);
            }
            catch { return 0; }
        }

        /// <summary>下载图片，失败为 null</summary>
        public static Image GetImageUrl(string url)
        {
            try
            {
                using (Stream s = GetStreamUrl(url))
                using (Image img = Image.FromStream(s))
                    return new Bitmap(img);
            }
            catch { return null; }
        }

        /// <summary>异步加载图片：http 地址、本地文件，或服务器上的相对路径</summary>
        public static void LoadAsync(PictureBox p, object url)
        {
            string s = ConvertStr(url).Trim();
            if (p == null || s.Length == 0) return;
            try
            {
                if (!s.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // A non-http path is used as a local file if it exists; otherwise it is
                    // appended to POSTURLServer, or left as is when there is no database.
                    if (ExistsFile(s)) s = FixPath(s);
                    else if (UI != null && UI.DB != null) s = UI.DB.POSTURLServer + s;
                }
                p.LoadAsync(s);
            }
            catch { }
        }
        #endregion

        #region 日志（写在 RootDir/Log 下，不抛异常）
        /// <summary>
        /// The lock serializes log writes within this process only.
        /// </summary>
        static readonly object logLock = new object();

        static void Log(string prefix, string ext, string text)
        {
            try
            {
                // Each prefix gets one file per day, named prefix plus yyyyMMdd plus the
                // extension, under RootDir/Log.
                string file = Path.Combine(Path.Combine(RootDir, "Log"), prefix + DateTime.Now.ToString("yyyyMMdd") + ext);
                lock (logLock) WriteFile(file, text, FileMode.Append);
            }
            catch { }
        }

        /// <summary>接口请求/返回日志</summary>
        public static void WriteLog(string text)
        {
            // Unlike WriteErr, no time stamp is added.
            Log("HTTP_", ".log", text + "\r\n");
        }

        public static void WriteSQL(string sql)
        {
            Log("SQL_", ".sql", sql + "\r\n");
        }

        public static void WriteErr(string text)
        {
            Log("ERR_", ".log", DateTime.Now.ToString("HH:mm:ss ") + text + "\r\n");
        }

        public static void LogDebug(string text)
        {
            Log("DEBUG_", ".log", DateTime.Now.ToString("HH:mm:ss ") + text + "\r\n");
        }
        #endregion

        #region 设备：客显、钱箱
        /// <summary>
        /// 客显（ESC/POS 顾客显示屏，串口号为系统参数 3903，0 为不用）：
        /// kind 1 单价、2 总计、3 收款、4 找零 显示 value；0 清屏；-1 初始化；-2 关闭
        /// </summary>
        public static void POSShow(int kind)
        {
            POSShow(kind, null);
        }

        public static void POSShow(int kind, object value)
        {
            try
            {
                // Parameter 3903 holds the port number; 0, or a missing UI or FM, means nothing is
                // sent.
                int port = UI != null && UI.FM != null ? UI.FM.GetSysInt(3903) : 0;
                if (port <= 0) return;
                byte[] data;
                // Kind -1 initializes the display. Every other kind of 0 or below, including -2,
                // clears it. Positive kinds are capped at 4, so kind 7 is sent as the ASCII digit
                // '4'.
                if (kind == -1) data = new byte[] { 0x1B, 0x40 };                  // ESC @ 初始化
                else if (kind <= 0) data = new byte[] { 0x0C, 0x1B, 0x73, 0x30 };   // 清屏、灯全灭
                else
                {
                    string v = ConvertMoney(value).ToString("0.00");
                    byte[] num = Encoding.ASCII.GetBytes(v);
                    data = new byte[] { 0x1B, 0x73, (byte)('0' + Math.Min(kind, 4)), 0x1B, 0x51, 0x41 }  // ESC s n; ESC Q A
                        .Concat(num).Concat(new byte[] { 0x0D }).ToArray();
                }
                // Port 1 maps to "COM1" on Windows and to "/dev/ttyS0" elsewhere.
                string name = Path.DirectorySeparatorChar == '\\' ? "COM" + port : "/dev/ttyS" + (port - 1);
                // The port is opened at 2400 baud, 8N1, for each call. A busy port or a write
                // timeout after 500 ms is swallowed.
                using (SerialPort sp = new SerialPort(name, 2400, Parity.None, 8, StopBits.One))
                {
                    sp.WriteTimeout = 500;
                    sp.Open();
                    sp.Write(data, 0, data.Length);
                }
            }
            catch { }
        }

        /// <summary>
        /// 开钱箱：向收银机设置的钱箱端口（Const.USERPOSCASH：COMn 或设备文件）发送 ESC p 0
        /// </summary>
        public static void POSDrawCash(Normetro.Frame.WinUI.OffPosMain f)
        {
            try
            {
                string port = (Const.USERPOSCASH ?? "").Trim();
                // "CASH" in any case means there is no drawer port, so nothing is sent.
                if (port.Length == 0 || port.Equals("CASH", StringComparison.OrdinalIgnoreCase)) return;
                byte[] data = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
                // COM and /dev/tty names are opened as serial ports at 9600 baud. Other names
                // starting with "/" are written as device files, and anything else is ignored.
                if (port.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || port.StartsWith("/dev/tty"))
                {
                    using (SerialPort sp = new SerialPort(port, 9600))
                    {
                        sp.WriteTimeout = 500;
                        sp.Open();
                        sp.Write(data, 0, data.Length);
                    }
                }
                else if (port.StartsWith("/"))
                {
                    using (FileStream fs = new FileStream(port, FileMode.Open, FileAccess.Write)) fs.Write(data, 0, data.Length);
                }
            }
            catch { }
        }
        #endregion
    }
}
