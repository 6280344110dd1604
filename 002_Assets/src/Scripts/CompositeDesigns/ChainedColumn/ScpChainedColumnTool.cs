/*
 * Defines the parameters and the tool for drawing chained columns. The visual params add
 * sub-column visuals to the linked-column ones, and the tool params carry them. Once two segments
 * are drawn, the tool builds two simple columns with one random preset and joins them with a
 * chained column. It then fires onEntityCreated, registers the column (which builds its gizmo) and
 * selects it.
 */
using UnityEngine.InputSystem;
using UnityEngine;
using Habrador_Computational_Geometry;

[System.Serializable]
public class ScpChainedColumnVisualParams : ScpLinkedColumnVisualParams
{
    public ScpSimpleColumnVisualParams subColumnVisualParams;



    public ScpChainedColumnVisualParams(ScpSimpleColumnVisualParams columnVisualParams, ScpSegmentVisualParams linkVisualParams, ScpSimpleColumnVisualParams subColumnVisualParams) : base (columnVisualParams, linkVisualParams)
    {
        this.subColumnVisualParams = subColumnVisualParams;
    }

    public ScpChainedColumnVisualParams Clone()
    {
        // Clones each of the three visual parameter sets instead of sharing them.
        return new ScpChainedColumnVisualParams(this.columnVisualParams.Clone(), this.linkVisualParams.Clone(), this.subColumnVisualParams.Clone());
    }
}



[System.Serializable]
public class ScpChainedColumnToolParams : ScpLinkedColumnToolParams
{
    public ScpChainedColumnVisualParams chainedColumnVisualParams;



    public ScpChainedColumnToolParams(ScpChainedColumnVisualParams chainedColumnVisualParams, ScpMBEntity parentEntity, bool shouldRegisterLinkedColumns) : base(chainedColumnVisualParams, parentEntity, shouldRegisterLinkedColumns)
    {
        // The same object goes to the base and is also kept here under its chained type, which
        // RegisterEntity and InitializeGizmoOfEntity read.
        this.chainedColumnVisualParams = chainedColumnVisualParams;
    }

    /// <summary>
    /// Leaves chainedColumnVisualParams null until it is set.
    /// </summary>
    public ScpChainedColumnToolParams() : base()
    {

    }


    public override EToolName GetToolName()
    {
        return EToolName.CHAINED_COLUMN;
    }
}


public class ScpChainedColumnTool : ScpLinkedColumnTool
{
    public override ScpToolParams GetToolParams()
    {
        return this.linkedColumnToolParams;
    }




    // gizmos initialization

    public override void RegisterEntity(IScpEntity entity)
    {
        // Ignores anything that is not a chained column. Otherwise the gizmo is made in PASSIVE
        // mode under column A's transform parent, before base registration.
        ScpChainedColumn chainedColumn = entity as ScpChainedColumn;
        if (chainedColumn == null)
            return;

        // initialize gizmo
        chainedColumn.InitializeGizmo(this, chainedColumn.GetColumnA().transform.parent, (this.linkedColumnToolParams as ScpChainedColumnToolParams).chainedColumnVisualParams, EGizmoMode.PASSIVE);

        base.RegisterEntity(entity);
    }




    // create chained column from the two drawn segments
    public override void CompleteLinkedColumnCreation(Scp3DSegment columnASegment, Scp3DSegment columnBSegment)
    {
        // get preset
        ScpSimpleColumnPreset columnsPreset = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetRandomElement() as ScpSimpleColumnPreset;

        // segment A/B column
        ScpSimpleColumn columnA = ScpSimpleColumn.Create(null, this.linkedColumnToolParams.parentEntity, columnsPreset, columnASegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f, EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, this.linkedColumnToolParams.shouldRegisterLinkedColumns);
        // A and B share one random preset, which the sub-columns also use.
        ScpSimpleColumn columnB = ScpSimpleColumn.Create(null, this.linkedColumnToolParams.parentEntity, columnsPreset, columnBSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f, EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, this.linkedColumnToolParams.shouldRegisterLinkedColumns);

        // create chained column
        ScpSimpleColumnInstanceParams subColumnInstanceParams = new ScpSimpleColumnInstanceParams(-1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);
        // Uses the defaults FIXED_SPACE 0.3, SPACE_AROUND and adapted spacing. On a length of 2
        // this gives floor(2 / 0.3) - 1 = 5 sub-columns at 0.3 to 1.5. The leftover of 2 - 1.5 -
        // 0.3 = 0.2 gives a ratio of 2 / 1.8, which stretches them to about 0.33 to 1.67 with
        // equal end gaps.
        ScpChainedColumn chainedColumn = ScpChainedColumn.Create(null, columnA, columnB, columnsPreset, EChainedColumnSpreadingMode.FIXED_SPACE, EChainedColumnSpacingMode.SPACE_AROUND, 0.3f, true, -1, subColumnInstanceParams, -1, this.linkedColumnToolParams.shouldRegisterLinkedColumns, null);

        // on entity created event
        this.onEntityCreated?.Invoke(chainedColumn.GetEntityID());

        // Registration, which builds the gizmo, runs after the onEntityCreated listeners and
        // before selection.
        RegisterEntity(chainedColumn);
        SelectEntity(chainedColumn, false);
    }





    #region GIZMOS

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        // Uses the same parent and visual params as RegisterEntity but takes the caller's gizmo
        // mode; non-chained entities are ignored.
        ScpChainedColumn chainedColumn = entity as ScpChainedColumn;
        if (chainedColumn == null)
            return;

        // should be the same as in RegisterEntity
        chainedColumn.InitializeGizmo(this, chainedColumn.GetColumnA().transform.parent, (this.linkedColumnToolParams as ScpChainedColumnToolParams).chainedColumnVisualParams, gizmoMode);
    }

    #endregion
}
