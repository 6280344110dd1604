using System;
using UnityEngine.Serialization;

/// <summary>
/// Represents the visuals parameters for a roof.
/// </summary>
[Serializable]
public class ScpRoofVisualParams
{
    // ================================================= DEBUG VARIABLES =================================================

    // ================================================= MEMBER VARIABLES ================================================
    /// <summary>
    /// Visuals params of the bottom border segment.
    /// </summary>
    public ScpSegmentVisualParams bottomBorderVisualParams = null;

    /// <summary>
    /// The visual params of the top of the roof.
    /// </summary>
    [FormerlySerializedAs("roofTopVisualParams")]
    public ScpSegmentVisualParams roofTopSegmentsVisualParams = null;

    /// <summary>
    /// Visual params of the control point that controls the height of the roof top face.
    /// </summary>
    public ScpWorldPointVisualParams roofTopHeightHandleVisualParams = null;

    /// <summary>
    /// Visual params of the control point that controls the height of all the roof faces.
    /// </summary>
    public ScpWorldPointVisualParams wholeRoofHeightHandleVisualParams = null;
    
    // ==================================================== ACCESSORS ====================================================

    // ================================================== IMPLEMENTATION =================================================
    /// <summary>
    /// Constructor.
    /// </summary>
    public ScpRoofVisualParams(ScpSegmentVisualParams bottomBorderVisualParams,
        ScpSegmentVisualParams roofTopSegmentsVisualParams, 
        ScpWorldPointVisualParams roofTopHeightHandleVisualParams,
        ScpWorldPointVisualParams wholeRoofHeightHandleVisualParams)
    {
        // Arguments are stored as given; a null argument leaves the same null as the field
        // default.
        this.bottomBorderVisualParams = bottomBorderVisualParams;
        // Unity also loads this field from data saved under the name roofTopVisualParams.
        this.roofTopSegmentsVisualParams = roofTopSegmentsVisualParams;
        this.roofTopHeightHandleVisualParams = roofTopHeightHandleVisualParams;
        this.wholeRoofHeightHandleVisualParams = wholeRoofHeightHandleVisualParams;
    }
}
