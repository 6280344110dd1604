using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using ByteCobra.Logging;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ScpTextureLib
{
    [SerializeField] private List<ScpTextureItem> textureItems = new List<ScpTextureItem>();
    [SerializeField] private int maxID = -1;
    private static string textureLibPath = "Assets/Resources/Save/TextureLib.json";

    //Getters and setters
    public List<ScpTextureItem> GetTextureItems()
    {
        return textureItems;
    }

    public ScpTextureItem GetTextureItemByName(string name)
    {
        foreach (ScpTextureItem textureItem in textureItems)
        {
            if (textureItem.GetName() == name)
            {
                return textureItem;
            }
        }
        return null;
    }

    public ScpTextureItem GetTextureItemByID(int id)
    {
        foreach (ScpTextureItem textureItem in textureItems)
        {
            if (textureItem.GetID() == id)
            {
                return textureItem;
            }
        }
        Log.Warning("NO TEXTURE WITH ID " + id + " found ");
        return null;
    }

    public void AddTextureItem(ScpTextureItem scpTextureItem)
    {
        int id = scpTextureItem.GetID();
        if (id == -1)
        {
            id = maxID + 1;
            scpTextureItem.SetID(id);
        }
        if (id > maxID)
        {
            maxID = id;
        }
        textureItems.Add(scpTextureItem);
    }

    public void RemoveTextureItem(ScpTextureItem scpTextureItem)
    {
        if (textureItems.Contains(scpTextureItem))
        {
            textureItems.Remove(scpTextureItem);
        }
    }

    public int GetMaxID()
    {
        return maxID;
    }

    //Returns the list of texture items that use the given material (Usefull in shaders mode when one wants to chose the texture to apply to a triangle in the mesh)
    public List<ScpTextureItem> GetTextureItemsOfMaterial(Material material)
    {
        List<ScpTextureItem> textureItemsOfMaterial = new List<ScpTextureItem>();
        foreach (ScpTextureItem textureItem in textureItems)
        {
            if (material == textureItem.GetMaterialRef())
            {
                textureItemsOfMaterial.Add(textureItem);
            }
        }
        return textureItemsOfMaterial;
    }

#if UNITY_EDITOR
    public void SaveTextureLib()
    {
        Log.Debug("Saving texture lib to " + textureLibPath);
        string json = JsonUtility.ToJson(this);
        File.WriteAllText(textureLibPath, json);
    }
#endif

    public void LoadTextureLib()
    {
        ScpTextureLib textureLib = ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpTextureLib>(textureLibPath);
        textureItems = textureLib.GetTextureItems();
        maxID = textureLib.GetMaxID();
        return;
    }
}
