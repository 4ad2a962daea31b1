// Stand-in for the e-commerce logistics (warehouse) gateway that 物流接口 (YTZTest) posts to (sysvar 3350; no
// access to the real one): a form POST of logistics_interface (the document XML) and data_digest (Base64 of
// MD5 over the XML and the company's key, sysvar 3351), both URL-encoded as GBK. It keeps the products,
// orders and receipts it accepted and refuses a wrong digest or an order/receipt code it already has.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace OutsideApis
{
    public class YtzGateway : StandIn
    {
        private readonly string _key;
        /// <summary>The accepted documents: ProductInfo, OrderInfo or AsnInfo.</summary>
        public readonly List<XElement> Docs = new List<XElement>();

        public YtzGateway(int port, string key) : base(port) { _key = key; }

        protected override string ContentType { get { return "text/xml; charset=utf-8"; } }

        protected override string Answer(Request req)
        {
            var form = HttpUtility.ParseQueryString(req.Body, Encoding.GetEncoding("GBK"));
            string xml = form["logistics_interface"] ?? "";
            string sign = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(xml + _key)));
            if (sign != form["data_digest"]) return Reply("sign error");
            XElement doc = XElement.Parse(xml);
            string code = (string)doc.Element("orderCode") ?? (string)doc.Element("asnCode");
            lock (Docs)
            {
                if (code != null && Docs.Any(d => d.Name == doc.Name && ((string)d.Element("orderCode") ?? (string)d.Element("asnCode")) == code))
                    return Reply("duplicate " + code);
                Docs.Add(doc);
            }
            return Reply(null);
        }

        private static string Reply(string error)
        {
            return new XElement("response", new XElement("Success", error == null ? "true" : "false"),
                new XElement("ErrorMessage", error ?? "")).ToString();
        }
    }
}
