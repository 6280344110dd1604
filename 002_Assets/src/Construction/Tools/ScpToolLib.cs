/*
 * Serializable list of tool descriptions saved to and loaded from a fixed JSON path through
 * ScpJsonSaver; Load replaces the list with the loaded one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpToolLib
{
    private static string toolLibPath = "Assets/Resources/ToolLib.json";

    [SerializeField] public List<ScpToolDescription> toolDescriptions = new List<ScpToolDescription>();

    public void Save()
    {
        ScpJsonSaver.SaveObjToJsonInResources(this, toolLibPath);
    }

    public void Load()
    {
        var loaded = ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpToolLib>(toolLibPath);
        CopyFrom(loaded);
    }

    public void CopyFrom(ScpToolLib other)
    {
        // A new list is built, so later changes to other's list do not affect this one, though the
        // description objects themselves are shared.
        toolDescriptions = new List<ScpToolDescription>();
        foreach (var toolDescription in other.toolDescriptions)
        {
            toolDescriptions.Add(toolDescription);
        }
    }
}
