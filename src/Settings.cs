/*
 * Keeps user preferences as key = "value" lines in one text file and exposes them as static
 * members. StaticInit runs before the first scene loads, fixes the thread culture and calls Load,
 * which creates the file and fills the cached and public fields. Cached properties return their
 * field and write through on set. Uncached ones call ReadKey, which rereads the file, and every
 * write goes through WriteKey, which rewrites the whole file. Keys passed through VRSetting get a
 * separate VR copy.
 */
using EmuVR;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;

/// <summary>
/// Static store for user preferences, kept as lines of the form key = "value" in settings.ini.
/// Properties backed by a field are loaded once in Load and written on set. The others
/// read the file again on every get.
/// </summary>
public class Settings : MonoBehaviour {

	/// <summary>
	/// Cached; Load reads it with range 0 to 5 and default 0.
	/// </summary>
	static int _season = 0;
	public static bool UseSystemClock {
		get { return ParseBool(ReadKey("use_system_clock")); }
		set { WriteKey("use_system_clock", value.ToString().ToLower()); }
	}
	/// <summary>
	/// A negative, missing or unparsable value comes back as -1.
	/// </summary>
	public static float Time {
		get { return ParseFloat(ReadKey("time"), -1, 0); }
		set { WriteKey("time", value.ToString()); }
	}
	public static int Season { get { return _season; } set {_season = value; WriteKey("season", value.ToString()); } }
	/// <summary>
	/// Values outside 0 to 3 fall back to 3, not to the nearest bound.
	/// </summary>
	public static int StartSpawn { get { return ParseInt(ReadKey("start_spawn"), 3, 0, 3); } set {WriteKey("start_spawn", value.ToString()); } }
	public static bool StartSpawnObjects { get { return ParseBool(ReadKey("start_spawn_objects"), true); } set { WriteKey("start_spawn_objects", value.ToString().ToLower()); } }
	public static bool HideBaseboard {
		get { return ParseBool(ReadKey("hide_baseboard"), false); }
		set { WriteKey("hide_baseboard", value.ToString().ToLower()); }
	}

	static float _retroarchVolume = 1f;
	/// <summary>
	/// The key follows the VR state at the moment of the write, so a change made in VR lands under
	/// retroarch_volume_vr.
	/// </summary>
	public static float RetroarchVolume { get { return _retroarchVolume; } set {_retroarchVolume = value; WriteKey(VRSetting("retroarch_volume"), value.ToString()); } }
	static bool _disableRiftHeadphones = false;
	public static bool DisableRiftHeadphones { get { return _disableRiftHeadphones; } set { _disableRiftHeadphones = value; WriteKey("disable_rift_headphones", value.ToString().ToLower()); } }
	static float _menuDistance = 0;
	public static float MenuDistance { get { return _menuDistance; } set {_menuDistance = value; WriteKey("menu_distance_vr", value.ToString()); } }

	// RandomEvents values: -1 not chosen yet, 0 off, Low and above on.
	public static class RandomEventsOption { public const int Low = 1; }
	static int _randomEvents = -1;
	public static int RandomEvents { get { return _randomEvents; } set {_randomEvents = value; WriteKey("random_events", value.ToString()); } }

