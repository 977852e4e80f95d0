// Stand-in for UnityEngine's textures (Unity engine, not available here): Texture2D keeps real pixels (mip 0 only), LoadImage/EncodeToPNG go through StbImageSharp/StbImageWriteSharp; render textures, arrays and cubemaps hold only their settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27,
        DXT1Crunched = 28, DXT5Crunched = 29, RG16 = 62, R8 = 63
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9,
        ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20,
        RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25, R16 = 28
    }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public partial class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        [SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] TextureWrapMode m_WrapU, m_WrapV, m_WrapW;
        [SerializeField] int m_AnisoLevel = 1;
        [SerializeField] float m_MipMapBias;
        [SerializeField] internal int m_MipCount = 1;
        [SerializeField] internal bool m_Readable = true;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public virtual Rendering.TextureDimension dimension => Rendering.TextureDimension.Tex2D;
        public FilterMode filterMode { get => m_FilterMode; set => m_FilterMode = value; }
        public TextureWrapMode wrapMode { get => m_WrapU; set => m_WrapU = m_WrapV = m_WrapW = value; }
        public TextureWrapMode wrapModeU { get => m_WrapU; set => m_WrapU = value; }
        public TextureWrapMode wrapModeV { get => m_WrapV; set => m_WrapV = value; }
        public TextureWrapMode wrapModeW { get => m_WrapW; set => m_WrapW = value; }
        public int anisoLevel { get => m_AnisoLevel; set => m_AnisoLevel = value; }
        public float mipMapBias { get => m_MipMapBias; set => m_MipMapBias = value; }
        public int mipmapCount => m_MipCount;
        public bool isReadable => m_Readable;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;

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
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            m_Format = textureFormat;
            Init(width, height, mipCount != 1);
        }

        void Init(int w, int h, bool mipChain)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
            m_MipCount = mipChain ? MipCount(m_Width, m_Height) : 1;
            m_Readable = true;
        }

        public TextureFormat format => m_Format;
        public override int width { get => m_Width; set { } }
        public override int height { get => m_Height; set { } }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
            => new Texture2D(width, height, format, mipChain, linear);
        public void UpdateExternalTexture(IntPtr nativeTex) { }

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

        int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Repeat: v %= size; return v < 0 ? v + size : v;
                case TextureWrapMode.Mirror:
                    int period = size * 2;
                    v %= period; if (v < 0) v += period;
                    return v < size ? v : period - 1 - v;
                default: return Math.Min(Math.Max(v, 0), size - 1);
            }
        }

        public Color GetPixel(int x, int y) => GetPixel(x, y, 0);
        public Color GetPixel(int x, int y, int mipLevel)
        {
            if (mipLevel != 0 || m_Pixels.Length == 0) return default;
            return m_Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Pixels.Length == 0) return default;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(bottom, top, ty);
        }
        public void SetPixel(int x, int y, Color color) => SetPixel(x, y, color, 0);
        public void SetPixel(int x, int y, Color color, int mipLevel)
        {
            if (mipLevel != 0 || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        // Only mip 0 is kept: other levels read back blank and writes to them are dropped.
        public Color[] GetPixels() => GetPixels(0);
        public Color[] GetPixels(int miplevel)
            => miplevel == 0 ? (Color[])m_Pixels.Clone() : new Color[MipWidth(miplevel) * MipHeight(miplevel)];
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) => GetPixels(x, y, blockWidth, blockHeight, 0);
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            var result = new Color[blockWidth * blockHeight];
            if (miplevel != 0) return result;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i < m_Width && y + j < m_Height) result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }
        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel) => Array.ConvertAll(GetPixels(miplevel), c => (Color32)c);

        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel != 0) return;
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) => SetPixels(x, y, blockWidth, blockHeight, colors, 0);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            if (miplevel != 0) return;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels(Array.ConvertAll(colors, c => (Color)c), miplevel);

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) m_Readable = false; }

        public bool Resize(int width, int height) { Init(width, height, m_MipCount > 1); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { m_Format = format; Init(width, height, hasMipMap); return true; }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

        // Render textures hold no pixels, so there is nothing to read back.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        internal bool Decode(byte[] data, bool markNonReadable)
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
            if (markNonReadable) m_Readable = false;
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
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Decode(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
    }

    public partial class Texture2DArray : Texture
    {
        [SerializeField] int m_Depth;
        [SerializeField] TextureFormat m_Format;

        Texture2DArray() : this(1, 1, 1, TextureFormat.RGBA32, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) : this(width, height, depth, textureFormat, mipChain, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; m_Depth = depth; m_Format = textureFormat;
            m_MipCount = mipChain ? MipCount(width, height) : 1;
        }

        public int depth => m_Depth;
        public TextureFormat format => m_Format;
        public override Rendering.TextureDimension dimension => Rendering.TextureDimension.Tex2DArray;
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) m_Readable = false; }
    }

    public partial class Cubemap : Texture
    {
        [SerializeField] TextureFormat m_Format;

        Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = m_Height = width; m_Format = textureFormat;
            m_MipCount = mipChain ? MipCount(width, width) : 1;
        }

        public TextureFormat format => m_Format;
        public override Rendering.TextureDimension dimension => Rendering.TextureDimension.Cube;
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) m_Readable = false; }
    }

    public partial struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public Rendering.TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }

        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; volumeDepth = 1; dimension = Rendering.TextureDimension.Tex2D; autoGenerateMips = true;
        }
    }

    // A render target: keeps its size and settings; nothing is ever drawn into it.
    public partial class RenderTexture : Texture
    {
        static RenderTexture activeTexture;
        static RenderTexture() { StandIn.Engine.Resetting += () => activeTexture = null; }

        [SerializeField] int m_Depth;
        [SerializeField] RenderTextureFormat m_Format;
        [SerializeField] RenderTextureReadWrite m_ReadWrite;
        [SerializeField] bool m_UseMipMap, m_AutoGenerateMips = true, m_EnableRandomWrite, m_Created;
        [SerializeField] int m_AntiAliasing = 1, m_VolumeDepth = 1;
        [SerializeField] Rendering.TextureDimension m_Dimension = Rendering.TextureDimension.Tex2D;

        RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; m_Depth = depth; m_Format = format; m_ReadWrite = readWrite;
        }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat)
        {
            m_UseMipMap = desc.useMipMap; m_AutoGenerateMips = desc.autoGenerateMips; m_AntiAliasing = Math.Max(1, desc.msaaSamples);
            m_VolumeDepth = desc.volumeDepth; m_Dimension = desc.dimension;
        }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.descriptor) { }

        public static RenderTexture active { get => activeTexture; set => activeTexture = value; }

        public override int width { get => m_Width; set => m_Width = value; }
        public override int height { get => m_Height; set => m_Height = value; }
        public int depth { get => m_Depth; set => m_Depth = value; }
        public RenderTextureFormat format { get => m_Format; set => m_Format = value; }
        public bool sRGB => m_ReadWrite == RenderTextureReadWrite.sRGB;
        public bool useMipMap { get => m_UseMipMap; set { m_UseMipMap = value; m_MipCount = value ? MipCount(m_Width, m_Height) : 1; } }
        public bool autoGenerateMips { get => m_AutoGenerateMips; set => m_AutoGenerateMips = value; }
        public bool enableRandomWrite { get => m_EnableRandomWrite; set => m_EnableRandomWrite = value; }
        public int antiAliasing { get => m_AntiAliasing; set => m_AntiAliasing = value; }
        public int volumeDepth { get => m_VolumeDepth; set => m_VolumeDepth = value; }
        public override Rendering.TextureDimension dimension => m_Dimension;
        public RenderTextureDescriptor descriptor
        {
            get => new RenderTextureDescriptor(m_Width, m_Height, m_Format, m_Depth)
            { useMipMap = m_UseMipMap, autoGenerateMips = m_AutoGenerateMips, msaaSamples = m_AntiAliasing, volumeDepth = m_VolumeDepth, dimension = m_Dimension, sRGB = sRGB };
            set
            {
                m_Width = value.width; m_Height = value.height; m_Format = value.colorFormat; m_Depth = value.depthBufferBits;
                m_UseMipMap = value.useMipMap; m_AutoGenerateMips = value.autoGenerateMips; m_AntiAliasing = value.msaaSamples;
            }
        }

        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public bool IsCreated() => m_Created;
        public void DiscardContents() { }
        public void MarkRestoreExpected() { }
        public void GenerateMips() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format, readWrite) { m_AntiAliasing = antiAliasing, name = "TempBuffer" };
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc) { name = "TempBuffer" };
        public static void ReleaseTemporary(RenderTexture temp) { if (temp) temp.m_Created = false; }
    }
}
