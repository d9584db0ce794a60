using System;
using System.IO;

namespace Crypt
{
    /// <summary>
    /// Encrypts what is written to it (CryptMode.Crypt) or decrypts what is read from it
    /// (CryptMode.Decrypt), keyed by a 64-bit key; the format is that of <see cref="CryptCipher"/>: a
    /// 16-byte initial counter block, then the data XORed with the AES key stream (same length as
    /// the data). Used for the cached web config and the bundled packs list, both gzipped before
    /// encryption. Disposing it does not close the underlying stream.
    /// </summary>
    public class CryptStream : Stream
    {
        private readonly Stream baseStream;
        private readonly CryptMode mode;
        private readonly ulong key;
        private CryptCipher cipher;
        private byte[] buffer = new byte[0];
        private bool disposed;

        public CryptStream(Stream baseStream, CryptMode mode, ulong key)
        {
            if (baseStream == null)
                throw new ArgumentNullException("baseStream");
            if (mode == CryptMode.Crypt && !baseStream.CanWrite)
                throw new ArgumentException("stream is not writable", "baseStream");
            if (mode == CryptMode.Decrypt && !baseStream.CanRead)
                throw new ArgumentException("stream is not readable", "baseStream");

            this.baseStream = baseStream;
            this.mode = mode;
            this.key = key;
        }

        public override bool CanRead
        {
            get { return mode == CryptMode.Decrypt; }
        }

        public override bool CanWrite
        {
            get { return mode == CryptMode.Crypt; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] destination, int offset, int count)
        {
            if (mode != CryptMode.Decrypt)
                throw new NotSupportedException("CryptStream is in Crypt mode");
            if (disposed)
                throw new ObjectDisposedException("CryptStream");

            if (cipher == null)
            {
                var initialCounter = new byte[CryptCipher.BlockSize];
                int read = 0;
                while (read < initialCounter.Length)
                {
                    int n = baseStream.Read(initialCounter, read, initialCounter.Length - read);
                    if (n <= 0)
                        throw new InvalidDataException("encrypted data is too short");
                    read += n;
                }
                cipher = new CryptCipher(key, initialCounter);
            }

            int got = baseStream.Read(destination, offset, count);
            if (got > 0)
                cipher.Transform(destination, offset, got);
            return got;
        }

        public override void Write(byte[] source, int offset, int count)
        {
            if (mode != CryptMode.Crypt)
                throw new NotSupportedException("CryptStream is in Decrypt mode");
            if (disposed)
                throw new ObjectDisposedException("CryptStream");

            if (cipher == null)
            {
                var initialCounter = CryptCipher.NewInitialCounter();
                baseStream.Write(initialCounter, 0, initialCounter.Length);
                cipher = new CryptCipher(key, initialCounter);
            }

            // The caller's buffer is left as it was.
            if (buffer.Length < count)
                buffer = new byte[count];
            Buffer.BlockCopy(source, offset, buffer, 0, count);
            cipher.Transform(buffer, 0, count);
            baseStream.Write(buffer, 0, count);
        }

        public override void Flush()
        {
            if (mode == CryptMode.Crypt)
                baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (mode == CryptMode.Crypt)
                {
                    // Even empty data gets its header, so it decrypts to empty data.
                    if (cipher == null)
                        Write(new byte[0], 0, 0);
                    baseStream.Flush();
                }
                disposed = true;
                if (cipher != null)
                    cipher.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
