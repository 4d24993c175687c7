// Stand-in for the auto-layout part of UnityEngine.UI (Unity UI package): ILayoutController,
// LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup,
// GridLayoutGroup, LayoutElement, ContentSizeFitter, RectOffset and LayoutRebuilder.
// What it does: keeps every layout setting as data for the scripts that read it back (padding, spacing,
// cell size, constraint, preferred sizes, fit modes).
// What it does not do: no layout is computed. There are no font metrics or preferred sizes to measure,
// so ForceRebuildLayoutImmediate and MarkLayoutForRebuild leave every RectTransform as it is.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Marks a component that drives RectTransforms (layout groups, size fitters).</summary>
    public interface ILayoutController
    {
    }

    /// <summary>Padding of a layout group.</summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int m_Left;

        [SerializeField]
        private int m_Right;

        [SerializeField]
        private int m_Top;

        [SerializeField]
        private int m_Bottom;

        internal RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left
        {
            get => m_Left;
            set => m_Left = value;
        }

        public int right
        {
            get => m_Right;
            set => m_Right = value;
        }

        public int top
        {
            get => m_Top;
            set => m_Top = value;
        }

        /// <summary>left + right.</summary>
        public int horizontal => m_Left + m_Right;
    }

    /// <summary>Base of the layout groups: padding and child alignment.</summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutController
    {
        [SerializeField]
        private RectOffset m_Padding = new RectOffset();

        [SerializeField]
        private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => m_ChildAlignment = value;
        }
    }

    /// <summary>Settings shared by the horizontal and vertical layout groups.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float m_Spacing;

        [SerializeField]
        private bool m_ChildForceExpandWidth = true;

        [SerializeField]
        private bool m_ChildForceExpandHeight = true;

        [SerializeField]
        private bool m_ChildControlWidth = true;

        [SerializeField]
        private bool m_ChildControlHeight = true;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public bool childForceExpandWidth
        {
            get => m_ChildForceExpandWidth;
            set => m_ChildForceExpandWidth = value;
        }

        public bool childForceExpandHeight
        {
            get => m_ChildForceExpandHeight;
            set => m_ChildForceExpandHeight = value;
        }

        public bool childControlWidth
        {
            get => m_ChildControlWidth;
            set => m_ChildControlWidth = value;
        }

        public bool childControlHeight
        {
            get => m_ChildControlHeight;
            set => m_ChildControlHeight = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Grid settings: cell size, spacing and the column/row constraint.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
        }

        [SerializeField]
        private Vector2 m_CellSize = new Vector2(100f, 100f);

        [SerializeField]
        private Vector2 m_Spacing = Vector2.zero;

        [SerializeField]
        private Constraint m_Constraint = Constraint.Flexible;

        [SerializeField]
        private int m_ConstraintCount = 2;

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public Vector2 spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public Constraint constraint
        {
            get => m_Constraint;
            set => m_Constraint = value;
        }

        /// <summary>At least 1.</summary>
        public int constraintCount
        {
            get => m_ConstraintCount;
            set => m_ConstraintCount = Math.Max(1, value);
        }
    }

    /// <summary>Per-element layout overrides (-1 = not set).</summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private bool m_IgnoreLayout;

        [SerializeField]
        private float m_MinWidth = -1f;

        [SerializeField]
        private float m_MinHeight = -1f;

        [SerializeField]
        private float m_PreferredWidth = -1f;

        [SerializeField]
        private float m_PreferredHeight = -1f;

        public bool ignoreLayout
        {
            get => m_IgnoreLayout;
            set => m_IgnoreLayout = value;
        }

        public float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public float minHeight
        {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }

        public float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }
    }

    /// <summary>Which size a ContentSizeFitter would fit the rect to.</summary>
    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        public enum FitMode
        {
            Unconstrained = 0,
            PreferredSize = 2,
        }

        [SerializeField]
        private FitMode m_HorizontalFit = FitMode.Unconstrained;

        [SerializeField]
        private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }

        public FitMode verticalFit
        {
            get => m_VerticalFit;
            set => m_VerticalFit = value;
        }
    }

    /// <summary>Layout rebuild requests (nothing is laid out here; see the file comment).</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
