/*
 * Downloads one server file chunk by chunk into a local file, resuming from the given offset, and
 * then checks its hash. It asks the service for the file size, opens the local file, trims it to
 * the offset and appends DownloadChunk results until the size is reached. The local path becomes
 * the result.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Normetro.Frame.WinUI.Transfer
{
    /// <summary>
    /// 把服务器文件 RemoteFileName 分块下载到 LocalSaveFolder（含文件名的完整路径）。
    /// 完成后 LocalFilePath 即为 LocalSaveFolder。offset 大于 0 时在已有文件后续传。
    /// </summary>
    public class FileTransferDownload : FileTransferBase
    {
        public string RemoteFileName;
        /// <summary>保存路径，包含文件名</summary>
        public string LocalSaveFolder;

        protected override void Transfer(long offset, DoWorkEventArgs e)
        {
            if (string.IsNullOrEmpty(RemoteFileName)) throw new ArgumentException("没有指定要下载的文件");
            // Without a target, the last segment of the remote name, with backslashes treated as
            // separators, is used as a path relative to the working directory.
            if (string.IsNullOrEmpty(LocalSaveFolder)) LocalSaveFolder = Path.GetFileName(RemoteFileName.Replace('\\', '/'));
            LocalFilePath = LocalSaveFolder;
            AdjustChunkSize();
            Report(0, 1, "Waiting...");
            long total = WebService.GetFileSize(RemoteFileName);
            // A negative size is the service's signal that the file does not exist.
            if (total < 0) throw new FileNotFoundException("服务器文件不存在：" + RemoteFileName);
            // A resume point outside the file restarts the download from zero.
            if (offset < 0 || offset > total) offset = 0;
            using (FileStream fs = new FileStream(Normetro.Frame.Common.Func.FixPath(LocalFilePath), offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Bytes past the offset left by an earlier attempt are cut off, so appended chunks
                // line up with the server file.
                fs.SetLength(offset);
                fs.Position = offset;
                while (offset < total)
                {
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        // The partial file is kept, so a later run with the same offset can
                        // resume.
                        return;
                    }
                    int size = (int)Math.Min(ChunkSize, total - offset);
                    byte[] chunk = WebService.DownloadChunk(RemoteFileName, offset, size);
                    // An empty chunk would never advance offset, so it ends the loop with an
                    // error.
                    if (chunk == null || chunk.Length == 0) throw new IOException("下载中断：" + RemoteFileName);
                    fs.Write(chunk, 0, chunk.Length);
                    offset += chunk.Length;
                    Report(offset, total, string.Format("已下载 {0}/{1}", SizeText(offset), SizeText(total)));
                }
            }
            Report(100, 100, "正在校验...");
            VerifyHash(RemoteFileName);
            e.Result = LocalFilePath;
        }
    }
}
