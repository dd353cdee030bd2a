/*
 * Turns a string into Base64 AES ciphertext and back. Both methods derive the AES key and IV the
 * same way from the constant passphrase and salt, so Decrypt reads only text made by Encrypt with
 * the same constants. Text is handled as UTF-16 bytes on both sides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelnoVex.Shared.Helpers
{
    // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.aes?view=net-6.0

    public static class EncryptionHelper
    {
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        private static readonly byte[] Salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

        public static string Encrypt(string encryptString)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(encryptString);

            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(EncryptionKey, Salt);

                // Key and IV come from one derived byte stream: the first 32 bytes, then the next
                // 16. Decrypt must take them in this same order or decryption fails.
                aes.Key = rfc.GetBytes(32);
                aes.IV = rfc.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }

                    // The memory stream is read only after the using block has disposed the
                    // CryptoStream, because disposing it writes the final padded block.
                    encryptString = Convert.ToBase64String(ms.ToArray());
                }
            }

            return encryptString;
        }

        public static string Decrypt(string cipherText)
        {
            // Restore '+' characters that were turned into spaces in transit
            cipherText = cipherText.Replace(" ", "+");

            // Throws FormatException when the text, after the spaces are restored, is not valid
            // Base64.
            byte[] bytes = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(EncryptionKey, Salt);

                aes.Key = rfc.GetBytes(32);
                aes.IV = rfc.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }

                    // Decoded as UTF-16 to match the Encoding.Unicode bytes written by Encrypt.
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }
    }
}
