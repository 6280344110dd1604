/*
 * Holds the settings for generating a floor object: its border as world points, one
 * surface-filling setting each for the top, bottom and sides, a positive and a negative thickness,
 * and the generation seed passed to the base params.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpFloorObjectParams : ScpMultiSurfaceMeshParams
{
    public List<ScpWorldPoint> borderPoints;
    public ScpSurfaceFillingParam topSurfaceFillingParam;
    public ScpSurfaceFillingParam bottomSurfaceFillingParam;
    public ScpSurfaceFillingParam sideSurfaceFillingParam;

    /// <summary>
    /// These defaults of 0 and 0.1 apply only to the parameterless constructor; the other
    /// constructor overwrites both with its arguments.
    /// </summary>
    public float positiveThickness = 0;
    public float negativeThickness = 0.1f;

    public ScpFloorObjectParams(int newGenerationSeed,
                                List<ScpWorldPoint> newBorderPoints,
                                ScpSurfaceFillingParam newTopSurfaceFillingParam,
                                ScpSurfaceFillingParam newBottomSurfaceFillingParam,
                                ScpSurfaceFillingParam newSideSurfaceFillingParam,
                                float positiveThickness,
                                float negativeThickness) : base(newGenerationSeed)
    {
        // The list is stored by reference, so later changes the caller makes to it show up here.
        borderPoints = newBorderPoints;
        topSurfaceFillingParam = newTopSurfaceFillingParam;
        bottomSurfaceFillingParam = newBottomSurfaceFillingParam;
        sideSurfaceFillingParam = newSideSurfaceFillingParam;
        this.positiveThickness = positiveThickness;
        this.negativeThickness = negativeThickness;
    }
    /// <summary>
    /// Builds an empty border list with null filling params and the default thicknesses, and runs
    /// the base class's parameterless constructor.
    /// </summary>
    public ScpFloorObjectParams()
    {
        borderPoints = new List<ScpWorldPoint>();
        this.topSurfaceFillingParam = null;
        this.bottomSurfaceFillingParam = null;
        this.sideSurfaceFillingParam = null;
    }
}
