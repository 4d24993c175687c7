// Stand-in for the interactive controls of UnityEngine.UI (Unity UI package): Selectable, ColorBlock,
// Button, Toggle, ToggleGroup and Slider.
// What it does: Button raises onClick when it receives a pointer click or a submit while it is active
// and interactable (a parent CanvasGroup with interactable off makes it non-interactable); Toggle's isOn
// setter raises onValueChanged on a change, SetIsOnWithoutNotify does not, and a click or submit flips
// it; Slider clamps its value to minValue..maxValue (rounded when wholeNumbers), raises onValueChanged
// on a change and places its fill and handle rects' anchors by the normalized value.
// What it does not do: no colour/sprite transitions (colors and transition are only kept), no
// navigation between Selectables, no dragging of sliders, no toggle groups (ToggleGroup is a bare
// component: no toggle is assigned to it here, so toggles never switch each other off).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Colours of a Selectable's states (kept as data; no tint is applied).</summary>
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField]
        private Color m_NormalColor;

        [SerializeField]
        private Color m_HighlightedColor;

        [SerializeField]
        private Color m_PressedColor;

        [SerializeField]
        private Color m_SelectedColor;

        public Color normalColor
        {
            get => m_NormalColor;
            set => m_NormalColor = value;
        }

        public Color highlightedColor
        {
            get => m_HighlightedColor;
            set => m_HighlightedColor = value;
        }

        public Color pressedColor
        {
            get => m_PressedColor;
            set => m_PressedColor = value;
        }

        public Color selectedColor
        {
            get => m_SelectedColor;
            set => m_SelectedColor = value;
        }

        /// <summary>The colours a new Selectable starts with.</summary>
        internal static ColorBlock Default
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                block.m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.m_PressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
                block.m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                return block;
            }
        }
    }

    /// <summary>Base of the interactive controls: interactable flag, target graphic, transition data.</summary>
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
        }

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.Default;

        [SerializeField]
        private Graphic m_TargetGraphic;

        [SerializeField]
        private bool m_Interactable = true;

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>
        /// Interactable and not under a (enabled) CanvasGroup whose interactable is off.
        /// </summary>
        internal bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            Transform t = transform;
            while (t != null)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is CanvasGroup group && !group.interactable)
                    {
                        if (c is Behaviour b && !b.enabled)
                        {
                            continue;
                        }
                        return false;
                    }
                }
                t = t.parent;
            }
            return true;
        }
    }

    /// <summary>A push button: onClick is raised by a pointer click or a submit.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick?.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    /// <summary>An on/off switch.</summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        /// <summary>The checkmark graphic (kept; its visibility is not changed here).</summary>
        public Graphic graphic;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        /// <summary>Setting a different value raises onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (sendCallback)
            {
                onValueChanged?.Invoke(m_IsOn);
            }
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    /// <summary>Toggle group component (no grouping is done here; see the file comment).</summary>
    public class ToggleGroup : UIBehaviour
    {
    }

    /// <summary>A value between minValue and maxValue.</summary>
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            TopToBottom = 3,
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private RectTransform m_FillRect;

        [SerializeField]
        private RectTransform m_HandleRect;

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private bool m_WholeNumbers;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect
        {
            get => m_FillRect;
            set
            {
                m_FillRect = value;
                UpdateVisuals();
            }
        }

        public RectTransform handleRect
        {
            get => m_HandleRect;
            set
            {
                m_HandleRect = value;
                UpdateVisuals();
            }
        }

        public Direction direction
        {
            get => m_Direction;
            set
            {
                m_Direction = value;
                UpdateVisuals();
            }
        }

        /// <summary>Changing it re-clamps the value (raising onValueChanged if that changes it).</summary>
        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value)
                {
                    return;
                }
                m_MinValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        /// <summary>Changing it re-clamps the value (raising onValueChanged if that changes it).</summary>
        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }
                m_MaxValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        /// <summary>Whether the value is rounded to whole numbers.</summary>
        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value)
                {
                    return;
                }
                m_WholeNumbers = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        /// <summary>The value, clamped to minValue..maxValue (and rounded when wholeNumbers).</summary>
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            return newValue;
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                m_OnValueChanged?.Invoke(newValue);
            }
        }

        private float NormalizedValue()
        {
            if (Mathf.Approximately(m_MinValue, m_MaxValue))
            {
                return 0f;
            }
            return Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue));
        }

        /// <summary>Places the fill and handle anchors along the slider's axis.</summary>
        private void UpdateVisuals()
        {
            bool horizontal = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float n = NormalizedValue();

            if (m_FillRect != null)
            {
                Image fillImage = m_FillRect.GetComponent<Image>();
                float minX = 0f, minY = 0f, maxX = 1f, maxY = 1f;
                if (fillImage != null && fillImage.type == Image.Type.Filled)
                {
                    fillImage.fillAmount = n;
                }
                else if (horizontal)
                {
                    if (reverse)
                    {
                        minX = 1f - n;
                    }
                    else
                    {
                        maxX = n;
                    }
                }
                else
                {
                    if (reverse)
                    {
                        minY = 1f - n;
                    }
                    else
                    {
                        maxY = n;
                    }
                }
                m_FillRect.anchorMin = new Vector2(minX, minY);
                m_FillRect.anchorMax = new Vector2(maxX, maxY);
            }

            if (m_HandleRect != null)
            {
                float p = reverse ? 1f - n : n;
                if (horizontal)
                {
                    m_HandleRect.anchorMin = new Vector2(p, 0f);
                    m_HandleRect.anchorMax = new Vector2(p, 1f);
                }
                else
                {
                    m_HandleRect.anchorMin = new Vector2(0f, p);
                    m_HandleRect.anchorMax = new Vector2(1f, p);
                }
            }
        }
    }
}
