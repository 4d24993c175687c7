// Stand-in for TextMeshPro's text components (TMPro namespace): TMP_Text, TextMeshProUGUI (UI text),
// TextMeshPro (world-space text), TMP_FontAsset and the FontStyles / TextAlignmentOptions /
// TextOverflowModes enums.
// What it does: keeps the text and every formatting setting as data; alpha reads and writes the colour's
// alpha; fontSharedMaterial falls back to the font asset's material until one is set.
// What it does not do: no text parsing, mesh generation, auto-sizing, wrapping, glyph metrics or font
// atlas handling; ForceMeshUpdate has no mesh to update.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        MidlineLeft = 4097,
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
    }

    /// <summary>A font asset: the source font and the default material.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        [SerializeField]
        private Font m_SourceFontFile;

        /// <summary>The material text with this font uses by default.</summary>
        public Material material;

        public Font sourceFontFile
        {
            get => m_SourceFontFile;
            set => m_SourceFontFile = value;
        }
    }

    /// <summary>Base of the TextMeshPro text components.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        [TextArea(5, 10)]
        private string m_text = string.Empty;

        [SerializeField]
        private TMP_FontAsset m_fontAsset;

        [SerializeField]
        private Material m_sharedMaterial;

        [SerializeField]
        private float m_fontSize = 36f;

        [SerializeField]
        private float m_fontSizeMin = 18f;

        [SerializeField]
        private float m_fontSizeMax = 72f;

        [SerializeField]
        private bool m_enableAutoSizing;

        [SerializeField]
        private bool m_enableWordWrapping = true;

        [SerializeField]
        private float m_characterSpacing;

        [SerializeField]
        private FontStyles m_fontStyle = FontStyles.Normal;

        [SerializeField]
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        [SerializeField]
        private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        /// <summary>Setting a font keeps the shared material already set (it is only a default).</summary>
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        /// <summary>The material set on the text, or the font asset's material when none is set.</summary>
        public virtual Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial != null)
                {
                    return m_sharedMaterial;
                }
                return m_fontAsset != null ? m_fontAsset.material : null;
            }
            set => m_sharedMaterial = value;
        }

        /// <summary>The alpha of the text colour.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                color = new Color(c.r, c.g, c.b, value);
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public float fontSizeMin
        {
            get => m_fontSizeMin;
            set => m_fontSizeMin = value;
        }

        public float fontSizeMax
        {
            get => m_fontSizeMax;
            set => m_fontSizeMax = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => m_enableWordWrapping = value;
        }

        public float characterSpacing
        {
            get => m_characterSpacing;
            set => m_characterSpacing = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set => m_overflowMode = value;
        }

        /// <summary>Would regenerate the text mesh; there is no mesh here.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }

    /// <summary>TextMeshPro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>TextMeshPro text in world space.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
