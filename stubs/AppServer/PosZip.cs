// Stand-in for the application server's DoPosZip (not available), the server side of the client's
// DEFPOSOFF_DOPOSZIP(): the user's company's offline POS master data is packed by the program's own
// server-side packer, Builder.DOPOSZIP, which reads this server's database through OracleProvider (setting
// Conn) and the procedures of sql/72_poszip.sql, writes PosBase.sdf (the SQL CE stand-in's file) and its
// zip under the file folder (Files.Root) and records the package in DEFPOSZIP.
using System;
using System.Data;
using Oracle.DataAccess.Client;

namespace AppServer
{
    public static class PosZip
    {
        /// <summary>DoPosZip (query = user id): the package of the user's company; scale = the company id.</summary>
        public static JsonOut Run(string conn, JsonIn req)
        {
            using (OracleConnection c = new OracleConnection(conn))
            {
                c.Open();
                DataTable user = Import.Query(c, "select u.id from sysuser u where u.token = :1 and u.id = :2 and u.isdel = 0", req.token ?? "", req.query ?? "");
                if (user.Rows.Count == 0) throw new ApiException("NoToken：令牌无效，请重新登录");
            }
            return new JsonOut { success = true, scale = Normetro.Frame.Common.Builder.DOPOSZIP(req.query).ToString() };
        }
    }
}
