// Stand-in for the WeChat official-account API (api.weixin.qq.com, reached through the client's WXURL setting):
// issues an access token for the account's appid+secret (cgi-bin/token) and answers the material counts and the
// paged material and draft lists (one item per offset, newest first) from the images and articles added to it.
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

        public WeChatApi(int port, string appId, string secret) : base(port) { AppId = appId; Secret = secret; }

        protected override string Answer(Request req)
        {
            if (req.Path == "/cgi-bin/token")
            {
                if (req.Arg("appid") != AppId || req.Arg("secret") != Secret) return Fail(40013, "invalid appid");
                return new JObject { ["access_token"] = _token, ["expires_in"] = 7200 }.ToString();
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

        private static string Fail(int code, string msg) { return new JObject { ["errcode"] = code, ["errmsg"] = msg }.ToString(); }
    }
}
