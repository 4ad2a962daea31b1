/*
 * Builds signed XML requests for a bank payment gateway and posts them: pay with a customer
 * authorization code, query a payment or refund, and refund an order. NXPay gets its merchant,
 * institution, terminal and operator ids and the private key text from a database row, through the
 * constructor or LoadData; one of these must run before any request. Pay, Query and Refund each
 * fill an XML template and pass it to doRequest. doRequest signs it through SignHelper,
 * URL-encodes the XML and the signature into a form body, hands that body back through the ref
 * parameter and posts it with PostData. SignHelper parses a base64 PKCS#8 RSA key by hand to sign
 * with SHA-1, and also offers signature verification with a public key and base64 text decoding.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Data;
using System.Net;
using System.Net.Security;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 农信通支付
    /// </summary>
    public class NXPay
    {
        private string baseUrl = "https://epay.fjnx.com.cn/paygate/main";//生产地址
        private string channelId = "02";//渠道号
        /// <summary>
        /// After LoadData this holds the key file's text, not its path;
        /// SignHelper.DecodePemPrivateKey base64-decodes it again on every signature.
        /// </summary>
        private string privateKey;
        private string merchantId;
        private string merInstId;
        private string terminalId;
        private string opUserId;
        private string terminalIP = "192.168.0.1";

        /// <summary>
        /// Leaves the merchant fields and the key null, so LoadData must be called before Pay,
        /// Query or Refund.
        /// </summary>
        public NXPay()
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="db">数据库提供对象</param>
        /// <param name="storeId">门店Id</param>
        /// <param name="storeno">门店编号</param>
        /// <param name="userid">当前职员Id</param>
        /// <param name="isClient">是否客户端运行，是：取证书的方式不同的</param>
        public NXPay(IDataProvider db, int storeId, string storeno, int userid, bool isClient = false)
        {
            // A single row is expected; a null row makes dr[0] throw outside LoadData's try block,
            // so it never reaches the certificate message.
            DataRow dr = db.ExecuteDataRow("GETEPAY_NX", storeId, storeno, userid);
            LoadData(dr, db, isClient);
        }
        /// <summary>
        /// The four ids are read by column position and the key path by the column name cert_path;
        /// the path is then replaced by the file content.
        /// </summary>
        public void LoadData(DataRow dr, IDataProvider db, bool isClient)
        {
            merchantId = Func.ConvertStr(dr[0]);
            merInstId = Func.ConvertStr(dr[1]);
            terminalId = Func.ConvertStr(dr[2]);
            opUserId = Func.ConvertStr(dr[3]);//门店操作员id
            privateKey = Func.ConvertStr(dr["cert_path"]);
            try
            {
                // An empty path is turned into an exception so it ends in the same catch as a
                // failed download or read.
                if (Func.IsNull(privateKey))
                    throw new Exception("NoCert");
                // Client mode downloads the key from db.POSTURLServer. Otherwise it is read below
                // the web application's Server folder, which needs HttpContext.Current and
                // therefore a running HTTP request.
                if (isClient)
                    privateKey = Func.GetFileUrl(db.POSTURLServer + privateKey);//从服务器上取证书 
                else
                    privateKey = Func.ReadFile(HttpContext.Current.Request.PhysicalApplicationPath + "/Server" + privateKey);//读取本地文件，比如云上的POST
            }
            catch
            {
                // Every failure in the try block, whatever its cause, ends in this one message
                // asking for the private key file to be uploaded.
                Func.ThrowExp("【农信支付】缺少证书，请到系统中上传农信私钥文件！");
            }
        }

        /// <summary>
        /// 统一下单
        /// </summary>
        /// <param name="masterid">订单号</param>
        /// <param name="famt">订单总金额（元）</param>
        /// <param name="code">授权码</param>
        /// <param name="info">商品描述</param>
        /// <param name="data">上传的数据包</param>
        /// <returns>返回结果</returns>
        public string Pay(string masterid, decimal famt, string code, string info, ref string data)
        {
            // Template for the MPBS pay message; {0} to {8} are filled below, while the channel
            // and terminal IP are fixed text.
            string msg = "<Finance><Message>\r\n" +
                         "<UserAhrCd>{0}</UserAhrCd>\r\n" +
                         "<TxnAmt>{1}</TxnAmt>\r\n" +
                         "<OutTransRefNo>{2}</OutTransRefNo>\r\n" +
                         "<TransId>MPBS</TransId>\r\n" +//交易码
                         "<MerchantId>{3}</MerchantId>\r\n" +
                         "<MerInstId>{4}</MerInstId>\r\n" +
                         "<ChannelId>02</ChannelId>\r\n" +
                         "<OutTransDate>{5}</OutTransDate>\r\n" +
                         "<TerminalId>{6}</TerminalId>\r\n" +
                         "<TerminalIP>192.168.0.1</TerminalIP>\r\n" +
                         "<MerchantOrderInfo>{7}</MerchantOrderInfo>\r\n" +
                         "<OpUserId>{8}</OpUserId>\r\n" +
                         "</Message></Finance>";
            // The description goes through SecurityElement.Escape, so characters such as & or <
            // become entities and the XML stays well formed. The timestamp is local time as 14
            // digits.
            msg = string.Format(msg, code, famt, masterid, merchantId, merInstId, DateTime.Now.ToString("yyyyMMddHHmmss"), terminalId, SecurityElement.Escape(info), opUserId);
            //发送http post请求
            string ret = doRequest(msg, ref data);

            // This is the gateway's raw response body; it is not parsed and its signature is not
            // checked here.
            return ret;
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="masterid">订单id</param>
        /// <param name="data">上传的数据包</param>
        /// <returns>返回结果</returns>
        public string Query(string masterid, bool isRet, ref string data)
        {
            // The verbatim string keeps its leading line break and spaces, and these are signed
            // and sent as part of the plain text.
            string msg = @"
<Finance><Message>    
<OrgOutTransRefNo>{0}</OrgOutTransRefNo>
<TransId>{5}</TransId>
<MerchantId>{1}</MerchantId>
<MerInstId>{2}</MerInstId>
<ChannelId>02</ChannelId>
<OutTransDate>{3}</OutTransDate>
<TerminalId>{4}</TerminalId>
</Message></Finance>";//交易码，退货查询：MPRX, 消费查询：MPCX
            // {5} comes last in the argument list but sits second in the template, as TransId.
            msg = string.Format(msg, masterid, merchantId, merInstId, DateTime.Now.ToString("yyyyMMddHHmmss"), terminalId, isRet ? "MPRX" : "MPCX");

            string ret = doRequest(msg, ref data);

            return ret;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="orig">原订单号</param>
        /// <param name="origamt">原订单金额</param>
        /// <param name="masterid">退单的ID</param>
        /// <param name="famt">退单金额</param>
        /// <param name="data">上传的数据包</param>
        /// <returns>返回结果</returns>
        public string Refund(string orig, decimal origamt, string masterid, decimal famt, ref string data)
        {
            // Refund template: OrgOutTransRefNo carries the original order number and
            // OutTransRefNo the new refund id.
            string msg = "<Finance><Message>\r\n" +
                         "<OrgOutTransRefNo>{0}</OrgOutTransRefNo>\r\n" +
                         "<TxnAmt>{1}</TxnAmt>\r\n" +
                         "<OutTransRefNo>{2}</OutTransRefNo>\r\n" +
                         "<TransId>MPOR</TransId>\r\n" +//交易码
                         "<MerchantId>{3}</MerchantId>\r\n" +
                         "<MerInstId>{4}</MerInstId>\r\n" +
                         "<ChannelId>02</ChannelId>\r\n" +
                         "<OutTransDate>{5}</OutTransDate>\r\n" +
                         "<TerminalId>{6}</TerminalId>\r\n" +
                         "<TerminalIp>192.168.0.1</TerminalIp>\r\n" +
                         "<OpUserId>{7}</OpUserId>\r\n" +
                         "</Message></Finance>";
            // TxnAmt receives famt, the refund amount.
            msg = string.Format(msg, orig, famt, masterid, merchantId, merInstId, DateTime.Now.ToString("yyyyMMddHHmmss"), terminalId, opUserId);

            string ret = doRequest(msg, ref data);

            return ret;
        }

        /// <summary>
        /// Shared by all three operations. The body is stored in data before posting, so the caller
        /// has it even if PostData throws.
        /// </summary>
        private string doRequest(string rawPlain, ref string data)
        {
            //签名
            string sign = this.sign(rawPlain);
            // The signature is made over the unencoded XML as UTF-8 bytes. URL-encoding afterwards
            // keeps '+', '/' and '=' in the base64 signature from being altered by form decoding.
            string plain = HttpUtility.UrlEncode(rawPlain);
            string signCode = HttpUtility.UrlEncode(sign);
            // If signing failed, sign is an empty string and the request is still sent with an
            // empty Signature field.
            data = "Plain=" + plain + "&Signature=" + signCode;

            return PostData(baseUrl, data, "application/x-www-form-urlencoded; charset=UTF-8");
        }

        private string sign(string content)
        {
            // The key text is parsed again on every call; nothing is cached.
            return SignHelper.Sign(content, privateKey, "UTF-8");
        }

        /// <summary>
        /// http/HTTPS方式提交数据
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="data">需要发送的请求数据</param>
        /// <param name="contentType">请求数据的MIME类型(默认:application/x-www-form-urlencoded; charset=UTF-8)</param>
        /// <returns></returns>
        public static string PostData(string url, string data, string contentType = "application/x-www-form-urlencoded; charset=UTF-8")
        {
            // This setting is process-wide, so every later HttpWebRequest in the application is
            // also limited to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = contentType;
            request.Method = "POST";
            // Value in milliseconds: without an answer within 20 seconds, GetRequestStream or
            // GetResponse throws a WebException to the caller.
            request.Timeout = 20000;
            byte[] bs = Encoding.UTF8.GetBytes(data);
            // The length is the UTF-8 byte count, not the character count; a Chinese character
            // usually takes three bytes.
            request.ContentLength = bs.Length;
            Stream reqStream = request.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
            // GetResponse throws a WebException for HTTP error statuses, so only successful
            // responses are read here.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader respStream = new StreamReader(response.GetResponseStream());
            string result = respStream.ReadToEnd();

            response.Close();
            respStream.Close();

            request.Abort();
            response.Close();
            return result;
        }
    }

    /// <summary>
    /// 签名工具类
    /// </summary>
    public class SignHelper
    {
        /// <summary>
        /// 创建签名
        /// </summary>
        /// <param name="content">签名的内容</param>
        /// <param name="privateKey">签名用的私钥</param>
        /// <param name="inputCharset">签名的计算的编码</param>
        /// <returns></returns>
        public static string Sign(string content, string privateKey, string inputCharset)
        {
            // Any failure, including an unreadable key, yields an empty string instead of an
            // exception.
            try
            {
                Encoding Enc = Encoding.GetEncoding(inputCharset);
                byte[] bytes = Enc.GetBytes(content);
                // If the key layout is not recognized this is null, SignData then throws, and the
                // catch returns "".
                RSACryptoServiceProvider rSAFromPkcs8 = DecodePemPrivateKey(privateKey);
                SHA1 sHA = new SHA1CryptoServiceProvider();
                // Hashes with SHA-1 and signs with PKCS#1 v1.5 padding; the raw signature is then
                // base64 encoded.
                byte[] value = rSAFromPkcs8.SignData(bytes, sHA);

                return Convert.ToBase64String(value);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 从pem格式转换成rsa对象
        /// </summary>
        /// <param name="pemstr">pem格式数据</param>
        /// <returns>rsa对象</returns>
        internal static RSACryptoServiceProvider DecodePemPrivateKey(String pemstr)
        {
            RSACryptoServiceProvider rsa = null;

            // FromBase64String rejects PEM header and footer lines, so the key text must be only
            // the base64 body; whitespace inside it is allowed.
            byte[] pkcs8 = Convert.FromBase64String(pemstr);
            if (pkcs8 != null)
            {
                rsa = DecodePrivateKeyInfo(pkcs8);
            }
            return rsa;
        }

        /// <summary>
        /// 从pkcs8格式中读取指定数据
        /// </summary>
        /// <param name="pkcs8">pkcs8格式数据</param>
        /// <returns>rsa对象</returns>
        internal static RSACryptoServiceProvider DecodePrivateKeyInfo(byte[] pkcs8)
        {
            // The 15 bytes that follow the version are compared byte for byte with this table and
            // must match exactly.
            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] seq = new byte[15];

            MemoryStream mem = new MemoryStream(pkcs8);
            RSACryptoServiceProvider rsa = null;
            int lenstream = (int)mem.Length;
            BinaryReader binr = new BinaryReader(mem);
            byte bt = 0;
            ushort twobytes = 0;

            try
            {
                // BinaryReader is little-endian, so bytes 0x30 0x81 arrive as 0x8130. The outer
                // sequence must use a one-byte (0x81) or two-byte (0x82) long length, which is
                // skipped; any other start returns null.
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130)
                    binr.ReadByte();
                else if (twobytes == 0x8230)
                    binr.ReadInt16();
                else
                    return null;

                // The version must be an INTEGER holding 0: tag 0x02 here, then bytes 0x01 0x00
                // read together as 0x0001.
                bt = binr.ReadByte();
                if (bt != 0x02)
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes != 0x0001)
                    return null;

                seq = binr.ReadBytes(15);       //read the Sequence OID
                if (!CompareBytearrays(seq, SeqOID))    //make sure Sequence for OID is correct
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x04) //expect an Octet string 
                    return null;

                // The octet string's length is skipped the same way; any byte other than 0x81 or
                // 0x82 is taken as the whole length and nothing more is read.
                bt = binr.ReadByte();      //读取长度字节
                if (bt == 0x81)
                    binr.ReadByte();
                else if (bt == 0x82)
                    binr.ReadUInt16();
                //------ at this stage, the remaining sequence should be the RSA private key

                byte[] rsaprivkey = binr.ReadBytes((int)(lenstream - mem.Position));
                // Everything from the current position to the end of the buffer is passed on, and
                // a null result is returned unchanged.
                rsa = DecodeRSAPrivateKey(rsaprivkey);
                return rsa;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Closing the reader also closes the MemoryStream; a truncated buffer has already
                // thrown and returned null through the catch.
                binr.Close();
            }

        }

        /// <summary>
        /// Both arrays must be non-null; differing lengths return false before any byte is
        /// compared.
        /// </summary>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }

        /// <summary>
        /// 从rsa格式中读取指定数据
        /// </summary>
        /// <param name="privkey">rsa格式数据</param>
        /// <returns>rsa对象</returns>
        internal static RSACryptoServiceProvider DecodeRSAPrivateKey(byte[] privkey)
        {
            byte[] MODULUS, E, D, P, Q, DP, DQ, IQ;

            // --------- Set up stream to decode the asn.1 encoded RSA private key ------
            MemoryStream mem = new MemoryStream(privkey);
            BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
            byte bt = 0;
            ushort twobytes = 0;
            int elems = 0;
            try
            {
                // Same outer sequence length check as in DecodePrivateKeyInfo.
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130)
                    binr.ReadByte();
                else if (twobytes == 0x8230)
                    binr.ReadInt16();
                else
                    return null;

                // Bytes 0x02 0x01 (an INTEGER of length 1) read little-endian give 0x0102; the
                // version byte after them must be 0.
                twobytes = binr.ReadUInt16();
                if (twobytes != 0x0102)
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x00)
                    return null;

                // ------  all private key components are Integer sequences ----
                elems = GetIntegerSize(binr);
                // The eight integers are read in fixed order: modulus, public exponent, private
                // exponent, P, Q, DP, DQ, InverseQ. GetIntegerSize has already stepped past each
                // one's leading zero bytes.
                MODULUS = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                E = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                D = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                P = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                Q = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                DP = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                DQ = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                IQ = binr.ReadBytes(elems);

                // ------- create RSACryptoServiceProvider instance and set keypair ------

                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSAParameters RSAparams = new RSAParameters();
                RSAparams.Modulus = MODULUS;
                RSAparams.Exponent = E;
                RSAparams.D = D;
                RSAparams.P = P;
                RSAparams.Q = Q;
                RSAparams.DP = DP;
                RSAparams.DQ = DQ;
                RSAparams.InverseQ = IQ;
                // ImportParameters throws on inconsistent parameters, which the catch turns into
                // null.
                RSA.ImportParameters(RSAparams);
                return RSA;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                binr.Close();
            }
        }

        /// <summary>
        /// 读取ASN.1整数的长度
        /// </summary>
        /// <param name="binReader">数据读取器</param>
        /// <returns>整数的字节数</returns>
        internal static int GetIntegerSize(BinaryReader binReader)
        {
            byte bt = 0;
            byte lowbyte = 0x00;
            byte highbyte = 0x00;
            int count = 0;
            bt = binReader.ReadByte();

            // A tag other than INTEGER returns 0, and the tag byte stays consumed.
            if (bt != 0x02) //expect integer
                return 0;
            bt = binReader.ReadByte();   //读取长度字节

            // After 0x81 the next byte is the length and after 0x82 the next two bytes,
            // big-endian; any other value is the length itself.
            if (bt == 0x81)
                count = binReader.ReadByte();
            else if (bt == 0x82)
            {
                highbyte = binReader.ReadByte();
                lowbyte = binReader.ReadByte();
                // The bytes are put in little-endian order for BitConverter. For example, 0x01
                // 0x02 gives high 0x01 and low 0x02, so count is 0x0102 = 258.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                count = BitConverter.ToInt32(modint, 0);
            }
            else
                count = bt; //we already have the data size
            // Each leading zero byte is consumed and taken off the count. For example, 0x02 0x81
            // 0x81 0x00 0xC5 gives 129, then 128, and the loop stops after reading 0xC5.
            while (binReader.ReadByte() == 0x00) //remove high order zeros in data
                count -= 1;
            // The loop always reads one nonzero byte too many; stepping back leaves it as the
            // first data byte for ReadBytes.
            binReader.BaseStream.Seek(-1, SeekOrigin.Current);   //读取完后，将当前指针位置退回
            return count;
        }

        /// <summary>
        /// 从pem格式中抽取公钥文件
        /// </summary>
        /// <param name="pempublicKey">pem内容</param>
        /// <returns>公钥文件</returns>
        internal static RSAParameters ConvertFromPublicKey(string pempublicKey)
        {
            // The modulus is taken as the 128 bytes at offset 29 and the exponent as the 3 bytes
            // at offset 159, so 159 + 3 = 162 is the minimum length checked below.
            byte[] keydata = Convert.FromBase64String(pempublicKey);

            if (keydata.Length < 162)
            {
                throw new ArgumentException("pem file content is incorrect.");
            }
            byte[] pbpublicKey = new byte[128];
            byte[] pbexponent = new byte[3];
            Array.Copy(keydata, 29, pbpublicKey, 0, 128);
            Array.Copy(keydata, 159, pbexponent, 0, 3);
            RSAParameters RSAKeyInfo = new RSAParameters
            {
                Modulus = pbpublicKey,
                Exponent = pbexponent
            };
            return RSAKeyInfo;
        }



        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="content">签名的原文</param>
        /// <param name="signedString">签名数据</param>
        /// <param name="publicKey">商户的公钥</param>
        /// <param name="inputCharset">编码格式</param> 
        /// <returns>成功：true 失败：false</returns>
        public static bool Verify(string content, string signedString, string publicKey, string inputCharset)
        {
            // Nothing is caught here, unlike Sign: bad base64, a short key or an unknown charset
            // throws to the caller, while a mismatched signature returns false.
            bool result = false;
            Encoding encoding = Encoding.GetEncoding(inputCharset);
            byte[] Data = encoding.GetBytes(content);
            byte[] data = Convert.FromBase64String(signedString);
            RSAParameters paraPub = ConvertFromPublicKey(publicKey);
            RSACryptoServiceProvider rsaPub = new RSACryptoServiceProvider();
            rsaPub.ImportParameters(paraPub);
            SHA1 sh = new SHA1CryptoServiceProvider();

            result = rsaPub.VerifyData(Data, sh, data);

            return result;
        }


        ///<summary>  
        ///BASE64解码
        ///</summary>  
        ///<param name="code_type">编码类型</param>  
        ///<param name="code">编码内容</param>  
        ///<returns></returns>  
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            // Decoding happens before the try, so malformed base64 throws; only a failing encoding
            // name falls back to returning the input unchanged.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }

    }
}
