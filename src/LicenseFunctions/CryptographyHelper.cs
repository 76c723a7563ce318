using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LicenseFunctions
{
    /// <summary>
    /// Symmetric encryption of licence strings: AES with a random IV, authenticated with an HMAC, as
    /// Base64. Decrypt undoes Encrypt and throws on any other text.
    /// </summary>
    public static class CryptographyHelper
    {
        private static readonly byte[] keys = new Rfc2898DeriveBytes("MultichannelAsioRenderer license data",
            Encoding.UTF8.GetBytes("JALLENIA Systems"), 1000).GetBytes(64);

        public static string Encrypt(string plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = keys.Take(32).ToArray();
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                }
                byte[] message = aes.IV.Concat(cipher).ToArray();
                return Convert.ToBase64String(message.Concat(Mac(message)).ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            byte[] all = Convert.FromBase64String(cipherText);
            if (all.Length < 16 + 32)
            {
                throw new CryptographicException("Not an encrypted licence string");
            }
            byte[] message = all.Take(all.Length - 32).ToArray();
            if (!Mac(message).SequenceEqual(all.Skip(all.Length - 32)))
            {
                throw new CryptographicException("Not an encrypted licence string");
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = keys.Take(32).ToArray();
                aes.IV = message.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(message, 16, message.Length - 16));
                }
            }
        }

        private static byte[] Mac(byte[] message)
        {
            using (var hmac = new HMACSHA256(keys.Skip(32).ToArray()))
            {
                return hmac.ComputeHash(message);
            }
        }
    }
}
