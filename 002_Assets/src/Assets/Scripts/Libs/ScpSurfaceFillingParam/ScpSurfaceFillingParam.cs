/*
 * Library element that describes how a surface is filled: a material ID, flags for use on walls
 * and floors, and cached preview images. Subclasses must override GetSurfaceFillingType, which
 * throws here. They may override GetSurfaceToFillFromOriginSurface, which fills the rectangular
 * outer surface by default. Preview textures are loaded lazily from Resources, using a path built
 * from the element's name and ID. The wall and floor images are always reloaded together.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using Habrador_Computational_Geometry;
using UnityEngine;

[System.Serializable]
public class ScpSurfaceFillingParam : ScpLibElement
{
    [SerializeField] private int materialID = -1;
    [SerializeField] private bool usableOnWalls = true;
    [SerializeField] private bool usableOnFloors = true;
    
    public const int DEFAULT_MATERIAL_ID = 0;
    public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/FillingParams/";
    public const string PREVIEW_TEXTURE_SUFFIX = "_preview";
    
    private Texture2D cachedWallPreviewTexture;
    private Texture2D cachedFloorPreviewTexture;
    
    /// <summary>
    /// Both constructors replace the field's -1 with DEFAULT_MATERIAL_ID (0). GetMaterial's -1
    /// check therefore applies only when -1 is set or deserialized later.
    /// </summary>
    public ScpSurfaceFillingParam() : base(-1, "New Surface Filling Param", "", new List<int>())
    {
        materialID = ScpSurfaceFillingParam.DEFAULT_MATERIAL_ID;
    }

    public ScpSurfaceFillingParam(string name) : base(-1, name, "", new List<int>())
    {
        materialID = ScpSurfaceFillingParam.DEFAULT_MATERIAL_ID;
    }
    
    public virtual ESurfaceFillingType GetSurfaceFillingType()
    {
        throw new System.NotImplementedException();
    }
    
    public virtual ScpSurface GetSurfaceToFillFromOriginSurface(ScpSurface surfaceFrom)
    {
        return surfaceFrom.GetRectOuterSurface(false);
    }

    public int GetMaterialID()
    {
        return materialID;
    }

    /// <summary>
    /// Returns null in three cases: the ID is -1, the material library is not registered, or the ID
    /// does not resolve to a ScpMaterialLibElement.
    /// </summary>
    public Material GetMaterial()
    {
        if(materialID == -1)
        {
            return null;
        }

        ScpMaterialLibElement materialLibElement = ScpLibManager.GetLibOfType<ScpMaterialLib>()?.GetLibElementByID(materialID) as ScpMaterialLibElement;
        
        if(materialLibElement == null)
        {
            return null;
        }

        return materialLibElement.GetMaterial();
    }
    
    public void SetMaterialID(int newMaterialID)
    {
        materialID = newMaterialID;
    }

    public bool IsUsableOnWalls()
    {
        return usableOnWalls;
    }

    public void SetUsableOnWalls(bool newUsableOnWalls)
    {
        usableOnWalls = newUsableOnWalls;
    }

    public bool IsUsableOnFloors()
    {
        return usableOnFloors;
    }

    public void SetUsableOnFloors(bool newUsableOnFloors)
    {
        usableOnFloors = newUsableOnFloors;
    }
    
    /// <summary>
    /// A resource that is not found leaves the cache empty, so every later call repeats both loads.
    /// </summary>
    public Texture2D GetPreviewTexture(bool onWalls, bool onFloors)
    {
        if(GetCorrespondingPreviewTexture(onWalls, onFloors) == null)
        {
            LoadPreviewTextures();
        }
        
        return GetCorrespondingPreviewTexture(onWalls, onFloors);
    }

    /// <summary>
    /// Walls take priority when both flags are set. With neither flag set, the result is null.
    /// </summary>
    private Texture2D GetCorrespondingPreviewTexture(bool onWalls, bool onFloors)
    {
        return onWalls ? cachedWallPreviewTexture : onFloors ? cachedFloorPreviewTexture : null;
    }
    
    /// <summary>
    /// Makes a new Sprite covering the full texture, with a centered pivot, on each call.
    /// </summary>
    public Sprite GetPreviewSprite(bool onWalls, bool onFloors)
    {
        Texture2D texture = GetPreviewTexture(onWalls, onFloors);
        
        if (texture == null)
        {
            return null;
        }
        
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Example: name "Brick", ID 3 and floors only give
    /// "ScreenShots/FillingParams/Brick_3_floors_preview". The path has no extension, which is the
    /// form Resources.Load expects.
    /// </summary>
    public string GetPreviewTexturePathFromResourcesWithoutFileExtension(bool onWalls, bool onFloors)
    {
        string completedName = "";
        
        if(onWalls)
        {
            completedName += "_walls";
        }
        
        if(onFloors)
        {
            completedName += "_floors";
        }
        
        return ScpSurfaceFillingParam.PREVIEW_TEXTURE_PATH_FROM_RESOURCES + GetElementName() + "_" + GetElementID() + completedName + ScpSurfaceFillingParam.PREVIEW_TEXTURE_SUFFIX;
    }
    
    public void LoadPreviewTextures()
    {
        string wallPath = GetPreviewTexturePathFromResourcesWithoutFileExtension(true, false);
        string floorPath = GetPreviewTexturePathFromResourcesWithoutFileExtension(false, true);
        
        cachedWallPreviewTexture = Resources.Load<Texture2D>(wallPath);
        cachedFloorPreviewTexture = Resources.Load<Texture2D>(floorPath);
    }
}
