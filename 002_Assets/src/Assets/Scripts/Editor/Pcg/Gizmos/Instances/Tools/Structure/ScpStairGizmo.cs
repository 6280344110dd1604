/*
 * Draws and edits a stair in the editor: a main segment gizmo with two draggable endpoints, a
 * wireframe of six derived corner points joined by nine segments, and two width handles that slide
 * along bounded lines on either side of the segment midpoint. Create calls SetProperties and then
 * Initialize, which builds the pieces in dependency order. UpdateGizmos, also fired whenever the
 * stair's width changes, repositions the corners, the bounds and the handles from the stair. Width
 * drags run inside a modification that is opened on grab, updated on each move and closed on
 * release, while endpoint drops try to link the stair to a snapped port.
 */
using System.Collections;
using System.Collections.Generic;
using EntitySnappingSettings;
using StairTypes;
using UnityEngine;

public class ScpStairGizmo : ScpGizmo
{
  private ScpStair stair;
  private Scp3DSegmentGizmo mainSegmentGizmo;
  /// <summary>
  /// Six corner points of the stair wireframe, placed by UpdateSecondaryPointsPositions; the index
  /// layout is described there.
  /// </summary>
  private ScpWorldPoint[] secondaryWorldPoints;
  /// <summary>
  /// Nine wireframe edges joining pairs of secondaryWorldPoints; they move automatically because
  /// they share the point objects.
  /// </summary>
  private Scp3DSegment[] secondarySegments;
  private Scp3DSegmentGizmo[] secondarySegmentsGizmos;
  private ScpWorldPoint leftWidthHandleWP;
  private ScpWorldPoint rightWidthHandleWP;
  /// <summary>
  /// Midpoint of the main segment; both width handles and both bound segments start from here.
  /// </summary>
  private ScpWorldPoint stairWidthCenterWP;
  /// <summary>
  /// Far ends of the segments that constrain each width handle, so each handle can only slide
  /// between the center and its max point.
  /// </summary>
  private ScpWorldPoint leftWidthMaxPoint;
  private ScpWorldPoint rightWidthMaxPoint;
  private ScpWorldPointGizmo leftWidthHandleGizmo;
  private ScpWorldPointGizmo rightWidthHandleGizmo;
  private ScpStairVisualParams visualParams;
  private ScpModificationTreeExecutionManager modificationTreeExecutionManager;

  public ScpStair GetStair() => this.stair;

  public override IScpEntity GetAssociatedEntity() => this.GetStair();

  /// <summary>
  /// Only the main segment and the two width handles contribute handles; the wireframe segments are
  /// display only.
  /// </summary>
  public override List<ScpGizmoHandle> GetAllGizmosHandles()
  {
    List<ScpGizmoHandle> allGizmosHandles = new List<ScpGizmoHandle>();
    allGizmosHandles.AddRange(this.mainSegmentGizmo.GetAllGizmosHandles());
    allGizmosHandles.AddRange(this.leftWidthHandleGizmo.GetAllGizmosHandles());
    allGizmosHandles.AddRange(this.rightWidthHandleGizmo.GetAllGizmosHandles());
    return allGizmosHandles;
  }

  public override List<ScpGizmo> GetSubGizmos()
  {
    List<ScpGizmo> subGizmos = new List<ScpGizmo>();
    if (this.mainSegmentGizmo != null)
      subGizmos.Add(this.mainSegmentGizmo);
    if (this.secondarySegmentsGizmos != null)
      subGizmos.AddRange(this.secondarySegmentsGizmos);
    return subGizmos;
  }

