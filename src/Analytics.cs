/*
 * Collects session statistics in static fields and reports them through Unity Analytics custom
 * events. Send reads every public field at once and sends three events, Stats, Settings and
 * Netplay, then logs a shutdown line, so it should run after those fields are final. SendSystem
 * reports each distinct system as it is used. It keeps two lists for the life of the process, so
 * each cleaned system name is sent at most once per event kind. Both methods do nothing in the
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Analytics;

public class Analytics
{
    /// <summary>
    /// Send reports these as "games" and "system"; they stay 0 unless other code sets them.
    /// </summary>
    public static int gamesCount = 0;
    public static int mediaCount = 0;
    public static bool xinput = false;
    /// <summary>
    /// Sent as the controllers value in non-Oculus VR modes; Oculus mode always reports Touch
    /// controllers instead.
    /// </summary>
    public static string handControllers = "None";
    public static bool lightGun = false;

    /// <summary>
    /// Netplay counts as used only when either maximum exceeds 1, so 0 or 1 means solo play.
    /// </summary>
    public static int maxHostNetplayPlayers = 0;
    public static int maxClientNetplayPlayers = 0;

    /// <summary>
    /// When several flags are set, the last assignment in Send wins: blackout overrides disco ball,
    /// which overrides zapper cheater.
    /// </summary>
    public static bool zapperCheater = false;
    public static bool discoBall = false;
    public static bool blackout = false;

    /// <summary>
    /// Names already reported this process, one list per event kind, so a repeated system is not
    /// resent.
    /// </summary>
    private static List<string> systems = new List<string>();
    private static List<string> netplaySystems = new List<string>();

    public static void Send()
    {
        if (Application.isEditor)
        {
            return;
        }

        string spooky;
        // 0 maps to Nothing, 1 to Normal, and any other value, negatives included, to Spooky.
        if (Settings.RandomEvents == 0)
        {
            spooky = "Nothing";
        }
        else if (Settings.RandomEvents == 1)
        {
            spooky = "Normal";
        }
        else
        {
            spooky = "Spooky";
        }

        string mode = "Desktop";
        string device = "Desktop";
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            mode = "Oculus";
            device = "Oculus Rift";
            // Rounding to whole hertz lets a reported 89.9 match the 90 check.
            IEnumerable<int> displayFreqs = OVRPlugin.systemDisplayFrequenciesAvailable.Select(item => Mathf.RoundToInt(item));

            // The model is chosen from refresh rates checked in the order 80, 90, 72; if none is
            // present the label stays "Oculus Rift".
            if (displayFreqs.Contains(80))
            {
                device = "Oculus Rift S";
            }
            else if (displayFreqs.Contains(90))
            {
                if (PlayerVRSetup.virtualDesktopInjected)
                {
                    device = "Oculus Quest 2";
                }
                else
                {
                    // Without Virtual Desktop, a 90 Hz headset counts as Quest 2 only if all four
                    // tracker slots are present, valid and have a nonzero field of view, and their
                    // absolute x values sum to exactly 4 and their absolute z values sum to
                    // exactly 4; a missing tracker gives Rift CV1.
                    bool trackerMissing = false;
                    float sumX = 0, sumZ = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (!OVRManager.tracker.GetPresent(i) || !OVRManager.tracker.GetPoseValid(i) || OVRManager.tracker.GetFrustum(i).fov.x == 0)
                        {
                            trackerMissing = true;
                            break;
                        }
                        sumX += Mathf.Abs(OVRManager.tracker.GetPose(i).position.x);
                        sumZ += Mathf.Abs(OVRManager.tracker.GetPose(i).position.z);
                    }
                    if(!trackerMissing && sumX == 4 && sumZ == 4)
                    {
                        device = "Oculus Quest 2";
                    }
                    else
                    {
                        device = "Oculus Rift CV1";
                    }
                }
            }
            else if (displayFreqs.Contains(72))
            {
                device = "Oculus Quest";
            }
            
            // The suffix goes on whichever model was chosen, e.g. "Oculus Quest 2 (Virtual
            // Desktop)".
            if (PlayerVRSetup.virtualDesktopInjected)
            {
                device += " (Virtual Desktop)";
            }
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            mode = "SteamVR";
            device = SteamVR.instance.hmd_ModelNumber;
        }

        Dictionary<string, object> statsData = new Dictionary<string, object>();
        // Keeps only the text before the first 'a'; a version string with no 'a' is sent whole.
        statsData.Add("version", GameManager.EMUVR_VERSION.Split('a')[0]);
        statsData.Add("gpu_name", SystemInfo.graphicsDeviceName);
        statsData.Add("gpu_vendor", SystemInfo.graphicsDeviceVendor);
        statsData.Add("mode", mode);
        // Device and controller keys are left out entirely in desktop mode.
        if (PlayerVRSetup.VREnabled)
        {
            statsData.Add("device", device);
            statsData.Add("controllers", PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus ? "Oculus Touch" : handControllers);
        }
        statsData.Add("xinput", xinput);
        statsData.Add("games", gamesCount);
        statsData.Add("system", mediaCount);

        if (zapperCheater) statsData["random_events"] = "zapper_cheater";
        if (discoBall) statsData["random_events"] = "disco_ball";
        if (blackout) statsData["random_events"] = "blackout";

        Dictionary<string, object> settingsData = new Dictionary<string, object>();
        settingsData.Add("spooky", spooky);
        settingsData.Add("movement", Settings.TeleportMode ? "Teleport" : "Smooth");
        settingsData.Add("rotation", Settings.SmoothRotation ? "Smooth" : "Snap");
        settingsData.Add("hand_phys", Settings.AltHandPhysics);
        settingsData.Add("light_gun", lightGun);

        Dictionary<string, object> netplayData = new Dictionary<string, object>();
        // True if a hosted or joined session ever had more than one player; the player counts are
        // added only in that case.
        netplayData.Add("netplay", maxHostNetplayPlayers > 1 || maxClientNetplayPlayers > 1);
        if (maxHostNetplayPlayers > 1) netplayData.Add("net_players", maxHostNetplayPlayers);
        if (maxClientNetplayPlayers > 1) netplayData.Add("net_players_client", maxClientNetplayPlayers);

        AnalyticsEvent.Custom("Stats", statsData);
        AnalyticsEvent.Custom("Settings", settingsData);
        AnalyticsEvent.Custom("Netplay", netplayData);
        Debug.Log("\n--------------------\n" + "Mode: " + mode + (mode == "Desktop" ? "" : ("\nDevice: " + device)) + "\nShutdown Complete.");
    }
    public static void SendSystem(string system)
    {
        if(Application.isEditor || string.IsNullOrEmpty(system))
        {
            return;
        }
        // The pattern is greedy, so it removes from the first " (" to the last ")": "Name (A) (B)"
        // becomes "Name", and variants that differ only in a bracketed suffix count as one system.
        system = Regex.Replace(system, " \\(.*\\)", "");
        if(!systems.Contains(system))
        {
            systems.Add(system);
            AnalyticsEvent.Custom("Stats", new Dictionary<string, object> {
                { "systems", system }
            });
        }
        // This is checked separately from the first list, so a system first used alone and later
        // in a session with more than one player still sends one Netplay event, keyed by whether
        // this instance is client-only.
        if(NetworkPlayer.Players.Count > 1 && !netplaySystems.Contains(system))
        {
            netplaySystems.Add(system);
            AnalyticsEvent.Custom("Netplay", new Dictionary<string, object> {
                { (NetworkPlayer.IsClientOnly ? "net_systems_client" : "net_systems"), system }
            });
        }
    }
}
