/*
 * Field-for-field shapes for token, user, message, template and media-count JSON payloads. Most
 * are bare public fields. wx_sendmass adds DataContract rules so unset parts are dropped. wx_temp
 * assembles its own JSON through LitJson: add fills the data object, and ToString then embeds it.
 */
using LitJson;
using System.Runtime.Serialization;

namespace Normetro.Frame.Common
{
    public class wx_token
    {
        public string access_token;
        public int expires_in;
        public string errmsg;
    }

    public class wx_authtoken
    {
        public string access_token;
        public string expires_in;
        public string refresh_token;
        public string openid;
        public string scope;
    }

    public class wx_authuser
    {
        public string openid;
        public string nickname;
        public string sex;
        public string province;
        public string city;
        public string country;
        public string headimgurl;
    }

    public class wx_send
    {
        public string touser;
        public string msgtype;
        public wx_sendtext text;
        public wx_sendnews mpnews;
    }

    /// <summary>
    /// Under a DataContract serializer, members marked EmitDefaultValue false are left out while
    /// null, so only the target and content kind actually set appear. msgtype and
    /// send_ignore_reprin are written even at their defaults.
    /// </summary>
    [DataContract]
    public class wx_sendmass
    {
        [DataMember(EmitDefaultValue = false)]
        public wx_sendfilter filter;
        [DataMember(EmitDefaultValue = false)]
        public string[] touser;
        [DataMember(EmitDefaultValue = true)]
        public string msgtype;
        [DataMember(EmitDefaultValue = false)]
        public wx_sendtext text;
        [DataMember(EmitDefaultValue = false)]
        public wx_sendnews mpnews;
        [DataMember(EmitDefaultValue = false)]
        public wx_sendimage images;
        [DataMember(EmitDefaultValue = true)]
        public int send_ignore_reprin = 0;
    }

    public class wx_sendfilter
    {
        /// <summary>
        /// Starts true, so a filter created without changes carries is_to_all true.
        /// </summary>
        public bool is_to_all = true;
    }

    public class wx_sendimage
    {
        public string[] media_ids;
    }

    public class wx_sendtext
    {
        public string content;
    }

    public class wx_sendnews
    {
        public string media_id;
    }

    public class wx_result
    {
        public int errcode;
        public string errmsg;
    }

    public class wx_templist
    {
        public wx_tempitem[] template_list;
    }

    public class wx_tempitem
    {
        public string template_id;
        public string title;
        public string primary_industry;
        public string deputy_industry;
        public string content;
        public string example;
    }

    public class wx_temp
    {
        public string touser;
        public string template_id;
        public string url = "";
        public string topcolor = "#FF0000";
        public JsonData data = new JsonData();
        public JsonData mini;

        /// <summary>
        /// Each key becomes an object holding the value and a fixed color. Adding the same key
        /// again replaces the earlier entry.
        /// </summary>
        public void add(string key, string value)
        {
            JsonData item = new JsonData();
            item["value"] = value;
            item["color"] = "#173177";
            data[key] = item;
        }

        /// <summary>
        /// Builds a fresh JsonData on every call, so field changes made after construction are
        /// picked up. mini goes out under the name miniprogram.
        /// </summary>
        public override string ToString()
        {
            JsonData json = new JsonData();
            json["touser"] = touser;
            json["template_id"] = template_id;
            json["url"] = url;
            json["topcolor"] = topcolor;
            json["data"] = data;
            json["miniprogram"] = mini;
            return LitJson.JsonMapper.ToJson(json);
        }
    }

    /// <summary>
    /// Same value/color pair that add writes, with the same default color.
    /// </summary>
    public class wx_tempdata
    {
        public string value;
        public string color = "#173177";
    }

    public class wx_count
    {
        public int voice_count;
        public int video_count;
        public int image_count;
        public int news_count;
        public int total_count;
        public string errmsg;
    }
}
