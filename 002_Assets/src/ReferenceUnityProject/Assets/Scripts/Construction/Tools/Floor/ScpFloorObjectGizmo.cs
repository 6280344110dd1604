/*
 * Edits a floor object through gizmos. Its outline becomes four index-aligned segment lists: the
 * main border on the border points, a top ring raised by the positive thickness, a bottom ring
 * lowered by the negative thickness, and vertical joins between the rings. Each border point also
 * gets a handle, and two handles above and below the border point average set the thicknesses.
 * Create stores the properties and runs Initialize, which builds these pieces in dependency order;
 * inserted or removed border points then patch the lists in place through the bound events.
 * UpdateGizmos re-places the joins and handles, and each thickness drag runs inside a
 * start/update/end modification.
 */
using UnityEngine;
using ByteCobra.Logging;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
public class ScpFloorObjectGizmo : ScpGizmo
{
    /// <summary>
    /// Once at least two border points exist, these four lists have the same length as the border
    /// point list, and entry i of each belongs to border point i. Border segment i runs from point
    /// i to point i+1, and the last one wraps back to point 0 to close the outline. The builder,
    /// the splitter and the remover below all keep this alignment.
    /// </summary>
    private List<Scp3DSegment> borderSegments = new List<Scp3DSegment>();
    /// <summary>
    /// Top ring. Each corner is a clone of a border point moved up by the positive thickness. The
    /// last segment ends on the first segment's start point object, so the ring closes on a shared
    /// corner.
    /// </summary>
    private List<Scp3DSegment> topBorderSegments = new List<Scp3DSegment>();
    /// <summary>
    /// Bottom ring, built like the top ring but with each corner moved down by the negative
    /// thickness.
    /// </summary>
    private List<Scp3DSegment> bottomBorderSegments = new List<Scp3DSegment>();
    /// <summary>
    /// One join per border point between its bottom and top corners. UpdateBordersSegments places
    /// point A at the bottom and point B at the top.
    /// </summary>
    private List<Scp3DSegment> verticalBorderSegments = new List<Scp3DSegment>();
    private ScpFloorObjectVisualParams floorObjectVisualParams = new();
    /// <summary>
    /// These constraints and the snapping settings below go to every border point handle. The
    /// thickness handles get their own segment constraint and no snapping settings.
    /// </summary>
    protected List<ScpPositionConstraint> handlePositionConstraints = new();
    protected ScpSnappingSettings _handleSnappingSettings = new();

    /// <summary>
    /// Dragged vertically from the border point average. Its distance to that average becomes the
    /// positive thickness.
    /// </summary>
    private ScpWorldPoint positiveThicknessHandle = null;

    // Useful to have a min and max point to constrain the handle between to stay in the middle of floor (y movement)
    private ScpWorldPoint positiveThicknessMinPoint = null;
    /// <summary>
    /// Together with the min point, these are the ends of the positive handle's segment constraint.
    /// UpdateMinMaxThicknessHandlesPoints resets them to the average and to 2.5 units above it.
    /// </summary>
    private ScpWorldPoint positiveThicknessMaxPoint = null;

    /// <summary>
    /// Mirror of the positive handle below the floor. Its distance to the border point average
    /// becomes the negative thickness.
    /// </summary>
    private ScpWorldPoint negativeThicknessHandle = null;
    // Useful to have a min and max point to constrain the handle between to stay in the middle of floor (y movement)
    private ScpWorldPoint negativeThicknessMinPoint = null;
    /// <summary>
    /// Together with the min point, these are the ends of the negative handle's constraint: the
    /// average and 2.5 units below it.
    /// </summary>
    private ScpWorldPoint negativeThicknessMaxPoint = null;

    private ScpFloorObject floorObject = null;

    /// <summary>
    /// Cached camera-above-floor result used by UpdatePassiveBorder. Modes are only re-applied when
    /// this value flips or a refresh is forced.
    /// </summary>
    private bool isTopBorderVisible = true;
    /// <summary>
    /// Created on first use by GetModificationTreeExecutionManager from the floor object's
    /// modification event tree.
    /// </summary>
    private ScpModificationTreeExecutionManager modificationTreeExecutionManager = null;
    
    /// <summary>
    /// Collects the handles of the main border segments' gizmos and of both thickness handles. Top,
    /// bottom and vertical segments and the border point gizmos add nothing here. Null segments and
    /// null gizmos are skipped.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();
        foreach (Scp3DSegment segment in borderSegments)
        {
            if (segment != null && segment.GetGizmo() != null)
            {
                handles.AddRange(segment.GetGizmo().GetAllGizmosHandles());
            }
        }

        if (positiveThicknessHandle != null && positiveThicknessHandle.GetGizmo() != null)
        {
            handles.AddRange(positiveThicknessHandle.GetGizmo().GetAllGizmosHandles());
        }

        if (negativeThicknessHandle != null && negativeThicknessHandle.GetGizmo() != null)
        {
            handles.AddRange(negativeThicknessHandle.GetGizmo().GetAllGizmosHandles());
        }

