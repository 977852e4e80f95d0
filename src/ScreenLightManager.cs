/*
 * Derives an ambient light color for each screen that is rendering light: the screens' blit
 * textures are stacked into one render texture, read back from the GPU, and the bright pixels of
 * each screen's band are averaged. In async mode Update runs every frame and uses the newest
 * finished readback; otherwise it throttles itself to screenLightRate per second and reads
 * synchronously. A Settings.ScreenLightColorUpdate of 0, or of 1 while the static
 * updateLightColors is false, gives every such screen plain gray instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using System;

public class ScreenLightManager : MonoBehaviour {
	[NonSerialized]
	public static bool updateLightColors = true;

	/// <summary>
	/// Only used when async is false: Update proceeds once the accumulated unscaled time exceeds
	/// 1/30 s, about 0.033 s, and then resets the timer to zero.
	/// </summary>
	private float screenLightRate = 30;
	private float screenLightTimer = 0f;
	private bool async = true;

	/// <summary>
	/// Pending GPU readbacks, with at most four in flight.
	/// </summary>
	private Queue<AsyncGPUReadbackRequest> asyncRequests = new Queue<AsyncGPUReadbackRequest>();
	private List<ScreenController> screenControllers = new List<ScreenController>();

	public Shader blitShader;
	private Material blitMaterial;

	private bool debugMode = false;
	private Transform debugCube;
	private Material debugMat;
	private RenderTexture debugTexture;
	private int debugWidth;
	private int debugHeight;

	void Start() {
		blitMaterial = new Material(blitShader);
		blitMaterial.hideFlags = HideFlags.HideAndDontSave;
	}

	void Update() {
		if (!async) {
			screenLightTimer += Time.unscaledDeltaTime;
			if (screenLightTimer > 1 / screenLightRate) {
				screenLightTimer = 0;
			} else {
				return;
			}
		}

		screenControllers.Clear();
		foreach (ScreenController sc in ScreenController.screenControllers) {
			if (sc.IsRenderingLight) {
				screenControllers.Add(sc);
			}
		}
		if (screenControllers.Count <= 0) {
			return;
		}
		if (Settings.ScreenLightColorUpdate == 0 || (Settings.ScreenLightColorUpdate == 1 && !updateLightColors)) {
			foreach (ScreenController sc in screenControllers) {
				sc.LightColor = Color.gray;
			}
			return;
		}

		// Ping-pong indices: the first pass blits fbos[0] into fbos[1] and the next blits fbos[1]
		// into fbos[0], so after the loop fbos[fboIndex] holds the whole composite.
		int fboIndex = 0;
		int prevFboIndex = 1;

		// The composite is as wide as the widest texture and as tall as all heights summed, e.g.
		// 320x240 and 256x224 give 320x464.
		int w = 0;
		int h = 0;
		int[] heights = new int[screenControllers.Count];
		float startY = 0;

		RenderTexture[] textures = new RenderTexture[screenControllers.Count];
		for (int i = 0; i < screenControllers.Count; i++) {
			textures[i] = screenControllers[i].GetBlitTexture();

			h += textures[i].height;
			heights[i] = textures[i].height;

			if (textures[i].width > w) {
				w = textures[i].width;
			}
		}

		RenderTexture[] fbos = new RenderTexture[2];
		fbos[0] = RenderTexture.GetTemporary(w, h);
		fbos[1] = RenderTexture.GetTemporary(w, h);

		if (debugMode) {
			UpdateDebugTexture(fbos[0]);
		}

		for (int i = 0; i < screenControllers.Count; i++) {
			prevFboIndex = fboIndex;
			fboIndex = (fboIndex + 1) % 2;

			// Band size and start are fractions of the composite; for the second texture above
			// that is 0.8 by about 0.483, starting at 240/464, about 0.517.
			Vector2 offset = new Vector2((float)textures[i].width / w, (float)textures[i].height / h);

			blitMaterial.SetVector("_Offset", new Vector3(offset.x, offset.y, startY));
			blitMaterial.SetTexture("_SecondaryTex", textures[i]);
			Graphics.Blit(fbos[prevFboIndex], fbos[fboIndex], blitMaterial);

			RenderTexture.ReleaseTemporary(textures[i]);

			startY += (float)textures[i].height / h;

			if (debugMode) {
				Graphics.Blit(fbos[fboIndex], debugTexture);
			}
		}

		Color32[] pixels = null;
		// A default NativeArray reports IsCreated as false, which marks for the return below that
		// no readback has finished.
		NativeArray<Color32> pixelsNative = new NativeArray<Color32>();
		if (async) {
			if (asyncRequests.Count < 4) {
				asyncRequests.Enqueue(AsyncGPUReadback.Request(fbos[fboIndex]));
			}

			// Finished requests leave the queue oldest first and only the last one's data is kept;
			// failed ones are dropped, and the loop stops at the first pending one, so the colors
			// may come from earlier frames.
			while (asyncRequests.Count > 0) {
				AsyncGPUReadbackRequest req = asyncRequests.Peek();
				if (req.hasError) {
					asyncRequests.Dequeue();
					continue;
				}

				if (!req.done) {
					break;
				}

				pixelsNative = req.GetData<Color32>();
				asyncRequests.Dequeue();
			}
		} else {
			// read from fbo via texture2d
			RenderTexture rtRestore = RenderTexture.active;
			RenderTexture.active = fbos[fboIndex];

			Texture2D _tex = new Texture2D(fbos[fboIndex].width, fbos[fboIndex].height, TextureFormat.ARGB32, false);
			_tex.ReadPixels(new Rect(0, 0, _tex.width, _tex.height), 0, 0);

			RenderTexture.active = rtRestore;
			pixels = _tex.GetPixels32();
			Texture2D.DestroyImmediate(_tex);
		}

		RenderTexture.ReleaseTemporary(fbos[0]);
		RenderTexture.ReleaseTemporary(fbos[1]);

		if (async && !pixelsNative.IsCreated) {
			return;
		}

		int totalPixels = async ? pixelsNative.Length : pixels.Length;
		int pxIndex = 0;

		// Band i takes the next heights[i]*w pixels, using the full composite width, so columns
		// beyond a narrower texture's width are counted too.
		for (int i = 0; i < heights.Length; i++) {
			// skip for when array is too small for some strange reason, do not throw error
			if (pxIndex >= totalPixels) {
				break;
			}

			int rgb = 0;
			int counted = 0;
			int[] avg = new int[3];

			int totalPxCount = heights[i] * w;
			for (int j = 0; j < totalPxCount; j++) {
				// skip for when array is too small for some strange reason, do not throw error
				if (pxIndex >= totalPixels) {
					break;
				}

				Color32 c = async ? pixelsNative[pxIndex] : pixels[pxIndex];

				// only count if the pixel has more than a combined rgb of 100
				if (c.r + c.g + c.b > 100) {
					avg[0] += c.r;
					avg[1] += c.g;
					avg[2] += c.b;
					rgb++;
				}

				counted++;
				pxIndex++;
			}

			// avoid division by zero
			rgb = (int)(counted - (counted - rgb) * 0.8f);

			// The divisor counts every bright pixel plus a fifth of the dark ones: 1000 pixels
			// with 200 bright give 1000 - 800*0.8 = 360, which dims the color.
			avg[0] /= rgb;
			avg[1] /= rgb;
			avg[2] /= rgb;

			Color32 courseC = new Color32((byte)avg[0], (byte)avg[1], (byte)avg[2], 0xFF);
			// Pixels are consumed from the bottom row up, the order the bands were stacked in, so
			// the first rows read belong to the first controller.
			screenControllers[i].LightColor = courseC;
		}
	}

	void UpdateDebugTexture(RenderTexture rt) {
		// The debug texture is rebuilt only when the composite size changes, and the cube is
		// scaled to 1/30 of the pixel size, e.g. 320x464 gives about 10.7 by 15.5.
		if (rt.width != debugWidth || rt.height != debugHeight) {
			if (debugCube == null) {
				debugCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
				debugCube.name = "DebugCube";
				debugCube.position = new Vector3(-1.565f, 1.242f, 2.466f);
				debugCube.rotation = Quaternion.Euler(0, 180, 0);

				debugMat = debugCube.GetComponent<Renderer>().material;
				debugMat.EnableKeyword("_EMISSION");
				debugMat.SetColor("_EmissionColor", Color.white);
				debugMat.SetFloat("_Glossiness", 0f);
				debugMat.color = Color.black;

				DestroyImmediate(debugCube.GetComponent<Collider>());
			}

			DestroyImmediate(debugTexture);
			debugTexture = new RenderTexture(rt.width, rt.height, 0, RenderTextureFormat.ARGB32);
			debugTexture.filterMode = FilterMode.Point;

			debugMat.SetTexture("_EmissionMap", debugTexture);

			debugWidth = rt.width;
			debugHeight = rt.height;

			debugCube.localScale = new Vector3(debugWidth / 30f, debugHeight / 30f);
		}
	}
}
