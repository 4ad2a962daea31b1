/*
 * Base for chunked file transfers over an MTOMRef web service, built on BackgroundWorker. A
 * subclass implements Transfer. OnDoWork reads the resume offset from the worker argument and
 * calls Transfer, either on a worker thread through RunWorkerAsync or on the caller through
 * RunWorkerSync. During a transfer the subclass calls AdjustChunkSize first, Report after each
 * chunk, and VerifyHash at the end, which compares the MD5 values of the server and local files.
 * The syncMode flag makes Report raise progress directly while the transfer runs synchronously.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;

namespace Normetro.Frame.WinUI.Transfer
{
    /// <summary>
    /// 一个文件的分块传输任务(MTOMRef)。Guid 标识任务(上传时也是服务器文件名)，
    /// 进度的 UserState 是状态文字。可 RunWorkerAsync 后台执行，也可 RunWorkerSync 在当前线程执行，
    /// 两种方式都在结束时触发 RunWorkerCompleted(sender 为本对象)。
    /// </summary>
    public abstract class FileTransferBase : BackgroundWorker
    {
        /// <summary>单块最小 16K，最大 4M</summary>
        protected const int MinChunk = 16 * 1024, MaxChunk = 4 * 1024 * 1024;

        public string Guid;
        /// <summary>本机文件路径（上传的源文件 / 下载的目标文件）</summary>
        public string LocalFilePath;
        /// <summary>每块字节数</summary>
        public int ChunkSize = 64 * 1024;
        /// <summary>按服务器最大请求长度调整块大小</summary>
        public bool AutoSetChunkSize = true;
        /// <summary>传完后比对服务器与本机文件的 MD5</summary>
        public bool IncludeHashVerification = true;
        /// <summary>
        /// Created lazily by the WebService getter, so a service assigned beforehand is kept.
        /// </summary>
        private MTOMRef webService;
        private bool syncMode;

        protected FileTransferBase()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        public MTOMRef WebService
        {
            get { return webService ?? (webService = new MTOMRef()); }
            set { webService = value; }
        }

        /// <summary>服务地址；空时保持默认地址</summary>
        public string Url
        {
            get { return WebService.Url; }
            set { if (!string.IsNullOrEmpty(value)) WebService.Url = value; }
        }

        /// <summary>在调用线程上执行传输，然后触发 RunWorkerCompleted</summary>
        public void RunWorkerSync(DoWorkEventArgs e)
        {
            Exception error = null;
            // syncMode is set only while OnDoWork runs, so Report knows to raise ProgressChanged
            // on this thread.
            syncMode = true;
            try
            {
                OnDoWork(e);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                syncMode = false;
            }
            // A thrown exception becomes Error with a null result, matching what RunWorkerAsync
            // delivers. The cancel flag is taken from e as Transfer set it.
            OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(error == null ? e.Result : null, error, e.Cancel));
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            long offset = 0;
            // An argument that is not a number leaves offset at 0, which starts a fresh transfer.
            if (e.Argument != null) long.TryParse(e.Argument.ToString(), out offset);
            Transfer(offset, e);
        }

        /// <summary>从 offset 开始传输；取消时设 e.Cancel</summary>
        protected abstract void Transfer(long offset, DoWorkEventArgs e);

        protected void Report(long done, long total, string message)
        {
            // Example: 3 MB done of 4 MB gives 75. A total of 0 or less gives 0, and the result is
            // capped at 100.
            int percent = total <= 0 ? 0 : (int)Math.Min(100, done * 100 / total);
            ProgressChangedEventArgs args = new ProgressChangedEventArgs(percent, message);
            if (syncMode) OnProgressChanged(args);
            else ReportProgress(percent, message);
        }

        /// <summary>块大小：服务器 maxRequestLength(KB) 扣去 SOAP 与 Base64 的开销</summary>
        protected void AdjustChunkSize()
        {
            if (AutoSetChunkSize)
            {
                try
                {
                    long maxKB = WebService.GetMaxRequestLength();
                    // Base64 把数据放大 4/3，再留 4K 给 SOAP 信封
                    long max = (maxKB * 1024 - 4096) * 3 / 4;
                    // Example: maxKB 64 gives (65536-4096)*3/4 = 46080, which replaces a
                    // 65536-byte chunk. This step can only shrink ChunkSize, never enlarge it.
                    if (max > 0 && max < ChunkSize) ChunkSize = (int)max;
                }
                catch
                {
                    // 服务器不支持时保持原块大小
                }
            }
            // The clamp runs even when the server query fails, so ChunkSize always ends between
            // 16K and 4M. For example, maxKB 8 yields 3072, which is raised to 16384.
            if (ChunkSize < MinChunk) ChunkSize = MinChunk;
            if (ChunkSize > MaxChunk) ChunkSize = MaxChunk;
        }

        /// <summary>本机文件的 MD5(Base64)，与 MTOMRef.CheckFileHash 的格式一致</summary>
        public static string GetFileHash(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = new FileStream(Normetro.Frame.Common.Func.FixPath(path), FileMode.Open, FileAccess.Read, FileShare.Read))
                return Convert.ToBase64String(md5.ComputeHash(fs));
        }

        protected void VerifyHash(string remoteFile)
        {
            if (!IncludeHashVerification) return;
            string remote = WebService.CheckFileHash(remoteFile);
            string local = GetFileHash(LocalFilePath);
            // The two Base64 strings are compared ordinally. Any difference throws, and the
            // exception reaches RunWorkerCompleted as Error.
            if (!string.Equals(remote, local, StringComparison.Ordinal))
                throw new Exception("文件校验失败，传输的文件与原文件不一致：" + Path.GetFileName(LocalFilePath));
        }

        protected static string SizeText(long bytes)
        {
            // Example: 1536 bytes show as 1.5K and 1048576 bytes as 1.0M.
            if (bytes >= 1024 * 1024) return (bytes / 1024.0 / 1024.0).ToString("0.0") + "M";
            return (bytes / 1024.0).ToString("0.0") + "K";
        }
    }
}