  public override void SetGizmoMode(EGizmoMode newGizmoMode)
  {
    // The change is measured before the base call so that it compares against the mode held on
    // entry; if the mode is unchanged, the visual params are left as they are.
    bool gizmoModeChanged = newGizmoMode != this.gizmoMode;
    base.SetGizmoMode(newGizmoMode);
    if (!gizmoModeChanged)
      return;
    // Any mode other than ACTIVE, DISABLED included, selects the passive visual set.
    ScpSegmentVisualParams mainSegmentVisualParams = newGizmoMode == EGizmoMode.ACTIVE ? this.visualParams.mainSegmentActiveVisualParams : this.visualParams.mainSegmentPassiveVisualParams;
    ScpSegmentVisualParams secondarySegmentVisualParams = newGizmoMode == EGizmoMode.ACTIVE ? this.visualParams.secondarySegmentActiveVisualParams : this.visualParams.secondarySegmentPassiveVisualParams;
    ScpWorldPointVisualParams widthHandleVisualParams = newGizmoMode == EGizmoMode.ACTIVE ? this.visualParams.widthHandleActiveVisualParams : this.visualParams.widthHandlePassiveVisualParams;
    this.mainSegmentGizmo.SetVisualParams(mainSegmentVisualParams);
    foreach (Scp3DSegmentGizmo segmentsGizmo in this.secondarySegmentsGizmos)
      segmentsGizmo.SetVisualParams(secondarySegmentVisualParams);
    this.leftWidthHandleGizmo.SetVisualParams(widthHandleVisualParams);
    this.rightWidthHandleGizmo.SetVisualParams(widthHandleVisualParams);
  }

  /// <summary>
  /// Created lazily on first use, normally the first width drag, over the stair's modification
  /// event tree, and then reused for later drags.
  /// </summary>
  public ScpModificationTreeExecutionManager GetModificationTreeExecutionManager()
  {
    if (this.modificationTreeExecutionManager == null)
      this.modificationTreeExecutionManager = new ScpModificationTreeExecutionManager(this.stair.GetModificationEventTree());
    return this.modificationTreeExecutionManager;
  }

  public static ScpStairGizmo Create(
    ScpStairGizmo existingGizmo,
    Transform parent,
    ScpTool toolOwner,
    ScpStair stair,
    ScpStairVisualParams visualParams,
    EGizmoMode gizmoMode)
  {
    // With no gizmo to reuse, a new GameObject is created to host the component.
    if (existingGizmo == null)
      existingGizmo = new GameObject("Stair Gizmo").AddComponent<ScpStairGizmo>();
    if (parent != null)
      existingGizmo.transform.SetParent(parent);
    // Properties must be set before Initialize, because every Initialize step reads the stair and
    // the visual params.
    existingGizmo.SetProperties(toolOwner, stair, visualParams, gizmoMode);
    existingGizmo.Initialize();
    return existingGizmo;
  }

  public void SetProperties(
    ScpTool toolOwner,
    ScpStair newStair,
    ScpStairVisualParams newVisualParams,
    EGizmoMode newGizmoMode)
  {
    this.SetProperties(newStair, "", toolOwner);
    this.stair = newStair;
    this.visualParams = newVisualParams;
    this.gizmoMode = newGizmoMode;
  }

  /// <summary>
  /// Order matters: corner points must exist before the segments that reference them, segments
  /// before their gizmos, and the center and max points before the handle gizmos whose segment
  /// constraints are built from them.
  /// </summary>
  public override void Initialize()
  {
    this.InitializeMainSegmentGizmo();
    this.InitializeSecondaryWorldPoints();
    this.InitializeSecondarySegments();
    this.InitializeSecondarySegmentsGizmos();
    this.InitializeWidthHandles();
    this.InitializeWidthHandleBounds();
    this.InitializeWidthHandleGizmos();
    base.Initialize();
  }

