/*
 * Static helpers for a Windows Forms and ASP.NET front end: button text and check state, password
 * and SHA hashing, machine identity from MAC, board, disk and CPU data, zip packing, Excel export
 * through Office interop, culture tests and screen size. The identity methods chain: MacId
 * resolves a host to an address and asks ARP for its hardware address, MacEncode hashes that into
 * a key, and GetBoardId falls back to MacId when no usable board serial exists. The SHA methods
 * share GetKeyByteArray and GetStringValue for the byte conversions. Both Excel exporters start an
 * Excel instance, fill cells, save as .xlsx and hand the workbook to Func.ExcelKill.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Web.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.IO;
using System.Data;
using System.Management;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
namespace Normetro.Frame.Common
{
    public class UIFunc
    {

        [DllImport("ws2_32.dll")]
        private static extern Int32 inet_addr(string cp);

        /// <summary>
        /// inet_addr turns dotted IPv4 text into a 32-bit address, and SendARP writes the resolved
        /// hardware address into the 64-bit pMacAddr with its length in PhyAddrLen; MacId uses
        /// both.
        /// </summary>
        [DllImport("IPHLPAPI.dll")]
        private static extern int SendARP(int DestIP, int SrcIP, ref Int64 pMacAddr, ref int PhyAddrLen); 
        /// <summary>
        /// Needs a live HttpContext; the leading slash is trimmed, so "/shop" gives "shop" and a
        /// root application gives an empty string.
        /// </summary>
        public static string AppPath
        {
            get { return HttpContext.Current.Request.ApplicationPath.TrimStart(new char[] { '/' }); }
        }
        /// <summary>
        /// A string sender is returned as is; otherwise the text from Func.GetTip is used, with
        /// fallbacks to the button text or the control tag when it is empty.
        /// </summary>
        public static string GetButtonText(object sender)
        {
            if (sender is string) return sender.ToString();

            string txt = Func.GetTip(sender);
            // A match drops the last four characters, so a tip of "Save(&S)" becomes "Save".
            if (Func.IsMatch(txt, @"\w*(&[A-Z,0-9]{1})")) txt = txt.Substring(0, txt.Length - 4);
            // Func.GetTag is only reached for non-button controls with no tip text.
            if (txt.Length == 0 && (sender is Button))
                txt = ((Button)sender).Text;
            else if (txt.Length == 0 && (sender is Control))
                txt = Func.GetTag(sender).ToString();
            return txt;
        }
        /// <summary>
        /// The property named Checked is read through Func.GetValue, so the control passed must
        /// expose one, as CheckBox and RadioButton do.
        /// </summary>
        public static bool GetChecked(ButtonBase bt)
        {
            return (bool)Func.GetValue(bt, "Checked");
        }
        public static void SetChecked(ButtonBase bt, bool check)
        {
            Func.SetValue(bt, "Checked", check);
        }
        /// <summary>
        /// Returns the MD5 digest as 32 hexadecimal characters; MacEncode depends on that length to
        /// build a Guid.
        /// </summary>
        public static string EncodePswd(string password)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(password, "md5"); ;
        }

        /// <summary>
        /// Compares against the exact string MacId returns when any step of its lookup throws.
        /// </summary>
        public static bool MacNull()
        {
            return MacId().Equals("00-00-00-00-00-00");
        }

        /// <summary>
        /// 将本机MAC地址二次加密以便生成HardKey
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static string MacEncode(string mac)
        {
            // The 32-character MD5 hex of the address plus a fixed suffix parses as a Guid; "N"
            // format prints the same 32 digits without dashes, which are then reversed and
            // upper-cased, so a digest beginning "0A1B" yields a key ending "B1A0".
            mac = new Guid(EncodePswd(mac + "eBoss")).ToString("N");
            char[] chars = mac.ToCharArray();
            Array.Reverse(chars);
            mac = new string(chars).ToUpper(); 
            return mac;
        }
        /// <summary>
        /// The host name is not a dotted address, so the overload resolves it and queries the first
        /// address of this machine.
        /// </summary>
        public static string MacId()
        {
            return MacId(Dns.GetHostName(), false);
        }
        /// <summary>
        /// 获取硬盘ID 
        /// </summary>
        /// <returns>硬盘ID </returns>
        public static string GetDiskId()
        {
            // Returns the Model of the first drive WMI lists, or an empty string when none is
            // listed.
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
                return (string)mo.Properties["Model"].Value;            
            return "";
        }
        /// <summary>
        /// An UseMachineName flag in appSettings bypasses hardware lookup; otherwise the first
        /// baseboard serial is used, then the MAC, then the machine name, and finally "LOCALHOST".
        /// </summary>
        public static string GetBoardId()
        {
            string ret = "";
            if (Func.ConvertFlg(System.Configuration.ConfigurationManager.AppSettings["UseMachineName"]))
                return System.Environment.MachineName;
            //直接使用硬件SN方式
            ManagementObjectSearcher oc = new ManagementObjectSearcher("select * from Win32_baseboard");
            foreach (ManagementObject mo in oc.Get())
            {
                ret = Func.ConvertStr(mo["SerialNumber"]);
                break;
            }
            // Serials shorter than four characters give way to the MAC without dashes, for example
            // "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E"; longer ones lose dots and spaces.
            if (ret.Length < 4) ret = MacId().Replace("-", "");
            else ret = ret.Replace(".", "").Replace(" ", "").Trim();
            // Covers an empty result after stripping or an empty MAC.
            if (Func.IsNull(ret)) ret = System.Environment.MachineName;
            if (Func.IsNull(ret)) ret = "LOCALHOST";
            return ret;
        }
        /// <summary>
        /// 获取CPU ID
        /// </summary>
        /// <returns>CPU ID</returns>
        public static string GetCpuId()
        {
            // Yields the ProcessorId of the first processor WMI lists, or null when none is
            // listed.
            string ret = null;

            ManagementClass mc = new ManagementClass("win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                ret = mo.Properties["Processorid"].Value.ToString();
                break;
            }

            return ret;
        }

        /// <summary>
        /// 创建MAC地址查询 ,如果微机有多块网卡算第一个网卡Mac地址
        /// </summary>
        /// <param name="hostip">本机IP</param>
        /// <param name="isEncode">是否加密</param>
        public static string MacId(string hostip, bool isEncode)
        {
            // Any failure, including resolution, ARP or formatting, is caught below and reported
            // as "00-00-00-00-00-00", which MacNull tests for.
            string mac = string.Empty;
            string DST;
            long macinfo = new Int64();
            int len = 6;
            int reval = 0;
            try
            {
                // Text that is not a dotted IPv4 address is treated as a host name, with "."
                // meaning this machine, and replaced by its first resolved address.
                if (!Regex.IsMatch(hostip, @"((25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(25[0-5]|2[0-4]\d|1?\d?\d)"))
                {
                    if (hostip.Equals(".")) hostip = Dns.GetHostName();
                    System.Net.IPHostEntry ipe = System.Net.Dns.GetHostEntry(hostip);
                    hostip = ipe.AddressList[0].ToString();
                }
                DST = hostip;
                //发送arp请求 获取指定IP的MAC地址,调用该DLL文件函数。 
                reval = SendARP(inet_addr(DST), 0, ref macinfo, ref len);

                // The 64-bit value is printed as 12 hex digits and the byte pairs are reversed so
                // the low-order byte comes first; "aabbccddeeff" becomes "FF-EE-DD-CC-BB-AA".
                string ms = Convert.ToString(macinfo, 16).PadLeft(12, '0');
                mac = ms.Substring(0, 2).ToUpper();
                for (int i = 2; i < ms.Length; i += 2) mac = ms.Substring(i, 2).ToUpper() + "-" + mac;
                // When encoding is asked for, the dashed form is what MacEncode hashes.
                if (isEncode)
                    mac = MacEncode(mac);
            }
            catch { mac = "00-00-00-00-00-00"; }

            return mac;
        }

        public static void SelectAll(Control ctrl)
        {
            if (ctrl is TextBox)
            {
                ((TextBox)ctrl).Focus();
                ((TextBox)ctrl).SelectAll();
            }
        }
        /// <summary>
        /// Uses the system default code page for the bytes, then Base64 of the 20-byte SHA-1
        /// digest, giving a 28-character string.
        /// </summary>
        public static string GetHash64(string pass)
        {
            byte[] data = System.Text.Encoding.Default.GetBytes(pass);
            System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[] result = sha1.ComputeHash(data);
            return Convert.ToBase64String(result);
        }
        /// <summary>
        /// Input goes through ASCIIEncoding, so non-ASCII characters become '?' before hashing and
        /// different non-ASCII strings of equal length hash alike.
        /// </summary>
        public static string SHA1Encrypt(string strIN)
        {
            byte[] Result;

            SHA1 SHAprovider = new SHA1CryptoServiceProvider();
            Result = SHAprovider.ComputeHash(GetKeyByteArray(strIN));
            SHAprovider.Clear();

            // The digest bytes are returned as text decoded by GetStringValue, not as hex.
            return GetStringValue(Result);//加密后的值
        }
        /// <summary>
        /// Same path as SHA1Encrypt with a 32-byte SHA-256 digest.
        /// </summary>
        public static string SHA256Encrypt(string strIN)
        {
            byte[] Result;

            SHA256 SHAprovider = new SHA256Managed();
            Result = SHAprovider.ComputeHash(GetKeyByteArray(strIN));
            SHAprovider.Clear();

            return GetStringValue(Result);
        }
        /// <summary>
        /// Same path as SHA1Encrypt with a 64-byte SHA-512 digest.
        /// </summary>
        public static string SHA512Encrypt(string strIN)
        {
            byte[] Result;

            SHA512 SHAprovider = new SHA512Managed();
            Result = SHAprovider.ComputeHash(GetKeyByteArray(strIN));
            SHAprovider.Clear();

            return GetStringValue(Result);
        }
        #region for SHA 将byte转换为字符串 
        /// <summary>
        /// 将Byte 转换为字符串
        /// </summary>
        /// <param name="Byte">需要转换的Byte</param>
        /// <returns>转换后的string</returns>
        private static string GetStringValue(byte[] Byte)
        {
            string TempStringValue = "";

            // The flag is fixed to false here, so each call takes the ASCII decoding path.
            bool bConvertToString = false;
            if (!bConvertToString)
            {
                ASCIIEncoding Asc = new ASCIIEncoding();

                TempStringValue = Asc.GetString(Byte);
            }
            else
            {
                for (int i = 0; i < Byte.Length; i++)
                {
                    TempStringValue += Byte[i].ToString();
                }
            }

            return TempStringValue;
        }

        /// <summary>
        /// 将待Hash的String转换为byte[] 
        /// </summary>
        /// <param name="strKey">需要转换的String</param>
        /// <returns>转化完成后的byte</returns>
        private static byte[] GetKeyByteArray(string strKey)
        {
            // ASCII encoding is used for every SHA variant, so the hash depends only on the ASCII
            // form of the input.
            ASCIIEncoding Asc = new ASCIIEncoding();
            byte[] tmpByte = Asc.GetBytes(strKey);
            return tmpByte;
        }
        #endregion
        /// <summary>
        /// Calls a public static method by name, preferring the WinUI UIFunc type when it can be
        /// loaded and falling back to this class; returns null when neither has the name.
        /// </summary>
        public static object Invoke(string mothod, params object[] args)
        {
            try
            {
                // Type.GetType returns null when that assembly cannot be loaded, which sends the
                // lookup to this class.
                Type t = Type.GetType("Normetro.Frame.WinUI.UIFunc, eBoss");
                if (t != null && t.GetMethod(mothod) != null)
                    return t.GetMethod(mothod).Invoke(null, args);
                // GetMethod by name alone throws on an overloaded name such as MacId or
                // ExtractZip; that exception lands in the catch below.
                if (typeof(UIFunc).GetMethod(mothod) != null)
                    return typeof(UIFunc).GetMethod(mothod).Invoke(null, args);
                return null;
            }
            catch (Exception exp)
            {
                // Errors from lookup or from the invoked method go to Func.ThrowExp; null is
                // returned if that call comes back.
                Func.ThrowExp(exp);
                return null;
            }
        }
        /// <summary>
        /// Zips one file into a .zip beside it and returns the zip path.
        /// </summary>
        public static string CreateZip(string fullPath)
        {
            FileInfo file = new FileInfo(fullPath);
            string outFile = fullPath;
            // The extension after the last dot is replaced, so "C:\data\report.xls" gives
            // "C:\data\report.zip".
            if (outFile.LastIndexOf('.') > 0) outFile = outFile.Substring(0, outFile.LastIndexOf('.'));
            outFile = outFile + ".zip";
            FastZip fastZip = new FastZip();
            // The file name is passed as FastZip's file filter over its own folder with recursion
            // on.
            fastZip.CreateZip(outFile, file.DirectoryName, true, file.Name);
            return outFile;
        }
        /// <summary>
        /// 系统zip组件
        /// </summary>
        /// <param name="fullPath"></param>
        public static string ExtractZip(string fullPath)
        {
            // Extracts into a new folder named after the archive.
            return ExtractZip(fullPath, true);
        }
        /// <summary>
        /// Returns an empty string on success and an error text otherwise, so callers test the
        /// result instead of catching.
        /// </summary>
        public static string ExtractZip(string fullPath, bool createFolder)
        {
            try
            {
                FileInfo file = new FileInfo(Func.FixPath(fullPath));
                if (!file.Exists)
                    return "解压文件不存在";
                FastZip fastZip = new FastZip();
                // With createFolder the last four characters of the name are cut, so "orders.zip"
                // extracts into "orders\" beside it; otherwise into the archive's folder.
                fastZip.ExtractZip(file.FullName, file.Directory.FullName + Path.DirectorySeparatorChar +
                    (createFolder ? (file.Name.Substring(0, file.Name.Length - 4) + Path.DirectorySeparatorChar) : "")
                    , null);
                return "";
            }
            catch (Exception exp)
            {
                return exp.Message;
            }
        }
        /// <summary>
        /// 创建Excel对象，并导出数据 ，主要用于尺码横排
        /// </summary>
        /// <param name="ds">数据集中第一张表为表头，其他列为尺码列表，2个尺码列为描述项</param>
        /// <param name="file">文件路径</param>
        /// <param name="hasStore">是否有仓店列</param>
        public static void SetExcel2(DataSet ds, string file, bool hasStore)
        {
            //避免int.MissingValue时按传值方式返回默认类型object的null值 
            object Opt = System.Reflection.Missing.Value;//int位置的参数可使用int.MissingValue 会造成传值时的类型转换异常

            //创建Execl对象 
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            // Taken before Excel starts and handed to Func.ExcelKill along with the workbook.
            DateTime begin = DateTime.Now;
            excelApp = new Microsoft.Office.Interop.Excel.Application();

            //新增加一个工作簿，Workbook是直接保存，不会弹出保存对话框
            Microsoft.Office.Interop.Excel.Workbook wBook = null;
            Microsoft.Office.Interop.Excel.Worksheet wSheet = null;
            wBook = excelApp.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);//创建一张空白表

            // Only the first table is written; every other table in the set is ignored.
            DataTable dt = ds.Tables[0];

            int colCount = dt.Columns.Count;
            int rowInt = 0;
            int colInt = 0;
            #region 每个维度单表
            wSheet = (Microsoft.Office.Interop.Excel.Worksheet)wBook.ActiveSheet;
            wSheet.Name = "全部尺寸";
            //后面增加的数据按照字符显示来处理
            int store = hasStore ? 1 : 0;
            // Data rows fill rows 1 to N, and the column-name row goes below them at N+1.
            foreach (DataRow row in dt.Rows)
            {
                rowInt++;//加1
                for (int i = 0; i < colCount; i++)
                {
                    // Table column i lands in sheet column i+2+store, so with no store column and
                    // three table columns the values fill columns 2 to 4.
                    Microsoft.Office.Interop.Excel.Range rangeCel = (Microsoft.Office.Interop.Excel.Range)wSheet.Cells[rowInt, i + 2 + store];
                    rangeCel.NumberFormat = "@";//防止以指数形式显示
                    rangeCel.Value = row[i].ToString();
                }
            }
            // rowInt now points at the row after the data, which holds column names and labels.
            rowInt++;//加1 
            foreach (DataColumn col in dt.Columns)
            {
                colInt++;
                // colInt starts at 1, so colInt+1+store matches the data placement i+2+store.
                Microsoft.Office.Interop.Excel.Range rangeCel = (Microsoft.Office.Interop.Excel.Range)wSheet.Cells[rowInt, colInt + 1 + store];
                rangeCel.NumberFormat = "@";
                rangeCel.ColumnWidth = 8;
                rangeCel.Value = col.ColumnName;
            }
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[1 + store, Opt]).ColumnWidth = 10;
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[2 + store, Opt]).ColumnWidth = 10;
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[1 + store, Opt]).NumberFormat = "@";
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[2 + store, Opt]).NumberFormat = "@";
            
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Cells[rowInt, 1 + store]).Value = "款号";
            ((Microsoft.Office.Interop.Excel.Range)wSheet.Cells[rowInt, 2 + store]).Value = "颜色";
            // The store label and its text format take sheet column 1, which is why every other
            // column is shifted by store.
            if (hasStore)
            {
                ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[1, Opt]).ColumnWidth = 10;
                ((Microsoft.Office.Interop.Excel.Range)wSheet.Columns[1, Opt]).NumberFormat = "@";
                ((Microsoft.Office.Interop.Excel.Range)wSheet.Cells[rowInt, 1]).Value = "店仓";
            }
            excelApp.Visible = false;
            // Saved as an Open XML workbook without prompts; an existing file at that path is
            // handled by Excel's own SaveAs rules.
            wBook.SaveAs(file, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook, Opt, Opt, false, false,
                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Opt, Opt, Opt, Opt, Opt);
            // Func.ExcelKill gets the workbook and the start time after the save.
            Func.ExcelKill(wBook,begin );
            #endregion
        }



        /// <summary>
        /// 创建Excel对象，并导出数据 ，
        /// ds中每张表为一个sheet表，参数给出文件路径，把相应的表数据导出来
        /// </summary>
        /// <param name="ds">数据集，每张表导出为一个sheet表</param>
        /// <param name="file">文件路径</param>
        public static void SetExcel(DataSet ds, string file)
        {
            //避免int.MissingValue时按传值方式返回默认类型object的null值 
            object Opt = System.Reflection.Missing.Value;//int位置的参数可使用int.MissingValue 会造成传值时的类型转换异常

            //创建Execl对象 
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            // Taken before Excel starts and handed to Func.ExcelKill after the save.
            DateTime begin = DateTime.Now;
            excelApp = new Microsoft.Office.Interop.Excel.Application();

            //新增加一个工作簿，Workbook是直接保存，不会弹出保存对话框
            Microsoft.Office.Interop.Excel.Workbook wBook = null;
            Microsoft.Office.Interop.Excel.Worksheet wSheet = null;
            wBook = excelApp.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);//创建一张空白表

            Microsoft.Office.Interop.Excel.Worksheet befSheet = null;

            // Each table becomes one worksheet in DataSet order.
            foreach (DataTable dt in ds.Tables)
            {
                int rowInt = 1;
                int colInt = 0;
                // The blank workbook's first sheet takes the first table; later sheets are added
                // after the previous one so their order matches.
                if (befSheet == null)
                    wSheet = (Microsoft.Office.Interop.Excel.Worksheet)wBook.ActiveSheet;
                else
                    wSheet = (Microsoft.Office.Interop.Excel.Worksheet)wBook.Worksheets.Add(Opt, befSheet, Opt, Opt);
                // A trailing '$' is removed, so "Sheet1$" becomes "Sheet1".
                wSheet.Name = dt.TableName.TrimEnd(new char[] { '$' });
                foreach (DataColumn col in dt.Columns)
                {
                    colInt++;
                    Microsoft.Office.Interop.Excel.Range rangeCel = (Microsoft.Office.Interop.Excel.Range)wSheet.Cells[1, colInt];
                    rangeCel.NumberFormat = "@";
                    rangeCel.Value = col.ColumnName;

                    Microsoft.Office.Interop.Excel.Range rangeCol = (Microsoft.Office.Interop.Excel.Range)wSheet.Columns[colInt, Opt];
                    // String columns are text formatted; otherwise the first extended property,
                    // when present, is used as the number format unless it is empty or "N".
                    if (col.DataType == typeof(string)) rangeCol.NumberFormat = "@";
                    else if (col.ExtendedProperties.Count > 0)
                    {
                        string fmt = Func.ConvertStr(col.ExtendedProperties[0]);
                        if (fmt.Length > 0 && fmt != "N")
                            rangeCol.NumberFormat = fmt;
                    }
                }

                // Row 1 holds column names, so data starts at row 2.
                foreach (DataRow row in dt.Rows)
                {
                    rowInt++;
                    colInt = 0;
                    foreach (DataColumn col in dt.Columns)
                    {
                        colInt++;
                        object val = row[col.ColumnName];
                        // Zero decimal or int values are left blank, booleans become yes or no
                        // text, and everything else, including DBNull as an empty string, is
                        // written through ToString.
                        if (col.DataType == typeof(decimal) && val.Equals(new decimal(0))
                            || col.DataType == typeof(int) && val.Equals(0))
                        {
                            //空白
                        }
                        else if (col.DataType == typeof(bool))
                            wSheet.Cells[rowInt, colInt] = val.Equals(true) ? "是" : "否";
                        else
                            wSheet.Cells[rowInt, colInt] = val.ToString();
                    }
                }
                // Widths are fitted after all rows are written so they reflect the data.
                wSheet.Columns.EntireColumn.AutoFit();//自动调整列
                befSheet = wSheet;
            }
            excelApp.Visible = false;
            // Saved as an Open XML workbook, then the workbook is handed to Func.ExcelKill.
            wBook.SaveAs(file, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook, Opt, Opt, false, false,
                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Opt, Opt, Opt, Opt, Opt);
            Func.ExcelKill(wBook, begin);
        }

        //中文（简体，中国）zh-CN
        //中文（繁体，台湾）zh-TW
        //英语（美国）en-US
        //日语（日本）ja-JP
        public static bool IsChineseCN()
        {
            // Each check compares the thread culture name exactly, so neutral or script-based
            // names such as "zh-Hans" return false.
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name == "zh-CN";
        }
        public static bool IsChineseTW()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name == "zh-TW";
        }
        public static bool IsEnglish()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US";
        }
        public static bool IsJapan()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name == "ja-JP";
        }
        #region  静态变量
        /// <summary>
        /// Read once, when the class is first used; a later resolution change is not reflected.
        /// </summary>
        public static int SCREENH = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height; //高度
        public static int SCREENW = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

        #endregion
    }
}
