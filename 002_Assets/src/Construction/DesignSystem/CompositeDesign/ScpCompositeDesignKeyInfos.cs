/*
 * Holds the serializable description of one composite design: its library identity (ID, name,
 * description, category IDs, seed), an optional size box, and arrays of key infos for
 * sub-segments, design spawners, three kinds of columns, surface objects and entity links.
 * GetAllEntityIDs and ApplyEntityIDRedirector walk the same children in the same order and skip
 * null parts, so the IDs gathered are the IDs that get remapped. Both Create overloads end in
 * SetProperties, which turns null child arrays into empty ones, and then call Initialize. The
 * instance overload first scales the positional children by the inverse of the instance's box
 * size. Preview textures are loaded from Resources by a path built from the design ID and preview
 * type, and each one found is cached per type.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using Unity.VisualScripting;
using UnityEngine;

[Serializable]
public class ScpCompositeDesignKeyInfos : ScpEntityKeyInfos
{
    /// <summary>
    /// -1 means the design has no library ID yet; ScpCompositeDesignLib.AddCompositeDesign replaces
    /// -1 with the next ID after its maxID.
    /// </summary>
    [SerializeField] private int compositeDesignID = -1;
    [SerializeField] private string compositeDesignName = "";
    [SerializeField] private string compositeDesignDescription = "";
    /// <summary>
    /// Read by the library displayer's category filter; a design with an empty list is dropped
    /// whenever any category filter is active.
    /// </summary>
    [SerializeField] private List<int> designCategoryIDs = new List<int>();
    [SerializeField] private int generationSeed = -1;

    /// <summary>
    /// May be null; GetAllEntityIDs and ApplyEntityIDRedirector skip it in that case, but
    /// GetAllEntityKeyInfos still adds the null entry.
    /// </summary>
    [SerializeField] private ScpSizeBoxKeyInfos sizeBoxKeyInfos;

    public const float DEFAULT_BOX_SIZE = 2;

    [SerializeField] private ScpCompositeSegmentKeyInfos[] subSegmentsKeyInfos;

    [SerializeField] private ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos;

    [SerializeField] private ScpDesignSpawnerKeyInfos[] designSpawnersKeyInfos;

    [SerializeField] private ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos;
    [SerializeField] private ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos;
    [SerializeField] private ScpChainedColumnKeyInfos[] chainedColumnsKeyInfos;

    [SerializeField] private ScpEntityLink2KeyInfos[] entityLink2KeyInfos;

    /// <summary>
    /// The path is relative to a Resources folder and has no file extension, which is the form
    /// Resources.Load takes.
    /// </summary>
    private const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/CompositeDesigns/";
    private const string PREVIEW_TEXTURE_SUFFIX = "_preview";

    /// <summary>
    /// Not marked for serialization, so GetPreviewTexture recreates it when it is null. Only
    /// successful loads are stored, so a missing texture is searched for again on every request.
    /// </summary>
    private Dictionary<ECompositeDesignPreviewType, Texture2D> cachedPreviewTexture = new Dictionary<ECompositeDesignPreviewType, Texture2D>();

    #region Getters / Setters

    public int GetCompositeDesignID()
    {
        return compositeDesignID;
    }

    public void SetCompositeDesignID(int id)
    {
        compositeDesignID = id;
    }

    public string GetCompositeDesignName()
    {
        return compositeDesignName;
    }

    public void SetCompositeDesignName(string name)
    {
        compositeDesignName = name;
    }

    public string GetCompositeDesignDescription()
    {
        return compositeDesignDescription;
    }

    public void SetCompositeDesignDescription(string description)
    {
        compositeDesignDescription = description;
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that edits it changes this design's
    /// categories.
    /// </summary>
    public List<int> GetDesignCategoryIDs()
    {
        return designCategoryIDs;
    }

    /// <summary>
    /// Stores the caller's list reference; later edits to that list show up here.
    /// </summary>
    public void SetDesignCategoryIDs(List<int> categoryIDs)
    {
        designCategoryIDs = categoryIDs;
    }

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public void SetGenerationSeed(int seed)
    {
        generationSeed = seed;
    }

    /// <summary>
    /// Writes the inherited entityID field directly; Create uses it when it refills an existing
    /// object.
    /// </summary>
    public void SetEntityID(int id)
    {
        entityID = id;
    }

    /// <summary>
    /// Collects IDs in a fixed order: size box, sub-segments, spawners, simple, linked and chained
    /// columns, surface objects, then entity links. Each child supplies its own IDs and repeats are
    /// kept. This object's own entityID is not added here. A null array contributes nothing.
    /// </summary>
    public override List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new List<int>();
        if (sizeBoxKeyInfos != null)
        {
            entityIDs.AddRange(sizeBoxKeyInfos.GetAllEntityIDs());
        }

        if (subSegmentsKeyInfos != null)
        {
            foreach (var subSegmentsKeyInfo in subSegmentsKeyInfos)
            {
                entityIDs.AddRange(subSegmentsKeyInfo.GetAllEntityIDs());
            }
        }

        if (designSpawnersKeyInfos != null)
        {
            foreach (var designSpawnersKeyInfo in designSpawnersKeyInfos)
            {
                entityIDs.AddRange(designSpawnersKeyInfo.GetAllEntityIDs());
            }
        }

        if (simpleColumnsKeyInfos != null)
        {
            foreach (var simpleColumnsKeyInfo in simpleColumnsKeyInfos)
            {
                entityIDs.AddRange(simpleColumnsKeyInfo.GetAllEntityIDs());
            }
        }

        if (linkedColumnsKeyInfos != null)
        {
            foreach (var linkedColumnsKeyInfo in linkedColumnsKeyInfos)
            {
                entityIDs.AddRange(linkedColumnsKeyInfo.GetAllEntityIDs());
            }
        }

        if (chainedColumnsKeyInfos != null)
        {
            foreach (var chainedColumnsKeyInfo in chainedColumnsKeyInfos)
            {
                entityIDs.AddRange(chainedColumnsKeyInfo.GetAllEntityIDs());
            }
        }

        if (surfaceObjectsKeyInfos != null)
        {
            foreach (var surfaceObjectKeyInfo in surfaceObjectsKeyInfos)
            {
                entityIDs.AddRange(surfaceObjectKeyInfo.GetAllEntityIDs());
            }
        }

        if (entityLink2KeyInfos != null)
        {
            foreach (var entityLink2KeyInfo in entityLink2KeyInfos)
            {
                entityIDs.AddRange(entityLink2KeyInfo.GetAllEntityIDs());
            }
        }

        return entityIDs;
    }

    /// <summary>
    /// Passes the same redirector to every child in the same order that GetAllEntityIDs uses, so
    /// every ID that was gathered gets remapped.
    /// </summary>
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        if (sizeBoxKeyInfos != null)
        {
            sizeBoxKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        if (subSegmentsKeyInfos != null)
        {
            foreach (var subSegmentsKeyInfo in subSegmentsKeyInfos)
            {
                subSegmentsKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (designSpawnersKeyInfos != null)
        {
            foreach (var designSpawnersKeyInfo in designSpawnersKeyInfos)
            {
                designSpawnersKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (simpleColumnsKeyInfos != null)
        {
            foreach (var simpleColumnsKeyInfo in simpleColumnsKeyInfos)
            {
                simpleColumnsKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (linkedColumnsKeyInfos != null)
        {
            foreach (var linkedColumnsKeyInfo in linkedColumnsKeyInfos)
            {
                linkedColumnsKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (chainedColumnsKeyInfos != null)
        {
            foreach (var chainedColumnsKeyInfo in chainedColumnsKeyInfos)
            {
                chainedColumnsKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (surfaceObjectsKeyInfos != null)
        {
            foreach (var surfaceObjectKeyInfo in surfaceObjectsKeyInfos)
            {
                surfaceObjectKeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        if (entityLink2KeyInfos != null)
        {
            foreach (var entityLink2KeyInfo in entityLink2KeyInfos)
            {
                entityLink2KeyInfo.ApplyEntityIDRedirector(entityIDRedirectors);
            }
        }

        // The base call comes after the children and applies the redirector to whatever the base
        // class stores for this object.
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public ScpSizeBoxKeyInfos GetSizeBoxKeyInfos()
    {
        return sizeBoxKeyInfos;
    }

    public void SetSizeBoxKeyInfos(ScpSizeBoxKeyInfos sizeBoxKeyInfos)
    {
        this.sizeBoxKeyInfos = sizeBoxKeyInfos;
    }

    public ScpCompositeSegmentKeyInfos[] GetSubSegmentsKeyInfos()
    {
        return subSegmentsKeyInfos;
    }

    public void SetSubSegmentsKeyInfos(ScpCompositeSegmentKeyInfos[] subSegmentsKeyInfos)
    {
        this.subSegmentsKeyInfos = subSegmentsKeyInfos;
    }

    public ScpDesignSpawnerKeyInfos[] GetDesignSpawnersKeyInfos()
    {
        return designSpawnersKeyInfos;
    }

    public void SetDesignSpawnersKeyInfos(ScpDesignSpawnerKeyInfos[] designSpawnersKeyInfos)
    {
        this.designSpawnersKeyInfos = designSpawnersKeyInfos;
    }

    public ScpSimpleColumnKeyInfos[] GetSimpleColumnsKeyInfos()
    {
        return simpleColumnsKeyInfos;
    }

    public void SetSimpleColumnsKeyInfos(ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos)
    {
        this.simpleColumnsKeyInfos = simpleColumnsKeyInfos;
    }

    public ScpLinkedColumnKeyInfos[] GetLinkedColumnsKeyInfos()
    {
        return linkedColumnsKeyInfos;
    }

    public void SetLinkedColumnsKeyInfos(ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos)
    {
        this.linkedColumnsKeyInfos = linkedColumnsKeyInfos;
    }

    public ScpChainedColumnKeyInfos[] GetChainedColumnsKeyInfos()
    {
        return chainedColumnsKeyInfos;
    }

    public void SetChainedColumnsKeyInfos(ScpChainedColumnKeyInfos[] chainedColumnsKeyInfos)
    {
        this.chainedColumnsKeyInfos = chainedColumnsKeyInfos;
    }

    public ScpSurfaceObjectKeyInfos[] GetSurfaceObjectsKeyInfos()
    {
        return surfaceObjectsKeyInfos;
    }

    public void SetSurfaceObjectsKeyInfos(ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos)
    {
        this.surfaceObjectsKeyInfos = surfaceObjectsKeyInfos;
    }

    

    /// <summary>
    /// Unlike the other array getters, this one returns an empty array instead of null, so callers
    /// can iterate the result without checking it.
    /// </summary>
    public ScpEntityLink2KeyInfos[] GetAllEntityLink2KeyInfos()
    {
        return entityLink2KeyInfos ?? new ScpEntityLink2KeyInfos[0];
    }

    public void SetEntityLink2KeyInfos(ScpEntityLink2KeyInfos[] entityLink2KeyInfos)
    {
        this.entityLink2KeyInfos = entityLink2KeyInfos;
    }

    #endregion
    
    /// <summary>
    /// Flattens the size box and every child key info into one list, in the same order as
    /// GetAllEntityIDs. AddRange throws on a null array, so the arrays are expected to be non-null,
    /// which SetProperties guarantees. The size box is added even when it is null.
    /// </summary>
    public List<ScpEntityKeyInfos> GetAllEntityKeyInfos()
    {
        List<ScpEntityKeyInfos> entityKeyInfos = new List<ScpEntityKeyInfos>();
        entityKeyInfos.Add(GetSizeBoxKeyInfos());
        entityKeyInfos.AddRange(GetSubSegmentsKeyInfos());
        entityKeyInfos.AddRange(GetDesignSpawnersKeyInfos());
        entityKeyInfos.AddRange(GetSimpleColumnsKeyInfos());
        entityKeyInfos.AddRange(GetLinkedColumnsKeyInfos());
        entityKeyInfos.AddRange(GetChainedColumnsKeyInfos());
        entityKeyInfos.AddRange(GetSurfaceObjectsKeyInfos());
        entityKeyInfos.AddRange(GetAllEntityLink2KeyInfos());
        return entityKeyInfos;
    }

    #region Preview Texture

    /// <summary>
    /// Example: with ID 12 and WINDOW the path is
    /// "ScreenShots/CompositeDesigns/CD_12_window_preview". An enum value that no case matches
    /// leaves the infix empty, which gives "…/CD_12_preview".
    /// </summary>
    public string GetPreviewTexturePathFromRessources(ECompositeDesignPreviewType previewType)
    {
        string subTypeName = "";
        switch (previewType)
        {
            case ECompositeDesignPreviewType.NORMAL:
                subTypeName = "_normal";
                break;
            case ECompositeDesignPreviewType.WINDOW:
                subTypeName = "_window";
                break;
            case ECompositeDesignPreviewType.DOOR:
                subTypeName = "_door";
                break;
        }

        return PREVIEW_TEXTURE_PATH_FROM_RESOURCES + "CD_" + GetCompositeDesignID().ToString() + subTypeName +
               PREVIEW_TEXTURE_SUFFIX;
    }

    /// <summary>
    /// On a cache hit the texture is returned without calling Resources.Load. On a miss,
    /// LoadPreviewTexture loads it and caches it if it was found.
    /// </summary>
    public Texture2D GetPreviewTexture(ECompositeDesignPreviewType previewType)
    {
        if (cachedPreviewTexture == null)
        {
            cachedPreviewTexture = new Dictionary<ECompositeDesignPreviewType, Texture2D>();
        }

        if (cachedPreviewTexture.ContainsKey(previewType))
        {
            return cachedPreviewTexture[previewType];
        }

        return LoadPreviewTexture(previewType);
    }

    /// <summary>
    /// Builds a new Sprite on every call, covering the whole texture with its pivot at the centre
    /// (0.5, 0.5). The sprite is not cached; a missing texture gives null.
    /// </summary>
    public Sprite GetPreviewSprite(ECompositeDesignPreviewType previewType)
    {
        Texture2D previewTexture = GetPreviewTexture(previewType);
        if (previewTexture == null)
        {
            return null;
        }

        return Sprite.Create(previewTexture,
            new Rect(0, 0, previewTexture.width, previewTexture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Calling this directly always goes to Resources and overwrites the cached entry when a
    /// texture is found. A null result leaves any earlier cached texture in place.
    /// </summary>
    public Texture2D LoadPreviewTexture(ECompositeDesignPreviewType previewType)
    {
        Texture2D previewTexture =
            Resources.Load<Texture2D>(GetPreviewTexturePathFromRessources(previewType));
        if (previewTexture != null)
        {
            cachedPreviewTexture[previewType] = previewTexture;
        }
        return previewTexture;
    }

    #endregion

    /// <summary>
    /// Only the entity ID and the base settings are set here; the other fields keep their
    /// initializers until SetProperties fills them.
    /// </summary>
    public ScpCompositeDesignKeyInfos(int entityID) : base(entityID, -1, false)
    {
        // Do nothing
    }

    /// <summary>
    /// Creates a new object with design ID -1, so a library will assign it an ID when it is added.
    /// The size box is built from Vector3.one and Vector3.zero, and every child array is null,
    /// which SetProperties turns into an empty array.
    /// </summary>
    public static ScpCompositeDesignKeyInfos CreateEmpty()
    {
        return Create(null, -1, -1, "New Composite Design", "", new List<int>(), -1, ScpSizeBoxKeyInfos.Create(-1, -1, Vector3.one, Vector3.zero), null, null,
            null, null, null, null, null);
    }
    
    /// <summary>
    /// When an existing object is given, that same object is changed and returned, so every holder
    /// of the reference sees the new data. Every field, including each child array, is overwritten.
    /// The steps run in order: entity ID, then SetProperties, then Initialize.
    /// </summary>
    public static ScpCompositeDesignKeyInfos Create(ScpCompositeDesignKeyInfos existingCompositeDesign, int entityID, int compositeDesignID,
        string compositeDesignName,
        string compositeDesignDescription, List<int> designCategoryIDs, int generationSeed,
        ScpSizeBoxKeyInfos sizeBoxKeyInfos,
        ScpEntityLink2KeyInfos[] entityLink2KeyInfos,
        ScpCompositeSegmentKeyInfos[] subSegmentsKeyInfos,
        ScpDesignSpawnerKeyInfos[] designSpawnersKeyInfos,
        ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos,
        ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos,
        ScpChainedColumnKeyInfos[] chainedColumnsKeyInfos,
        ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos)
        
    {
        if (existingCompositeDesign == null)
        {
            existingCompositeDesign = new ScpCompositeDesignKeyInfos(entityID);
        }
        else
        {
            existingCompositeDesign.SetEntityID(entityID);
        }

        existingCompositeDesign.SetProperties(compositeDesignID, compositeDesignName, compositeDesignDescription,
            designCategoryIDs, generationSeed, sizeBoxKeyInfos, entityLink2KeyInfos, 
            subSegmentsKeyInfos, designSpawnersKeyInfos, simpleColumnsKeyInfos,
            linkedColumnsKeyInfos, chainedColumnsKeyInfos, surfaceObjectsKeyInfos);

        existingCompositeDesign.Initialize();
        return existingCompositeDesign;
    }

    /// <summary>
    /// Copies the identity fields from the instance's source design; the category list is shared by
    /// reference, not copied. The box, links and children are read from the instance itself.
    /// </summary>
    public static ScpCompositeDesignKeyInfos Create(ScpCompositeDesignKeyInfos existingCompositeDesign, ScpCompositeDesignInstance compositeDesignInstance)
    {
        ScpCompositeDesignKeyInfos compositeDesign = compositeDesignInstance.GetCompositeDesign();
        int compositeDesignID = compositeDesign.GetCompositeDesignID();
        string compositeDesignName = compositeDesign.GetCompositeDesignName();
        string compositeDesignDescription = compositeDesign.GetCompositeDesignDescription();
        List<int> designCategoryIDs = compositeDesign.GetDesignCategoryIDs();
        int generationSeed = compositeDesign.GetGenerationSeed();
        
        ScpSizeBoxKeyInfos sizeBoxKeyInfos = compositeDesignInstance.GetSizeBoxKeyInfos();
        Vector3 previousBoxSize = sizeBoxKeyInfos.GetBoxSize();
        // Divides each axis separately: a box of (2, 4, 1) gives (0.5, 0.25, 1). This scale goes
        // only to the sub-segment, spawner, simple column and surface object getters. The linked
        // columns, chained columns and entity links are taken without it.
        Vector3 normalizeBoxSize = new Vector3(1 / previousBoxSize.x, 1 / previousBoxSize.y, 1 / previousBoxSize.z);
        ScpEntityLink2KeyInfos[] entityLink2KeyInfos = compositeDesignInstance.GetAllEntityLink2KeyInfos();
        ScpCompositeSegmentKeyInfos[] subSegmentsKeyInfos = compositeDesignInstance.GetSubSegmentsKeyInfos(normalizeBoxSize);
        ScpDesignSpawnerKeyInfos[] designSpawnersKeyInfos = compositeDesignInstance.GetSubDesignSpawnersKeyInfos(normalizeBoxSize);
        ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos = compositeDesignInstance.GetSubSimpleColumnsKeyInfos(normalizeBoxSize);
        ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos = compositeDesignInstance.GetSubLinkedColumnsKeyInfos();
        ScpChainedColumnKeyInfos[] chainedColumnsKeyInfos = compositeDesignInstance.GetSubChainedColumnsKeyInfos();
        ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos = compositeDesignInstance.GetSubSurfaceObjectsKeyInfos(normalizeBoxSize);
        
        return Create(existingCompositeDesign, compositeDesignInstance.GetEntityID(), compositeDesignID,
            compositeDesignName, compositeDesignDescription, designCategoryIDs, generationSeed, sizeBoxKeyInfos, entityLink2KeyInfos,
            subSegmentsKeyInfos, designSpawnersKeyInfos, simpleColumnsKeyInfos, linkedColumnsKeyInfos, chainedColumnsKeyInfos, surfaceObjectsKeyInfos);
    }

    /// <summary>
    /// Stores references to the given list and arrays without copying them. Each null array becomes
    /// the shared Array.Empty instance, so the array getters never return null after this runs. The
    /// size box is allowed to stay null.
    /// </summary>
    public void SetProperties(int compositeDesignID, string compositeDesignName, string compositeDesignDescription,
        List<int> designCategoryIDs, int generationSeed, ScpSizeBoxKeyInfos sizeBoxKeyInfos = null,
        ScpEntityLink2KeyInfos[] entityLink2KeyInfos = null, ScpCompositeSegmentKeyInfos[] subSegmentsKeyInfos = null,
        ScpDesignSpawnerKeyInfos[] designSpawnersKeyInfos = null,
        ScpSimpleColumnKeyInfos[] simpleColumnsKeyInfos = null,
        ScpLinkedColumnKeyInfos[] linkedColumnsKeyInfos = null, 
        ScpChainedColumnKeyInfos[] chainedColumnsKeyInfos = null, ScpSurfaceObjectKeyInfos[] surfaceObjectsKeyInfos = null)
    {
        this.compositeDesignID = compositeDesignID;
        this.compositeDesignName = compositeDesignName;
        this.compositeDesignDescription = compositeDesignDescription;
        this.designCategoryIDs = designCategoryIDs;
        this.generationSeed = generationSeed;
        this.sizeBoxKeyInfos = sizeBoxKeyInfos;

        this.entityLink2KeyInfos = entityLink2KeyInfos ?? Array.Empty<ScpEntityLink2KeyInfos>();
        this.subSegmentsKeyInfos = subSegmentsKeyInfos ?? Array.Empty<ScpCompositeSegmentKeyInfos>();
        this.designSpawnersKeyInfos = designSpawnersKeyInfos ?? Array.Empty<ScpDesignSpawnerKeyInfos>();
        this.simpleColumnsKeyInfos = simpleColumnsKeyInfos ?? Array.Empty<ScpSimpleColumnKeyInfos>();
        this.linkedColumnsKeyInfos = linkedColumnsKeyInfos ?? Array.Empty<ScpLinkedColumnKeyInfos>();
        this.chainedColumnsKeyInfos = chainedColumnsKeyInfos ?? Array.Empty<ScpChainedColumnKeyInfos>();
        this.surfaceObjectsKeyInfos = surfaceObjectsKeyInfos ?? Array.Empty<ScpSurfaceObjectKeyInfos>();
    }

    public void Initialize()
    {
        
    }
}
