// Stand-in for Microsoft ReportViewer 2008's local processing engine: reads an RDLC definition (2005 or 2008
// schema) and lays out Textbox, Rectangle, Line, Image, Table, Tablix and List items on pages (sizes in inches).
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Microsoft.Reporting
{
    /// <summary>The parts of an RDLC definition that the layout needs.</summary>
    internal class RdlReport
    {
        public XmlElement Root, Body, Header, Footer;
        public float PageW = 8.5f, PageH = 11f, ML, MR, MT, MB, BodyH, HeaderH, FooterH;
        public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        public List<string> DataSetNames = new List<string>();
        public Dictionary<string, Dictionary<string, string>> FieldMaps = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, byte[]> EmbeddedImages = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static RdlReport Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            RdlReport r = new RdlReport();
            r.Root = doc.DocumentElement;
            if (r.Root == null || r.Root.LocalName != "Report") throw new InvalidOperationException("报表定义无效：缺少 Report 元素。");
            r.PageW = Size(Find(r.Root, "PageWidth"), 8.5f);
            r.PageH = Size(Find(r.Root, "PageHeight"), 11f);
            r.ML = Size(Find(r.Root, "LeftMargin"), 0); r.MR = Size(Find(r.Root, "RightMargin"), 0);
            r.MT = Size(Find(r.Root, "TopMargin"), 0); r.MB = Size(Find(r.Root, "BottomMargin"), 0);
            r.Body = Find(r.Root, "Body");
            r.Header = Find(r.Root, "PageHeader");
            r.Footer = Find(r.Root, "PageFooter");
            r.BodyH = Size(Child(r.Body, "Height"), 0);
            r.HeaderH = Size(Child(r.Header, "Height"), 0);
            r.FooterH = Size(Child(r.Footer, "Height"), 0);
            foreach (XmlElement p in Children(Child(r.Root, "ReportParameters"), "ReportParameter"))
            {
                // Only the first Value under a parameter's DefaultValue is kept, so a multi-value
                // parameter gets just one string in this stub. Report Viewer keeps every default
                // value of a multi-value parameter.
                XmlElement v = Find(Child(p, "DefaultValue"), "Value");
                r.Parameters.Add(new KeyValuePair<string, string>(p.GetAttribute("Name"), v == null ? null : v.InnerText));
            }
            foreach (XmlElement ds in Children(Child(r.Root, "DataSets"), "DataSet"))
            {
                string name = ds.GetAttribute("Name");
                r.DataSetNames.Add(name);
                Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlElement f in Children(Child(ds, "Fields"), "Field"))
                {
                    XmlElement df = Child(f, "DataField");
                    map[f.GetAttribute("Name")] = df == null ? f.GetAttribute("Name") : df.InnerText;
                }
                r.FieldMaps[name] = map;
            }
            foreach (XmlElement ei in Children(Child(r.Root, "EmbeddedImages"), "EmbeddedImage"))
            {
                XmlElement data = Child(ei, "ImageData");
                if (data != null) r.EmbeddedImages[ei.GetAttribute("Name")] = Convert.FromBase64String(data.InnerText);
            }
            return r;
        }

        public static XmlElement Child(XmlElement e, string name)
        {
            if (e == null) return null;
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement && n.LocalName == name) return (XmlElement)n;
            return null;
        }

        public static IEnumerable<XmlElement> Children(XmlElement e, string name)
        {
            if (e == null) yield break;
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement && (name == null || n.LocalName == name)) yield return (XmlElement)n;
        }

        public static XmlElement Find(XmlElement e, string name)
        {
            if (e == null) return null;
            foreach (XmlNode n in e.GetElementsByTagName("*"))
                if (n.LocalName == name) return (XmlElement)n;
            return null;
        }

        public static string Text(XmlElement e, string name)
        {
            XmlElement c = Child(e, name);
            return c == null ? null : c.InnerText;
        }

        /// <summary>An RDL size ("2.5in", "1cm", "10mm", "12pt", "1pc") in inches.</summary>
        public static float Size(XmlElement e, float dflt)
        {
            return e == null ? dflt : Size(e.InnerText, dflt);
        }

        public static float Size(string s, float dflt)
        {
            if (string.IsNullOrEmpty(s)) return dflt;
            s = s.Trim().ToLowerInvariant();
            int i = 0;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == '-' || s[i] == '+')) i++;
            float v;
            if (!float.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return dflt;
            switch (s.Substring(i).Trim())
            {
                case "cm": return v / 2.54f;
                case "mm": return v / 25.4f;
                case "pt": return v / 72f;
                case "pc": return v / 6f;
                default: return v; // "in"
            }
        }
    }

    internal enum OpKind { Box, Line, Image }

    /// <summary>One thing to draw, in inches from the top left of the page.</summary>
    internal class RdlOp
    {
        public OpKind Kind;
        public RectangleF R;
        public string Text;
        public object Raw;
        /// <summary>
        /// Text ops here start as 宋体 at 10 pt. Report Viewer's default text box font is Arial at 10
        /// pt.
        /// </summary>
        public string Font = "宋体";
        public float Size = 10f;
        public FontStyle Style;
        public Color Fore = Color.Black, Back = Color.Empty;
        public StringAlignment H = StringAlignment.Near, V = StringAlignment.Near;
        public Color[] Border = new Color[4];      // left, top, right, bottom; Empty = no line
        public float[] BorderW = new float[4];
        public float PadL, PadT, PadR, PadB;
        public byte[] Image;
        public string Sizing;
        public RdlOp Clone() { RdlOp o = (RdlOp)MemberwiseClone(); return o; }
    }

    internal class RdlPage
    {
        public float W, H;
        public List<RdlOp> Ops = new List<RdlOp>();
    }

    /// <summary>Evaluation scope: the current row and the rows an aggregate runs over.</summary>
    internal class RdlScope
    {
        public string DataSet;
        public DataRow Row;
        public IList<DataRow> Rows;
        public int Page, Total;
    }

    internal class RdlLayout
    {
        private readonly RdlReport _r;
        private readonly Dictionary<string, DataTable> _sets;
        private readonly Dictionary<string, string> _pars;
        private readonly bool _external;
        private readonly List<string> _warnings;

        public RdlLayout(RdlReport r, Dictionary<string, DataTable> sets, Dictionary<string, string> pars, bool external, List<string> warnings)
        {
            _r = r; _sets = sets; _pars = pars; _external = external; _warnings = warnings;
        }

        public List<RdlPage> Run()
        {
            List<RdlOp> body = new List<RdlOp>();
            RdlScope top = new RdlScope();
            if (_sets.Count > 0) { foreach (string k in _sets.Keys) { top.DataSet = k; break; } top.Rows = RowsOf(top.DataSet); }
            LayoutItems(RdlReport.Child(_r.Body, "ReportItems"), 0, 0, top, body);

            float avail = _r.PageH - _r.MT - _r.MB - _r.HeaderH - _r.FooterH;
            if (avail <= 0.5f) avail = float.MaxValue;
            // Paginate: a group of ops that start on the same line moves to the next page if it would cross the bottom.
            body.Sort((a, b) => a.R.Top.CompareTo(b.R.Top));
            // Pagination here only moves whole lines of ops down a page. Page breaks set on items
            // or groups are never read, and table headers are not repeated on later pages. Report
            // Viewer honours these settings.
            float shift = 0;
            int pageCount = 1;
            for (int i = 0; i < body.Count;)
            {
                int j = i; float top0 = body[i].R.Top, h = 0;
                while (j < body.Count && Math.Abs(body[j].R.Top - top0) < 0.001f) { h = Math.Max(h, body[j].R.Height); j++; }
                float y = top0 + shift;
                int p = avail == float.MaxValue ? 0 : (int)(y / avail);
                if (avail != float.MaxValue && y + h > (p + 1) * avail + 0.001f && h <= avail)
                {
                    shift += (p + 1) * avail - y;
                    p++;
                }
                for (int k = i; k < j; k++) { RectangleF rc = body[k].R; rc.Y += shift; body[k].R = rc; }
                pageCount = Math.Max(pageCount, p + 1);
                i = j;
            }
            List<RdlPage> pages = new List<RdlPage>();
            for (int p = 0; p < pageCount; p++) pages.Add(new RdlPage { W = _r.PageW, H = _r.PageH });
            float bodyTop = _r.MT + _r.HeaderH;
            foreach (RdlOp op in body)
            {
                int p = avail == float.MaxValue ? 0 : Math.Min(pageCount - 1, (int)((op.R.Top + 0.0005f) / avail));
                RectangleF rc = op.R;
                rc.Offset(_r.ML, bodyTop - (avail == float.MaxValue ? 0 : p * avail));
                op.R = rc;
                pages[p].Ops.Add(op);
            }
            if (avail == float.MaxValue && body.Count > 0) // report taller than its page setting allows: one long page
            {
                float bottom = 0;
                foreach (RdlOp op in body) bottom = Math.Max(bottom, op.R.Bottom);
                pages[0].H = Math.Max(_r.PageH, bottom + _r.MB + _r.FooterH);
            }
            for (int p = 0; p < pages.Count; p++)
            {
                RdlScope s = new RdlScope { DataSet = top.DataSet, Rows = top.Rows, Page = p + 1, Total = pages.Count };
                if (_r.Header != null) LayoutItems(RdlReport.Child(_r.Header, "ReportItems"), _r.ML, _r.MT, s, pages[p].Ops);
                if (_r.Footer != null)
                    LayoutItems(RdlReport.Child(_r.Footer, "ReportItems"), _r.ML, pages[p].H - _r.MB - _r.FooterH, s, pages[p].Ops);
            }
            return pages;
        }

        private IList<DataRow> RowsOf(string set)
        {
            DataTable dt;
            List<DataRow> rows = new List<DataRow>();
            if (set != null && _sets.TryGetValue(set, out dt)) foreach (DataRow dr in dt.Rows) rows.Add(dr);
            return rows;
        }

        private RdlScope Region(XmlElement item, RdlScope outer)
        {
            string set = RdlReport.Text(item, "DataSetName") ?? outer.DataSet;
            return new RdlScope { DataSet = set, Rows = RowsOf(set), Page = outer.Page, Total = outer.Total };
        }

        /// <summary>Lays out the items of one container; items below a grown item move down by its growth. Returns the bottom.</summary>
        private float LayoutItems(XmlElement items, float x0, float y0, RdlScope s, List<RdlOp> ops)
        {
            List<XmlElement> list = new List<XmlElement>(RdlReport.Children(items, null));
            list.Sort((a, b) => RdlReport.Size(RdlReport.Child(a, "Top"), 0).CompareTo(RdlReport.Size(RdlReport.Child(b, "Top"), 0)));
            List<float[]> grown = new List<float[]>(); // {original bottom, growth}
            float bottom = y0;
            foreach (XmlElement it in list)
            {
                if (Hidden(it, s)) continue;
                float top = RdlReport.Size(RdlReport.Child(it, "Top"), 0), left = RdlReport.Size(RdlReport.Child(it, "Left"), 0);
                float w = RdlReport.Size(RdlReport.Child(it, "Width"), 1), h = RdlReport.Size(RdlReport.Child(it, "Height"), 0.25f);
                float dy = 0;
                foreach (float[] g in grown) if (top >= g[0] - 0.001f) dy += g[1];
                RectangleF rc = new RectangleF(x0 + left, y0 + top + dy, w, h);
                float used = LayoutItem(it, rc, s, ops);
                if (used > h + 0.001f) grown.Add(new float[] { top + h, used - h });
                bottom = Math.Max(bottom, rc.Top + used);
            }
            return bottom;
        }

        /// <summary>Lays out one item in rc and returns the height it used.</summary>
        private float LayoutItem(XmlElement it, RectangleF rc, RdlScope s, List<RdlOp> ops)
        {
            switch (it.LocalName)
            {
                // A text box keeps its set height even when its text needs more room, so CanGrow
                // has no effect here. Report Viewer grows a CanGrow text box to fit its text.
                case "Textbox":
                    ops.Add(TextOp(it, rc, s));
                    return rc.Height;
                case "Rectangle":
                    {
                        RdlOp box = StyleOp(it, rc, s);
                        ops.Add(box);
                        float b = LayoutItems(RdlReport.Child(it, "ReportItems"), rc.Left, rc.Top, s, ops);
                        float used = Math.Max(rc.Height, b - rc.Top);
                        box.R = new RectangleF(rc.Left, rc.Top, rc.Width, used);
                        return used;
                    }
                case "Line":
                    {
                        RdlOp op = StyleOp(it, rc, s);
                        op.Kind = OpKind.Line;
                        if (op.Border[0].IsEmpty) { op.Border[0] = op.Fore; op.BorderW[0] = 1 / 96f; }
                        ops.Add(op);
                        return Math.Max(rc.Height, 0);
                    }
                case "Image":
                    {
                        RdlOp op = StyleOp(it, rc, s);
                        op.Kind = OpKind.Image;
                        op.Image = ImageBytes(it, s);
                        op.Sizing = RdlReport.Text(it, "Sizing") ?? "AutoSize";
                        ops.Add(op);
                        return rc.Height;
                    }
                case "Table": return LayoutTable(it, rc, Region(it, s), ops);
                case "Tablix": return LayoutTablix(it, rc, Region(it, s), ops);
                case "List":
                    {
                        RdlScope reg = Region(it, s);
                        float y = rc.Top;
                        foreach (DataRow dr in reg.Rows)
                        {
                            RdlScope rs = new RdlScope { DataSet = reg.DataSet, Row = dr, Rows = new[] { dr }, Page = s.Page, Total = s.Total };
                            float b = LayoutItems(RdlReport.Child(it, "ReportItems"), rc.Left, y, rs, ops);
                            y = Math.Max(y + rc.Height, b);
                        }
                        return Math.Max(rc.Height, y - rc.Top);
                    }
                // Items such as Chart, Matrix and Subreport end here and are skipped with a
                // warning. Report Viewer renders them.
                default:
                    _warnings.Add("不支持的报表项 " + it.LocalName + "（" + it.GetAttribute("Name") + "），已跳过。");
                    return rc.Height;
            }
        }

        private float LayoutTable(XmlElement t, RectangleF rc, RdlScope reg, List<RdlOp> ops)
        {
            List<float> cols = new List<float>();
            foreach (XmlElement c in RdlReport.Children(RdlReport.Child(t, "TableColumns"), "TableColumn"))
                cols.Add(RdlReport.Size(RdlReport.Child(c, "Width"), 1));
            float y = rc.Top;
            RdlScope all = new RdlScope { DataSet = reg.DataSet, Rows = reg.Rows, Row = reg.Rows.Count > 0 ? reg.Rows[0] : null, Page = reg.Page, Total = reg.Total };
            y = TableRows(RdlReport.Child(t, "Header"), cols, rc.Left, y, all, ops);
            // One level of TableGroups: group header, details and group footer for each distinct group value.
            XmlElement grp = RdlReport.Child(RdlReport.Child(t, "TableGroups"), "TableGroup");
            // Only the first TableGroup and its first GroupExpression are used. Nested groups,
            // Sorting and Filters are never read, and groups come out in order of first
            // appearance. Report Viewer applies all of these.
            string gexpr = grp == null ? null : RdlReport.Text(RdlReport.Find(grp, "GroupExpressions"), "GroupExpression");
            List<List<DataRow>> groups = new List<List<DataRow>>();
            if (gexpr == null) groups.Add(new List<DataRow>(reg.Rows));
            else
            {
                Dictionary<string, List<DataRow>> byKey = new Dictionary<string, List<DataRow>>();
                foreach (DataRow dr in reg.Rows)
                {
                    string key = Convert.ToString(RdlExpr.Eval(gexpr, new RdlScope { DataSet = reg.DataSet, Row = dr, Rows = new[] { dr } }, this));
                    List<DataRow> l;
                    if (!byKey.TryGetValue(key, out l)) { l = new List<DataRow>(); byKey[key] = l; groups.Add(l); }
                    l.Add(dr);
                }
            }
            foreach (List<DataRow> g in groups)
            {
                RdlScope gs = new RdlScope { DataSet = reg.DataSet, Rows = g, Row = g.Count > 0 ? g[0] : null, Page = reg.Page, Total = reg.Total };
                if (grp != null) y = TableRows(RdlReport.Child(grp, "Header"), cols, rc.Left, y, gs, ops);
                foreach (DataRow dr in g)
                    y = TableRows(RdlReport.Child(t, "Details"), cols, rc.Left, y,
                        new RdlScope { DataSet = reg.DataSet, Row = dr, Rows = new[] { dr }, Page = reg.Page, Total = reg.Total }, ops);
                if (grp != null) y = TableRows(RdlReport.Child(grp, "Footer"), cols, rc.Left, y, gs, ops);
            }
            y = TableRows(RdlReport.Child(t, "Footer"), cols, rc.Left, y, all, ops);
            return y - rc.Top;
        }

        private float TableRows(XmlElement part, List<float> cols, float x0, float y, RdlScope s, List<RdlOp> ops)
        {
            foreach (XmlElement row in RdlReport.Children(RdlReport.Child(part, "TableRows"), "TableRow"))
            {
                if (Hidden(row, s)) continue;
                float h = RdlReport.Size(RdlReport.Child(row, "Height"), 0.25f);
                List<XmlElement> cells = new List<XmlElement>();
                List<int> spans = new List<int>();
                foreach (XmlElement cell in RdlReport.Children(RdlReport.Child(row, "TableCells"), "TableCell"))
                {
                    int span; int.TryParse(RdlReport.Text(cell, "ColSpan") ?? "1", out span);
                    XmlElement ri = RdlReport.Child(cell, "ReportItems");
                    cells.Add(ri == null ? null : RdlReport.Children(ri, null).GetEnumerator().MoveNext() ? First(ri) : null);
                    spans.Add(Math.Max(1, span));
                }
                RowCells(cells, spans, cols, x0, y, h, s, ops);
                y += h;
            }
            return y;
        }

        private static XmlElement First(XmlElement e)
        {
            foreach (XmlElement c in RdlReport.Children(e, null)) return c;
            return null;
        }

        private void RowCells(List<XmlElement> cells, List<int> spans, List<float> cols, float x0, float y, float h, RdlScope s, List<RdlOp> ops)
        {
            float x = x0;
            int c = 0;
            for (int i = 0; i < cells.Count && c < cols.Count; i++)
            {
                float w = 0;
                for (int k = 0; k < spans[i] && c < cols.Count; k++) w += cols[c++];
                if (cells[i] != null && !Hidden(cells[i], s)) LayoutItem(cells[i], new RectangleF(x, y, w, h), s, ops);
                x += w;
            }
        }

        private float LayoutTablix(XmlElement t, RectangleF rc, RdlScope reg, List<RdlOp> ops)
        {
            XmlElement body = RdlReport.Child(t, "TablixBody");
            List<float> cols = new List<float>();
            foreach (XmlElement c in RdlReport.Children(RdlReport.Child(body, "TablixColumns"), "TablixColumn"))
                cols.Add(RdlReport.Size(RdlReport.Child(c, "Width"), 1));
            // Every leaf row under a TablixMember that has a Group repeats once per data row of
            // the region, group header and footer rows included. Group expressions never split the
            // rows, and the column hierarchy and RowSpan are ignored. Report Viewer groups a
            // Tablix by its expressions.
            List<bool> repeat = new List<bool>();
            Leaves(RdlReport.Child(RdlReport.Child(t, "TablixRowHierarchy"), "TablixMembers"), false, repeat);
            float y = rc.Top;
            RdlScope all = new RdlScope { DataSet = reg.DataSet, Rows = reg.Rows, Row = reg.Rows.Count > 0 ? reg.Rows[0] : null, Page = reg.Page, Total = reg.Total };
            int r = 0;
            foreach (XmlElement row in RdlReport.Children(RdlReport.Child(body, "TablixRows"), "TablixRow"))
            {
                float h = RdlReport.Size(RdlReport.Child(row, "Height"), 0.25f);
                List<XmlElement> cells = new List<XmlElement>();
                List<int> spans = new List<int>();
                foreach (XmlElement cell in RdlReport.Children(RdlReport.Child(row, "TablixCells"), "TablixCell"))
                {
                    XmlElement cc = RdlReport.Child(cell, "CellContents");
                    int span; int.TryParse(RdlReport.Text(cc, "ColSpan") ?? "1", out span);
                    XmlElement item = null;
                    foreach (XmlElement e in RdlReport.Children(cc, null)) if (e.LocalName != "ColSpan" && e.LocalName != "RowSpan") { item = e; break; }
                    cells.Add(item);
                    spans.Add(Math.Max(1, span));
                }
                bool rep = r < repeat.Count && repeat[r];
                if (rep)
                    foreach (DataRow dr in reg.Rows)
                    {
                        RowCells(cells, spans, cols, rc.Left, y, h, new RdlScope { DataSet = reg.DataSet, Row = dr, Rows = new[] { dr }, Page = reg.Page, Total = reg.Total }, ops);
                        y += h;
                    }
                else { RowCells(cells, spans, cols, rc.Left, y, h, all, ops); y += h; }
                r++;
            }
            return y - rc.Top;
        }

        private static void Leaves(XmlElement members, bool grouped, List<bool> repeat)
        {
            foreach (XmlElement m in RdlReport.Children(members, "TablixMember"))
            {
                bool g = grouped || RdlReport.Child(m, "Group") != null;
                XmlElement sub = RdlReport.Child(m, "TablixMembers");
                if (sub != null) Leaves(sub, g, repeat);
                else repeat.Add(g);
            }
        }

        private bool Hidden(XmlElement it, RdlScope s)
        {
            string h = RdlReport.Text(RdlReport.Child(it, "Visibility"), "Hidden");
            if (h == null) return false;
            object v = RdlExpr.Eval(h, s, this);
            return v is bool ? (bool)v : string.Equals(Convert.ToString(v), "true", StringComparison.OrdinalIgnoreCase);
        }

        internal string Param(string name)
        {
            string v;
            return _pars.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>Field value from the scope row; outside a row, from the first row of a data set with that field.</summary>
        internal object Field(string name, RdlScope s, DataRow row)
        {
            // Outside a row, a field gives the first-row value of any data set that has the
            // column. Report Viewer rejects a field outside a data region without a data set
            // aggregate when the report has several data sets.
            if (row == null) row = s.Row;
            if (row != null)
            {
                string col = Column(s.DataSet, name);
                if (row.Table.Columns.Contains(col)) return row[col];
            }
            foreach (KeyValuePair<string, DataTable> kv in _sets)
            {
                string col = Column(kv.Key, name);
                if (kv.Value.Columns.Contains(col) && kv.Value.Rows.Count > 0) return kv.Value.Rows[0][col];
            }
            return null;
        }

        private string Column(string set, string field)
        {
            Dictionary<string, string> map;
            string col;
            if (set != null && _r.FieldMaps.TryGetValue(set, out map) && map.TryGetValue(field, out col)) return col;
            return field;
        }

        internal IList<DataRow> ScopeRows(string set, RdlScope s)
        {
            return set == null || string.Equals(set, s.DataSet, StringComparison.OrdinalIgnoreCase) ? s.Rows ?? RowsOf(s.DataSet) : RowsOf(set);
        }

        private RdlOp StyleOp(XmlElement it, RectangleF rc, RdlScope s)
        {
            RdlOp op = new RdlOp { Kind = OpKind.Box, R = rc };
            ApplyStyle(op, RdlReport.Child(it, "Style"), s);
            return op;
        }

        private RdlOp TextOp(XmlElement tb, RectangleF rc, RdlScope s)
        {
            RdlOp op = StyleOp(tb, rc, s);
            XmlElement para = RdlReport.Find(tb, "Paragraph");
            StringBuilder sb = new StringBuilder();
            object raw = null;
            string fmt = StyleText(RdlReport.Child(tb, "Style"), "Format", s);
            if (para == null)
            {
                raw = RdlExpr.Eval(RdlReport.Text(tb, "Value"), s, this);
                sb.Append(RdlExpr.Format(raw, fmt));
            }
            else
            {
                bool firstRun = true;
                foreach (XmlElement p in RdlReport.Children(RdlReport.Child(tb, "Paragraphs"), "Paragraph"))
                {
                    if (sb.Length > 0 || !firstRun) sb.Append("\n");
                    ApplyStyle(op, RdlReport.Child(p, "Style"), s);
                    foreach (XmlElement run in RdlReport.Children(RdlReport.Child(p, "TextRuns"), "TextRun"))
                    {
                        XmlElement rs = RdlReport.Child(run, "Style");
                        if (firstRun) ApplyStyle(op, rs, s);
                        raw = RdlExpr.Eval(RdlReport.Text(run, "Value"), s, this);
                        sb.Append(RdlExpr.Format(raw, StyleText(rs, "Format", s) ?? fmt));
                        firstRun = false;
                    }
                }
            }
            op.Text = sb.ToString();
            op.Raw = raw;
            return op;
        }

        private string StyleText(XmlElement style, string name, RdlScope s)
        {
            string v = RdlReport.Text(style, name);
            return v == null ? null : Convert.ToString(RdlExpr.Eval(v, s, this));
        }

        private void ApplyStyle(RdlOp op, XmlElement st, RdlScope s)
        {
            if (st == null) return;
            string v;
            if ((v = StyleText(st, "FontFamily", s)) != null) op.Font = v;
            if ((v = StyleText(st, "FontSize", s)) != null) op.Size = RdlReport.Size(v, 10 / 72f) * 72f;
            if ((v = StyleText(st, "FontWeight", s)) != null)
                op.Style = (v == "Bold" || v == "Bolder" || v == "ExtraBold" || v == "Heavy" || v == "SemiBold" || v == "700" || v == "800" || v == "900")
                    ? op.Style | FontStyle.Bold : op.Style & ~FontStyle.Bold;
            if ((v = StyleText(st, "FontStyle", s)) != null && v == "Italic") op.Style |= FontStyle.Italic;
            if ((v = StyleText(st, "TextDecoration", s)) != null && v == "Underline") op.Style |= FontStyle.Underline;
            if ((v = StyleText(st, "Color", s)) != null) op.Fore = ColorOf(v, op.Fore);
            if ((v = StyleText(st, "BackgroundColor", s)) != null) op.Back = ColorOf(v, op.Back);
            if ((v = StyleText(st, "TextAlign", s)) != null)
                op.H = v == "Center" ? StringAlignment.Center : v == "Right" ? StringAlignment.Far : StringAlignment.Near;
            if ((v = StyleText(st, "VerticalAlign", s)) != null)
                op.V = v == "Middle" ? StringAlignment.Center : v == "Bottom" ? StringAlignment.Far : StringAlignment.Near;
            op.PadL = RdlReport.Size(StyleText(st, "PaddingLeft", s), op.PadL);
            op.PadT = RdlReport.Size(StyleText(st, "PaddingTop", s), op.PadT);
            op.PadR = RdlReport.Size(StyleText(st, "PaddingRight", s), op.PadR);
            op.PadB = RdlReport.Size(StyleText(st, "PaddingBottom", s), op.PadB);
            // 2005 schema: BorderStyle/BorderColor/BorderWidth each with Default, Left, Top, Right, Bottom.
            string[] sides = { "Left", "Top", "Right", "Bottom" };
            XmlElement bs = RdlReport.Child(st, "BorderStyle"), bc = RdlReport.Child(st, "BorderColor"), bw = RdlReport.Child(st, "BorderWidth");
            if (bs != null)
                for (int i = 0; i < 4; i++)
                    Edge(op, i, StyleText(bs, sides[i], s) ?? StyleText(bs, "Default", s),
                        bc == null ? null : StyleText(bc, sides[i], s) ?? StyleText(bc, "Default", s),
                        bw == null ? null : StyleText(bw, sides[i], s) ?? StyleText(bw, "Default", s));
            // 2008 schema: Border, LeftBorder, TopBorder... each with Style, Color, Width.
            XmlElement all = RdlReport.Child(st, "Border");
            for (int i = 0; i < 4; i++)
            {
                XmlElement b = RdlReport.Child(st, sides[i] + "Border");
                if (all == null && b == null) continue;
                Edge(op, i, (b == null ? null : StyleText(b, "Style", s)) ?? StyleText(all, "Style", s),
                    (b == null ? null : StyleText(b, "Color", s)) ?? StyleText(all, "Color", s),
                    (b == null ? null : StyleText(b, "Width", s)) ?? StyleText(all, "Width", s));
            }
        }

        private static void Edge(RdlOp op, int i, string style, string color, string width)
        {
            if (style == null) return;
            if (style == "None") { op.Border[i] = Color.Empty; return; }
            op.Border[i] = ColorOf(color, Color.Black);
            op.BorderW[i] = RdlReport.Size(width, 1 / 72f);
        }

        private static Color ColorOf(string v, Color dflt)
        {
            if (string.IsNullOrEmpty(v) || v == "Transparent") return v == "Transparent" ? Color.Empty : dflt;
            try { return ColorTranslator.FromHtml(v); } catch (Exception) { return dflt; }
        }

        private byte[] ImageBytes(XmlElement img, RdlScope s)
        {
            string source = RdlReport.Text(img, "Source") ?? "Embedded";
            object v = RdlExpr.Eval(RdlReport.Text(img, "Value"), s, this);
            if (v is byte[]) return (byte[])v;
            string name = Convert.ToString(v);
            if (string.IsNullOrEmpty(name)) return null;
            byte[] data;
            if (source == "Embedded") return _r.EmbeddedImages.TryGetValue(name, out data) ? data : null;
            if (source == "External")
            {
                if (!_external) { _warnings.Add("未启用外部图像，图像 " + name + " 未显示。"); return null; }
                string path = name.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(name).LocalPath : name;
                if (File.Exists(path)) return File.ReadAllBytes(path);
                _warnings.Add("找不到外部图像 " + name + "。");
            }
            return null;
        }
    }

    /// <summary>The small part of the RDL expression language that report templates use.</summary>
    internal static class RdlExpr
    {
        /// <summary>
        /// Only &amp; concatenation is parsed here. Other operators, Visual Basic functions and
        /// Code calls are not evaluated, whereas Report Viewer runs the whole expression as Visual
        /// Basic.
        /// </summary>
        public static object Eval(string expr, RdlScope s, RdlLayout l)
        {
            if (expr == null) return null;
            if (!expr.StartsWith("=")) return expr;
            List<string> parts = Split(expr.Substring(1).Trim(), '&');
            if (parts.Count == 1) return Term(parts[0], s, l);
            StringBuilder sb = new StringBuilder();
            foreach (string p in parts) sb.Append(Convert.ToString(Term(p, s, l), CultureInfo.CurrentCulture));
            return sb.ToString();
        }

        public static string Format(object v, string fmt)
        {
            if (v == null || v is DBNull) return "";
            // Formatting uses the current thread culture. Report Viewer formats with the report's
            // Language setting.
            if (!string.IsNullOrEmpty(fmt) && v is IFormattable)
                try { return ((IFormattable)v).ToString(fmt, CultureInfo.CurrentCulture); } catch (FormatException) { }
            return Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        /// <summary>Splits on a separator outside quotes and brackets.</summary>
        private static List<string> Split(string e, char sep)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            bool quote = false;
            for (int i = 0; i < e.Length; i++)
            {
                char c = e[i];
                if (c == '"') quote = !quote;
                else if (!quote && c == '(') depth++;
                else if (!quote && c == ')') depth--;
                else if (!quote && depth == 0 && c == sep) { parts.Add(e.Substring(start, i - start).Trim()); start = i + 1; }
            }
            parts.Add(e.Substring(start).Trim());
            return parts;
        }

        private static object Term(string t, RdlScope s, RdlLayout l)
        {
            while (t.StartsWith("(") && t.EndsWith(")") && Split(t.Substring(1, t.Length - 2), ',').Count == 1 && Balanced(t.Substring(1, t.Length - 2)))
                t = t.Substring(1, t.Length - 2).Trim();
            if (t.Length == 0) return null;
            if (t.StartsWith("\"") && t.EndsWith("\"") && t.Length >= 2) return t.Substring(1, t.Length - 2).Replace("\"\"", "\"");
            decimal d;
            if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            string name;
            // A member reference ends at its first dot, and anything after it is dropped. So
            // "=Fields!Qty.Value * 2" gives the Qty value, and Parameters!P.Label gives the
            // parameter's value rather than its label as in Report Viewer.
            if (Member(t, "Fields!", out name)) return l.Field(name, s, null);
            if (Member(t, "Parameters!", out name)) return l.Param(name);
            if (t.StartsWith("Globals!", StringComparison.OrdinalIgnoreCase))
            {
                string g = t.Substring(8);
                if (g.StartsWith("PageNumber")) return s.Page;
                if (g.StartsWith("TotalPages")) return s.Total;
                // ExecutionTime is read again on each evaluation here, so two text boxes can show
                // different times. In Report Viewer it is fixed when processing starts.
                if (g.StartsWith("ExecutionTime")) return DateTime.Now;
                return "";
            }
            int open = t.IndexOf('(');
            if (open > 0 && t.EndsWith(")"))
            {
                string fn = t.Substring(0, open).Trim();
                List<string> args = Split(t.Substring(open + 1, t.Length - open - 2), ',');
                return Call(fn, args, s, l);
            }
            return null;
        }

        private static bool Balanced(string e)
        {
            int depth = 0; bool quote = false;
            foreach (char c in e)
            {
                if (c == '"') quote = !quote;
                else if (!quote && c == '(') depth++;
                else if (!quote && c == ')' && --depth < 0) return false;
            }
            return depth == 0;
        }

        private static bool Member(string t, string prefix, out string name)
        {
            name = null;
            if (!t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
            name = t.Substring(prefix.Length);
            int dot = name.IndexOf('.');
            if (dot >= 0) name = name.Substring(0, dot);
            return true;
        }

        private static object Call(string fn, List<string> args, RdlScope s, RdlLayout l)
        {
            switch (fn.ToLowerInvariant())
            {
                case "now": return DateTime.Now;
                case "today": return DateTime.Today;
                case "format":
                    return Format(Term(args[0], s, l), args.Count > 1 ? Convert.ToString(Term(args[1], s, l)) : null);
                case "cstr": return Convert.ToString(Term(args[0], s, l));
                // Only the chosen branch is evaluated. A non-Boolean condition counts as true
                // unless it is null, empty or "0". Visual Basic's IIf, which Report Viewer runs,
                // evaluates both branches and converts the condition by VB rules.
                case "iif":
                    {
                        object c = Term(args[0], s, l);
                        bool b = c is bool ? (bool)c : c != null && !(c is DBNull) && Convert.ToString(c) != "" && Convert.ToString(c) != "0";
                        return Term(args[b ? 1 : 2], s, l);
                    }
            }
            // Aggregates over the scope rows, or over the data set named in the second argument.
            string set = args.Count > 1 ? Convert.ToString(Term(args[1], s, l)) : null;
            IList<DataRow> rows = l.ScopeRows(set, s);
            string f = fn.ToLowerInvariant();
            if (f == "countrows") return rows.Count;
            List<object> vals = new List<object>();
            foreach (DataRow dr in rows)
            {
                RdlScope rs = new RdlScope { DataSet = set ?? s.DataSet, Row = dr, Rows = new[] { dr }, Page = s.Page, Total = s.Total };
                vals.Add(Term(args[0], rs, l));
            }
            switch (f)
            {
                case "first": return vals.Count > 0 ? vals[0] : null;
                case "last": return vals.Count > 0 ? vals[vals.Count - 1] : null;
                case "count": return vals.FindAll(v => v != null && !(v is DBNull)).Count;
                case "sum":
                case "avg":
                case "max":
                case "min":
                    {
                        decimal sum = 0, max = decimal.MinValue, min = decimal.MaxValue;
                        int n = 0;
                        foreach (object v in vals)
                        {
                            if (v == null || v is DBNull) continue;
                            decimal d;
                            try { d = Convert.ToDecimal(v, CultureInfo.InvariantCulture); } catch (Exception) { continue; }
                            sum += d; n++; max = Math.Max(max, d); min = Math.Min(min, d);
                        }
                        if (f == "sum") return sum;
                        if (n == 0) return null;
                        return f == "avg" ? sum / n : f == "max" ? max : min;
                    }
            }
            // Any other function, such as RowNumber or Left, ends here as null after its first
            // argument has been evaluated over the rows. Report Viewer evaluates these functions.
            return null;
        }
    }
}
