using System.Collections.Generic;

/// <summary>
/// Last-in, first-out pool; the most recently returned object is handed out first.
/// </summary>
public class ScpObjectPool<T> where T : class, new()
{
    private int _maxPoolSize = DEFAULT_POOL_SIZE;
    private Stack<T> _pool = new Stack<T>();
    private const int DEFAULT_POOL_SIZE = 1000;

    public ScpObjectPool(int maxPoolSize = DEFAULT_POOL_SIZE)
    {
        _maxPoolSize = maxPoolSize;
    }
    
    public int GetPoolCount()
    {
        return _pool.Count;
    }
    
    /// <summary>
    /// Gets an object from the pool if available; otherwise, creates and returns a new object.
    /// </summary>
    /// <returns>An instance of type T from the pool or a newly created instance.</returns>
    public T GetOrCreate()
    {
        if (_pool.Count > 0)
        {
            return _pool.Pop();
        }
        
        // Objects are never reset; a reused one keeps whatever state it had when returned.
        return new T();
    }

    /// <summary>
    /// Returns an object to the pool, storing it for reuse.
    /// </summary>
    /// <param name="obj"></param>
    public void ReturnToPool(T obj)
    {
        if (obj == null)
        {
            ScpLog.Warning("Object is null, cannot return to pool");
            return;
        }
        // An object already in the pool is not detected, so returning it twice lets two
        // GetOrCreate calls hand out the same instance.
        _pool.Push(obj);
    }
    
}
