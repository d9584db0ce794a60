// Stand-in for the Unity engine (UnityEngine.Texture2D): keeps its pixels and the image bytes it was loaded from;
// reads the size of PNG/JPEG images and writes real (uncompressed-filter) PNG files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live in a Color32 array that is made lazily, all white, whenever its length no longer
    /// equals width times height, so any size change wipes them. LoadImage sets the size and keeps
    /// the encoded bytes. m_PixelsChanged, which every pixel write sets and LoadImage clears,
    /// decides whether the encoders return those bytes or write the array out as a new PNG. Apply
    /// uploads nothing and only counts updates.
    /// </summary>
    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        byte[] m_ImageBytes;      // the encoded image last loaded, returned as-is by EncodeToPNG while unchanged
        bool m_PixelsChanged;
        TextureFormat m_Format = TextureFormat.RGBA32;
        bool m_MipChain = true;
        bool m_Readable = true;

        static Texture2D s_White, s_Black, s_Gray, s_Normal;

        internal Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = textureFormat;
            m_MipChain = mipChain;
        }

        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Solid("UnityWhite", new Color32(255, 255, 255, 255))); } }
        public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Solid("UnityBlack", new Color32(0, 0, 0, 255))); } }
        public static Texture2D grayTexture { get { return s_Gray ?? (s_Gray = Solid("UnityGrey", new Color32(128, 128, 128, 255))); } }
        public static Texture2D normalTexture { get { return s_Normal ?? (s_Normal = Solid("UnityNormalMap", new Color32(128, 128, 255, 255))); } }

        static Texture2D Solid(string name, Color32 c)
        {
            var t = new Texture2D(4, 4);
            t.name = name;
            t.Fill(c);
            return t;
        }

        public TextureFormat format { get { return m_Format; } }
        public int mipmapCount { get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }
        public bool isReadable { get { return m_Readable; } }
        public bool alphaIsTransparency { get; set; }

        Color32[] Pixels
        {
            get
            {
                int n = m_Width * m_Height;
                if (m_Pixels == null || m_Pixels.Length != n)
                {
                    m_Pixels = new Color32[n];
                    for (int i = 0; i < n; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
                }
                return m_Pixels;
            }
        }

        void Fill(Color32 c)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = c;
            m_PixelsChanged = true;
        }

        int Index(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return -1;
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return i < 0 ? new Color(0f, 0f, 0f, 0f) : (Color)Pixels[i];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        /// <summary>
        /// The mip level is ignored and level 0 is returned, as in every overload here that takes a
        /// miplevel, whereas Unity returns the pixels of the mip level asked for.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }

        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
            m_PixelsChanged = true;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
            m_PixelsChanged = true;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) p[py * m_Width + px] = colors[j * blockWidth + i];
                }
            m_PixelsChanged = true;
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // Non-readable is only recorded: GetPixels and SetPixels still work afterwards,
            // whereas Unity throws for a texture that is not readable.
            if (makeNoLongerReadable) m_Readable = false;
            IncrementUpdateCount();
        }

        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = null;
            m_ImageBytes = null;
            return true;
        }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            m_MipChain = hasMipMap;
            return Resize(width, height);
        }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // Nothing is rendered here: the region read is transparent black.
            var p = Pixels;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) p[y * m_Width + x] = new Color32(0, 0, 0, 0);
                }
            m_PixelsChanged = true;
        }

        public byte[] GetRawTextureData()
        {
            var p = Pixels;
            // This always gives four RGBA bytes per pixel of level 0, whatever format says,
            // whereas Unity returns the data in the texture's own format with the mip levels
            // included.
            var bytes = new byte[p.Length * 4];
            for (int i = 0; i < p.Length; i++)
            {
                bytes[i * 4] = p[i].r; bytes[i * 4 + 1] = p[i].g; bytes[i * 4 + 2] = p[i].b; bytes[i * 4 + 3] = p[i].a;
            }
            return bytes;
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            var p = Pixels;
            // Data that is too short fills only as many whole pixels as it holds and leaves the
            // rest unchanged, whereas Unity rejects data too small for the texture.
            for (int i = 0; i < p.Length && i * 4 + 3 < data.Length; i++)
                p[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            m_PixelsChanged = true;
        }

        /// <summary>Takes PNG or JPEG bytes: the texture takes the image's size and keeps the bytes; pixels are not decoded.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            int w, h;
            if (!ReadImageSize(data, out w, out h))
            {
                // The engine shows an 8x8 "missing" image for bytes it cannot read and returns false.
                Resize(8, 8);
                return false;
            }
            // Resize drops the pixel array, so after a load GetPixels gives newly made all-white
            // pixels, not the image that Unity would decode.
            Resize(w, h);
            m_Format = TextureFormat.RGBA32;
            m_ImageBytes = (byte[])data.Clone();
            m_PixelsChanged = false;
            if (markNonReadable) m_Readable = false;
            return true;
        }

        static bool ReadImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            // PNG: signature then the IHDR chunk with big-endian width and height.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return width > 0 && height > 0;
            }
            // JPEG: walk the markers to the first start-of-frame.
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        /// <summary>The loaded PNG as it was when untouched, otherwise the pixels written as a PNG file.</summary>
        public byte[] EncodeToPNG()
        {
            if (m_ImageBytes != null && !m_PixelsChanged && m_ImageBytes.Length > 4 && m_ImageBytes[0] == 0x89)
                return (byte[])m_ImageBytes.Clone();
            return WritePng();
        }

        /// <summary>No JPEG encoder here: writes the image as PNG.</summary>
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            // quality is ignored, and an unchanged loaded JPEG comes back byte for byte.
            if (m_ImageBytes != null && !m_PixelsChanged && m_ImageBytes.Length > 2 && m_ImageBytes[0] == 0xFF && m_ImageBytes[1] == 0xD8)
                return (byte[])m_ImageBytes.Clone();
            return WritePng();
        }

        byte[] WritePng()
        {
            var p = Pixels;
            var raw = new MemoryStream();
            // PNG rows go top to bottom; texture rows go bottom to top.
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = p[y * m_Width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            byte[] rawBytes = raw.ToArray();

            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var deflate = new DeflateStream(z, CompressionMode.Compress, true)) deflate.Write(rawBytes, 0, rawBytes.Length);
            uint adler = Adler32(rawBytes);
            WriteBE(z, adler);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)m_Width);
            WriteBE(ihdr, (uint)m_Height);
            ihdr.WriteByte(8); ihdr.WriteByte(6); ihdr.WriteByte(0); ihdr.WriteByte(0); ihdr.WriteByte(0);
            WriteChunk(png, "IHDR", ihdr.ToArray());
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] t = Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, t);
            crc = Crc(crc, data);
            WriteBE(s, crc ^ 0xFFFFFFFFu);
        }

        static uint[] s_CrcTable;

        static uint Crc(uint crc, byte[] data)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            foreach (byte b in data) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            return (b << 16) | a;
        }
    }
}