  public override void BindListeners()
  {
    base.BindListeners();
    // Any width change on the stair, including ones made by the handles themselves, re-runs
    // UpdateGizmos so the wireframe and the handles follow.
    this.stair.onStairWidthChanged += new System.Action(this.UpdateGizmos);
    this.leftWidthHandleGizmo.GetHandle().onStartGrabbing += new System.Action(this.OnWidthHandleStartMoving);
    this.rightWidthHandleGizmo.GetHandle().onStartGrabbing += new System.Action(this.OnWidthHandleStartMoving);
    this.leftWidthHandleGizmo.GetHandle().onUpdateGrabbing += new System.Action(this.OnWidthHandleUpdateMoving);
    this.rightWidthHandleGizmo.GetHandle().onUpdateGrabbing += new System.Action(this.OnWidthHandleUpdateMoving);
    this.leftWidthHandleGizmo.GetHandle().onEndGrabbing += new System.Action(this.OnWidthHandleEndMove);
    this.rightWidthHandleGizmo.GetHandle().onEndGrabbing += new System.Action(this.OnWidthHandleEndMove);
  }

  public override void UnbindListeners()
  {
    base.UnbindListeners();
    this.stair.onStairWidthChanged -= new System.Action(this.UpdateGizmos);
    this.leftWidthHandleGizmo.GetHandle().onUpdateGrabbing -= new System.Action(this.OnWidthHandleUpdateMoving);
    this.rightWidthHandleGizmo.GetHandle().onUpdateGrabbing -= new System.Action(this.OnWidthHandleUpdateMoving);
    this.leftWidthHandleGizmo.GetHandle().onEndGrabbing -= new System.Action(this.OnWidthHandleEndMove);
    this.rightWidthHandleGizmo.GetHandle().onEndGrabbing -= new System.Action(this.OnWidthHandleEndMove);
  }

  /// <summary>
  /// Corners first, then bounds, then handles: the handle positions read the center point that
  /// UpdateWidthHandlesBounds refreshes.
  /// </summary>
  public override void UpdateGizmos()
  {
    this.UpdateSecondaryPointsPositions();
    this.UpdateWidthHandlesBounds();
    this.UpdateWidthHandlesGizmos();
    base.UpdateGizmos();
  }

  public override void Delete()
  {
    this.mainSegmentGizmo?.Delete();
    foreach (Scp3DSegmentGizmo segmentsGizmo in this.secondarySegmentsGizmos)
      segmentsGizmo.Delete();
    base.Delete();
  }

  private void InitializeMainSegmentGizmo()
  {
    Scp3DSegment mainSegment = this.stair.GetMainSegment();
    this.mainSegmentGizmo = mainSegment.InitializeGizmo(this.transform, this.GetToolOwner(), EGizmoMode.ACTIVE, false, this.visualParams.mainSegmentActiveVisualParams, new List<ScpPositionConstraint>(), null, "");
    // Point A is held to the "Global" plane and point B to "GlobalAbove", and each point gets its
    // own snapping set from the static helpers below.
    this.mainSegmentGizmo.GetPointAGizmo().SetHandlePositionConstraints(ScpStairGizmo.GetStairPointPositionConstraints(true));
    this.mainSegmentGizmo.GetPointAGizmo().SetHandleSnappingSettings(ScpStairGizmo.GetStairFirstPointSnappingSettings(this.stair));
    this.mainSegmentGizmo.GetPointBGizmo().SetHandlePositionConstraints(ScpStairGizmo.GetStairPointPositionConstraints(false));
    this.mainSegmentGizmo.GetPointBGizmo().SetHandleSnappingSettings(ScpStairGizmo.GetStairSecondPointSnappingSettings(this.stair));
    ScpWorldPointGizmo pointAGizmo = this.mainSegmentGizmo.GetPointAGizmo();
    ScpWorldPointGizmo pointBGizmo = this.mainSegmentGizmo.GetPointBGizmo();
    // The lambdas capture the local gizmo variables so each drop reports the world point that was
    // actually dragged.
    pointAGizmo.GetHandle().onEndGrabbing += () => this.OnMainSegmentHandleEndDragging(pointAGizmo.GetWorldPoint());
    pointBGizmo.GetHandle().onEndGrabbing += () => this.OnMainSegmentHandleEndDragging(pointBGizmo.GetWorldPoint());
  }

