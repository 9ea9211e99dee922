// Stand-in for TextMesh Pro's input field and dropdown: text/value with Unity's change events, focus by selection, and integer validation.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard = 0, IntegerNumber = 2 }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        string m_Text = "";
        int m_CharacterLimit, m_Anchor, m_Focus;

        public string text { get => m_Text; set => SetText(value, true); }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public Graphic placeholder { get; set; }
        public TMP_Text textComponent { get; set; }
        public RectTransform textViewport { get; set; }
        public ContentType contentType { get; set; } = ContentType.Standard;
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool isFocused { get; private set; }
        public int selectionStringAnchorPosition { get => m_Anchor; set => m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionStringFocusPosition { get => m_Focus; set => m_Focus = Mathf.Clamp(value, 0, m_Text.Length); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        // Like Unity: an integer field keeps only digits and a leading '-', the character limit cuts the rest, the shown text and
        // the placeholder follow, and onValueChanged is raised when the text changed and a callback is wanted.
        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (contentType == ContentType.IntegerNumber)
            {
                var kept = new StringBuilder();
                foreach (char c in value)
                    if (c >= '0' && c <= '9' || c == '-' && kept.Length == 0) kept.Append(c);
                value = kept.ToString();
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Anchor = m_Focus = value.Length;
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        public void MoveTextEnd(bool shift)
        {
            if (!shift) m_Anchor = m_Text.Length;
            m_Focus = m_Text.Length;
        }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && interactable) Select();
        }

        // Gaining focus selects all the text and raises onSelect; losing it raises onDeselect.
        internal override void OnSelected()
        {
            isFocused = true;
            m_Anchor = m_Text.Length;
            m_Focus = 0;
            onSelect.Invoke(m_Text);
        }

        internal override void OnDeselected()
        {
            isFocused = false;
            onDeselect.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        // As in Unity, a dropdown with no options keeps its value; otherwise the value is clamped to the options.
        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }
    }
}
