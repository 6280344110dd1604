/*
 * Serializable filling param that keeps its own name and ID, a material ID, and flags for use on
 * walls and floors. It loads preview textures lazily from Resources. GetPreviewTexture checks the
 * cache for the requested side and, if that entry is empty, reloads both the wall and floor
 * textures. GetPreviewSprite wraps the result in a sprite. GetSurfaceFillingType throws unless a
 * subclass overrides it.
 */
using UnityEngine;

[System.Serializable]
public class ScpSurfaceFillingParam_old
{
    [SerializeField] private string name = "Surface Filling Param";
    [SerializeField] private int id = -1;
    [SerializeField] private int materialID = -1;
    [SerializeField] private bool usableOnWalls = true;
    [SerializeField] private bool usableOnFloors = true;

    public const int DEFAULT_MATERIAL_ID = 0;
    public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/FillingParams/";
    public const string PREVIEW_TEXTURE_SUFFIX = "_preview";
    
    private Texture2D cachedWallPreviewTexture;
    private Texture2D cachedFloorPreviewTexture;
    
    public virtual ESurfaceFillingType GetSurfaceFillingType()
    {
        throw new System.NotImplementedException();
    }
    
    public virtual ScpSurface GetSurfaceToFillFromOriginSurface(ScpSurface surfaceFrom)
    {
        return surfaceFrom.GetRectOuterSurface(false);
    }

    /// <summary>
    /// The field initializer sets materialID to -1, but both constructors overwrite it with
    /// DEFAULT_MATERIAL_ID (0).
    /// </summary>
    public ScpSurfaceFillingParam_old()
    {
        id = -1;
        materialID = ScpSurfaceFillingParam_old.DEFAULT_MATERIAL_ID;
    }
    
    public ScpSurfaceFillingParam_old(string name)
    {
        id = -1;
        materialID = ScpSurfaceFillingParam_old.DEFAULT_MATERIAL_ID;
        this.name = name;
    }
    
    public string GetName()
    {
        return name;
    }

    public void SetName(string newName)
    {
        name = newName;
    }
    
    public int GetID()
    {
        return id;
    }
    
    public void SetID(int newID)
    {
        id = newID;
    }

    public int GetMaterialID()
    {
        return materialID;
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
    
    public Texture2D GetPreviewTexture(bool onWalls, bool onFloors)
    {
        // A resource that is not found leaves the cache null, so every later call tries the load
        // again.
        if(GetCorrespondingPreviewTexture(onWalls, onFloors) == null)
        {
            LoadPreviewTextures();
        }
        
        return GetCorrespondingPreviewTexture(onWalls, onFloors);
    }

    private Texture2D GetCorrespondingPreviewTexture(bool onWalls, bool onFloors)
    {
        // Walls take priority when both flags are true. With both flags false the result is null,
        // so GetPreviewTexture reloads on each such call.
        return onWalls ? cachedWallPreviewTexture : onFloors ? cachedFloorPreviewTexture : null;
    }
    
    public Sprite GetPreviewSprite(bool onWalls, bool onFloors)
    {
        Texture2D texture = GetPreviewTexture(onWalls, onFloors);
        
        if (texture == null)
        {
            return null;
        }
        
        // Creates a new Sprite on every call, covering the whole texture with a centered pivot.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// With name "Brick", ID 3 and walls only, this gives
    /// "ScreenShots/FillingParams/Brick_3_walls_preview". Setting both flags appends
    /// "_walls_floors".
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
        
        return ScpSurfaceFillingParam_old.PREVIEW_TEXTURE_PATH_FROM_RESOURCES + GetName() + "_" + GetID() + completedName + ScpSurfaceFillingParam_old.PREVIEW_TEXTURE_SUFFIX;
    }
    
    public void LoadPreviewTextures()
    {
        string wallPath = GetPreviewTexturePathFromResourcesWithoutFileExtension(true, false);
        string floorPath = GetPreviewTexturePathFromResourcesWithoutFileExtension(false, true);
        
        cachedWallPreviewTexture = Resources.Load<Texture2D>(wallPath);
        cachedFloorPreviewTexture = Resources.Load<Texture2D>(floorPath);
    }
}
