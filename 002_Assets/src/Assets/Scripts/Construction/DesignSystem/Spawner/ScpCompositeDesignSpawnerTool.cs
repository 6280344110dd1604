/*
 * A tool that places composite design spawners. CreateEmptySpawnerPreview builds a preview spawner
 * at a position from the library's empty composite design, sized to that design's size box and
 * anchored by a world point under the tool's parent entity. It then gives the preview a passive
 * gizmo with position constraints and snapping for the current building floor.
 * CompleteSpawnerCreation builds the real spawner from copies of the preview's anchor or segment
 * together with its size, rotation and seed, and parents it to the size box of
 * GetCompositeDesignInstance(). It then invokes onEntityCreated, registers the spawner and selects
 * it. The params class reports COMPOSITE_DESIGN_SPAWNER.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpCompositeDesignSpawnerToolParams : ScpDesignSpawnerToolParams
{
    public ScpCompositeDesignSpawnerToolParams(ScpDesignSpawnerVisualParams designSpawnerVisualParams,
        ScpMBEntity parentEntity,
        bool shouldRegisterSpawners) : base(designSpawnerVisualParams, parentEntity, shouldRegisterSpawners)
    {
    }

    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_DESIGN_SPAWNER;
    }
}

public class ScpCompositeDesignSpawnerTool : ScpDesignSpawnerTool
{
    
    public override ScpToolParams GetToolParams()
    {
        return spawnerToolParams;
    }

    public override ScpDesignSpawner CreateEmptySpawnerPreview(Vector3 pos)
    {
        ScpCompositeDesignKeyInfos compositeDesign = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(ScpCompositeDesignLib.EMPTY_COMPOSITE_DESIGN_ID);
        // The preview starts at the empty design's box size rather than at zero.
        Vector3 desiredLocalSize = compositeDesign.GetSizeBoxKeyInfos().GetBoxSize();
        Quaternion desiredRotation = Quaternion.identity;
        ScpWorldPoint originAnchor = ScpWorldPoint.CreateWorld(pos, spawnerToolParams.parentEntity, spawnerToolParams.parentEntity, -1, true);
        
        // The trailing arguments are generation seed -1 and isPreview true.
        ScpCompositeDesignSpawner designSpawner = ScpCompositeDesignSpawner.Create(null,
            spawnerToolParams.parentEntity, compositeDesign, originAnchor, desiredLocalSize, 
            desiredRotation, -1, true);
        designSpawner.InitializeGizmo(this, EGizmoMode.PASSIVE, 
            spawnerToolParams.designSpawnerVisualParams, 
            GetSpawnerPositionConstraints(null),
            GetDesignSpawnerSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), null));
        return designSpawner;
    }

    public override ScpDesignSpawner CompleteSpawnerCreation(ScpDesignSpawner spawnerPreview)
    {
        ScpCompositeDesignKeyInfos compositeDesign = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(ScpCompositeDesignLib.EMPTY_COMPOSITE_DESIGN_ID);
        // The new spawner again uses the empty design, not the preview's design, and receives
        // clones of the preview's anchor and segment rather than the preview's own objects.
        ScpDesignSpawner newDesignSpawner = ScpCompositeDesignSpawner.Create(null,
            GetCompositeDesignInstance().GetSizeBox(), compositeDesign,
            spawnerPreview.GetOriginAnchor()?.Clone(false),
            spawnerPreview.GetMainSegment() != null ? spawnerPreview.GetMainSegment().Clone() : null,
            spawnerPreview.GetDesiredLocalSize(),
            spawnerPreview.GetLocalDesiredRotation(), spawnerPreview.GetGenerationSeed());
        // Listeners receive the new ID before the spawner is registered and selected.
        onEntityCreated?.Invoke(newDesignSpawner.GetEntityID());
        RegisterEntity(newDesignSpawner);
        SelectEntity(newDesignSpawner, false);
        return newDesignSpawner;
    }
}
