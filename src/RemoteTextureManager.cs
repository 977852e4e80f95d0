using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;

// Images that guests need from the host: labels and custom textures. The host copies every image
// it loads (with its .txt tiling file) into Saved Data/Cache, which its web server serves; a guest
// downloads them from there into its own Saved Data/Cache. Both sides name a file by its path
// relative to the game's folder, without the image extension.
public static class RemoteTextureManager
{
    public const string CacheFolder = "Saved Data/Cache";

    static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
    const int MaxDownloads = 4;
    const int DownloadTimeout = 30;

    static int activeDownloads;
    static readonly Dictionary<string, RemoteTexture> remoteTextures = new Dictionary<string, RemoteTexture>();

    public class RemoteTexture
    {
        public bool isDone;
        public bool isError;
        // The downloaded image; null when there is none.
        public string CacheFilePath;

        internal CoroutineManager runner;
    }

    // Reads an image file in the background; the texture is made on the main thread when isDone is
    // read. The caller owns the texture.
    public class TextureLoader
    {
        Task<byte[]> reading;
        Texture2D loaded;
        bool done;
        bool error;

        internal TextureLoader(string path, bool export)
        {
            if (string.IsNullOrEmpty(path))
            {
                done = true;
                error = true;
                return;
            }
            reading = Task.Run(() =>
            {
                if (export)
                {
                    Export(path);
                }
                return File.ReadAllBytes(path);
            });
        }

        public bool isDone
        {
            get
            {
                Finish();
                return done;
            }
        }

        public bool isError
        {
            get
            {
                Finish();
                return error;
            }
        }

        public Texture2D texture
        {
            get
            {
                Finish();
                return loaded;
            }
        }

        void Finish()
        {
            if (done || reading == null || !reading.IsCompleted)
            {
                return;
            }
            done = true;

            if (reading.IsFaulted || reading.IsCanceled || reading.Result.Length == 0)
            {
                error = true;
            }
            else
            {
                loaded = new Texture2D(2, 2);
                if (!loaded.LoadImage(reading.Result))
                {
                    UnityEngine.Object.Destroy(loaded);
                    loaded = null;
                    error = true;
                }
            }
            reading = null;
        }

        public void Dispose()
        {
            reading = null;
            loaded = null;
            done = true;
        }
    }

    // Starts the download of the host's image of that name (once a session) and its tiling file.
    // On the host it is the local image.
    public static RemoteTexture GetRemoteTexture(string path)
    {
        if (NetworkServer.active)
        {
            GamesManager.TryFindImagePath(path, out string found);
            return new RemoteTexture { isDone = true, isError = found == null, CacheFilePath = found };
        }

        string key = CacheKey(path);
        string id = HostAddress() + "|" + key;
        if (remoteTextures.TryGetValue(id, out RemoteTexture remote) && !remote.isError && (remote.isDone || remote.runner != null))
        {
            return remote;
        }

        remote = new RemoteTexture();
        remoteTextures[id] = remote;
        if (string.IsNullOrEmpty(key))
        {
            remote.isError = true;
            remote.isDone = true;
            return remote;
        }
        remote.runner = CoroutineManager.Instance;
        remote.runner.StartCoroutine(Download(remote, key));
        return remote;
    }

    static IEnumerator Download(RemoteTexture remote, string key)
    {
        long result = 0;
        foreach (string extension in imageExtensions)
        {
            string file = CachePath(key + extension);
            yield return DownloadFile(key + extension, file, code => result = code);
            if (result == 200)
            {
                remote.CacheFilePath = Path.GetFullPath(file);
                break;
            }
        }

        if (remote.CacheFilePath != null)
        {
            // The tiling file is optional; one the host no longer has is removed.
            string config = CachePath(key + ".txt");
            yield return DownloadFile(key + ".txt", config, code => result = code);
            if (result == 404)
            {
                TryDelete(config);
            }
        }
        else
        {
            remote.isError = true;
        }
        remote.isDone = true;
    }

    // Reads the tiling (x, y) and offset (z, w) from the downloaded tiling file of the image, if
    // there is one.
    public static void LoadRemoteUV(string path, ref Vector4 uv)
    {
        string config = CachePath(CacheKey(path) + ".txt");
        if (!File.Exists(config))
        {
            return;
        }
        uv.x = Settings.ParseFloat(GamesManager.ReadKey(config, "tiling_x"), uv.x, float.NegativeInfinity, float.PositiveInfinity);
        uv.y = Settings.ParseFloat(GamesManager.ReadKey(config, "tiling_y"), uv.y, float.NegativeInfinity, float.PositiveInfinity);
        uv.z = Settings.ParseFloat(GamesManager.ReadKey(config, "offset_x"), uv.z, float.NegativeInfinity, float.PositiveInfinity);
        uv.w = Settings.ParseFloat(GamesManager.ReadKey(config, "offset_y"), uv.w, float.NegativeInfinity, float.PositiveInfinity);
    }

