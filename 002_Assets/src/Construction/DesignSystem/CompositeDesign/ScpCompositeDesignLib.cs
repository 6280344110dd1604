/*
 * Keeps the list of composite designs together with a running maximum ID, hands out IDs to new
 * designs, and saves or loads the whole library as JSON at a fixed path under Assets/Resources
 * through ScpJsonSaver. SaveLib runs OptimizeLib first. OptimizeLib passes each design's entity
 * key infos to ScpKeyInfosHelper.OptimizeEntityIDs and recomputes maxID from the stored design
 * IDs. LoadCompositeDesignLib swaps in the loaded copy's list and maxID.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

[Serializable]
public class ScpCompositeDesignLib
{
    [SerializeField] private List<ScpCompositeDesignKeyInfos> compositeDesigns = new List<ScpCompositeDesignKeyInfos>();
    /// <summary>
    /// The highest design ID handed out or seen; -1 means none yet, so the first automatic ID is 0.
    /// </summary>
    [SerializeField] private int maxID = -1;

    public const int EMPTY_COMPOSITE_DESIGN_ID = 0;

    public List<ScpCompositeDesignKeyInfos> GetCompositeDesigns()
    {
        return compositeDesigns;
    }

    /// <summary>
    /// -1 returns null without logging. Any other ID that is not found logs an error and returns
    /// null. When several designs share an ID, the first one in the list wins.
    /// </summary>
    public ScpCompositeDesignKeyInfos GetCompositeDesignByID(int id)
    {
        if(id == -1)
        {
            return null;
        }
        
        foreach (var compositeDesign in compositeDesigns)
        {
            if (compositeDesign.GetCompositeDesignID() == id)
            {
                return compositeDesign;
            }
        }
        
        Log.Error("NO COMPOSITE DESIGN WITH ID " + id + " found " );
        return null;
    }

    public void AddCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign)
    {
        if (compositeDesign == null)
        {
            throw new ArgumentException("Composite design is null");
        }
        int compositeDesignID = compositeDesign.GetCompositeDesignID();
        // Example: with maxID 4 a design with ID -1 gets 5. A design with an explicit ID of 10
        // raises maxID to 10. An explicit ID that is already in the list is accepted as it is.
        if (compositeDesignID == -1)
        {
            compositeDesignID = ++maxID;
            compositeDesign.SetCompositeDesignID(compositeDesignID);
        }

        if (compositeDesignID > maxID)
        {
            maxID = compositeDesignID;
        }

        compositeDesigns.Add(compositeDesign);
    }

    /// <summary>
    /// Does nothing when the design is absent. maxID is not lowered, so a removed ID is not handed
    /// out again until OptimizeLib recomputes maxID from the remaining designs.
    /// </summary>
    public void RemoveCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign)
    {
        if(compositeDesigns.Contains(compositeDesign))
        {
            compositeDesigns.Remove(compositeDesign);
        }
    }

    public int GetMaxID()
    {
        return maxID;
    }
    
    /// <summary>
    /// Raises maxID as a side effect, so each call reserves an ID even if no design ever uses it.
    /// </summary>
    public int GetNextID()
    {
        return ++maxID;
    }
    
    
    /// <summary>
    /// Static and not serialized, so it is never written into the saved JSON.
    /// </summary>
    private static string compositeDesignLibPath = "Assets/Resources/Save/CompositeDesignLib.json";
    
    public void SaveLib()
    {
        Log.Debug("Saving composite design lib");
        OptimizeLib();
        ScpJsonSaver.SaveObjToJsonInResources(this, compositeDesignLibPath);
    }

    public void OptimizeLib()
    {
        Log.Debug("Optimizing composite design lib");
        // maxID is rebuilt from scratch, so IDs above the highest remaining design become free
        // again. The nextIndex output of the helper is not used here.
        maxID = -1;
        foreach (var compositeDesign in compositeDesigns)
        {
            List<ScpEntityKeyInfos> currentList = new List<ScpEntityKeyInfos>();
            currentList.AddRange(compositeDesign.GetAllEntityKeyInfos());
            ScpKeyInfosHelper.OptimizeEntityIDs(currentList, out int nextIndex);
            if (compositeDesign.GetCompositeDesignID() > maxID)
            {
                maxID = compositeDesign.GetCompositeDesignID();
            }
        }
    }

    public void LoadCompositeDesignLib()
    {
        Log.Debug("Loading composite design lib");
        
        ScpCompositeDesignLib loadedCompositeDesignLib =
            ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpCompositeDesignLib>(compositeDesignLibPath);

        // When nothing is loaded, the current list and maxID stay as they were.
        if (loadedCompositeDesignLib == null)
        {
            Log.Warning("No composite design lib found");
            return;
        }

        compositeDesigns = loadedCompositeDesignLib.GetCompositeDesigns();
        maxID = loadedCompositeDesignLib.GetMaxID();
    }
}
