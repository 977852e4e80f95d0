using System;
using System.Collections.Generic;
using UnityEngine;

// A data asset the editor fills, loaded on first use from Resources/Databases/<class name>; an
// empty one stands in when there is none.
public abstract class DatabaseAsset : ScriptableObject
{
    static readonly Dictionary<Type, DatabaseAsset> loaded = new Dictionary<Type, DatabaseAsset>();

    protected static T Load<T>() where T : DatabaseAsset
    {
        if (!loaded.TryGetValue(typeof(T), out DatabaseAsset database) || database == null)
        {
            database = Resources.Load<T>("Databases/" + typeof(T).Name);
            if (database == null)
            {
                database = CreateInstance<T>();
            }
            loaded[typeof(T)] = database;
        }
        return (T)database;
    }
}