    // Loads an image file. On the host the image is also put in the cache for the guests.
    public static TextureLoader GetTextureLoader(string path)
    {
        return new TextureLoader(path, NetworkServer.active);
    }

    // Copies a local image and its tiling file into the cache under the name guests ask for.
    // Runs off the main thread.
    static void Export(string path)
    {
        try
        {
            string fullPath = Path.GetFullPath(path);
            if (fullPath.StartsWith(Path.GetFullPath(CacheFolder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || !File.Exists(fullPath))
            {
                return;
            }
            string key = CacheKey(path);
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (!imageExtensions.Contains(extension))
            {
                extension = ".png";
            }
            CopyIfChanged(fullPath, CachePath(key + extension));
            // A copy under another image extension would be found first by guests.
            foreach (string other in imageExtensions.Where(e => e != extension))
            {
                TryDelete(CachePath(key + other));
            }

            string config = Path.ChangeExtension(fullPath, ".txt");
            if (File.Exists(config))
            {
                CopyIfChanged(config, CachePath(key + ".txt"));
            }
            else
            {
                TryDelete(CachePath(key + ".txt"));
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not share " + path + ": " + e.Message);
        }
    }

    // The name of a file in the cache: its path relative to the game's folder, with '/' between
    // folders and without an image extension.
    static string CacheKey(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        string name = path.Replace('\\', '/');
        string extension = Path.GetExtension(name).ToLowerInvariant();
        if (imageExtensions.Contains(extension))
        {
            name = name.Substring(0, name.Length - extension.Length);
        }

        if (Path.IsPathRooted(name))
        {
            string relative = Path.GetRelativePath(Directory.GetCurrentDirectory(), name).Replace('\\', '/');
            if (!relative.StartsWith(".."))
            {
                name = relative;
            }
        }

        return string.Join("/", name.Split('/').Where(part => part.Length > 0 && part != "." && part != ".." && !part.EndsWith(":")));
    }

    internal static string CachePath(string relative)
    {
        return Path.Combine(CacheFolder, relative);
    }

    static string HostAddress()
    {
        return NetworkManager.Instance != null ? NetworkManager.Instance.networkAddress : "localhost";
    }

    // The address of a cache file on the host's web server, which listens on the transport's port.
    internal static string HostFileUrl(string relative)
    {
        string host = HostAddress();
        if (host.Contains(":") && !host.StartsWith("["))
        {
            host = "[" + host + "]";
        }
        string path = string.Join("/", (CacheFolder + "/" + relative).Split('/').Select(Uri.EscapeDataString));
        return "http://" + host + ":" + NetworkManager.Port + "/" + path;
    }

    // Downloads a cache file of the host to destination (through a temporary file, so a file that
    // is being served or read is replaced whole) and reports the HTTP status, 0 when the host could
    // not be reached.
    internal static IEnumerator DownloadFile(string relative, string destination, Action<long> done)
    {
        while (activeDownloads >= MaxDownloads)
        {
            yield return null;
        }
        activeDownloads++;

        long code = 0;
        string temp = TempPath(destination);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            using (UnityWebRequest request = new UnityWebRequest(HostFileUrl(relative), UnityWebRequest.kHttpVerbGET))
            {
                request.downloadHandler = new DownloadHandlerFile(temp) { removeFileOnAbort = true };
                request.timeout = DownloadTimeout;
                yield return request.SendWebRequest();

                code = request.responseCode;
                if (request.result != UnityWebRequest.Result.Success)
                {
                    code = request.result == UnityWebRequest.Result.ProtocolError ? code : 0;
                }
            }

            if (code == 200)
            {
                try
                {
                    File.Move(temp, destination, true);
                }
                catch (Exception)
                {
                    code = File.Exists(destination) ? 200 : 0;
                }
            }
        }
        finally
        {
            TryDelete(temp);
            activeDownloads--;
        }
        done(code);
    }

    // Copies when the destination is missing or differs in size or time.
    internal static void CopyIfChanged(string source, string destination)
    {
        FileInfo from = new FileInfo(source);
        FileInfo to = new FileInfo(destination);
        if (to.Exists && to.Length == from.Length && to.LastWriteTimeUtc == from.LastWriteTimeUtc)
        {
            return;
        }
        Directory.CreateDirectory(to.DirectoryName);
        string temp = TempPath(destination);
        try
        {
            File.Copy(source, temp, true);
            File.SetLastWriteTimeUtc(temp, from.LastWriteTimeUtc);
            File.Move(temp, destination, true);
        }
        finally
        {
            TryDelete(temp);
        }
    }

    static string TempPath(string destination)
    {
        return destination + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".part";
    }

    internal static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception)
        {
        }
    }

    // The "clear cache" setting empties the cache at start.
    [RuntimeInitializeOnLoadMethod]
    static void ClearCacheOnStart()
    {
        if (!Settings.ClearCache || !Directory.Exists(CacheFolder))
        {
            return;
        }
        try
        {
            Directory.Delete(CacheFolder, true);
            Directory.CreateDirectory(CacheFolder);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not clear the cache: " + e.Message);
        }
    }
}
