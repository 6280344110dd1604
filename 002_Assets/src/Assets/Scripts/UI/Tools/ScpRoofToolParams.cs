/*
 * Groups the roof tool's display settings: roof visual params, separate preview visuals for top
 * and bottom segments, a preview surface material and a colour list. GetToolName reports
 * EToolName.ROOF for the tool system.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpRoofToolParams : ScpToolParams
{
    public ScpRoofVisualParams roofVisualParams;
    public ScpSegmentVisualParams roofTopSegmentPreviewVisualParams;
    public ScpSegmentVisualParams roofBottomSegmentPreviewVisualParams;
    public Material roofPreviewSurfaceMaterial;
    /// <summary>
    /// Stored as the same list reference that was passed in, not a copy.
    /// </summary>
    public List<Color> roomColorSequence;

    public ScpRoofToolParams(ScpRoofVisualParams roofVisualParams, ScpSegmentVisualParams roofTopSegmentPreviewVisualParams, ScpSegmentVisualParams roofBottomSegmentPreviewVisualParams, Material roofPreviewSurfaceMaterial, List<Color> roomColorSequence)
    {
        this.roofVisualParams = roofVisualParams;
        this.roofTopSegmentPreviewVisualParams = roofTopSegmentPreviewVisualParams;
        this.roofBottomSegmentPreviewVisualParams = roofBottomSegmentPreviewVisualParams;
        this.roofPreviewSurfaceMaterial = roofPreviewSurfaceMaterial;
        this.roomColorSequence = roomColorSequence;
    }

    public override EToolName GetToolName()
    {
        return EToolName.ROOF;
    }
}
