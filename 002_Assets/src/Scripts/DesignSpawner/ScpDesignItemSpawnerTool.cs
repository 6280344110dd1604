/*
 * Builds design-item spawners for the placement tool, in two steps. CreateEmptySpawnerPreview
 * makes a passive preview at a world point, anchored by a single origin point under the tool's
 * parent entity. CompleteSpawnerCreation then builds the real spawner from the preview's
 * placement, size, rotation and seed. It raises onEntityCreated with the new ID, registers the
 * spawner and selects it. Both methods use library element 0 as the starting design.
 */
using UnityEngine;

public class ScpDesignItemSpawnerTool : ScpDesignSpawnerTool
{
    public override ScpToolParams GetToolParams()
    {
        return spawnerToolParams;
    }

    public override ScpDesignSpawner CreateEmptySpawnerPreview(Vector3 pos)
    {
        // The design at library ID 0 is the default, and its bounds size becomes the preview's
        // starting desired size.
        ScpDesignItem baseDesignItem = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElementByID(0) as ScpDesignItem;

        Vector3 designSize = baseDesignItem.GetBoundsSize();
        Quaternion designRot = Quaternion.identity;

        // Create the origin anchor in world
        ScpWorldPoint originAnchor = ScpWorldPoint.CreateWorld(pos,
            spawnerToolParams.parentEntity,
            spawnerToolParams.parentEntity,
            -1);

        // Create the design item spawner
        ScpDesignItemSpawner designSpawner = ScpDesignItemSpawner.Create(null,
            spawnerToolParams.parentEntity,
            baseDesignItem,
            originAnchor,
            designSize,
            designRot, -1);

        // The gizmo starts in passive mode. Its snapping settings are taken for the building floor
        // that is current when the preview is made.
        designSpawner.InitializeGizmo(this,
            EGizmoMode.PASSIVE,
            spawnerToolParams.designSpawnerVisualParams,
            GetSpawnerPositionConstraints(null),
            GetDesignSpawnerSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), null));

        return designSpawner;
    }

    public override ScpDesignSpawner CompleteSpawnerCreation(ScpDesignSpawner spawnerPreview)
    {
        ScpDesignItem baseDesignItem = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElementByID(0) as ScpDesignItem;

        // The new spawner gets Clone() results of the preview's anchor and segment, not the
        // preview's own objects. A part the preview lacks is passed as null, so the spawner keeps
        // the preview's single placement mode.
        ScpDesignSpawner finalDesignSpawner = ScpDesignItemSpawner.Create(null,
            GetCompositeDesignInstance().GetSizeBox(),
            baseDesignItem,
            spawnerPreview.GetOriginAnchor() != null ? spawnerPreview.GetOriginAnchor().Clone() : null,
            spawnerPreview.GetMainSegment() != null ? spawnerPreview.GetMainSegment().Clone() : null,
            spawnerPreview.GetDesiredLocalSize(),
            spawnerPreview.GetLocalDesiredRotation(),
            spawnerPreview.GetGenerationSeed(), false, -1, true);

        // Notify entity creation
        onEntityCreated?.Invoke(finalDesignSpawner.GetEntityID());
        // Registration and selection come after the creation callback. Listeners therefore see the
        // ID before the entity is selected.
        RegisterEntity(finalDesignSpawner);
        SelectEntity(finalDesignSpawner, false);

        return finalDesignSpawner;
    }
}
