// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package).
// What it does: the normalized positions are worked out from the world corners of the content and the
// viewport (the ScrollRect's own rect when no viewport is set), as Unity does: 0 = content's bottom/left
// edge at the view's, 1 = its top/right edge at the view's; content no larger than the view reads 1 or 0
// by which side sticks out. Setting a normalized position moves content.anchoredPosition.
// What it does not do: no dragging, inertia, elasticity, scroll-wheel handling, scrollbars or
// onValueChanged; no layout rebuild before measuring.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private RectTransform m_Viewport;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        private float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        private static void MinMax(RectTransform rt, int axis, out float min, out float max)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float v = axis == 0 ? corners[i].x : corners[i].y;
                if (v < min)
                {
                    min = v;
                }
                if (v > max)
                {
                    max = v;
                }
            }
        }

        /// <summary>
        /// The content's and the view's extent on one axis (world units). Content smaller than the view
        /// is widened to the view's size around its pivot, so nothing is hidden.
        /// </summary>
        private bool Measure(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            RectTransform view = ViewRect;
            if (m_Content == null || view == null)
            {
                return false;
            }
            MinMax(view, axis, out viewMin, out float viewMax);
            MinMax(m_Content, axis, out contentMin, out float contentMax);
            viewSize = viewMax - viewMin;
            contentSize = contentMax - contentMin;
            if (contentSize < viewSize)
            {
                float pivot = axis == 0 ? m_Content.pivot.x : m_Content.pivot.y;
                contentMin -= (viewSize - contentSize) * pivot;
                contentSize = viewSize;
            }
            return true;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (!Measure(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize))
            {
                return 0f;
            }
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (!Measure(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize))
            {
                return;
            }
            float hiddenLength = contentSize - viewSize;
            float wantedMin = viewMin - value * hiddenLength;
            float delta = wantedMin - contentMin;

            // World delta to the content's parent space.
            Transform parent = m_Content.parent;
            if (parent != null)
            {
                Vector3 s = parent.lossyScale;
                float scale = axis == 0 ? s.x : s.y;
                if (scale != 0f)
                {
                    delta /= scale;
                }
            }

            Vector2 pos = m_Content.anchoredPosition;
            if (axis == 0)
            {
                pos = new Vector2(pos.x + delta, pos.y);
            }
            else
            {
                pos = new Vector2(pos.x, pos.y + delta);
            }
            if (Mathf.Abs((axis == 0 ? m_Content.anchoredPosition.x : m_Content.anchoredPosition.y)
                          - (axis == 0 ? pos.x : pos.y)) > 0.01f)
            {
                m_Content.anchoredPosition = pos;
            }
        }
    }
}
