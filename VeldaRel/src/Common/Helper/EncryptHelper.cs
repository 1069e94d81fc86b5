/*
 * Encrypts and decrypts strings and bytes with TripleDES in ECB mode, keyed by the MD5 hash of a
 * key string's bytes. The string overloads encode text with Encoding.Default, encrypt it, and
 * return Base64. Decryption reverses these steps and lets the caller choose the encoding of the
 * result. Overloads without a key use DefaultKey, so a value from Encrypt(string) decrypts with
 * Decrypt(string) only where the default encoding produces the same bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VeldaRel.Common.Helper
{
    public class EncryptHelper
    {
        /// <summary>
        /// 默认密钥
        /// </summary>
        private const string DefaultKey = "YOUR_DEFAULT_KEY";

        /// <summary>
        ///   加密数据
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static string Encrypt(string original)
        {
            // Null, empty or whitespace input returns an empty string without encrypting, so "  "
            // comes back as "" after a round trip.
            if (string.IsNullOrWhiteSpace(original))
            {
                return string.Empty;
            }

            string s = Encrypt(original, DefaultKey);
            return s;
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static string Decrypt(string original)
        {
            // Blank input returns an empty string instead of reaching Base64 decoding.
            if (string.IsNullOrWhiteSpace(original))
            {
                return string.Empty;
            }

            string s = Decrypt(original, DefaultKey, Encoding.Default);
            return s;
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="original"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Decrypt(string original, string key)
        {
            // There is no blank check here: a null string throws ArgumentNullException from
            // Convert.FromBase64String.
            return Decrypt(original, key, Encoding.Default);
        }

        public static string Decrypt(string original, Encoding encoding)
        {
            return Decrypt(original, DefaultKey, encoding);
        }

        #region 加密服务

        ///   <summary>
        ///   加密数据
        ///   </summary>
        ///   <param   name="original"></param>
        ///   <param   name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string original,string key)
        {
            var buff=Encoding.Default.GetBytes(original);
            // The key string is encoded and then hashed, so a key of any length works: MD5 always
            // gives 16 bytes, which TripleDES accepts as a two-part key.
            var kb=Encoding.Default.GetBytes(key);
            // Ciphertext is padded to 8-byte blocks with the provider's default PKCS7 padding. For
            // example, 5 bytes become 8, which is 12 Base64 characters, and 8 bytes become 16,
            // which is 24 characters.
            return Convert.ToBase64String(Encrypt(buff,kb));
        }

        ///   <summary>
        ///   解密数据
        ///   </summary>
        ///   <param   name="encrypted"></param>
        ///   <param   name="key"></param>
        ///   <returns></returns>
        public static string Decrypt(string encrypted,string key,Encoding encoding)
        {
            // Input that is not valid Base64 throws FormatException; a wrong key or altered data
            // usually fails the padding check with a CryptographicException.
            var buff = Convert.FromBase64String(encrypted);
            var kb = Encoding.Default.GetBytes(key);

            // The encoding must match the one used to produce the plaintext bytes, or the returned
            // text is garbled.
            return encoding.GetString(Decrypt(buff, kb));
        }

        /// <summary>  
        /// MD5值算法  
        /// </summary>  
        /// <param name="original"></param>  
        /// <returns></returns>  
        public static byte[] MakeMd5(byte[] original)
        {
            // Returns the 16-byte MD5 digest, which both TripleDES methods use as the key.
            var hashmd5 = new MD5CryptoServiceProvider();
            var keyhash = hashmd5.ComputeHash(original);

            return keyhash;
        }

        /// <summary>  
        /// 利用TripleDES对数据进行加密  
        /// </summary>  
        /// <param name="original">原数据</param>  
        /// <param name="key">密钥</param>  
        /// <returns>加密后数据</returns>  
        public static byte[] Encrypt(byte[] original,byte[] key)
        {
            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = MakeMd5(key);
            // ECB needs no IV and encrypts each 8-byte block on its own, so the same input and key
            // always give the same output, which decryption relies on.
            tdes.Mode = CipherMode.ECB;
            var sr =
                tdes.CreateEncryptor().TransformFinalBlock(original, 0, original.Length);
            return sr;
        }

        /// <summary>  
        /// 利用TripleDES对数据进行解密  
        /// </summary>  
        /// <param name="encrypted">加密数据</param>  
        /// <param name="key">密钥</param>  
        ///<returns>解密数据</returns>  
        public static byte[] Decrypt(byte[] encrypted,byte[] key)
        {
            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = MakeMd5(key);
            // Must match the encryption settings: the same MD5-derived key and ECB mode, with the
            // same default padding.
            tdes.Mode = CipherMode.ECB;

            var sr = tdes.CreateDecryptor().
                TransformFinalBlock(encrypted, 0, encrypted.Length);

            return sr;
        }

        /// <summary>  
        /// 利用TripleDES对数据进行加密  
        /// </summary>  
        /// <param name="original">原数据</param>  
        /// <returns>加密后数据</returns>  
        public static byte[] Encrypt(byte[] original)
        {
            // Uses the same key bytes as Encrypt(string), so the byte and string forms
            // interoperate.
            var keyArray = Encoding.Default.GetBytes(DefaultKey);
            return Encrypt(original, keyArray);
        }

        /// <summary>  
        /// 利用TripleDES对数据进行解密  
        /// </summary>  
        /// <param name="encrypted">加密数据</param>  
        ///<returns>解密数据</returns>  
        public static byte[] Decrypt(byte[] encrypted)
        {
            var keyArray = Encoding.Default.GetBytes(DefaultKey);
            return Decrypt(encrypted, keyArray);
        }

        #endregion
    }
}
