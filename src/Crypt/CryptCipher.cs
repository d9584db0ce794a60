using System;
using System.Security.Cryptography;

namespace Crypt
{
    /// <summary>
    /// The cipher behind <see cref="CryptStream"/> and Utils.CryptUtils: AES-256 in counter mode, i.e.
    /// the data is XORed with a key stream made by encrypting successive counter blocks. The AES key
    /// is the SHA-256 of the caller's 64-bit key (little-endian); every encrypted message starts with
    /// its own random 16-byte initial counter block.
    /// </summary>
    internal sealed class CryptCipher : IDisposable
    {
        public const int BlockSize = 16;

        private readonly ICryptoTransform blockEncryptor;
        private readonly byte[] counter = new byte[BlockSize];
        private readonly byte[] keyStream = new byte[BlockSize];
        private int keyStreamPos = BlockSize;

        public CryptCipher(ulong key, byte[] initialCounter)
        {
            if (initialCounter == null || initialCounter.Length != BlockSize)
                throw new ArgumentException("initial counter must be " + BlockSize + " bytes");

            Buffer.BlockCopy(initialCounter, 0, counter, 0, BlockSize);
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = DeriveKey(key);
                blockEncryptor = aes.CreateEncryptor();
            }
        }

        public static byte[] NewInitialCounter()
        {
            var iv = new byte[BlockSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            return iv;
        }

        private static byte[] DeriveKey(ulong key)
        {
            var keyBytes = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                keyBytes[i] = (byte)(key >> (8 * i));
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(keyBytes);
            }
        }

        /// <summary>
        /// XORs count bytes of buffer in place with the next bytes of the key stream. The same call
        /// encrypts and decrypts.
        /// </summary>
        public void Transform(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (keyStreamPos == BlockSize)
                {
                    blockEncryptor.TransformBlock(counter, 0, BlockSize, keyStream, 0);
                    IncrementCounter();
                    keyStreamPos = 0;
                }
                buffer[offset + i] ^= keyStream[keyStreamPos++];
            }
        }

        private void IncrementCounter()
        {
            for (int i = BlockSize - 1; i >= 0; i--)
            {
                if (++counter[i] != 0)
                    break;
            }
        }

        public void Dispose()
        {
            blockEncryptor.Dispose();
        }
    }
}
