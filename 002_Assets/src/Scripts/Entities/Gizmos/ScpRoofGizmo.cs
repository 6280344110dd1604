/*
 * Builds and maintains the interactive editing gizmos of one ScpRoof: segment gizmos along the
 * bottom border and roof top, draggable roof-top points, one height handle per roof-top point, and
 * one handle per wall segment that sets how far the roof overhangs that wall. Create stores the
 * roof and visual parameters, then Initialize builds every gizmo list. UpdateGizmos re-syncs them
 * with the roof's computed geometry, and Delete removes them all. Dragging a handle writes back
 * into the roof and calls roof.UpdateRoof. Min and max world points, held in lists parallel to the
 * handle lists, form segment constraints that bound dragging, and holding SHIFT when a grab starts
 * applies that drag to every handle of its kind.
 */
using System.Collections.Generic;
using UnityEngine;
public class ScpRoofGizmo : ScpGizmo
{
    #region "FIELDS"
    // Bottom border

    // Scp3DSegment visual gizmos corresponding to the bottom border segments
    private List<Scp3DSegmentGizmo> bottomBorderSegmentsGizmos;

    // Roof top

    // World points handled along with the roof top points gizmos
    private List<ScpWorldPoint> roofTopPointsHandles;
    // Visual handles of the top border points
    private List<ScpWorldPointGizmo> roofTopPointsGizmos;
    // Visual segment gizmos visually connecting top border points
    private List<Scp3DSegmentGizmo> roofTopSegmentsGizmos;

    // Height handles of the top border points
    private List<ScpWorldPoint> roofTopHeightHandlesPoints;
    // Gizmos corresponding to top height handles
    private List<ScpWorldPointGizmo> roofTopHeightHandlesGizmos;
    // Min and max points set at each top point height change, to provide constrained height dragging
    private List<ScpWorldPoint> roofTopHeightHandlesMinPoints, roofTopHeightHandlesMaxPoints;

    // If true, dragging a roof height point moves all the others at the same time during handle dragging
    private bool _isDraggingAllTopHeightHandles = false;

    // Exceeding distance from walls editing handles
    private List<ScpWorldPoint> _exceedingDistanceHandlesPoints;
    /// <summary>
    /// Parallel by index to _exceedingDistanceHandlesPoints: entry i is the visual, draggable gizmo
    /// of handle point i.
    /// </summary>
    private List<ScpWorldPointGizmo> _exceedingDistanceHandlesGizmos;
    /// <summary>
    /// One min and one max point per exceeding-distance handle. Min sits at the midpoint of the
    /// wall edge and max sits 5 units out along its horizontal perpendicular, so the pair forms the
    /// handle's drag segment.
    /// </summary>
    private List<ScpWorldPoint> _exceedingDistanceHandlesMinPoints, _exceedingDistanceHandlesMaxPoints;

    // If true, dragging one handle varies all the others at the same time during handle dragging
    private bool _isDraggingAllExceedingDistanceHandles = false;

    // Associate roof object
    private ScpRoof roof;
    // Visual parameters of the roof
    private ScpRoofVisualParams visualParams;
    #endregion

    /// <summary>
    /// Vertical gap between each roof-top point and its height handle.
    /// OnTopHeightHandleUpdateGrabbing subtracts it again to recover the height the user is aiming
    /// for.
    /// </summary>
    private const float HEIGHT_HANDLE_POINTS_HEIGHT_OFFSET = 0.3f;
    private const float WHOLE_ROOF_HEIGHT_HANDLE_POINTS_HEIGHT_OFFSET = 0.5f; // Offset between the top roof points and the whole roof height handle points

    // --- BASIC 'GETTERS' AND 'SETTERS' ---
    public ScpRoof GetRoof()
    { return roof; }

    // --- BEHAVIOUR METHODS ---
    public override IScpEntity GetAssociatedEntity()
    {
        // Returns the roof stored by SetProperties, or null before it has been called.
        return GetRoof();
    }

    /// <summary>
    /// Collects handles from the height gizmos, then the roof-top point gizmos, then the
    /// exceeding-distance gizmos. Segment gizmos add none. Initialize must have run first, since a
    /// foreach over a null list throws NullReferenceException.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();

        foreach (ScpWorldPointGizmo gizmo in roofTopHeightHandlesGizmos)
        {
            handles.AddRange(gizmo.GetAllGizmosHandles());
        }
        foreach (ScpWorldPointGizmo gizmo in roofTopPointsGizmos)
        {
            handles.AddRange(gizmo.GetAllGizmosHandles());
        }
        foreach (ScpWorldPointGizmo gizmo in _exceedingDistanceHandlesGizmos)
        {
            handles.AddRange(gizmo.GetAllGizmosHandles());
        }

