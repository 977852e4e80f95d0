// Stand-in for UnityEngine's textures (Unity engine, not available here): Texture2D and RenderTexture keep real pixels (mip 0 only), LoadImage/EncodeToPNG go through StbImageSharp/StbImageWriteSharp; arrays hold their slices' pixels (mip 0); cubemaps hold only their settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, BC6H = 24
    }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public partial class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        [SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] TextureWrapMode m_WrapU;
        [SerializeField] int m_AnisoLevel = 1;
        [SerializeField] float m_MipMapBias;
        [SerializeField] internal int m_MipCount = 1;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get => m_FilterMode; set => m_FilterMode = value; }
        public TextureWrapMode wrapMode { get => m_WrapU; set => m_WrapU = value; }
        public int anisoLevel { get => m_AnisoLevel; set => m_AnisoLevel = value; }
        public float mipMapBias { get => m_MipMapBias; set => m_MipMapBias = value; }
        public int mipmapCount => m_MipCount;

        // The pixels of mip 0 by rows from the bottom, the array itself; null where none are held (read as clear).
        internal virtual Color[] Pixels => null;
        // The pixels of one element (an array's slice) as Pixels holds them; a plain texture is its one element.
        internal virtual Color[] Element(int element) => Pixels;

        internal static int MipCount(int w, int h)
        {
            int n = 1, size = Math.Max(w, h);
            while (size > 1) { size >>= 1; n++; }
            return n;
        }
    }

    public partial class Texture2D : Texture
    {
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] Color[] m_Pixels = new Color[0];

        // Blank placeholder (Resources.Load of art): a 2x2 texture, as `new Texture2D(2, 2)`.
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            Init(width, height, mipChain);
        }

        void Init(int w, int h, bool mipChain)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
            m_MipCount = mipChain ? MipCount(m_Width, m_Height) : 1;
        }

        public override int width { get => m_Width; set { } }
        public override int height { get => m_Height; set { } }
        internal override Color[] Pixels => m_Pixels;

        // The textures made over a native texture, by its pointer: the plugin that owns it writes their pixels.
        internal static readonly System.Collections.Generic.Dictionary<IntPtr, Texture2D> external = new System.Collections.Generic.Dictionary<IntPtr, Texture2D>();
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
            => external[nativeTex] = new Texture2D(width, height, format, mipChain, linear);

        bool IsFloat => m_Format == TextureFormat.RHalf || m_Format == TextureFormat.RGHalf || m_Format == TextureFormat.RGBAHalf
            || m_Format == TextureFormat.RFloat || m_Format == TextureFormat.RGFloat || m_Format == TextureFormat.RGBAFloat || m_Format == TextureFormat.BC6H;

        // What the format keeps of a colour: 8-bit formats round to 1/255, formats without alpha read back opaque.
        Color Store(Color c)
        {
            if (!IsFloat) c = (Color32)c;
            if (m_Format == TextureFormat.RGB24 || m_Format == TextureFormat.RGB565 || m_Format == TextureFormat.DXT1) c.a = 1f;
            return c;
        }

        int MipWidth(int mip) => Math.Max(1, m_Width >> mip);
        int MipHeight(int mip) => Math.Max(1, m_Height >> mip);

        /// <summary>
        /// A mip above 0 comes back as a clear array of that mip's size, for example 2x2 for mip 1
        /// of a 4x4 texture; Unity returns that mip's real pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel)
            => miplevel == 0 ? (Color[])m_Pixels.Clone() : new Color[MipWidth(miplevel) * MipHeight(miplevel)];
        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel) => Array.ConvertAll(GetPixels(miplevel), c => (Color32)c);

        public void SetPixels(Color[] colors, int miplevel)
        {
            // Writes to any mip but 0 are dropped here, while Unity writes the pixels into that
            // mip level.
            if (miplevel != 0) return;
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public void Apply() => Apply(true, false);
        /// <summary>
        /// Both arguments are ignored. After makeNoLongerReadable is true, the pixels still read
        /// back here, while in Unity the texture stops being readable from script.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Reads the active render texture's pixels in the rectangle into this texture at destX, destY (the screen has none).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (!from) return;
            Color[] pixels = from.Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = (int)source.x + x, fy = (int)source.y + y, tx = destX + x, ty = destY + y;
                    // Pixels outside either texture are skipped one by one with no message, so a
                    // partly out-of-range rectangle copies its overlap. Unity instead reports
                    // reading out of bounds.
                    if (fx < from.width && fy < from.height && tx < m_Width && ty < m_Height)
                        m_Pixels[ty * m_Width + tx] = Store(pixels[fy * from.width + fx]);
                }
        }

        internal bool Decode(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Data == null) return false;
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            m_Format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Init(image.Width, image.Height, m_MipCount > 1);
            // The image's first row is its top; Unity's row 0 is the bottom.
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    int i = ((m_Height - 1 - y) * m_Width + x) * 4;
                    m_Pixels[y * m_Width + x] = Store(new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            return true;
        }

        internal byte[] EncodePng()
        {
            var data = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int i = ((m_Height - 1 - y) * m_Width + x) * 4;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
                }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
    }

    public partial class Texture2DArray : Texture
    {
        [SerializeField] int m_Depth;
        // The slices' pixels by rows from the bottom, each made when it is first written; null reads as clear.
        [SerializeField] Color[][] m_Slices;

        Texture2DArray() : this(1, 1, 1, TextureFormat.RGBA32, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) : this(width, height, depth, textureFormat, mipChain, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; m_Depth = depth;
            m_MipCount = mipChain ? MipCount(width, height) : 1;
            m_Slices = new Color[depth][];
        }

        public int depth => m_Depth;
        internal override Color[] Element(int element) => m_Slices[element];
        internal void SetElement(int element, Color[] pixels) => m_Slices[element] = (Color[])pixels?.Clone();

        public Color[] GetPixels(int arrayElement) => (Color[])m_Slices[arrayElement]?.Clone() ?? new Color[m_Width * m_Height];
    }

    public partial class Cubemap : Texture
    {
        Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = m_Height = width;
            m_MipCount = mipChain ? MipCount(width, width) : 1;
        }
    }

    public partial struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat;
        }
    }

    // A render target: keeps its size, settings and pixels; only blits draw into it.
    public partial class RenderTexture : Texture
    {
        Color[] m_Pixels;
        internal override Color[] Pixels => m_Pixels != null && m_Pixels.Length == m_Width * m_Height ? m_Pixels : (m_Pixels = new Color[m_Width * m_Height]);

        static RenderTexture activeTexture;
        static RenderTexture() { StandIn.Engine.Resetting += () => activeTexture = null; }

        [SerializeField] bool m_UseMipMap, m_AutoGenerateMips = true;

        RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // Depth, format and readWrite are ignored, so the texture keeps only its size. Unity
            // keeps the colour format and depth buffer asked for.
            m_Width = width; m_Height = height;
        }

        public static RenderTexture active { get => activeTexture; set => activeTexture = value; }

        public override int width { get => m_Width; set => m_Width = value; }
        public override int height { get => m_Height; set => m_Height = value; }
        public bool useMipMap { get => m_UseMipMap; set { m_UseMipMap = value; m_MipCount = value ? MipCount(m_Width, m_Height) : 1; } }
        public bool autoGenerateMips { get => m_AutoGenerateMips; set => m_AutoGenerateMips = value; }

        public void GenerateMips() { }

        /// <summary>
        /// Each call makes a new texture. ReleaseTemporary does nothing, so no texture is ever
        /// pooled or reused, unlike Unity, which hands back released buffers of a matching
        /// description.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format, readWrite) { name = "TempBuffer" };
        public static void ReleaseTemporary(RenderTexture temp) { }
    }
}
