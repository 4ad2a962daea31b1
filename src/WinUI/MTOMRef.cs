using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 文件上传下载服务(MTOM.asmx)的 SOAP 客户端：分块追加上传、分块下载、文件大小、文件列表、
    /// 文件校验值和服务器允许的最大请求长度。委托在 Reference.cs。
    /// 不给地址时用当前应用服务器地址下的 MTOM.asmx。
    /// </summary>
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "MTOMSoap", Namespace = "http://tempuri.org/")]
    public class MTOMRef : SoapHttpClientProtocol
    {
        private const string NS = "http://tempuri.org/";
        private SendOrPostCallback AppendChunkOperationCompleted;
        private SendOrPostCallback CheckFileHashOperationCompleted;
        private SendOrPostCallback DownloadChunkOperationCompleted;
        private SendOrPostCallback GetFileSizeOperationCompleted;
        private SendOrPostCallback GetFilesListOperationCompleted;
        private SendOrPostCallback GetMaxRequestLengthOperationCompleted;

        public event AppendChunkCompletedEventHandler AppendChunkCompleted;
        public event CheckFileHashCompletedEventHandler CheckFileHashCompleted;
        public event DownloadChunkCompletedEventHandler DownloadChunkCompleted;
        public event GetFileSizeCompletedEventHandler GetFileSizeCompleted;
        public event GetFilesListCompletedEventHandler GetFilesListCompleted;
        public event GetMaxRequestLengthCompletedEventHandler GetMaxRequestLengthCompleted;

        public MTOMRef()
            : this(null)
        {
        }

        public MTOMRef(string url)
        {
            this.Url = string.IsNullOrEmpty(url) ? DefaultUrl : url;
            this.CookieContainer = new CookieContainer();
            // 大文件分块传输，单块等待时间放宽到 5 分钟
            this.Timeout = 300000;
        }

        /// <summary>当前应用服务器(POSTURL)下的 MTOM.asmx</summary>
        public static string DefaultUrl
        {
            get
            {
                HttpProvider http = Func.UI == null ? null : Func.UI.DB as HttpProvider;
                string root = http == null || string.IsNullOrEmpty(http.POSTURL) ? "http://localhost" : http.POSTURL;
                return root.TrimEnd('/') + "/MTOM.asmx";
            }
        }

        #region AppendChunk
        /// <summary>把 buffer 写到服务器文件 FileName 的 Offset 处（Offset=0 时新建）</summary>
        [SoapDocumentMethod(NS + "AppendChunk", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AppendChunk(string FileName, [System.Xml.Serialization.XmlElement(DataType = "base64Binary")] byte[] buffer, long Offset)
        {
            this.Invoke("AppendChunk", new object[] { FileName, buffer, Offset });
        }

        public void AppendChunkAsync(string FileName, byte[] buffer, long Offset)
        {
            this.AppendChunkAsync(FileName, buffer, Offset, null);
        }

        public void AppendChunkAsync(string FileName, byte[] buffer, long Offset, object userState)
        {
            if (this.AppendChunkOperationCompleted == null)
                this.AppendChunkOperationCompleted = new SendOrPostCallback(this.OnAppendChunkOperationCompleted);
            this.InvokeAsync("AppendChunk", new object[] { FileName, buffer, Offset }, this.AppendChunkOperationCompleted, userState);
        }

        private void OnAppendChunkOperationCompleted(object arg)
        {
            if (this.AppendChunkCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.AppendChunkCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion

        #region CheckFileHash
        /// <summary>服务器文件的校验值(MD5，Base64)，用于传输完成后的比对</summary>
        [SoapDocumentMethod(NS + "CheckFileHash", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CheckFileHash(string FileName)
        {
            return (string)this.Invoke("CheckFileHash", new object[] { FileName })[0];
        }

        public void CheckFileHashAsync(string FileName)
        {
            this.CheckFileHashAsync(FileName, null);
        }

        public void CheckFileHashAsync(string FileName, object userState)
        {
            if (this.CheckFileHashOperationCompleted == null)
                this.CheckFileHashOperationCompleted = new SendOrPostCallback(this.OnCheckFileHashOperationCompleted);
            this.InvokeAsync("CheckFileHash", new object[] { FileName }, this.CheckFileHashOperationCompleted, userState);
        }

        private void OnCheckFileHashOperationCompleted(object arg)
        {
            if (this.CheckFileHashCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.CheckFileHashCompleted(this, new CheckFileHashCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion

        #region DownloadChunk
        /// <summary>从服务器文件 FileName 的 Offset 处读最多 BufferSize 字节</summary>
        [SoapDocumentMethod(NS + "DownloadChunk", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] DownloadChunk(string FileName, long Offset, int BufferSize)
        {
            return (byte[])this.Invoke("DownloadChunk", new object[] { FileName, Offset, BufferSize })[0];
        }

        public void DownloadChunkAsync(string FileName, long Offset, int BufferSize)
        {
            this.DownloadChunkAsync(FileName, Offset, BufferSize, null);
        }

        public void DownloadChunkAsync(string FileName, long Offset, int BufferSize, object userState)
        {
            if (this.DownloadChunkOperationCompleted == null)
                this.DownloadChunkOperationCompleted = new SendOrPostCallback(this.OnDownloadChunkOperationCompleted);
            this.InvokeAsync("DownloadChunk", new object[] { FileName, Offset, BufferSize }, this.DownloadChunkOperationCompleted, userState);
        }

        private void OnDownloadChunkOperationCompleted(object arg)
        {
            if (this.DownloadChunkCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.DownloadChunkCompleted(this, new DownloadChunkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion

        #region GetFileSize
        /// <summary>服务器文件的字节数</summary>
        [SoapDocumentMethod(NS + "GetFileSize", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public long GetFileSize(string FileName)
        {
            return (long)this.Invoke("GetFileSize", new object[] { FileName })[0];
        }

        public void GetFileSizeAsync(string FileName)
        {
            this.GetFileSizeAsync(FileName, null);
        }

        public void GetFileSizeAsync(string FileName, object userState)
        {
            if (this.GetFileSizeOperationCompleted == null)
                this.GetFileSizeOperationCompleted = new SendOrPostCallback(this.OnGetFileSizeOperationCompleted);
            this.InvokeAsync("GetFileSize", new object[] { FileName }, this.GetFileSizeOperationCompleted, userState);
        }

        private void OnGetFileSizeOperationCompleted(object arg)
        {
            if (this.GetFileSizeCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.GetFileSizeCompleted(this, new GetFileSizeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion

        #region GetFilesList
        /// <summary>服务器上传目录里的文件名</summary>
        [SoapDocumentMethod(NS + "GetFilesList", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetFilesList()
        {
            return (string[])this.Invoke("GetFilesList", new object[0])[0];
        }

        public void GetFilesListAsync()
        {
            this.GetFilesListAsync(null);
        }

        public void GetFilesListAsync(object userState)
        {
            if (this.GetFilesListOperationCompleted == null)
                this.GetFilesListOperationCompleted = new SendOrPostCallback(this.OnGetFilesListOperationCompleted);
            this.InvokeAsync("GetFilesList", new object[0], this.GetFilesListOperationCompleted, userState);
        }

        private void OnGetFilesListOperationCompleted(object arg)
        {
            if (this.GetFilesListCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.GetFilesListCompleted(this, new GetFilesListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion

        #region GetMaxRequestLength
        /// <summary>服务器 httpRuntime maxRequestLength，单位 KB</summary>
        [SoapDocumentMethod(NS + "GetMaxRequestLength", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public long GetMaxRequestLength()
        {
            return (long)this.Invoke("GetMaxRequestLength", new object[0])[0];
        }

        public void GetMaxRequestLengthAsync()
        {
            this.GetMaxRequestLengthAsync(null);
        }

        public void GetMaxRequestLengthAsync(object userState)
        {
            if (this.GetMaxRequestLengthOperationCompleted == null)
                this.GetMaxRequestLengthOperationCompleted = new SendOrPostCallback(this.OnGetMaxRequestLengthOperationCompleted);
            this.InvokeAsync("GetMaxRequestLength", new object[0], this.GetMaxRequestLengthOperationCompleted, userState);
        }

        private void OnGetMaxRequestLengthOperationCompleted(object arg)
        {
            if (this.GetMaxRequestLengthCompleted != null)
            {
                InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
                this.GetMaxRequestLengthCompleted(this, new GetMaxRequestLengthCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        #endregion
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CheckFileHashCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal CheckFileHashCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DownloadChunkCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal DownloadChunkCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public byte[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (byte[])this.results[0];
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class GetFileSizeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetFileSizeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public long Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (long)this.results[0];
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class GetFilesListCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetFilesListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string[])this.results[0];
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class GetMaxRequestLengthCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetMaxRequestLengthCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public long Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (long)this.results[0];
            }
        }
    }
}
