using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The props and screens the player can take from the inventory, found by prefab name; an asset in
// Resources/Databases/InventoryDatabase.
public class InventoryDatabase : DatabaseAsset
{
    public List<GameObject> objects = new List<GameObject>();
    public List<GameObject> screens = new List<GameObject>();

    public IEnumerable<GameObject> Objects => objects.Where(o => o != null);
    public IEnumerable<GameObject> Screens => screens.Where(o => o != null);

    public static InventoryDatabase Instance => Load<InventoryDatabase>();

    public static bool ContainsPrefab(string name)
    {
        return GetPrefab(name) != null;
    }

    public static GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return Instance.Objects.Concat(Instance.Screens).FirstOrDefault(o => o.name == name);
    }
}
