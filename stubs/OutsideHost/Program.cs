// Host for a user of the program (the tests start their own stand-ins): starts the outside stand-ins of
// stubs/OutsideApis and stubs/RfidReader on the ports of OutsideHost.exe.config, fills them from data.json (an
// item without a time gets the start time), prints the settings that point the client and the stand-in
// server at them (name=value, which start.sh applies), then "ready", and runs until it is ended.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using OutsideApis;
using RfidReader;

namespace OutsideHost
{
    static class Program
    {
        static string Set(string key) { return ConfigurationManager.AppSettings[key]; }
        static int Port(string key) { return int.Parse(Set(key)); }

        static void Main()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            DateTime now = DateTime.Now;
            QiakrApi qk = new QiakrApi(Port("QiakrPort"), Set("QiakrAppId"), Set("QiakrSecret"));
            qk.Customers.AddRange(Items(data, "qiakr", "updateTime", now.ToString("yyyyMMddHHmmss")));
            qk.Brands.AddRange(Items(data, "qiakrBrands", null, null));
            qk.Categories.AddRange(Items(data, "qiakrCategories", null, null));
            qk.Norms.AddRange(Items(data, "qiakrNorms", null, null));
            qk.Stores.AddRange(Items(data, "qiakrStores", null, null));
            GuanyiApi gy = new GuanyiApi(Port("GuanyiPort"), Set("GuanyiAppKey"), Set("GuanyiSessionKey"), Set("GuanyiSecret"));
            gy.Orders.AddRange(Items(data, "guanyi", "createtime", now.ToString("yyyy-MM-dd HH:mm:ss")));
            U8Eai u8 = new U8Eai(Port("U8Port"));
            WeChatApi wx = new WeChatApi(Port("WeChatPort"), Set("WeChatAppId"), Set("WeChatSecret"));
            long unix = new DateTimeOffset(now).ToUnixTimeSeconds();
            wx.Images.AddRange(Items(data, "wechatImages", "update_time", unix));
            wx.News.AddRange(Items(data, "wechatNews", "update_time", unix));
            wx.Drafts.AddRange(Items(data, "wechatDrafts", "update_time", unix));
            wx.MiniApps[Set("WeChatMiniAppId")] = Set("WeChatMiniSecret");
            wx.Templates.AddRange(Items(data, "wechatTemplates", null, null));
            foreach (string s in Set("WeChatCorpSecrets").Split(',')) wx.Corps.Add(Set("WeChatCorpId") + " " + s);
            AddressApi aip = new AddressApi(Port("AddressPort"), Set("AddressClientId"), Set("AddressSecret"));
            aip.Areas.AddRange(Items(data, "addressAreas", null, null));
            JolimarkCloud ym = new JolimarkCloud(Port("JolimarkPort"), Set("JolimarkAppId"), Set("JolimarkAppKey"));
            foreach (JProperty p in ((JObject)data["jolimark"]).Properties()) ym.Devices[p.Name] = (bool)p.Value;
            if (!File.Exists(Set("YzKeyFile"))) File.WriteAllText(Set("YzKeyFile"), YzGateway.OtherKey());
            YzGateway yz = new YzGateway(Port("YzPort"), Set("YzAppId"), File.ReadAllText(Set("YzKeyFile")).Trim());
            yz.Members.AddRange(Items(data, "yzMembers", null, null));
            yz.Coupons.AddRange(Items(data, "yzCoupons", null, null));
            yz.SelfFetches.AddRange(Items(data, "yzSelfFetches", null, null));
            YtzGateway ytz = new YtzGateway(Port("YtzPort"), Set("YtzKey"));
            UmsGateway ums = new UmsGateway(Port("UmsPort"), Set("UmsAppId"), Set("UmsAppKey"));
            YbsLoyalty ybs = new YbsLoyalty(Port("YbsPort"), Set("YbsAppKey"), Set("YbsSecret"));
            RateService rate = new RateService(Port("RatePort"), Set("RateKey"));
            foreach (JObject r in Items(data, "rates", null, null)) rate.Add((string)r["code"], (string)r["name"], (decimal)r["rate"]);
            RfidReaderHost rfid = new RfidReaderHost(Port("RfidPort"), Port("RfidWsPort"), data["rfid"].Select(t => (string)t).ToArray());

            Console.WriteLine("qkurl=" + qk.ApiBase);
            Console.WriteLine("qkappid=" + qk.AppId);
            Console.WriteLine("qksecret=" + qk.AppSecret);
            Console.WriteLine("gyurl=" + gy.Url + "rest/erp_open");
            Console.WriteLine("gyappkey=" + gy.AppKey);
            Console.WriteLine("gysession=" + gy.SessionKey);
            Console.WriteLine("gysecret=" + gy.Secret);
            Console.WriteLine("u8url=" + u8.ImportUrl);
            Console.WriteLine("wxurl=" + wx.Url);
            Console.WriteLine("wxappid=" + wx.AppId);
            Console.WriteLine("wxsecret=" + wx.Secret);
            Console.WriteLine("wxminiappid=" + Set("WeChatMiniAppId"));
            Console.WriteLine("wxminisecret=" + Set("WeChatMiniSecret"));
            Console.WriteLine("wwcorpid=" + Set("WeChatCorpId"));
            Console.WriteLine("wwsecret1=" + Set("WeChatCorpSecrets").Split(',')[0]);
            Console.WriteLine("wwsecret2=" + Set("WeChatCorpSecrets").Split(',')[1]);
            Console.WriteLine("aipurl=" + aip.Url);
            Console.WriteLine("aipkey=" + aip.ClientId);
            Console.WriteLine("aipsecret=" + aip.Secret);
            Console.WriteLine("ymurl=" + ym.Url.TrimEnd('/'));
            Console.WriteLine("ymappid=" + ym.AppId);
            Console.WriteLine("ymkey=" + ym.AppKey);
            Console.WriteLine("yzurl=" + yz.UrlFormat);
            Console.WriteLine("yzappid=" + yz.AppId);
            Console.WriteLine("yzkey=" + yz.PrivateKey);
            Console.WriteLine("ytzurl=" + ytz.Url + "ytz");
            Console.WriteLine("ytzkey=" + Set("YtzKey"));
            Console.WriteLine("umsurl=" + ums.Url.TrimEnd('/'));
            Console.WriteLine("umsappid=" + ums.AppId);
            Console.WriteLine("umskey=" + ums.AppKey);
            Console.WriteLine("ybsurl=" + ybs.Address);
            Console.WriteLine("ybskey=" + ybs.AppKey);
            Console.WriteLine("ybssecret=" + ybs.Secret);
            Console.WriteLine("rateurl=" + rate.UrlFormat);
            Console.WriteLine("ratekey=" + rate.Key);
            Console.WriteLine("rfid=" + rfid.Address);
            Console.WriteLine("rfidws=" + rfid.WsAddress);
            Console.WriteLine("ready");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>The objects of data[name]; each lacking key gets value (key null: as they are).</summary>
        static IEnumerable<JObject> Items(JObject data, string name, string key, JToken value)
        {
            foreach (JObject o in (JArray)data[name] ?? new JArray())
            {
                if (key != null && o[key] == null) o[key] = value;
                yield return o;
            }
        }
    }
}
