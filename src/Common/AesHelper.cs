/*
 * Turns strings into uppercase hex AES ciphertext and back, using one fixed key string set inside
 * each public method. AesEncrypt encodes the text as UTF-8, encrypts it in ECB mode with PKCS7
 * padding and hex-encodes the bytes through ByteToHex. AesDecrypt reverses this through HexToByte
 * and the same cipher settings, so both methods must keep the same key, mode and padding for a
 * round trip to work. Neither method throws: any failure yields an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DraneTix.Common
{
    /// <summary>
    /// AES加密解密帮助类
    /// </summary>
    public class AesHelper
    {
        /// <summary>
        /// byte[] 转 16进制字符串
        /// </summary>
        /// <param name="convertByte"></param>
        /// <returns></returns>
        private static string ByteToHex(byte[] convertByte)
        {
            // A capacity of three chars per byte fits the two hex digits plus the space each byte
            // gets before spaces are stripped.
            StringBuilder s = new StringBuilder(convertByte.Length * 3);
            foreach (byte b in convertByte)
            {
                // Convert.ToString(b, 16) gives lowercase digits with no leading zero, so 0x0A
                // becomes "a", then "0a", then "0a "; once spaces are removed each byte is always
                // exactly 2 characters.
                s.Append(Convert.ToString(b, 16).PadLeft(2,'0').PadRight(3,' '));
            }
            // Bytes 0x0A and 0xFF thus come out as "0AFF"; an empty array yields an empty string.
            return s.ToString().ToUpper().Replace(" ","");   //转大写并去空格
        }     

        /// <summary>
        /// 16进制字符串 转 byte[] 
        /// </summary>
        /// <param name="convertString"></param>
        /// <returns></returns>
        private static byte[] HexToByte(string convertString)
        {
            convertString = convertString.Replace(" ", "");  //去空格
            byte[] returnBytes = new byte[convertString.Length / 2];
            // Length is halved with integer division; an odd count makes the last Substring(i, 2)
            // run past the end and throw, and a non-hex pair makes Convert.ToByte throw
            // FormatException, both caught in AesDecrypt.
            for (int i = 0; i < convertString.Length; i += 2)
            {
                returnBytes[i / 2] = Convert.ToByte(convertString.Substring(i, 2), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// AES 加密
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static string AesEncrypt(string encryptString)
        {
            try
            {
                string Key = "VMMvlzz1654sZKX4";
                RijndaelManaged RijndaelCipher = new RijndaelManaged();       
                Byte[] PlainText = Encoding.UTF8.GetBytes(encryptString);     //字符串转字节数组  
                // The key string's UTF-8 bytes must number 16, 24 or 32 for AES to accept them,
                // and decryption must use the same bytes.
                RijndaelCipher.Key = Encoding.UTF8.GetBytes(Key);             //转字节数据密钥byte[]，加密解密密钥要一样              
                RijndaelCipher.IV = Encoding.UTF8.GetBytes(Key);              //转字节数据向量byte[]，加密解密向量要一样    
                RijndaelCipher.Mode = CipherMode.ECB;                  //加解密使用的算法模式
                // PKCS7 always adds padding, so output is the next multiple of 16 above the input
                // length: a 5-byte input gives 16 bytes (32 hex chars), a 16-byte input gives 32
                // bytes.
                RijndaelCipher.Padding = PaddingMode.PKCS7;            //加解密时使用的填充方式
                ICryptoTransform Transform = RijndaelCipher.CreateEncryptor();          //开始加密
                byte[] EncryptedData = Transform.TransformFinalBlock(PlainText, 0, PlainText.Length);      //最后加密得到的字节数组
                return ByteToHex(EncryptedData);      //转16进制字符串返回
            }
            catch
            {
                // Null input or any cipher error ends here; since even an empty string encrypts to
                // one padded block, an empty result from this method always means failure.
                return string.Empty;
            }
        }


        /// <summary>
        /// AES 解密
        /// </summary>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        public static string AesDecrypt(string decryptString)
        {
            try
            {
                string Key = "VMMvlzz1654sZKX4";
                RijndaelManaged RijndaelCipher = new RijndaelManaged();    
                // Hex parsing happens inside the try, so malformed text falls through to the
                // empty-string return.
                Byte[] EncryptedData = HexToByte(decryptString);   //16进制字符串转byte[]字节数组
                RijndaelCipher.Key = Encoding.UTF8.GetBytes(Key);          //转字节数据密钥byte[]，加密解密密钥要一样              
                RijndaelCipher.IV = Encoding.UTF8.GetBytes(Key);           //转字节数据向量byte[]，加密解密向量要一样  
                RijndaelCipher.Mode = CipherMode.ECB;                  //加解密使用的算法模式
                RijndaelCipher.Padding = PaddingMode.PKCS7;            //加解密时使用的填充方式
                ICryptoTransform Transform = RijndaelCipher.CreateDecryptor();           //开始解密
                // A wrong key or altered ciphertext usually fails the PKCS7 padding check and
                // throws CryptographicException.
                byte[] plainText = Transform.TransformFinalBlock(EncryptedData, 0, EncryptedData.Length);         //最后得到的字节数组
                return Encoding.UTF8.GetString(plainText);    //转字符串返回
            }
            catch
            {
                // Empty is returned both on failure and for ciphertext of an empty string, so
                // callers cannot tell these apart.
                return string.Empty;
            }
        }
    }
}
