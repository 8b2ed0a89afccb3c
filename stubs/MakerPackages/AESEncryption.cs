// Stand-in for the maker's Encryption.Standard package, which no registry serves:
// AES encryption of a text under a key, the random IV set before the cipher text, all as Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Standard.BusinessServices
{
    public static class AESEncryption
    {
        public static string EncryptString(string text, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String([.. aes.IV, .. cipher]);
            }
        }
    }
}
