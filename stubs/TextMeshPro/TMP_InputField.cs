// Stand-in for TMPro.TMP_InputField (TextMeshPro).
// What it does: keeps the text; editing starts when the field is selected (ISelectHandler, e.g.
// EventSystem.SetSelectedGameObject) or submitted while not editing, and ends when it is deselected or
// submitted while editing - the end of an edit raises onEndEdit with the text, as Unity does when the
// field loses focus or Enter is pressed.
// What it does not do: no keyboard typing, caret, selection, character validation, content types,
// placeholder, scrolling or onValueChanged/onSubmit events; a caller sets text directly.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = string.Empty;

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_Editing;

        /// <summary>The field's text; null is stored as an empty string.</summary>
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        /// <summary>Raised with the text when an edit ends.</summary>
        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        private void BeginEdit()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_Editing = true;
        }

        private void EndEdit()
        {
            if (!m_Editing)
            {
                return;
            }
            m_Editing = false;
            m_OnEndEdit?.Invoke(m_Text);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            BeginEdit();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (m_Editing)
            {
                EndEdit();
            }
            else
            {
                BeginEdit();
            }
        }

        private void OnDisable()
        {
            // A field that goes inactive while editing ends its edit, as when it loses focus.
            EndEdit();
        }
    }
}
