/*
 * Tool parameters for the opening tool, carrying the opening visual settings and reporting the
 * OPENING tool name.
 */
using UnityEngine;

[System.Serializable]
public class ScpSurfaceOpeningToolParams : ScpToolParams
{
    public ScpOpeningVisualParams openingVisualParams;

    public ScpSurfaceOpeningToolParams(ScpOpeningVisualParams openingVisualParams)
    {
        this.openingVisualParams = openingVisualParams;
    }

    public ScpSurfaceOpeningToolParams()
    {
    }

    public override EToolName GetToolName() => EToolName.OPENING;
}
