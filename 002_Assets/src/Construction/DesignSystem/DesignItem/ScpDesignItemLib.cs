/*
 * Keeps the design items for ScpLibManager and persists them as JSON under Assets/Resources/Save.
 * It accepts only ScpDesignItem elements, and it raises the inherited maxID whenever a higher ID
 * is added.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ScpDesignItemLib : ScpLib
{
    [SerializeField] private List<ScpDesignItem> designItems = new List<ScpDesignItem>();

    public override string GetLibPath()
    {
        return "Assets/Resources/Save/DesignItemLib.json";
    }

    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpDesignItem;
    }

    public override List<ScpLibElement> GetLibElements()
    {
        // Returns a new list, so adding to or removing from the result does not change the
        // library.
        return designItems.ConvertAll(x => (ScpLibElement)x);
    }
    public override void SetLibElements(List<ScpLibElement> elements)
    {
        // The explicit cast throws if any element is not a ScpDesignItem.
        designItems = elements.ConvertAll(x => (ScpDesignItem)x);
    }

    public override void AddLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }

        int newID = libElementItem.GetElementID();
        // maxID only grows. RemoveLibElement never lowers it.
        if(newID > maxID)
        {
            maxID = newID;
        }

        // Duplicate IDs are not checked.
        designItems.Add(libElementItem as ScpDesignItem);
    }

    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }

        ScpDesignItem designItem = libElementItem as ScpDesignItem;
        if(designItem != null && designItems.Contains(designItem))
        {
            designItems.Remove(designItem);
        }
    }

    protected override ScpLib GetSavedLib()
    {
        // Reads the save from the same path that GetLibPath returns.
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpDesignItemLib>(GetLibPath());
    }
}
