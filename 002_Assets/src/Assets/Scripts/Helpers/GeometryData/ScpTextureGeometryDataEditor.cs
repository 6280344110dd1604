/*
 * Builds geometry data for a texture item from its material's normal and height maps and stores it
 * in the texture geometry library. GetGeometryDataForTextureItem checks both maps and hands the
 * build to ScpGeometryDataBuilder, returning null if either is missing.
 * CreateGeometryDataForTextureItem then swaps out any stored entry for the same texture item and
 * params, and records the new entry's ID on the texture item.
 */
using UnityEngine;

public static class ScpTextureGeometryDataEditor 
{
    public static bool CreateGeometryDataForTextureItem(ScpTextureItem textureItem, ScpGeometryDataParams geometryDataParams, bool shouldGenerateDebugData = false)
    {
        ScpTextureGeometryData geometryData = GetGeometryDataForTextureItem(textureItem, geometryDataParams,
            shouldGenerateDebugData);
        if (geometryData == null)
        {
            ByteCobra.Logging.Log.Warning("ScpGeometryDataBuilder:CreateGeometryDataForTextureItem: geometry data not created");
            // A false result means neither the library nor the texture item was changed.
            return false;
        }

        //save geometry data
        ScpTextureGeometryDataLib geometryDataLib = ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>();
        ScpTextureGeometryData existingGeometryData =
            geometryDataLib.GetGeometryDataFromTextureItemID(textureItem.GetID(), geometryDataParams.GetElementID());
        if (existingGeometryData != null)
        {
            geometryDataLib.RemoveLibElement(existingGeometryData);
        }
        geometryDataLib.AddLibElement(geometryData);
        // This must follow AddLibElement, because a new entry with element ID -1 only receives its
        // real ID (the next maxID) there; reading it earlier would link -1.
        textureItem.SetGeometryDataID(geometryData.GetElementID());
        return true;
    }

    public static ScpTextureGeometryData GetGeometryDataForTextureItem(ScpTextureItem textureItem, ScpGeometryDataParams geometryDataParams, bool shouldGenerateDebugData = false)
    {
        Material textureMaterial = textureItem.GetMaterialRef();
        // The as-cast yields null when the _BumpMap or _ParallaxMap slot is empty or holds
        // something other than a Texture2D.
        Texture2D normalMap = textureMaterial.GetTexture("_BumpMap") as Texture2D;
        Texture2D heightMap = textureMaterial.GetTexture("_ParallaxMap") as Texture2D;
        if (normalMap == null)
        {
            ByteCobra.Logging.Log.Error("ScpGeometryDataBuilder:CreateGeometryDataForTextureItem: normal map texture not found");
            return null;
        }
        if (heightMap == null)
        {
            ByteCobra.Logging.Log.Error("ScpGeometryDataBuilder:CreateGeometryDataForTextureItem: height map texture not found");
            return null;
        }
        // Get corners from texture item
        Vector2[] textureCornersScreenPos = textureItem.Get4TextureCorners();

        // Test textures are built without filling internal holes.
        bool shouldFillInternalHoles = !textureItem.IsTestTexture();

        return ScpGeometryDataBuilder.CreateGeometryDataForTextureItem(normalMap, heightMap, geometryDataParams, textureItem.GetName(),
            textureItem.GetID(), textureCornersScreenPos, shouldFillInternalHoles, shouldGenerateDebugData);
    }
}
