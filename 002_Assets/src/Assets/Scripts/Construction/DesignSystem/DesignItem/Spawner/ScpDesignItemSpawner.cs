/*
 * Places one library design item's prefab as a child of this spawner, positions it from either an
 * origin anchor or a main segment, and scales the spawner so the item's bounds match a desired
 * local size. Every static CreateEmpty and Create overload ends in the full Create. That Create
 * fills a factory params object, and ScpDesignItemSpawnerFactory builds the entity and then calls
 * SetDesignItem. SetDesignItem only spawns and refreshes once the spawner reports it has been
 * initialized; before that it just stores the item. SpawnDesignInstance replaces any existing
 * instance and then calls UpdateSpawner, which in turn spawns the instance itself whenever it is
 * missing.
 */
using UnityEngine;
using ByteCobra.Logging;

public class ScpDesignItemSpawner : ScpDesignSpawner
{
    /// <summary>
    /// The item currently shown; while it is null nothing is spawned and UpdateSpawner stops right
    /// after the base update.
    /// </summary>
    private ScpDesignItem designItem;
    public ScpDesignItem GetDesignItem()
    {
        return designItem;
    }

    public void SetDesignItem(ScpDesignItem newDesignItem)
    {
        designItem = newDesignItem;
        // Before initialization the item is only stored; the prefab appears on a later
        // UpdateSpawner, which spawns whenever no instance exists.
        if (!HasBeenInitialized())
        {
            return;
        }

        // SpawnDesignInstance deletes the previous instance first, so switching items replaces the
        // prefab instead of stacking a second one.
        SpawnDesignInstance();
        RefreshUI();
    }

    /// <summary>
    /// UpdateSpawner negates this value and uses it as the instance's local position, which puts
    /// the item's bounds center on the spawner pivot; with no item there is no offset.
    /// </summary>
    public override Vector3 GetOriginRelativeCoords()
    {
        if (designItem == null)
        {
            return Vector3.zero;
        }

        return designItem.GetRelativeBoundsCenter();
    }

