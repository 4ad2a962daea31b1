// Stand-in for the Jolimark (映美云) cloud print API (…/mcp/v2/sys/*; no access to the real one): issues an access
// token for an app id whose MD5 signature matches the app key, and takes PrintFile jobs for the printers it knows.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    /// <summary>
    /// GetAccessToken hands out one token, fixed for the object's lifetime, when app_id and the MD5
    /// sign match. PrintFile needs that token and a device listed in Devices. An offline device
    /// answers return_code 0 with a printer_state entry and adds no job. An online device adds a
    /// Job holding the base64-decoded bill_content.
    /// </summary>
    public class JolimarkCloud : StandIn
    {
        public class Job { public string Device, OrderId; public byte[] File; public int Width, Height; }

        public readonly string AppId, AppKey;
        /// <summary>Printers by device id: true when online.</summary>
        public readonly Dictionary<string, bool> Devices = new Dictionary<string, bool>();
        public readonly List<Job> Jobs = new List<Job>();
        private readonly string _token = Guid.NewGuid().ToString("N");

        public JolimarkCloud(int port, string appId, string appKey) : base(port) { AppId = appId; AppKey = appKey; }

        protected override string Answer(Request req)
        {
            if (req.Path.EndsWith("/mcp/v2/sys/GetAccessToken")) return Token(HttpUtility.ParseQueryString(req.Query ?? ""));
            if (req.Path.EndsWith("/mcp/v2/sys/PrintFile") && req.Method == "POST") return Print(HttpUtility.ParseQueryString(req.Body ?? ""));
            return Result(404, "接口不存在", null);
        }

        /// <summary>sign = upper MD5 of "app_id=..&amp;sign_type=MD5&amp;time_stamp=..&amp;key=&lt;app key&gt;".</summary>
        private string Token(NameValueCollection q)
        {
            if (q["app_id"] != AppId) return Result(10001, "app_id 不存在", null);
            string text = "app_id=" + q["app_id"] + "&sign_type=" + q["sign_type"] + "&time_stamp=" + q["time_stamp"] + "&key=" + AppKey;
            StringBuilder md5 = new StringBuilder();
            using (MD5 h = MD5.Create())
                foreach (byte b in h.ComputeHash(Encoding.UTF8.GetBytes(text))) md5.Append(b.ToString("X2"));
            if (q["sign_type"] != "MD5" || q["sign"] != md5.ToString()) return Result(10002, "签名错误", null);
            return Result(0, "", new JObject { ["access_token"] = _token, ["expires_in"] = 7200 });
        }

        private string Print(NameValueCollection f)
        {
            if (f["app_id"] != AppId || f["access_token"] != _token) return Result(10003, "access_token 无效", null);
            string device = f["device_ids"];
            bool online;
            lock (Devices) if (!Devices.TryGetValue(device ?? "", out online)) return Result(20001, "打印机 " + device + " 未绑定", null);
            if (!online) return Result(0, "", null, new JArray(new JObject { ["device_id"] = device, ["state"] = "打印机离线" }));
            Job job = new Job { Device = device, OrderId = f["cus_orderid"], File = Convert.FromBase64String(f["bill_content"] ?? ""),
                Width = int.Parse(f["paper_width"] ?? "0"), Height = int.Parse(f["paper_height"] ?? "0") };
            lock (Jobs) Jobs.Add(job);
            return Result(0, "", new JObject { ["cus_orderid"] = job.OrderId });
        }

        private static string Result(int code, string msg, JObject data, JArray printerState = null)
        {
            JObject o = new JObject { ["return_code"] = code, ["return_msg"] = msg };
            if (data != null) o["return_data"] = data;
            if (printerState != null) o["printer_state"] = printerState;
            return o.ToString();
        }
    }
}
