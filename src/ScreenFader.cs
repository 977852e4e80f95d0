using UnityEngine;

// Fades the view to black and back, to hide the jump when the player is rescaled or moved at once.
// The fade is drawn by a renderer in front of the camera (a quad with a transparent material).
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance;

    public Renderer fadeRenderer;
    public float fadeSeconds = 0.5f;
    public Color fadeColor = Color.black;

    // 1 fully black, 0 clear.
    static float alpha;

    Material fadeMaterial;

    void Awake()
    {
        Instance = this;
        if (fadeRenderer != null)
        {
            fadeMaterial = fadeRenderer.material;
        }
        Apply();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Starts the view black at once; it clears over fadeSeconds.
    public static void ForceFade()
    {
        alpha = 1f;
        if (Instance != null)
        {
            Instance.Apply();
        }
    }

    void Update()
    {
        if (alpha > 0f)
        {
            alpha = fadeSeconds > 0f ? Mathf.MoveTowards(alpha, 0f, Time.unscaledDeltaTime / fadeSeconds) : 0f;
            Apply();
        }
    }

    void Apply()
    {
        if (fadeRenderer == null || fadeMaterial == null)
        {
            return;
        }
        Color color = fadeColor;
        color.a = alpha;
        fadeMaterial.color = color;
        fadeRenderer.enabled = alpha > 0f;
    }
}
