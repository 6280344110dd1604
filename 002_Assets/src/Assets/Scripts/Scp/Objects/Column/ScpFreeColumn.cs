/*
 * Defines the free-standing column entity and its static creation paths. Every CreateEmpty and
 * Create overload ends in the Create that takes instance params. That method packs its arguments
 * into ScpFreeColumnFactoryParams and lets ScpFreeColumnFactory build the column or reuse an
 * existing one. GetKeyInfos captures the column as serializable key infos, which
 * ScpFreeColumnKeyInfos turns back into an entity through the same factory. Deleting a registered
 * column first unregisters it from the current building floor.
 */
using UnityEngine;

public class ScpFreeColumn : ScpSimpleColumn
{
    public override EToolName GetToolName()
    {
        return EToolName.FREE_COLUMN;
    }

    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpFreeColumnInspectorDescriptor(this);
    }

    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    /// <summary>
    /// Parents the new column to the current building floor and passes no world-points origin
    /// entity.
    /// </summary>
    public static ScpFreeColumn CreateEmpty(Vector3 from, Vector3 to)
    {
        return CreateEmpty(from, to, ScpLevelManager.GetCurrentBuildingFloor());
    }

    public static ScpFreeColumn CreateEmpty(Vector3 from, Vector3 to, IScpEntity parentEntity = null, ScpMBEntity worldPointsTransformOriginEntity = null)
    {
        // The parent entity goes to both the segment and the column. The column gets no preset,
        // seed -1, center alignment, middle length, zero rotation and free composite placement.
        var mainSegment = Scp3DSegment.CreateEmpty(parentEntity, worldPointsTransformOriginEntity, from, to);
        return Create(null, parentEntity, null, mainSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.MIDDLE, 0, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);
    }

    public static ScpFreeColumn CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsTransformOriginEntity)
    {
        // Unlike the overload above, this segment is created without a parent and without
        // endpoints; only the column receives parentEntity.
        var mainSegment = Scp3DSegment.CreateEmpty(null, worldPointsTransformOriginEntity);
        return Create(null, parentEntity, null, mainSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.MIDDLE, 0, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);
    }

    public static ScpFreeColumn Create(ScpFreeColumn existingColumn, IScpEntity parentEntity, ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment, int generationSeed, 
        EColumnAlignementMode alignementMode, EColumnLengthMode lengthMode, float currentRotation, EColumnPlacementMode columnPlacementMode, int entityID = -1, bool shouldRegisterEntity = true)
    {
        // Bundles the loose placement values into one instance-params object and delegates to the
        // overload below.
        var instanceParams = new ScpSimpleColumnInstanceParams(generationSeed, alignementMode, lengthMode, currentRotation, columnPlacementMode);

        return Create(existingColumn, parentEntity, columnPreset, mainSegment, instanceParams, entityID, shouldRegisterEntity);
    }

    public static ScpFreeColumn Create(ScpFreeColumn existingColumn, IScpEntity parentEntity, ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment,
        ScpSimpleColumnInstanceParams instanceParams, int entityID = -1, bool shouldRegisterEntity = true)
    {
        // existingColumn may be null and is passed through as existingEntity. The initializer
        // replaces the constructor's shouldRegisterEntity default with the caller's value, and the
        // segment is wrapped in ScpOptional3DSegment.
        ScpFreeColumnFactoryParams factoryParams = new ScpFreeColumnFactoryParams()
        {
            existingEntity = existingColumn,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            columnPreset = columnPreset,
            mainSegment = new ScpOptional3DSegment(mainSegment),
            instanceParams = instanceParams
        };

        ScpFreeColumnFactory factory = new ScpFreeColumnFactory(factoryParams);
        return factory.CreateEntity();
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Delete()
    {
        // The column is unregistered only when it is flagged for registration, and this step is
        // skipped when no building floor is current.
        if (GetShouldRegisterEntity())
        {
            ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterFreeColumn(this);
        }

        base.Delete();
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // A column without a preset is recorded with preset ID -1. The key infos receive a clone
        // of the instance params, not the column's own object.
        int columnPresetID = GetColumnPreset() != null ? GetColumnPreset().GetElementID() : -1;
        return new ScpFreeColumnKeyInfos
        (
            GetEntityID(),
            GetMainSegment().GetKeyInfos() as Scp3DSegmentKeyInfos,
            columnPresetID,
            GetParentEntityID(),
            GetInstanceParams().Clone()
        );
    }
}
