/*
 * Turns text into URL-safe AES ciphertext and back. The key is the SHA-256 hash of the CRYPTO_KEY
 * setting, and the IV is the MD5 hash of that key, so the same text gives the same ciphertext
 * while the setting is unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Portals.Models
{
    /// <summary>
    /// Encrypts the id carried by unsubscribe and preference links (AES, key from the CRYPTO_KEY
    /// setting), as URL-safe text.
    /// </summary>
    public class Crypto
    {
        public static string encrypt(string text)
        {
            using (var aes = Create())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
                return Convert.ToBase64String(cipher).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        public static string decrypt(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            // Restores the padding that encrypt trimmed. For example, 22 characters gives (4 - 22
            // % 4) % 4 = 2 '=' signs, and 24 characters gives 0.
            var cipher = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            using (var aes = Create())
            {
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        static Aes Create()
        {
            var aes = Aes.Create();
            // SHA-256 yields 32 bytes, so AES runs with a 256-bit key. MD5 yields 16 bytes,
            // exactly one AES block, as the IV needs. The setting is read on every call.
            var key = SHA256.HashData(Encoding.UTF8.GetBytes(Configuration.Instance["CRYPTO_KEY"]));
            aes.Key = key;
            aes.IV = MD5.HashData(key);
            return aes;
        }
    }
}
