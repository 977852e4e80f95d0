// Stand-in for TextMeshPro's TMP_Text and TextMeshProUGUI (TextMeshPro package, not available here): they hold their text;
// no mesh is built.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value ?? string.Empty; }
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
