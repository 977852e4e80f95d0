using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The console prefabs by id; an asset in Resources/Databases/SystemDatabase.
public class SystemDatabase : DatabaseAsset
{
    // Plays any medium type that has no console of its own (see GenericSystem).
    const string GenericId = "Generic";

    public List<SystemData> systems = new List<SystemData>();

    public static SystemDatabase Instance => Load<SystemDatabase>();

    public static IEnumerable<SystemData> SystemDataList => Instance.systems.Where(s => s != null && s.Prefab != null);

    // The console with this id, else the generic console, else null.
    public static SystemData FindSystem(string id)
    {
        SystemData found = SystemDataList.FirstOrDefault(s => string.Equals(s.id, id, StringComparison.OrdinalIgnoreCase));
        return found ?? SystemDataList.FirstOrDefault(s => s.id == GenericId);
    }
}
