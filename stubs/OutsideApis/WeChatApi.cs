// Stand-in for the WeChat official-account API (api.weixin.qq.com, reached through the client's WXURL setting):
// issues an access token for the account's appid+secret (cgi-bin/token) and answers the material counts and the
// paged material and draft lists (one item per offset, newest first) from the images and articles added to it.
// Also the mini-programs' side (a token for the appid+secret of one in MiniApps; wxaapi/newtmpl/gettemplate lists
// its Templates) and WeChat Work's (qyapi cgi-bin/gettoken: a token per corpid+corpsecret of Corps).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideApis
{
    public class WeChatApi : StandIn
    {
        public readonly string AppId, Secret;
        /// <summary>Permanent images and articles, and drafts: media_id, name/title, url, update_time (Unix seconds).</summary>
        public readonly List<JObject> Images = new List<JObject>(), News = new List<JObject>(), Drafts = new List<JObject>();
        private readonly string _token = Guid.NewGuid().ToString("N");
        /// <summary>Mini-programs: appid → secret; their private message templates (priTmplId, title, content, example, type).</summary>
        public readonly Dictionary<string, string> MiniApps = new Dictionary<string, string>();
        public readonly List<JObject> Templates = new List<JObject>();
        /// <summary>WeChat Work applications: "corpid secret" pairs.</summary>
        public readonly List<string> Corps = new List<string>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public WeChatApi(int port, string appId, string secret) : base(port) { AppId = appId; Secret = secret; }

        protected override string Answer(Request req)
        {
            if (req.Path == "/cgi-bin/token")
            {
                string mini;
                if (MiniApps.TryGetValue(req.Arg("appid") ?? "", out mini))
                    return mini == req.Arg("secret") ? Issue("mini " + req.Arg("appid")) : Fail(40125, "invalid appsecret");
                if (req.Arg("appid") != AppId || req.Arg("secret") != Secret) return Fail(40013, "invalid appid");
                return new JObject { ["access_token"] = _token, ["expires_in"] = 7200 }.ToString();
            }
            if (req.Path == "/cgi-bin/gettoken")
            {
                if (!Corps.Contains(req.Arg("corpid") + " " + req.Arg("corpsecret"))) return Fail(40001, "invalid secret");
                return Issue("corp " + req.Arg("corpid") + " " + req.Arg("corpsecret"), 0);
            }
            if (req.Path == "/wxaapi/newtmpl/gettemplate")
            {
                string owner;
                if (!_tokens.TryGetValue(req.Arg("access_token") ?? "", out owner) || !owner.StartsWith("mini "))
                    return Fail(40001, "invalid credential, access_token is invalid or not latest");
                return new JObject { ["errcode"] = 0, ["errmsg"] = "ok", ["data"] = new JArray(Templates.ToArray()) }.ToString();
            }
            if (req.Arg("access_token") != _token) return Fail(40001, "invalid credential, access_token is invalid or not latest");
            JObject q = JObject.Parse(string.IsNullOrEmpty(req.Body) ? "{}" : req.Body);
            switch (req.Path)
            {
                case "/cgi-bin/draft/count":
                    return new JObject { ["total_count"] = Drafts.Count }.ToString();
                case "/cgi-bin/material/get_materialcount":
                    return new JObject { ["voice_count"] = 0, ["video_count"] = 0, ["image_count"] = Images.Count, ["news_count"] = News.Count }.ToString();
                case "/cgi-bin/draft/batchget":
                    return Page(Drafts, q, Article);
                case "/cgi-bin/material/batchget_material":
                    if ((string)q["type"] == "image") return Page(Images, q, i => i);
                    if ((string)q["type"] == "news") return Page(News, q, Article);
                    return Fail(40007, "invalid media type");
            }
            return Fail(404, "api not found");
        }

        /// <summary>count items from offset, newest first, as the list endpoints page them.</summary>
        private static string Page(List<JObject> all, JObject q, Func<JObject, JObject> shape)
        {
            int offset = (int?)q["offset"] ?? 0, count = (int?)q["count"] ?? 20;
            if (count < 1 || count > 20) return Fail(40009, "invalid count");
            JObject[] items = all.OrderByDescending(i => (long?)i["update_time"] ?? 0).Skip(offset).Take(count).Select(shape).ToArray();
            return new JObject { ["total_count"] = all.Count, ["item_count"] = items.Length, ["item"] = new JArray(items) }.ToString();
        }

        /// <summary>An article list entry: its one article inside content.news_item.</summary>
        private static JObject Article(JObject a)
        {
            JObject article = new JObject { ["title"] = a["title"], ["url"] = a["url"] };
            return new JObject
            {
                ["media_id"] = a["media_id"], ["update_time"] = a["update_time"],
                ["content"] = new JObject { ["news_item"] = new JArray(article), ["update_time"] = a["update_time"] }
            };
        }

        /// <summary>A new token for owner (an errcode goes with WeChat Work's answers).</summary>
        private string Issue(string owner, int? errcode = null)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (_tokens) _tokens[token] = owner;
            JObject r = new JObject { ["access_token"] = token, ["expires_in"] = 7200 };
            if (errcode != null) { r["errcode"] = errcode; r["errmsg"] = "ok"; }
            return r.ToString();
        }

        private static string Fail(int code, string msg) { return new JObject { ["errcode"] = code, ["errmsg"] = msg }.ToString(); }
    }
}
