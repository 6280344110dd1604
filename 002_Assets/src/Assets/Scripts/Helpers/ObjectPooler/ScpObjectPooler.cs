/*
 * Keeps one ScpObjectPool per type, created with a size of 1000 the first time Get or DisposeOf
 * asks for that type. Get hands out a pooled instance or a new one, and DisposeOf pushes an object
 * back for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

    public static class ScpObjectPooler
    {
        private static Dictionary<Type, object> _pools = new Dictionary<Type, object>();
        
        public static void DisposeOf<T>(T obj) where T : class, new()
        {
            if (obj == null)
            {
                return;
            }

            ScpObjectPool<T> pool = GetPool<T>();

            if (pool == null)
            {
                Debug.LogWarning($"No pool found for type {typeof(T)}");
                return;
            }
            // Objects go back unchanged and are not reset, so Get can return one that still holds
            // old state. Disposing the same object twice lets two callers receive it.
            pool?.ReturnToPool(obj);
        }
        
        public static T Get<T>() where T : class, new()
        {
            ScpObjectPool<T> pool = GetPool<T>();
            if (pool == null)
            {
                Debug.LogWarning($"No pool found for type {typeof(T)}");
                return default(T);
            }
            return pool.GetOrCreate();
        }

        private static ScpObjectPool<T> GetPool<T>() where T : class, new()
        {
            // check if dictionary contains pool
            if (_pools.TryGetValue(typeof(T), out object pool))
            { // if it does, return it
                return pool as ScpObjectPool<T>;
            }
            else
            { // if it doesn't, create a new pool
                ScpObjectPool<T> scpObjectsPool = new ScpObjectPool<T>(1000);
                _pools.Add(typeof(T), scpObjectsPool);
                return scpObjectsPool;
            }
        }

    }
