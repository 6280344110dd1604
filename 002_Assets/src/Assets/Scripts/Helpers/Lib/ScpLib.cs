/*
 * Base for the JSON-backed libraries of ScpLibElement entries. Subclasses supply the path, the
 * element list and the add, remove and load hooks, all of which throw NotImplementedException
 * here. The shared ID lookup, random pick, maxID tracking and save/load flow are built on those
 * hooks.
 */
using ByteCobra.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpLib
{
    /// <summary>
    /// Highest element ID handed out or seen. -1 means none, so the first ID assigned with ++maxID
    /// is 0.
    /// </summary>
    [SerializeField] protected int maxID = -1;

    public virtual string GetLibPath()
    {
        throw new NotImplementedException();
    }

    public virtual bool CanAddElement(ScpLibElement element)
    {
        return true;
    }

    public ScpLibElement GetRandomElement()
    {
        List<ScpLibElement> elements = GetLibElements();
        if (elements.Count == 0)
        {
            return null;
        }
        // Random.Range with int arguments excludes the maximum, so any index from 0 to Count - 1
        // can be chosen.
        return elements[UnityEngine.Random.Range(0, elements.Count)];
    }
    
    public virtual List<ScpLibElement> GetLibElements()
    {
        throw new NotImplementedException();
    }
    
    public virtual void SetLibElements(List<ScpLibElement> elements)
    {
        throw new NotImplementedException();
    }

    public ScpLibElement GetLibElementByID(int id)
    {
        // A linear scan that returns the first element with the ID; a miss logs a warning and
        // returns null.
        foreach (var vEditLibElement in GetLibElements())
        {
            if (vEditLibElement.GetElementID() == id)
            {
                return vEditLibElement;
            }
        }
        Log.Warning("NO ELEMENT WITH ID " + id + " found ");
        return null;
    }

    public virtual void AddLibElement(ScpLibElement libElementItem)
    {
        throw new NotImplementedException();
    }
    
    public virtual void RemoveLibElement(ScpLibElement libElementItem)
    {
        throw new NotImplementedException();
    }
    
    public int GetMaxID()
    {
        return maxID;
    }
    
    public void UpdateMaxID()
    {
        maxID = -1;
        foreach (var vEditLibElement in GetLibElements())
        {
            if (vEditLibElement.GetElementID() > maxID)
            {
                maxID = vEditLibElement.GetElementID();
            }
        }
    }

    public virtual void SaveLib()
    {
        Log.Debug("Saving lib");
        ScpJsonSaver.SaveObjToJsonInResources(this, GetLibPath());
    }

    protected virtual ScpLib GetSavedLib()
    {
        throw new NotImplementedException();
    }

    public virtual void LoadLib()
    {
        Log.Debug("Loading lib");
        var savedLib = GetSavedLib();
        if (savedLib == null)
        {
            Log.Warning("No lib found");
            return;
        }
        // Copies the elements and maxID out of a freshly loaded instance. When nothing loads, the
        // current contents stay as they are.
        SetLibElements(savedLib.GetLibElements());
        maxID = savedLib.GetMaxID();
    }
}
