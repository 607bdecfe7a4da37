/*
 * Converts text to and from Base64 AES ciphertext using a string key, ECB mode and the default
 * padding; Decrypt reverses each step of Encrypt, so both must receive the same key string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace tougou_core.Common.Security
{
    public static class AESEncrypt
    {
        /// <summary>
        /// 暗号化メソッド
        /// </summary>
        /// <param name="plainText">暗号化する文字列</param>
        /// <param name="key">AES暗号化キー</param>
        /// <returns>暗号化された文字列</returns>
        public static string Encrypt(string plainText, string key)
        {
            using (var aes = new AesManaged())
            {
                // ECB takes no IV, so the random aes.IV passed below has no effect, which is why
                // Decrypt's different IV still recovers the text.
                aes.Mode = CipherMode.ECB;

                // The key is the string's UTF-8 bytes, so it must come to 16, 24 or 32 bytes, such
                // as 32 ASCII characters for AES-256; other lengths throw here.
                var encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(key), aes.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    // Leaving this block disposes the CryptoStream, which writes the final padded
                    // block into msEncrypt before ToArray reads it.
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swSteramWriter = new StreamWriter(csEncrypt))
                    {
                        //csEncryptに暗号化したいデータを流すことによって
                        //暗号化され、暗号化したデータはmsEncryptに格納される
                        swSteramWriter.Write(plainText);
                    }
                    //暗号化された文字列を取得
                    byte[] encrypted = msEncrypt.ToArray();
                    string encryptedText = Convert.ToBase64String(encrypted);
                    return encryptedText;
                }
            }
        }

        /// <summary>
        /// 復号メソッド
        /// </summary>
        /// <param name="encryptedText">復号する文字列</param>
        /// <param name="key">AES暗号化キー</param>
        /// <returns>復号された文字列</returns>
        public static string Decrypt(string encryptedText, string key)
        {
            string plainText = null;
            using (var aes = new AesManaged())
            {
                // Non-Base64 input throws FormatException; a wrong key typically fails the padding
                // check in ReadToEnd with CryptographicException.
                aes.Mode = CipherMode.ECB;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aes.CreateDecryptor(Encoding.UTF8.GetBytes(key), aes.IV);
                //暗号化された文字列から復号器を作成します。
                using (MemoryStream msEncrypted = new MemoryStream(Convert.FromBase64String(encryptedText)))
                using (CryptoStream csDecrypt = new CryptoStream(msEncrypted, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                {
                    //復号した文字列を読み込みます
                    plainText = srDecrypt.ReadToEnd();
                }
            }
            return plainText;
        }
    }
}
