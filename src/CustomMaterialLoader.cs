/*
 * Builds a material for this object's renderer from a template and a set of image files. The files
 * share a base path and differ by suffix; clients fetch them from remote caches, and when the
 * server is active they are found on disk. Load resolves the paths, reads tiling and offset, then
 * starts one LoadTexture coroutine per map. Each of those blits its image into a render texture
 * and plugs it into the material copy. Copies are shared through a static dictionary keyed by
 * template and main image, and when a GameObject carries two loaders the first gives way once the
 * second has loaded.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CustomMaterialLoader : MonoBehaviour
{
	public string path;
	public Material material;

	static Material gammaBlit;
	static Material normalBlit;

	new Renderer renderer;
	CustomMaterialLoader overrider;
	/// <summary>
	/// Emptied by every Awake that finds it non-empty, so copies are shared only among loaders
	/// whose Load runs after the last such Awake.
	/// </summary>
	static Dictionary<string, Material> loadedMaterials = new Dictionary<string, Material>();
	Material materialInstance;
	/// <summary>
	/// Tiling in x and y and offset in z and w, in the layout Unity uses for _ST vectors; starts at
	/// identity.
	/// </summary>
	Vector4 uv = new Vector4(1, 1, 0, 0);

	[NonSerialized]
	public bool hasLoaded = false;

	void Awake()
	{
		renderer = GetComponent<Renderer>();

		if (gammaBlit == null)
		{
			gammaBlit = new Material(Shader.Find("EmuVR/BlitCustomTextureGamma"));
		}
		if (normalBlit == null)
		{
			normalBlit = new Material(Shader.Find("EmuVR/BlitCustomNormalTexture"));
		}

		if (loadedMaterials.Count > 0)
		{
			loadedMaterials.Clear();
		}

		// Only the first of several loaders on one GameObject gets an overrider, the second one,
		// and it skips loading once that one has set hasLoaded.
		var loaders = GetComponents<CustomMaterialLoader>();
		int index = Array.IndexOf(loaders, this);
		if (loaders.Length > 1 && index == 0)
		{
			overrider = loaders[1];
		}
	}

	// Loads once the loader is in the room, after the Awakes, so loaders of one scene share copies.
	void Start()
	{
		StartCoroutine(Load());
	}

	public IEnumerator Load()
	{
		// Suffixes for the main, glossiness, roughness, emissive and normal maps; their order
		// matches the five LoadTexture calls at the end.
		string[] paths = new string[] { "", "_glossiness", "_roughness", "_emissive", "_normal" };
		RemoteTextureManager.RemoteTexture[] remoteTextures = new RemoteTextureManager.RemoteTexture[5];
		if (!NetworkServer.active)
		{
			for (int i = 0; i < paths.Length; i++)
			{
				remoteTextures[i] = RemoteTextureManager.GetRemoteTexture(path + paths[i]);
			}
			// Only the main map is awaited here; a failed main image ends the whole load, while
			// the other maps are awaited in their own coroutines.
			while (!remoteTextures[0].isDone)
			{
				yield return null;
			}
			if (remoteTextures[0].isError || !File.Exists(remoteTextures[0].CacheFilePath))
			{
				yield break;
			}
			paths[0] = remoteTextures[0].CacheFilePath;
		}
		else
		{
			for (int i = 0; i < paths.Length; i++)
			{
				// Resolves each suffixed path in place; an empty main path stops the load just
				// below.
				GamesManager.TryFindImagePath(path + paths[i], out paths[i]);
			}
		}

		if (string.IsNullOrEmpty(paths[0]))
		{
			yield break;
		}
		if (overrider && overrider.hasLoaded)
		{
			yield break;
		}
		hasLoaded = true;

		// Int hash concatenated with the path, e.g. 1234 and C:/a.png give "1234C:/a.png".
		var key = material.GetHashCode() + paths[0];
		if (loadedMaterials.TryGetValue(key, out materialInstance))
		{
			// Reuses the copy that the first loader for this key is already filling, and loads
			// nothing itself.
			renderer.sharedMaterial = materialInstance;
			yield break;
		}
		else
		{
			materialInstance = Instantiate(material);
			loadedMaterials.Add(key, materialInstance);
		}

		renderer.sharedMaterial = materialInstance;

		if (!NetworkServer.active)
		{
			RemoteTextureManager.LoadRemoteUV(path, ref uv);
		}
		else
		{
			// Sidecar .txt beside the main image; each key is parsed with the current component
			// passed as the fallback value.
			string configPath = Path.ChangeExtension(paths[0], ".txt");
			if (File.Exists(configPath))
			{
				uv.x = Settings.ParseFloat(GamesManager.ReadKey(configPath, "tiling_x"), uv.x, float.NegativeInfinity, float.PositiveInfinity);
				uv.y = Settings.ParseFloat(GamesManager.ReadKey(configPath, "tiling_y"), uv.y, float.NegativeInfinity, float.PositiveInfinity);
				uv.z = Settings.ParseFloat(GamesManager.ReadKey(configPath, "offset_x"), uv.z, float.NegativeInfinity, float.PositiveInfinity);
				uv.w = Settings.ParseFloat(GamesManager.ReadKey(configPath, "offset_y"), uv.w, float.NegativeInfinity, float.PositiveInfinity);
			}
		}

		StartCoroutine(LoadTexture(paths[0], remoteTextures[0], "_MainTex", setUv: true));
		// The four extra maps start one frame after the main map.
		yield return null;
		StartCoroutine(LoadTexture(paths[1], remoteTextures[1], "_GlossinessMap", blitMaterial: gammaBlit));
		// Roughness and emissive also enable shader keywords; only the main and normal maps
		// receive the tiling vector.
		StartCoroutine(LoadTexture(paths[2], remoteTextures[2], "_RoughnessMap", "_ROUGHNESS", blitMaterial: gammaBlit));
		StartCoroutine(LoadTexture(paths[3], remoteTextures[3], "_EmissiveMap", "_EMISSIVE"));
		StartCoroutine(LoadTexture(paths[4], remoteTextures[4], "_NormalTex", setUv: true, blitMaterial: normalBlit));
	}

	IEnumerator LoadTexture(string path, RemoteTextureManager.RemoteTexture remoteTexture, string textureId, string keyword = null, bool setUv = false, Material blitMaterial = null)
	{
		// Checked again because the overrider may have finished while this loader was waiting.
		if (overrider && overrider.hasLoaded)
		{
			yield break;
		}

		if (!NetworkServer.active)
		{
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
			if (string.IsNullOrEmpty(path))
			{
				yield break;
			}
		}

		RemoteTextureManager.TextureLoader textureLoader = RemoteTextureManager.GetTextureLoader(path);

		while (!textureLoader.isDone)
		{
			yield return null;
		}
		if (textureLoader.isError || textureLoader.texture == null)
		{
			textureLoader.Dispose();
			yield break;
		}

		Texture texture = textureLoader.texture;
		texture.filterMode = FilterMode.Bilinear;
		RenderTexture renderTexture = LabelData.Blit(texture, 1024, blitMaterial);
		// The render texture is set to Clamp only when tiling or offset differ from identity, or
		// for the normal map.
		if (uv.x == 1 && uv.y == 1 && uv.z == 0 && uv.w == 0 && textureId != "_NormalTex")
		{
			texture.wrapMode = TextureWrapMode.Repeat;
		}
		else
		{
			renderTexture.wrapMode = TextureWrapMode.Clamp;
		}
		// Source texture and loader are released once blitted; the material is given only the 1024
		// render texture.
		Destroy(texture);
		textureLoader.Dispose();

		materialInstance.SetTexture(textureId, renderTexture);
		if (!string.IsNullOrEmpty(keyword))
		{
			materialInstance.EnableKeyword(keyword);
		}

		if (setUv)
		{
			materialInstance.SetVector(textureId + "_ST", uv);
		}
	}
}
