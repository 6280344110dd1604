/*
 * Builds surface objects from a closed polygon of border points that the user clicks in.
 * StartCreatingEntity creates a preview surface and a floating point. Each ScpUpdate moves that
 * point to the constrained, snapped mouse position and remembers the port it snapped to. Each
 * creation click either adds the point to the preview, storing its snap target in a list that
 * stays index-aligned with the border points, or ends creation when the point lies within 0.05 of
 * the first border point. EndCreatingEntity needs at least three points; it then builds the real
 * surface from copies of those points with the selected filling parameter, links its border ports
 * to the recorded targets and deletes the preview.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScpSurfaceObjectTool : ScpTool
{
    /// <summary>
    /// Set by SetProperties; supplies the visual params, parent entity and registration flag used
    /// for both previews and final surfaces.
    /// </summary>
    protected ScpSurfaceObjectToolParams surfaceObjectToolParams;

    #region Surface object top edition and creation

    /// <summary>
    /// The floating point that follows the mouse while drawing; it becomes a border point only when
    /// a click places it.
    /// </summary>
    protected ScpWorldPoint currentSurfaceObjectPoint = null;
    /// <summary>
    /// Read through GetCurrentCompositeDesignInstance, which is handed as a getter to the composite
    /// design position constraint.
    /// </summary>
    private ScpCompositeDesignInstance _currentCompositeDesignInstance = null;

    public ScpCompositeDesignInstance GetCurrentCompositeDesignInstance() { return _currentCompositeDesignInstance; }
    public void SetCurrentCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance) { _currentCompositeDesignInstance = compositeDesignInstance; }

    /// <summary>
    /// Temporary surface that collects placed border points; it is deleted when creation ends or is
    /// cancelled.
    /// </summary>
    protected ScpSurfaceObject surfaceObjectPreview = null;

    /// <summary>
    /// Port that the floating point snapped to in the latest update, or null; moved into the list
    /// below when a point is placed.
    /// </summary>
    protected ScpEntityLinkPort surfaceObjectPreviewSnappingTarget = null;
    /// <summary>
    /// Holds one entry per placed border point, in the same order, and entries may be null.
    /// CompleteSurfaceObjectCreation reads entry i for border port i, so the two must stay aligned;
    /// for example, targets [portA, null, portB] link border points 0 and 2 only.
    /// </summary>
    protected List<ScpEntityLinkPort> surfaceObjectPreviewSnappingTargets = new();
    protected bool isCreatingSurfaceObject = false;

    /// <summary>
    /// Filling parameter ID looked up in the surface filling library on completion, unless
    /// SetCurrentSurfaceFillingParamID replaced it.
    /// </summary>
    private const int DEFAULT_SURFACE_FILLING_PARAM_ID = 8;
    private int _currentSurfaceFillingParamID = DEFAULT_SURFACE_FILLING_PARAM_ID;

    private List<ScpPositionConstraint> GetSurfaceObjectPreviewPositionConstraints(ScpSurfaceObject surfaceObject)
    {
        return GetSurfaceObjectPositionConstraints(surfaceObject);
    }

    /// <summary>
    /// Returns a single composite design constraint that receives the current design instance as a
    /// getter. Its entity list holds only the given surface object, which is null when
    /// CreateEmptySurfaceObjectPreview calls this.
    /// </summary>
    protected List<ScpPositionConstraint> GetSurfaceObjectPositionConstraints(ScpSurfaceObject surfaceObject)
    {
        List<ScpPositionConstraint> outConstraints = new();

        outConstraints.Add(new ScpCompositeDesignPositionConstraint(GetCurrentCompositeDesignInstance,
            () =>
            {
                List<IScpEntity> surfaceObjects = new();
                surfaceObjects.Add(surfaceObject);

                return surfaceObjects;
            }));

        return outConstraints;
    }

    /// <summary>
    /// Combines the general surface snapping with a snap onto the preview's own first border port,
    /// so the floating point can land on the starting point and close the polygon; the two sources
    /// are combined under CLOSEST priority.
    /// </summary>
    private ScpSnappingSettings GetSurfaceObjectPreviewSnappingSettings(ScpBuildingFloor buildingFloor, ScpSurfaceObject surfaceObject)
    {
        ScpSnappingSettings surfaceSnapSettings = GetSurfaceObjectSnappingSettings(buildingFloor, surfaceObject);

        ScpPortSnappingSettings objectSnappingSettings =
            new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, () =>
        {
            List<ScpEntityLinkPort> ports = new List<ScpEntityLinkPort>();
            // Same name scheme as in CompleteSurfaceObjectCreation, "surface_border_point_" plus
            // index; index 0 is the first placed point.
            ports.Add(surfaceObject.GetEntityLinksPort("surface_border_point_0"));
            return ports;
        });

        ScpPortListSnappingSettings listSettings;

        List<ScpSnappingSettings> snaps = new();
        snaps.Add(objectSnappingSettings);
        snaps.Add(surfaceSnapSettings);
        listSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, snaps);

        return listSettings;
    }

    /// <summary>
    /// Builds the snapping tree for a surface object. The top level ranks four sources with
    /// CLOSEST: sizebox corners, sizebox sides, a point list and a segment list. The point list and
    /// the segment list each use FIRST over their own sources. Every leaf reads ports through the
    /// surface object's GetEntityLinksPorts and uses the same 0.5f value.
    /// </summary>
    private ScpSnappingSettings GetSurfaceObjectSnappingSettings(ScpBuildingFloor buildingFloor, ScpSurfaceObject surfaceObject)
    {
        ScpPortGroupSnappingSettings sizeHandleCornerSnappingSettings = new(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "sizebox_anchor_points_group",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortSnappingSettings sizeHandleSideSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "sizebox_segments_group",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings compositePointSnappingSettings =
            new(ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "composite_segment_point_group",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortSnappingSettings compositeSegmentSnappingSettings =
            new(ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "composite_segment_port",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings simpleColumnPointsSnappingSettings =
            new(ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "simple_column_segment_points_group",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortSnappingSettings simpleColumnSegmentSnappingSettings =
            new(ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "simple_column_segment_port",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings borderPointsSnappingSettings =
            new(ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "surface_border_points_group",
            0.5f,
            surfaceObject.GetEntityLinksPorts);

        // The Add calls below set the order of the FIRST-mode point sources: composite, simple
        // column, then border points.
        ScpPortListSnappingSettings pointsSnappingSettings;

        List<ScpSnappingSettings> pointsSnaps = new();
        pointsSnaps.Add(compositePointSnappingSettings);
        pointsSnaps.Add(simpleColumnPointsSnappingSettings);
        pointsSnaps.Add(borderPointsSnappingSettings);
        pointsSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST, pointsSnaps);

        ScpPortListSnappingSettings segmentsSnappingSettings;

        List<ScpSnappingSettings> segmentsSnaps = new();
        segmentsSnaps.Add(compositeSegmentSnappingSettings);
        segmentsSnaps.Add(simpleColumnSegmentSnappingSettings);
        segmentsSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST, segmentsSnaps);

        ScpPortListSnappingSettings listSettings;

        List<ScpSnappingSettings> snaps = new();
        snaps.Add(sizeHandleCornerSnappingSettings);
        snaps.Add(sizeHandleSideSnappingSettings);
        snaps.Add(pointsSnappingSettings);
        snaps.Add(segmentsSnappingSettings);
        listSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, snaps);

        return listSettings;
    }

    /// <summary>
    /// Deletes the preview surface and the floating point and clears both snap target fields.
    /// Returns false and does nothing when no creation is running. EndCreatingEntity also calls
    /// this for polygons with fewer than three points, while the flag is still set.
    /// </summary>
    public bool CancelSurfaceObjectCreation()
    {
        if (!isCreatingSurfaceObject)
            return false;

        isCreatingSurfaceObject = false;

        if (surfaceObjectPreview != null)
            surfaceObjectPreview.Delete();

        surfaceObjectPreview = null;

        if (currentSurfaceObjectPoint != null)
            currentSurfaceObjectPoint.Delete();

        currentSurfaceObjectPoint = null;

        surfaceObjectPreviewSnappingTargets.Clear();
        surfaceObjectPreviewSnappingTarget = null;

        return true;
    }

    /// <summary>
    /// Bound to left click at creation priority; returns false when nothing is being created.
    /// </summary>
    public bool OnSurfaceObjectCreationActionInput()
    {
        if (!isCreatingSurfaceObject)
            return false;

        PlaceSurfaceObjectPoint();

        return true;
    }

    /// <summary>
    /// Either closes the polygon or places the floating point. With no border point yet, distance
    /// stays 0, but the null test stops the first click from ending creation. Example: with the
    /// floating point at (1.02, 0, 0) and the first point at (1, 0, 0), the distance of 0.02 is
    /// below 0.05, so the floating point is deleted and creation ends without adding it.
    /// </summary>
    private void PlaceSurfaceObjectPoint()
    {
        float joinSurfaceDistanceThreshold = 0.05f;

        ScpWorldPoint firstBorderPoint = surfaceObjectPreview.GetBorderPoints().Count > 0 ? surfaceObjectPreview.GetBorderPoints()[0] : null;

        //check if the creation is finished
        float distance = firstBorderPoint != null ? Vector3.Distance(currentSurfaceObjectPoint.GetWorldPosition(), firstBorderPoint.GetWorldPosition())
                                   : 0f;

        if (firstBorderPoint != null && (distance < joinSurfaceDistanceThreshold))
        {
            currentSurfaceObjectPoint?.Delete();
            EndCreatingEntity();
            return;
        }

        // The target is pushed before the point is added, so list index i matches border point i.
        surfaceObjectPreviewSnappingTargets.Add(surfaceObjectPreviewSnappingTarget);
        surfaceObjectPreviewSnappingTarget = null;


        surfaceObjectPreview.AddBorderPoint(currentSurfaceObjectPoint);

        // Rebuilds the preview's ports on the current floor after each added point; the closing
        // snap looks up the first border port among them.
        surfaceObjectPreview.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        // The placed point stays in the preview, and a new floating point starts at its position,
        // so the next edge begins there.
        currentSurfaceObjectPoint = CreateEmptyPointPreview(currentSurfaceObjectPoint.GetWorldPosition());
    }

    public override ScpToolParams GetToolParams()
    {
        return surfaceObjectToolParams;
    }

    public int GetCurrentSurfaceFillingParamID()
    {
        return _currentSurfaceFillingParamID;
    }

    public void SetCurrentSurfaceFillingParamID(int surfaceFillingParamID)
    {
        this._currentSurfaceFillingParamID = surfaceFillingParamID;
    }

    #endregion

    /// <summary>
    /// Runs the base update first, then moves the floating point every frame.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();

        UpdateSurfaceObjectCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {

        base.SetProperties(toolParams, toolName);
        // A direct cast, so parameters of another type throw InvalidCastException.
        this.surfaceObjectToolParams = (ScpSurfaceObjectToolParams)toolParams;
    }

    /// <summary>
    /// Left click is subscribed three times, at multi-selection, selection and creation priorities.
    /// The multi-selection handler passes true to TrySelectMBEntityUnderMouse and the
    /// single-selection handler passes false.
    /// </summary>
    public override void InitializeTool()
    {
        base.InitializeTool();

        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_MULTI_SELECTION, () =>
        {
            return TrySelectMBEntityUnderMouse<ScpSurfaceObject>(true);
        },
        false);

        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_SELECTION, () =>
        {
            return TrySelectMBEntityUnderMouse<ScpSurfaceObject>(false);
        },
        false);

        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_CREATION, OnSurfaceObjectCreationActionInput, false);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_CREATION, CancelSurfaceObjectCreation);

        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_CANCELlATION, UnselectAllEntitiesOfType<ScpSurfaceObject>);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, (int)EInputPriority.ENTITY_CREATION, TryDeleteSelectedEntities<ScpSurfaceObject>);

        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void StopTool()
    {
        base.StopTool();

        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);

        UnselectAllEntitiesOfType<ScpSurfaceObject>();
    }

    /// <summary>
    /// Registers surface objects only; any other entity is ignored.
    /// </summary>
    public override void RegisterEntity(IScpEntity entity)
    {
        if (entity is ScpSurfaceObject surfaceObject)
        {
            base.RegisterEntity(surfaceObject);
        }
    }

    /// <summary>
    /// Refuses a second start while a creation is running. The first floating point goes where the
    /// mouse ray meets the horizontal plane y = 0, before any constraint or snapping; the next
    /// update then moves it.
    /// </summary>
    public override bool StartCreatingEntity()
    {
        if (isCreatingSurfaceObject)
            return false;

        UnselectAllEntitiesOfType<ScpSurfaceObject>();

        base.StartCreatingEntity();

        isCreatingSurfaceObject = true;

        Vector3 startPosition = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));

        // The preview must exist before the point, because CreateEmptyPointPreview attaches the
        // point to surfaceObjectPreview and builds its constraints and snapping from it.
        surfaceObjectPreview = CreateEmptySurfaceObjectPreview();
        currentSurfaceObjectPoint = CreateEmptyPointPreview(startPosition);

        return true;
    }

    #region Surface edition


    /// <summary>
    /// The point's passive gizmo uses the preview snapping, which includes the closing snap onto
    /// the first border point.
    /// </summary>
    public ScpWorldPoint CreateEmptyPointPreview(Vector3 pos)
    {
        ScpWorldPoint worldPoint = ScpWorldPoint.CreateWorld(null, pos, surfaceObjectPreview, surfaceObjectPreview);
        worldPoint.InitializeGizmo(this, surfaceObjectToolParams.surfaceObjectVisualParams.segmentVisualParams.pointAVisualParams,
            EGizmoMode.PASSIVE,
            GetSurfaceObjectPreviewPositionConstraints(surfaceObjectPreview),
            GetSurfaceObjectPreviewSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), surfaceObjectPreview));

        return worldPoint;
    }

    /// <summary>
    /// Creates an empty preview flagged as both preview and creation preview. It passes false in
    /// the argument slot where CompleteSurfaceObjectCreation passes shouldRegisterSurfaceObjects.
    /// </summary>
    public ScpSurfaceObject CreateEmptySurfaceObjectPreview()
    {
        ScpSurfaceObject surface = ScpSurfaceObject.Create(null, surfaceObjectToolParams.parentEntity, new ScpSurfaceObjectParams(), true, -1, false);
        surface.SetIsPreview(true);
        surface.SetIsCreationPreview(true);
        surface.InitializeGizmo(this, EGizmoMode.PASSIVE, surfaceObjectToolParams.surfaceObjectVisualParams, GetSurfaceObjectPositionConstraints(null),
            GetSurfaceObjectSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), surface
            ));
        return surface;
    }
    #endregion

    /// <summary>
    /// Applies constraints to the mouse ray, using the point's current position as reference.
    /// Snapping may then shift finalPosition by ref. A target that is not an ScpEntityLinkPort, or
    /// no target at all, leaves the stored target null. Both gizmos are refreshed so the outline
    /// follows the point.
    /// </summary>
    private void UpdateSurfaceObjectCreationPreview()
    {
        if (!isCreatingSurfaceObject || surfaceObjectPreview == null || currentSurfaceObjectPoint == null)
            return;

        Ray mouseScreenRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        Vector3 finalPosition = ScpConstraintApplier.ApplyPositionConstraints(mouseScreenRay, GetSurfaceObjectPreviewPositionConstraints(surfaceObjectPreview), currentSurfaceObjectPoint.GetWorldPosition());

        GetSurfaceObjectPreviewSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), surfaceObjectPreview).ApplySnapping(null, ref finalPosition, out ISnappingTarget snappingTarget);

        surfaceObjectPreviewSnappingTarget = snappingTarget as ScpEntityLinkPort;

        currentSurfaceObjectPoint.SetWorldPosition(finalPosition);
        surfaceObjectPreview.GetGizmo()?.UpdateGizmos();
        currentSurfaceObjectPoint.GetGizmo()?.UpdateGizmos();
    }
    /// <summary>
    /// base.EndCreatingEntity runs before the size check, so a polygon with fewer than three points
    /// reaches it and is then cancelled while isCreatingSurfaceObject is still true. Completion
    /// must read the preview's points and snap targets before they are deleted and cleared below.
    /// The undo action is recorded only after the real surface exists.
    /// </summary>
    public override bool EndCreatingEntity()
    {
        if (surfaceObjectPreview == null)
            return false;

        base.EndCreatingEntity();

        if (surfaceObjectPreview.GetBorderPoints().Count < 3)
        {
            CancelSurfaceObjectCreation();
            return false;
        }

        isCreatingSurfaceObject = false;

        CompleteSurfaceObjectCreation(surfaceObjectPreview);

        ScpUndoRedoManager.ActionDone(false);

        surfaceObjectPreview.Delete();
        surfaceObjectPreview = null;
        // Only dropped here, because the closing click in PlaceSurfaceObjectPoint already deleted
        // it.
        currentSurfaceObjectPoint = null;
        surfaceObjectPreviewSnappingTargets.Clear();
        surfaceObjectPreviewSnappingTarget = null;

        return true;
    }

    /// <summary>
    /// Clones each preview border point, so the final surface keeps its own points after the
    /// preview is deleted.
    /// </summary>
    private List<ScpWorldPoint> CopyPreviewBorderPoints()
    {
        List<ScpWorldPoint> copiedBorders = new List<ScpWorldPoint>();

        foreach (ScpWorldPoint bp in surfaceObjectPreview.GetBorderPoints())
        {
            ScpWorldPoint copiedBp = bp.Clone(true);
            copiedBorders.Add(copiedBp);
        }

        return copiedBorders;
    }

    /// <summary>
    /// Builds the final surface with the filling parameter found by _currentSurfaceFillingParamID
    /// and creates its ports. It links port "surface_border_point_i" to snap target i wherever one
    /// was recorded, then raises onEntityCreated, registers the new surface and selects it.
    /// </summary>
    public virtual void CompleteSurfaceObjectCreation(ScpSurfaceObject surfaceObjectPrev)
    {
        ScpSurfaceFillingParam surfaceFillingParam = ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParamByID(_currentSurfaceFillingParamID);

        ScpSurfaceObjectParams surfaceObjectParams = new ScpSurfaceObjectParams();
        surfaceObjectParams.surfaceFillingParam = surfaceFillingParam;
        surfaceObjectParams.borderPoints = CopyPreviewBorderPoints();

        ScpSurfaceObject surfaceObject = ScpSurfaceObject.Create(null, surfaceObjectToolParams.parentEntity, surfaceObjectParams, true, -1, surfaceObjectToolParams.shouldRegisterSurfaceObjects);
        surfaceObject.SetIsPreview(false);
        surfaceObject.SetShouldGenerateMeshOnObject(true);
        surfaceObject.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        // Every index here has a target entry, because PlaceSurfaceObjectPoint adds one per placed
        // point.
        for (int i = 0; i < surfaceObjectPrev.GetBorderPoints().Count; i++)
        {
            ScpEntityLinkPort newPort = surfaceObject.GetEntityLinksPort("surface_border_point_" + i.ToString());
            ScpEntityLinkPort snapTarget = surfaceObjectPreviewSnappingTargets[i];
            if (snapTarget != null)
            {
                ScpPortLinkerManager.TryLinkingPorts(new[] { newPort, snapTarget });
            }
        }

        onEntityCreated?.Invoke(surfaceObject.GetEntityID());
        RegisterEntity(surfaceObject);

        SelectEntity(surfaceObject, false);
    }

    /// <summary>
    /// Ignores non-surface entities. Existing surfaces get the general surface snapping, without
    /// the first-border-point snap used while drawing.
    /// </summary>
    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        if (!(entity is ScpSurfaceObject surfaceObject))
            return;

        surfaceObject.InitializeGizmo(this, gizmoMode, surfaceObjectToolParams.surfaceObjectVisualParams,
                GetSurfaceObjectPositionConstraints(surfaceObject),
                GetSurfaceObjectSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), surfaceObject));
    }
}