	/// <summary>
	/// With no stored value the default is on for desktop and off in VR.
	/// </summary>
	public static bool SMAA { get { return ParseBool(ReadKey(VRSetting("smaa")), !PlayerVRSetup.VREnabled);} set { WriteKey(VRSetting("smaa"), value.ToString().ToLower()); } }
	/// <summary>
	/// Out-of-range text falls back to 1; for example "2.5" gives 1, not 2.
	/// </summary>
	public static float SSAA { get { return ParseFloat(ReadKey(VRSetting("ssaa")), 1, 0.7f, 2); } set { WriteKey(VRSetting("ssaa"), value.ToString()); } }
	static Resolution _fullScreenResolution;
	public static Resolution FullScreenResolution { get { return _fullScreenResolution; } set { _fullScreenResolution = value; WriteKey("fs_res", GraphicSettingsManager.ResolutionToString(value, true)); } }
	static Resolution _windowedScreenResolution;
	public static Resolution WindowedScreenResolution { get { return _windowedScreenResolution; } set { _windowedScreenResolution = value; WriteKey("win_res", GraphicSettingsManager.ResolutionToString(value, false)); } }
	public static int AO { get { return ParseInt(ReadKey(VRSetting("ao")), 2, 0, 4); } set { WriteKey(VRSetting("ao"), value.ToString()); } }
	public static int SSR { get { return ParseInt(ReadKey(VRSetting("ssr")), 0, 0, 7); } set { WriteKey(VRSetting("ssr"), value.ToString()); } }
	static int _screenLightColorUpdate = 1;
	public static int ScreenLightColorUpdate { get { return _screenLightColorUpdate; } set {_screenLightColorUpdate= value; WriteKey(VRSetting("screen_light_color_update"), value.ToString()); } }
	static int _screenLightBounceQuality = 2;
	/// <summary>
	/// The cached field is set before RefreshLightsQuality runs.
	/// </summary>
	public static int ScreenLightBounceQuality { get { return _screenLightBounceQuality; } set {_screenLightBounceQuality = value; WriteKey(VRSetting("screen_light_bounce_quality"), value.ToString()); ScreenController.RefreshLightsQuality(); } }
	static int _screenLightShadowQuality = 3;
	public static int ScreenLightShadowQuality { get { return _screenLightShadowQuality; } set {_screenLightShadowQuality = value; WriteKey(VRSetting("screen_light_shadow_quality"), value.ToString()); ScreenController.RefreshLightsQuality(); } }

	public static int LabelTextureQuality { get { return ParseInt(ReadKey("label_texture_quality"), 1, 0, 2); } set { WriteKey("label_texture_quality", value.ToString()); } }
	public static int LabelTextFallbackQuality { get { return ParseInt(ReadKey("label_text_fallback_quality"), 1, 0, 1); } set { WriteKey("label_text_fallback_quality", value.ToString()); } }

	/// <summary>
	/// Never written to the file, so it starts false on each launch; the setter only rebuilds the
	/// highlight command buffer.
	/// </summary>
	static bool _hideHUD;
	public static bool HideHUD {
		get => _hideHUD;
		set {
			_hideHUD = value;
			SelectableManager.UpdateHighlightCommandBuffer();
		}
	}
	static bool _teleportMode = true;
	/// <summary>
	/// Reports false whenever VR is off, whatever is stored; TeleportModeUI exposes the stored
	/// choice.
	/// </summary>
	public static bool TeleportMode { get { return _teleportMode && PlayerVRSetup.VREnabled; } set { _teleportMode = value; WriteKey("teleport_mode", value.ToString().ToLower()); } }
	public static bool TeleportModeUI {
		get { return _teleportMode; }
	}

	static bool _instantaneousAcceleration;
	public static bool InstantaneousAcceleration { get { return _instantaneousAcceleration; } set { _instantaneousAcceleration = value; WriteKey("instantaneous_acceleration", value.ToString().ToLower()); } }
	static bool _smoothRotation = false;
	public static bool SmoothRotation { get { return _smoothRotation; } set { _smoothRotation = value; WriteKey("smooth_rotation", value.ToString().ToLower()); } }
	static int _snapRotationValue = 45;
	public static int SnapRotationValue { get { return _snapRotationValue; } set { _snapRotationValue = value; WriteKey("snap_rotation_value", value.ToString()); } }
	static float _smoothRotationSpeed = 3;
	public static float SmoothRotationSpeed { get { return _smoothRotationSpeed; } set { _smoothRotationSpeed = value; WriteKey("smooth_rotation_speed", value.ToString()); } }
	static bool _altHandPhysics;
	/// <summary>
	/// True only while a Mirror server is active and the stored option is on.
	/// </summary>
	public static bool AltHandPhysics { get { return _altHandPhysics && NetworkServer.active; } set { _altHandPhysics = value; WriteKey("alt_hand_physics", value.ToString().ToLower()); } }
	static float _playerScale = 1;
	public static float PlayerScale { get { return _playerScale; } set {_playerScale = value; WriteKey("player_scale", value.ToString()); } }

