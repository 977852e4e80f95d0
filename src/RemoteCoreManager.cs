using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;

// Emulator cores for guests. A guest runs the host's build of a core, so that both sides play the
// same version, but only when its CRC is on the whitelist that the crc_whitelist_url setting names
// (the guest runs code it got from another computer). The host puts the whitelisted cores of its
// games into Saved Data/Cache/cores, which its web server serves. Without a whitelisted download a
// guest uses its own core.
public static class RemoteCoreManager
{
    const string CoresFolder = "cores";
    const int WhitelistTimeout = 15;

    static HashSet<string> whitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    static bool loadingWhitelist;
    static CoroutineManager whitelistRunner;
    static readonly Dictionary<string, RemoteCore> remoteCores = new Dictionary<string, RemoteCore>();

    public class RemoteCore
    {
        public bool isDone;
        // For the emulator, which runs in the Retroarch folder.
        public string corePath;

        internal CoroutineManager runner;
    }

    static bool IsLoadingWhitelist => loadingWhitelist && whitelistRunner != null;

    // Fetches the whitelist again; the host then shares its whitelisted cores.
    public static void LoadCRCWhitelist()
    {
        if (IsLoadingWhitelist)
        {
            return;
        }
        loadingWhitelist = true;
        whitelistRunner = CoroutineManager.Instance;
        whitelistRunner.StartCoroutine(LoadWhitelist());
    }

    static IEnumerator LoadWhitelist()
    {
        using (UnityWebRequest request = UnityWebRequest.Get(Settings.CRCWhitelistURL))
        {
            request.timeout = WhitelistTimeout;
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // Every 8-digit hex number of the list is a CRC32 of an allowed core file.
                var list = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match match in Regex.Matches(request.downloadHandler.text ?? string.Empty, @"(?<![0-9A-Za-z_])(?:0x)?([0-9A-Fa-f]{8})(?![0-9A-Za-z_])"))
                {
                    list.Add(match.Groups[1].Value.ToLowerInvariant());
                }
                whitelist = list;
            }
            else
            {
                Debug.Log("Could not load the core CRC whitelist: " + request.error);
            }
        }
        loadingWhitelist = false;

        if (NetworkServer.active)
        {
            ShareCores();
        }
    }

    // The whitelisted cores of the host's games go into the cache; cores that are no longer
    // whitelisted leave it.
    static void ShareCores()
    {
        HashSet<string> allowed = whitelist;
        var cores = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Game game in GamesManager.Games)
        {
            if (!string.IsNullOrEmpty(game.core) && !string.IsNullOrEmpty(game.corePath) && game.core != "ffmpeg_libretro" && !cores.ContainsKey(game.core))
            {
                cores.Add(game.core, RetroarchFile(game.corePath));
            }
        }

        Task.Run(() =>
        {
            foreach (var core in cores)
            {
                string shared = RemoteTextureManager.CachePath(CoresFolder + "/" + core.Key + ".dll");
                try
                {
                    if (File.Exists(core.Value) && allowed.Contains(GamesManager.ComputeCrc(core.Value)))
                    {
                        RemoteTextureManager.CopyIfChanged(core.Value, shared);
                    }
                    else
                    {
                        RemoteTextureManager.TryDelete(shared);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not share the core " + core.Key + ": " + e.Message);
                }
            }
        });
    }

    // The core to run on a guest: the host's, once downloaded and found on the whitelist, or else
    // the guest's own.
    public static RemoteCore GetRemoteCore(string core)
    {
        string id = RemoteTextureManager.HostFileUrl(CoresFolder + "/" + core + ".dll");
        if (remoteCores.TryGetValue(id, out RemoteCore remote) && (remote.isDone || remote.runner != null))
        {
            return remote;
        }

        remote = new RemoteCore { corePath = LocalCorePath(core) };
        remoteCores[id] = remote;
        remote.runner = CoroutineManager.Instance;
        remote.runner.StartCoroutine(Fetch(remote, core));
        return remote;
    }

    static IEnumerator Fetch(RemoteCore remote, string core)
    {
        if (whitelist.Count == 0)
        {
            LoadCRCWhitelist();
        }
        while (IsLoadingWhitelist)
        {
            yield return null;
        }

        // Without a whitelist a download could not be trusted, so none is made.
        if (whitelist.Count > 0 && !string.IsNullOrEmpty(core))
        {
            string relative = CoresFolder + "/" + core + ".dll";
            string file = RemoteTextureManager.CachePath(relative);
            string download = file + ".download";
            long code = 0;
            yield return RemoteTextureManager.DownloadFile(relative, download, result => code = result);

            if (code == 200)
            {
                Task<string> crc = Task.Run(() => GamesManager.ComputeCrc(download));
                while (!crc.IsCompleted)
                {
                    yield return null;
                }

                if (!crc.IsFaulted && whitelist.Contains(crc.Result))
                {
                    try
                    {
                        File.Move(download, file, true);
                        remote.corePath = Path.GetFullPath(file);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Could not keep the host's core " + core + ": " + e.Message);
                    }
                }
                else
                {
                    Debug.Log("The host's core " + core + " is not on the CRC whitelist; the local core is used.");
                }
            }
            RemoteTextureManager.TryDelete(download);
        }

        remote.isDone = true;
    }

    // The guest's own core, as its game library names it, else the usual place in Retroarch/cores.
    static string LocalCorePath(string core)
    {
        Game game = GamesManager.Games.FirstOrDefault(g => g.core == core && !string.IsNullOrEmpty(g.corePath));
        return game != null ? game.corePath : "cores\\" + core + ".dll";
    }

    // A core path relative to the Retroarch folder, as a path from the game's folder.
    static string RetroarchFile(string corePath)
    {
        string path = corePath.Replace('\\', '/');
        return Path.IsPathRooted(path) ? path : Path.Combine("Retroarch", path);
    }
}
