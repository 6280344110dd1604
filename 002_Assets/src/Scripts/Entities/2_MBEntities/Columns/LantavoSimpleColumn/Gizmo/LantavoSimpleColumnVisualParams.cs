using System;

[Serializable]
public class LantavoSimpleColumnVisualParams
{
    #region Fields

    public LantavoSegmentVisualParams mainSegmentVisualParams;
    public LantavoSegmentVisualParams mainSegmentPassiveVisualParams;
    public LantavoWorldPointVisualParams midHandleVisualParams;
    #endregion

    #region Constructors

    public LantavoSimpleColumnVisualParams(LantavoSegmentVisualParams mainSegmentVisualParams, LantavoSegmentVisualParams mainSegmentPassiveVisualParams, LantavoWorldPointVisualParams midHandleVisualParams)
    {
        this.mainSegmentVisualParams = mainSegmentVisualParams;
        this.mainSegmentPassiveVisualParams = mainSegmentPassiveVisualParams;
        this.midHandleVisualParams = midHandleVisualParams;
    }

    public LantavoSimpleColumnVisualParams Clone()
    {
        return new LantavoSimpleColumnVisualParams(
            mainSegmentVisualParams.Clone(),
            mainSegmentPassiveVisualParams.Clone(),
            midHandleVisualParams.Clone()
        );
    }
    #endregion
}
