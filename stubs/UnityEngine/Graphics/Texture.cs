// Plain stand-in for the Unity engine: Texture, Texture2D, Texture2DArray and RenderTexture, holding size and texels.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        int m_Width;
        int m_Height;
        // Texels row by row from the bottom; null while every texel equals m_Fill.
        Color[] m_Texels;
        Color m_Fill;

        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public float mipMapBias;

        protected Texture()
        {
        }

        public virtual int width
        {
            get => m_Width;
            set => Resize(value, m_Height);
        }

        public virtual int height
        {
            get => m_Height;
            set => Resize(m_Width, value);
        }

        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;

        internal void Resize(int w, int h)
        {
            if (w == m_Width && h == m_Height)
            {
                return;
            }
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Texels = null;
        }

        internal Color Texel(int x, int y) => m_Texels == null ? m_Fill : m_Texels[y * m_Width + x];

        internal void SetTexel(int x, int y, Color c) => Texels()[y * m_Width + x] = c;

        internal void FillTexels(Color c)
        {
            m_Texels = null;
            m_Fill = c;
        }

        internal Color[] Texels()
        {
            if (m_Texels == null)
            {
                m_Texels = new Color[m_Width * m_Height];
                if (m_Fill != default)
                {
                    Array.Fill(m_Texels, m_Fill);
                }
            }
            return m_Texels;
        }

        internal void CopyTexelsFrom(Texture src)
        {
            if (src.m_Texels == null)
            {
                FillTexels(src.m_Fill);
            }
            else
            {
                m_Texels = (Color[])src.m_Texels.Clone();
            }
        }

        internal int WrapX(int x) => Wrap(x, m_Width);
        internal int WrapY(int y) => Wrap(y, m_Height);

        int Wrap(int v, int size)
        {
            if (size <= 0)
            {
                return 0;
            }
            if (wrapMode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return Math.Clamp(v, 0, size - 1);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The textureFormat and mipChain arguments are ignored here, whereas Unity keeps them as
        /// the texture's format and mip count.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Texture2D: width and height must be greater than 0");
            }
            Resize(width, height);
            // A new texture in Unity starts out grey (205 of 255 in every channel).
            FillTexels(new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f));
        }

        // How many times Apply sent the texels to the device, for the host and tests.
        [field: NonSerialized] public int applyCount { get; private set; }

        public void SetPixel(int x, int y, Color color) => SetTexel(WrapX(x), WrapY(y), color);

        public Color[] GetPixels() => (Color[])Texels().Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            if (colors.Length != width * height)
            {
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            }
            Array.Copy(colors, Texels(), colors.Length);
        }

        // Reads from RenderTexture.active; source y counts from the bottom, as in Unity. Out-of-range texels are skipped.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null)
            {
                Debug.LogError("ReadPixels: no active RenderTexture to read from (the screen holds no texels in this stand-in).");
                return;
            }
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                int ry = sy + y;
                int dy = destY + y;
                if (ry < 0 || ry >= src.height || dy < 0 || dy >= height)
                {
                    continue;
                }
                for (int x = 0; x < w; x++)
                {
                    int rx = sx + x;
                    int dx = destX + x;
                    if (rx < 0 || rx >= src.width || dx < 0 || dx >= width)
                    {
                        continue;
                    }
                    SetTexel(dx, dy, src.Texel(rx, ry));
                }
            }
        }

        /// <summary>
        /// Both arguments are ignored and only the count rises, whereas Unity uploads the texels to
        /// the GPU and, when updateMipmaps is true, rebuilds the mip levels.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            applyCount++;
        }
    }

    public sealed class Texture2DArray : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public int volumeDepth = 1;
        public bool enableRandomWrite;
        public bool useMipMap;
        public bool autoGenerateMips = true;

        // The texture rendering and ReadPixels use; null is the screen.
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        /// <summary>
        /// The format argument is ignored here, whereas Unity keeps it as the texture's format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Resize(width, height);
            this.depth = depth;
            FillTexels(Color.clear);
        }

        /// <summary>
        /// Only the size is checked here, whereas Unity also allocates the hardware texture.
        /// </summary>
        public bool Create()
        {
            if (width <= 0 || height <= 0)
            {
                Debug.LogError("RenderTexture.Create failed: width & height must be larger than 0");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The texels only go back to clear here, whereas Unity frees the texture's GPU memory.
        /// </summary>
        public void Release()
        {
            FillTexels(Color.clear);
        }

        public void DiscardContents()
        {
        }

        public void GenerateMips()
        {
        }

        internal void Clear(Color color)
        {
            FillTexels(color);
        }
    }
}
