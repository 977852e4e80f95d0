using System;
using System.Collections.Generic;
using UnityEngine;

// Named animation curves that consoles share for their procedural animations; an asset in
// Resources/Databases/GameSystemCurveDatabase.
public class GameSystemCurveDatabase : DatabaseAsset
{
    [Serializable]
    public class NamedCurve
    {
        public string name;
        public AnimationCurve curve;
    }

    public List<NamedCurve> curves = new List<NamedCurve>();

    public static GameSystemCurveDatabase Instance => Load<GameSystemCurveDatabase>();

    // Null when there is no curve of that name.
    public static AnimationCurve FindCurve(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (NamedCurve entry in Instance.curves)
        {
            if (entry != null && entry.name == name)
            {
                return entry.curve;
            }
        }
        return null;
    }
}
