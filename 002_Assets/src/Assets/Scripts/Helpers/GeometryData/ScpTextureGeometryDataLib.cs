/*
 * Stores texture geometry data entries and persists them as JSON at the GetLibPath path through
 * the ScpLib save and load flow. AddLibElement numbers new entries from maxID and replaces any
 * entry already held for the same texture item and params ID. Both lookups scan in list order,
 * return the first hit and treat -1 as a wildcard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpTextureGeometryDataLib : ScpLib
{
    [SerializeField] private List<ScpTextureGeometryData> textureGeometryDatas = new List<ScpTextureGeometryData>();

    public override string GetLibPath()
    {
        return "Assets/Resources/Save/TextureGeometryDataLib.json";
    }

    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpTextureGeometryData;
    }

    public override List<ScpLibElement> GetLibElements()
    {
        // convert the list of ScpTextureGeometryData to a list of ScpLibElement
        return textureGeometryDatas.ConvertAll<ScpLibElement>(x => x);
    }

    public override void SetLibElements(List<ScpLibElement> elements)
    {
        // convert the list of ScpLibElement to a list of ScpTextureGeometryData
        textureGeometryDatas = elements.ConvertAll<ScpTextureGeometryData>(x => (ScpTextureGeometryData)x);
    }

    public override void AddLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem)) return;
        
        int id = libElementItem.GetElementID();
        // -1 marks an unassigned ID: with maxID at 4 the element becomes 5 and maxID becomes 5.
        // The check below still reads the old -1, so it only raises maxID for elements that arrive
        // with their own larger ID, e.g. a loaded ID of 9 sets maxID to 9.
        if (id == -1)
        {
            libElementItem.SetElementID(++maxID);
        }
        if (id > maxID)
        {
            maxID = id;
        }
        
        ScpTextureGeometryData geometryDataItem = libElementItem as ScpTextureGeometryData;
        // Dropping an existing entry for the same texture item and params ID first makes the add a
        // replacement rather than a duplicate.
        ScpTextureGeometryData existingGeometryDataVoid =
            GetGeometryDataFromTextureItemID(geometryDataItem.GetTextureItemID(), geometryDataItem.GetGeometryDataParamsID());
        if (existingGeometryDataVoid != null)
        {
            RemoveLibElement(existingGeometryDataVoid);
        }
        textureGeometryDatas.Add(libElementItem as ScpTextureGeometryData);

    }

    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem)) return;
        
        ScpTextureGeometryData geometryDataItem = libElementItem as ScpTextureGeometryData;
        if (geometryDataItem != null && textureGeometryDatas.Contains(geometryDataItem))
        {
            textureGeometryDatas.Remove(geometryDataItem);
        }
        
    }

    public ScpTextureGeometryData GetGeometryDataFromTextureItemID(int textureItemID, int geometryDataParamID)
    {
        foreach (ScpTextureGeometryData geometryData in textureGeometryDatas)
        {
            if (geometryData.GetTextureItemID() == textureItemID)
            {
                // A params ID of -1 matches any entry for the texture item, so the earliest one in
                // the list wins.
                if (geometryData.GetGeometryDataParamsID() == geometryDataParamID || geometryDataParamID == -1)
                {
                    return geometryData;
                }
            }
        }

        return null;
    }

    public ScpTextureGeometryData FindGeometryDataFromTextureItemID(int textureItemID, int heightSliceCount = -1)
    {
        ScpGeometryDataParamsLib geometryDataParamsLib = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>();
        // search for geometry data id
        foreach (ScpTextureGeometryData geometryData in textureGeometryDatas)
        {
            if (geometryData.GetTextureItemID() == textureItemID)
            {
                ScpGeometryDataParams paramsData = geometryDataParamsLib.GetLibElementByID(geometryData.GetGeometryDataParamsID()) as ScpGeometryDataParams;
                // Entries whose params ID is not in the params library are skipped, and
                // GetLibElementByID logs a warning for each of them.
                if (paramsData != null)
                {
                    // A heightSliceCount of -1 accepts any slice count.
                    if (heightSliceCount == -1 || paramsData.GetHeightSlicesCount() == heightSliceCount)
                    {
                        return geometryData;
                    }
                }
            }
        }
        return null;
    }

    protected override ScpLib GetSavedLib()
    {
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpTextureGeometryDataLib>(GetLibPath());
    }
}
