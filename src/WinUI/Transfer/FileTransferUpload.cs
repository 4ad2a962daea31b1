/*
 * Uploads a local file to the server in chunks with AppendChunk, resuming at the given offset, and
 * verifies the hash of the server copy afterwards. The server file name used becomes the result.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Normetro.Frame.WinUI.Transfer
{
    /// <summary>
    /// 把 LocalFilePath 分块上传到服务器，服务器文件名为 RemoteFileName（未设时用 Guid，
    /// TransBox 以服务器相对路径作为 Guid）。offset 大于 0 时续传。
    /// </summary>
    public class FileTransferUpload : FileTransferBase
    {
        private string remoteFileName;

        public string RemoteFileName
        {
            // Falls back to Guid when no explicit name has been set.
            get { return string.IsNullOrEmpty(remoteFileName) ? Guid : remoteFileName; }
            set { remoteFileName = value; }
        }

        protected override void Transfer(long offset, DoWorkEventArgs e)
        {
            if (!File.Exists(LocalFilePath)) throw new FileNotFoundException("上传文件不存在：" + LocalFilePath, LocalFilePath);
            string remote = RemoteFileName;
            AdjustChunkSize();
            using (FileStream fs = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long total = fs.Length;
                // A resume point outside the file restarts the upload at 0.
                if (offset < 0 || offset > total) offset = 0;
                fs.Position = offset;
                byte[] buffer = new byte[ChunkSize];
                Report(offset, total, "Waiting...");
                // 空文件也发一次，使服务器建立文件
                do
                {
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        // Returns without hashing. Whatever already reached the server stays there
                        // for a resume.
                        return;
                    }
                    int read = fs.Read(buffer, 0, buffer.Length);
                    byte[] chunk = buffer;
                    // The last, shorter read is copied into an array of exact size, so no stale
                    // buffer bytes are sent. Example: a 153600-byte file with 65536-byte chunks
                    // goes as 65536 bytes at 0, 65536 at 65536, and 22528 at 131072.
                    if (read != buffer.Length)
                    {
                        chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                    }
                    // The offset passed is the position where this chunk starts in the server
                    // file.
                    WebService.AppendChunk(remote, chunk, offset);
                    offset += read;
                    Report(offset, total, string.Format("已上传 {0}/{1}", SizeText(offset), SizeText(total)));
                }
                while (offset < total);
            }
            Report(100, 100, "正在校验...");
            VerifyHash(remote);
            e.Result = remote;
        }
    }
}
