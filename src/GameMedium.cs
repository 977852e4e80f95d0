/*
 * Binds a networked medium object to a Game record and builds the label shown on it. The
 * LoadGameData coroutine first waits for GamesManager. It then resolves the game from the synced
 * path and updates the desync indicator. Next it chooses where the label image comes from and
 * registers this object with LabelTextRendererManager. LoadLabel and SetupLabel then build the
 * label: an existing LabelData entry, a loaded texture or rendered name text, blitted with the
 * medium's overlay and stored back in LabelData.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Mirror;
using System;

[SelectionBase]
public class GameMedium : NetworkBehaviour, ILabelRenderer
{
    public Game game;
    [SyncVar]
    public string path;
    public static Material desyncMaterial;
    public static Material desyncMissingMaterial;

    private static Material blitOverlay;
    public static int LabelTextResolution = 256;
    public static int Resolution = 512;

    private string labelPath;
    private GameObject desyncDisplay;
    private Renderer desyncDisplayRenderer;
    private bool isInInventory;
    bool inited;

    Transform _mediaLabel;
    Renderer _labelRenderer;
    /// <summary>
    /// Finds the "media_label" child once and caches both the transform and its renderer. While no
    /// renderer has been cached, each access retries the lookup and returns null if the child or
    /// its renderer is absent.
    /// </summary>
    public Renderer LabelRenderer
    {
        get
        {
            if (_labelRenderer == null)
            {
                if (_mediaLabel == null)
                {
                    _mediaLabel = transform.Find("media_label");
                }

                if (_mediaLabel == null)
                {
                    return null;
                }

                _labelRenderer = _mediaLabel.GetComponent<Renderer>();

                if (_labelRenderer)
                {
                    return _labelRenderer;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return _labelRenderer;
            }
        }
    }

    [RuntimeInitializeOnLoadMethod]
    static void StaticInit()
    {
        blitOverlay = new Material(MediumDatabase.BlitOverlay);
        // The exponent is capped, so the size is 2^(q+7): a LabelTextFallbackQuality of 0 gives
        // 128 and 1 or more gives 256, while a LabelTextureQuality of 2 or more gives 512. A
        // negative value is not floored, so -1 gives 64.
        LabelTextResolution = Mathf.RoundToInt(Mathf.Pow(2, Mathf.Min(Settings.LabelTextFallbackQuality, 1) + 7));
        Resolution = Mathf.RoundToInt(Mathf.Pow(2, Mathf.Min(Settings.LabelTextureQuality, 2) + 7));
        desyncMaterial = Resources.Load<Material>("Materials/Desync");
        desyncMissingMaterial = Resources.Load<Material>("Materials/Desync_Missing");
    }

    void Awake()
    {
        desyncDisplay = transform.Find("Desync")?.gameObject;
        desyncDisplayRenderer = desyncDisplay?.GetComponent<Renderer>();
    }

    void Start()
    {

        // SetupInventoryGame and RefreshLabel start the load themselves and set inited. This check
        // keeps Start from running a second load alongside theirs.
        if (inited == false)
        {
            StartCoroutine(LoadGameData());
        }
    }

    public void SetupInventoryGame(string path)
    {
        isInInventory = true;
        game = GamesManager.FindGame(path);

        StartCoroutine(LoadGameData());
    }

    /// <summary>
    /// Does nothing for games without a label texture. Clearing isInInventory lets a client fetch
    /// the remote texture instead of stopping at the local-only branch.
    /// </summary>
    public void RefreshLabel()
    {
        if (!string.IsNullOrEmpty(game.labelPath))
        {
            isInInventory = false;
            StartCoroutine(LoadGameData());
        }
    }

    IEnumerator LoadGameData()
    {
        // Set before the first yield, so a Start that runs while this waits still sees the load as
        // begun.
        inited = true;


        while (GamesManager.IsReady == false)
        {
            yield return null;
        }

        // On clients the Game is usually unset, so it is looked up from the path received through
        // the SyncVar.
        if (string.IsNullOrEmpty(game?.path))
        {
            game = GamesManager.FindGame(path);
        }

        if (game == null)
        {
            yield break;
        }

        RefreshDesyncState();

        // Assigning the SyncVar sends the path to clients.
        path = game.path;
        gameObject.name = game.media + "/" + game.name;

        if (LabelRenderer == null)
        {
            yield break;
        }

        bool hasTextureLabel = !string.IsNullOrEmpty(game.labelPath);

        // Only clients that need a texture label take this branch. The server and text-only games
        // use game.labelPath directly.
        if (!NetworkServer.active && hasTextureLabel)
        {
            if (isInInventory)
            {
                // An inventory item on a client without label syncing (either flag off) uses only
                // the locally stored label, or the "loading" placeholder, and is never registered
                // for label building.
                if (!Settings.SyncInventoryLabels || !GamesManager.Instance.syncInventoryLabels)
                {
                    if (!LabelData.UpdateRenderer(game.path, LabelRenderer, Resolution, false))
                    {
                        LabelData.UpdateRenderer("loading", LabelRenderer, Resolution, false);
                    }

                    yield break;
                }

            }

            // The remote texture is requested by label path without its extension. labelPath is
            // set only on success with an existing cache file; otherwise it stays empty and
            // LoadLabel falls back to text resolution.
            var remoteTexture = RemoteTextureManager.GetRemoteTexture(Path.ChangeExtension(game.labelPath, null));
            while (remoteTexture.isDone == false)
            {
                yield return null;
            }

            if (remoteTexture.isError == false)
            {
                if (File.Exists(remoteTexture.CacheFilePath))
                {
                    labelPath = remoteTexture.CacheFilePath;
                }
            }
        }
        else
        {
            labelPath = game.labelPath;
        }

        // Registered with the texture resolution when the game has a label image, otherwise with
        // the text resolution.
        LabelTextRendererManager.AddLabelRenderer(game.path, hasTextureLabel ? Resolution : LabelTextResolution, this);
    }


    public void RefreshDesyncState()
    {
        // Returns early when the prefab lacks a Desync child or renderer, and for games on the
        // ffmpeg_libretro core.
        if (desyncDisplay == null || desyncDisplayRenderer == null || game.core == "ffmpeg_libretro")
        {
            return;
        }

        if (NetworkPlayer.SinglePlayer)
        {
            desyncDisplay.SetActive(false);
            return;
        }

        // A state of 1 shows the desync material and any other positive value shows the missing
        // material. Zero or below hides the indicator.
        int crcState = GamesManager.GetCrcDesyncState(game.crc);
        if (crcState > 0)
        {
            desyncDisplayRenderer.sharedMaterial = crcState == 1 ? desyncMaterial : desyncMissingMaterial;
            desyncDisplay.SetActive(true);
        }
        else
        {
            desyncDisplay.SetActive(false);
        }
    }
    
    public static void RefreshDesyncStateAll()
    {
        var mediums = FindObjectsOfType<GameMedium>();
        foreach (var medium in mediums)
        {
            medium.RefreshDesyncState();
        }
    }

    public void LoadLabel()
    {
        SetupLabel(game, labelPath, LabelRenderer, string.IsNullOrEmpty(labelPath) ? LabelTextResolution : Resolution);
    }

    public static void SetupLabel(Game game, string labelPath, Renderer renderer, int resolution)
    {
        LabelTextRendererManager.Instance.StartCoroutine(SetupLabelCoroutine(game, labelPath, renderer, resolution));
    }

    /// <summary>
    /// When LabelData already has this game's label, UpdateRenderer applies it and nothing else
    /// happens. Otherwise a label is built from the loaded texture, or from the game name rendered
    /// as text if loading fails, and cached.
    /// </summary>
    private static IEnumerator SetupLabelCoroutine(Game game, string labelPath, Renderer renderer, int resolution)
    {
        if (!LabelData.UpdateRenderer(game.path, renderer, resolution, false))
        {
            var medium = MediumDatabase.FindMedium(game.media);
            var overlay = medium.LabelOverlay;
            RemoteTextureManager.TextureLoader loader = RemoteTextureManager.GetTextureLoader(labelPath);

            while (loader.isDone == false)
            {
                yield return null;
            }

            Texture source;
            if (loader.isError == false)
            {
                source = loader.texture;
                source.filterMode = FilterMode.Bilinear;
            }
            else
            {
                source = LabelTextRendererManager.RenderText(game.name, LabelTextResolution, medium.LabelTextRenderer, null);
            }

            RenderTexture newLabel;
            if (overlay != null)
            {
                // blitOverlay is one static material shared by all mediums, so its overlay texture
                // is set right before each blit.
                blitOverlay.SetTexture("_Overlay", overlay);
                newLabel = LabelData.Blit(source, resolution, blitOverlay);
            }
            else
            {
                newLabel = LabelData.Blit(source, resolution, null);
            }

            // The source is freed according to its kind: a temporary RenderTexture is released and
            // a Texture2D is destroyed.
            if (source is RenderTexture rt)
            {
                RenderTexture.ReleaseTemporary(rt);
            }
            else if (source is Texture2D)
            {
                Destroy(source);
            }

            loader.Dispose();
            LabelData.AddLabel(game.path, newLabel, renderer, false);
        }
    }
}

[Serializable]
public class Game
{
    public string path;
    public string name;
    public string crc;
    public string folder;
    public string labelPath;
    public string core;
    public string corePath;
    public string media;
    public float aspect = -1;
    public string url;
    public string appendConfig;
    public string appendOptions;
    public bool mouse;
    public bool keyboard;
    public bool lightgun;
    public bool scanlines = true;
    /// <summary>
    /// Returns the game's name as its text form.
    /// </summary>
    public override string ToString()
    {
        return name;
    }
}
