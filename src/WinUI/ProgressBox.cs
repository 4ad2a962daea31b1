/*
 * TransBox shows one progress row per queued file and uploads files to, or downloads them from,
 * the url given to the constructor. Files must be added through AddFile or Files before the form
 * loads. OnLoad creates the static MTOMRef, limits the thread pool and queues UploadFile or
 * DownloadFile for each file, passing a Triplet of row key, path or remote name, and start offset
 * 0. Each handler builds a chunked transfer that shares the MTOMRef cookies and reports progress
 * and completion to taskPanel1 under the same key. The form closes itself with OK once the panel's
 * list is empty. SysFile pairs the local file name with the remote name used for downloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
	public class TransBox : FormBase
	{
		public event RunWorkerCompletedEventHandler Completed;
		/// <summary>
		/// Static, so each TransBox load replaces it; every transfer copies its CookieContainer and
		/// so shares one session.
		/// </summary>
		public static MTOMRef WebService;
		private FixedList files = null;
		private bool isUpload = false;
		private string url;
		private Transfer.TaskPanel taskPanel1;
		private OpenFileDialog openFileDialog1;
		private BackgroundWorker workerGetFileList;
		private Button btClose;
		private BackgroundWorker workerFileHash;
		public string LocalSaveFolder;
		#region Property
		public bool IsUpload
		{
			get { return this.isUpload; }
			set { this.isUpload = value; }
		}
		public FixedList Files
		{
			get 
			{
				if (files == null)
					files = new FixedList();
				return this.files;
			}
			set { this.files = value; }
		}
		#endregion
		public void AddFile(string file)
		{
			// The new Guid becomes both the row id and the transfer's Guid, which is how progress
			// and completion events find their row.
			Files.Add(Guid.NewGuid(), new SysFile(file));
		}
		public TransBox()
		{
			InitializeComponent();
		}
		public TransBox(string url)
			: this()
		{
			this.url = url;
		}
		private void InitializeComponent()
		{
			this.openFileDialog1 = new OpenFileDialog();
			this.workerGetFileList = new BackgroundWorker();
			this.workerFileHash = new BackgroundWorker();
			this.taskPanel1 = new Transfer.TaskPanel();
			this.btClose = new Button();
			this.SuspendLayout();
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Multiselect = true;
			// 
			// workerGetFileList
			// 
			this.workerGetFileList.WorkerSupportsCancellation = true;
			// 
			// taskPanel1
			// 
			this.taskPanel1.AutoScroll = true;
			this.taskPanel1.BackColor = SystemColors.Window;
			this.taskPanel1.Dock = DockStyle.Fill;
			this.taskPanel1.Location = new Point(0, 0);
			this.taskPanel1.Name = "taskPanel1";
			this.taskPanel1.Size = new Size(402, 433);
			this.taskPanel1.TabIndex = 20;
			// 
			// btClose
			// 
			this.btClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btClose.FlatStyle = FlatStyle.Flat;
			this.btClose.Image = Properties.Resources.close;
			this.btClose.ImageAlign = ContentAlignment.MiddleLeft;
			this.btClose.Location = new Point(332, 0);
			this.btClose.Name = "btClose";
			this.btClose.Size = new Size(70, 25);
			this.btClose.TabIndex = 3;
			this.btClose.Text = "关闭\u3000";
			this.btClose.TextAlign = ContentAlignment.MiddleRight;
			this.btClose.UseVisualStyleBackColor = true;
			this.btClose.Click += new EventHandler(this.btClose_Click);
			// 
			// TransBox
			// 
			this.AutoScaleBaseSize = new Size(6, 14);
			this.BackColor = SystemColors.Window;
			this.ClientSize = new Size(402, 433);
			this.Controls.Add(this.btClose);
			this.Controls.Add(this.taskPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "TransBox";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "上传下载";
			this.ResumeLayout(false);
		}
		public override void OnLoad()
		{
			// Created before any transfer is queued, because each transfer copies its cookies.
			WebService = new MTOMRef(url);
			workerGetFileList.RunWorkerAsync();
			// Finished rows are removed and failed ones kept, so the list only empties, and the
			// form only closes by itself, when every transfer succeeded.
			taskPanel1.RemoveItemsWhenFinished = true;
			taskPanel1.RemoveItemsOnError = false;
			taskPanel1.AutoSizeForm = false;
			//ThreadPool广度，线程池线程数最大为8
			ThreadPool.SetMaxThreads(8, 8);
			if (files != null && files.Count > 0)
			{
				for (int i = 0; i < files.Count; i++)
				{
					string key = files.GetKey(i).ToString();
					SysFile fileItem = (SysFile)files[i];
					if (fileItem != null)
					{
                        string file = fileItem.FileName;
						taskPanel1.AddOperation(new Transfer.TaskPanelOperation(key, string.Format("{0} {1}", IsUpload ? "上传" : "下载", Func.GetFileName(file)), ProgressBarStyle.Blocks));
						// Uploads send FileName, and downloads request RealName from the server.
						if (IsUpload)
							ThreadPool.QueueUserWorkItem(new WaitCallback(UploadFile), new System.Web.UI.Triplet(key, file, 0L));
						else
							ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadFile), new System.Web.UI.Triplet(key, fileItem.RealName, 0L));
					}
				}
			}
		}
		private void UploadFile(object triplet)
		{
			string fileID = (triplet as System.Web.UI.Triplet).First.ToString();
			string filePath = (triplet as System.Web.UI.Triplet).Second.ToString();
			// The third Triplet item is the start offset, which OnLoad always sets to 0.
			long offset = long.Parse((triplet as System.Web.UI.Triplet).Third.ToString());
			Transfer.FileTransferUpload ft = new Transfer.FileTransferUpload();
			ft.Url = this.url;
			ft.WebService.CookieContainer = WebService.CookieContainer;
			ft.Guid = fileID;
			ft.AutoSetChunkSize = true;
			// The starting chunk size is 1024 * 128 = 131072 bytes.
			ft.ChunkSize = 1024 * 128;
			ft.LocalFilePath = filePath;
			ft.IncludeHashVerification = true;
			ft.ProgressChanged += new ProgressChangedEventHandler(ft_ProgressChanged);
			if (Completed != null)
				ft.RunWorkerCompleted += Completed;
			ft.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ft_RunWorkerCompleted);
			// Runs synchronously, so this pool thread stays occupied until the file is finished.
			ft.RunWorkerSync(new DoWorkEventArgs(offset));
		}
		private void DownloadFile(object triplet)
		{
			string fileID = (triplet as System.Web.UI.Triplet).First.ToString();
			string fileName = (triplet as System.Web.UI.Triplet).Second.ToString();
			long offset = long.Parse((triplet as System.Web.UI.Triplet).Third.ToString());
			Transfer.FileTransferDownload ft = new Transfer.FileTransferDownload();
			ft.Url = this.url;
			ft.WebService.CookieContainer = WebService.CookieContainer;
			ft.Guid = fileID;
			ft.AutoSetChunkSize = true;
			ft.ChunkSize = 1024 * 128;
			ft.RemoteFileName = fileName;
			// Folder and file name are joined without a separator, so an existing LocalSaveFolder
			// must already end with one.
			if (this.LocalSaveFolder == null)
				ft.LocalSaveFolder = Func.Local + Func.GetFileName(fileName);
			else if (Directory.Exists(this.LocalSaveFolder))
				ft.LocalSaveFolder = this.LocalSaveFolder + Func.GetFileName(fileName);
			else
				ft.LocalSaveFolder = this.LocalSaveFolder; //文件保存全路径包含名称
			Func.CreateDir(ft.LocalSaveFolder);/*创建目录*/
			ft.IncludeHashVerification = true;
			ft.ProgressChanged += new ProgressChangedEventHandler(ft_ProgressChanged);
			if (Completed != null)
				ft.RunWorkerCompleted += Completed;
			ft.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ft_RunWorkerCompleted);
			ft.RunWorkerSync(new DoWorkEventArgs(0));
		}
		private void ft_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			taskPanel1.ProgressChanged((sender as Normetro.Frame.WinUI.Transfer.FileTransferBase).Guid, e.ProgressPercentage, e.UserState.ToString());
		}
		private void ft_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            
			string fileID = (sender as Normetro.Frame.WinUI.Transfer.FileTransferBase).Guid;
			if (e.Error != null)
			{
				Exception err = Func.GetInner(e.Error);
				// An error mentioning WSE is replaced by a hint to correct the clock, and the
				// Windows date and time panel is opened; failure to open it is ignored.
				if (err.Message.Contains("WSE"))
				{
					err = new Exception("上传下载失败，本机操作系统的日期和时间可能不准，请先调整，最好设成自动同步");
					try
					{
						System.Diagnostics.Process.Start("timedate.cpl");
					}
					catch
					{
					}
				}
				taskPanel1.EndOperation(fileID, err);
			}
			else if (e.Cancelled)
			{
				taskPanel1.EndOperation(fileID, new Exception("Cancelled"));
			}
			else
			{
				taskPanel1.EndOperation(fileID, null);
				if (taskPanel1.List.Count == 0)
				{
                    base.DialogResult = DialogResult.OK;
                    // Invoke runs close on the form's own thread, which Close needs when this
                    // handler is raised from a transfer thread.
                    base.Invoke(new EventHandler(close));
				}
			}
		}
        void close(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
    public class SysFile
    {
        public string FileName;
        public string RealName;      
        public SysFile() { }
        /// <summary>
        /// With one name, FileName and RealName are the same path.
        /// </summary>
        public SysFile(string name)
        {
            this.FileName = name;
            this.RealName = name;
        }
        public SysFile(string name, string real)
        {
            this.FileName = name;
            this.RealName = real;
        }
    }
}
