/*
 * Shows a volume overlay on a screen material: Init binds a 512x512 temporary texture to
 * _OverlayMap, SetVolume redraws it through ScreenOverlayRenderer and enables OVERLAY_MODE, and
 * Update disables that keyword once two seconds of real time pass without another SetVolume.
 */
using UnityEngine;

public class ScreenOverlayController : MonoBehaviour {
	[System.NonSerialized]
	public float volume = 1;
	[System.NonSerialized]
	public RenderTexture renderTexture;
	Material material;

	float lastVolumeTime = -1f;

	public void Init(Material material) {
		this.material = material;
		renderTexture = RenderTexture.GetTemporary(512, 512, 0, RenderTextureFormat.ARGB32);
		material.SetTexture("_OverlayMap", renderTexture);
	}

	void Update() {
		if (lastVolumeTime > -1f && Time.realtimeSinceStartup - lastVolumeTime > 2.0f) {
			lastVolumeTime = -1f;
			material.DisableKeyword("OVERLAY_MODE");
		}
	}

	public void SetVolume(float volume) {
		this.volume = volume;
		ScreenOverlayRenderer.Render(this);

		material.EnableKeyword("OVERLAY_MODE");
		lastVolumeTime = Time.realtimeSinceStartup;
	}
}
