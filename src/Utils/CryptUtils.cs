using System;
using System.Text;
using Crypt;

namespace Utils
{
    /// <summary>
    /// Encrypts strings for the cloud save profile: the UTF-8 text is encrypted as by
    /// Crypt.CryptStream (16-byte initial counter block + AES-CTR data) and written as Base64, so the
    /// result never starts with '{' and is never mistaken for plain JSON.
    /// </summary>
    public static class CryptUtils
    {
        public static string EncryptString(string text, ulong key)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] initialCounter = CryptCipher.NewInitialCounter();
            var result = new byte[initialCounter.Length + data.Length];
            Buffer.BlockCopy(initialCounter, 0, result, 0, initialCounter.Length);
            Buffer.BlockCopy(data, 0, result, initialCounter.Length, data.Length);
            using (var cipher = new CryptCipher(key, initialCounter))
            {
                cipher.Transform(result, initialCounter.Length, data.Length);
            }
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Throws FormatException when text is not something EncryptString made.
        /// </summary>
        public static string DecryptString(string text, ulong key)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            byte[] data = Convert.FromBase64String(text);
            if (data.Length < CryptCipher.BlockSize)
                throw new FormatException("encrypted string is too short");

            var initialCounter = new byte[CryptCipher.BlockSize];
            Buffer.BlockCopy(data, 0, initialCounter, 0, initialCounter.Length);
            using (var cipher = new CryptCipher(key, initialCounter))
            {
                cipher.Transform(data, initialCounter.Length, data.Length - initialCounter.Length);
            }
            // A wrong key gives bytes that are not UTF-8; they are refused rather than turned into
            // replacement characters.
            var utf8 = new UTF8Encoding(false, true);
            try
            {
                return utf8.GetString(data, initialCounter.Length, data.Length - initialCounter.Length);
            }
            catch (DecoderFallbackException e)
            {
                throw new FormatException("encrypted string does not decrypt to text", e);
            }
        }
    }
}
