// Stand-in for the graphic components of UnityEngine.UI (Unity UI package): Graphic, MaskableGraphic,
// Image, Text, the Shadow/Outline effects and RectMask2D.
// What it does: keeps colour, material, sprite, fill amount and text as data; raycastTarget and the
// RectTransform are used by EventSystem.RaycastAll; Image.SetNativeSize sizes the rect to the sprite's
// pixel rect. Graphic.material falls back to a shared default UI material, as in Unity.
// What it does not do: no rendering, meshes, canvas rebuilds, masking, text layout or font metrics;
// the effects and RectMask2D only hold their settings.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of every UI element that draws: colour, material and raycast target.</summary>
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultGraphicMaterial;

        [SerializeField]
        private Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        /// <summary>The default UI material, shared by every graphic that has none of its own.</summary>
        internal static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null)
                {
                    s_DefaultGraphicMaterial = UIDefaultMaterial.Create("Default UI Material", "UI/Default");
                }
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        /// <summary>Whether EventSystem.RaycastAll may hit this graphic.</summary>
        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>The graphic's own material, or the default UI material when it has none.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Sizes the rect to the graphic's natural size (a plain Graphic has none).</summary>
        public virtual void SetNativeSize()
        {
        }

        /// <summary>
        /// Whether a screen point hits this graphic: inside its RectTransform's world quad, not under a
        /// CanvasGroup that blocks no raycasts, and accepted by every ICanvasRaycastFilter on the
        /// graphic and its parents.
        /// </summary>
        internal bool RaycastHit(Vector2 sp, Camera eventCamera)
        {
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return false;
            }

            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            if (!QuadContains(corners, sp))
            {
                return false;
            }

            Transform t = transform;
            while (t != null)
            {
                Component[] components = t.GetComponents<Component>();
                foreach (Component c in components)
                {
                    if (c == null)
                    {
                        continue;
                    }
                    if (c is Behaviour behaviour && !behaviour.enabled)
                    {
                        continue;
                    }
                    if (c is CanvasGroup group && !group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (c is ICanvasRaycastFilter filter && !filter.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>Point-in-quad test on the x/y plane (corners in order, either winding).</summary>
        private static bool QuadContains(Vector3[] c, Vector2 p)
        {
            bool hasPos = false;
            bool hasNeg = false;
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = c[i];
                Vector3 b = c[(i + 1) % 4];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cross > 0f)
                {
                    hasPos = true;
                }
                else if (cross < 0f)
                {
                    hasNeg = true;
                }
            }
            if (hasPos && hasNeg)
            {
                return false;
            }
            if (!hasPos && !hasNeg)
            {
                // A degenerate (zero-area) quad contains only points on its single spot/segment.
                float minX = Math.Min(Math.Min(c[0].x, c[1].x), Math.Min(c[2].x, c[3].x));
                float maxX = Math.Max(Math.Max(c[0].x, c[1].x), Math.Max(c[2].x, c[3].x));
                float minY = Math.Min(Math.Min(c[0].y, c[1].y), Math.Min(c[2].y, c[3].y));
                float maxY = Math.Max(Math.Max(c[0].y, c[1].y), Math.Max(c[2].y, c[3].y));
                return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
            }
            return true;
        }
    }

    /// <summary>Makes the built-in materials the UI falls back to.</summary>
    internal static class UIDefaultMaterial
    {
        internal static Material Create(string materialName, string shaderName)
        {
            Shader shader = new Shader();
            shader.name = shaderName;
            Material material = new Material(shader);
            material.name = materialName;
            return material;
        }
    }

    /// <summary>A graphic that a mask could clip (masking is not done here).</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>Shows a sprite; keeps sprite, type, aspect flag and fill amount.</summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Filled = 3,
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private bool m_PreserveAspect;

        [SerializeField]
        [Range(0f, 1f)]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        /// <summary>Fill amount, clamped to 0..1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Sizes the rect to the sprite's pixel rect (one UI unit per sprite pixel) and collapses the
        /// anchors to a point, as Unity does. Does nothing without a sprite.
        /// </summary>
        public override void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (m_Sprite == null || rt == null)
            {
                return;
            }
            Rect r = m_Sprite.rect;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(r.width, r.height);
        }
    }

    /// <summary>Legacy UI text: keeps the string and the font.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private Font m_Font;

        [SerializeField]
        [TextArea(3, 10)]
        private string m_Text = string.Empty;

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        /// <summary>The text; null is stored as an empty string.</summary>
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }

    /// <summary>Drop-shadow effect settings (no mesh is changed here).</summary>
    public class Shadow : UIBehaviour
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get => m_EffectColor;
            set => m_EffectColor = value;
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = value;
        }
    }

    /// <summary>Outline effect settings (no mesh is changed here).</summary>
    public class Outline : Shadow
    {
    }

    /// <summary>Rect clipping mask (no clipping is done here).</summary>
    public class RectMask2D : UIBehaviour
    {
    }
}
