// Stand-in for the Unity engine: Material, Texture, Texture2D (pixels kept in memory), Sprite.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            m_name = source.m_name;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
        }

        public Color GetColor(string name)
        {
            Color c;
            return m_colors.TryGetValue(name, out c) ? c : default(Color);
        }

        public void SetColor(string name, Color color)
        {
            m_colors[name] = color;
        }

        public void SetTexture(string name, Texture texture)
        {
            m_textures[name] = texture;
        }
    }

    public partial class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
    }

    public sealed partial class Texture2D : Texture
    {
        private Color[] m_pixels;
        private readonly TextureFormat m_format;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            // The mipmap and linear arguments are ignored in this stub, while Unity uses them to
            // create mip levels and to choose the color space.
            m_format = format;
            Resize(width, height);
        }

        internal Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        internal void Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
        }

        public TextureFormat format { get { return m_format; } }

        public Color[] GetPixels()
        {
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_pixels.Length)
                throw new UnityException("SetPixels called with invalid number of pixels in the array");
            colors.CopyTo(m_pixels, 0);
        }

        /// <summary>
        /// Empty in this stub, while Unity's Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed partial class Sprite : Object
    {
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }
}
