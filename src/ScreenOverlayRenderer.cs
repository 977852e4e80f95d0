/*
 * A lazily created singleton that draws the volume overlay by filling UI texts, rendering its
 * camera into a 256x256 point-filtered texture and blitting that into the calling controller's
 * overlay texture.
 */
using UnityEngine;

public class ScreenOverlayRenderer : MonoBehaviour {
	public static ScreenOverlayRenderer Instance;

	[SerializeField]
	Camera camera;
	[SerializeField]
	GameObject container;
	[SerializeField]
	UnityEngine.UI.Text volumeTextLeft, volumeTextRight, volumeBarLeft;

	RenderTexture tempRT;

	/// <summary>
	/// Uses an instance already in the scene if there is one, otherwise instantiates the prefab
	/// from Resources; either way it survives scene loads.
	/// </summary>
	public static void Init() {
		if (!Instance) {
			Instance = GameObject.FindObjectOfType<ScreenOverlayRenderer>();

			if (!Instance) {
				Instance = Instantiate(Resources.Load<GameObject>("Prefabs/ScreenOverlayRenderer")).GetComponent<ScreenOverlayRenderer>();
			}

			DontDestroyOnLoad(Instance.gameObject);
			Instance.tempRT = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
			Instance.tempRT.filterMode = FilterMode.Point;
		}
	}

	public static void Render(ScreenOverlayController overlayController) {
		Init();
		Instance.RenderInternal(overlayController);
	}

	public void RenderInternal(ScreenOverlayController overlayController) {
		// Volume maps to two digits and a bar: 1.0 gives 50, shown as "5" and "0", with 14 bar
		// marks from 1.0*0.5*28.
		int volumeValue = (int)(overlayController.volume * 50);
		volumeTextLeft.text = (volumeValue / 10).ToString();
		volumeTextRight.text = (volumeValue % 10).ToString();
		volumeBarLeft.text = "";
		for (int i = 0; i < Mathf.RoundToInt(overlayController.volume * 0.5f * 28); i++) {
			volumeBarLeft.text += "|";
		}
		
		// The container is active only around this one render.
		container.SetActive(true);
		camera.targetTexture = tempRT;
		camera.Render();
		camera.targetTexture = null;
		container.SetActive(false);

		Graphics.Blit(tempRT, overlayController.renderTexture);
	}
}
