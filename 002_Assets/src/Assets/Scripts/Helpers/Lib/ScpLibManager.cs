/*
 * Static access point that creates each library on first request, loads it and caches it for later
 * calls. The generic path caches by exact type in libDict. The texture, design category and
 * composite design libraries use their own fields and load methods instead.
 */
using System;
using System.Collections.Generic;

public static class ScpLibManager
{
    private static ScpTextureLib scpTextureLib = null;
    private static ScpDesignCategoryLib scpDesignCategoryLib = null;
    private static ScpCompositeDesignLib scpCompositeDesignLib = null;

    private static Dictionary<Type, ScpLib> libDict = new Dictionary<Type, ScpLib>();
    public static T GetLibOfType<T>() where T : ScpLib
    {
        if (libDict.ContainsKey(typeof(T)))
        {
            return libDict[typeof(T)] as T;
        }
        
        // Activator.CreateInstance<T> needs a parameterless constructor. LoadLib runs before
        // caching, so later calls get the already loaded instance.
        T lib = Activator.CreateInstance<T>();
        lib.LoadLib();
        libDict.Add(typeof(T), lib);
        return lib;
    }

    public static ScpSurfaceFillingParamLib GetSurfaceFillingParamLib()
    {
        return GetLibOfType<ScpSurfaceFillingParamLib>();
    }
    
    public static ScpTextureLib GetTextureLib()
    {
        if (scpTextureLib == null)
        {
            scpTextureLib = new ScpTextureLib();
            scpTextureLib.LoadTextureLib();
        }
        return scpTextureLib;
    }

    public static ScpDesignCategoryLib GetDesignCategoryLib()
    {
        if (scpDesignCategoryLib == null)
        {
            scpDesignCategoryLib = new ScpDesignCategoryLib();
            scpDesignCategoryLib.LoadDesignCategoryLib();
        }
        return scpDesignCategoryLib;
    }

    public static ScpCompositeDesignLib GetCompositeDesignLib()
    {
        if (scpCompositeDesignLib == null)
        {
            scpCompositeDesignLib = new ScpCompositeDesignLib();
            scpCompositeDesignLib.LoadCompositeDesignLib();
        }
        return scpCompositeDesignLib;
    }
    
}
