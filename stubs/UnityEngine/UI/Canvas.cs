// Stand-in for UnityEngine's Canvas and CanvasRenderer (Unity engine UI module, not available here):
// the renderer holds its colour and nothing is drawn.
namespace UnityEngine
{
    public sealed partial class Canvas : Behaviour
    {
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