        return handles;
    }

    #region "INITIALIZATION"
    // Build a roof gizmo as a child of the input parent transform
    public static ScpRoofGizmo Create(ScpRoofGizmo existingGizmo, Transform parent, ScpTool toolOwner, ScpRoof roof, ScpRoofVisualParams visualParams, EGizmoMode gizmoMode)
    {
        // Reuses the given gizmo when there is one. Otherwise it makes a new GameObject holding a
        // fresh ScpRoofGizmo component.
        if (existingGizmo == null)
        {
            GameObject gizmoGo = new GameObject("Roof Gizmo");
            existingGizmo = gizmoGo.AddComponent<ScpRoofGizmo>();
        }

        // A null parent leaves the transform's current parent as it is.
        if (parent != null) existingGizmo.transform.SetParent(parent);

        // SetProperties must come before Initialize, because every Initialize step reads roof and
        // visualParams.
        existingGizmo.SetProperties(toolOwner, roof, visualParams, gizmoMode);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    // Set a roof gizmo properties
    public void SetProperties(ScpTool toolOwner, ScpRoof newRoof, ScpRoofVisualParams newVisualParams, EGizmoMode newGizmoMode)
    {
        // Forwards the roof and tool owner to the base overload, then keeps typed copies of the
        // roof, visual parameters and mode for this class.
        SetProperties(newRoof, "", toolOwner);
        roof = newRoof;
        visualParams = newVisualParams;
        gizmoMode = newGizmoMode;
    }

    override public void Initialize()
    {
        InitializeBottomBorderSegmentsGizmos();

        InitializeTopBorderSegmentsGizmos();
        InitializeTopBorderPointsGizmos();
        InitializeRoofTopHeightHandlesGizmos();

        // These three steps depend on their order. Min/max points are created per existing handle
        // point, and the gizmo step indexes into both the handle and min/max lists.
        InitializeExceedingDistanceHandles();
        InitializeExceedingDistanceHandleMinMaxPoints();
        InitializeExceedingDistanceGizmos();

        base.Initialize();
    }
    #endregion

    #region "LISTENERS"
    public override void BindListeners()
    {
        base.BindListeners();
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
    }
    #endregion


    /* ---------- ACTIONS ---------- */
    #region "GIZMOS UPDATING"
    public override void UpdateGizmos()
    {
        // With no roof or no roof data there is nothing to show, so the gizmo removes itself and
        // skips every update step.
        if (roof == null || roof.GetRoofData() == null)
        {
            Delete();
            return;
        }
        UpdateBottomBorderGizmos();

        UpdateTopBorderSegmentGizmos();
        UpdateTopBorderPointsGizmos();
        UpdateRoofTopHeightHandlesGizmos();

        // Handle positions come from the roof's offset-adjusted bottom segments, while the min/max
        // points come from the raw bottom border points. The two lists are matched by index.
        UpdateExceedingDistanceHandlePointsPositions();
        UpdateExceedingDistanceMinMaxPointsPositions();

        base.UpdateGizmos();
    }
    #endregion

    public override void Delete()
    {
        // Tears down every sub-gizmo and helper point this class created before the base cleanup
        // runs.
        DeleteBottomBorderSegmentsGizmos();

        DeleteTopBorderSegmentsGizmos();
        DeleteTopBorderPointsGizmos();
        DeleteRoofTopHeightHandlesGizmos();

        DeleteExceedingDistanceHandlePoints();
        DeleteExceedingDistanceHandleMinMaxPoints();
        DeleteExceedingDistanceHandleGizmos();

        base.Delete();
    }

    #region "BOTTOM BORDER"
    // Bottom border gizmos
    private void InitializeBottomBorderSegmentsGizmos()
    {
        // The bottom border is rebuilt from scratch on every call. Because
        // UpdateBottomBorderGizmos simply calls this, each UpdateGizmos pass recreates all bottom
        // segment gizmos.
        DeleteBottomBorderSegmentsGizmos();

        List<Scp3DSegment> bottomBorderSegments = roof.GetComputedBottomBorderSegments();

        this.bottomBorderSegmentsGizmos = new List<Scp3DSegmentGizmo>();
        for (int segIndex = 0; segIndex < bottomBorderSegments.Count; segIndex++)
        {
            // Each segment gizmo takes the roof gizmo's own mode, an empty constraint list and an
            // index-suffixed name such as bottom_border_segment_0.
            Scp3DSegmentGizmo bottomBorderSegmentGizmo = bottomBorderSegments[segIndex].InitializeGizmo(this.transform, GetToolOwner(), gizmoMode, false, this.visualParams.bottomBorderVisualParams, new List<ScpPositionConstraint>(), null, "bottom_border_segment_" + segIndex.ToString());

            this.bottomBorderSegmentsGizmos.Add(bottomBorderSegmentGizmo);
        }
    }

    private void UpdateBottomBorderGizmos()
    {
        InitializeBottomBorderSegmentsGizmos();
    }

    private void DeleteBottomBorderSegmentsGizmos()
    {
        // The list is null until the first Initialize, so deleting before then does nothing.
        if (bottomBorderSegmentsGizmos == null) return;

        foreach (Scp3DSegmentGizmo gizmoHandle in bottomBorderSegmentsGizmos)
        {
            gizmoHandle.Delete();
        }

        bottomBorderSegmentsGizmos.Clear();
    }
    #endregion

    #region "ROOF TOP"
    // Roof top gizmos
    private void InitializeTopBorderSegmentsGizmos()
    {
        DeleteTopBorderSegmentsGizmos();

        // Starts empty. Segment gizmos are only created on demand in UpdateTopBorderSegmentGizmos.
        this.roofTopSegmentsGizmos = new List<Scp3DSegmentGizmo>();
    }

    private void InitializeTopBorderPointsGizmos()
    {
        // On the first call this only creates the empty point gizmo and handle lists. The gizmos
        // themselves are built in UpdateTopBorderPointsGizmos.
        DeleteTopBorderPointsGizmos();
    }

    private void UpdateTopBorderSegmentGizmos()
    {
        List<Scp3DSegment> borderSegments = roof.GetComputedRoofTopSegments();

        for (int segIndex = 0; segIndex < borderSegments.Count; segIndex++)
        {
            Scp3DSegment segment = borderSegments[segIndex];
            // A segment that already owns a gizmo is skipped, so top segment gizmos persist across
            // updates instead of being recreated. New ones are always ACTIVE.
            if (segment.GetGizmo() != null) continue;
            
            // Instantiate visual gizmo for this border-top segment
            Scp3DSegmentGizmo topSegmentGizmo = segment.InitializeGizmo(base.transform, GetToolOwner(), EGizmoMode.ACTIVE, false, this.visualParams.roofTopSegmentsVisualParams, new List<ScpPositionConstraint>(), null, "roof_top_segment_" + segIndex.ToString());

            this.roofTopSegmentsGizmos.Add(topSegmentGizmo);
        }

        // Delete removed segments gizmos
        for (int segIndex = 0; segIndex < roofTopSegmentsGizmos.Count; segIndex++)
        {
            Scp3DSegmentGizmo segmentGizmo = roofTopSegmentsGizmos[segIndex];
            if (segIndex >= borderSegments.Count || borderSegments[segIndex].GetGizmo() != segmentGizmo)
            {
                segmentGizmo.Delete();
                roofTopSegmentsGizmos.RemoveAt(segIndex);
                // RemoveAt shifts the next gizmo into this index, so stepping back rechecks it
                // instead of skipping it.
                segIndex--;
            }
        }
    }

    private void UpdateTopBorderPointsGizmos()
    {
        List<ScpWorldPoint> roofTopPoints = roof.GetComputedRoofTopPoints();
        // Point gizmos are rebuilt on every update. Each gizmo drives a clone of the computed
        // point, and the update-grabbing callback copies the clone's position back into the roof.
        this.DeleteTopBorderPointsGizmos();
        for (int wpIndex = 0; wpIndex < roofTopPoints.Count; wpIndex++)
        {
            ScpWorldPoint roofTopPoint = roofTopPoints[wpIndex];

            // If roofTopPoint is in two segments, hide it (middle point of a Middle Roof)

            List<Scp3DSegment> segments = GetParentSegmentsAmong(roofTopPoint, roof.GetComputedRoofTopSegments());
            // Points belonging to no top segment are skipped as well. Only a point on exactly one
            // segment gets a draggable gizmo.
            if (segments.Count == 1)
            {
                ScpWorldPoint roofTopPointCopy = roofTopPoint.Clone();
                roofTopPointsHandles.Add(roofTopPointCopy);

                // Instantiate roof top point gizmo
                ScpWorldPointGizmo roofTopPointGizmo = roofTopPointCopy.InitializeGizmo(GetToolOwner(), this.visualParams.roofTopSegmentsVisualParams.pointAVisualParams, EGizmoMode.ACTIVE, new List<ScpPositionConstraint>(), null, true, base.transform, "roof_top_point_" + wpIndex.ToString());

                // Instantiate handle for this new roof top point gizmo (initiate closure args for wpIndex)
                roofTopPointsGizmos.Add(roofTopPointGizmo);

                // A for-loop variable is shared by every closure made in the loop, so capturing
                // wpIndex directly would make each callback see its final value. The per-iteration
                // copy pins each handle to its own point.
                int handleIndex = wpIndex;
                Scp3DSegment parentSegment = segments[0];
                // Constrains the dragged point to the line through its parent segment's two
                // endpoints, so it can only slide along that edge.
                roofTopPointGizmo.SetHandlePositionConstraints(GetTopSegmentHandlePositionConstraints(parentSegment));
                roofTopPointGizmo.SetHandleSnappingSettings(null); // No snapping during gizmo handle dragging
                roofTopPointGizmo.GetHandle().onStartGrabbing += this.OnTopPointHandleStartGrabbing;
                roofTopPointGizmo.GetHandle().onUpdateGrabbing += () => OnRoofTopPointHandleUpdateGrabbing(handleIndex, roofTopPointCopy);
                // Releasing the handle commits the drag by recomputing the roof.
                roofTopPointGizmo.GetHandle().onEndGrabbing += () => this.roof.UpdateRoof();

                roofTopPointGizmo.GetGizmoVisualObject();
            }
        }
    }

    /// <summary>
    /// Returns every segment whose point A or point B is == to the given point. An empty list means
    /// the point is an endpoint of none.
    /// </summary>
    private List<Scp3DSegment> GetParentSegmentsAmong(ScpWorldPoint wp, List<Scp3DSegment> segments)
    {
        List<Scp3DSegment> res = new List<Scp3DSegment>();
        foreach (Scp3DSegment segment in segments)
        {
            if (segment.GetPointA() == wp || segment.GetPointB() == wp) { res.Add(segment); }
        }
        return res;
    }

    private void OnTopPointHandleStartGrabbing()
    {
        // Any top-point drag marks the roof as custom from the moment the grab begins.
        this.roof.SetIsCustom(true);
    }

    private void OnRoofTopPointHandleUpdateGrabbing(int topPointIndex, ScpWorldPoint handle)
    {
        // Writes the clone's position into roof.GetRoofTopPoints() at the index the point had in
        // the computed list. UpdateSubGizmos then refreshes the child gizmos during the drag.
        this.roof.GetRoofTopPoints()[topPointIndex].SetWorldPosition(handle.GetWorldPosition());
        UpdateSubGizmos();
    }

    // Roof top segments gizmos
    private void DeleteTopBorderSegmentsGizmos()
    {
        if (this.roofTopSegmentsGizmos == null) return;

        foreach (Scp3DSegmentGizmo gizmoHandle in this.roofTopSegmentsGizmos)
        {
            gizmoHandle.Delete();
        }

        this.roofTopSegmentsGizmos.Clear();
    }

    // Roof top point gizmos
    private void DeleteTopBorderPointsGizmos()
    {
        // Creates both lists on first use, so later update calls can add to them without null
        // checks.
        if (this.roofTopPointsGizmos == null)
        {
            this.roofTopPointsGizmos = new List<ScpWorldPointGizmo>();
            this.roofTopPointsHandles = new List<ScpWorldPoint>();
            return;
        }
        foreach (ScpWorldPointGizmo gizmo in this.roofTopPointsGizmos)
        {
            gizmo.Delete();
        }
        this.roofTopPointsGizmos.Clear();

        // The handle points are clones owned by this gizmo, so they are deleted along with their
        // gizmos.
        foreach (ScpWorldPoint point in this.roofTopPointsHandles)
        {
            point.Delete();
        }
        this.roofTopPointsHandles.Clear();
    }
    #endregion

    #region "ROOF TOP HEIGHT HANDLES"
    private void InitializeRoofTopHeightHandlesGizmos()
    {
        DeleteRoofTopHeightHandlesGizmos();

        // Rebuilds four lists in step, with one entry per computed roof-top point, so index i in
        // each refers to the same point.
        this.roofTopHeightHandlesPoints = new List<ScpWorldPoint>();
        this.roofTopHeightHandlesGizmos = new List<ScpWorldPointGizmo>();
        this.roofTopHeightHandlesMinPoints = new List<ScpWorldPoint>();
        this.roofTopHeightHandlesMaxPoints = new List<ScpWorldPoint>();

        List<ScpWorldPoint> roofTopPoints = this.roof.GetComputedRoofTopPoints();
        for (int refIndex = 0; refIndex < roofTopPoints.Count; refIndex++)
        {

            // 3D world point
            ScpWorldPoint roofTopPointHandle = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            // The handle is created at the origin. UpdateRoofTopHeightHandlesPositions moves it
            // above its roof-top point afterwards.
            this.roofTopHeightHandlesPoints.Add(roofTopPointHandle);

            // Min/max points for constrained dragging
            ScpWorldPoint minWp = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            ScpWorldPoint maxWp = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            this.roofTopHeightHandlesMinPoints.Add(minWp);
            this.roofTopHeightHandlesMaxPoints.Add(maxWp);

            // Visual handle
            ScpWorldPointGizmo heightHandle = roofTopPointHandle.InitializeGizmo(GetToolOwner(), this.visualParams.roofTopHeightHandleVisualParams, EGizmoMode.ACTIVE, GetTopHeightHandlePositionConstraints(minWp, maxWp), null, true, base.transform, "height_handle_" + refIndex.ToString());
            this.roofTopHeightHandlesGizmos.Add(heightHandle);

            // Setup behaviour callbacks
            int indexToCall = refIndex;
            // indexToCall is copied per iteration so each closure targets its own handle.
            heightHandle.GetHandle().onStartGrabbing += () => OnTopHeightHandleStartGrabbing(indexToCall);
            heightHandle.GetHandle().onUpdateGrabbing += () => OnTopHeightHandleUpdateGrabbing(indexToCall);
            // Releasing a height handle recomputes the roof.
            heightHandle.GetHandle().onEndGrabbing += this.roof.UpdateRoof;
        }
    }

    private void UpdateRoofTopHeightHandlesGizmos()
    {
        // The handles are rebuilt only when the number of roof-top points changes. Otherwise the
        // existing handles are just repositioned.
        if (roof.GetComputedRoofTopPoints().Count != this.roofTopHeightHandlesGizmos.Count)
        {
            InitializeRoofTopHeightHandlesGizmos();
        }

        UpdateRoofTopHeightHandlesPositions();
        UpdateRoofTopHeightHandlesMinMaxPositions();
    }

    private void UpdateRoofTopHeightHandlesPositions()
    {
        List<ScpWorldPoint> roofTopPoints = roof.GetComputedRoofTopPoints();

        // Update height handles positions
        for (int refIndex = 0; refIndex < this.roofTopHeightHandlesGizmos.Count; refIndex++)
        {
            ScpWorldPoint roofTopPoint = roofTopPoints[refIndex];
            ScpWorldPoint heightHandle = roofTopHeightHandlesPoints[refIndex];

            // Example: a roof-top point at y = 4 puts its height handle at y = 4.3.
            Vector3 heightHandleGoalPos = roofTopPoint.GetWorldPosition() + Vector3.up * HEIGHT_HANDLE_POINTS_HEIGHT_OFFSET;
            heightHandle.SetWorldPosition(heightHandleGoalPos);
        }
    }

    private void UpdateRoofTopHeightHandlesMinMaxPositions()
    {
        List<ScpWorldPoint> roofTopPoints = roof.GetComputedRoofTopPoints();

        // Update height handles min/max positions based on roof type
        for (int refIndex = 0; refIndex < this.roofTopHeightHandlesGizmos.Count; refIndex++)
        {
            ScpWorldPoint roofTopPoint = roofTopPoints[refIndex];
            ScpWorldPoint minWp = roofTopHeightHandlesMinPoints[refIndex];
            ScpWorldPoint maxWp = roofTopHeightHandlesMaxPoints[refIndex];

            // Calculate relative height of this point from the roof base
            float relativeHeight = roof.GetRoofTopPointRelativeHeight(roofTopPoint);

            // The min and max points mark where this point's height above the roof base would
            // equal MIN_ROOF_HEIGHT or MAX_ROOF_HEIGHT. Example: a point at y = 5 with relative
            // height 2 has its base at y = 3, so min sits at 3 + MIN_ROOF_HEIGHT.
            Vector3 minHandleGoalPos = roofTopPoint.GetWorldPosition() + Vector3.up * (ScpRoof.MIN_ROOF_HEIGHT - relativeHeight);
            Vector3 maxHandleGoalPos = roofTopPoint.GetWorldPosition() + Vector3.up * (ScpRoof.MAX_ROOF_HEIGHT - relativeHeight);

            minWp.SetWorldPosition(minHandleGoalPos);
            maxWp.SetWorldPosition(maxHandleGoalPos);
        }
    }

    private void OnTopHeightHandleStartGrabbing(int handleIndex)
    {
        ScpGizmoHandle gizmoHandle = roofTopHeightHandlesGizmos[handleIndex].GetHandle();

        // Whether SHIFT is held is read once at grab start and applies for the whole drag.
        // Snapping is turned off while all height handles move together.
        this._isDraggingAllTopHeightHandles = InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT);
        gizmoHandle.SetShouldApplySnapping(!_isDraggingAllTopHeightHandles);
        roof.SetIsCustom(true);
    }

    private void OnTopHeightHandleUpdateGrabbing(int index)
    {
        // Get height offset between roof top point and its height gizmo handle
        ScpWorldPoint handlePoint = roofTopHeightHandlesPoints[index];
        ScpWorldPoint roofTopPoint = roof.GetComputedRoofTopPoints()[index];

        Vector3 roofTopPointPos = roofTopPoint.GetWorldPosition();
        // Example: a top point at y = 4 with its handle dragged to y = 4.8 gives offsetY = 4.8 −
        // 0.3 − 4 = 0.5.
        float offsetY = (handlePoint.GetWorldPosition() - Vector3.up * HEIGHT_HANDLE_POINTS_HEIGHT_OFFSET).y - roofTopPointPos.y;

        if (this._isDraggingAllTopHeightHandles)
        {
            // Update all pitches
            foreach (ScpWorldPoint topPoint in roof.GetComputedRoofTopPoints())
            {
                // Every computed top point rises by the same offsetY, which keeps their height
                // differences unchanged.
                Vector3 goalPos = topPoint.GetWorldPosition() + Vector3.up * offsetY;
                topPoint.SetWorldPosition(goalPos);
            }
        }
        else
        {
            // Update this pitch
            Vector3 goalPos = roofTopPointPos + Vector3.up * offsetY;
            roofTopPoint.SetWorldPosition(goalPos);
        }

        // Update roof
        roof.UpdateRoof();
    }

    private void DeleteRoofTopHeightHandlesGizmos()
    {
        // Returns if any of the three lists is null, as it is before the first Initialize.
        if (roofTopHeightHandlesGizmos == null || roofTopHeightHandlesMinPoints == null || roofTopHeightHandlesMaxPoints == null) return;

        foreach (ScpWorldPointGizmo gizmoHandle in roofTopHeightHandlesGizmos)
        {
            gizmoHandle.Delete();
        }
        roofTopHeightHandlesGizmos.Clear();

        foreach (ScpWorldPoint gizmoHandle in roofTopHeightHandlesMinPoints)
        {
            gizmoHandle.Delete();
        }
        roofTopHeightHandlesMinPoints.Clear();

        foreach (ScpWorldPoint gizmoHandle in roofTopHeightHandlesMaxPoints)
        {
            gizmoHandle.Delete();
        }
        roofTopHeightHandlesMaxPoints.Clear();
    }
    #endregion

    #region "EXCEEDING DISTANCE HANDLES"
    private void InitializeExceedingDistanceHandles()
    {
        DeleteExceedingDistanceHandlePoints();

        // One handle per bottom border segment. The update methods index the offset segments and
        // bottom border points by the same index, so they rely on these counts matching.
        List<Scp3DSegment> bottomBorderSegments = this.roof.GetBottomBorderSegments();
        this._exceedingDistanceHandlesPoints = new List<ScpWorldPoint>();

        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            // The handle is created at the origin. UpdateExceedingDistanceHandlePointsPositions
            // places it later.
            ScpWorldPoint exceedingDistanceHandlePoint = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            this._exceedingDistanceHandlesPoints.Add(exceedingDistanceHandlePoint);
        }
    }

    private void InitializeExceedingDistanceGizmos()
    {
        DeleteExceedingDistanceHandleGizmos();
        this._exceedingDistanceHandlesGizmos = new List<ScpWorldPointGizmo>();

        // Reads the min/max lists by index, so InitializeExceedingDistanceHandleMinMaxPoints must
        // have filled them for the same handle count.
        for (int refIndex = 0; refIndex < this._exceedingDistanceHandlesPoints.Count; refIndex++)
        {
            // 3D world point
            ScpWorldPoint exceedingDistanceHandlePoint = this._exceedingDistanceHandlesPoints[refIndex];

            // Min/max points for constrained dragging
            ScpWorldPoint minWp = this._exceedingDistanceHandlesMinPoints[refIndex];
            ScpWorldPoint maxWp = this._exceedingDistanceHandlesMaxPoints[refIndex];

            // Visual handle
            ScpWorldPointGizmo depthHandle = exceedingDistanceHandlePoint.InitializeGizmo(GetToolOwner(), this.visualParams.roofTopSegmentsVisualParams.pointAVisualParams, EGizmoMode.ACTIVE, GetExceedingDistanceHandlePositionConstraints(minWp, maxWp), null, true, base.transform, "exceeding_distance_handle_" + refIndex.ToString());
            this._exceedingDistanceHandlesGizmos.Add(depthHandle);

            // Setup behaviour callbacks
            int indexToCall = refIndex;
            depthHandle.GetHandle().onStartGrabbing += () => OnExceedingDistanceHandleStartGrabbing(indexToCall);
            depthHandle.GetHandle().onUpdateGrabbing += () => OnExceedingDistanceHandleUpdateGrabbing(indexToCall);
            depthHandle.GetHandle().onEndGrabbing += this.roof.UpdateRoof;
        }
    }

    private void InitializeExceedingDistanceHandleMinMaxPoints()
    {
        DeleteExceedingDistanceHandleMinMaxPoints();

        this._exceedingDistanceHandlesMinPoints = new List<ScpWorldPoint>();
        this._exceedingDistanceHandlesMaxPoints = new List<ScpWorldPoint>();

        // One min/max pair per existing handle point, both at the origin until
        // UpdateExceedingDistanceMinMaxPointsPositions runs.
        foreach (ScpWorldPoint item in this._exceedingDistanceHandlesPoints)
        {
            ScpWorldPoint minWp = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            ScpWorldPoint maxWp = ScpWorldPoint.CreateWorld(Vector3.zero, this, this, -1, false);
            this._exceedingDistanceHandlesMinPoints.Add(minWp);
            this._exceedingDistanceHandlesMaxPoints.Add(maxWp);
        }
    }

    private void UpdateExceedingDistanceHandlePointsPositions()
    {
        List<Scp3DSegment> bottomBorderSegments = this.roof.GetBottomBorderSegmentsWithRoofExceedingOffset();

        // Update exceeding distance handles positions
        for (int refIndex = 0; refIndex < this._exceedingDistanceHandlesPoints.Count; refIndex++)
        {
            ScpWorldPoint gizmoExceedingDistanceHandle = this._exceedingDistanceHandlesPoints[refIndex];

            // Each handle sits at the middle of its wall segment as shifted by the roof's current
            // exceeding offset.
            Vector3 gizmoOffsetDistanceGoalPos = bottomBorderSegments[refIndex].GetMiddleWorldPos();
            gizmoExceedingDistanceHandle.SetWorldPosition(gizmoOffsetDistanceGoalPos);
        }
    }

    private void UpdateExceedingDistanceMinMaxPointsPositions()
    {
        List<ScpWorldPoint> bottomBorderPoints = this.roof.GetBottomBorderPoints();

        for (int refIndex = 0; refIndex < this._exceedingDistanceHandlesPoints.Count; refIndex++)
        {
            ScpWorldPoint minPoint = this._exceedingDistanceHandlesMinPoints[refIndex];
            ScpWorldPoint maxPoint = this._exceedingDistanceHandlesMaxPoints[refIndex];
            Vector3 currentBorderPointPos = bottomBorderPoints[refIndex].GetWorldPosition();
            // The modulo closes the loop. With 4 border points, segment 3 runs from point 3 back
            // to point 0.
            Vector3 nextBorderPointPos = bottomBorderPoints[(refIndex + 1) % bottomBorderPoints.Count].GetWorldPosition();

            Vector3 middlePoint = (currentBorderPointPos + nextBorderPointPos) / 2;
            // The cross product with up gives the edge's horizontal perpendicular. Example: an
            // edge along (1,0,0) gives (0,0,1).
            Vector3 baseDirection = Vector3.Cross(nextBorderPointPos - currentBorderPointPos, Vector3.up).normalized;
            // The max point lies 5 units from the edge midpoint along that perpendicular.
            Vector3 indepentPoint = middlePoint + baseDirection * 5;

            // Draws editor debug lines from the edge midpoint (red) and from the max point (green)
            // to the current handle.
            Debug.DrawLine(middlePoint, this._exceedingDistanceHandlesPoints[refIndex].GetWorldPosition(), Color.red);
            Debug.DrawLine(indepentPoint, this._exceedingDistanceHandlesPoints[refIndex].GetWorldPosition(), Color.green);
            minPoint.SetWorldPosition(middlePoint);
            maxPoint.SetWorldPosition(indepentPoint);
        }
    }

    private void OnExceedingDistanceHandleStartGrabbing(int handleIndex)
    {
        ScpGizmoHandle gizmoHandle = this._exceedingDistanceHandlesGizmos[handleIndex].GetHandle();

        // Read once at grab start, as for height handles. Snapping is off while every overhang
        // moves together.
        this._isDraggingAllExceedingDistanceHandles = InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT);
        gizmoHandle.SetShouldApplySnapping(!_isDraggingAllExceedingDistanceHandles);
    }

    private void OnExceedingDistanceHandleUpdateGrabbing(int index)
    {
        ScpWorldPoint gizmoExceedingDistanceHandle = this._exceedingDistanceHandlesPoints[index];
        ScpWorldPoint minPoint = this._exceedingDistanceHandlesMinPoints[index];
        // The handle's distance from its min point, the wall-edge midpoint, is taken as the new
        // overhang for that wall.
        float exceedingDistanceToSet = Vector3.Distance(gizmoExceedingDistanceHandle.GetWorldPosition(), minPoint.GetWorldPosition());

        if (this._isDraggingAllExceedingDistanceHandles)
        {
            float offsetFromWall = roof.GetRoofBottomSegementExceedingOffset(index);
            // In all-handles mode the change, not the absolute value, is applied. Example: a
            // dragged wall at 0.4 pulled to 0.7 gives a delta of 0.3, so another wall at 0.2
            // becomes 0.5.
            float deltaOffsetClamped = exceedingDistanceToSet - offsetFromWall;

            for(int iterator = 0; iterator < roof.GetBottomBorderSegments().Count; iterator++)
            {
                // Each wall's result is clamped separately to [0,
                // MAX_EXCEEDING_DISTANCE_FROM_WALL], so walls near a limit stop there while the
                // others keep moving.
                float offset = Mathf.Clamp(roof.GetRoofBottomSegementExceedingOffset(iterator) + deltaOffsetClamped, 0f, ScpRoof.MAX_EXCEEDING_DISTANCE_FROM_WALL);
                roof.SetExceedingDistanceFromWall(offset, iterator);
            }
        }
        else
        {
            // Clamps the single wall's overhang to the same range before storing it.
            exceedingDistanceToSet = Mathf.Clamp(exceedingDistanceToSet, 0f, ScpRoof.MAX_EXCEEDING_DISTANCE_FROM_WALL);
            roof.SetExceedingDistanceFromWall(exceedingDistanceToSet, index); 
        }

        roof.UpdateRoof();
        // A full gizmo refresh follows the roof update, so handles and min/max points are
        // repositioned from the new offsets during the drag.
        UpdateGizmos();
    }

    private void DeleteExceedingDistanceHandlePoints()
    {
        if (_exceedingDistanceHandlesPoints == null) return;

        foreach (ScpWorldPoint gizmoHandle in this._exceedingDistanceHandlesPoints)
        {
            gizmoHandle.Delete();
        }

        this._exceedingDistanceHandlesPoints.Clear();
    }

    private void DeleteExceedingDistanceHandleGizmos()
    {
        if (this._exceedingDistanceHandlesGizmos == null) return;

        foreach (ScpWorldPointGizmo gizmoHandle in this._exceedingDistanceHandlesGizmos)
        {
            gizmoHandle.Delete();
        }

        this._exceedingDistanceHandlesGizmos.Clear();
    }

    private void DeleteExceedingDistanceHandleMinMaxPoints()
    {
        // Returns if either list is null, as it is before the first Initialize.
        if (this._exceedingDistanceHandlesMinPoints == null || this._exceedingDistanceHandlesMaxPoints == null) return;

        foreach (ScpWorldPoint gizmoHandle in this._exceedingDistanceHandlesMinPoints)
        {
            gizmoHandle.Delete();
        }

        this._exceedingDistanceHandlesMinPoints.Clear();

        foreach (ScpWorldPoint gizmoHandle in this._exceedingDistanceHandlesMaxPoints)
        {
            gizmoHandle.Delete();
        }

        this._exceedingDistanceHandlesMaxPoints.Clear();
    }
    #endregion

    #region "POSITION CONSTRAINTS"
    private List<ScpPositionConstraint> GetTopHeightHandlePositionConstraints(ScpWorldPoint minPoint, ScpWorldPoint maxPoint)
    {
        List<ScpPositionConstraint> conditions = new List<ScpPositionConstraint>();

        // A segment constraint between the two points bounds height dragging between the min and
        // max heights.
        ScpSegmentConstraint heightConstraint = new ScpSegmentConstraint(minPoint, maxPoint);
        conditions.Add(heightConstraint);
        return conditions;
    }

    private List<ScpPositionConstraint> GetTopSegmentHandlePositionConstraints(Scp3DSegment parentSegment)
    {
        List<ScpPositionConstraint> conditions = new List<ScpPositionConstraint>();

        // Built from the parent segment's two endpoints as a line constraint, unlike the min/max
        // segment constraints used by the height and overhang handles.
        ScpLineConstraint lineConstraint = new ScpLineConstraint(parentSegment.GetPointA(), parentSegment.GetPointB());

        conditions.Add(lineConstraint);
        return conditions;
    }

    private List<ScpPositionConstraint> GetExceedingDistanceHandlePositionConstraints(ScpWorldPoint minPoint, ScpWorldPoint maxPoint)
    {
        List<ScpPositionConstraint> conditions = new List<ScpPositionConstraint>();

        ScpSegmentConstraint exceedingDistanceConstraint = new ScpSegmentConstraint(minPoint, maxPoint);
        conditions.Add(exceedingDistanceConstraint);
        return conditions;
    }
    #endregion

    #region "GIZMO INPUT"
    // Sub-gizmos managed by this gizmo objects can have their own behaviour and are not simply resized/reconstructed based on the gizmo transform current state
    override protected EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // Height, roof-top point and exceeding-distance handles are ACTIVE only while the roof
        // gizmo is ACTIVE and DISABLED otherwise. The `as` cast yields null for other gizmo types,
        // so they fall through.
        if (roofTopHeightHandlesGizmos.Contains(subGizmo as ScpWorldPointGizmo))
        {
            if (gizmoMode != EGizmoMode.ACTIVE) return EGizmoMode.DISABLED;
            return EGizmoMode.ACTIVE;
        }
        else if (roofTopPointsGizmos.Contains(subGizmo as ScpWorldPointGizmo))
        {
            if (gizmoMode != EGizmoMode.ACTIVE) return EGizmoMode.DISABLED;
            return EGizmoMode.ACTIVE;
        }
        else if (roofTopPointsGizmos.Contains(subGizmo as ScpWorldPointGizmo))
        {
            if (gizmoMode != EGizmoMode.ACTIVE) return EGizmoMode.DISABLED;
            return EGizmoMode.ACTIVE;
        }
        else if (bottomBorderSegmentsGizmos.Contains(subGizmo as Scp3DSegmentGizmo))
        {
            // Bottom border segments follow the opposite rule. They are ACTIVE whenever the roof
            // gizmo is not ACTIVE and DISABLED while it is.
            if (gizmoMode != EGizmoMode.ACTIVE) return EGizmoMode.ACTIVE;
            return EGizmoMode.DISABLED;
        }
        else if (_exceedingDistanceHandlesGizmos.Contains(subGizmo as ScpWorldPointGizmo))
        {
            if (gizmoMode != EGizmoMode.ACTIVE) return EGizmoMode.DISABLED;
            return EGizmoMode.ACTIVE;
        }

        // Any other sub-gizmo, such as a roof-top segment gizmo, takes the roof gizmo's own mode.
        return gizmoMode;
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> gizmos = new List<ScpGizmo>();

        // AddRange throws ArgumentNullException on a null list, so this must only be called after
        // Initialize has created every list.
        gizmos.AddRange(bottomBorderSegmentsGizmos);

        gizmos.AddRange(roofTopSegmentsGizmos);
        gizmos.AddRange(roofTopPointsGizmos);
        gizmos.AddRange(roofTopHeightHandlesGizmos);

        gizmos.AddRange(_exceedingDistanceHandlesGizmos);

        return gizmos;
    }

    public override void SetGizmoMode(EGizmoMode newGizmoMode)
    {
        base.SetGizmoMode(newGizmoMode);
    }
    #endregion
}