  private void InitializeSecondaryWorldPoints()
  {
    // All six points start as clones of point A purely as placeholders; their real positions come
    // from UpdateSecondaryPointsPositions.
    this.secondaryWorldPoints = new ScpWorldPoint[6];
    for (int index = 0; index < 6; ++index)
      this.secondaryWorldPoints[index] = this.stair.GetMainSegment().GetPointA().Clone(false);
  }

  private void InitializeSecondarySegments()
  {
    (int, int)[] secondarySegmentPointIndexPairs = new (int, int)[9]
    {
      (0, 1),
      (2, 3),
      (4, 5),
      (0, 2),
      (1, 3),
      (2, 4),
      (3, 5),
      (0, 4),
      (1, 5)
    };
    this.secondarySegments = new Scp3DSegment[9];
    for (int index = 0; index < 9; ++index)
    {
      (int startIndex, int endIndex) = secondarySegmentPointIndexPairs[index];
      // The segments reuse the shared point objects instead of copies, so moving a corner moves
      // every edge attached to it.
      this.secondarySegments[index] = Scp3DSegment.Create(null, this.secondaryWorldPoints[startIndex], this.secondaryWorldPoints[endIndex], this, false, -1, false);
    }
  }

  private void InitializeSecondarySegmentsGizmos()
  {
    this.secondarySegmentsGizmos = new Scp3DSegmentGizmo[9];
    for (int index = 0; index < 9; ++index)
      this.secondarySegmentsGizmos[index] = this.InitializeSecondarySegmentGizmo(this.secondarySegments[index]);
  }

  private Scp3DSegmentGizmo InitializeSecondarySegmentGizmo(Scp3DSegment segment) => segment.InitializeGizmo(this.transform, this.GetToolOwner(), EGizmoMode.ACTIVE, false, this.visualParams.secondarySegmentActiveVisualParams, new List<ScpPositionConstraint>(), null, "");

  /// <summary>
  /// Corner layout: 0/1 are point A pushed to the left/right side, 2/3 are point B pushed to the
  /// left/right side, and 4/5 are 2/3 dropped by the stair height. For example, with B at y = 3 and
  /// a stair height of 3, corners 4 and 5 sit at y = 0.
  /// </summary>
  private void UpdateSecondaryPointsPositions()
  {
    Vector3 worldPosition1 = this.stair.GetMainSegment().GetPointA().GetWorldPosition();
    Vector3 worldPosition2 = this.stair.GetMainSegment().GetPointB().GetWorldPosition();
    Vector3 leftSideOffset = this.stair.GetSideOffset(true);
    Vector3 rightSideOffset = this.stair.GetSideOffset(false);
    float stairHeight = this.stair.GetStairHeight();
    Vector3[] vector3Array = new Vector3[6]
    {
      worldPosition1 + leftSideOffset,
      worldPosition1 + rightSideOffset,
      worldPosition2 + leftSideOffset,
      worldPosition2 + rightSideOffset,
      worldPosition2 + leftSideOffset + Vector3.down * stairHeight,
      worldPosition2 + rightSideOffset + Vector3.down * stairHeight
    };
    for (int index = 0; index < 6; ++index)
      this.secondaryWorldPoints[index].SetWorldPosition(vector3Array[index]);
  }

  private void InitializeWidthHandles()
  {
    // Handles start at the origin and get their real positions on the next UpdateGizmos.
    this.leftWidthHandleWP = ScpWorldPoint.CreateWorld(null, Vector3.zero, this, this, -1, false);
    this.rightWidthHandleWP = ScpWorldPoint.CreateWorld(null, Vector3.zero, this, this, -1, false);
  }

  private void InitializeWidthHandleBounds()
  {
    this.stairWidthCenterWP = ScpWorldPoint.CreateWorld(null, Vector3.zero, this, this, -1, false);
    this.leftWidthMaxPoint = ScpWorldPoint.CreateWorld(null, Vector3.zero, this, this, -1, false);
    this.rightWidthMaxPoint = ScpWorldPoint.CreateWorld(null, Vector3.zero, this, this, -1, false);
  }

