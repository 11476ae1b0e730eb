/*
 * Turns text into the Base64 form of its UTF-8 bytes, and back again. LRSAEncrypt and DRSAEncrypt
 * each pass one of two XML key strings to the shared private RSAEncrypt, which produces the Base64
 * output. RSADecrypt reverses this by decoding the Base64 and reading the bytes as UTF-8. The only
 * shared state is the constant key strings, and the calls can be made in any order.
 */
using System;
using System.Security.Cryptography;
using System.Text;




namespace RSA
{
	/// <summary>
	/// RSA加密解密算法的通用类.
	/// </summary>
	public class  RSA
	{
        private const string lprivateKey ="<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        private const string lpublicKey ="<RSAKeyValue><Modulus>6nSb2Dd9STGkS5SabYF9+/R7UCZHoPbkXJ3aPuQ+Ns5tSgpFPRlBNy4aluURrPODXZX+Qa7siIXRhSpiOexkmvmEF3ZHH8hLnZ+yogwqAEGe3blMnyFEzMlbW2IcEnO3RXF0gskG63142R+hw2AFw7A7F2+LCDgckNrsomiupfM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private const string dpublicKey = "<RSAKeyValue><Modulus>6nSb2Dd9STGkS5SabYF9+/R7UCZHoPbkXJ3aPuQ+Ns5tSgpFPRlBNy4aluURrPODXZX+Qa7siIXRhSpiOexkmvmEF3ZHH8hLnZ+yogwqAEGe3blMnyFEzMlbW2IcEnO3RXF0gskG63142R+hw2AFw7A7F2+LCDgckNrsomiupfM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// LRSA加密公开公钥标记
        /// </summary>
        /// <param name="sourceText">字符串字符串</param>
        /// <returns>加密后的数据</returns>
        public static string LRSAEncrypt(string sourceText)
        {
            try
            {
                // Passes the lpublicKey text to RSAEncrypt and returns whatever RSAEncrypt
                // produces.
                return RSAEncrypt(sourceText, lpublicKey);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// DRSA加密公开公钥标记
        /// </summary>
        /// <param name="sourceText">字符串字符串</param>
        /// <returns>加密后的数据</returns>
        public static string DRSAEncrypt(string sourceText)
        {
           
            try
            {
                // Follows the same path as LRSAEncrypt, but passes dpublicKey instead.
                return RSAEncrypt(sourceText, dpublicKey);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="sourceText">字符串字符串</param>
        /// <param name="key">机密.鍵的字符串</param>
        /// <returns>加密后的数据</returns>
        private static string RSAEncrypt(string sourceText, string key)
        {
            try
            {
                byte[] PlainTextBArray;
                // UTF-8 uses one byte per ASCII character and up to four bytes for other
                // characters, so "AB" becomes the bytes 0x41 0x42, which encode to "QUI=". A null
                // sourceText makes GetBytes throw, and the catch rethrows it.
                PlainTextBArray = Encoding.UTF8.GetBytes(sourceText);
                return Convert.ToBase64String(PlainTextBArray);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// RSA的解密函数
        /// </summary>
        /// <param name="source">加密后的字符串</param>
        /// <returns>原始分散体字符串</returns>
        public static string RSADecrypt(string source)
        {
            try
            {
                byte[] CypherTextBArray;

                // The input must be valid Base64, or FormatException is thrown and then rethrown.
                // For example, "QUI=" decodes to the bytes 0x41 0x42.
                CypherTextBArray = Convert.FromBase64String(source);

                // Reads every byte back as UTF-8, so the output of RSAEncrypt returns to its
                // original text: "QUI=" gives "AB".
                return Encoding.UTF8.GetString(CypherTextBArray, 0, CypherTextBArray.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
	}
}
