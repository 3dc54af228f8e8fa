// Stand-in for the accounting program's string cipher: AES with a hex key and IV, its output hex.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sage.cryptography
{
    public class StringCipher
    {
        public string KeyFromHex { get; set; }
        public string IV { get; set; }

        public string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromHexString(KeyFromHex);
                return Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Convert.FromHexString(IV)));
            }
        }
    }
}
