using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The inventory: what the player can take out into the room. Props and screens come from
// InventoryDatabase, consoles from SystemDatabase when the library has games for them, and the
// games from GamesManager.
public class InventoryMenu : MonoBehaviour
{
    public static InventoryMenu Instance;

    [NonSerialized] public List<GameObject> objects = new List<GameObject>();
    [NonSerialized] public List<SystemData> systems = new List<SystemData>();
    [NonSerialized] public List<Game> games = new List<Game>();

    void Awake()
    {
        Instance = this;
    }

    IEnumerator Start()
    {
        while (!GamesManager.IsReady)
        {
            yield return null;
        }
        Reload();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static void ReloadInventory()
    {
        if (Instance != null)
        {
            Instance.Reload();
        }
    }

    void Reload()
    {
        objects = InventoryDatabase.Instance.Objects.Concat(InventoryDatabase.Instance.Screens).ToList();
        systems = SystemDatabase.SystemDataList
            .Where(s => !string.IsNullOrEmpty(s.id) && s.id.Split('|').Any(media => GamesManager.FindGamesOfMedium(media).Count > 0))
            .ToList();
        games = GamesManager.Games.ToList();
    }
}
