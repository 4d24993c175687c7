// Stand-ins for UnityEngine.Renderer and SpriteRenderer (Unity engine, rendering).
// Nothing is drawn. A renderer keeps its shared material, sorting layer name and order; reading
// .material gives it its own copy of the shared material (made once, then kept), as Unity does. A
// sprite renderer adds its sprite, tint colour and flipX. No bounds, culling or property blocks.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material m_SharedMaterial;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set => m_SharedMaterial = value;
        }

        /// <summary>This renderer's own material: on first read a copy of the shared material that
        /// replaces it; later reads give the same copy. Setting it sets the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_SharedMaterial == null)
                    return null;
                if (!ReferenceEquals(m_SharedMaterial.m_OwnerRenderer, this))
                {
                    var copy = new Material(m_SharedMaterial);
                    copy.name = m_SharedMaterial.name + " (Instance)";
                    copy.m_OwnerRenderer = this;
                    m_SharedMaterial = copy;
                }
                return m_SharedMaterial;
            }
            set => m_SharedMaterial = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool m_FlipX;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public bool flipX
        {
            get => m_FlipX;
            set => m_FlipX = value;
        }
    }
}
