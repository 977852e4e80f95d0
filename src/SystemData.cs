using System;
using UnityEngine;

// One console of SystemDatabase.
[Serializable]
public class SystemData
{
    // The medium types the console plays, '|'-joined (e.g. "SNES|SFC"); saved rooms and
    // GameSystem.systemName name the console by it.
    public string id;
    public GameObject Prefab;
}
