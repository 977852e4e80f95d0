using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// The game library. Games/ holds one folder per medium type and one file per game:
//   Games/<folder>/media.txt        settings for every game of the folder (key = "value")
//   Games/<folder>/<game>.<ext>     a game; its name is the file name without the extension
//   Games/<folder>/<game>.txt       optional settings of that game, over media.txt
//   Games/<folder>/Labels/<game>.png|.jpg   optional label image
// Keys: media (medium type, default the folder name), core, core_path (default cores\<core>.dll,
// relative to Retroarch/), extensions (e.g. "cue|chd": only these files are games), name, crc
// (default the CRC32 of the file), url, aspect, mouse, keyboard, lightgun, scanlines,
// append_config, append_options ('|'-separated file lists).
public class GamesManager : MonoBehaviour
{
    public static GamesManager Instance;

    public static bool IsReady => Instance != null && Instance.ready;

    // Host side: whether clients may fetch the labels of the games in their inventory.
    public bool syncInventoryLabels = true;

    // Cores that never run while hosting or joining.
    public List<string> netplayBlacklist = new List<string>();
    public static ICollection<string> netplaySystemBlacklist => Instance != null ? Instance.netplayBlacklist : (ICollection<string>)Array.Empty<string>();

    public static IEnumerable<Game> Games => Instance != null ? Instance.games : (IEnumerable<Game>)Array.Empty<Game>();

    const string GamesFolder = "Games";
    const string MediaConfig = "media.txt";
    const string LabelsFolder = "Labels";
    static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

    readonly List<Game> games = new List<Game>();
    readonly Dictionary<string, Game> gamesByPath = new Dictionary<string, Game>(StringComparer.OrdinalIgnoreCase);
    bool ready;

    // CRCs by full file path, kept across scene loads so that a rescan reads only changed files.
    static readonly Dictionary<string, (long size, DateTime time, string crc)> crcCache = new Dictionary<string, (long, DateTime, string)>();

