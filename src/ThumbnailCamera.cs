/*
 * Renders one frame from a dedicated isometric camera into its render texture and saves it as a
 * PNG thumbnail. TakeScreenshot stages the scene for that single Render call and then restores it.
 * SaveThumbnail upscales the result into a temporary texture, reads it back and writes the file.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class ThumbnailCamera : MonoBehaviour
{
    public Camera isometricCamera;
    public List<GameObject> objectsToShow = new List<GameObject>();
    public List<Renderer> renderersToHide = new List<Renderer>();

    /// <summary>
    /// Found in the scene on first use and cached in _instance.
    /// </summary>
    public static ThumbnailCamera Instance {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ThumbnailCamera>();
            }
            return _instance;
        }
    }
    private static ThumbnailCamera _instance;

    private void TakeScreenshot() {
        Vector3 containerOrigPosition = MainMenu.Instance.container.transform.position;
        // Moves the menu container to y = -1000 for the render and puts it back right after
        // Render.
        MainMenu.Instance.container.transform.position = new Vector3(0, -1000, 0);

        ShadowProjection originalShadowProjection = QualitySettings.shadowProjection;
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;

        foreach (GameObject go in objectsToShow) {
            go.SetActive(true);
        }
        foreach (Renderer renderer in renderersToHide) {
            renderer.enabled = false;
        }

        if (!NetworkPlayer.SinglePlayer) {
            NetworkPlayer.Instance.ShowHead(true);
        }

        // All staging must happen before this single immediate render, and everything after it
        // undoes the staging.
        isometricCamera.Render();
        MainMenu.Instance.container.transform.position = containerOrigPosition;

        foreach (GameObject go in objectsToShow) {
            go.SetActive(false);
        }
        foreach (Renderer renderer in renderersToHide) {
            renderer.enabled = true;
        }

        if (!NetworkPlayer.SinglePlayer) {
            NetworkPlayer.Instance.ShowHead(false);
        }

        QualitySettings.shadowProjection = originalShadowProjection;
    }


    public static Texture2D SaveThumbnail(string path) {
        Instance.TakeScreenshot();

        RenderTexture lastRenderTexture = RenderTexture.active;
        RenderTexture srcRenderTexture = Instance.isometricCamera.targetTexture;
        // The camera must have a targetTexture. The copy is twice its size, so 256x256 becomes
        // 512x512.
        RenderTexture dstRenderTexture = RenderTexture.GetTemporary(2 * srcRenderTexture.width, 2 * srcRenderTexture.height);
        // ReadPixels reads from the active render texture, so the copy is made active here and the
        // previous one is restored at the end.
        RenderTexture.active = dstRenderTexture;
        Graphics.Blit(srcRenderTexture, dstRenderTexture);

        Texture2D screenshot = new Texture2D(dstRenderTexture.width, dstRenderTexture.height);
        screenshot.ReadPixels(new Rect(0, 0, dstRenderTexture.width, dstRenderTexture.height), 0, 0);
        screenshot.Apply();
        File.WriteAllBytes(path, screenshot.EncodeToPNG());

        RenderTexture.active = lastRenderTexture;
        RenderTexture.ReleaseTemporary(dstRenderTexture);
        // The returned Texture2D is a new object that the caller keeps.
        return screenshot;
    }
}
