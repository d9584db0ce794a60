/*
 * Helpers to convert between hex text and bytes, cut a string into fixed-length pieces, and
 * produce an MD5 hex digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The caller must pass a preallocated array of at least hex.Length / 2 bytes; it is filled
        /// in place. An odd length returns false before anything is written. A bad pair returns
        /// false after the earlier bytes are already stored. For example, "0aFF" gives 0x0A, 0xFF,
        /// since either letter case is accepted.
        /// </summary>
        public static bool HexStringToByteArray(string hex, ref byte[] result)
        {
            if (hex.Length % 2 == 1)
                return false;

            int length = hex.Length >> 1;

            for (int i = 0; i < length; i++)
            {
                string symbol = hex.Substring(i * 2, 2);

                byte value;
                try
                {
                    value = Convert.ToByte(symbol, 16);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(string.Format("HexStringToByteArray hex='{0}' exception: {1}", hex, ex));
                    return false;
                }

                result[i] = value;
            }
            return true;
        }

        public static string ByteArrayToHexString(byte[] array)
        {
            StringBuilder result = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            {
                // Two lowercase hex digits per byte, so 10 becomes "0a".
                result.AppendFormat("{0:x2}", b);
            }
            return result.ToString();
        }


        public static string[] SplitString(string s, int partLength)
        {
            if (s.Length == 0)
                return new string[0];

            // Ceiling division: length 10 with partLength 4 gives 3 parts of 4, 4 and 2
            // characters.
            int partCount = (s.Length - 1) / partLength + 1;

            string[] result = new string[partCount];

            for (int i = 0; i < partCount; i++)
            {
                int start = i * partLength;
                int length = partLength;
                if (length > s.Length - start)
                {
                    length = s.Length - start;
                }
                result[i] = s.Substring(start, length);
            }
            return result;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input. Each byte is padded to two lowercase hex digits,
        /// which yields a 32-character string.
        /// </summary>
        public static string GetMD5(string src)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(src);
            MD5CryptoServiceProvider md5CryptoService = new MD5CryptoServiceProvider();
            byte[] hash = md5CryptoService.ComputeHash(inputBytes);

            string result = string.Empty;

            for (int i = 0; i < hash.Length; i++)
            {
                result += Convert.ToString(hash[i], 16).PadLeft(2, '0');
            }
            return result.PadLeft(32, '0');
        }
    }
}
