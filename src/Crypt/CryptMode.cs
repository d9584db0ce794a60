namespace Crypt
{
    /// <summary>
    /// Direction of a <see cref="CryptStream"/>.
    /// </summary>
    public enum CryptMode
    {
        /// <summary>Data written to the stream is encrypted into the underlying stream.</summary>
        Crypt,
        /// <summary>Data read from the stream is decrypted from the underlying stream.</summary>
        Decrypt,
    }
}
