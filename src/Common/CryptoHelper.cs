using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// RSA 加解密（BouncyCastle）。Keys are Base64 DER, with or without PEM armour: private keys as
    /// PKCS#8 or PKCS#1, public keys as X.509 SubjectPublicKeyInfo or PKCS#1. The transformation is a
    /// cipher name such as "RSA/ECB/PKCS1Padding"; data longer than one RSA block is processed block by block.
    /// </summary>
    public static class CryptoHelper
    {
        public static string EncryptWithPublicKey(string publicKey, byte[] data, string transformation)
        {
            byte[] enc = Process(true, ReadPublicKey(publicKey), data, transformation);
            return Convert.ToBase64String(enc);
        }

        /// <summary>Decrypts Base64 cipher text and decodes the plain bytes with the charset.</summary>
        public static string DecryptWithPrivateKey(string privateKey, string data, string charset, string transformation)
        {
            byte[] plain = Process(false, ReadPrivateKey(privateKey), Convert.FromBase64String(data), transformation);
            return Encoding.GetEncoding(charset).GetString(plain);
        }

        public static byte[] DecryptWithPrivateKey(byte[] privateKey, byte[] data, string transformation)
        {
            return Process(false, ReadPrivateKey(privateKey), data, transformation);
        }

        private static byte[] Process(bool encrypt, AsymmetricKeyParameter key, byte[] data, string transformation)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher(string.IsNullOrEmpty(transformation) ? "RSA/ECB/PKCS1Padding" : transformation);
            cipher.Init(encrypt, key);
            // GetBlockSize is the input block size of the underlying RSA cipher.
            int block = cipher.GetBlockSize();
            if (block <= 0 || data.Length <= block)
                return cipher.DoFinal(data);
            using (MemoryStream ms = new MemoryStream())
            {
                for (int off = 0; off < data.Length; off += block)
                {
                    byte[] part = cipher.DoFinal(data, off, System.Math.Min(block, data.Length - off));
                    ms.Write(part, 0, part.Length);
                }
                return ms.ToArray();
            }
        }

        #region 密钥读取

        internal static byte[] KeyBytes(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("RSA 密钥为空");
            // Drops PEM armour lines ("-----BEGIN ... KEY-----") and all whitespace.
            string b64 = Regex.Replace(key, "-----[^-]+-----", "");
            b64 = Regex.Replace(b64, @"\s", "");
            return Convert.FromBase64String(b64);
        }

        internal static AsymmetricKeyParameter ReadPrivateKey(string key)
        {
            return ReadPrivateKey(KeyBytes(key));
        }

        internal static AsymmetricKeyParameter ReadPrivateKey(byte[] der)
        {
            Asn1Sequence seq = Asn1Sequence.GetInstance(der);
            // PKCS#1 RSAPrivateKey has nine INTEGERs; PKCS#8 PrivateKeyInfo has three elements.
            if (seq.Count >= 9)
            {
                RsaPrivateKeyStructure k = RsaPrivateKeyStructure.GetInstance(seq);
                return new RsaPrivateCrtKeyParameters(k.Modulus, k.PublicExponent, k.PrivateExponent,
                    k.Prime1, k.Prime2, k.Exponent1, k.Exponent2, k.Coefficient);
            }
            return PrivateKeyFactory.CreateKey(der);
        }

        internal static AsymmetricKeyParameter ReadPublicKey(string key)
        {
            byte[] der = KeyBytes(key);
            Asn1Sequence seq = Asn1Sequence.GetInstance(der);
            // PKCS#1 RSAPublicKey is SEQUENCE { modulus, exponent }.
            if (seq.Count == 2 && seq[0] is DerInteger)
            {
                RsaPublicKeyStructure k = RsaPublicKeyStructure.GetInstance(seq);
                return new RsaKeyParameters(false, k.Modulus, k.PublicExponent);
            }
            return PublicKeyFactory.CreateKey(der);
        }

        /// <summary>Signs the text (encoded with charset) with the named algorithm, e.g. SHA256withRSA; Base64 result.</summary>
        internal static string SignText(string algorithm, string content, string privateKey, Encoding encoding)
        {
            ISigner signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(true, ReadPrivateKey(privateKey));
            byte[] data = encoding.GetBytes(content ?? "");
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        internal static bool VerifyText(string algorithm, string content, string sign, string publicKey, Encoding encoding)
        {
            ISigner signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(false, ReadPublicKey(publicKey));
            byte[] data = encoding.GetBytes(content ?? "");
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }

        #endregion
    }

    /// <summary>
    /// RSA2 签名（通联分账）：SHA256withRSA over the sorted key=value&amp;... text, Base64.
    /// </summary>
    public static class SignHelper2
    {
        public static string Sign(string content, string privateKey, string charset)
        {
            return CryptoHelper.SignText("SHA256withRSA", content, privateKey, Encoding.GetEncoding(charset));
        }
    }

    /// <summary>
    /// 有赞请求签名：header "sign-type: RSA" — SHA1withRSA over "app-id=..&amp;sign-type=RSA&amp;ts=..", Base64
    /// (RSA = SHA1withRSA, RSA2 = SHA256withRSA, as with RSAType).
    /// </summary>
    public static class YZSign
    {
        public static string Sign(string content, string privateKey, string charset)
        {
            return CryptoHelper.SignText("SHA1withRSA", content, privateKey, Encoding.GetEncoding(charset));
        }
    }
}