	static EmuVR.InputManager.ViveTouchMode _viveTouchMode = EmuVR.InputManager.ViveTouchMode.PressAndTouch;
	/// <summary>
	/// Stored as the enum's integer value; Load accepts 0 to 2.
	/// </summary>
	public static EmuVR.InputManager.ViveTouchMode ViveTouchMode { get { return _viveTouchMode; } set { _viveTouchMode = value; WriteKey("vive_touch_mode", ((int) value).ToString()); } }
	public static bool StartMouseLocked { get { return ParseBool(ReadKey("start_mouse_locked")); } set { WriteKey("start_mouse_locked", value.ToString().ToLower()); } }

	static float _gunAlignment = 0;
	public static float GunAlignment { get { return _gunAlignment; } set { _gunAlignment = value; WriteKey("gun_alignment", value.ToString()); } }
	static int _gunGripTrigger = 0;
	public static int GunGripTrigger { get { return _gunGripTrigger; } set { _gunGripTrigger = value; WriteKey("gun_grip_trigger", value.ToString()); } }
	static int _gunGripAction = 0;
	public static int GunGripAction { get { return _gunGripAction; } set { _gunGripAction = value; WriteKey("gun_grip_action", value.ToString()); } }
	static int _gunPointUp = 0;
	public static int GunPointUp { get { return _gunPointUp; } set { _gunPointUp = value; WriteKey("gun_point_up", value.ToString()); } }
	static int _gunPointDown = 0;
	public static int GunPointDown { get { return _gunPointDown; } set { _gunPointDown = value; WriteKey("gun_point_down", value.ToString()); } }
	static bool _gunVibration = true;
	public static bool GunVibration { get { return _gunVibration; } set { _gunVibration = value; WriteKey("gun_vibration", value.ToString().ToLower()); } }
	static bool _gunOneHanded = true;
	public static bool GunOneHanded { get { return _gunOneHanded; } set { _gunOneHanded = value; WriteKey("gun_one_handed", value.ToString().ToLower()); } }
	static int _gunRecoil = 3;
	public static int GunRecoil { get { return _gunRecoil; } set { _gunRecoil = value; WriteKey("gun_recoil", value.ToString()); } }

	static int _maxSaveSlots = 0;
	/// <summary>
	/// 0 marks it unread, so the file is read on first get. Any value outside 14 to 200 gives 34,
	/// so the result is never below 1 and is read only once.
	/// </summary>
	public static int MaxSaveSlots { get { if (_maxSaveSlots < 1) _maxSaveSlots = ParseInt(ReadKey("max_save_slots"), 34, 14, 200); return _maxSaveSlots; } }
	static int _autoLoadLevel = 0;
	public static int AutoLoadLevel { get { return _autoLoadLevel; } set { _autoLoadLevel = value; WriteKey("auto_load_level", value.ToString()); } }
	static bool _seenRoomSaveWarning = false;
	public static bool SeenRoomSaveWarning { get { return _seenRoomSaveWarning; } set { _seenRoomSaveWarning = value; WriteKey("room_save_warning_seen", value.ToString().ToLower()); } }

