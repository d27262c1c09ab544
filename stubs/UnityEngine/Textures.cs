// Stand-in for UnityEngine's Texture, Texture2D and RenderTexture: sizes and settings kept; Texture2D keeps its pixels and encodes PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0 }
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        Color[] px;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // mipmapCount is 1 with mipmaps and 0 without here, unlike Unity, which counts the
            // whole chain (9 for 256x256) and gives 1 without mipmaps.
            w = Math.Max(0, width); h = Math.Max(0, height); this.format = format; mipmapCount = mipmap ? 1 : 0;
            px = new Color[w * h];
        }
        public override int width { get { return w; } set { } }
        public override int height { get { return h; } set { } }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        /// <summary>
        /// Leaves the format and pixels unchanged here, unlike Unity, which converts the texture to
        /// a compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }
        /// <summary>
        /// Copies nothing here, unlike Unity, which reads the active render target into the
        /// texture's pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { Color32 c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static void BE(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
        static uint[] crcTable;
        static void Chunk(Stream o, string type, byte[] data)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; crcTable[n] = c; }
            }
            var head = new byte[8]; BE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4]; BE(tail, 0, crc ^ 0xFFFFFFFFu);
            o.Write(head, 0, 8); o.Write(data, 0, data.Length); o.Write(tail, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Textures in this pool are never freed here, unlike Unity, which releases temporaries
        /// left unused for a few frames.
        /// </summary>
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        bool created, inPool;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool enableRandomWrite { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.depth = depth; this.format = format; }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            foreach (var t in pool)
                if (t.inPool && t != null && t.w == width && t.h == height && t.depth == depthBuffer && t.format == format) { t.inPool = false; return t; }
            var r = new RenderTexture(width, height, depthBuffer, format);
            pool.RemoveAll(t => t == null);
            pool.Add(r); r.Create();
            return r;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.inPool = true; }
    }
}
