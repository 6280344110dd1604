/*
 * Holds the per-instance settings of a simple column: generation seed, alignment, length mode,
 * rotation and placement mode. These are saved inside key infos and passed to the column by the
 * factory.
 */
using System;

[Serializable]
public class ScpSimpleColumnInstanceParams
{
    #region Fields
    public int generationSeed;
    public EColumnAlignementMode alignementMode;
    public EColumnLengthMode lengthMode;
    public float currentRotation;
    public EColumnPlacementMode placementMode;

    #endregion

    #region  Constructors && Destructors

    public ScpSimpleColumnInstanceParams(int generationSeed, EColumnAlignementMode alignementMode, 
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

    public ScpSimpleColumnInstanceParams()
    {
        // Defaults: seed 0, CENTER alignment, MIDDLE length, no rotation and FREE_COMPOSITE_DESIGN
        // placement.
        generationSeed = 0;
        alignementMode = EColumnAlignementMode.CENTER;
        lengthMode = EColumnLengthMode.MIDDLE;
        currentRotation = 0;
        placementMode = EColumnPlacementMode.FREE_COMPOSITE_DESIGN;
    }

    public ScpSimpleColumnInstanceParams Clone()
    {
        // All fields are ints, enums or floats, so this constructor call is a full copy.
        return new ScpSimpleColumnInstanceParams(generationSeed, alignementMode, lengthMode, currentRotation, placementMode);
    }

    #endregion

    /// <summary>
    /// `other` must not be null, since its fields are read directly. The rotation is compared with
    /// AlmostEqual so small float differences still count as equal, while every other field must
    /// match exactly.
    /// </summary>
    public bool Equals(ScpSimpleColumnInstanceParams other)
    {
        return         generationSeed == other.generationSeed
                    && alignementMode == other.alignementMode
                    && lengthMode == other.lengthMode
                    && currentRotation.AlmostEqual(other.currentRotation)
                    && placementMode == other.placementMode;
    }
}
