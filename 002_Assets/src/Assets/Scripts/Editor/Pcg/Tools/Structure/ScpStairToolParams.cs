/*
 * Bundles the stair gizmo's visual params with two segment styles for the stair tool and
 * identifies that tool as STAIR.
 */
using UnityEngine;

[System.Serializable]
public class ScpStairToolParams : ScpToolParams
{
  public ScpStairVisualParams stairVisualParams;
  public ScpSegmentVisualParams previewSegmentVisualParams;
  public ScpSegmentVisualParams widthPreviewSegmentVisualParams;

  public ScpStairToolParams(
    ScpStairVisualParams newStairVisualParams,
    ScpSegmentVisualParams newPreviewSegmentVisualParams,
    ScpSegmentVisualParams newWidthPreviewSegmentVisualParams)
  {
    this.stairVisualParams = newStairVisualParams;
    this.previewSegmentVisualParams = newPreviewSegmentVisualParams;
    this.widthPreviewSegmentVisualParams = newWidthPreviewSegmentVisualParams;
  }

  /// <summary>
  /// Leaves all three fields null until they are assigned.
  /// </summary>
  public ScpStairToolParams()
  {
  }

  public override EToolName GetToolName() => EToolName.STAIR;
}
