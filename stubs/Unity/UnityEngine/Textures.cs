/* Stand-in for UnityEngine's textures and sprites: Texture (size and sampling settings),
   Texture2D (a CPU-side pixel buffer in Unity's row order, bottom row first), RenderTexture,
   Sprite (a rectangle of a texture with a pivot), SpriteRenderer and the texture enums. Nothing is
   uploaded to a GPU: Apply only drops readability when asked. */
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        internal int m_width, m_height;

        public int width => m_width;
        public int height => m_height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        readonly Color32[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and no mip levels are kept, so Apply's updateMipmaps has no effect
        /// either; Unity builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            format = textureFormat;
            m_pixels = new Color32[width * height];
        }

        public TextureFormat format { get; }
        public bool isReadable { get; private set; } = true;

        void CheckReadable()
        {
            if (!isReadable) throw new System.InvalidOperationException("Texture '" + name + "' is not readable.");
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != m_pixels.Length)
                throw new System.ArgumentException("Texture2D.SetPixels32: the array does not match the texture's size.");
            System.Array.Copy(colors, m_pixels, m_pixels.Length);
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
        }

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here, while Unity uses it as the bit depth of the
        /// texture's depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null || rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create a sprite of " + rect + " from " + (texture == null ? "no texture" : texture.width + "x" + texture.height));
                return null;
            }
            // The pivot argument is normalised; the property gives it in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
