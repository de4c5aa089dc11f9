// Stand-in for the AvoEx AES plug-in: AES-CBC of UTF-8 text as Base64, with the caller's IV and one
// process-wide key that the game-server stand-in shares. This is the protocol's own encryption.
using System;
using System.Security.Cryptography;
using System.Text;

namespace AvoEx
{
    public static class AesEncryptor
    {
        /// <summary>The key both sides of the protocol hold in this process.</summary>
        public static byte[] Key { get; set; } = RandomNumberGenerator.GetBytes(32);

        public static string EncryptIV(string text, byte[] iv)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv));
        }

        /// <summary>Bad input throws.</summary>
        public static string DecryptIV(string text, byte[] iv)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), iv));
        }
    }
}