    void Awake()
    {
        Instance = this;
        Scan();
        ready = true;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Scan()
    {
        games.Clear();
        gamesByPath.Clear();

        if (!Directory.Exists(GamesFolder))
        {
            return;
        }

        foreach (string folderPath in Directory.GetDirectories(GamesFolder).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
        {
            string folder = Path.GetFileName(folderPath);
            if (folder.StartsWith("."))
            {
                continue;
            }

            Dictionary<string, string> mediaKeys = ReadKeys(Path.Combine(folderPath, MediaConfig));
            HashSet<string> extensions = null;
            if (mediaKeys.TryGetValue("extensions", out string extensionList) && !string.IsNullOrWhiteSpace(extensionList))
            {
                extensions = new HashSet<string>(extensionList.Split(new[] { '|', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => "." + e.TrimStart('.').ToLowerInvariant()));
            }

            foreach (string file in Directory.GetFiles(folderPath).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                string fileName = Path.GetFileName(file);
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (fileName.StartsWith(".") || extension == ".txt" || (extensions != null && !extensions.Contains(extension)))
                {
                    continue;
                }

                Game game = ReadGame(file, folder, mediaKeys);
                games.Add(game);
                gamesByPath[game.path] = game;
            }
        }

        // The usage stats report how many games and medium types the library holds.
        Analytics.gamesCount = games.Count;
        Analytics.mediaCount = games.Select(g => g.media).Distinct(StringComparer.OrdinalIgnoreCase).Count();
    }

    static Game ReadGame(string file, string folder, Dictionary<string, string> mediaKeys)
    {
        string baseName = Path.GetFileNameWithoutExtension(file);
        Dictionary<string, string> gameKeys = ReadKeys(Path.ChangeExtension(file, ".txt"));
        Func<string, string> key = k =>
        {
            if (gameKeys.TryGetValue(k, out string value) && value.Length > 0) return value;
            if (mediaKeys.TryGetValue(k, out value) && value.Length > 0) return value;
            return null;
        };

        Game game = new Game
        {
            // The path names the game in saved rooms and across players, and Retroarch turns
            // "Games\" into "..\Games\" from its own folder.
            path = GamesFolder + "\\" + folder + "\\" + Path.GetFileName(file),
            name = key("name") ?? baseName,
            folder = folder,
            media = key("media") ?? folder,
            core = key("core") ?? string.Empty,
            url = key("url"),
            aspect = Settings.ParseFloat(key("aspect"), -1),
            appendConfig = FileList(key("append_config")),
            appendOptions = FileList(key("append_options")),
            mouse = ParseBool(key("mouse"), false),
            keyboard = ParseBool(key("keyboard"), false),
            lightgun = ParseBool(key("lightgun"), false),
            scanlines = ParseBool(key("scanlines"), true),
        };

        game.corePath = key("core_path") ?? (game.core.Length > 0 ? "cores\\" + game.core + ".dll" : string.Empty);
        game.crc = key("crc") ?? GetFileCrc(file);

        if (TryFindImagePath(Path.Combine(Path.GetDirectoryName(file), LabelsFolder, baseName), out string label))
        {
            game.labelPath = label;
        }

        return game;
    }

    // Retroarch appends the list to its own file with no separator, so it starts with '|'.
    static string FileList(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        return value.StartsWith("|") ? value : "|" + value;
    }

    static bool ParseBool(string value, bool def)
    {
        if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) return true;
        if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) return false;
        return def;
    }

    public static Game FindGame(string path)
    {
        if (Instance == null || string.IsNullOrEmpty(path))
        {
            return null;
        }

        Instance.gamesByPath.TryGetValue(path.Replace('/', '\\'), out Game game);
        return game;
    }

    public static List<Game> FindGamesOfMedium(string media)
    {
        return Games.Where(g => string.Equals(g.media, media, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    // A new medium of the game's type, not yet spawned, or null for an unknown game.
    public static GameMedium GetMedium(string path)
    {
        Game game = FindGame(path);
        if (game == null)
        {
            return null;
        }

        MediumData data = MediumDatabase.FindMedium(game.media);
        if (data == null || data.Prefab == null)
        {
            return null;
        }

        GameObject clone = Instantiate(data.Prefab);
        GameMedium medium = clone.GetComponent<GameMedium>();
        if (medium == null)
        {
            Destroy(clone);
            return null;
        }

        medium.game = game;
        medium.path = game.path;
        return medium;
    }

    // Only this player's own library is known: nothing in the game reports another player's list,
    // so every game counts as matching.
    public static int GetCrcDesyncState(string crc)
    {
        return 0;
    }

    // Refreshes the desync markers of the media in the room.
    public static void ReloadCrcMatch()
    {
        foreach (GameMedium medium in FindObjectsOfType<GameMedium>())
        {
            if (medium.game != null && !string.IsNullOrEmpty(medium.game.path))
            {
                medium.RefreshDesyncState();
            }
        }
    }

    // Finds an image by its path with or without the extension (.png, .jpg, .jpeg); found is
    // null when there is none.
    public static bool TryFindImagePath(string path, out string found)
    {
        found = null;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        foreach (string candidate in new[] { path, path.Replace('\\', '/') }.Distinct())
        {
            string extension = Path.GetExtension(candidate).ToLowerInvariant();
            if (imageExtensions.Contains(extension) && File.Exists(candidate))
            {
                found = candidate;
                return true;
            }

            foreach (string ext in imageExtensions)
            {
                foreach (string name in new[] { candidate + ext, candidate + ext.ToUpperInvariant() })
                {
                    if (File.Exists(name))
                    {
                        found = name;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    // Reads `key = "value"` from a settings file, as Settings.ReadKey does; null when missing.
    public static string ReadKey(string file, string key)
    {
        return ReadKeys(file).TryGetValue(key, out string value) ? value : null;
    }

    static Dictionary<string, string> ReadKeys(string file)
    {
        var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(file))
        {
            return keys;
        }

        if (!File.Exists(file))
        {
            file = file.Replace('\\', '/');
            if (!File.Exists(file))
            {
                return keys;
            }
        }

        try
        {
            string text = File.ReadAllText(file, Encoding.UTF8);
            foreach (Match m in Regex.Matches(text, @"^([^=\r\n]*?) *= *""(.*)""\r?$", RegexOptions.Multiline))
            {
                // The first line of a key wins.
                if (!keys.ContainsKey(m.Groups[1].Value))
                {
                    keys.Add(m.Groups[1].Value, m.Groups[2].Value);
                }
            }
        }
        catch (Exception)
        {
        }

        return keys;
    }

    static string GetFileCrc(string file)
    {
        try
        {
            FileInfo info = new FileInfo(file);
            string fullPath = info.FullName;
            if (crcCache.TryGetValue(fullPath, out var cached) && cached.size == info.Length && cached.time == info.LastWriteTimeUtc)
            {
                return cached.crc;
            }

            string crc = ComputeCrc(fullPath);
            crcCache[fullPath] = (info.Length, info.LastWriteTimeUtc, crc);
            return crc;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    // CRC-32 (the zip polynomial), as 8 lower-case hex digits.
    public static string ComputeCrc(string file)
    {
        var crc = new Crc32();
        using (FileStream stream = File.OpenRead(file))
        {
            crc.Append(stream);
        }
        return crc.GetCurrentHashAsUInt32().ToString("x8");
    }
}
