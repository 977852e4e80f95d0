using System;
using System.Collections.Generic;
using UnityEngine;

// Named animation curves that consoles share for their procedural animations; an asset in
// Resources/Databases/GameSystemCurveDatabase.
public class GameSystemCurveDatabase : ScriptableObject
{
    const string ResourcePath = "Databases/GameSystemCurveDatabase";

    [Serializable]
    public class NamedCurve
    {
        public string name;
        public AnimationCurve curve;
    }

    public List<NamedCurve> curves = new List<NamedCurve>();

    static GameSystemCurveDatabase instance;
    public static GameSystemCurveDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<GameSystemCurveDatabase>(ResourcePath);
                if (instance == null)
                {
                    instance = CreateInstance<GameSystemCurveDatabase>();
                }
            }
            return instance;
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void StaticInit()
    {
        instance = null;
    }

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
