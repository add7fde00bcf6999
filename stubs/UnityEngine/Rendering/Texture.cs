// Engine stand-in: Texture, Texture2D and RenderTexture with their format and sampling enums. A
// Texture2D keeps the pixels set on it and gives them back; a RenderTexture holds no pixels, so
// ReadPixels from it leaves the texture as it was.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        int _width;
        int _height;

        internal Texture(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int width { get { return _width; } }
        public int height { get { return _height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat _format;
        Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : base(width, height)
        {
            _format = textureFormat;
            _pixels = new Color[width * height];
        }

        internal TextureFormat format { get { return _format; } }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            _pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // Always clamps the coordinates to the edge. The engine clamps only when wrapMode is
            // Clamp and repeats the coordinates under Repeat, which is the default set above.
            x = System.Math.Min(System.Math.Max(x, 0), width - 1);
            y = System.Math.Min(System.Math.Max(y, 0), height - 1);
            return _pixels[y * width + x];
        }

        /// <summary>Row by row from the bottom-left, width × height colours.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length)
                throw new System.ArgumentException("Texture2D.SetPixels: array size does not match the texture");
            System.Array.Copy(colors, _pixels, colors.Length);
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void Apply() { }

        /// <summary>
        /// Does nothing, so the texture keeps its pixels whatever is read. The engine copies the
        /// area from RenderTexture.active, or from the screen when that is null.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : base(width, height)
        {
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        internal int depth { get; private set; }
        internal RenderTextureFormat format { get; private set; }
    }
}
