/*
 * Puts one image on this object's renderer, fetched from a remote cache on clients or found
 * locally when the server is active. With a material override, the old material's tiling moves
 * into a property block and the image goes through LabelData's texture-array path at 512.
 * Otherwise it is blitted at 1024 and set as the renderer's own main texture, with tiling read
 * from a config. The renderer is enabled once the image is in place.
 */
using Mirror;
using System.Collections;
using System.IO;
using UnityEngine;

public class CustomTextureLoader : MonoBehaviour
{
	public string path;
	public Material materialOverride;
	public Vector2 uvMultiplier = Vector2.one;

	readonly Vector4 defaultUV = new Vector4(1, 1, 0, 0);

	// Loads once the loader is in the room, after the Awakes.
	void Start()
	{
		StartCoroutine(Load());
	}

	public IEnumerator Load()
	{
		// Keeps the unresolved path, since path is replaced by the resolved file below and the
		// config lookup needs the original.
		string configPath = path;
		if (!NetworkServer.active)
		{
			RemoteTextureManager.RemoteTexture remoteTexture = RemoteTextureManager.GetRemoteTexture(path);
			while (!remoteTexture.isDone)
			{
				yield return null;
			}
			if (remoteTexture.isError || !File.Exists(remoteTexture.CacheFilePath))
			{
				yield break;
			}
			path = remoteTexture.CacheFilePath;
		}
		else
		{
			if (!GamesManager.TryFindImagePath(path, out path))
			{
				yield break;
			}
		}

		Renderer renderer = GetComponent<Renderer>();
		if (materialOverride != null)
		{
			// Read before the swap, so the replaced material's tiling carries over into
			// _TextureArray_ST through a per-renderer property block.
			Vector4 uv = renderer.sharedMaterial.GetVector("_MainTex_ST");
			renderer.sharedMaterial = materialOverride;
			if (uv != defaultUV)
			{
				MaterialPropertyBlock block = new MaterialPropertyBlock();
				renderer.GetPropertyBlock(block);
				block.SetVector("_TextureArray_ST", uv);
				renderer.SetPropertyBlock(block);
			}
			StartCoroutine(LoadTexture(path, renderer, 512));
		}
		else
		{
			Vector4 uv = defaultUV;
			if (!NetworkServer.active)
			{
				RemoteTextureManager.LoadRemoteUV(configPath, ref uv);
			}
			else
			{
				configPath = Path.ChangeExtension(configPath, ".txt");
				if (File.Exists(configPath))
				{
					uv.x = Settings.ParseFloat(GamesManager.ReadKey(configPath, "tiling_x"), uv.x, float.NegativeInfinity, float.PositiveInfinity);
					uv.y = Settings.ParseFloat(GamesManager.ReadKey(configPath, "tiling_y"), uv.y, float.NegativeInfinity, float.PositiveInfinity);
					uv.z = Settings.ParseFloat(GamesManager.ReadKey(configPath, "offset_x"), uv.z, float.NegativeInfinity, float.PositiveInfinity);
					uv.w = Settings.ParseFloat(GamesManager.ReadKey(configPath, "offset_y"), uv.w, float.NegativeInfinity, float.PositiveInfinity);
				}
			}

			// Scales tiling only, not offset; e.g. tiling 2 with multiplier 0.5 gives 1.
			uv.x *= uvMultiplier.x;
			uv.y *= uvMultiplier.y;
			StartCoroutine(LoadTexture(path, renderer, 1024, false, uv));
		}
	}

	static IEnumerator LoadTexture(string path, Renderer renderer, int resolution, bool textureArrayMode = true, Vector4 uv = new Vector4())
	{
		bool success = true;
		// In array mode, LabelData.UpdateRenderer returning true skips the load and goes straight
		// to enabling the renderer.
		if (!textureArrayMode || !LabelData.UpdateRenderer(path, renderer, resolution, preload: false))
		{
			RemoteTextureManager.TextureLoader textureLoader = RemoteTextureManager.GetTextureLoader(path);

			while (!textureLoader.isDone)
			{
				yield return null;
			}

			Texture texture = null;

			if (!textureLoader.isError)
			{
				texture = textureLoader.texture;
				texture.filterMode = FilterMode.Bilinear;
			}
			else
			{
				// A failed load leaves the renderer as it was.
				textureLoader.Dispose();
				success = false;
				yield break;
			}

			RenderTexture renderTexture = LabelData.Blit(texture, resolution);
			Destroy(texture);
			textureLoader.Dispose();

			if (textureArrayMode)
			{
				LabelData.AddLabel(path, renderTexture, renderer, false);
			}
			else
			{
				renderTexture.wrapMode = TextureWrapMode.Clamp;
				// renderer.material gives this renderer its own material instance, so the shared
				// material is not changed.
				renderer.material.mainTexture = renderTexture;
				renderer.material.SetVector("_MainTex_ST", uv);
			}
		}

		if (success)
		{
			renderer.enabled = true;
		}
	}
}
