// Plain stand-in for the Unity engine: InputField with its content types, character checks and events.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        /// <summary>
        /// Unity's ContentType also has Autocorrected, Name, EmailAddress, Password and Custom;
        /// this stub keeps only these five, with Unity's numbers.
        /// </summary>
        public enum ContentType { Standard = 0, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Pin = 8 }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public string text { get => m_Text; set => SetText(value, true); }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        // Set by the host while the player types in the field (Unity: the field holds the keyboard focus).
        [field: NonSerialized] public bool isFocused { get; set; }

        // As in Unity, text set from code goes through the content type's character check and the limit.
        void SetText(string value, bool notify)
        {
            value ??= "";
            string result = "";
            int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
            for (int i = 0; i < count; i++)
            {
                char c = Validate(result, value[i]);
                if (c != '\0')
                {
                    result += c;
                }
            }
            if (result == m_Text)
            {
                return;
            }
            m_Text = result;
            UpdateLabel();
            if (notify)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        char Validate(string text, char ch)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.DecimalNumber:
                case ContentType.Pin:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && text.Length == 0) return ch;
                    if (ch == '.' && m_ContentType == ContentType.DecimalNumber && !text.Contains('.')) return ch;
                    return '\0';
                case ContentType.Alphanumeric:
                    return char.IsAsciiLetterOrDigit(ch) ? ch : '\0';
                default:
                    return ch;
            }
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