	public static string LastAddress { get { return ReadKey("last_address"); } set { WriteKey("last_address", value); } }
	public static string PlayerName { get { return ReadKey("name"); } set { WriteKey("name", value); } }
	/// <summary>
	/// A negative hue writes an empty value, which makes WriteKey delete the line, and the getter
	/// then returns -1.
	/// </summary>
	public static float PlayerHue { get { return ParseFloat(ReadKey("color"), -1, 0, 1); } set { WriteKey("color", value >= 0 ? value.ToString() : ""); } }
	static int _showPlayerNames;
	public static int ShowPlayerNames { get { return _showPlayerNames; } set { _showPlayerNames = value; WriteKey("show_player_names", value.ToString()); } }
	static bool _syncInventoryLabels;
	public static bool SyncInventoryLabels { get { return _syncInventoryLabels; } set { _syncInventoryLabels = value; WriteKey("sync_inventory_labels", value.ToString().ToLower()); } }
	/// <summary>
	/// Read-only; values outside 2 to 99 give 99.
	/// </summary>
	public static int MaxPlayers { get { return ParseInt(ReadKey("max_players"), 99, 2, 99); } }
	/// <summary>
	/// The built-in default applies only when the key is absent; a key with an empty quoted value
	/// returns an empty string.
	/// </summary>
	public static string CRCWhitelistURL { get { return ReadKey("crc_whitelist_url") ?? "http://www.crc-lists.example/data/corecrc.txt"; } }

	/// <summary>
	/// Resolved against the process working directory on first use and reused after.
	/// </summary>
	static string _settingsPath;
	static string SettingsPath => string.IsNullOrEmpty(_settingsPath) ?
		(_settingsPath = Path.GetFullPath("Saved Data/settings.ini")) :
		_settingsPath;

	static bool inited = false;

	/// <summary>
	/// Runs before the first scene loads. The invariant culture makes ToString in the setters write
	/// '.' as the decimal point. It is set on every call, while the inited flag keeps Load to one
	/// run.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void StaticInit() {
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

		if(inited) return;
		inited = true;

