/*
 * Groups the three visual settings a simple column gizmo needs: segment visuals for the ACTIVE
 * mode, segment visuals for other modes, and the mid handle's look.
 */
using System;

[Serializable]
public class ScpSimpleColumnVisualParams
{
    #region Fields

    public ScpSegmentVisualParams mainSegmentVisualParams;
    public ScpSegmentVisualParams mainSegmentPassiveVisualParams;
    public ScpWorldPointVisualParams midHandleVisualParams;
    #endregion

    #region Constructors

    public ScpSimpleColumnVisualParams(ScpSegmentVisualParams mainSegmentVisualParams, ScpSegmentVisualParams mainSegmentPassiveVisualParams, ScpWorldPointVisualParams midHandleVisualParams)
    {
        this.mainSegmentVisualParams = mainSegmentVisualParams;
        this.mainSegmentPassiveVisualParams = mainSegmentPassiveVisualParams;
        this.midHandleVisualParams = midHandleVisualParams;
    }

    /// <summary>
    /// Each part is cloned through its own Clone, so all three fields must be non-null here. The
    /// copy shares no visual params objects with the original.
    /// </summary>
    public ScpSimpleColumnVisualParams Clone()
    {
        return new ScpSimpleColumnVisualParams(
            mainSegmentVisualParams.Clone(),
            mainSegmentPassiveVisualParams.Clone(),
            midHandleVisualParams.Clone()
        );
    }
    #endregion
}