    public override EToolName GetToolName()
    {
        return EToolName.DESIGN_ITEM_SPAWNER;
    }

    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpDesignItemSpawnerInspectorDescriptor(this);
    }

    /// <summary>
    /// Anchor-based spawner with no item, zero desired size, identity rotation and generation seed
    /// -1.
    /// </summary>
    public static ScpDesignItemSpawner CreateEmpty(Vector3 anchorPosition, ScpMBEntity parentEntity = null,
        ScpMBEntity worldPointOriginTransformEntity = null)
    {
        var originAnchor = ScpWorldPoint.CreateWorld(anchorPosition, worldPointOriginTransformEntity, worldPointOriginTransformEntity);
        return Create(null, parentEntity, null, originAnchor,
            null, Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// Segment-based variant: the segment between the two points drives placement, and no anchor is
    /// passed.
    /// </summary>
    public static ScpDesignItemSpawner CreateEmpty(Vector3 mainSegmentPoinAPosition, Vector3 mainSegmentPointBPosition,
        ScpMBEntity parentEntity = null, ScpMBEntity worldPointOriginTransformEntity = null)
    {
        var mainSegment = Scp3DSegment.CreateEmpty(parentEntity, worldPointOriginTransformEntity, mainSegmentPoinAPosition, mainSegmentPointBPosition);
        return Create(null, parentEntity, null, null, mainSegment,
            Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// Create an empty spawner with empty segment (so no position until updated) or an empty position (two options)
    /// </summary>
    public static ScpDesignItemSpawner CreateEmpty(ScpMBEntity parentEntity, ScpMBEntity worldPointOriginTransformEntity,
        bool hasMainSegment)
    {
        // Exactly one of the two is created; the other stays null, so the spawner is driven by
        // either a segment or an anchor.
        Scp3DSegment mainSegment = null;
        ScpWorldPoint originAnchor = null;
        if (hasMainSegment)
        {
            mainSegment = Scp3DSegment.CreateEmpty(null, worldPointOriginTransformEntity);
        }
        else
        {
            originAnchor = ScpWorldPoint.CreateEmpty(worldPointOriginTransformEntity, worldPointOriginTransformEntity);
        }

        return Create(null, parentEntity, null, originAnchor,
            mainSegment, Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// Segment overload: passes no anchor and a zero desired size, and takes the generation seed as
    /// its last parameter rather than before isPreview.
    /// </summary>
    public static ScpDesignItemSpawner Create(ScpDesignItemSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpDesignItem designItem,
        Scp3DSegment mainSegment, Quaternion desiredRotation, bool isPreview = false, int entityID = -1,
        bool shouldRegisterEntity = false, int generationSeed = -1)
    {
        return Create(existingSpawner, parentEntity, designItem, null, mainSegment, Vector3.zero,
            desiredRotation, generationSeed, isPreview, entityID, shouldRegisterEntity);
    }

    public static ScpDesignItemSpawner Create(ScpDesignItemSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpDesignItem designItem,
        ScpWorldPoint originAnchor, Vector3 desiredSize, Quaternion desiredRotation, int generationSeed,
        bool isPreview = false, int entityID = -1, bool shouldRegisterEntity = false)
    {
        return Create(existingSpawner, parentEntity, designItem, originAnchor, null, desiredSize,
            desiredRotation, generationSeed, isPreview, entityID, shouldRegisterEntity);
    }

    public static ScpDesignItemSpawner Create(ScpDesignItemSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpDesignItem designItem,
        ScpWorldPoint originAnchor, Scp3DSegment mainSegent, Vector3 desiredSize, Quaternion desiredRotation,
        int generationSeed, bool isPreview = false, int entityID = -1, bool shouldRegisterEntity = false)
    {
        // Nullable item, anchor and segment are wrapped in optional holders, and existingSpawner
        // is handed to the factory as existingEntity.
        var designItemSpawnerFactory =
            new ScpDesignItemSpawnerFactory(new ScpDesignItemSpawnerFactoryParams
                {
                    existingEntity = existingSpawner,
                    entityID = entityID,
                    parentEntity = parentEntity,
                    bIsPreview = isPreview,
                    shouldRegisterEntity = shouldRegisterEntity,
                    generationSeed = generationSeed,
                    originAnchor = new ScpOptionalWorldPoint(originAnchor),
                    mainSegment =
                        new ScpOptional3DSegment(mainSegent),
                    desiredLocalSize = desiredSize,
                    desiredLocalRotation = desiredRotation,
                    designItem = new ScpOptionalDesignItem(designItem)
                }
            );
        return designItemSpawnerFactory.CreateEntity();
    }

    public void SetProperties(
        ScpMBEntity parentEntity,
        ScpDesignItem designItem,
        ScpWorldPoint originAnchor,
        Scp3DSegment mainSegment,
        Vector3 designItemSize,
        Quaternion designItemRotation,
        int generationSeed,
        bool isPreview,
        bool shouldRegisterEntity)
    {
        // The item is assigned directly, without spawning, before the base properties are applied.
        this.designItem = designItem;
        SetProperties(parentEntity, originAnchor, mainSegment, designItemSize, designItemRotation, generationSeed,
            isPreview, shouldRegisterEntity);
    }

    public override void DeleteDesignInstance()
    {
        if (designInstanceGO == null)
        {
            return;
        }

        // Application.isEditor is also true in play mode inside the editor, so DestroyImmediate is
        // used there; Destroy is deferred and cannot be used in edit mode.
        if (Application.isEditor)
        {
            Object.DestroyImmediate(designInstanceGO);
        }
        else
        {
            Object.Destroy(designInstanceGO);
        }

        // Clearing the reference lets the null checks in UpdateSpawner and SpawnDesignInstance see
        // that there is no instance, even while a deferred Destroy has not yet run.
        designInstanceGO = null;
    }

    public override void SpawnDesignInstance()
    {
        if (designItem == null)
        {
            return;
        }

        DeleteDesignInstance();

        // If this fails, the spawner is left with no instance, because the old one has already
        // been deleted.
        GameObject designItemPrefab = designItem.LoadDesignPrefab();
        if (designItemPrefab == null)
        {
            Log.Warning("ScpDesignItemSpawner.SpawnDesignItemInstance() : designItemPrefab is null");
            return;
        }

        // The prefab is parented to the spawner so that the position, rotation and scale set in
        // UpdateSpawner carry over to it.
        designInstanceGO = Object.Instantiate(designItemPrefab, Vector3.zero,
            Quaternion.identity, transform);

        designInstanceGO.transform.localRotation = Quaternion.identity;
        // Shifts the prefab so its bounds center sits on the spawner origin; for example, a center
        // of (0,1,0) gives a local position of (0,-1,0).
        designInstanceGO.transform.localPosition = -designItem.GetRelativeBoundsCenter();
        designInstanceGO.name = designItem.GetElementName();
        // Colliders are enabled only when the spawner is not a preview.
        designInstanceGO.EnableColliders(!IsPreview(), dynamicRecursive:true);
        
        // designInstanceGO is already set here, so UpdateSpawner does not call SpawnDesignInstance
        // again.
        UpdateSpawner();
    }

    public override void ChangeDesign(int designID)
    {
        // A missing ID, or an element that is not a ScpDesignItem, gives null; the current item is
        // then kept and only a warning is logged.
        var objectLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        var newDesignItem = objectLib.GetLibElementByID(designID) as ScpDesignItem;
        if (newDesignItem == null)
        {
            Log.Warning("ScpDesignItemSpawner.ChangeDesign() : newDesignItem is null");
            return;
        }
        
        SetDesignItem(newDesignItem);
    }

    public override void UpdateSpawner()
    {
        ScpProfiler.StartMeasurement("Update design item spawner", EMeasurementMode.COUNT);
        ScpProfiler.EndCurrentMeasurement();

        base.UpdateSpawner();

        if (designItem == null)
        {
            return;
        }

        Vector3 worldPos = GetSpawnPointWorldCenter();
        Vector3 designItemSize = designItem.GetBoundsSize();
        Vector3 posDiff = worldPos;
        Vector3 desiredLocalSize = GetDesiredLocalSize();
        // A desired size of (-1,-1,-1) means the item's own bounds size is used, which gives a
        // scale of 1 on every axis.
        if (desiredLocalSize.AlmostEqual(-Vector3.one))
        {
            desiredLocalSize = designItemSize;
        }

        // Scale is worked out per axis; for example, a desired size of (2,1,1) over bounds of
        // (1,1,0.5) gives (2,1,2), and the clamp keeps every axis within 0.001 to 1000.
        Vector3 relativeScale = desiredLocalSize.Divide(designItemSize);
        relativeScale = relativeScale.Clamp(0.001f, 1000);
        SetWorldPosition(worldPos);

        Quaternion localRotation = GetLocalDesiredRotation();
        SetLocalRotation(localRotation);

        SetLocalScale(relativeScale);

        // The instance is spawned lazily, for example after a design item was set before
        // initialization.
        if (designInstanceGO == null)
        {
            SpawnDesignInstance();
        }

        // The instance is still null when there is no item prefab, so positioning is skipped.
        if (designInstanceGO == null)
        {
            return;
        }

        Vector3 desiredPos = Vector3.zero;
        // Re-applies the same centering offset that SpawnDesignInstance set, on every update.
        desiredPos = -GetOriginRelativeCoords();

        designInstanceGO.transform.localPosition = desiredPos;
    }

    /// <summary>
    /// The item ID goes in the first ID slot and -1 in the composite slot, with -1 used when there
    /// is no item; ScpCompositeDesignSpawner fills the opposite slot of the same key infos type.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        return ScpDesignSpawnerKeyInfos.Create(GetEntityID(),
            designItem != null ? designItem.GetElementID() : -1,-1, GetParentEntityID(), GetGenerationSeed(), GetDesiredLocalSize(),
            GetLocalDesiredRotation(),
            mainSegment != null ? mainSegment.GetKeyInfos() as Scp3DSegmentKeyInfos : null,
            originAnchor != null ? originAnchor.GetKeyInfos() as ScpWorldPointKeyInfos : null
        );
    }

    public override string GetDefaultEntityName()
    {
        return "DesignItemSpawner" + GetEntityID().ToString();
    }
}