  private void InitializeWidthHandleGizmos()
  {
    this.leftWidthHandleGizmo = this.InitializeWidthHandleGizmo(this.leftWidthHandleWP);
    this.rightWidthHandleGizmo = this.InitializeWidthHandleGizmo(this.rightWidthHandleWP);
  }

  private ScpWorldPointGizmo InitializeWidthHandleGizmo(ScpWorldPoint wp)
  {
    List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
    // Each handle is confined to the segment from the width center to its own side's max point, so
    // dragging never crosses to the other side.
    positionConstraints.Add(new ScpSegmentConstraint(this.stairWidthCenterWP, wp == this.leftWidthHandleWP ? this.leftWidthMaxPoint : this.rightWidthMaxPoint));
    return wp.InitializeGizmo(this.GetToolOwner(), this.visualParams.widthHandleActiveVisualParams, EGizmoMode.ACTIVE, positionConstraints, null, true, this.transform, "");
  }

  private void UpdateWidthHandlesBounds()
  {
    this.UpdateWidthCenterPoint();
    this.UpdateWidthMaxPoint(this.leftWidthMaxPoint, EStairSegmentAlignmentMode.LEFT);
    this.UpdateWidthMaxPoint(this.rightWidthMaxPoint, EStairSegmentAlignmentMode.RIGHT);
  }

  private void UpdateWidthCenterPoint()
  {
    Scp3DSegment mainSegment = this.stair.GetMainSegment();
    // Midpoint of the main segment: A + length * direction * 0.5. For example, A = (0,0,0) and B =
    // (0,2,4) give (0,1,2).
    Vector3 position = mainSegment.GetPointA().GetWorldPosition() + mainSegment.GetLength() * mainSegment.GetWorldDirection() * 0.5f;
    this.stairWidthCenterWP.SetWorldPosition(position);
  }

  private void UpdateWidthMaxPoint(ScpWorldPoint boundWP, EStairSegmentAlignmentMode widthDir)
  {
    Vector3 sideDirection = this.stair.GetSideOffset(widthDir == EStairSegmentAlignmentMode.LEFT).normalized;
    // A fixed bound of 10 units from the center, doubled to 20 on the side the stair is aligned
    // to.
    float distance = 10f;
    if (widthDir == this.stair.GetAlignmentMode())
      distance *= 2f;
    Vector3 position = this.stairWidthCenterWP.GetWorldPosition() + sideDirection * distance;
    boundWP.SetWorldPosition(position);
  }

  private void UpdateWidthHandlesGizmos()
  {
    // The handle on the aligned side is disabled, so only the free side can be dragged; with
    // CENTER alignment both follow this gizmo's mode.
    this.leftWidthHandleGizmo.SetGizmoMode(this.stair.GetAlignmentMode() == EStairSegmentAlignmentMode.LEFT ? EGizmoMode.DISABLED : this.gizmoMode);
    this.rightWidthHandleGizmo.SetGizmoMode(this.stair.GetAlignmentMode() == EStairSegmentAlignmentMode.RIGHT ? EGizmoMode.DISABLED : this.gizmoMode);
    this.UpdateWidthHandlePosition(this.leftWidthHandleWP, EStairSegmentAlignmentMode.LEFT);
    this.UpdateWidthHandlePosition(this.rightWidthHandleWP, EStairSegmentAlignmentMode.RIGHT);
    this.leftWidthHandleGizmo.UpdateGizmos();
    this.rightWidthHandleGizmo.UpdateGizmos();
  }