        return handles;
    }

    /// <summary>
    /// Gathers every child gizmo: segment gizmos from all four lists, the gizmo of each border
    /// point, and the two thickness handle gizmos. Unlike GetAllGizmosHandles, this needs
    /// floorObject to be set and the list entries to be non-null.
    /// </summary>
    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = new List<ScpGizmo>();

        foreach (Scp3DSegment segment in borderSegments)
        {
            Scp3DSegmentGizmo gizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
            if (gizmo != null)
            {
                subGizmos.Add(gizmo);
            }
            
        }   
        foreach (Scp3DSegment segment in topBorderSegments)
        {
            Scp3DSegmentGizmo gizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
            if (gizmo != null)
            {
                subGizmos.Add(gizmo);
            }
            
        }   
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            Scp3DSegmentGizmo gizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
            if (gizmo != null)
            {
                subGizmos.Add(gizmo);
            }
        }   
        foreach (Scp3DSegment segment in verticalBorderSegments)
        {
            Scp3DSegmentGizmo gizmo = segment.GetGizmo<Scp3DSegmentGizmo>();
            if (gizmo != null)
            {
                subGizmos.Add(gizmo);
            }
        }

        foreach (ScpWorldPoint borderPoint in floorObject.GetBorderPoints())
        {
            ScpWorldPointGizmo gizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
            if (gizmo != null)
            {
                subGizmos.Add(gizmo);
            }
        }

        if (positiveThicknessHandle != null && positiveThicknessHandle.GetGizmo() != null)
        {
            subGizmos.Add(positiveThicknessHandle.GetGizmo());
        }

        if (negativeThicknessHandle != null && negativeThicknessHandle.GetGizmo() != null)
        {
            subGizmos.Add(negativeThicknessHandle.GetGizmo());
        }
        
        return subGizmos;
    }
    
    /// <summary>
    /// The base mode change always applies. The passive border refresh runs only while the game is
    /// playing. It is forced so the ring modes are re-applied even when the camera side has not
    /// changed.
    /// </summary>
    public override void SetGizmoMode(EGizmoMode newMode)
    {
        base.SetGizmoMode(newMode);

        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            return;
        }

        switch (newMode)
        {
            case EGizmoMode.PASSIVE:
                UpdatePassiveBorder(true);
                break;
        }
    }
    
    public ScpFloorObject GetFloorObject() { return floorObject; }

    public override IScpEntity GetAssociatedEntity() { return GetFloorObject(); }
    
    /// <summary>
    /// Builds the manager on the first call, bound to the floor object's modification event tree.
    /// The thickness drag callbacks use it to wrap a single drag in Start, Update and End calls.
    /// </summary>
    public ScpModificationTreeExecutionManager GetModificationTreeExecutionManager()
    {
        if (modificationTreeExecutionManager == null)
        {
            modificationTreeExecutionManager = new ScpModificationTreeExecutionManager(floorObject.GetModificationEventTree());
        }

        return modificationTreeExecutionManager;
    }
    
    /// <summary>
    /// Reuses existingGizmo when one is given; otherwise adds a new component on a fresh
    /// GameObject. The parent changes only when parentTransform is given. Properties are set before
    /// PreInitialize and Initialize because Initialize reads the floor object, visual params and
    /// constraints stored there.
    /// </summary>
    public static ScpFloorObjectGizmo Create(ScpFloorObjectGizmo existingGizmo, ScpFloorObjectTool floorObjectTool,
        Transform parentTransform, ScpFloorObject floorObject, EGizmoMode gizmoMode, ScpFloorObjectVisualParams visualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        if (existingGizmo == null)
        {
            GameObject gizmoObject = new GameObject("FloorObjectGizmo");
            existingGizmo = gizmoObject.AddComponent<ScpFloorObjectGizmo>();
        }

        if (parentTransform)
        {
            existingGizmo.transform.parent = parentTransform;
        }

        existingGizmo.SetProperties(floorObject, gizmoMode, visualParams, handlePositionConstraints, handleSnappingSettings);
        existingGizmo.PreInitialize(floorObjectTool, true);
        existingGizmo.Initialize();
        
        return existingGizmo;
    }

    /// <summary>
    /// In passive mode this runs the camera-side test every frame, so the top and bottom rings swap
    /// when the camera crosses the floor height. UpdatePassiveBorder exits early when the side is
    /// unchanged.
    /// </summary>
    private void Update()
    {
        if (gizmoMode == EGizmoMode.PASSIVE)
        {
            UpdatePassiveBorder();
        }
    }
    
    /// <summary>
    /// Only stores values. Nothing is built until Initialize runs.
    /// </summary>
    public void SetProperties(ScpFloorObject floorObject, EGizmoMode gizmoMode, ScpFloorObjectVisualParams visualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        this.floorObject = floorObject;
        this.floorObjectVisualParams = visualParams;
        this.handlePositionConstraints = handlePositionConstraints;
        _handleSnappingSettings = handleSnappingSettings;
        this.gizmoMode = gizmoMode;
    }
    
    /// <summary>
    /// Order matters here. Border segments and point gizmos come first, then the thickness handles.
    /// Clones of the handles seed the min/max points, and those points in turn form the constraints
    /// given to the thickness handle gizmos. The passive refresh is forced so ring modes are
    /// applied even though isTopBorderVisible already holds a value.
    /// </summary>
    public override void Initialize()
    {
        InitializeBorderSegments();
        InitializeBorderPointGizmos();
        InitializeThicknessHandles();
        InitializeMinMaxThicknessPoints();
        InitializeThicknessHandlesGizmos();
        base.Initialize();

        if (gizmoMode == EGizmoMode.PASSIVE)
        {
            UpdatePassiveBorder(true);
        }
    }
    
    /// <summary>
    /// Keeps the segment lists in step with the floor object's border point list. UnbindListeners
    /// removes the same handlers.
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();
        floorObject.onBorderPointInserted += OnBorderPointInserted;
        floorObject.onBorderPointRemoved += OnBorderPointRemoved;
    }
    
    public override void UnbindListeners()
    {
        base.UnbindListeners();
        // Guarded so unbinding still runs when the floor object is already gone.
        if (floorObject)
        {
            floorObject.onBorderPointInserted -= OnBorderPointInserted;
            floorObject.onBorderPointRemoved -= OnBorderPointRemoved;
        }
    }

    /// <summary>
    /// Deletes every segment in the four lists and the gizmos of the border points, but not the
    /// border points themselves, which come from the floor object. Both thickness handles are
    /// deleted as points. The lists keep their entries afterwards.
    /// </summary>
    public override void Delete()
    {
        foreach (Scp3DSegment segments in borderSegments)
        {
            segments.Delete();
        }
        
        foreach (Scp3DSegment segments in topBorderSegments)
        {
            segments.Delete();
        }
        
        foreach (Scp3DSegment segments in bottomBorderSegments)
        {
            segments.Delete();
        }
        
        foreach (Scp3DSegment segments in verticalBorderSegments)
        {
            segments.Delete();
        }
        
        foreach (ScpWorldPoint borderPoint in floorObject.GetBorderPoints())
        {
            ScpWorldPointGizmo gizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
            if(gizmo != null) gizmo.Delete();
        }

        if (positiveThicknessHandle != null)
        {
            positiveThicknessHandle.Delete();
        }

        if (negativeThicknessHandle != null)
        {
            negativeThicknessHandle.Delete();
        }
        
        base.Delete();
    }

    /// <summary>
    /// Rebuilds all four rings from scratch. Example with points P0, P1, P2, where T and B are
    /// clones moved by the thicknesses. Pass 0 makes border P0→P1, top T0→T1 and bottom B0→B1. Pass
    /// 1 adds P1→P2, T1→T2 and B1→B2. Pass 2 adds P2→P0 and closes the rings on the first segments'
    /// start points T0 and B0. The vertical segment of pass i joins Bi and Ti.
    /// </summary>
    private void InitializeBorderSegments()
    {
        ClearSegments();
        
        List<ScpWorldPoint> borderPoints = floorObject.GetBorderPoints();

        // With fewer than two points all lists stay empty. OnBorderPointInserted calls this again
        // once a second point arrives.
        if (borderPoints.Count < 2)
        {
            return;
        }
        // Init Top border segments
        ScpWorldPoint previousTopBorderPointTop =
            borderPoints.First().Clone()
                .Move(Vector3.up * floorObject.GetPositiveThickness());

        // Init Bottom border segments
        ScpWorldPoint previousTopBorderPointBottom =
            borderPoints.First().Clone()
                .Move(Vector3.down * floorObject.GetNegativeThickness());
        
        // Each pass starts its ring segments at the previous pass's end point, so neighbouring
        // ring segments share a point object.
        for (int i = 0; i < floorObject.GetBorderPoints().Count; i++)
        {
            ScpWorldPoint currentPoint = floorObject.GetBorderPoints()[i];
            ScpWorldPoint nextPoint = floorObject.GetBorderPoints()[(i + 1) % borderPoints.Count];

            Scp3DSegment segment = CreateBorderSegment(currentPoint, nextPoint, floorObjectVisualParams.mainBorderVisualParams, false);
            borderSegments.Add(segment);
            
            // On the last pass the end is the first top segment's start point rather than a fresh
            // clone, so the ring closes without a duplicate corner.
            ScpWorldPoint topBorderPoint = i < borderPoints.Count - 1 ? nextPoint.Clone().Move(Vector3.up * floorObject.GetPositiveThickness()) : topBorderSegments.First().GetPointA();
            Scp3DSegment topSegment = CreateBorderSegment(previousTopBorderPointTop, topBorderPoint, floorObjectVisualParams.borderVisualParams, false);
            topBorderSegments.Add(topSegment);
            previousTopBorderPointTop = topBorderPoint;

            ScpWorldPoint bottomBorderPoint = i < borderPoints.Count - 1 ? nextPoint.Clone().Move(Vector3.down * floorObject.GetNegativeThickness()) : bottomBorderSegments.First().GetPointA();
            Scp3DSegment bottomSegment = CreateBorderSegment(previousTopBorderPointBottom, bottomBorderPoint, floorObjectVisualParams.borderVisualParams, false);
            bottomBorderSegments.Add(bottomSegment);
            previousTopBorderPointBottom = bottomBorderPoint;

            // Built on the start points of this pass's bottom and top segments, which are the
            // corners under and above border point i.
            Scp3DSegment verticalSegment = CreateBorderSegment(bottomSegment.GetPointA(), topSegment.GetPointA(), floorObjectVisualParams.borderVisualParams, true);
            verticalBorderSegments.Add(verticalSegment);
        }
    }

    /// <summary>
    /// Gives each border point a handle gizmo. The handle is ACTIVE only when this gizmo is active
    /// and PASSIVE otherwise, including when disabled. Ending a drag on a handle runs
    /// OnEndDraggingBorderPointHandle for that point.
    /// </summary>
    private void InitializeBorderPointGizmos()
    {
        foreach (ScpWorldPoint borderPoint in floorObject.GetBorderPoints())
        {
            ScpWorldPointGizmo gizmo = borderPoint.InitializeGizmo(GetToolOwner(), floorObjectVisualParams.handlesVisualParams,
                gizmoMode == EGizmoMode.ACTIVE ? EGizmoMode.ACTIVE : EGizmoMode.PASSIVE, handlePositionConstraints, _handleSnappingSettings, true, transform);

            if (gizmo && gizmo.GetHandle())
            {
                gizmo.GetHandle().onEndGrabbing += () => OnEndDraggingBorderPointHandle(borderPoint);
            }
        }
    }

    /// <summary>
    /// Segments are created with this gizmo as owner. hasControlOverPoints is true only for the
    /// vertical joins.
    /// </summary>
    private Scp3DSegment CreateBorderSegment(ScpWorldPoint fromWP, ScpWorldPoint toWP, ScpSegmentVisualParams visualParams, bool hasControlOverPoints)
    {
        Scp3DSegment segment = Scp3DSegment.Create(null, fromWP, toWP, this, hasControlOverPoints);
        InitializeSegmentGizmos(segment, visualParams);
        return segment;
    }

    /// <summary>
    /// Every segment gizmo starts ACTIVE. UpdatePassiveBorder later switches the top and bottom
    /// rings between ACTIVE and PASSIVE.
    /// </summary>
    private void InitializeSegmentGizmos(Scp3DSegment segment, ScpSegmentVisualParams visualParams)
    {
        segment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.ACTIVE, false, visualParams);
    }

    /// <summary>
    /// Expects the floor object to have already inserted the point at index. The first time a
    /// second point appears, the rings are built in full; after that, the segment running over the
    /// new point is split. The new point then gets a handle gizmo the same way as in
    /// InitializeBorderPointGizmos.
    /// </summary>
    public void OnBorderPointInserted(int index)
    {
        ScpWorldPoint newBorderPoint = floorObject.GetBorderPoints()[index];
        if (floorObject.GetBorderPoints().Count > 1)
        {
            if (borderSegments.Count == 0)
            {
                InitializeBorderSegments();
            }
            else
            {
                SplitBorderSegmentOn(index, newBorderPoint);   
            }
        }

        ScpWorldPointGizmo worldPointGizmo = newBorderPoint.InitializeGizmo(GetToolOwner(),
            floorObjectVisualParams.handlesVisualParams,
            gizmoMode == EGizmoMode.ACTIVE ? EGizmoMode.ACTIVE : EGizmoMode.PASSIVE, handlePositionConstraints, _handleSnappingSettings, true, transform);

        if (worldPointGizmo && worldPointGizmo.GetHandle())
        {
            worldPointGizmo.GetHandle().onEndGrabbing += () => OnEndDraggingBorderPointHandle(newBorderPoint);
        }
    }

    /// <summary>
    /// Shortens the segment that ran over the new point and inserts the remainder after it, in all
    /// four lists. Example with four points, inserting at index 2: segment 1 (P1→old P2) becomes
    /// P1→new, and new→old P2 is inserted at 2. At index 0, segmentIndex is (−1+4)%4 = 3, the
    /// closing segment.
    /// </summary>
    private void SplitBorderSegmentOn(int pointIndex, ScpWorldPoint newPoint)
    {
        int segmentIndex = ((pointIndex - 1 + borderSegments.Count) % borderSegments.Count);
        Scp3DSegment segmentToUpdate = borderSegments[segmentIndex];
        Scp3DSegment topSegmentToUpdate = topBorderSegments[segmentIndex];
        Scp3DSegment bottomSegmentToUpdate = bottomBorderSegments[segmentIndex];
        
        // The old end points are saved before SetPointB so the inserted segments can reuse them.
        ScpWorldPoint originalEndPoint = segmentToUpdate.GetPointB();
        ScpWorldPoint originalTopEndPoint = topSegmentToUpdate.GetPointB();
        ScpWorldPoint originalBottomEndPoint = bottomSegmentToUpdate.GetPointB();

        // Fresh top and bottom corners for the new point, offset by the current thicknesses.
        ScpWorldPoint newTopPoint = newPoint.Clone().Move(Vector3.up * floorObject.GetPositiveThickness());
        ScpWorldPoint newBottomPoint = newPoint.Clone().Move(Vector3.down * floorObject.GetNegativeThickness());
        

        segmentToUpdate.SetPointB(newPoint);
        topSegmentToUpdate.SetPointB(newTopPoint);
        bottomSegmentToUpdate.SetPointB(newBottomPoint);


        Scp3DSegment segment = CreateBorderSegment(newPoint, originalEndPoint, floorObjectVisualParams.mainBorderVisualParams, false);
        borderSegments.Insert(pointIndex, segment);

        Scp3DSegment segmentTop = CreateBorderSegment(newTopPoint, originalTopEndPoint, floorObjectVisualParams.borderVisualParams, false);
        topBorderSegments.Insert(pointIndex, segmentTop);

        Scp3DSegment segmentBottom = CreateBorderSegment(newBottomPoint, originalBottomEndPoint, floorObjectVisualParams.borderVisualParams, false);
        bottomBorderSegments.Insert(pointIndex, segmentBottom);
        
        
        // This join is built from top to bottom. UpdateBordersSegments rewrites both end positions
        // by index anyway.
        Scp3DSegment verticalSegment = CreateBorderSegment(newTopPoint, newBottomPoint, floorObjectVisualParams.borderVisualParams, true);
        verticalBorderSegments.Insert(pointIndex, verticalSegment);
    }

    /// <summary>
    /// Merges the segment that starts at the removed point into the one that ends there, then
    /// removes index from all four lists. Example with four segments and index 0: segment 3 (P3→P0)
    /// is extended to end at P1, and segment 0 is deleted. Does nothing when no segments exist. The
    /// removed point's own handle gizmo is not touched here.
    /// </summary>
    public void OnBorderPointRemoved(int index)
    {
        if(borderSegments.Count == 0) return;
        int segmentIndex = index % borderSegments.Count;
        // The previous segment, wrapping to the last one when index is 0. Under the list
        // invariant, bottomBorderSegments has the same count as borderSegments.
        int fromSegmentIndex = (index - 1 + bottomBorderSegments.Count) % borderSegments.Count;

        Scp3DSegment low_segment = borderSegments[segmentIndex];
        Scp3DSegment prev_low_segment = borderSegments[fromSegmentIndex];
        
        Scp3DSegment low_top_segment = topBorderSegments[segmentIndex];
        Scp3DSegment prev_low_top_segment = topBorderSegments[fromSegmentIndex];
        
        Scp3DSegment low_bottom_segment = bottomBorderSegments[segmentIndex];
        Scp3DSegment prev_low_bottom_segment = bottomBorderSegments[fromSegmentIndex];

        // Rewired before the deletes, so the end points are read from segments that still exist.
        prev_low_segment.SetPointB(low_segment.GetPointB());
        prev_low_top_segment.SetPointB(low_top_segment.GetPointB());
        prev_low_bottom_segment.SetPointB(low_bottom_segment.GetPointB());
        
        low_segment.Delete();
        low_top_segment.Delete();
        low_bottom_segment.Delete();

        verticalBorderSegments[segmentIndex].Delete();
        verticalBorderSegments.RemoveAt(segmentIndex);
        
        borderSegments.RemoveAt(segmentIndex);
        topBorderSegments.RemoveAt(segmentIndex);
        bottomBorderSegments.RemoveAt(segmentIndex);
    }

    /// <summary>
    /// Deletes and empties all four lists. The ??= guards cover lists that are null.
    /// </summary>
    private void ClearSegments()
    {
        // Delete previous segments
        borderSegments ??= new List<Scp3DSegment>();
        topBorderSegments ??= new List<Scp3DSegment>();
        bottomBorderSegments ??= new List<Scp3DSegment>();
        verticalBorderSegments ??= new List<Scp3DSegment>();

        foreach (Scp3DSegment segment in borderSegments)
        {
            segment.Delete();
        }
        borderSegments.Clear();
        foreach (Scp3DSegment segment in topBorderSegments)
        {
            segment.Delete();
        }
        topBorderSegments.Clear();
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            segment.Delete();
        }
        bottomBorderSegments.Clear();
        foreach (Scp3DSegment segment in verticalBorderSegments)
        {
            segment.Delete();
        }
        verticalBorderSegments.Clear();
    }

    /// <summary>
    /// Only creates missing handles, so calling this again keeps existing ones. With no border
    /// points, the handles start as clones of an empty point; otherwise they clone the first border
    /// point. Their real positions are set by UpdateThicknessHandles.
    /// </summary>
    private void InitializeThicknessHandles()
    {
        ScpWorldPoint refPoint = null;
        if (floorObject == null || floorObject.GetBorderPoints().Count == 0)
        {
            refPoint = ScpWorldPoint.CreateEmpty(floorObject, floorObject, -1);
        }
        else
        {
            refPoint = floorObject.GetBorderPoints()[0];
        }

        if (positiveThicknessHandle == null)
        {
            positiveThicknessHandle = refPoint.Clone();
        }

        if (negativeThicknessHandle == null)
        {
            negativeThicknessHandle = refPoint.Clone();
        }
    }
    
    /// <summary>
    /// Must run after InitializeThicknessHandles, because the four points are clones of the
    /// handles. Only missing points are created. Positions are set in
    /// UpdateMinMaxThicknessHandlesPoints.
    /// </summary>
    private void InitializeMinMaxThicknessPoints() // Create a min max points to constrain handle inbetween those
    {
        if(positiveThicknessHandle == null || negativeThicknessHandle == null)
        {
            Log.Warning("Positive or negative thickness handle is null. Cannot initialize min and max thickness points.");
            return;
        }

        if (positiveThicknessMinPoint == null)
        {
            positiveThicknessMinPoint = positiveThicknessHandle.Clone();
        }

        if (positiveThicknessMaxPoint == null)
        {
            positiveThicknessMaxPoint = positiveThicknessHandle.Clone();
        }
        
        if (negativeThicknessMinPoint == null)
        {
            negativeThicknessMinPoint = negativeThicknessHandle.Clone();
        }

        if (negativeThicknessMaxPoint == null)
        {
            negativeThicknessMaxPoint = negativeThicknessHandle.Clone();
        }
    }
    
    /// <summary>
    /// Thickness handles are always ACTIVE here, with no snapping settings and a single segment
    /// constraint. All three grab events of either handle go to the same thickness callbacks.
    /// </summary>
    private void InitializeThicknessHandlesGizmos()
    {
        if (positiveThicknessHandle != null)
        {
            ScpWorldPointGizmo gizmo = positiveThicknessHandle.InitializeGizmo(GetToolOwner(),
                floorObjectVisualParams.handlesVisualParams, EGizmoMode.ACTIVE, GetFloorThicknessHandlePositionConstraints(true), null, true, transform);

            if (gizmo)
            {
                gizmo.GetHandle().onStartGrabbing += OnFloorThicknessHandlesStartMoving;
                gizmo.GetHandle().onUpdateGrabbing += OnFloorThicknessHandlesUpdateMoving;
                gizmo.GetHandle().onEndGrabbing += OnFloorThicknessHandleEndMoving;
            }
        }

        if (negativeThicknessHandle != null)
        {
            ScpWorldPointGizmo gizmo = negativeThicknessHandle.InitializeGizmo(GetToolOwner(),
                floorObjectVisualParams.handlesVisualParams, EGizmoMode.ACTIVE, GetFloorThicknessHandlePositionConstraints(false), null, true, transform);

            if (gizmo)
            {
                gizmo.GetHandle().onStartGrabbing += OnFloorThicknessHandlesStartMoving;
                gizmo.GetHandle().onUpdateGrabbing += OnFloorThicknessHandlesUpdateMoving;
                gizmo.GetHandle().onEndGrabbing += OnFloorThicknessHandleEndMoving;
            }

        }
    }

    /// <summary>
    /// Passes the min and max point objects themselves to the constraint.
    /// UpdateMinMaxThicknessHandlesPoints keeps resetting the positions of those objects.
    /// </summary>
    private List<ScpPositionConstraint> GetFloorThicknessHandlePositionConstraints(bool isPositiveHandle)
    {
        ScpWorldPoint minPoint = isPositiveHandle ? positiveThicknessMinPoint : negativeThicknessMinPoint;
        ScpWorldPoint maxPoint = isPositiveHandle ? positiveThicknessMaxPoint : negativeThicknessMaxPoint;

        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        positionConstraints.Add(new ScpSegmentConstraint(minPoint, maxPoint));

        return positionConstraints;
    }

    /// <summary>
    /// Rules are checked in order and the first match wins. DISABLED overrides everything.
    /// Thickness handles need at least three border points and an active gizmo. Border point gizmos
    /// and main border segments are active when this gizmo is active or the floor is a creation
    /// preview, but the last main segment, the closing one, is tested first and is disabled in
    /// preview. Vertical joins become passive. Other segment gizmos (the top and bottom rings) are
    /// passive, or disabled in preview.
    /// </summary>
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        if (gizmoMode == EGizmoMode.DISABLED) return EGizmoMode.DISABLED;

        // Assumes both thickness handles exist, since Initialize creates them.
        if (subGizmo == positiveThicknessHandle.GetGizmo() 
        || subGizmo == negativeThicknessHandle.GetGizmo())
        {
            if (floorObject.GetBorderPoints().Count < 3)
            {
                return EGizmoMode.DISABLED;
            }
            return gizmoMode == EGizmoMode.ACTIVE ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED;
        }

        if (subGizmo is ScpWorldPointGizmo pointGizmo && floorObject.GetBorderPoints().Contains(pointGizmo.GetWorldPoint()))
        {
            return (gizmoMode == EGizmoMode.ACTIVE || floorObject.IsCreationPreview()) ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED;
        }

        if (borderSegments.Count > 0 && subGizmo == borderSegments.Last().GetGizmo() && floorObject.IsCreationPreview())
        {
            return EGizmoMode.DISABLED;
        }

        if (subGizmo is Scp3DSegmentGizmo segmentGizmo && borderSegments.Contains(segmentGizmo.GetSegment()))
        {
            return (gizmoMode == EGizmoMode.ACTIVE || floorObject.IsCreationPreview()) ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED;
        }

        if (subGizmo is Scp3DSegmentGizmo bottomTopSegmentGizmo && verticalBorderSegments.Contains(bottomTopSegmentGizmo.GetSegment()))
        {
            return (gizmoMode == EGizmoMode.ACTIVE || floorObject.IsCreationPreview()) ? EGizmoMode.PASSIVE : EGizmoMode.DISABLED;
        }
        
        if (subGizmo is Scp3DSegmentGizmo)
        {
            return floorObject.IsCreationPreview() ? EGizmoMode.DISABLED : EGizmoMode.PASSIVE;
        }
        
        return EGizmoMode.PASSIVE;
    }

    /// <summary>
    /// Vertical joins come first, then the constraint points, then the handles placed between them,
    /// and the base update last.
    /// </summary>
    public override void UpdateGizmos()
    {
        if (floorObject == null) {
            return;
        }
        
        UpdateBordersSegments();
        UpdateMinMaxThicknessHandlesPoints();
        UpdateThicknessHandles();
        base.UpdateGizmos();
    }

    /// <summary>
    /// Sets both ends of join i from border point i: A at the point minus the negative thickness, B
    /// at the point plus the positive thickness. Example: a point at y=3 with thicknesses 0.2 and
    /// 0.5 gives A at y=2.8 and B at y=3.5. Nothing runs before the joins exist.
    /// </summary>
    private void UpdateBordersSegments()
    {
        if (verticalBorderSegments == null || verticalBorderSegments.Count == 0) return;

        for (int i = 0; i < floorObject.GetBorderPoints().Count; i++)
        {
            ScpWorldPoint bottomPoint = floorObject.GetBorderPoints()[i];
            Scp3DSegment segment = verticalBorderSegments[i];
            
            Vector3 bottomPointPosition = bottomPoint.GetWorldPosition() - Vector3.up * (floorObject.GetNegativeThickness());
            Vector3 topPointPosition = bottomPoint.GetWorldPosition() + Vector3.up * (floorObject.GetPositiveThickness());
            
            segment.GetPointA().SetWorldPosition(bottomPointPosition);
            segment.GetPointB().SetWorldPosition(topPointPosition);
        }
    }
    
    /// <summary>
    /// Refreshes the gizmos of the thickness-dependent segments after a thickness drag. Main border
    /// segments are left alone because they sit on the border points.
    /// </summary>
    private void UpdateBorderSegmentsGizmos()
    {
        foreach (Scp3DSegment segment in topBorderSegments)
        {
            segment.GetGizmo().UpdateGizmos();
        }
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            segment.GetGizmo().UpdateGizmos();
        }
        foreach (Scp3DSegment segment in verticalBorderSegments)
        {
            segment.GetGizmo().UpdateGizmos();
        }
    }
    
    /// <summary>
    /// Compares the camera height with the first border point's height, ignoring thickness. When
    /// the camera is above the floor (for example camera y=10, floor y=3), the top ring and the
    /// upper end of each join go ACTIVE and the bottom ring and lower ends go PASSIVE; below the
    /// floor it is reversed. Skips the work unless the result changes or bForce is set. Needs
    /// Camera.main.
    /// </summary>
    private void UpdatePassiveBorder(bool bForce = false)
    {
        if (floorObject == null || floorObject.GetBorderPoints().Count == 0) return;

        float cameraY = Camera.main.transform.position.y;

        // Calcul du plancher visuel à partir de la position de la première borderpoing sans prendre en compte les épaisseur
        float floorY = floorObject.GetBorderPoints()[0].GetWorldPosition().y;

        // Vrai si le plancher visuel est inférieur à la caméra
        bool bNewEvalValue = cameraY > floorY;
        
        if(isTopBorderVisible == bNewEvalValue && !bForce) return;

        isTopBorderVisible = bNewEvalValue;
        
        foreach (Scp3DSegment topSegment in topBorderSegments)
        {
            topSegment?.GetGizmo().SetGizmoMode(isTopBorderVisible ? EGizmoMode.ACTIVE : EGizmoMode.PASSIVE);
            topSegment?.GetGizmo().UpdateGizmos();
        }    
        
        foreach (Scp3DSegment bottomSegment in bottomBorderSegments)
        {
            bottomSegment?.GetGizmo().SetGizmoMode(isTopBorderVisible ? EGizmoMode.PASSIVE : EGizmoMode.ACTIVE);
            bottomSegment?.GetGizmo().UpdateGizmos();
        }    
        
        // Point A of each join is treated as its lower end and B as its upper end, matching
        // UpdateBordersSegments.
        foreach (Scp3DSegment vertSegment in verticalBorderSegments)
        {
            ScpWorldPointGizmo pointAGizmo = vertSegment.GetPointA().GetGizmo<ScpWorldPointGizmo>();
            ScpWorldPointGizmo pointBGizmo = vertSegment.GetPointB().GetGizmo<ScpWorldPointGizmo>();

            pointAGizmo.SetGizmoMode(isTopBorderVisible ? EGizmoMode.PASSIVE : EGizmoMode.ACTIVE);
            pointBGizmo.SetGizmoMode(isTopBorderVisible ? EGizmoMode.ACTIVE : EGizmoMode.PASSIVE);
        }
    }

    /// <summary>
    /// Recreates the handles and their gizmos if either is missing. It then places them at the
    /// border point average plus the positive thickness and minus the negative thickness. Example:
    /// an average at y=3 with thicknesses 0.5 and 0.2 puts the handles at y=3.5 and y=2.8.
    /// </summary>
    private void UpdateThicknessHandles()
    {
        if (positiveThicknessHandle == null || negativeThicknessHandle == null)
        {
            InitializeThicknessHandles();
            InitializeThicknessHandlesGizmos();
        }
        
        Vector3 floorCenterPosition = floorObject.GetAverageBorderPointsWorldPosition();
        
        if (positiveThicknessHandle != null)
        {
            positiveThicknessHandle.SetWorldPosition(floorCenterPosition + (floorObject.GetPositiveThickness() * Vector3.up));
        }
        
        if (negativeThicknessHandle != null)
        {
            negativeThicknessHandle.SetWorldPosition(floorCenterPosition - (floorObject.GetNegativeThickness() * Vector3.up));
        }

    }

    /// <summary>
    /// Resets the two constraint segments so each handle can only move from the border point
    /// average up to 2.5 units away: the positive handle upward, the negative one downward. (5 ×
    /// up) / 2 is that 2.5-unit offset.
    /// </summary>
    private void UpdateMinMaxThicknessHandlesPoints()
    {
        if (positiveThicknessHandle == null || negativeThicknessHandle == null)
        {
            Log.Warning("Positive or negative thickness handle is null. Cannot update min and max thickness points.");
            return;
        }

        if(positiveThicknessMinPoint == null || positiveThicknessMaxPoint == null || negativeThicknessMinPoint == null || negativeThicknessMaxPoint == null) 
        {
            Log.Warning("Positive or negative thickness min or max point is null. Cannot update min and max thickness points.");
            return;
        }

        Vector3 floorCenterPosition = floorObject.GetAverageBorderPointsWorldPosition();

        positiveThicknessMinPoint.SetWorldPosition(floorCenterPosition);
        positiveThicknessMaxPoint.SetWorldPosition(floorCenterPosition + ((5f * Vector3.up) / 2f));

        negativeThicknessMinPoint.SetWorldPosition(floorCenterPosition);
        negativeThicknessMaxPoint.SetWorldPosition(floorCenterPosition - ((5f * Vector3.up) / 2f));
    }
    
    /// <summary>
    /// Opens the modification that the update and end callbacks below continue. Both thickness
    /// handles share it.
    /// </summary>
    public void OnFloorThicknessHandlesStartMoving() {
        GetModificationTreeExecutionManager().StartModification();
    }
    
    /// <summary>
    /// Reads each thickness back as the straight distance from its handle to the border point
    /// average. With the handle held on its vertical constraint this equals its height offset; for
    /// example, a handle at y=4.2 over an average at y=3 gives 1.2. Both thicknesses are recomputed
    /// whichever handle moves. The joins and ring gizmos are then refreshed and the modification is
    /// updated.
    /// </summary>
    public void OnFloorThicknessHandlesUpdateMoving()
    {
        if (positiveThicknessHandle == null || negativeThicknessHandle == null) return;
        
        Vector3 floorCenterPosition = floorObject.GetAverageBorderPointsWorldPosition();
        
        floorObject.SetPositiveThickness(Vector3.Distance(positiveThicknessHandle.GetWorldPosition(), floorCenterPosition));
        floorObject.SetNegativeThickness(Vector3.Distance(negativeThicknessHandle.GetWorldPosition(), floorCenterPosition));
        
        UpdateBordersSegments();
        UpdateBorderSegmentsGizmos();
        GetModificationTreeExecutionManager().UpdateModification();
    }
    
    /// <summary>
    /// Raises the floor's thickness-changed event before closing the modification begun in
    /// OnFloorThicknessHandlesStartMoving.
    /// </summary>
    private void OnFloorThicknessHandleEndMoving() {
        floorObject.onThicknessChanged?.Invoke();
        GetModificationTreeExecutionManager().EndModification();
    }
    
    /// <summary>
    /// Applies the floor change right away. Then, if the handle's last snap target was a position
    /// link port, it tries to link that port with the border point's entity port. Returns early
    /// when the point has no gizmo, no handle or no such target.
    /// </summary>
    public void OnEndDraggingBorderPointHandle(ScpWorldPoint borderPoint)
    {
        floorObject.InstantModify();
        ScpWorldPointGizmo wpGizmo = borderPoint.GetGizmo<ScpWorldPointGizmo>();
        if (wpGizmo == null) return;
        ScpGizmoHandle wpHandle = wpGizmo.GetHandle();
        if (wpHandle == null) return;
        
        // le point dépose sur un point de ce gizmo est s'il est lié à un autre objet par un port de position alors créé la relation
        ScpPositionLinkPort otherPort = wpHandle.GetLastSnappingTarget() as ScpPositionLinkPort;
        if (otherPort == null) return;
        ScpEntityLinkPort pointPort = floorObject.GetEntityLinksPort(borderPoint);
        
        ScpPortLinkerManager.TryLinkingPorts(new[]{pointPort, otherPort});
    }
}
