// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Text, Image and RawImage (Unity UI package, not available here):
// they hold their colour, text, sprite and texture, and whether UI raycasts find them; cross-fades run over time on the CanvasRenderer's colour; nothing is drawn.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;
        Coroutine m_Fade;

        /// <summary>
        /// Unity marks a graphic's vertices dirty for a rebuild when its colour changes. This stub
        /// only stores the value, and the text, sprite and texture setters below likewise only
        /// store.
        /// </summary>
        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color start = canvasRenderer.GetColor();
            if (start == targetColor) { StopFade(); return; }
            Color end = useRGB ? targetColor : new Color(start.r, start.g, start.b, targetColor.a);
            if (!useAlpha) end.a = start.a;
            StartFade(start, end, duration, ignoreTimeScale);
        }

        /// <summary>
        /// Unity's CrossFadeAlpha goes through CrossFadeColor with alpha only, which returns at
        /// once when the renderer already has that colour. This stub starts a fade even then, and
        /// it has no check for a missing renderer.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color start = canvasRenderer.GetColor();
            StartFade(start, new Color(start.r, start.g, start.b, alpha), duration, ignoreTimeScale);
        }

        // The fade runs as a coroutine of this graphic; on an inactive object, or with no duration, it lands at once.
        void StartFade(Color start, Color end, float duration, bool ignoreTimeScale)
        {
            StopFade();
            if (duration <= 0f || !isActiveAndEnabled) { canvasRenderer.SetColor(end); return; }
            m_Fade = StartCoroutine(Fade(start, end, duration, ignoreTimeScale));
        }
        void StopFade()
        {
            if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; }
        }
        IEnumerator Fade(Color start, Color end, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetColor(Color.Lerp(start, end, Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
            canvasRenderer.SetColor(end);
            m_Fade = null;
        }

        protected override void OnDisable()
        {
            StopFade();
            base.OnDisable();
        }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; }
                else if (m_Text != value) m_Text = value;
            }
        }
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; } }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; } }
    }
}
