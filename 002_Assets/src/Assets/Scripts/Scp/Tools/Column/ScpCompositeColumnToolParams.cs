/*
 * Tool parameters for placing columns in a composite design. The constructors forward to the
 * simple-column base, and the only override reports the COMPOSITE_DESIGN_COLUMN tool name.
 */
using System;

[Serializable]
public class ScpCompositeColumnToolParams : ScpSimpleColumnToolParams
{
    public ScpCompositeColumnToolParams(ScpSimpleColumnVisualParams simpleColumnVisualParams, bool shouldRegisterSimpleColumns, EColumnPlacementMode placementMode)
        : base(simpleColumnVisualParams, shouldRegisterSimpleColumns, placementMode)
    {
    }

    public ScpCompositeColumnToolParams() : base()
    {
    }

    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_DESIGN_COLUMN;
    }
}
