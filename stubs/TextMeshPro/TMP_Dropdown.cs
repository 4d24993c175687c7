// Stand-in for TMPro.TMP_Dropdown (TextMeshPro).
// What it does: keeps the option list and the selected index; setting value clamps it to the options
// (ignored while there are no options, as in Unity at play time), shows the option's text in
// captionText and raises onValueChanged on a change; ClearOptions/AddOptions/options edit the list and
// refresh the caption.
// What it does not do: no drop-down list is built or shown, no option images, no placeholder (so the
// value never goes below 0), no pointer/keyboard interaction; itemText is only kept.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        /// <summary>One entry of the drop-down.</summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private TMP_Text m_CaptionText;

        [SerializeField]
        private TMP_Text m_ItemText;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        /// <summary>The text that shows the selected option.</summary>
        public TMP_Text captionText
        {
            get => m_CaptionText;
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        /// <summary>The text template of the list items (kept only).</summary>
        public TMP_Text itemText
        {
            get => m_ItemText;
            set => m_ItemText = value;
        }

        /// <summary>The options; setting the list refreshes the caption.</summary>
        public List<OptionData> options
        {
            get
            {
                if (m_Options == null)
                {
                    m_Options = new List<OptionData>();
                }
                return m_Options;
            }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        /// <summary>
        /// The selected index. Setting it clamps to 0..options.Count-1, refreshes the caption and raises
        /// onValueChanged; with no options, or the same value, nothing happens.
        /// </summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged?.Invoke(m_Value);
            }
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Shows the selected option's text in captionText (empty when there is none).</summary>
        public void RefreshShownValue()
        {
            OptionData data = null;
            List<OptionData> list = options;
            if (list.Count > 0 && m_Value >= 0)
            {
                data = list[Mathf.Clamp(m_Value, 0, list.Count - 1)];
            }
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        /// <summary>Removes every option and resets the value to 0.</summary>
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
