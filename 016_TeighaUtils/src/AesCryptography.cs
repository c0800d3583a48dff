/*
 * Encrypts and decrypts byte arrays with AES under one fixed key made when the type loads; each
 * cipher text carries a fresh IV in its first 16 bytes, which decryption reads back, so the two
 * methods work only as a pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TeighaUtils
{
    /// <summary>
    /// Шифрование файла настроек почты (AES). The output is the random IV followed by the cipher
    /// text, so the same settings encrypt differently each time and decrypt with the one key.
    /// </summary>
    public static class AesCryptography
    {
        /// <summary>
        /// The 32-byte SHA-256 digest of a constant string serves as an AES-256 key that is the
        /// same on every run.
        /// </summary>
        static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("TeighaUtils.MailConfig"));

        public static byte[] EncryptStringToBytes_Aes(byte[] _plain)
        {
            if (_plain == null || _plain.Length == 0)
                throw new ArgumentNullException("_plain");
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    // Writing the IV first lets decryption recover it without storing it anywhere
                    // else.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream is disposed before ToArray, and disposing writes the final
                    // padded block into ms.
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cs.Write(_plain, 0, _plain.Length);
                    return ms.ToArray();
                }
            }
        }

        public static byte[] DecryptStringFromBytes_Aes(byte[] _cipher)
        {
            // At least 17 bytes are needed: 16 for the IV plus some cipher text.
            if (_cipher == null || _cipher.Length <= 16)
                throw new ArgumentNullException("_cipher");
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(_cipher, iv, 16);
                aes.IV = iv;
                using (MemoryStream plain = new MemoryStream())
                {
                    // Only the bytes after the IV are decrypted; a wrong key or damaged data makes
                    // padding removal throw a CryptographicException.
                    using (CryptoStream cs = new CryptoStream(new MemoryStream(_cipher, 16, _cipher.Length - 16), aes.CreateDecryptor(), CryptoStreamMode.Read))
                        cs.CopyTo(plain);
                    return plain.ToArray();
                }
            }
        }
    }
}
