/*
 * A serializable library entry for one design: its prefab path, style and cached geometry (the
 * mesh bounds center relative to the root, and the bounds size), plus a preview texture that is
 * loaded lazily. LoadDesignPrefab always reads from the imported folder, so the two FromPrefabMesh
 * updaters change nothing until the prefab sits under Designs/Imported/. The FromInstance updaters
 * measure a live GameObject through GeometryHelper instead. GetDesignItem looks items up through
 * the ScpDesignItemLib held by ScpLibManager.
 */
using UnityEngine;
using System.Collections.Generic;

using Unity.VisualScripting;

[System.Serializable]
public class ScpDesignItem : ScpLibElement
{
    public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/DesignItemPreview/";
    public const string PREVIEW_TEXTURE_SUFFIX = "_preview";
    private Texture2D cachedPreviewTexture = null;

    public const string TO_IMPORT_DESIGN_PATH_FROM_RESOURCES = "Designs/ToImport/";
    public const string IMPORTED_DESIGN_PATH_FROM_RESOURCES = "Designs/Imported/";

    [SerializeField] private EScpDesignStyle designItemStyle;
    [SerializeField] private string designItemPrefabPath = "";

    // Cached data
    // Center
    [SerializeField] private Vector3 relativeBoundsCenter = Vector3.zero;
    /// <summary>Size of one prop</summary>
    [SerializeField] private Vector3 boundsSize = Vector3.one;


    /// <summary>
    /// Returns null in three cases: an id of -1 (no design), without touching the library; a
    /// missing library, via ?.; and an element that is not a ScpDesignItem, via as.
    /// </summary>
    public static ScpDesignItem GetDesignItem(int id)
    {
        if(id == -1)
        {
            return null;
        }
        ScpDesignItemLib designItemLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();

        return designItemLib?.GetLibElementByID(id) as ScpDesignItem;
    }

    public string GetDesignPrefabPath()
    {
        return designItemPrefabPath;
    }
    public void SetDesignPrefabPath(string prefabPath)
    {
        designItemPrefabPath = prefabPath;
    }
    /// <summary>
    /// The path is relative to a Resources folder and has no extension. For example, prefab path
    /// "Chair" loads "Designs/Imported/Chair". The result is null if no such prefab exists.
    /// </summary>
    public GameObject LoadDesignPrefab()
    {
        return Resources.Load<GameObject>(IMPORTED_DESIGN_PATH_FROM_RESOURCES + designItemPrefabPath);
    }
    public EScpDesignStyle GetDesignStyle()
    {
        return designItemStyle;
    }
    public void SetDesignStyle(EScpDesignStyle style)
    {
        this.designItemStyle = style;
    }

    public Vector3 GetRelativeBoundsCenter()
    {
        return relativeBoundsCenter;
    }
    public void SetRelativeBoundsCenter(Vector3 center)
    {
        relativeBoundsCenter = center;
    }
    public void UpdateRelativeBoundsCenterFromPrefabMesh()
    {        
        // Prefab
        GameObject prefab = LoadDesignPrefab();
        // Returns with the stored center unchanged when the prefab is not in the imported folder.
        if (prefab == null)
        {
            return;
        }

        // Mesh
        Bounds meshBounds = prefab.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;        
        // Only the first MeshFilter found among the prefab's children is used. The center of its
        // shared mesh bounds is passed through the root's InverseTransformPoint.
        relativeBoundsCenter = prefab.transform.InverseTransformPoint(meshBounds.center);
    }

    public void UpdateRelativeBoundsCenterFromInstance(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }

        // The center is converted into the instance's local space, so it describes an offset from
        // the root rather than a world position.
        Bounds bounds = GeometryHelper.GetObjectMeshBounds(instance);
        relativeBoundsCenter = instance.transform.InverseTransformPoint(bounds.center);
    }
    
    public Vector3 GetBoundsSize()
    {
        return boundsSize;
    }
    public void SetBoundsSize(Vector3 size)
    {
        boundsSize = size;
    }
    public void UpdateBoundsSizeFromPrefabMesh()
    {
        // Prefab
        GameObject prefab = LoadDesignPrefab();
        if (prefab == null)
        {
            return;
        }

        // Takes the raw bounds size of the first child mesh, in mesh units. No transform scale on
        // the prefab is applied.
        boundsSize = prefab.GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size;
    }

    public void UpdateBoundsSizeFromInstance(GameObject instance)
    {
        Bounds bounds = GeometryHelper.GetObjectMeshBounds(instance);
        boundsSize = bounds.size;
    }



    public string GetPreviewTexturePathFromResources()
    {
        // The path is keyed by ID, not name, so renaming keeps the preview. For example, ID 12
        // gives "ScreenShots/DesignItemPreview/12_preview".
        return PREVIEW_TEXTURE_PATH_FROM_RESOURCES + GetElementID() + PREVIEW_TEXTURE_SUFFIX;
    }
    public Texture2D GetPreviewTexture()
    {
        // The cache is filled on first use. While no texture exists, every call tries Resources
        // again.
        if (cachedPreviewTexture == null)
        {
            LoadPreviewTexture();
        }
        return cachedPreviewTexture;
    }
    /// <summary>
    /// Lets a freshly captured texture replace the cache without going through Resources.
    /// </summary>
    public void SetCachedPreviewTexture(Texture2D cachedPreviewTexture)
    {
        this.cachedPreviewTexture = cachedPreviewTexture;
    }
    private void LoadPreviewTexture()
    {
        cachedPreviewTexture = Resources.Load<Texture2D>(GetPreviewTexturePathFromResources());
    }

    public Sprite GetPreviewSprite()
    {
        Texture2D previewTexture = GetPreviewTexture();
        if(previewTexture == null)
        {
            return null;
        }

        // Each call builds a new Sprite covering the whole texture, with its pivot at the center.
        return Sprite.Create(GetPreviewTexture(), new Rect(0, 0, previewTexture.width, previewTexture.height), new Vector2(0.5f, 0.5f));
    }

    public static ScpDesignItem Create(int elementID, string designItemName, string designItemDescription, string designItemPrefabPath, List<int> designItemCategoryIDs, 
        EScpDesignStyle designItemStyle, Vector3 relativeBoundsCenter, Vector3 boundsSize)
    {
        return new ScpDesignItem(elementID, designItemName, designItemDescription, designItemPrefabPath, designItemCategoryIDs, designItemStyle, relativeBoundsCenter, boundsSize);
    }


    /// <summary>
    /// Name, description and category IDs are stored by the base ScpLibElement. This class keeps
    /// only the design-specific fields.
    /// </summary>
    public ScpDesignItem(int designItemID, string designItemName, string designItemDescription, string designItemPrefabPath, List<int> designItemCategoryIDs,
        EScpDesignStyle designItemStyle, Vector3 relativeBoundsCenter, Vector3 boundsSize) 
        : base(designItemID, designItemName, designItemDescription, designItemCategoryIDs)
    {       
        this.designItemPrefabPath = designItemPrefabPath;
        this.designItemStyle = designItemStyle;
        this.relativeBoundsCenter = relativeBoundsCenter;
        this.boundsSize = boundsSize;
    }
}
