// Stand-in for UnityEngine.UI.Dropdown (Unity UI package, not available here): real in its options, value and event;
// the list is never shown, so a choice comes only from code setting the value.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public partial class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] Text m_ItemText;
        [SerializeField] Image m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] float m_AlphaFadeSpeed = 0.15f;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public Image itemImage { get => m_ItemImage; set => m_ItemImage = value; }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float alphaFadeSpeed { get => m_AlphaFadeSpeed; set => m_AlphaFadeSpeed = value; }
        public bool IsExpanded => false;

        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        // Nothing happens for the same value or with no options; otherwise the value is clamped to the options
        // and listeners hear it (even when the clamp lands on the old value).
        void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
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

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void Show() { }
        public void Hide() { }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
