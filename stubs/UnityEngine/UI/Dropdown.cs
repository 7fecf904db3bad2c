// Plain stand-in for the Unity engine: Dropdown and its OptionData.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value, true); }

        // The value stays inside the options; the event fires only when it really changes.
        void Set(int input, bool notify)
        {
            if (m_Options == null || m_Options.Count == 0)
            {
                return;
            }
            int v = Math.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            RefreshShownValue();
            if (notify)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options != null && m_Options.Count > 0 ? m_Options[Math.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null ? data.text : "";
            }
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<string> options)
        {
            options.ForEach(s => m_Options.Add(new OptionData(s)));
            RefreshShownValue();
        }

        // The value is kept, so options rebuilt in the same order keep their choice (as the menu's
        // rows expect).
        public void ClearOptions()
        {
            // Unity's ClearOptions also resets the value to 0 before refreshing; here it is left
            // as it was.
            m_Options.Clear();
            RefreshShownValue();
        }
    }
}
