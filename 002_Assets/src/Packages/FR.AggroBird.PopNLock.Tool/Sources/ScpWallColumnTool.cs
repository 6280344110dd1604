/*
 * Wall column variant of the column tool: a single creation click ends creation directly, and the
 * per-frame preview update does nothing. Gizmos use the VERTICAL_WALL constraint, a horizontal
 * plane through the Global grid origin. The registration hooks ignore other entity types and run
 * wall-column bookkeeping before the base ones.
 */
using UnityEngine;

public class ScpWallColumnTool : ScpSimpleColumnTool
{
    private const int WALL_COLUMN_DEFAULT_ID = 4;

    public override ScpToolParams GetToolParams()
    {
        return simpleColumnToolParams;
    }

    #region Register/Unregister callbacks

    public override void RegisterEntity(IScpEntity entity)
    {
        ScpWallColumn wallColumn = entity as ScpWallColumn;

        if (wallColumn == null)
        {
            return;
        }

        // Wall-specific registration runs before the base one.
        wallColumn.RegisterWallColumn();

        base.RegisterEntity(entity);
    }

    public override void UnregisterEntity(IScpEntity entity)
    {
        ScpWallColumn wallColumn = entity as ScpWallColumn;

        if (wallColumn == null)
        {
            return;
        }

        wallColumn.UnregisterWallColumn();

        base.UnregisterEntity(entity);
    }

    #endregion //

    #region Entity creation

    public override bool OnSimpleColumnCreationActionInput()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        // There is no first-point step: one click finishes creation.
        EndCreatingEntity();

        return true;
    }

    protected override void UpdateSimpleColumnCreationPreview()
    {
    }

    #endregion //

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpWallColumn wallColumn = entity as ScpWallColumn;

        if (wallColumn == null)
        {
            return;
        }

        // Column gizmos get the VERTICAL_WALL plane constraint instead of the composite design
        // ones.
        wallColumn.InitializeGizmo(this, simpleColumnToolParams.simpleColumnVisualParams, gizmoMode, GetColumnPositionConstraints(wallColumn, EColumnPlacementMode.VERTICAL_WALL),
            GetColumnSnappingSettings(wallColumn, ScpLevelManager.GetCurrentBuildingFloor()));
    }
}