  private void UpdateWidthHandlePosition(ScpWorldPoint widthHandleWP, EStairSegmentAlignmentMode widthDirection)
  {
    Vector3 sideDirection = this.stair.GetSideOffset(widthDirection == EStairSegmentAlignmentMode.LEFT).normalized;
    float distance = this.stair.GetStairWidth();
    // With CENTER alignment each handle sits half the width from the center, so a width of 2 puts
    // each handle 1 unit out; otherwise each handle sits the full width out.
    if (this.stair.GetAlignmentMode() == EStairSegmentAlignmentMode.CENTER)
      distance /= 2f;
    Vector3 position = this.stairWidthCenterWP.GetWorldPosition() + sideDirection * distance;
    widthHandleWP.SetWorldPosition(position);
  }

  private void OnWidthHandleStartMoving() => this.GetModificationTreeExecutionManager().StartModification();

  private void OnWidthHandleUpdateMoving()
  {
    Vector3 worldPosition1 = this.leftWidthHandleWP.GetWorldPosition();
    Vector3 worldPosition2 = this.rightWidthHandleWP.GetWorldPosition();
    // The new width is taken from the gap between the two handles. With CENTER alignment, opposite
    // side directions and a width of 2, dragging one handle 0.5 outward gives a gap of 2.5 and a
    // delta of 0.5, doubled to 1. The width becomes 3, and the next update places each handle 1.5
    // from the center.
    float widthDelta = Vector3.Distance(worldPosition1, worldPosition2) - this.stair.GetStairWidth();
    if (this.stair.GetAlignmentMode() == EStairSegmentAlignmentMode.CENTER)
      widthDelta *= 2f;
    this.stair.SetStairWidth(this.stair.GetStairWidth() + widthDelta, false, false);
    this.GetModificationTreeExecutionManager().UpdateModification();
  }

  private void OnWidthHandleEndMove()
  {
    // On release, the current width is applied once more with the last argument set to true, where
    // drag updates pass false; the modification opened in OnWidthHandleStartMoving is then closed.
    this.stair.SetStairWidth(this.stair.GetStairWidth(), false, true);
    this.GetModificationTreeExecutionManager().EndModification();
  }

  public static List<ScpPositionConstraint> GetStairPointPositionConstraints(
    bool isFirstPoint)
  {
    List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
    // The first point is constrained to the "Global" plane and any other point to "GlobalAbove".
    ScpPlaneConstraint scpPlaneConstraint = new ScpPlaneConstraint(isFirstPoint ? "Global" : "GlobalAbove");
    positionConstraints.Add(scpPlaneConstraint);
    return positionConstraints;
  }

  public static List<Scp3DSegment> GetWallAndFloorSegmentSnappingTargets(
    ScpBuildingFloor buildingFloor)
  {
    List<Scp3DSegment> wallAndFloorSegmentSnappingTargets = new List<Scp3DSegment>();
    // The result holds each wall's base segment plus, for each floor object, a closed loop over
    // its border points.
    foreach (ScpWall wall in buildingFloor.GetWalls())
      wallAndFloorSegmentSnappingTargets.Add(wall.GetWallBaseSegment());
    foreach (ScpFloorObject floorObject in buildingFloor.GetFloorObjects())
    {
      List<ScpWorldPoint> borderPoints = floorObject.GetBorderPoints();
      for (int index = 0; index < borderPoints.Count; ++index)
      {
        ScpWorldPoint pointA = borderPoints[index];
        // The modulo wraps the last point back to the first, so 4 border points give 4 segments,
        // the last running from 3 to 0.
        ScpWorldPoint pointB = borderPoints[(index + 1) % borderPoints.Count];
        Scp3DSegment scp3DSegment = Scp3DSegment.Create(null, pointA, pointB, null, false, -1, false);
        wallAndFloorSegmentSnappingTargets.Add(scp3DSegment);
      }
    }
    return wallAndFloorSegmentSnappingTargets;
  }

