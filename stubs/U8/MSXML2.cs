// Stand-in for Microsoft XML's MSXML2.XMLHTTPClass (COM): open/send/responseText over HttpWebRequest.
using System.IO;
using System.Net;
using System.Text;

namespace MSXML2
{
    public class XMLHTTPClass
    {
        private HttpWebRequest _req;
        public string responseText { get; private set; }

        /// <summary>
        /// varAsync, bstrUser and bstrPassword are ignored here; MSXML uses them for asynchronous
        /// sending and credentials.
        /// </summary>
        public void open(string bstrMethod, string bstrUrl, object varAsync, object bstrUser, object bstrPassword)
        {
            _req = (HttpWebRequest)WebRequest.Create(bstrUrl);
            _req.Method = bstrMethod;
        }

        public void send(object varBody)
        {
            byte[] data = Encoding.UTF8.GetBytes(varBody == null ? "" : varBody.ToString());
            _req.ContentLength = data.Length;
            using (Stream s = _req.GetRequestStream()) s.Write(data, 0, data.Length);
            using (WebResponse rsp = _req.GetResponse())
            using (StreamReader r = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                responseText = r.ReadToEnd();
        }
    }
}
