// Stand-in for the application server's DoPosZip (not available), the server side of the client's
// DEFPOSOFF_DOPOSZIP(): packs the company's offline POS master data into PosBase.sdf (the SQL CE
// stand-in's file), in the tables and shapes of Builder.DOPOSZIP and OffPosMain's empty base, zips it
// next to the other stored files and records the package in DEFPOSZIP (sql/72_poszip.sql).
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Compression;
using ErikEJ.SqlCe;
using Oracle.DataAccess.Client;

namespace AppServer
{
    public static class PosZip
    {
        static readonly string[] Tables = { "DEFSKU", "SYSPARM", "SYSTEMPLATE", "DEFSKUOUT", "DEFPOSONE", "DEFPOSONESTORE", "DEFPOSONESTYLE", "DEFPOSONESKU", "DEFPOSONEATTRIB" };
        static readonly string[] Names = { "商品条码", "POS 参数", "小票模板", "外部条码", "单品补充策略", "参与店铺", "参与款号", "参与条码", "参与类型" };
        static readonly string[] Creates = {
            "CREATE TABLE [DEFSKU] (SKU NVARCHAR(50) primary key, DPRICE numeric(14,2), STYLE NVARCHAR(50), SKUNAME NVARCHAR(100), ATTRIB NVARCHAR(100))",
            "CREATE TABLE [SYSPARM] (PARMCODE NVARCHAR(50) primary key, PARMNAME NVARCHAR(50), PARMVALUE NVARCHAR(1000), PARMPREID INT, PROFILE BIT NOT NULL)",
            "CREATE TABLE [SYSTEMPLATE] (PNAME NVARCHAR(50), PDIR int, PSIZE int, PWIDTH int, PHEIGHT int, PSQL ntext, PXML ntext)",
            "CREATE TABLE [DEFSKUOUT] (SKUOUT NVARCHAR(50) primary key)",
            "CREATE TABLE [DEFPOSONE] (ID int primary key, DISNAME NVARCHAR(50), ALLSTORE BIT,DATEBEG int, DATEEND int)",
            "CREATE TABLE [DEFPOSONESTORE] (MASTERID int, STORE NVARCHAR(50))",
            "CREATE TABLE [DEFPOSONESTYLE] (MASTERID int, STYLE NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))",
            "CREATE TABLE [DEFPOSONESKU] (MASTERID int, SKU NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))",
            "CREATE TABLE [DEFPOSONEATTRIB] (MASTERID int, ATTRIB NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))"
        };
        // The stand-in's tables hold SKUs, parameters and templates; it has no outside barcodes or price rules,
        // whose tables go into the package empty. The template is the receipt that parameter 3901 names.
        static readonly string[] Selects = {
            "select k.sku, k.rprice, s.style, s.stylename, null from defsku k join defstyle s on s.id = k.styleid where s.isdel = 0 and k.cid = :1 order by k.sku",
            "select parmcode, parmname, parmvalue, parmpreid, profile from sysparm where ((parmcode between 3900 and 3999 and parmcode not in (3930,3935,3961,3964,3969,3990,3992,3994)) or parmcode in (4051,4052,4053)) and cid = :1 order by parmcode",
            "select pname, 0, psize, pwidth, pheight, psql, pxml from systemplate where cid = :1 and pname = (select parmvalue from sysparm where cid = :1 and parmcode = 3901)",
            null, null, null, null, null, null
        };

        /// <summary>DoPosZip (query = user id): the package of the user's company; scale = its id.</summary>
        public static JsonOut Run(string conn, JsonIn req)
        {
            using (OracleConnection c = new OracleConnection(conn))
            {
                c.Open();
                DataTable user = Import.Query(c, "select u.cid, y.code from sysuser u join syscompany y on y.id = u.cid where u.token = :1 and u.id = :2 and u.isdel = 0", req.token ?? "", req.query ?? "");
                if (user.Rows.Count == 0) throw new ApiException("NoToken：令牌无效，请重新登录");
                int cid = Convert.ToInt32(user.Rows[0][0]);
                int id = Convert.ToInt32(Import.Query(c, "insert into defposzip(cid, userid, filever, filename) values (:1, :2, to_char(localtimestamp, 'YYYYMMDDHH24MISS'), 'PosBase.sdf') returning id", cid, req.query).Rows[0][0]);
                string path = "\\" + user.Rows[0][1] + "\\POSZIP\\PosBase_" + id + ".zip";
                string zip = Files.MapPath(path), sdf = Path.ChangeExtension(zip, ".sdf");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                File.Delete(zip);
                File.Delete(sdf);
                string cs = "Data Source=" + sdf, info = "";
                new SqlCeEngine(cs).CreateDatabase();
                using (SqlCeConnection ce = new SqlCeConnection(cs))
                using (SqlCeBulkCopy bulk = new SqlCeBulkCopy(cs, SqlCeBulkCopyOptions.Default))
                {
                    ce.Open();
                    for (int i = 0; i < Tables.Length; i++)
                    {
                        new SqlCeCommand(Creates[i], ce).ExecuteNonQuery();
                        if (Selects[i] != null)
                            using (OracleCommand cmd = new OracleCommand(Selects[i], c))
                            {
                                cmd.Parameters.Add(new OracleParameter("p1", cid));
                                using (IDataReader rd = cmd.ExecuteReader())
                                {
                                    bulk.DestinationTableName = Tables[i];
                                    bulk.WriteToServer(rd);
                                }
                            }
                        info += string.Format("打包 {0} {1} 行\r\n", Names[i], new SqlCeCommand("select count(1) from " + Tables[i], ce).ExecuteScalar());
                    }
                }
                using (ZipArchive a = ZipFile.Open(zip, ZipArchiveMode.Create))
                    a.CreateEntryFromFile(sdf, Path.GetFileName(sdf));
                long size = new FileInfo(sdf).Length, zipped = new FileInfo(zip).Length;
                Import.Exec(c, "update defposzip set filename_path = :1, filesize = :2, tableinfo = :3, filememo = :4 where id = :5",
                    path, Kb(size) + "/" + Kb(zipped), info, Kb(size) + " 压缩后 " + Kb(zipped), id);
                return new JsonOut { success = true, scale = id.ToString() };
            }
        }

        static string Kb(long bytes) { return (bytes + 1023) / 1024 + " KB"; }
    }
}
