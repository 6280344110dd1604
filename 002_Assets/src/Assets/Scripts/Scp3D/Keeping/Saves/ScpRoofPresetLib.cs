/*
 * Defines ScpRoofPreset, a library element that records how a roof looks: a surface filling
 * parameter ID, a texture rotation, two column preset IDs and a thickness, plus a preview image
 * loaded lazily from Resources. ScpRoofPresetLib holds the presets in a serialized list and
 * accepts only ScpRoofPreset elements for both adding and removing. Adding raises maxID to the
 * highest element ID seen, and GetSavedLib reloads the whole library from the JSON file named by
 * GetLibPath.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ScpRoofPreset : ScpLibElement
{
    [SerializeField]
    protected int roofSurfaceFillingParamID;
    [SerializeField]
    protected int roofSurfaceTextureRotation;
    [SerializeField]
    protected int borderColumnPresetID;
    [SerializeField]
    protected int inSurfaceEdgeColumnPresetID;
    [SerializeField]
    protected float roofThickness;

    /// <summary>
    /// Combined with the element ID and suffix, for example ID 7 gives
    /// "ScreenShots/RoofPreview/7_preview", a Resources path with no file extension.
    /// </summary>
    public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/RoofPreview/";
    public const string PREVIEW_TEXTURE_SUFFIX = "_preview";

    /// <summary>
    /// Private and not marked SerializeField, so Unity serialization skips it; it is filled either
    /// by GetPreviewTexture or by SetCachedPreviewTexture.
    /// </summary>
    private Texture2D cachedPreviewTexture;

    public const float DEFAULT_ROOF_THICKNESS = 0.05f;

    public int GetRoofSurfaceFillingParamID()
    {
        return roofSurfaceFillingParamID;
    }
    public void SetRoofSurfaceFillingParamID(int roofSurfaceFillingParamID)
    {
        this.roofSurfaceFillingParamID = roofSurfaceFillingParamID;
    }
    public int GetRoofSurfaceTextureRotation()
    {
        return roofSurfaceTextureRotation;
    }
    public void SetRoofSurfaceTextureRotation(int roofSurfaceTextureRotation)
    {
        this.roofSurfaceTextureRotation = roofSurfaceTextureRotation;
    }

    public int GetBorderColumnPresetID()
    {
        return borderColumnPresetID;
    }
    public void SetBorderColumnPresetID(int borderColumnPresetID)
    {
        this.borderColumnPresetID = borderColumnPresetID;
    }
    public int GetInSurfaceEdgeColumnPresetID()
    {
        return inSurfaceEdgeColumnPresetID;
    }
    public void SetInSurfaceEdgeColumnPresetID(int inSurfaceEdgeColumnPresetID)
    {
        this.inSurfaceEdgeColumnPresetID = inSurfaceEdgeColumnPresetID;
    }

    public float GetRoofThickness()
    {
        return roofThickness;
    }
    public void SetRoofThickness(float roofThickness)
    {
        this.roofThickness = roofThickness;
    }

    public string GetPreviewTexturePathFromResources()
    {
        return PREVIEW_TEXTURE_PATH_FROM_RESOURCES + GetElementID() + PREVIEW_TEXTURE_SUFFIX;
    }
    /// <summary>
    /// If Resources.Load finds nothing the cache stays null, so every later call tries the load
    /// again.
    /// </summary>
    public Texture2D GetPreviewTexture()
    {
        if (cachedPreviewTexture == null)
        {
            LoadPreviewTexture();
        }
        return cachedPreviewTexture;
    }
    public void SetCachedPreviewTexture(Texture2D cachedPreviewTexture)
    {
        this.cachedPreviewTexture = cachedPreviewTexture;
    }
    private void LoadPreviewTexture()
    {
        cachedPreviewTexture = Resources.Load<Texture2D>(GetPreviewTexturePathFromResources());
    }
    /// <summary>
    /// Builds a new Sprite on each call, covering the whole texture with its pivot at the centre;
    /// returns null when no preview texture can be loaded.
    /// </summary>
    public Sprite GetPreviewSprite()
    {
        Texture2D previewTexture = GetPreviewTexture();
        if (previewTexture == null)
        {
            return null;
        }
        return Sprite.Create(previewTexture, new Rect(0, 0, previewTexture.width, previewTexture.height), new Vector2(0.5f, 0.5f));
    }

    public ScpRoofPreset(int entityID, string name, string description, List<int> categories, int roofSurfaceFillingParamID, int roofSurfaceTextureRotation, int borderColumnPresetID, int inSurfaceEdgeColumnPresetID, float roofThickness) : base(entityID, name, description, categories)
    {
        this.roofSurfaceFillingParamID = roofSurfaceFillingParamID;
        this.roofSurfaceTextureRotation = roofSurfaceTextureRotation;
        this.borderColumnPresetID = borderColumnPresetID;
        this.inSurfaceEdgeColumnPresetID = inSurfaceEdgeColumnPresetID;
        this.roofThickness = roofThickness;
    }
}
public class ScpRoofPresetLib : ScpLib
{
    [SerializeField]
    private List<ScpRoofPreset> roofPresets = new List<ScpRoofPreset>();

    public override string GetLibPath()
    {
        return "Assets/Resources/Save/RoofPresetLib.json";
    }
    /// <summary>
    /// Also used by RemoveLibElement as a type guard, so elements of other types are ignored by
    /// both add and remove.
    /// </summary>
    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpRoofPreset;
    }

    /// <summary>
    /// ConvertAll returns a new list, so adding to or removing from the result does not change
    /// roofPresets, though the preset objects themselves are shared.
    /// </summary>
    public override List<ScpLibElement> GetLibElements()
    {
        return roofPresets.ConvertAll<ScpLibElement>(x => x);
    }
    /// <summary>
    /// The explicit cast throws InvalidCastException if any element is not an ScpRoofPreset.
    /// </summary>
    public override void SetLibElements(List<ScpLibElement> elements)
    {
        roofPresets = elements.ConvertAll<ScpRoofPreset>(x => (ScpRoofPreset)x);
    }

    /// <summary>
    /// maxID only ever grows: with maxID 4, adding ID 9 sets it to 9, and then adding ID 2 leaves
    /// it at 9; no check is made for an ID already in the list.
    /// </summary>
    public override void AddLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }

        int otherElementID = libElementItem.GetElementID();
        if (otherElementID > maxID)
        {
            maxID = otherElementID;
        }

        roofPresets.Add(libElementItem as ScpRoofPreset);
    }

    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }

        // List.Remove drops the first preset that is equal to the argument.
        if (libElementItem is ScpRoofPreset roofPreset)
        {
            if (roofPresets.Contains(roofPreset))
            {
                roofPresets.Remove(roofPreset);
            }
        }
    }

    public List<ScpRoofPreset> GetRoofPresets()
    {
        return roofPresets;
    }

    protected override ScpLib GetSavedLib()
    {
        // The saved copy is read from the same path that GetLibPath returns.
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpRoofPresetLib>(GetLibPath());
    }
}
