// Stand-ins for the rendering assets of UnityEngine: Material, MaterialPropertyBlock, Shader, Texture,
// Texture2D, Sprite and Font (Unity engine, rendering).
// Nothing is uploaded to a GPU or drawn. A material keeps its shader and the float, colour and
// texture properties that scripts set, and a copy made from it copies them. A texture is a block of
// pixels in memory (new ones are opaque white: blank art). A sprite is a rectangle of a texture with a
// pivot and pixels-per-unit, from which its size in world units follows. Assets come from the host or
// tests (there are no asset files here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        // the renderer whose .material made this copy (it hands the same copy back on later reads)
        internal Renderer m_OwnerRenderer;

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        /// <summary>A new material with the source's shader, name and property values.</summary>
        public Material(Material source)
        {
            if (ReferenceEquals(source, null))
                return;
            m_Shader = source.m_Shader;
            name = source.name;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
        }

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        /// <summary>The value last set (0 for a property never set: no shader defaults here).</summary>
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetColor(string name, Color value) => m_Colors[name] = value;

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
    }

    /// <summary>Per-renderer property overrides; none are applied here, as nothing is drawn.</summary>
    public sealed class MaterialPropertyBlock
    {
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] m_Pixels;

        /// <summary>A width x height texture of opaque white pixels.</summary>
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = new Color(1f, 1f, 1f, 1f);
        }

        /// <summary>The pixel at (x, y) from the bottom-left; coordinates outside wrap round (repeat mode).</summary>
        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0)
                return new Color(1f, 1f, 1f, 1f);
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return m_Pixels[y * m_Width + x];
        }
    }

    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;          // in pixels from the rect's bottom-left
        private float m_PixelsPerUnit = 100f;

        /// <summary>A sprite of the texture's rect area; pivot normalised (0..1) within the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
            };
        }

        public Texture2D texture => m_Texture;

        /// <summary>The sprite's area in its texture, in pixels.</summary>
        public Rect rect => m_Rect;

        /// <summary>Where the sprite lies in its texture (no atlas packing here: the same as rect).</summary>
        public Rect textureRect => m_Rect;

        /// <summary>The sprite's box in its local space, in world units, placed by the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit,
                    (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class Font : Object
    {
    }
}