		// Creates the file if needed and loads the cached fields.
		Load();
	}

	static void Load() {
		// create file if necessary
		Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
		try {
			// Opening in append mode and writing nothing creates a missing file without truncating
			// an existing one; any failure is taken as lack of permission.
			using(StreamWriter sw = new StreamWriter(SettingsPath, true)) {
				sw.Write("");
			}
		} catch(Exception) { // No permission
			NoFilePermission = true;
		}

		// Each cached field is read once here; out-of-range values take the given default, not the
		// nearest bound.
		_season = ParseInt(ReadKey("season"), 0, 0, 5);
		// Uses the VR state at load time, so only the matching desktop or VR key is read.
		_retroarchVolume = ParseFloat(ReadKey(VRSetting("retroarch_volume")), 1, 0, 2);
		_disableRiftHeadphones = ParseBool(ReadKey("disable_rift_headphones"), false);
		_menuDistance = ParseFloat(ReadKey("menu_distance_vr"), 0, 0, 1);
		_randomEvents = ParseInt(ReadKey("random_events"), -1);
		_fullScreenResolution = GraphicSettingsManager.ParseResolution(ReadKey("fs_res"), true);
		_windowedScreenResolution = GraphicSettingsManager.ParseResolution(ReadKey("win_res"), false);
		_screenLightColorUpdate = ParseInt(ReadKey(VRSetting("screen_light_color_update")), 1, 0, 2);
		_screenLightBounceQuality = ParseInt(ReadKey(VRSetting("screen_light_bounce_quality")), 2, 0, 2);
		_screenLightShadowQuality = ParseInt(ReadKey(VRSetting("screen_light_shadow_quality")), 3, 0, 4);
		_teleportMode = ParseBool(ReadKey("teleport_mode"), true);
		_instantaneousAcceleration = ParseBool(ReadKey("instantaneous_acceleration"), false);
		_smoothRotation = ParseBool(ReadKey("smooth_rotation"), false);
		_snapRotationValue = ParseInt(ReadKey("snap_rotation_value"), 45, 0, 355);
		_smoothRotationSpeed = ParseFloat(ReadKey("smooth_rotation_speed"), 3, 1, 5);
		_altHandPhysics = ParseBool(ReadKey("alt_hand_physics"), false);
		_playerScale = ParseFloat(ReadKey("player_scale"), 1, 0.2f, 1.5f);
		_viveTouchMode = (EmuVR.InputManager.ViveTouchMode) ParseInt(ReadKey("vive_touch_mode"), 0, 0, 2);
		_gunAlignment = ParseFloat(ReadKey("gun_alignment"), 0);
		_gunGripTrigger = ParseInt(ReadKey("gun_grip_trigger"), 0);
		_gunGripAction = ParseInt(ReadKey("gun_grip_action"), 0);
		_gunPointUp = ParseInt(ReadKey("gun_point_up"), 0);
		_gunPointDown = ParseInt(ReadKey("gun_point_down"), 0);
		_gunVibration = ParseBool(ReadKey("gun_vibration"), true);
		_gunOneHanded = ParseBool(ReadKey("gun_one_handed"), true);
		_gunRecoil = ParseInt(ReadKey("gun_recoil"), 3, 0, 10);

		// Reading MaxSaveSlots here performs its lazy read, so the upper bound comes from
		// max_save_slots.
		_autoLoadLevel = ParseInt(ReadKey("auto_load_level"), 0, 0, MaxSaveSlots);
		_seenRoomSaveWarning = ParseBool(ReadKey("room_save_warning_seen"), false);

		_showPlayerNames = ParseInt(ReadKey("show_player_names"), 1, 0, 2);
		_syncInventoryLabels = ParseBool(ReadKey("sync_inventory_labels"));

		// The field's current value, 0 unless already changed, is the default.
		VSync = ParseInt(ReadKey("vsync"), VSync);
		// ReflectionProbeManager uses this: 0 renders on request, and 1 to 3 refresh every frame
		// with different time slicing.
		RealTimeReflections = ParseInt(ReadKey(VRSetting("real_time_reflections")), 0, 0, 3);
		RATTL = ParseInt(ReadKey("ra_ttl"), 6, 0, 30);
		RATolerance = ParseInt(ReadKey("ra_tolerance"), 3, 2, 60);
		RAPriority = ParseBool(ReadKey("ra_priority"), true);
		DisableSteamVRTouch = ParseBool(ReadKey("disable_steamvr_touch"));
		ClearCache = ParseBool(ReadKey("clear_cache"));
		RandomGameChance = ParseFloat(ReadKey("random_game_chance"), 0.05f, 0, 1);
		Nose = ReadKey("nose");
		NoseOffset = ReadKey("nose_offset");

		// A missing or bad value parses as -1 and Math.Max turns it into None; "3" gives Stats and
		// Retroarch together.
		_debug = (DebugMode) Math.Max(0, ParseInt(ReadKey("debug"), -1));
	}

	/// <summary>
	/// Uses the thread culture set in StaticInit. Out-of-range input gives def rather than a bound:
	/// ParseInt("7", 2, 0, 4) returns 2.
	/// </summary>
	static int ParseInt(string value, int def = -1, int min = int.MinValue, int max = int.MaxValue) {
		int numParse;
		if(int.TryParse(value, out numParse)) {
			if(numParse >= min && numParse <= max) return numParse;
		}
		return def;
	}
	/// <summary>
	/// Parses with the invariant culture whatever the thread culture; NaN fails both range checks
	/// and gives def.
	/// </summary>
	public static float ParseFloat(string value, float def = -1, float min = float.NegativeInfinity, float max = float.PositiveInfinity) {
		float numParse;
		if(float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out numParse)) {
			if(numParse >= min && numParse <= max) return numParse;
		}
		return def;
	}
	/// <summary>
	/// Only "true" or "false" in any letter case count; anything else, including null, gives def.
	/// </summary>
	static bool ParseBool(string value, bool def = false) {
		if(!string.IsNullOrEmpty(value)) {
			if(value.ToLower() == "true") return true;
			else if(value.ToLower() == "false") return false;
		}
		return def;
	}

	/// <summary>
	/// Rereads the whole file on each call. The pattern needs a line that starts with the key, then
	/// optional spaces around '=' and a quoted value. The greedy group runs to the last quote on
	/// that line, and only the first matching line is returned.
	/// </summary>
	public static string ReadKey(string key) {
		if(!File.Exists(SettingsPath)) return null;
		try {
			string fileText = File.ReadAllText(SettingsPath, Encoding.UTF8);
			Match m = Regex.Match(fileText, "^" + key + @" *= *""(.*)""\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			// A failed match reports only group 0, so a missing key, like an absent file or a read
			// that throws, gives null. The Parse helpers treat that as their default.
			if(m.Groups.Count > 1) return m.Groups[1].ToString();
		} catch(Exception) {}
		return null;
	}
	/// <summary>
	/// Exceptions are caught and dropped, so setters never throw from here.
	/// </summary>
	public static void WriteKey(string key, string value) {
		try {
			// An empty value turns the whole line into nothing, which removes the key from the
			// file.
			if(!string.IsNullOrEmpty(value)) {
				value = key + " = \"" + value + "\"";
			} else {
				value = string.Empty;
			}
			if(!File.Exists(SettingsPath)) {
				File.WriteAllText(SettingsPath, "");
			}
			string fileText = File.ReadAllText(SettingsPath, Encoding.UTF8);
			string pattern = "^" + key + @" *= *""(.*)""\r?$";
			// Every line that matches the key is replaced, not just the first; '$' is doubled
			// because Regex.Replace reads it as a substitution.
			if(Regex.Match(fileText, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups.Count > 1) {
				fileText = Regex.Replace(fileText, pattern, value.Replace("$", "$$"), RegexOptions.IgnoreCase | RegexOptions.Multiline);
			} else {
				// A new key goes at the end; the leading break is trimmed below if the file was
				// empty.
				fileText += "\r\n" + value;
			}
			// Maps every CR and LF to one marker, collapses pairs twice, trims, then writes CRLF.
			// Example: a\r\n\r\nb becomes a§§§§b, then a§§b, then a§b, so the blank line left by a
			// deleted key disappears. Runs of up to four breaks collapse to one.
			fileText = fileText.Replace("\r","§").Replace("\n","§").Replace("§§","§").Replace("§§","§").Trim('§').Replace("§", "\r\n");
			File.WriteAllText(SettingsPath, fileText);
		} catch(Exception) {}
	}

	/// <summary>
	/// Flags, so the stored number can combine modes; 3 means Stats and Retroarch.
	/// </summary>
	[Flags]
	public enum DebugMode {
		None = 0,
		Stats = 1,
		Retroarch = 2
	}
	private static DebugMode _debug = DebugMode.None;
	/// <summary>
	/// Set by Load when the file cannot be created; nothing shown clears it.
	/// </summary>
	public static bool NoFilePermission = false;
	/// <summary>
	/// These public fields are filled from the file in Load, but assigning them writes nothing
	/// back.
	/// </summary>
	public static int VSync = 0;
	public static int RealTimeReflections = 0;
	public static int RATTL = 6;
	public static int RATolerance = 3;
	public static bool RAPriority = true;
	public static bool DisableSteamVRTouch = false;
	public static bool ClearCache = false;
	public static float RandomGameChance = 0.05f;
	public static string Nose = null;
	public static string NoseOffset = null;
	/// <summary>
	/// True when any bit of debugMode is in the loaded mode; None always gives false.
	/// </summary>
	public static bool HasDebugMode(DebugMode debugMode) {
		return (_debug & debugMode) != 0;
	}

	/// <summary>
	/// With VR on the key gains a _vr suffix, so smaa becomes smaa_vr and each mode keeps its own
	/// value.
	/// </summary>
	private static string VRSetting(string key) {
		return !PlayerVRSetup.VREnabled ? key : key + "_vr";
	}
}
