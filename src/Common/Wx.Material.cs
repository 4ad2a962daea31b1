using Newtonsoft.Json;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 素材/草稿分页请求体：{type, offset, count}. type ("image" / "news") is left out when null,
    /// as the draft list takes only offset and count.
    /// </summary>
    public class wx_newsin
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string type;
        public int offset;
        /// <summary>每次取一条（只读 item[0]）。</summary>
        public int count = 1;
    }

    /// <summary>图片素材列表（item 为空表示接口出错，错误见 wx_result）。</summary>
    public class wx_image
    {
        public int total_count;
        public int item_count;
        public wx_imageitem[] item;
    }

    public class wx_imageitem
    {
        public string media_id;
        public string name;
        public string url;
        /// <summary>Unix 时间（秒）。</summary>
        public long update_time;
    }

    /// <summary>图文素材/草稿列表（item 为空表示接口出错，错误见 wx_result）。</summary>
    public class wx_news
    {
        public int total_count;
        public int item_count;
        public wx_newsitem[] item;
    }

    public class wx_newsitem
    {
        public string media_id;
        public wx_newscontent content;
        /// <summary>Unix 时间（秒）。</summary>
        public long update_time;
    }

    public class wx_newscontent
    {
        public wx_newsarticle[] news_item;
        public long create_time;
        public long update_time;
    }

    public class wx_newsarticle
    {
        public string title;
        public string author;
        public string digest;
        public string content;
        public string content_source_url;
        public string thumb_media_id;
        public string thumb_url;
        public string url;
    }
}
