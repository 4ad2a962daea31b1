using System.Text;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// RSA 签名（收钱吧轻量版）：RSAType.RSA signs SHA1withRSA, RSAType.RSA2 SHA256withRSA; Base64 result.
    /// Keys as in CryptoHelper (Base64 DER, PKCS#8/PKCS#1, PEM armour allowed).
    /// </summary>
    public class RSAHelper
    {
        private readonly RSAType _type;
        private readonly Encoding _encoding;
        private readonly string _privateKey;
        private readonly string _publicKey;

        public RSAHelper(RSAType rsaType, Encoding encoding, string privateKey, string publicKey = null)
        {
            _type = rsaType;
            _encoding = encoding ?? Encoding.UTF8;
            _privateKey = privateKey;
            _publicKey = publicKey;
        }

        private string Algorithm
        {
            get { return _type == RSAType.RSA2 ? "SHA256withRSA" : "SHA1withRSA"; }
        }

        public string Sign(string data)
        {
            return CryptoHelper.SignText(Algorithm, data, _privateKey, _encoding);
        }
    }
}
