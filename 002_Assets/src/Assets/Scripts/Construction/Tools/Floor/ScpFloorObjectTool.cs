/*
 * Creates polygonal floor objects on the current building floor, either by clicking border points
 * one at a time or by holding the first press long enough to drag out a four-corner rectangle, and
 * also builds floors from closed loops of walls. Both interactive paths share the same state:
 * floorObjectPoints, a point that follows the cursor, a preview floor and a segment preview, all
 * of which ScpUpdate refreshes. Each placed point also records the port it snapped to. When
 * creation ends, the new floor's border points are linked to those ports by index and
 * ScpUndoRedoManager.ActionDone is called. StartCreatingEntity must run first, because it builds
 * the previews and snapping settings that the input handlers and the update read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ScpFloorObjectTool : ScpTool
{

    /// <summary>
    /// Border points already placed, in placement order. The first one is the closing target and
    /// the last one anchors the segment preview, and index i lines up with index i of
    /// floorObjectPreviewSnappingTargets.
    /// </summary>
    protected List<ScpWorldPoint> floorObjectPoints = new List<ScpWorldPoint>();
    protected ScpFloorObjectToolParams floorObjectToolParams;

    /// <summary>
    /// Point that follows the cursor and is not yet placed. PlaceFloorObjectPoint moves it into
    /// floorObjectPoints and creates a fresh one at the same position.
    /// </summary>
    protected ScpWorldPoint currentFloorObjectPoint;
    /// <summary>
    /// Segment drawn from the cursor point back to the last placed point. With nothing placed, both
    /// of its ends sit on the cursor point.
    /// </summary>
    protected Scp3DSegment segmentToFloorObjectPointPreview;
    /// <summary>
    /// Floor built from an empty border list that receives the placed points through
    /// SetBorderPoints. It is deleted when creation ends or is cancelled.
    /// </summary>
    protected ScpFloorObject floorObjectPreview;
    /// <summary>
    /// Port the cursor point is snapped to right now. Its entity's gizmo is PASSIVE while targeted
    /// and goes back to DISABLED when the target changes or creation stops.
    /// </summary>
    private ScpPositionLinkPort floorObjectPreviewSnappingTarget;
    /// <summary>
    /// Snap port recorded for each placed point, or null when that point did not snap.
    /// EndCreatingEntity links border point i to entry i.
    /// </summary>
    private List<ScpPositionLinkPort> floorObjectPreviewSnappingTargets = new List<ScpPositionLinkPort>();
    /// <summary>
    /// Rebuilt after every placement, because it captures the first placed point when it is built.
    /// </summary>
    private ScpSnappingSettings floorPointPreviewSnappingSettings;

    /// <summary>
    /// How long, in Time.time seconds, the first press must be held before a drag rectangle
    /// replaces click placement.
    /// </summary>
    private const float DRAG_CREATION_THRESHOLD = 0.25f;
    /// <summary>
    /// Time.time of the pending first press, or -1 when no press is pending.
    /// </summary>
    private float _dragStartTime = -1f;
    private bool _bIsDraggingCreation = false;

    /// <summary>
    /// Snapped position of the first press, used as the fixed corner of a drag rectangle.
    /// </summary>
    private Vector3 startDragPosition;
    /// <summary>
    /// Port snapped at the first press, assigned to corner 0 of a drag rectangle.
    /// </summary>
    private ScpPositionLinkPort floorDragStartSnappingTarget;

    public override ScpToolParams GetToolParams()
    {
        return floorObjectToolParams;
    }

    /// <summary>
    /// Library IDs of the fillings given to every new floor, all starting at 20.
    /// </summary>
    private int topSurfaceFillingParamID = DEFAULT_TOP_SURFACE_FILLING_PARAM_ID;
    private int bottomSurfaceFillingParamID = DEFAULT_BOTTOM_SURFACE_FILLING_PARAM_ID;
    private int sideSurfaceFillingParamID = DEFAULT_SIDE_SURFACE_FILLING_PARAM_ID;

    public const int DEFAULT_TOP_SURFACE_FILLING_PARAM_ID = 20;
    public const int DEFAULT_BOTTOM_SURFACE_FILLING_PARAM_ID = 20;
    public const int DEFAULT_SIDE_SURFACE_FILLING_PARAM_ID = 20;

    public int GetTopSurfaceFillingParamID()
    {
        return topSurfaceFillingParamID;
    }

    /// <summary>
    /// Stores the ID and, while a preview exists, applies the matching filling to it at once so the
    /// preview shows the choice. Floors created later read the stored ID in
    /// GetFloorObjectCreationParams.
    /// </summary>
    public void SetTopSurfaceFillingParamID(int id)
    {
        topSurfaceFillingParamID = id;
        if (floorObjectPreview != null)
        {
            floorObjectPreview.SetTopSurfaceFillingParam(ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParamByID(id));
        }
    }

    public int GetBottomSurfaceFillingParamID()
    {
        return bottomSurfaceFillingParamID;
    }

    /// <summary>
    /// Works like the top setter, but for the bottom filling.
    /// </summary>
    public void SetBottomSurfaceFillingParamID(int id)
    {
        bottomSurfaceFillingParamID = id;
        if (floorObjectPreview != null)
        {
            floorObjectPreview.SetBottomSurfaceFillingParam(ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParamByID(id));
        }
    }

    /// <summary>
    /// The library is asked only for floor filling params.
    /// </summary>
    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> list = new List<ELibraryAssetType>();
        list.Add(ELibraryAssetType.FLOOR_FILLING_PARAM);
        return list;
    }

    /// <summary>
    /// The drag trigger runs before the preview update, so a drag that starts this frame is
    /// positioned again by the update that follows.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();

        UpdateDragCreationTrigger();
        UpdateFloorObjectCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        // The params given to this tool must be ScpFloorObjectToolParams; any other type makes
        // this cast throw InvalidCastException.
        floorObjectToolParams = (ScpFloorObjectToolParams)toolParams;
    }

    public override void InitializeTool()
    {
        base.InitializeTool();

        ScpGizmosManager gizmosManager = ScpGizmosManager.GetRef();
        if (gizmosManager != null) gizmosManager.SetupManager();
    }
    public override void BindInputs()
    {
        base.BindInputs();

        // A left-click press is subscribed three times: two selection handlers with different
        // block modes, then the creation press handler. The release handler below either places a
        // point or finishes a drag.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, InputBlockMode.ALL_EXCEPT_ENTITIES, () => TrySelectMBEntityUnderMouse<ScpFloorObject>(true), false, true, false);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, InputBlockMode.ALL_EXCEPT_SELECTED_ENTITIES, () => TrySelectMBEntityUnderMouse<ScpFloorObject>(false), false, true, false);

        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, InputBlockMode.ALL, OnFloorObjectCreationActionInputPressed, false, true, false);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_END, InputBlockMode.ALL, OnFloorObjectCreationActionInputReleased, false, true, false);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, InputBlockMode.ALL, CancelEntityCreation, true, true, false);

        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, InputBlockMode.ALL_EXCEPT_ENTITIES, UnselectAllEntitiesOfType<ScpFloorObject>, true, true, false);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, InputBlockMode.ALL, TryDeleteSelectedEntities<ScpFloorObject>, true, true, false);
        // Undo maps to RevertCreationStep, which removes placed points one at a time and only
        // cancels once none remain.
        SubscribeToInput(EInputAction.UNDO, EInputPressStep.PRESS_START, InputBlockMode.MULTIPLE_STEPS, RevertCreationStep, true, true, false);
    }

    /// <summary>
    /// Besides the base cleanup, removes this tool's selectable handles from the gizmo manager and
    /// deselects every floor object.
    /// </summary>
    public override void StopTool()
    {
        base.StopTool();

        ScpGizmosManager gizmosManager = ScpGizmosManager.GetRef();
        if (gizmosManager != null) gizmosManager.ClearSelectableHandles(this);

        UnselectAllEntitiesOfType<ScpFloorObject>();
    }

    /// <summary>
    /// Every floor object gets one plane constraint named Global, including the null that
    /// InitializeFloorObjectPreviewGizmo passes in.
    /// </summary>
    protected List<ScpPositionConstraint> GetFloorObjectPositionConstraints(ScpFloorObject floorObject)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        constraints.Add(new ScpPlaneConstraint("Global"));

        return constraints;
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        base.RegisterEntity(entity);
    }

    private List<ScpPositionConstraint> GetFloorObjectPreviewPositionConstraints(ScpFloorObject floorObject)
    {
        return GetFloorObjectPositionConstraints(floorObject);
    }

    /// <summary>
    /// Builds the snapping rules for a floor's border points as a FIRST-mode list of three tiers:
    /// point ports, then segment ports, then a grid. Ports come from the building floor that holds
    /// floorObject and from the floor found at offset -2.5 from it. Every entry is given 0.5 and
    /// the same delegate returning floorObject's own link ports.
    /// </summary>
    public ScpSnappingSettings GetFloorBorderPointsSnappingSettings(ScpFloorObject floorObject)
    {
        ScpBuildingFloor currentBuildingFloor = floorObject.GetParentOfType<ScpBuildingFloor>();
        // Null when floorObject has no parent building floor, because of the ?. operator; the
        // other-floor entries then receive null.
        ScpBuildingFloor otherBuildingFloor = currentBuildingFloor?.GetOtherBuildingFloorAtOffset(-2.5f);

        // Shared by every entry below. It reads floorObject each time it is called and returns
        // null when floorObject is null.
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate getFloorLinksPortsDelegate = () =>
        {
            if (floorObject == null) return null;
            return floorObject.GetEntityLinksPorts();
        };

        ScpPortSnappingSettings currentFloorPortA = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "wall_base_segment_point_a", 0.5f, getFloorLinksPortsDelegate);
        ScpPortSnappingSettings currentFloorPortB = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "wall_base_segment_point_b", 0.5f, getFloorLinksPortsDelegate);
        ScpPortGroupSnappingSettings upWallBottomPointPortGroup = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, otherBuildingFloor, "wall_top_segment_point_ports_group", 0.5f, getFloorLinksPortsDelegate);
        ScpPortSnappingSettings upWallCenterPort = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, otherBuildingFloor, "wall_top_center_segment", 0.5f, getFloorLinksPortsDelegate);
        ScpPortSnappingSettings floorPointsGroupCurrentFloorPortGroup = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "floor_border_points_group", 0.5f, getFloorLinksPortsDelegate);
        ScpPortSnappingSettings stairPointsGroupCurrentFloorPortGroup = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "stair_points_group", 0.5f, getFloorLinksPortsDelegate);
        ScpPortGroupSnappingSettings stairPointsGroupOtherFloorPortGroup = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, otherBuildingFloor, "stair_points_group", 0.5f, getFloorLinksPortsDelegate);

        // Point tier: wall base segment ends and floor border point and stair point groups on this
        // floor, plus wall top point groups and stair points on the other floor.
        ScpPortListSnappingSettings pointPortSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST,
            new List<ScpSnappingSettings>()
            {
                currentFloorPortA,
                currentFloorPortB,
                upWallBottomPointPortGroup,
                floorPointsGroupCurrentFloorPortGroup,
                stairPointsGroupCurrentFloorPortGroup,
                stairPointsGroupOtherFloorPortGroup,
            });

        ScpPortSnappingSettings currentFloorBorderSegmentsSnappingSettings = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "wall_base_segment", 0.5f, getFloorLinksPortsDelegate);
        ScpPortSnappingSettings currentFloorGroupBorderSegmentsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, currentBuildingFloor, "floor_border_segments_group", 0.5f, getFloorLinksPortsDelegate);

        // Segment tier: wall base segments and floor border segment groups on this floor, plus
        // wall top centre segments on the other floor.
        ScpPortListSnappingSettings wallSegmentsSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST,
                new List<ScpSnappingSettings>()
                {
                    currentFloorBorderSegmentsSnappingSettings,
                    currentFloorGroupBorderSegmentsSnappingSettings,
                    upWallCenterPort,
                });

        ScpSnapHandlerSnappingSettings gridSnapSettings = new ScpSnapHandlerSnappingSettings(new ScpGridSnapHandler("Global"), 0.5f);

        // The tiers are listed in the order points, segments, grid, so the grid comes last in this
        // FIRST-mode list.
        return new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>()
            {
                pointPortSnappingSettings,
                wallSegmentsSnappingSettings,
                gridSnapSettings,
            });
    }

    /// <summary>
    /// Snapping for the cursor point during creation. With no point placed, it is the plain
    /// border-point snapping. After that, an entry built around the first placed point's port is
    /// put ahead of the plain rules, letting the cursor land on that point so
    /// PlaceFloorObjectPoint's 0.05 closing check can end the polygon.
    /// </summary>
    private ScpSnappingSettings GetFloorPointPreviewSnappingSettings()
    {
        ScpSnappingSettings originalSnappingSettings = GetFloorBorderPointsSnappingSettings(floorObjectPreview);
        if (floorObjectPoints.Count == 0)
        {
            return originalSnappingSettings;
        }

        ScpWorldPoint firstPoint = floorObjectPoints[0];
        // firstPoint is captured when these settings are built. The first delegate yields only
        // that point's port, and the second yields the ports of placed points from index 1 onward,
        // reading floorObjectPoints and floorObjectPreview when it is called.
        ScpPortSnappingSettings sameFirstPointSnappingSettings = new ScpPortSnappingSettings(ESnappingPriorityMode.FIRST, ScpLevelManager.GetCurrentBuildingFloor(), () =>
        {
            List<ScpEntityLinkPort> ports = new List<ScpEntityLinkPort>();
            ports.Add(floorObjectPreview.GetEntityLinksPort(firstPoint));
            return ports;
        }, 0.5f, () =>
        {
            List<ScpWorldPoint> points = floorObjectPoints;
            List<ScpEntityLinkPort> ports = new List<ScpEntityLinkPort>();
            for (int i = 1; i < points.Count; i++)
            {
                ScpWorldPoint point = points[i];
                ports.Add(floorObjectPreview.GetEntityLinksPort(point));
            }
            return ports;
        });

        return new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>() {
                sameFirstPointSnappingSettings,
                originalSnappingSettings
            }
        );
    }

    /// <summary>
    /// Refuses to start while a creation is already running. The preview floor is created before
    /// the point preview and the snapping settings, because the point is created from
    /// floorObjectPreview and the snapping settings read its parent floor and link ports.
    /// </summary>
    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity()) return false;

        UnselectAllEntitiesOfType<ScpFloorObject>();
        base.StartCreatingEntity();
        // The starting cursor position is where the mouse ray hits the horizontal plane through
        // the origin; the next update replaces it with the constrained, snapped position.
        Vector3 startPos = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));

        floorObjectPoints.Clear();
        floorObjectPreview = CreateEmptyFloorObjectPreview();
        currentFloorObjectPoint = CreateEmptyPointPreview(startPos);
        segmentToFloorObjectPointPreview = CreateEmptySegmentPreview();

        floorPointPreviewSnappingSettings = GetFloorPointPreviewSnappingSettings();
        // OnStartModification receives the cursor point before ApplySnapping is first called on
        // it.
        floorPointPreviewSnappingSettings.OnStartModification(currentFloorObjectPoint);

        return true;
    }

    /// <summary>
    /// floorObjectPreview must already exist, since it is passed to ScpWorldPoint.CreateWorld and
    /// to the point's plane constraint.
    /// </summary>
    public ScpWorldPoint CreateEmptyPointPreview(Vector3 pos)
    {
        ScpWorldPoint worldPointPreview = ScpWorldPoint.CreateWorld(null, pos, floorObjectPreview, floorObjectPreview, -1, true);
        worldPointPreview.InitializeGizmo(this, floorObjectToolParams.floorObjectVisualParams.handlesVisualParams, EGizmoMode.PASSIVE, GetFloorObjectPreviewPositionConstraints(floorObjectPreview), null, true);
        return worldPointPreview;
    }

    /// <summary>
    /// Starts from an empty border list. Both preview flags are set before the gizmo is made, and
    /// test mode returns without a gizmo.
    /// </summary>
    public ScpFloorObject CreateEmptyFloorObjectPreview()
    {
        ScpFloorObject floorObject = ScpFloorObject.Create(null, ScpLevelManager.GetCurrentBuildingFloor(),
                                                            GetFloorObjectCreationParams(new List<ScpWorldPoint>()),
                                                            -1, false);

        floorObject.SetIsCreationPreview(true);
        floorObject.SetIsPreview(true);

        if (ScpStateManager.IsInTestMode())
            return floorObject;

        InitializeFloorObjectPreviewGizmo(floorObject);

        return floorObject;
    }

    /// <summary>
    /// Passive gizmo with the floor visuals and the plane constraint. Null is passed as the last
    /// argument, the position where InitializeGizmoOfEntity gives edited floors their snapping
    /// settings.
    /// </summary>
    private void InitializeFloorObjectPreviewGizmo(ScpFloorObject floorObject)
    {
        if (floorObject == null) return;
        floorObject.InitializeGizmo(this, EGizmoMode.PASSIVE, floorObjectToolParams.floorObjectVisualParams, GetFloorObjectPositionConstraints(null), null);
    }

    /// <summary>
    /// Created through CreateEmpty; UpdateFirstSegmentPreview then places its ends on every update.
    /// </summary>
    private Scp3DSegment CreateEmptySegmentPreview()
    {
        Scp3DSegment segmentPreview = Scp3DSegment.CreateEmpty(null, null);
        segmentPreview.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false, floorObjectToolParams.floorObjectVisualParams.borderVisualParams, null, null);
        return segmentPreview;
    }

    /// <summary>
    /// While dragging, only the rectangle is updated. Otherwise the mouse ray is constrained to the
    /// Global plane, snapped unless CTRL is held, and written to the cursor point. The snap
    /// target's highlight is then moved if the target changed.
    /// </summary>
    private void UpdateFloorObjectCreationPreview()
    {
        if (_bIsDraggingCreation)
        {
            UpdateDragCreationPreview();
            return;
        }

        // Nothing is tracked before StartCreatingEntity or after the previews have been torn down.
        if (!IsCreatingEntity() || floorObjectPreview == null || currentFloorObjectPoint == null)
            return;

        Ray ray = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
        Vector3 forcedPosition = ScpConstraintApplier.ApplyPositionConstraints(ray, GetFloorObjectPreviewPositionConstraints(floorObjectPreview), currentFloorObjectPoint.GetWorldPosition());

        ScpPositionLinkPort originalTarget = floorObjectPreviewSnappingTarget;
        ISnappingTarget resolvedTarget = null;
        // Holding CTRL skips snapping and clears the target, so the point stays at the constrained
        // ray position.
        if (InputManager.GetRef().GetInputActionHoldState(EInputAction.CTRL) == false)
        {
            floorPointPreviewSnappingSettings.ApplySnapping(currentFloorObjectPoint, ref forcedPosition, out resolvedTarget);
            floorObjectPreviewSnappingTarget = resolvedTarget as ScpPositionLinkPort;
        }
        else
        {
            floorObjectPreviewSnappingTarget = null;
        }

        // Comparing against the target from before this update means gizmo modes change once per
        // switch of target, not on every update.
        if (originalTarget != floorObjectPreviewSnappingTarget)
        {
            if (originalTarget != null)
            {
                // The target that was left loses its highlight, and the newly hit target's gizmo
                // is shown as PASSIVE.
                originalTarget.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
            }

            if (floorObjectPreviewSnappingTarget != null)
            {
                floorObjectPreviewSnappingTarget.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.PASSIVE);
            }
        }

        currentFloorObjectPoint.SetWorldPosition(forcedPosition);

        UpdateFirstSegmentPreview();

        floorObjectPreview.GetGizmo()?.UpdateGizmos();
        currentFloorObjectPoint.GetGizmo()?.UpdateGizmos();
        segmentToFloorObjectPointPreview.GetGizmo()?.UpdateGizmos();
    }

    /// <summary>
    /// firstPoint holds the last placed point's position. With no point placed, it equals the
    /// cursor position and the segment has zero length.
    /// </summary>
    private void UpdateFirstSegmentPreview()
    {
        Vector3 point = currentFloorObjectPoint.GetWorldPosition();
        Vector3 firstPoint = floorObjectPoints.Count > 0 ? floorObjectPoints.Last().GetWorldPosition() : point;
        segmentToFloorObjectPointPreview.GetPointA().SetWorldPosition(point);
        segmentToFloorObjectPointPreview.GetPointB().SetWorldPosition(firstPoint);
    }

    /// <summary>
    /// Undo step during creation: drops the last placed point, or cancels creation when no point is
    /// placed. The preview border is reset to the remaining points before the removed point is
    /// deleted, and the last recorded snap target is dropped with it. The cursor point stays where
    /// it is.
    /// </summary>
    public override bool RevertCreationStep()
    {
        if (!isCreatingEntity) return false;
        if (floorObjectPoints.Count == 0)
        {
            return CancelEntityCreation();
        }

        ScpWorldPoint worldPointToDelete = floorObjectPoints.Last();
        floorObjectPoints.Remove(worldPointToDelete);

        UpdateFloorPreviewMesh();

        worldPointToDelete.Delete();

        if (floorObjectPreviewSnappingTargets.Count > 0)
        {
            ScpPositionLinkPort snappingTarget = floorObjectPreviewSnappingTargets.Last();
            floorObjectPreviewSnappingTargets.Remove(snappingTarget);
        }

        return true;
    }

    /// <summary>
    /// Handles only the first press of a creation. Once any point is placed it returns false,
    /// _dragStartTime stays -1, and the release just places a point. The press is snapped like the
    /// update does, without the CTRL check, and its position and port become the drag anchor.
    /// </summary>
    public bool OnFloorObjectCreationActionInputPressed()
    {
        if (!IsCreatingEntity())
            return false;

        if (floorObjectPoints != null && floorObjectPoints.Count > 0)
            return false;

        Ray ray = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
        Vector3 forcedPosition = ScpConstraintApplier.ApplyPositionConstraints(ray, GetFloorObjectPreviewPositionConstraints(floorObjectPreview), currentFloorObjectPoint.GetWorldPosition());

        ISnappingTarget resolvedTarget;
        floorPointPreviewSnappingSettings.ApplySnapping(currentFloorObjectPoint, ref forcedPosition, out resolvedTarget);
        floorDragStartSnappingTarget = resolvedTarget as ScpPositionLinkPort;
        startDragPosition = forcedPosition;

        // Starts the hold timer that UpdateDragCreationTrigger checks.
        _dragStartTime = Time.time;

        return true;
    }

    /// <summary>
    /// Clearing _dragStartTime first stops a later update from starting a drag.
    /// </summary>
    public bool OnFloorObjectCreationActionInputReleased()
    {
        if (!IsCreatingEntity())
            return false;

        _dragStartTime = -1f;

        // A release before the drag started places the cursor point; a release during a drag
        // finishes the rectangle.
        if (!_bIsDraggingCreation)
        {
            PlaceFloorObjectPoint();
        }
        else
        {
            EndCreatingEntity();
        }

        return true;
    }

    /// <summary>
    /// Closing rule: a click within 0.05 of the first placed point deletes the cursor point and
    /// ends creation. For example, with the first point at (0,0,0) and the cursor at (0.03,0,0),
    /// 0.03 &lt; 0.05 and the polygon closes.
    /// </summary>
    private void PlaceFloorObjectPoint()
    {
        float DIST_CLOSE_THRESHOLD = 0.05f;

        ScpWorldPoint firstPoint = floorObjectPoints.Count > 0 ? floorObjectPoints[0] : null;
        float distToFirstPoint = firstPoint != null ? Vector3.Distance(currentFloorObjectPoint.GetWorldPosition(), firstPoint.GetWorldPosition()) : 0;
        // Drag mode skips the closing rule, because its four corners all start on the same spot
        // and would otherwise close at once.
        if (firstPoint != null && distToFirstPoint < DIST_CLOSE_THRESHOLD && !_bIsDraggingCreation)
        {
            currentFloorObjectPoint?.Delete();
            EndCreatingEntity();
            return;
        }

        // Drag mode records its own targets in StartDragCreation, so only click placement appends
        // the current target here.
        if (!_bIsDraggingCreation)
        {
            floorObjectPreviewSnappingTargets.Add(floorObjectPreviewSnappingTarget);
        }
        floorObjectPreviewSnappingTarget = null;
        floorObjectPoints.Add(currentFloorObjectPoint);

        // A new cursor point starts where the placed one is. The snapping settings are rebuilt so
        // that, after the first placement, they include the first-point entry.
        currentFloorObjectPoint = CreateEmptyPointPreview(currentFloorObjectPoint.GetWorldPosition());
        floorPointPreviewSnappingSettings = GetFloorPointPreviewSnappingSettings();

        UpdateFloorPreviewMesh();
    }

    /// <summary>
    /// The preview gets a copy of the list, so later Add and Remove calls on floorObjectPoints do
    /// not touch the list object it was given.
    /// </summary>
    private void UpdateFloorPreviewMesh()
    {
        if (floorObjectPreview == null)
            return;

        List<ScpWorldPoint> borderPoints = new List<ScpWorldPoint>(floorObjectPoints);
        floorObjectPreview.SetBorderPoints(borderPoints);

        floorObjectPreview.GetGizmo()?.UpdateGizmos();
    }

    /// <summary>
    /// Resets the drag state, deletes the preview floor, cursor point and segment, and returns the
    /// highlighted target's gizmo to DISABLED before the base cleanup. floorObjectPoints is left as
    /// is; StartCreatingEntity clears it on the next start.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity())
            return false;

        startDragPosition = Vector3.zero;
        _dragStartTime = -1f;
        _bIsDraggingCreation = false;

        if (floorObjectPreview != null)
        {
            floorObjectPreview.Delete();
        }
        floorObjectPreview = null;

        if (currentFloorObjectPoint != null)
        {
            currentFloorObjectPoint.Delete();
        }
        currentFloorObjectPoint = null;

        if (segmentToFloorObjectPointPreview != null)
        {
            segmentToFloorObjectPointPreview.Delete();
        }
        segmentToFloorObjectPointPreview = null;

        if (floorObjectPreviewSnappingTarget != null)
        {
            floorObjectPreviewSnappingTarget.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
        }
        floorObjectPreviewSnappingTargets.Clear();
        floorObjectPreviewSnappingTarget = null;

        base.CancelEntityCreation();
        return true;
    }

    /// <summary>
    /// With fewer than 3 points no floor is built: when the cancel succeeds, false is returned. For
    /// example, closing on the first point after only two placements cancels the creation.
    /// </summary>
    public override bool EndCreatingEntity()
    {
        if (floorObjectPoints.Count < 3 && CancelEntityCreation())
            return false;

        base.EndCreatingEntity();

        if (floorObjectPreview == null)
            return false;

        // The snap targets are reversed when the placed points do not wind clockwise around up,
        // then paired index by index with the new floor's border points in the loop below.
        if (!GeometryHelper.IsWPPolygonClockwise(floorObjectPoints, Vector3.up))
        {
            floorObjectPreviewSnappingTargets.Reverse();
        }

        // The new floor is built from clones of floorObjectPoints. Each of its border points that
        // has a recorded target gets its link port tied to that target.
        ScpFloorObject newFloorObject = CompleteFloorObjectCreation(floorObjectPoints);
        for (int i = 0; i < newFloorObject.GetBorderPoints().Count; i++)
        {
            ScpPositionLinkPort snappingTarget = floorObjectPreviewSnappingTargets[i];
            if (snappingTarget != null)
            {
                ScpWorldPoint borderPoint = newFloorObject.GetBorderPoints()[i];
                ScpEntityLinkPort wpLinkPort = newFloorObject.GetEntityLinksPort(borderPoint);

                ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { wpLinkPort, snappingTarget });
            }
        }
        // ActionDone is called once, after the floor is created and all links are tried.
        ScpUndoRedoManager.ActionDone();

        // Teardown matches CancelEntityCreation, except that the created floor is kept.
        if (floorObjectPreviewSnappingTarget != null)
        {
            floorObjectPreviewSnappingTarget.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
        }
        segmentToFloorObjectPointPreview.Delete();
        segmentToFloorObjectPointPreview = null;
        floorObjectPreview.Delete();
        floorObjectPreview = null;
        currentFloorObjectPoint = null;

        floorObjectPreviewSnappingTargets.Clear();
        floorObjectPreviewSnappingTarget = null;

        startDragPosition = Vector3.zero;
        _dragStartTime = -1f;
        _bIsDraggingCreation = false;

        return true;
    }
    /// <summary>
    /// Looks up the three fillings by their stored IDs and clones each border point, so the new
    /// floor gets its own points rather than the points passed in.
    /// </summary>
    private ScpFloorObjectParams GetFloorObjectCreationParams(List<ScpWorldPoint> borderPoints)
    {
        ScpSurfaceFillingParamLib lib = ScpLibManager.GetSurfaceFillingParamLib();
        ScpSurfaceFillingParam topSurfaceFillingParam = lib.GetSurfaceFillingParamByID(topSurfaceFillingParamID);
        ScpSurfaceFillingParam bottomSurfaceFillingParam = lib.GetSurfaceFillingParamByID(bottomSurfaceFillingParamID);
        ScpSurfaceFillingParam sideSurfaceFillingParam = lib.GetSurfaceFillingParamByID(sideSurfaceFillingParamID);

        List<ScpWorldPoint> copyBorderPoints = new List<ScpWorldPoint>();
        foreach (ScpWorldPoint point in borderPoints)
        {
            ScpWorldPoint copy = point.Clone(true);
            copyBorderPoints.Add(copy);
        }

        ScpFloorObjectParams floorObjectParams = new ScpFloorObjectParams(0,
                                                                        copyBorderPoints,
                                                                        topSurfaceFillingParam,
                                                                        bottomSurfaceFillingParam,
                                                                        sideSurfaceFillingParam,
                                                                        0.01f,
                                                                        0.1f);
        return floorObjectParams;
    }

    /// <summary>
    /// Creates a non-preview floor on the current building floor and raises onEntityCreated with
    /// its ID. It then registers the floor and selects it unless shouldSelectEntity is false.
    /// shouldRegisterFloorObjects is passed to Create as its last argument.
    /// </summary>
    public virtual ScpFloorObject CompleteFloorObjectCreation(List<ScpWorldPoint> borderPoints, bool shouldSelectEntity = true)
    {
        ScpFloorObjectParams floorObjectParams = GetFloorObjectCreationParams(borderPoints);

        ScpFloorObject createdFloorObject = ScpFloorObject.Create(null, ScpLevelManager.GetCurrentBuildingFloor(),
                                                                    floorObjectParams,
                                                                    -1,
                                                                    floorObjectToolParams.shouldRegisterFloorObjects);
        createdFloorObject.SetIsPreview(false);
        createdFloorObject.SetIsCreationPreview(false);
        onEntityCreated?.Invoke(createdFloorObject.GetEntityID());

        RegisterEntity(createdFloorObject);
        if (shouldSelectEntity)
        {
            SelectEntity(createdFloorObject);
        }
        return createdFloorObject;
    }

    /// <summary>
    /// Starts drag mode once the first press has been held for DRAG_CREATION_THRESHOLD. For a press
    /// at Time.time 10.0, an update at 10.2 waits because 0.2 &lt; 0.25, and an update at 10.3
    /// starts the drag.
    /// </summary>
    private void UpdateDragCreationTrigger()
    {
        if (!IsCreatingEntity()) return;
        if (_bIsDraggingCreation || _dragStartTime < 0f) return;

        ScpLog.Debug("UpdateDragCreationTrigger");

        if (Time.time - _dragStartTime < DRAG_CREATION_THRESHOLD)
            return;

        StartDragCreation();
    }

    /// <summary>
    /// _bIsDraggingCreation is set before placing points, so PlaceFloorObjectPoint skips both its
    /// closing check and its target recording. The four calls place four corners at the cursor
    /// point's position, each followed by a new cursor point. The target list is rebuilt with the
    /// press target at corner 0 and null for the rest.
    /// </summary>
    private void StartDragCreation()
    {
        ScpLog.Debug("StartDragCreation");

        _bIsDraggingCreation = true;

        floorObjectPreviewSnappingTargets = new List<ScpPositionLinkPort>();

        for (int i = 0; i < 4; i++)
        {
            PlaceFloorObjectPoint();
            floorObjectPreviewSnappingTargets.Add(i == 0 ? floorDragStartSnappingTarget : null);
        }

        UpdateDragCreationPreview();
    }

    /// <summary>
    /// Moves the four corners to the rectangle spanned by the press position and the snapped
    /// cursor, keeps the cursor point on corner 2, and asks the preview to plan a mesh rebuild.
    /// </summary>
    private void UpdateDragCreationPreview()
    {
        if (!IsCreatingEntity() || !_bIsDraggingCreation || floorObjectPreview == null)
            return;

        ScpLog.Debug("UpdateDragCreationPreview");

        Vector3[] points = GetDragCreationPreviewPositions();
        if (points == null)
            return;

        for (int i = 0; i < points.Length; i++)
        {
            if (i >= floorObjectPoints.Count)
                break;
            floorObjectPoints[i].SetWorldPosition(points[i]);
        }

        currentFloorObjectPoint.SetWorldPosition(points[2]);
        currentFloorObjectPoint.GetGizmo()?.UpdateGizmos();

        floorObjectPreview.PlanMeshGeneration();
    }

    /// <summary>
    /// Corners in order: anchor, anchor + z, anchor + x + z, anchor + x, where x and z come from
    /// the snapped cursor offset. Needs all four corners placed, and stores the cursor's snap
    /// target as entry 2, the corner under the cursor.
    /// </summary>
    private Vector3[] GetDragCreationPreviewPositions()
    {
        if (floorObjectPoints.Count < 4)
            return null;

        Ray ray = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
        Vector3 currentWorld = ScpConstraintApplier.ApplyPositionConstraints(ray, GetFloorObjectPreviewPositionConstraints(floorObjectPreview), currentFloorObjectPoint.GetWorldPosition());

        ISnappingTarget resolvedTarget;
        floorPointPreviewSnappingSettings.ApplySnapping(currentFloorObjectPoint, ref currentWorld, out resolvedTarget);

        if (floorObjectPreviewSnappingTargets.Count > 2)
        {
            floorObjectPreviewSnappingTargets[2] = resolvedTarget as ScpPositionLinkPort;
        }

        Vector3 offset = currentWorld - startDragPosition;
        float x = offset.x;
        float z = offset.z;

        Vector3[] pts = new Vector3[]
        {
            startDragPosition,
            startDragPosition + new Vector3(0, 0, z),
            startDragPosition + new Vector3(x, 0, z),
            startDragPosition + new Vector3(x, 0, 0)
        };

        // When x and z have opposite signs, corners 1 and 3 are swapped to keep one rotation
        // sense. With anchor (0,0,0) and cursor (2,0,3), the corners
        // (0,0,0),(0,0,3),(2,0,3),(2,0,0) give a shoelace sum over (x,z) of -12. With cursor
        // (2,0,-3), the unswapped order would give +12; swapped it is
        // (0,0,0),(2,0,0),(2,0,-3),(0,0,-3), again -12.
        if (x * z < 0)
        {
            (pts[1].z, pts[3].z) = (pts[3].z, pts[1].z);
            (pts[1].x, pts[3].x) = (pts[3].x, pts[1].x);
        }

        return pts;
    }

    /// <summary>
    /// Builds a floor for the closed wall loop through createdWall, or returns an existing floor
    /// instead. If the loop found first does not wind clockwise in XZ, the search is rerun with
    /// false as its third argument and that result is used without checking it again. An existing
    /// floor whose outline holds every loop point, or one lying entirely inside the loop, is
    /// returned and no floor is created.
    /// </summary>
    public ScpFloorObject TryCreatingAutoFloorFromCreatedWall(ScpWall createdWall)
    {
        List<ScpWall> walls = ScpLevelManager.GetCurrentBuildingFloor().GetWalls();
        List<ScpPathFinderHelper.ScpPathPoint> closedLoopPathPoints = ScpPathFinderHelper.FindClosedLoopFromWalls(walls, createdWall);
        if (closedLoopPathPoints == null || closedLoopPathPoints.Count == 0)
            return null;

        bool isClockwise = GeometryHelper.IsPolygonClockwise(closedLoopPathPoints.Select(pathPoint => new Vector2(pathPoint.worldPoint.GetWorldPosition().x, pathPoint.worldPoint.GetWorldPosition().z)).ToList());
        if (!isClockwise)
        {
            closedLoopPathPoints = ScpPathFinderHelper.FindClosedLoopFromWalls(walls, createdWall, false);
            if (closedLoopPathPoints == null || closedLoopPathPoints.Count == 0)
                return null;
        }

        List<ScpWorldPoint> borderPoints = closedLoopPathPoints.Select(pathPoint => pathPoint.worldPoint).ToList();
        ScpFloorObject containingFloorObject = FindFloorObjectContainingAllPoints(borderPoints);
        if (containingFloorObject != null)
            return containingFloorObject;

        ScpFloorObject containedFloorObject = FindContainedFloorObject(borderPoints);
        if (containedFloorObject != null)
            return containedFloorObject;

        // Each new border point i is linked to the wall port recorded on path point i, so this
        // pairing relies on the floor keeping the path's order.
        List<ScpWorldPoint> floorObjectBorderPointsCopy = new List<ScpWorldPoint>();
        foreach (ScpPathFinderHelper.ScpPathPoint pathPoint in closedLoopPathPoints)
        {
            ScpWorldPoint copy = pathPoint.worldPoint.Clone(true);
            floorObjectBorderPointsCopy.Add(copy);
        }

        // The floor created here is not selected.
        ScpFloorObject newFloorObject = CompleteFloorObjectCreation(floorObjectBorderPointsCopy, shouldSelectEntity: false);
        for (int i = 0; i < closedLoopPathPoints.Count; i++)
        {
            ScpWorldPoint floorWorldPoint = newFloorObject.GetBorderPoints()[i];
            ScpEntityLinkPort wallWorldPoint = closedLoopPathPoints[i].correspondingPort;

            ScpEntityLinkPort wpLinkPort = newFloorObject.GetEntityLinksPort(floorWorldPoint);

            ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { wpLinkPort, wallWorldPoint });
        }
        ScpUndoRedoManager.ActionDone();

        return newFloorObject;
    }

    /// <summary>
    /// Returns the first floor on the current building floor whose XZ outline contains all the
    /// given points, stopping each floor's test at its first miss. An empty point list matches the
    /// first floor.
    /// </summary>
    private ScpFloorObject FindFloorObjectContainingAllPoints(List<ScpWorldPoint> containedBorderPoints)
    {
        foreach (ScpFloorObject existingFloorObject in ScpLevelManager.GetCurrentBuildingFloor().GetFloorObjects())
        {
            List<Vector2> boundaryPoints = existingFloorObject.GetBorderPoints().Select(wp => wp.GetWorldPosition()).ToList().Select(pos => new Vector2(pos.x, pos.z)).ToList();
            bool allNewPointsContainedInOldPolygon = true;
            foreach (ScpWorldPoint borderPoint in containedBorderPoints)
            {
                Vector3 bdPos = borderPoint.GetWorldPosition();
                Vector2 bdPoint = new Vector2(bdPos.x, bdPos.z);
                if (!GeometryHelper.IsPointInsidePolygon(boundaryPoints, bdPoint))
                {
                    allNewPointsContainedInOldPolygon = false;
                    break;
                }
            }
            if (allNewPointsContainedInOldPolygon)
                return existingFloorObject;
        }
        return null;
    }

    /// <summary>
    /// The reverse test: returns the first existing floor whose border points all lie inside the
    /// given XZ outline. A floor with no border points matches without any test.
    /// </summary>
    private ScpFloorObject FindContainedFloorObject(List<ScpWorldPoint> containingBorderPoints)
    {
        List<Vector2> containingBoundaryPoints = containingBorderPoints.Select(wp => new Vector2(wp.GetWorldPosition().x, wp.GetWorldPosition().z)).ToList();

        foreach (ScpFloorObject existingFloorObject in ScpLevelManager.GetCurrentBuildingFloor().GetFloorObjects())
        {
            bool allOldPointsContainedInNewPolygon = true;
            foreach (ScpWorldPoint borderPoint in existingFloorObject.GetBorderPoints())
            {
                Vector3 bdPos = borderPoint.GetWorldPosition();
                Vector2 bdPoint = new Vector2(bdPos.x, bdPos.z);
                if (!GeometryHelper.IsPointInsidePolygon(containingBoundaryPoints, bdPoint))
                {
                    allOldPointsContainedInNewPolygon = false;
                    break;
                }
            }
            if (allOldPointsContainedInNewPolygon)
                return existingFloorObject;
        }
        return null;
    }

    /// <summary>
    /// Walks the wall graph from one end of startWall, adding one point and one wall per step,
    /// until it reaches startWall again. It returns null when a step finds no next wall or point,
    /// when a wall other than startWall repeats, or when the closed path is not clockwise around
    /// up. After 20 steps without closing it throws. For a four-wall room, the fourth step returns
    /// to startWall and the path holds four points.
    /// </summary>
    public List<ScpWorldPoint> FindFloorPathFromWall(ScpWall startWall, bool startFromPointA, out List<ScpWall> wallsPath)
    {
        Scp3DSegment startSegmentWorld = startWall.GetWallBaseSegment();
        ScpWorldPoint startWP = startFromPointA ? startSegmentWorld.GetPointA() : startSegmentWorld.GetPointB();

        List<ScpWorldPoint> worldPointPath = new List<ScpWorldPoint> { startWP };
        wallsPath = new List<ScpWall> { startWall };

        ScpWall currentWall = startWall;
        ScpWorldPoint currentWallPoint = startWP;
        Vector3 previousWallDir = currentWall.GetWallBaseSegment().GetWorldDirection();

        int antiLoopCpt = 0;
        const int MAX_ANTILOOP_CPT = 20;
        while (MAX_ANTILOOP_CPT > antiLoopCpt)
        {
            antiLoopCpt++;

            (ScpWall, ScpWorldPoint) nextWallAndPoint = FindNextWallAndPoint(currentWallPoint, currentWall, previousWallDir);
            ScpWall nextWall = nextWallAndPoint.Item1;
            ScpWorldPoint nextPoint = nextWallAndPoint.Item2;
            if (nextWall == null || nextPoint == null)
                return null;

            if (nextWall == startWall)
            {
                // The closing point is not added again when it coincides with the start point.
                if (!nextPoint.GetWorldPosition().AlmostEqual(startWP.GetWorldPosition()))
                {
                    worldPointPath.Add(nextPoint);
                }

                bool isClockwise = GeometryHelper.IsWPPolygonClockwise(worldPointPath, Vector3.up);
                if (!isClockwise)
                    return null;

                return worldPointPath;
            }

            if (wallsPath.Contains(nextWall))
                return null;

            // The direction of travel is taken from the step actually made, so the next choice of
            // wall and end is measured against it.
            previousWallDir = (nextPoint.GetWorldPosition() - currentWallPoint.GetWorldPosition()).normalized;
            currentWallPoint = nextPoint;
            currentWall = nextWall;
            worldPointPath.Add(nextPoint);
            wallsPath.Add(nextWall);
        }

        if (antiLoopCpt >= MAX_ANTILOOP_CPT)
        {
            throw new Exception("Infinite loop detected while trying to find the floor path from a wall");
        }

        return null;
    }

    /// <summary>
    /// Chooses the next wall, then the point on it where the walk continues. (null, null) means the
    /// walk has no way forward.
    /// </summary>
    private (ScpWall, ScpWorldPoint) FindNextWallAndPoint(ScpWorldPoint currentWP, ScpWall currentWall, Vector3 previousWallDir)
    {
        ScpWall nextWall = PickNextWall(currentWP, currentWall, previousWallDir);
        if (nextWall == null)
            return (null, null);

        ScpWorldPoint nextPoint = FindClosestPointOnWallSegmentFromPoint(currentWP, nextWall, currentWall, previousWallDir);
        return (nextWall, nextPoint);
    }

    /// <summary>
    /// If the current point belongs to a wall other than previousWall, the walk has just stepped
    /// onto that wall and it is returned. Otherwise the candidates are walls reached through
    /// previousWall's WALL_WALL links, skipping the current point itself, previousWall and
    /// duplicates.
    /// </summary>
    private ScpWall PickNextWall(ScpWorldPoint currentWP, ScpWall previousWall, Vector3 previousWallDirection)
    {
        ScpWall currentWallOfPoint = currentWP.GetParentOfType<ScpWall>();
        if (previousWall != currentWallOfPoint)
            return currentWallOfPoint;

        List<ScpWall> connectedWallCandidates = new List<ScpWall>();
        List<ScpEntityLink2> links = currentWallOfPoint.GetEntityLinksAsHolderOfType(EEntityLinkType.WALL_WALL);
        foreach (ScpEntityLink2 entLink in links)
        {
            foreach (ScpEntityLinkPort linkPort in entLink.GetPorts())
            {
                IScpEntity targetEnt = linkPort.getPortEntity();
                if (targetEnt == null || targetEnt == currentWP) continue;

                ScpWall connectedWall = targetEnt.GetParentOfType<ScpWall>();
                if (connectedWall != null && connectedWall != previousWall && !connectedWallCandidates.Contains(connectedWall))
                {
                    connectedWallCandidates.Add(connectedWall);
                }
            }
        }

        if (connectedWallCandidates.Count == 0) return null;

        if (connectedWallCandidates.Count == 1) return connectedWallCandidates[0];
        // Among several candidates, the smallest signed angle from the candidate's outgoing
        // direction to the previous direction wins. Heading +X with candidates leading to +Z (+90)
        // and -Z (-90), the -Z candidate is picked.
        ScpWall nextWall = null;
        float minAngle = float.MaxValue;
        foreach (ScpWall candidate in connectedWallCandidates)
        {
            Scp3DSegment candidateSegment = candidate.GetWallBaseSegment();
            Vector3 candidateAPos = candidateSegment.GetPointA().GetWorldPosition();
            Vector3 candidateBPos = candidateSegment.GetPointB().GetWorldPosition();
            // The outgoing direction points from the current point to whichever end of the
            // candidate is not at it; if neither end coincides, it points toward end A.
            Vector3 dirToGo = (candidateAPos.AlmostEqual(currentWP.GetWorldPosition()) ? candidateBPos : candidateAPos) - currentWP.GetWorldPosition();
            dirToGo = dirToGo.normalized;

            float signedAngle = Vector3.SignedAngle(dirToGo, previousWallDirection, Vector3.up);
            if (signedAngle.IsLessThan(minAngle))
            {
                minAngle = signedAngle;
                nextWall = candidate;
            }
        }
        return nextWall;
    }

    /// <summary>
    /// Picks which end of nextWall to head for. When the start point sits on one end, it heads for
    /// the other end. When the start point lies between the ends, it heads for end A if the signed
    /// angle from the wall's direction to the previous direction is positive, and for end B
    /// otherwise. The nearest linked point toward that end is then returned.
    /// </summary>
    private ScpWorldPoint FindClosestPointOnWallSegmentFromPoint(ScpWorldPoint startPoint, ScpWall nextWall, ScpWall previousWall, Vector3 previousWallDir)
    {
        Scp3DSegment nextWallSegment = nextWall.GetWallBaseSegment();

        ScpWorldPoint wallPointA = nextWallSegment.GetPointA();
        ScpWorldPoint wallPointB = nextWallSegment.GetPointB();

        bool isOnPointA = startPoint.GetWorldPosition().AlmostEqual(wallPointA.GetWorldPosition());
        bool isOnPointB = startPoint.GetWorldPosition().AlmostEqual(wallPointB.GetWorldPosition());

        ScpWorldPoint targetWP = null;
        if (!isOnPointA && !isOnPointB)
        {
            targetWP = Vector3.SignedAngle(nextWallSegment.GetWorldDirection(), previousWallDir, Vector3.up) > 0 ? nextWallSegment.GetPointA() : nextWallSegment.GetPointB();
        }
        else if (isOnPointA) targetWP = nextWallSegment.GetPointB();
        else targetWP = nextWallSegment.GetPointA();

        return FindClosestWallPointFromStartPointInDirectionOf(startPoint, nextWall, targetWP,
                                                                previousWall, previousWallDir);
    }

    /// <summary>
    /// Collects points linked to currentWall through WALL_WALL links that belong to walls other
    /// than currentWall and previousWall and lie at or ahead of startPoint toward targetWP. A
    /// linked segment counts as a junction at startPoint itself, with a dot of 0. With nothing
    /// collected, targetWP is returned.
    /// </summary>
    private ScpWorldPoint FindClosestWallPointFromStartPointInDirectionOf(ScpWorldPoint startPoint, ScpWall currentWall,
                                                                            ScpWorldPoint targetWP,
                                                                            ScpWall previousWall, Vector3 previousWallDir)
    {
        Scp3DSegment currentWallSegment = currentWall.GetWallBaseSegment();
        Vector3 wallToJoinDir = targetWP.GetWorldPosition() - startPoint.GetWorldPosition();

        List<ScpWorldPoint> intersectablePoints = new List<ScpWorldPoint>();
        List<float> intersectablePointsDot = new List<float>();

        List<ScpEntityLink2> links = currentWall.GetEntityLinksAsHolderOfType(EEntityLinkType.WALL_WALL);
        foreach (ScpEntityLink2 entLink in links)
        {
            foreach (ScpEntityLinkPort linkPort in entLink.GetPorts())
            {
                IScpEntity targetEnt = linkPort.getPortEntity();
                if (targetEnt == null) continue;

                ScpWall connectedWall = targetEnt.GetParentOfType<ScpWall>();
                if (connectedWall == null || connectedWall == currentWall || connectedWall == previousWall)
                    continue;

                ScpWorldPoint targetPoint = targetEnt as ScpWorldPoint;
                if (targetPoint == null)
                {
                    Scp3DSegment targetSegment = targetEnt as Scp3DSegment;
                    if (targetSegment == null) continue;
                    targetPoint = startPoint;
                }
                else if ((targetPoint == startPoint) || intersectablePoints.Contains(targetPoint)) continue;

                // wallToJoinDir is not normalized, so dot is the distance along it times its
                // length. With start (0,0,0) and target (4,0,0), linked points at (1,0,0) and
                // (3,0,0) give 4 and 12, and a point at (-1,0,0) gives -4 and is skipped.
                float dot = Vector3.Dot(targetPoint.GetWorldPosition() - startPoint.GetWorldPosition(), wallToJoinDir);
                if (dot.IsLessThan(0)) continue;

                intersectablePoints.Add(targetPoint);
                intersectablePointsDot.Add(dot);
            }
        }

        if (intersectablePoints.Count == 0) return targetWP;

        // Keeps the smallest dot and collects every point that ties with it under AlmostEqual; in
        // the example above, (1,0,0) is returned.
        float minDot = float.MaxValue;
        List<ScpWorldPoint> closestPoints = new List<ScpWorldPoint>(); // can potentially be more than 1 when multiple points are exactly on the same path : on the same line, but at different distances. Happens when a wall is plugged perfectly into another wall.
        for (int i = 0; i < intersectablePoints.Count; i++)
        {
            if (intersectablePointsDot[i].AlmostEqual(minDot))
            {
                closestPoints.Add(intersectablePoints[i]);
            }
            else if (intersectablePointsDot[i].IsLessThan(minDot))
            {
                closestPoints.Clear();
                closestPoints.Add(intersectablePoints[i]);
                minDot = intersectablePointsDot[i];
            }
        }

        if (closestPoints.Count == 1) return closestPoints[0];

        // Ties are broken as in PickNextWall, by the smallest signed angle around up from the
        // point's direction to wallToJoinDir.
        float minAngle = float.MaxValue;
        ScpWorldPoint wpToChoose = null;
        foreach (ScpWorldPoint wp in closestPoints)
        {
            float signedAngle = Vector3.SignedAngle(wp.GetWorldPosition() - startPoint.GetWorldPosition(), wallToJoinDir, Vector3.up);
            if (signedAngle.IsLessThan(minAngle))
            {
                minAngle = signedAngle;
                wpToChoose = wp;
            }
        }
        return wpToChoose;
    }

    /// <summary>
    /// Existing floors get their gizmo with the full border-point snapping rules, in the argument
    /// position where the preview receives null. Anything that is not a floor object is ignored.
    /// </summary>
    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpFloorObject floorObject = entity as ScpFloorObject;
        if (floorObject == null)
            return;

        floorObject.InitializeGizmo(this, gizmoMode, floorObjectToolParams.floorObjectVisualParams, GetFloorObjectPositionConstraints(floorObject), GetFloorBorderPointsSnappingSettings(floorObject));
    }
}
