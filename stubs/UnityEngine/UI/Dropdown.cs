// Stand-in for UnityEngine.UI.Dropdown (Unity UI package, not available here): real in its options, value and event;
// the list is never shown, so a choice comes only from code setting the value.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image => m_Image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public partial class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options => m_Options;
        }

        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options => m_Options.options;
        public DropdownEvent onValueChanged => m_OnValueChanged;

        public int value { get => m_Value; set => Set(value); }

        // Nothing happens for the same value or with no options; otherwise the value is clamped to the options
        // and listeners hear it (even when the clamp lands on the old value).
        void Set(int value)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_CaptionImage) m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            if (m_Template) m_Template.gameObject.SetActive(false);
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
