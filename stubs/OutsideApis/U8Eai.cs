// Stand-in for Yonyou U8's EAI import service (u8eai/import.asp: ufinterface XML POST): keeps the documents
// added to it, answers Query by code, and audits (u8api verify) a voucher it holds.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OutsideApis
{
    public class U8Eai : StandIn
    {
        /// <summary>Posted documents by U8 id: roottag, code, the document XML, audited flag.</summary>
        public readonly List<U8Doc> Docs = new List<U8Doc>();
        private int _next = 1000;

        public U8Eai(int port) : base(port) { }

        /// <summary>The setting value (sysvar 3330) the client posts to.</summary>
        public string ImportUrl { get { return Url + "u8eai/import.asp"; } }

        protected override string ContentType { get { return "text/xml; charset=utf-8"; } }

        protected override string Answer(Request req)
        {
            XElement ui = XDocument.Parse(req.Body).Root;
            string root = ((string)ui.Attribute("roottag") ?? "").ToLower(), proc = ((string)ui.Attribute("proc") ?? "").ToLower();
            if (root == "u8api" && proc == "verify") return Verify(ui);
            if (proc == "query") return Query(ui, root);
            if (proc == "add") return Add(ui, root);
            return Item("", "1", "不支持的操作 " + root + "." + proc, null);
        }

        private string Add(XElement ui, string root)
        {
            XElement doc = ui.Elements().First();
            string code = (string)doc.Descendants("code").FirstOrDefault() ?? "";
            string id = (string)doc.Descendants("id").FirstOrDefault() ?? "";
            lock (Docs)
            {
                // Codes are unique only within one roottag, so the same code under two roottags is
                // accepted twice.
                if (Docs.Any(d => d.RootTag == root && d.Code == code)) return Item(id, "1", "单据号 " + code + " 已存在", null);
                U8Doc u = new U8Doc { U8Id = (_next++).ToString(), RootTag = root, Code = code, Xml = doc };
                Docs.Add(u);
                return Item(id, "0", "", u.U8Id);
            }
        }

        private string Query(XElement ui, string root)
        {
            // Only the first field's value is matched, whatever its name; no match gives an empty
            // ufinterface.
            string code = (string)ui.Descendants("field").Select(f => f.Attribute("value")).FirstOrDefault();
            XElement res = new XElement("ufinterface", new XAttribute("roottag", root));
            lock (Docs)
                foreach (U8Doc d in Docs.Where(d => d.RootTag == root && d.Code == code))
                    res.Add(new XElement(root, new XElement("header", new XElement("id", d.U8Id), new XElement("code", d.Code))));
            return res.ToString();
        }

        private string Verify(XElement ui)
        {
            string id = ui.Descendants("param").Where(p => (string)p.Attribute("name") == "VouchId").Select(p => (string)p.Attribute("value")).FirstOrDefault();
            U8Doc d;
            lock (Docs) d = Docs.FirstOrDefault(x => x.U8Id == id);
            // Verify sets Audited on any held document with that id, whatever its roottag.
            if (d != null) d.Audited = true;
            XElement ret = new XElement("u8apireturn", new XAttribute("issuccess", d != null ? "true" : "false"));
            if (d == null) ret.Add(new XElement("error", "单据 " + id + " 不存在"));
            return new XElement("ufinterface", ret).ToString();
        }

        private static string Item(string key, string succeed, string dsc, string u8key)
        {
            XElement item = new XElement("item", new XAttribute("key", key), new XAttribute("succeed", succeed), new XAttribute("dsc", dsc));
            if (u8key != null) item.Add(new XAttribute("u8key", u8key));
            return new XElement("ufinterface", item).ToString();
        }
    }

    public class U8Doc
    {
        public string U8Id, RootTag, Code;
        public XElement Xml;
        public bool Audited;
    }
}
