/*
 * Holds the active and passive looks for the stair gizmo's main segment, its wireframe segments
 * and its width handles; ScpStairGizmo picks one of each pair by gizmo mode.
 */
using System;
using EntityVisualTypes;
using UnityEngine;

[Serializable]
public class ScpStairVisualParams
{
  public ScpSegmentVisualParams mainSegmentActiveVisualParams;
  public ScpSegmentVisualParams secondarySegmentActiveVisualParams;
  public ScpWorldPointVisualParams widthHandleActiveVisualParams;
  public ScpSegmentVisualParams mainSegmentPassiveVisualParams;
  public ScpSegmentVisualParams secondarySegmentPassiveVisualParams;
  public ScpWorldPointVisualParams widthHandlePassiveVisualParams;

  /// <summary>
  /// Parameter order differs from field order: both segment actives, then both segment passives,
  /// then the two width handle sets, so positional calls must follow this order rather than the
  /// field list.
  /// </summary>
  public ScpStairVisualParams(
    ScpSegmentVisualParams newMainSegmentActiveVisualParams,
    ScpSegmentVisualParams newSecondarySegmentActiveVisualParams,
    ScpSegmentVisualParams newMainSegmentPassiveVisualParams,
    ScpSegmentVisualParams newSecondarySegmentPassiveVisualParams,
    ScpWorldPointVisualParams newWidthHandleActiveVisualParams,
    ScpWorldPointVisualParams newWidthHandlePassiveVisualParams)
  {
    this.mainSegmentActiveVisualParams = newMainSegmentActiveVisualParams;
    this.secondarySegmentActiveVisualParams = newSecondarySegmentActiveVisualParams;
    this.widthHandleActiveVisualParams = newWidthHandleActiveVisualParams;
    this.mainSegmentPassiveVisualParams = newMainSegmentPassiveVisualParams;
    this.secondarySegmentPassiveVisualParams = newSecondarySegmentPassiveVisualParams;
    this.widthHandlePassiveVisualParams = newWidthHandlePassiveVisualParams;
  }
}