  public static ScpSnappingSettings GetStairFirstPointSnappingSettings(ScpStair stairToSnap)
  {
    // The stair's parent floor is used, or the current floor when there is no stair or no such
    // parent; if both are missing, the null-conditional calls below pass null floors.
    ScpBuildingFloor buildingFloor = stairToSnap?.GetParentOfType<ScpBuildingFloor>() ?? ScpLevelManager.GetCurrentBuildingFloor();
    // The first point snaps to its own floor and to the floor 2.5 below, together with the
    // "Global" grid.
    return ScpStairGizmo.GetStairPointSnappingSettings(buildingFloor, buildingFloor?.GetOtherBuildingFloorAtOffset(-2.5f), "Global");
  }

  public static ScpSnappingSettings GetStairSecondPointSnappingSettings(ScpStair stairToSnap)
  {
    ScpBuildingFloor scpBuildingFloor = stairToSnap?.GetParentOfType<ScpBuildingFloor>() ?? ScpLevelManager.GetCurrentBuildingFloor();
    // The second point treats the floor 2.5 above as its main floor and the stair's own floor as
    // the underlying one, together with the "GlobalAbove" grid.
    return ScpStairGizmo.GetStairPointSnappingSettings(scpBuildingFloor?.GetOtherBuildingFloorAtOffset(2.5f), scpBuildingFloor, "GlobalAbove");
  }

  public static ScpSnappingSettings GetStairPointSnappingSettings(
    ScpBuildingFloor buildingFloor,
    ScpBuildingFloor underlyingBuildingFloor,
    string globalGridName = "Global")
  {
    ScpPortSnappingSettings floorFloorPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "wall_sub_segment_outer_point_ports_group", 0.5f, null);
    ScpPortGroupSnappingSettings underlyingFloorPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, underlyingBuildingFloor, "wall_sub_segment_outer_point_ports_group", 0.5f, null);
    ScpPortSnappingSettings pointsPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "wall_sub_outer_segment_ports_group", 0.4f, null);
    ScpPortGroupSnappingSettings underlyingPointsPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, underlyingBuildingFloor, "wall_sub_outer_segment_ports_group", 0.4f, null);
    ScpPortGroupSnappingSettings floorObjectsPointsPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "floor_border_points_group", 0.5f, null);
    ScpPortGroupSnappingSettings floorObjectsSegmentsPortSnapping = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "floor_border_segments_group", 0.4f, null);
    ScpSnapHandlerSnappingSettings globalsSnapping = new ScpSnapHandlerSnappingSettings(new ScpGridSnapHandler(globalGridName), 0.5f);
    // The list itself uses the enum's default value as its prioritization, while each port group
    // inside uses CLOSEST.
    ESnappingPriorityMode prioritizationMode = default(ESnappingPriorityMode);
    // The settings are added in a fixed order, with the grid snapping last.
    List<ScpSnappingSettings> snappingSettingsList = new List<ScpSnappingSettings>();
    snappingSettingsList.Add(floorFloorPortSnapping);
    snappingSettingsList.Add(floorObjectsPointsPortSnapping);
    snappingSettingsList.Add(underlyingFloorPortSnapping);
    snappingSettingsList.Add(pointsPortSnapping);
    snappingSettingsList.Add(floorObjectsSegmentsPortSnapping);
    snappingSettingsList.Add(underlyingPointsPortSnapping);
    snappingSettingsList.Add(globalsSnapping);
    return new ScpPortListSnappingSettings(prioritizationMode, snappingSettingsList);
  }

  private void OnMainSegmentHandleEndDragging(ScpWorldPoint point)
  {
    // Only a drop whose last snapping target is a position link port creates a link; if there is
    // no handle, the null-conditional makes the pattern fail and nothing happens.
    if (point.GetGizmo<ScpWorldPointGizmo>().GetHandle()?.GetLastSnappingTarget() is ScpPositionLinkPort snappedPort)
      ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { snappedPort, this.stair.GetEntityLinksPort(point) });
  }

  /// <summary>
  /// Every sub gizmo takes this gizmo's own mode.
  /// </summary>
  protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo) => this.gizmoMode;
}
