/*
 * Runs the editing gizmo of a simple column. It is made of a segment gizmo for the column's two
 * end points and a mid handle that moves the whole column. Create reuses or makes the GameObject,
 * then calls SetProperties and then Initialize. Dragging the mid handle runs inside a
 * start/update/end modification session on the column's modification tree. That session uses the
 * isMovingMidHandle flag to stop UpdateGizmos from repositioning the handle mid-drag. When an end
 * point is released, the gizmo tries to link it to the port it last snapped to.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpSimpleColumnGizmo : ScpGizmo
{
    #region Properties

    private ScpSimpleColumn simpleColumn;
    public ScpSimpleColumn GetSimpleColumn()
    {
        return simpleColumn;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetSimpleColumn();
    }

    /// <summary>
    /// The constraints and snapping settings are handed to both the segment gizmo and the mid
    /// handle, so the same rules apply to all handles.
    /// </summary>
    protected List<ScpPositionConstraint> _handlePositionConstraints = new List<ScpPositionConstraint>();
    public List<ScpPositionConstraint> GetHandlePositionConstraints()
    {
        return _handlePositionConstraints;
    }
    protected ScpSnappingSettings _handleSnappingSettings = new ScpSnappingSettings();
    public ScpSnappingSettings GetHandleSnappingSettings()
    {
        return _handleSnappingSettings;
    }

    private Scp3DSegmentGizmo mainSegmentGizmo;

    private ScpModificationTreeExecutionManager modificationTreeExecutionManager;
    public ScpModificationTreeExecutionManager GetModificationTreeExecutionManager()
    {
        // The manager is created on first use from the column's modification event tree.
        // SetProperties clears it, so it is rebuilt when the gizmo is pointed at another column.
        if (modificationTreeExecutionManager == null)
            modificationTreeExecutionManager = new ScpModificationTreeExecutionManager(simpleColumn.GetModificationEventTree());
        return modificationTreeExecutionManager;
    }

    private ScpWorldPoint midHandleWP;
    private ScpSimpleColumnVisualParams visualParams;

    #endregion

    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new();

        if (mainSegmentGizmo != null)
        {
            handles.AddRange(mainSegmentGizmo.GetAllGizmosHandles());
        }

        if (midHandleWP != null)
        {
           handles.AddRange(midHandleWP.GetGizmo().GetAllGizmosHandles());
        }

        return handles;
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = new();

        if (mainSegmentGizmo != null)
        {
            subGizmos.Add(mainSegmentGizmo);
        }

        if (midHandleWP != null)
        {
            subGizmos.Add(midHandleWP.GetGizmo());
        }

        return subGizmos;
    }

    public override void SetGizmoMode(EGizmoMode newGizmoMode)
    {
        // The change test is taken before the base call, because it must compare against the mode
        // in effect before this call.
        var hasGizmoModeChanged = newGizmoMode != gizmoMode;
        
        base.SetGizmoMode(newGizmoMode);

        if (!hasGizmoModeChanged)
            return;

        // The ACTIVE mode uses the main segment visuals, and every other mode uses the passive
        // ones.
        ScpSegmentVisualParams visualParams = gizmoMode == EGizmoMode.ACTIVE ? this.visualParams.mainSegmentVisualParams : this.visualParams.mainSegmentPassiveVisualParams;

        mainSegmentGizmo?.SetVisualParams(visualParams);
    }

    #region  Constructors && Destructors

    public static ScpSimpleColumnGizmo Create(ScpSimpleColumnGizmo existingGizmo, Transform parent, ScpTool toolOwner, ScpSimpleColumn simpleColumn,
                                              ScpSimpleColumnVisualParams visualParams, EGizmoMode gizmoMode,
                                              List<ScpPositionConstraint> handlePositionConstraints,
                                              ScpSnappingSettings handleSnappingSettings)
    {
        // A null existing gizmo gets a new GameObject. Otherwise the given gizmo is reset and
        // re-initialized in place.
        if (existingGizmo == null)
            existingGizmo = new GameObject("Simple Column Gizmo").AddComponent<ScpSimpleColumnGizmo>();

        if (parent != null)
            existingGizmo.transform.SetParent(parent);

        existingGizmo.SetProperties(toolOwner, simpleColumn, visualParams, gizmoMode, handlePositionConstraints, handleSnappingSettings);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    public void SetProperties(ScpTool toolOwner, ScpSimpleColumn simpleColumn, ScpSimpleColumnVisualParams visualParams,
                              EGizmoMode gizmoMode,
                              List<ScpPositionConstraint> handlePositionConstraints,
                              ScpSnappingSettings handleSnappingSettings)
    {
        SetProperties(simpleColumn, "", toolOwner);
        this.simpleColumn = simpleColumn;
        modificationTreeExecutionManager = null;
        this.visualParams = visualParams;
        this.gizmoMode = gizmoMode;


        // The lists are stored by reference, so the caller and this gizmo share the same
        // constraint and snapping objects.
        _handlePositionConstraints = handlePositionConstraints;
        _handleSnappingSettings = handleSnappingSettings;
    }

    public override void Initialize()
    {
        InitializeGizmo();

        base.Initialize();
    }

    public override void BindListeners()
    {
        base.BindListeners();
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
    }

    public override void Delete()
    {
        mainSegmentGizmo?.Delete();

        base.Delete();
    }

    public void InitializeGizmo()
    {
        // The segment gizmo is built before the mid handle, and the mid handle is placed from the
        // same main segment.
        InitializeMainSegmentGizmo();

        InitializeMidHandle();
    }

    public void InitializeMainSegmentGizmo()
    {
        Scp3DSegment mainSegment = simpleColumn.GetMainSegment();
        
        ScpSegmentVisualParams visualParams = this.visualParams.mainSegmentVisualParams;

        // The segment gizmo always starts ACTIVE, whatever mode this gizmo was given. SetGizmoMode
        // later swaps its visuals when the mode changes.
        mainSegmentGizmo = mainSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.ACTIVE, false, visualParams, _handlePositionConstraints, _handleSnappingSettings);

        ScpWorldPointGizmo aWorldPointGizmo = mainSegment.GetPointA().GetGizmo<ScpWorldPointGizmo>();
        ScpWorldPointGizmo bWorldPointGizmo = mainSegment.GetPointB().GetGizmo<ScpWorldPointGizmo>();

        // The handlers capture the end point, so releasing either handle reports which point was
        // moved.
        aWorldPointGizmo.GetHandle().onEndGrabbing += () => OnSegmentHandleEndGrabbing(mainSegment.GetPointA());
        bWorldPointGizmo.GetHandle().onEndGrabbing += () => OnSegmentHandleEndGrabbing(mainSegment.GetPointB());
    }

    private void InitializeMidHandle()
    {
        midHandleWP = ScpWorldPoint.CreateWorld(midHandleWP, simpleColumn.GetMainSegment().GetMiddleWorldPos(), simpleColumn, this);
        midHandleWP.InitializeGizmo(
            GetToolOwner(), visualParams.midHandleVisualParams, EGizmoMode.ACTIVE,
            _handlePositionConstraints, _handleSnappingSettings, true, this.transform);

        ScpGizmoHandle handle = midHandleWP.GetGizmo<ScpWorldPointGizmo>().GetHandle();

        // The grab callbacks are assigned with `=` rather than added with `+=`, so they replace
        // anything already set on this handle.
        if (handle != null) { 
            handle.onStartGrabbing = OnStartMovingMidHandle;
            handle.onUpdateGrabbing = OnMidHandleMoveUpdate;
            handle.onEndGrabbing = OnEndMovingMidHandle;
        }
    }

    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // Cases: this gizmo DISABLED gives DISABLED for every sub-gizmo. The mid handle in
        // VERTICAL_WALL placement is always ACTIVE. Otherwise the mid handle is ACTIVE only while
        // this gizmo is ACTIVE. Every other sub-gizmo is ACTIVE.
        if (gizmoMode == EGizmoMode.DISABLED)
            return EGizmoMode.DISABLED;

        if(subGizmo == midHandleWP.GetGizmo())
        {
            if(simpleColumn.GetPlacementMode() == EColumnPlacementMode.VERTICAL_WALL)
            {
                return EGizmoMode.ACTIVE;
            }

            if (gizmoMode != EGizmoMode.ACTIVE)
                return EGizmoMode.DISABLED;
        }

        return EGizmoMode.ACTIVE;
    }

    public override void UpdateGizmos()
    {
        // While the user drags the mid handle, its position comes from the drag. Recomputing it
        // from the segment here would pull it back under the cursor.
        if (!isMovingMidHandle)
        {
            UpdateMidHandlePosition();
        }
        base.UpdateGizmos();
    }

    private bool isMovingMidHandle = false;

    public void OnStartMovingMidHandle()
    {
        // The tree is linked to children and the modification started before any point moves. New
        // port links are then dropped from both end points, so they move free of links made during
        // this edit.
        simpleColumn.LinkModificationTreeToChildren();
        GetModificationTreeExecutionManager().StartModification();
        simpleColumn.GetMainSegment().GetPointA().RemoveAllNewLinksAsPort();
        simpleColumn.GetMainSegment().GetPointB().RemoveAllNewLinksAsPort();
        isMovingMidHandle = true;
    }

    public void OnEndMovingMidHandle()
    {
        // Links are searched again once the drag ends, and only then is the modification closed.
        // The flag is cleared before repositioning so the handle snaps to the final segment.
        midHandleWP.RemoveAllNewLinksAsPort();
        simpleColumn.TryToFindLinks();
        GetModificationTreeExecutionManager().EndModification();

        isMovingMidHandle = false;
        UpdateMidHandlePosition();
    }

    private void UpdateMidHandlePosition()
    {
        Vector3 midHandlePosition;

        midHandlePosition = simpleColumn.GetMainSegment().GetMiddleWorldPos();

        // In VERTICAL_WALL placement the handle sits on point A. In every other placement it sits
        // at the segment middle.
        if (simpleColumn.GetPlacementMode() == EColumnPlacementMode.VERTICAL_WALL)
        {
            midHandlePosition = simpleColumn.GetMainSegment().GetPointAWorldPosition();
        }

        midHandleWP.SetWorldPosition(midHandlePosition);
        midHandleWP.GetGizmo().UpdateGizmos();
    }

    public void OnMidHandleMoveUpdate()
    {
        Scp3DSegment mainSegment = simpleColumn.GetMainSegment();

        Vector3 midHandlePosition = midHandleWP.GetWorldPosition();

        // The A-to-B offset is kept, so the column moves without changing length or direction.
        // Example: A=(0,0,0), B=(0,2,0), handle dragged to (1,1,0). Outside wall mode, A=(1,0,0)
        // and B=(1,2,0). In wall mode the handle is A, so A=(1,1,0) and B=(1,3,0).
        Vector3 offset = mainSegment.GetPointB().GetWorldPosition() - mainSegment.GetPointA().GetWorldPosition();
        if (simpleColumn.GetPlacementMode() != EColumnPlacementMode.VERTICAL_WALL)
        {
            midHandlePosition -= offset / 2;
        }

        mainSegment.GetPointA().SetWorldPosition(midHandlePosition);
        mainSegment.GetPointB().SetWorldPosition(midHandlePosition + offset);

        GetModificationTreeExecutionManager().UpdateModification();
    }

    private void OnSegmentHandleEndGrabbing(ScpWorldPoint handlePoint)
    {
       // Nothing is linked if the column has no port for this point, or if the last snapping
       // target was not an entity link port.
       ScpEntityLinkPort handlePointLink = simpleColumn.GetEntityLinksPort(handlePoint);

       if(handlePointLink == null)
       {
            return;
       }

       ISnappingTarget lastSnappingTarget = handlePoint.GetGizmo<ScpWorldPointGizmo>()?.GetHandle().GetLastSnappingTarget();
       ScpEntityLinkPort potentialLinkPort = lastSnappingTarget as ScpEntityLinkPort;
       if(lastSnappingTarget == null || potentialLinkPort == null) 
       {
            return;
       }

       ScpPortLinkerManager.TryLinkingPorts(handlePointLink, potentialLinkPort);
    }

    #endregion
}
