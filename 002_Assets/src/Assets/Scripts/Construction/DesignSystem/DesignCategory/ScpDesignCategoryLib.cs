using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ByteCobra.Logging;

[System.Serializable]
public class ScpDesignCategoryLib
{
    static string designCategoryLibPath = "Assets/Resources/Save/DesignCategoryLib.json";

    [SerializeField]
    List<ScpDesignCategory> designCategorys = new List<ScpDesignCategory>();

    /// <summary>
    /// Highest ID ever added, -1 while empty, so the first ID handed out is 0. It is never lowered
    /// on removal.
    /// </summary>
    [SerializeField]
    int maxID = -1;

    /// <summary>
    /// Get the list of all <see cref="ScpDesignCategory"/>s
    /// </summary>
    public List<ScpDesignCategory> GetDesignCategorys()
    {
        return designCategorys;
    }

    /// <summary>
    /// Get the <see cref="ScpDesignCategory"/> result of the given ID
    /// </summary>
    public ScpDesignCategory GetDesignCategoryByID(int id)
    {
        // Linear scan, so the first match wins if IDs repeat.
        foreach (var designCategory in designCategorys)
        {
            if (designCategory.GetDesignCategoryID() == id)
            {
                return designCategory;
            }
        }
        Log.Warning("NO TEXTURE WITH ID " + id + " found ");
        return null;
    }

    /// <summary>
    /// Ajoute une <see cref="ScpDesignCategory"/> à la lib
    /// </summary>
    public void AddScpDesignCategory(ScpDesignCategory designCategory)
    {
        // maxID only grows. Adding a lower ID leaves it as is.
        var id = designCategory.GetDesignCategoryID();
        if (id > maxID)
        {
            maxID = id;
        }
        designCategorys.Add(designCategory);
    }

    /// <summary>
    /// Remove a <see cref="ScpDesignCategory"/> from the category list
    /// </summary>
    public void RemoveScpDesignCategory(ScpDesignCategory designCategory)
    {
        if (designCategorys.Contains(designCategory))
        {
            designCategorys.Remove(designCategory);
        }
    }

    /// <summary>
    /// Get the higher ID of the current categories
    /// </summary>
    public int GetMaxID()
    {
        return maxID;
    }

    /// <summary>
    /// Get the next id we can use for a category
    /// <para/> Equal to GetMaxID() + 1
    /// </summary>
    public int GetNextID()
    {
        // E.g. an empty library with maxID -1 gives 0.
        return maxID + 1;
    }

    public void SaveDesignCategoryLib()
    {
        ScpJsonSaver.SaveObjToJsonInResources(this, designCategoryLibPath);
    }

    /// <summary>
    /// A successful load replaces both the list and maxID. If nothing loads, the current contents
    /// are kept.
    /// </summary>
    public void LoadDesignCategoryLib()
    {
        var loadedObj = ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpDesignCategoryLib>(designCategoryLibPath);
        if (loadedObj != null)
        {
            designCategorys = loadedObj.GetDesignCategorys();
            maxID = loadedObj.GetMaxID();
            return;
        }
        Log.Warning("No design category lib found");
    }
}
