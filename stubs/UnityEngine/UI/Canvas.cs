// Stand-in for UnityEngine's Canvas and CanvasRenderer (Unity engine UI module, not available here):
// the canvas holds its render mode and event camera (what the UI raycasts use), the renderer its colour; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    public sealed partial class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        // The event camera of a world-space canvas (Camera.main when none is set).
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }

        // Brings layout and graphics up to date before they are read; nothing is laid out or drawn here.
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color value) => color = value;
        public Color GetColor() => color;
        public void SetAlpha(float alpha) => color.a = alpha;
    }
}
