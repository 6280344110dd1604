using System;

[Serializable]
public class LantavoSimpleColumnInstanceParams
{
    #region Fields
    public int generationSeed;
    public EColumnAlignementMode alignementMode;
    public EColumnLengthMode lengthMode;
    public float currentRotation;
    public EColumnPlacementMode placementMode;

    #endregion

    #region  Constructors && Destructors

    public LantavoSimpleColumnInstanceParams(int generationSeed, EColumnAlignementMode alignementMode, 
                                         EColumnLengthMode lengthMode, float currentRotation,
                                         EColumnPlacementMode placementMode
                                        )
    {
        this.generationSeed = generationSeed;
        this.alignementMode = alignementMode;
        this.lengthMode = lengthMode;
        this.currentRotation = currentRotation;
        this.placementMode = placementMode;
    }

    public LantavoSimpleColumnInstanceParams()
    {
        generationSeed = 0;
        alignementMode = EColumnAlignementMode.CENTER;
        lengthMode = EColumnLengthMode.MIDDLE;
        currentRotation = 0;
        placementMode = EColumnPlacementMode.FREE_COMPOSITE_DESIGN;
    }

    public LantavoSimpleColumnInstanceParams Clone()
    {
        return new LantavoSimpleColumnInstanceParams(generationSeed, alignementMode, lengthMode, currentRotation, placementMode);
    }

    #endregion

    public bool Equals(LantavoSimpleColumnInstanceParams other)
    {
        return         generationSeed == other.generationSeed
                    && alignementMode == other.alignementMode
                    && lengthMode == other.lengthMode
                    && currentRotation.AlmostEqual(other.currentRotation)
                    && placementMode == other.placementMode;
    }
}
