/*
 * Tool parameters for the free-column tool. The constructors forward to the simple-column base,
 * and the only override reports the FREE_COLUMN tool name.
 */
using System;

[Serializable]
public class ScpFreeColumnToolParams : ScpSimpleColumnToolParams
{
    public ScpFreeColumnToolParams(ScpSimpleColumnVisualParams simpleColumnVisualParams, bool shouldRegisterSimpleColumns, EColumnPlacementMode placementMode)
        : base(simpleColumnVisualParams, shouldRegisterSimpleColumns, placementMode)
    {
    }

    public ScpFreeColumnToolParams() : base()
    {
    }

    public override EToolName GetToolName()
    {
        return EToolName.FREE_COLUMN;
    }
}
