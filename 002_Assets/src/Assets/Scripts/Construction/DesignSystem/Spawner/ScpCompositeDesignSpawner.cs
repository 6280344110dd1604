/*
 * A spawner that places a composite design instance instead of a single prefab. The instance is
 * built by ScpCompositeDesignInstance.Create from the design key infos, the desired local size,
 * this spawner and the tool owner, and it is sized through SetCurrentLocalSize rather than through
 * spawner scale. The Create overloads end in a factory call just as for item spawners, but they
 * register the entity by default. SetCompositeDesign deletes the current instance and calls
 * UpdateSpawner, which spawns a new one. The cached component and designInstanceGO are kept in
 * step by the spawn and delete methods.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpCompositeDesignSpawner : ScpDesignSpawner
{
    /// <summary>
    /// Cached component of the spawned instance; it is set and cleared together with
    /// designInstanceGO.
    /// </summary>
    private ScpCompositeDesignInstance compositeDesignInstance;
    /// <summary>
    /// Key infos of the chosen composite design; while this is null nothing is spawned.
    /// </summary>
    private ScpCompositeDesignKeyInfos compositeDesign;
    public ScpCompositeDesignKeyInfos GetCompositeDesign()
    {
        return compositeDesign;
    }

    public void SetCompositeDesign(ScpCompositeDesignKeyInfos newCompositeDesign)
    {
        compositeDesign = newCompositeDesign;
        if (!HasBeenInitialized())
        {
            return;
        }

        // Deleting first leaves designInstanceGO null, so the following UpdateSpawner spawns the
        // instance from the new design.
        DeleteDesignInstance();
        UpdateSpawner();
        RefreshUI();
    }

    /// <summary>
    /// With no design, or a design without a size box, there is no origin offset.
    /// </summary>
    public override Vector3 GetOriginRelativeCoords()
    {
        if (compositeDesign == null)
        {
            return Vector3.zero;
        }

        var sizeBoxKeyInfos = compositeDesign.GetSizeBoxKeyInfos();
        if (sizeBoxKeyInfos == null)
        {
            return Vector3.zero;
        }

        return sizeBoxKeyInfos.GetOriginRelativeCoords();
    }

    /// <summary>
    /// Returns null while there is no GameObject; otherwise it reads the component once and caches
    /// it.
    /// </summary>
    public ScpCompositeDesignInstance GetCompositeDesignInstance()
    {
        if (designInstanceGO == null)
        {
            return null;
        }

        if (compositeDesignInstance == null)
        {
            compositeDesignInstance = designInstanceGO.GetComponent<ScpCompositeDesignInstance>();
        }

        return compositeDesignInstance;
    }

    /// <summary>
    /// The seed is forwarded to the live instance; when no instance exists, only the base value
    /// changes.
    /// </summary>
    public override void SetGenerationSeed(int newGenerationSeed)
    {
        base.SetGenerationSeed(newGenerationSeed);
        if (compositeDesignInstance != null)
        {
            compositeDesignInstance.SetGenerationSeed(newGenerationSeed);
        }
    }

    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_DESIGN_SPAWNER;
    }

    public override ScpInspectorDescriptor
        GetInspectorDescriptor()
    {
        return new ScpCompositeDesignSpawnerInspectorDescriptor(this);
    }

    /// <summary>
    /// Anchor-based spawner with no design, zero size, identity rotation and generation seed -1.
    /// </summary>
    public static ScpCompositeDesignSpawner CreateEmpty(Vector3 anchorPosition, ScpMBEntity parentEntity = null,
        ScpMBEntity worldPointOriginTransformEntity = null)
    {
        var originAnchor = ScpWorldPoint.CreateWorld(anchorPosition, worldPointOriginTransformEntity, worldPointOriginTransformEntity);
        return Create(null, parentEntity, null, originAnchor, null, Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// A compositeDesignID of -1 leaves the design null; any other value is looked up in the
    /// composite design library.
    /// </summary>
    public static ScpCompositeDesignSpawner CreateEmpty(Vector3 mainSegmentPoinAPosition,
        Vector3 mainSegmentPointBPosition,
        ScpMBEntity parentEntity = null, ScpMBEntity worldPointOriginTransformEntity = null, int compositeDesignID = -1)
    {
        var mainSegment = Scp3DSegment.CreateEmpty(parentEntity, worldPointOriginTransformEntity,
            mainSegmentPoinAPosition, mainSegmentPointBPosition);
        ScpCompositeDesignKeyInfos compositeDesign = null;
        if (compositeDesignID != -1)
        {
            compositeDesign = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(compositeDesignID);
        }

        return Create(null, parentEntity, compositeDesign, null, mainSegment, Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// Create an empty spawner with empty segment (so no position until updated) or an empty position (two options)
    /// </summary>
    public static ScpCompositeDesignSpawner CreateEmpty(ScpMBEntity parentEntity, ScpMBEntity worldPointOriginTransformEntity,
        bool hasMainSegment)
    {
        // Exactly one of segment or anchor is created, chosen by hasMainSegment.
        Scp3DSegment mainSegment = null;
        ScpWorldPoint originAnchor = null;
        if (hasMainSegment)
        {
            mainSegment = Scp3DSegment.CreateEmpty(null, worldPointOriginTransformEntity);
        }
        else
        {
            originAnchor = ScpWorldPoint.CreateEmpty(null, worldPointOriginTransformEntity);
        }

        return Create(null, parentEntity, null, originAnchor, mainSegment, Vector3.zero, Quaternion.identity, -1);
    }

    /// <summary>
    /// Segment overload: passes no anchor and a zero desired size; shouldRegisterEntity defaults to
    /// true here, unlike in the item spawner.
    /// </summary>
    public static ScpCompositeDesignSpawner Create(ScpCompositeDesignSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpCompositeDesignKeyInfos compositeDesign,
        Scp3DSegment mainSegment, Quaternion desiredRotation, int generationSeed,
        bool isPreview = false, int entityID = -1, bool shouldRegisterEntity = true)
    {
        return Create(existingSpawner, parentEntity, compositeDesign, null, mainSegment, Vector3.zero, desiredRotation,
            generationSeed, isPreview, entityID, shouldRegisterEntity);
    }

    public static ScpCompositeDesignSpawner Create(ScpCompositeDesignSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpCompositeDesignKeyInfos compositeDesign,
        ScpWorldPoint originAnchor, Vector3 desiredSize, Quaternion desiredRotation, int generationSeed,
        bool isPreview = false, int entityID = -1, bool shouldRegisterEntity = true)
    {
        return Create(existingSpawner, parentEntity, compositeDesign, originAnchor, null, desiredSize,
            desiredRotation, generationSeed, isPreview, entityID, shouldRegisterEntity);
    }

    public static ScpCompositeDesignSpawner Create(ScpCompositeDesignSpawner existingSpawner,
        ScpMBEntity parentEntity, ScpCompositeDesignKeyInfos compositeDesign,
        ScpWorldPoint originAnchor, Scp3DSegment mainSegent, Vector3 desiredSize, Quaternion desiredRotation,
        int generationSeed,
        bool isPreview = false, int entityID = -1, bool shouldRegisterEntity = true)
    {
        // The same param shape as the item spawner, with the composite design wrapped in its own
        // optional holder.
        var compositeDesignSpawnerFactory =
            new ScpCompositeDesignSpawnerFactory(new ScpCompositeDesignSpawnerFactoryParams
                {
                    existingEntity = existingSpawner,
                    entityID = entityID,
                    parentEntity = parentEntity,
                    shouldRegisterEntity = shouldRegisterEntity,
                    bIsPreview = isPreview,
                    mainSegment =
                        new ScpOptional3DSegment(mainSegent),
                    originAnchor = new ScpOptionalWorldPoint(originAnchor),
                    desiredLocalSize = desiredSize,
                    desiredLocalRotation = desiredRotation,
                    generationSeed = generationSeed,
                    compositeDesign =
                        new ScpOptionalCompositeDesignKeyInfos(compositeDesign),
                }
            );
        return compositeDesignSpawnerFactory.CreateEntity();
    }

    public void SetProperties(
        ScpMBEntity parentEntity,
        ScpCompositeDesignKeyInfos compositeDesign,
        ScpWorldPoint originAnchor,
        Scp3DSegment mainSegment,
        Vector3 compositeDesignSize,
        Quaternion compositeDesignRotation,
        int generationSeed,
        bool isPreview,
        bool shouldRegisterEntity
    )
    {
        // The design is stored without spawning, before the base properties are applied.
        this.compositeDesign = compositeDesign;
        SetProperties(parentEntity, originAnchor, mainSegment, compositeDesignSize, compositeDesignRotation,
            generationSeed, isPreview, shouldRegisterEntity);
    }

    /// <summary>
    /// Deletion is keyed on the cached component; its own Delete handles the instance, and both
    /// references are then cleared so that UpdateSpawner respawns.
    /// </summary>
    public override void DeleteDesignInstance()
    {
        if (compositeDesignInstance == null)
        {
            return;
        }

        compositeDesignInstance.Delete();
        compositeDesignInstance = null;
        designInstanceGO = null;
    }

    public override void SpawnDesignInstance()
    {
        if (compositeDesign == null)
        {
            return;
        }

        ScpLog.Debug("Spawn composite design instance", LogCategories.COMPOSITE_DESIGN);
        DeleteDesignInstance();
        // The null-conditional keeps designInstanceGO null if Create returns no instance.
        compositeDesignInstance = ScpCompositeDesignInstance.Create(null, compositeDesign, GetDesiredLocalSize(), this, GetToolOwner());
        designInstanceGO = compositeDesignInstance?.gameObject;
    }

    public override void ChangeDesign(int designID)
    {
        ScpCompositeDesignLib compositeDesignLib = ScpLibManager.GetCompositeDesignLib();
        if (compositeDesignLib == null)
        {
            return;
        }

        ScpCompositeDesignKeyInfos newCompositeDesignKeyInfos =
            compositeDesignLib.GetCompositeDesignByID(designID);
        if (newCompositeDesignKeyInfos == null)
        {
            return;
        }

        SetCompositeDesign(newCompositeDesignKeyInfos);
    }

    /// <summary>
    /// A planned update runs immediately here instead of being deferred.
    /// </summary>
    public override void PlanUpdateSpawner()
    {
        UpdateSpawner();
    }

    /// <summary>
    /// Sets only position and rotation on the spawner; the size is applied inside the instance
    /// rather than through spawner scale.
    /// </summary>
    public override void UpdateSpawner()
    {
        base.UpdateSpawner();

        Vector3 worldPos = GetSpawnPointWorldCenter();
        Quaternion localRotation = GetLocalDesiredRotation();

        // Base setttings
        SetWorldPosition(worldPos);
        SetLocalRotation(localRotation);

        // Spawns when missing, which includes right after SetCompositeDesign or
        // DeleteDesignInstance.
        if (designInstanceGO == null)
        {
            SpawnDesignInstance();
        }

        // Reached when there is no design or when instance creation returned nothing.
        if (compositeDesignInstance == null)
        {
            ScpLog.Debug("Composite design instance is null", LogCategories.COMPOSITE_DESIGN);
            return;
        }

        if (designInstanceGO == null)
        {
            ScpLog.Debug("Design instance GO is null", LogCategories.COMPOSITE_DESIGN);
            return;
        }

        // Writes the inherited desiredLocalSize field before passing it on to the instance.
        desiredLocalSize = GetDesiredLocalSize();
        if (compositeDesignInstance == null)
        {
            compositeDesignInstance = GetCompositeDesignInstance();
        }

        // Sets the size. The scale is changed with a recalculation in the instance
        // So it's best to only call it on UpdateSpawner
        ScpProfiler.StartMeasurement("Set current local size");
        compositeDesignInstance.SetCurrentLocalSize(desiredLocalSize);
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("Instant modify the composite design instance");
        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// Writes -1 in the item slot and the composite design ID, or -1, in the second slot; this is
    /// the mirror image of ScpDesignItemSpawner.GetKeyInfos.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        return ScpDesignSpawnerKeyInfos.Create(GetEntityID(),
            -1,
            compositeDesign != null ? compositeDesign.GetCompositeDesignID()  : -1,
            GetParentEntityID(), GetGenerationSeed(), GetDesiredLocalSize(),
            GetLocalDesiredRotation(),
            mainSegment != null ? mainSegment.GetKeyInfos() as Scp3DSegmentKeyInfos : null,
            originAnchor != null ? originAnchor.GetKeyInfos() as ScpWorldPointKeyInfos : null
        );
    }

    public override string GetDefaultEntityName()
    {
        return "CompositeDesignSpawner" + GetEntityID().ToString();
    }

    /// <summary>
    /// Adds the spawned instance to the base list of entities that depend on modifications to this
    /// spawner.
    /// </summary>
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> modificationDependantEntities = base.GetModificationDependantEntities();
        if (designInstanceGO == null)
        {
            return modificationDependantEntities;
        }
        
        // Reads the component from the GameObject rather than from the cache.
        ScpCompositeDesignInstance designInstance = designInstanceGO.GetComponent<ScpCompositeDesignInstance>();
        if (designInstance != null)
        {
            modificationDependantEntities.Add(designInstance);
        }
        
        return modificationDependantEntities;
    }
}
