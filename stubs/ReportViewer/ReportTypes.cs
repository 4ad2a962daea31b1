// Stand-in for Microsoft ReportViewer 2008 (v9) WinForms (Microsoft.Reporting.WinForms; no package is served):
// the public types that the callers use - LocalReport, ReportDataSource, ReportParameter(Info), Warning and the enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.Reporting;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode { Normal, PrintLayout }

    public enum ZoomMode { Percent, FullPage, PageWidth }

    public enum Severity { Warning, Error }

    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding,
        string mimeType, bool willSeek);

    public class Warning
    {
        /// <summary>
        /// Every Warning built here has Severity.Warning and carries no ObjectName or ObjectType,
        /// which ReportViewer's Warning class also exposes.
        /// </summary>
        internal Warning(string code, string message) { Code = code; Message = message; Severity = Severity.Warning; }
        public string Code { get; private set; }
        public string Message { get; private set; }
        public Severity Severity { get; private set; }
        public override string ToString() { return Code + ": " + Message; }
    }

    public class ReportDataSource
    {
        public ReportDataSource() { }
        public ReportDataSource(string name) { Name = name; }
        public ReportDataSource(string name, object dataSourceValue) { Name = name; Value = dataSourceValue; }
        public ReportDataSource(string name, DataTable dataSourceValue) { Name = name; Value = dataSourceValue; }
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
        public ReportDataSource this[string name]
        {
            get
            {
                foreach (ReportDataSource ds in this)
                    if (string.Equals(ds.Name, name, StringComparison.OrdinalIgnoreCase)) return ds;
                return null;
            }
        }
    }

    public class ReportParameter
    {
        public ReportParameter() { Values = new List<string>(); Visible = true; }
        public ReportParameter(string name) : this() { Name = name; }
        public ReportParameter(string name, string value) : this(name) { Values.Add(value); }
        public ReportParameter(string name, string[] values) : this(name) { Values.AddRange(values); }
        public ReportParameter(string name, string value, bool visible) : this(name, value) { Visible = visible; }
        public string Name { get; set; }
        public List<string> Values { get; private set; }
        public bool Visible { get; set; }
    }

    public class ReportParameterInfo
    {
        internal ReportParameterInfo(string name, string prompt, IList<string> values)
        {
            Name = name; Prompt = prompt; Values = values;
        }
        public string Name { get; private set; }
        public string Prompt { get; private set; }
        public IList<string> Values { get; private set; }
    }

    public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
    {
        internal ReportParameterInfoCollection(IList<ReportParameterInfo> list) : base(list) { }
        public ReportParameterInfo this[string name]
        {
            get
            {
                foreach (ReportParameterInfo p in this)
                    if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p;
                return null;
            }
        }
    }

    /// <summary>A report processed on this machine from an RDLC definition and the data sources given to it.</summary>
    public class LocalReport
    {
        private string _definition;
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LocalReport() { DataSources = new ReportDataSourceCollection(); }

        public ReportDataSourceCollection DataSources { get; private set; }
        public bool EnableExternalImages { get; set; }
        public string DisplayName { get; set; }

        /// <summary>Raised when the definition, data or parameters change, so a viewer can show the report again.</summary>
        internal event EventHandler Changed;

        public void LoadReportDefinition(TextReader report)
        {
            _definition = report.ReadToEnd();
            _params.Clear();
            RdlReport.Parse(_definition); // a broken definition fails here, as the real control does
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        public void SetParameters(ReportParameter parameter)
        {
            SetParameters(new[] { parameter });
        }

        /// <summary>
        /// This stub keeps only the first value of each parameter and stores null for a parameter
        /// with no values. It does not check names against the definition, whereas ReportViewer
        /// keeps every value and rejects a parameter the report does not define.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter p in parameters)
                _params[p.Name] = p.Values.Count > 0 ? p.Values[0] : null;
        }

        public ReportParameterInfoCollection GetParameters()
        {
            List<ReportParameterInfo> list = new List<ReportParameterInfo>();
            if (_definition != null)
            {
                RdlReport rdl = RdlReport.Parse(_definition);
                foreach (KeyValuePair<string, string> kv in rdl.Parameters)
                {
                    string v;
                    List<string> values = new List<string>();
                    if (_params.TryGetValue(kv.Key, out v)) values.Add(v);
                    else if (kv.Value != null) values.Add(kv.Value);
                    // Prompt is filled with the parameter name rather than the prompt written in
                    // the report definition, and no data type or validity details are provided.
                    list.Add(new ReportParameterInfo(kv.Key, kv.Key, values));
                }
            }
            return new ReportParameterInfoCollection(list);
        }

        /// <summary>Lays out all pages (sizes in inches).</summary>
        internal List<RdlPage> BuildPages(List<Warning> warnings)
        {
            if (_definition == null) throw new InvalidOperationException("未指定报表定义。");
            RdlReport rdl = RdlReport.Parse(_definition);
            Dictionary<string, DataTable> sets = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in rdl.DataSetNames)
            {
                ReportDataSource ds = DataSources[name];
                if (ds == null) throw new InvalidOperationException("尚未为数据源“" + name + "”提供数据源实例。");
                sets[name] = ToTable(ds.Value);
            }
            Dictionary<string, string> pars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kv in rdl.Parameters) pars[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, string> kv in _params) pars[kv.Key] = kv.Value;
            List<string> msgs = new List<string>();
            List<RdlPage> pages = new RdlLayout(rdl, sets, pars, EnableExternalImages, msgs).Run();
            foreach (string m in msgs) warnings.Add(new Warning("rsWarning", m));
            return pages;
        }

        private static DataTable ToTable(object value)
        {
            if (value is DataTable) return (DataTable)value;
            if (value is DataView) return ((DataView)value).ToTable();
            if (value is DataSet) return ((DataSet)value).Tables[0];
            DataTable dt = new DataTable();
            IEnumerable items = value as IEnumerable;
            if (items == null) return dt;
            foreach (object o in items)
            {
                System.Reflection.PropertyInfo[] props = o.GetType().GetProperties();
                if (dt.Columns.Count == 0)
                    foreach (System.Reflection.PropertyInfo p in props) dt.Columns.Add(p.Name, typeof(object));
                DataRow dr = dt.NewRow();
                foreach (System.Reflection.PropertyInfo p in props)
                    if (dt.Columns.Contains(p.Name)) dr[p.Name] = p.GetValue(o, null) ?? DBNull.Value;
                dt.Rows.Add(dr);
            }
            return dt;
        }

        internal void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        /// <summary>Renders each page into its own stream (formats "Image" with OutputFormat EMF/PNG/BMP/JPEG/GIF/TIFF).</summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            List<Warning> w = new List<Warning>();
            List<RdlPage> pages = BuildPages(w);
            string outFmt = ImageFormatOf(format, deviceInfo);
            for (int i = 0; i < pages.Count; i++)
            {
                string ext, mime;
                byte[] bytes = RdlRender.Render(format, outFmt, pages, i, out mime, out ext);
                Stream s = createStream(i == 0 ? (DisplayName ?? "Report") : "Page" + (i + 1), ext, null, mime, true);
                s.Write(bytes, 0, bytes.Length);
                if (!RdlRender.IsImage(format)) break; // PDF and Excel hold every page in one stream
            }
            warnings = w.ToArray();
        }

        /// <summary>Renders the whole report into one file: "PDF", "Excel" or "Image" (first page).</summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            List<Warning> w = new List<Warning>();
            List<RdlPage> pages = BuildPages(w);
            byte[] bytes = RdlRender.Render(format, ImageFormatOf(format, deviceInfo), pages, -1, out mimeType, out fileNameExtension);
            encoding = null;
            streams = new string[0];
            warnings = w.ToArray();
            return bytes;
        }

        public byte[] Render(string format)
        {
            string m, e, x; string[] s; Warning[] w;
            return Render(format, null, out m, out e, out x, out s, out w);
        }

        private static string ImageFormatOf(string format, string deviceInfo)
        {
            // Without an OutputFormat in deviceInfo this stub renders PNG, whereas ReportViewer's
            // Image renderer defaults to TIFF.
            if (!RdlRender.IsImage(format) || string.IsNullOrEmpty(deviceInfo)) return "PNG";
            try
            {
                System.Xml.XmlDocument d = new System.Xml.XmlDocument();
                d.LoadXml(deviceInfo);
                System.Xml.XmlNode n = d.SelectSingleNode("//OutputFormat");
                return n == null ? "PNG" : n.InnerText.Trim().ToUpperInvariant();
            }
            catch (System.Xml.XmlException) { return "PNG"; }
        }
    }
}
