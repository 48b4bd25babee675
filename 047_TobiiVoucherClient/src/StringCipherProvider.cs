using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Tobii.Voucher.Client
{
    public static class StringCipherProvider
    {
        // This constant determines the number of bits used during encryption and decryption process.
        // List of valid values: 128, 192 or 256.
        private const int Keysize = 128;

        public static string Encrypt(string textToEncrypt, string key)
        {
            try
            {
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    rijndaelManaged.Mode = CipherMode.CBC;
                    rijndaelManaged.Padding = PaddingMode.PKCS7;

                    // This set the KeySize property, BlockSize property instead performs a test for
                    // proper viable sizes and then it returns the normalized size.
                    rijndaelManaged.KeySize = Keysize;
                    rijndaelManaged.BlockSize = Keysize;

                    var stkey = Encoding.UTF8.GetBytes(key);
                    var ivKey = new byte[16];
                    int length = stkey.Length;
                    if (length > ivKey.Length)
                    {
                        length = ivKey.Length;
                    }
                    Array.Copy(stkey, ivKey, length);

                    rijndaelManaged.Key = ivKey;
                    rijndaelManaged.IV = ivKey; //For AES128, IV length must have 16 bytes as well.

                    var encryptor = rijndaelManaged.CreateEncryptor();

                    var textBytes = Encoding.UTF8.GetBytes(textToEncrypt);
                    var result = encryptor.TransformFinalBlock(textBytes, 0, textBytes.Length);

                    return HttpServerUtility.UrlTokenEncode(result);
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
