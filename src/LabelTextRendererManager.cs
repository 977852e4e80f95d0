using System.Collections.Generic;
using UnityEngine;

// Loads the labels of media and consoles a few per frame, showing the loading icon until each is
// ready, and renders label texts: a LabelTextRenderer layout with the text filled in is drawn by
// a camera into a texture.
public class LabelTextRendererManager : MonoBehaviour
{
    static LabelTextRendererManager instance;

    public static LabelTextRendererManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LabelTextRendererManager>();
            }
            if (instance == null)
            {
                instance = new GameObject("LabelTextRendererManager").AddComponent<LabelTextRendererManager>();
            }
            return instance;
        }
    }

    // Draws the layouts; made in Awake when not given.
    public Camera renderCamera;
    // Where the layouts are placed in front of the camera.
    public Transform renderRoot;

    // The layouts of the generic console and cartridge labels.
    public LabelTextRenderer genericSystemLabel;
    public LabelTextRenderer genericCartLabel;

    public int labelsPerFrame = 4;

    struct Request
    {
        public string id;
        public int resolution;
        public ILabelRenderer labelRenderer;
        public Renderer renderer;
    }

    readonly Queue<Request> requests = new Queue<Request>();
    // The copy of each layout that is drawn; layouts may be prefabs or parts of other objects.
    readonly Dictionary<LabelTextRenderer, LabelTextRenderer> layoutCopies = new Dictionary<LabelTextRenderer, LabelTextRenderer>();

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }
        instance = this;

        if (renderRoot == null)
        {
            // Far below the room, out of sight of the player.
            renderRoot = new GameObject("Label Layouts").transform;
            renderRoot.SetParent(transform, false);
            renderRoot.localPosition = new Vector3(0f, -10000f, 0f);
        }
        if (renderCamera == null)
        {
            renderCamera = new GameObject("Label Camera").AddComponent<Camera>();
            renderCamera.transform.SetParent(renderRoot, false);
            renderCamera.transform.localPosition = new Vector3(0f, 0f, -1f);
            renderCamera.orthographic = true;
            renderCamera.orthographicSize = 0.5f;
            renderCamera.nearClipPlane = 0.01f;
            renderCamera.farClipPlane = 2f;
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            renderCamera.backgroundColor = Color.clear;
        }
        // It renders only when asked.
        renderCamera.enabled = false;
    }

    // Shows the label of the id at once when it is loaded already, and otherwise the loading icon
    // until the renderer's LoadLabel has run in turn.
    public static void AddLabelRenderer(string id, int resolution, ILabelRenderer labelRenderer)
    {
        Renderer renderer = labelRenderer.LabelRenderer;
        if (renderer == null || renderer.sharedMaterial == null)
        {
            return;
        }

        if (LabelData.UpdateRenderer(id, renderer, resolution, false))
        {
            return;
        }
        LabelData.UpdateRenderer("loading", renderer, resolution, false);

        Instance.requests.Enqueue(new Request { id = id, resolution = resolution, labelRenderer = labelRenderer, renderer = renderer });
    }

    void Update()
    {
        for (int i = 0; i < labelsPerFrame && requests.Count > 0; i++)
        {
            Request request = requests.Dequeue();

            // The object went away while waiting.
            if (request.renderer == null || (request.labelRenderer is Object owner && owner == null))
            {
                i--;
                continue;
            }

            // Another renderer with the same label may have loaded it meanwhile.
            if (request.renderer.sharedMaterial != null && LabelData.UpdateRenderer(request.id, request.renderer, request.resolution, false))
            {
                i--;
                continue;
            }

            request.labelRenderer.LoadLabel();
        }
    }

    // Draws the text with the layout into target, or into a temporary render texture of the size
    // when target is null (the caller releases it with RenderTexture.ReleaseTemporary).
    public static Texture RenderText(string text, int resolution, LabelTextRenderer labelTextRenderer, RenderTexture target)
    {
        RenderTexture renderTexture = target != null ? target : RenderTexture.GetTemporary(resolution, resolution, 0);
        Instance.Draw(text, labelTextRenderer, renderTexture);
        return renderTexture;
    }

    // Makes the generic label of a console or cartridge and shows it on the renderer.
    public static void LoadLabel(string title, Renderer renderer, int resolution, LabelTextRenderer.LabelType labelType)
    {
        if (renderer == null || renderer.sharedMaterial == null)
        {
            return;
        }

        // The ids are the ones GenericSystem and GenericMedia register with.
        string id = (labelType == LabelTextRenderer.LabelType.GenericSystem ? "system: " : "medium: ") + title;
        if (LabelData.UpdateRenderer(id, renderer, resolution, false))
        {
            return;
        }

        LabelTextRenderer layout = labelType == LabelTextRenderer.LabelType.GenericSystem ? Instance.genericSystemLabel : Instance.genericCartLabel;
        RenderTexture textTexture = (RenderTexture)RenderText(title, resolution, layout, null);
        RenderTexture label = LabelData.Blit(textTexture, resolution);
        RenderTexture.ReleaseTemporary(textTexture);
        LabelData.AddLabel(id, label, renderer, false);
    }

    void Draw(string text, LabelTextRenderer layout, RenderTexture target)
    {
        LabelTextRenderer copy = layout != null ? GetCopy(layout) : null;
        if (copy != null)
        {
            foreach (var title in copy.titles)
            {
                if (title != null)
                {
                    title.text = text;
                }
            }
            copy.gameObject.SetActive(true);
        }

        renderCamera.targetTexture = target;
        renderCamera.Render();
        renderCamera.targetTexture = null;

        if (copy != null)
        {
            copy.gameObject.SetActive(false);
        }
    }

    LabelTextRenderer GetCopy(LabelTextRenderer layout)
    {
        if (layoutCopies.TryGetValue(layout, out LabelTextRenderer copy) && copy != null)
        {
            return copy;
        }

        copy = Instantiate(layout.gameObject, renderRoot).GetComponent<LabelTextRenderer>();
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        copy.gameObject.SetActive(false);
        layoutCopies[layout] = copy;
        return copy;
    }
}
