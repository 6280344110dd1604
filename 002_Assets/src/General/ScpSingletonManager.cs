/*
 * Returns the single scene instance of a MonoBehaviour type and remembers it per type. A cached
 * entry is used while Unity still reports it alive. Otherwise the scene is searched, a new object
 * named after the type is created if requested, and the cache is updated or cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the single scene instance of a MonoBehaviour type (cached while it is alive), creating it on demand.
/// </summary>
public static class ScpSingletonManager
{
    private static Dictionary<Type, MonoBehaviour> singletons = new Dictionary<Type, MonoBehaviour>();

    public static T FindMBSingletonRef<T>(bool shouldCreateIfMissing) where T : MonoBehaviour
    {
        // Unity's null check treats a destroyed component as null, so a destroyed entry falls
        // through to a fresh search.
        if (singletons.TryGetValue(typeof(T), out MonoBehaviour cachedSingleton) && cachedSingleton != null)
        {
            return (T)cachedSingleton;
        }

        T singleton = UnityEngine.Object.FindObjectOfType<T>();

        if (singleton == null && shouldCreateIfMissing)
        {
            ScpLog.Debug($"Create singleton {typeof(T).Name}", LogCategories.HELPERS);
            singleton = new GameObject(typeof(T).Name).AddComponent<T>();
        }

        if (singleton == null)
        {
            singletons.Remove(typeof(T));
            return null;
        }

        singletons[typeof(T)] = singleton;
        return singleton;
    }
}
