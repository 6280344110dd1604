/*
 * Builds and maintains the editing gizmos for a surface object's closed border: one gizmo per
 * border point, one segment for each pair of consecutive points (including the edge from the last
 * point back to the first), and one mid handle on each segment. UpdateGizmos is the resync path;
 * it reuses existing segments and mid handles where they still match, creates missing ones and
 * deletes leftovers. Grabbing a mid handle inserts a real border point there and hands the drag to
 * it. Releasing a border point that snapped to a link port tries to link that port with the
 * surface's own port for the point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScpSurfaceObjectGizmo : ScpGizmo
{
    /// <summary>
    /// Mid handles are matched to segments by reference, with at most one handle per segment after
    /// UpdateMidHandles.
    /// </summary>
    private List<ScpMidHandle> midHandles = new List<ScpMidHandle>();
    /// <summary>
    /// Null until InitializeSegments runs, so methods that iterate it expect Initialize to have
    /// been called first.
    /// </summary>
    private List<Scp3DSegment> segments;
    private ScpSurfaceObject surfaceObject;
    private ScpSurfaceObjectVisualParams visualParams;

    /// <summary>
    /// Handed to every border point gizmo created in UpdateHandles; the mid handle gizmos get none.
    /// </summary>
    protected List<ScpPositionConstraint> handlePositionConstraints = new();
    protected ScpSnappingSettings handleSnappingSettings;

    #region Getters
    /// <summary>
    /// Collects handles from border point and mid handle gizmos only, so segment gizmos add no
    /// handles here; points that have no gizmo yet are skipped.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new();
        foreach (ScpWorldPoint borderPoint in surfaceObject.GetBorderPoints())
        {
            ScpWorldPointGizmo wpGizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
            if (wpGizmo != null) handles.AddRange(wpGizmo.GetAllGizmosHandles());
        }

        foreach (ScpMidHandle midHandle in midHandles)
        {
            ScpWorldPointGizmo wpGizmo = midHandle.handleWP.GetGizmo<ScpWorldPointGizmo>();
            if (wpGizmo != null) handles.AddRange(wpGizmo.GetAllGizmosHandles());
        }
        return handles;
    }

    /// <summary>
    /// Returns border point gizmos, then segment gizmos, then mid handle gizmos, skipping any
    /// entity without a gizmo.
    /// </summary>
    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = new();
        foreach (ScpWorldPoint borderPoint in surfaceObject.GetBorderPoints())
        {
            ScpWorldPointGizmo wpGizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
            if (wpGizmo != null) subGizmos.Add(wpGizmo);
        }

        foreach (Scp3DSegment segment in segments)
        {
            Scp3DSegmentGizmo sGizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
            if (sGizmo != null) subGizmos.Add(sGizmo);
        }

        foreach (ScpMidHandle midHandle in midHandles)
        {
            ScpWorldPointGizmo wpGizmo = midHandle.handleWP.GetGizmo<ScpWorldPointGizmo>();
            if (wpGizmo != null) subGizmos.Add(wpGizmo);
        }

        return subGizmos;
    }

    public override void SetGizmoMode(EGizmoMode newGizmoMode)
    {
        // Captured before the base call so the comparison uses the mode held before this call.
        bool hasChanged = newGizmoMode != gizmoMode;

        base.SetGizmoMode(newGizmoMode);

        // Visuals are swapped only on an actual mode change: segments and border points use the
        // passive visual set in PASSIVE mode and the normal set otherwise.
        if (hasChanged)
        {
            // Update segments color
            foreach (Scp3DSegment segment in segments)
            {
                Scp3DSegmentGizmo segmentGizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
                if (segmentGizmo != null)
                    segmentGizmo.SetVisualParams(newGizmoMode == EGizmoMode.PASSIVE
                        ? visualParams.segmentPassiveVisualParams
                        : visualParams.segmentVisualParams);
            }

            // Update point A color
            foreach (ScpWorldPoint borderPoint in surfaceObject.GetBorderPoints())
            {
                ScpWorldPointGizmo wpGizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
                if (wpGizmo != null)
                    wpGizmo.SetVisualParams(newGizmoMode == EGizmoMode.PASSIVE
                        ? visualParams.segmentPassiveVisualParams.pointAVisualParams
                        : visualParams.segmentVisualParams.pointAVisualParams);
            }
        }
    }

    public ScpSurfaceObject GetSurfaceObject()
    {
        return surfaceObject;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetSurfaceObject();
    }
    #endregion

    #region Create
    /// <summary>
    /// Reuses existingGizmo when given, otherwise creates a new GameObject. SetProperties must run
    /// before Initialize, because Initialize reads the surface object and the visual params.
    /// </summary>
    public static ScpSurfaceObjectGizmo Create(ScpSurfaceObjectGizmo existingGizmo, ScpTool tool, ScpSurfaceObject surfaceObject, Transform parent,
        EGizmoMode gizmoMode, ScpSurfaceObjectVisualParams surfaceObjectVisualParams,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        if (existingGizmo == null) existingGizmo = new GameObject("ScpSurfaceObjectGizmo").AddComponent<ScpSurfaceObjectGizmo>();
        if (parent != null) existingGizmo.transform.SetParent(parent);

        existingGizmo.SetProperties(surfaceObject, surfaceObjectVisualParams, gizmoMode, handlePositionConstraints,
            handleSnappingSettings);
        existingGizmo.PreInitialize(tool, true);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    public void SetProperties(ScpSurfaceObject surfaceObject, ScpSurfaceObjectVisualParams surfaceObjectVisualParams, EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        this.surfaceObject = surfaceObject;
        visualParams = surfaceObjectVisualParams;
        this.handlePositionConstraints = handlePositionConstraints;
        this.handleSnappingSettings = handleSnappingSettings;
        this.gizmoMode = gizmoMode;
    }

    /// <summary>
    /// Segments are built before their gizmos, and mid handles come after both because one is
    /// created per segment.
    /// </summary>
    public override void Initialize()
    {
        InitializeSegments();
        InitializeSegmentsGizmos();
        
        InitializeMidHandles();

        base.Initialize();
    }

    public override void Delete()
    {
        ClearSegments();

        base.Delete();
    }
    #endregion

    #region Segments
    /// <summary>
    /// Creates the list on first use only, so a reused gizmo keeps its segments and UpdateSegments
    /// can reuse them.
    /// </summary>
    private void InitializeSegments()
    {
        if (segments == null)
            segments = new List<Scp3DSegment>();

        UpdateSegments();
    }

    private void InitializeSegmentsGizmos()
    {
        foreach (Scp3DSegment segment in segments)
            segment.InitializeGizmo(transform, GetToolOwner(), gizmoMode, false, visualParams.segmentVisualParams);
    }

    /// <summary>
    /// Rebuilds the closed loop of border segments. Segment i joins point i-1 to point i, wrapping
    /// to the last point for i = 0, so points P0, P1, P2 give P2–P0, P0–P1, P1–P2. A matching old
    /// segment is moved into the new list; a missing one is created with its gizmo. Whatever is
    /// left in the old list is deleted.
    /// </summary>
    private void UpdateSegments()
    {
        List<ScpWorldPoint> borderPoints = surfaceObject.GetBorderPoints();

        // With fewer than two points there is no edge, so all segments are removed.
        if (borderPoints.Count < 2)
        {
            ClearSegments();
            return;
        }

        List<Scp3DSegment> newSegments = new();

        ScpWorldPoint currentPoint = borderPoints[^1];
        for (int i = 0; i < surfaceObject.GetBorderPoints().Count; i++)
        {
            ScpWorldPoint nextPoint = borderPoints[i];

            if (HasSegmentBetween(currentPoint, nextPoint, out Scp3DSegment existingSegment))
            {
                newSegments.Add(existingSegment);
                // newSegments[i] is the segment just added, so it leaves the old list and escapes
                // the deletion pass.
                segments.Remove(newSegments[i]);
            }
            else
            {
                Scp3DSegment newSegment = Scp3DSegment.Create(null, currentPoint, nextPoint, this);
                newSegments.Add(newSegment);
                newSegment.InitializeGizmo(transform, GetToolOwner(), gizmoMode, false, visualParams.segmentVisualParams);
            }
            currentPoint = nextPoint;
        }

        foreach (Scp3DSegment segmentToDelete in segments)
            segmentToDelete.Delete();

        segments = newSegments;
    }

    /// <summary>
    /// Linear search returning the first segment whose IsBetween accepts the two points; null and
    /// false when none does.
    /// </summary>
    private bool HasSegmentBetween(ScpWorldPoint point1, ScpWorldPoint point2, out Scp3DSegment existingSegment)
    {
        foreach (Scp3DSegment segment in segments)
        {
            if (segment.IsBetween(point1, point2))
            {
                existingSegment = segment;
                return true;
            }
        }

        existingSegment = null;
        return false;
    }

    private void ClearSegments()
    {
        foreach (Scp3DSegment segment in segments)
            segment.Delete();

        segments.Clear();
    }
    #endregion

    #region Mid handles
    /// <summary>
    /// Mid handles are created after the segments, so each segment gets its handle here.
    /// </summary>
    private void InitializeMidHandles()
    {
        UpdateMidHandles();
    }

    private ScpMidHandle GetMidHandleOfSegment(Scp3DSegment segment)
    {
        foreach (ScpMidHandle midHandle in midHandles)
            if (midHandle.segment == segment)
                return midHandle;
        return null;
    }

    /// <summary>
    /// Keeps one mid handle per current segment. A handle already tied to the segment is reused;
    /// otherwise a new one is created. Handles whose segment no longer exists have their point
    /// deleted.
    /// </summary>
    private void UpdateMidHandles()
    {
        List<ScpMidHandle> newMidHandles = new();
        foreach (Scp3DSegment segment in segments)
        {
            ScpMidHandle existingMidHandle = GetMidHandleOfSegment(segment);
            if (existingMidHandle == null) existingMidHandle = CreateMidHandleOnSegment(segment);

            newMidHandles.Add(existingMidHandle);
            midHandles.Remove(existingMidHandle);
        }

        foreach (ScpMidHandle midHandle in midHandles) midHandle.handleWP.Delete();

        midHandles = newMidHandles;
    }

    /// <summary>
    /// Moves each mid handle to the middle of its segment and refreshes its gizmo, so handles
    /// follow border points that have moved.
    /// </summary>
    private void UdpateMidHandlesPositions()
    {
        foreach (ScpMidHandle midHandle in midHandles)
        {
            midHandle.handleWP.SetWorldPosition(midHandle.segment.GetMiddleWorldPos());
            midHandle.handleWP.GetGizmo().UpdateGizmos();
        }
    }

    /// <summary>
    /// The handle point is created at the segment's midpoint. Its grab callback captures this mid
    /// handle, so grabbing it splits that exact segment.
    /// </summary>
    private ScpMidHandle CreateMidHandleOnSegment(Scp3DSegment segment)
    {
        ScpWorldPoint midPoint = ScpWorldPoint.CreateWorld(null, segment.GetMiddleWorldPos(), this, this);

        ScpMidHandle midHandle = new ScpMidHandle(midPoint, segment);

        midPoint.InitializeGizmo(GetToolOwner(), visualParams.midHandleVisualParams, gizmoMode, null, null, true, transform).GetHandle().onStartGrabbing +=
            () => OnStartGrabbingMidHandle(midHandle);

        return midHandle;
    }

    /// <summary>
    /// The new border point is a clone of the first border point, placed at the segment's middle
    /// and inserted between the segment's endpoints. The mid handle is removed before UpdateGizmos,
    /// which replaces the split segment with two new segments and gives them fresh mid handles.
    /// </summary>
    public void OnStartGrabbingMidHandle(ScpMidHandle midHandle)
    {
        ScpWorldPoint newHandlePoint = surfaceObject.GetBorderPoints()[0].Clone(true);
        newHandlePoint.SetWorldPosition(midHandle.segment.GetMiddleWorldPos());

        surfaceObject.InsertBorderPointBetween(midHandle.segment.GetPointA(), midHandle.segment.GetPointB(), newHandlePoint);
        midHandle.handleWP.Delete();
        midHandles.Remove(midHandle);

        UpdateGizmos();

        ScpGizmoHandle newPointHandle = newHandlePoint.GetGizmo<ScpWorldPointGizmo>().GetHandle();
        // Start grabbing this point handle.
        if (newPointHandle != null)
            ScpGizmosManager.GetRef()?.SelectHandle(newPointHandle);
    }
    #endregion

    /// <summary>
    /// DISABLED overrides everything. Border point gizmos follow this gizmo's mode. Other world
    /// point gizmos (the mid handles) are disabled unless the mode is ACTIVE and this is not a
    /// creation preview. Segments are passive, except that during the surface's creation preview
    /// with more than one segment the first one is disabled; that is the closing edge from the last
    /// point back to the first.
    /// </summary>
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        if (gizmoMode == EGizmoMode.DISABLED) return EGizmoMode.DISABLED;

        if (subGizmo is ScpWorldPointGizmo wpGizmo && surfaceObject.GetBorderPoints().Contains(wpGizmo.GetWorldPoint()))
        {
            return gizmoMode;
        }

        if (subGizmo is ScpWorldPointGizmo && (gizmoMode != EGizmoMode.ACTIVE || IsCreationPreview()))
            return EGizmoMode.DISABLED;

        if (subGizmo is Scp3DSegmentGizmo segmentGizmo)
        {
            if (surfaceObject.IsCreationPreview() && segments.Count > 1 && segmentGizmo.GetSegment() == segments.First())
                return EGizmoMode.DISABLED;
            return EGizmoMode.PASSIVE;
        }

        return gizmoMode;
    }

    /// <summary>
    /// Returns early before SetProperties has given it a surface. Handles are created first so new
    /// border points have gizmos; then segments, mid handles and their positions follow, and the
    /// base update runs last.
    /// </summary>
    public override void UpdateGizmos()
    {
        if (surfaceObject == null) return;

        UpdateHandles();

        UpdateSegments();
        UpdateMidHandles();
        UdpateMidHandlesPositions();

        base.UpdateGizmos();
    }

    /// <summary>
    /// Only points without a gizmo get one, so each point's end-of-drag callback is subscribed
    /// once.
    /// </summary>
    private void UpdateHandles()
    {
        foreach (ScpWorldPoint borderPoint in surfaceObject.GetBorderPoints())
        {
            if (borderPoint.GetGizmo<ScpWorldPointGizmo>() == null)
            {
                ScpGizmoHandle handle = borderPoint.InitializeGizmo(GetToolOwner(), visualParams.segmentVisualParams.pointAVisualParams, gizmoMode,
                    handlePositionConstraints, handleSnappingSettings, true, transform).GetHandle();

                // The local copy gives the lambda the point from this iteration.
                ScpWorldPoint borderPointCopy = borderPoint;

                handle.onEndGrabbing += () => OnSurfaceBorderPointEndDrag(borderPointCopy);
            }
        }
    }

    /// <summary>
    /// Does nothing unless the drag ended snapped to a link port and the surface has a port for
    /// this border point; otherwise it tries to link the two ports.
    /// </summary>
    private void OnSurfaceBorderPointEndDrag(ScpWorldPoint borderPoint)
    {
        if (borderPoint.GetGizmo<ScpWorldPointGizmo>().GetHandle().GetLastSnappingTarget() is not ScpEntityLinkPort otherLinkPort) return;

        ScpEntityLinkPort ourLinkPort = surfaceObject.GetEntityLinksPort(borderPoint);
        if (ourLinkPort == null) return;

        ScpPortLinkerManager.TryLinkingPorts(new[] { ourLinkPort, otherLinkPort });
    }

    public override string GetDefaultEntityName()
    {
        return "Surface Object Gizmo";
    }
}
