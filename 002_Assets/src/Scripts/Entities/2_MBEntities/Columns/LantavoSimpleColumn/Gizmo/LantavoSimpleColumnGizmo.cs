using System.Collections.Generic;
using UnityEngine;

public class LantavoSimpleColumnGizmo : LantavoGizmo
{
    #region Properties

    private LantavoSimpleColumn simpleColumn;
    public LantavoSimpleColumn GetSimpleColumn()
    {
        return simpleColumn;
    }

    public override ILantavoEntity GetAssociatedEntity()
    {
        return GetSimpleColumn();
    }

    protected List<LantavoPositionConstraint> _handlePositionConstraints = new List<LantavoPositionConstraint>();
    public List<LantavoPositionConstraint> GetHandlePositionConstraints()
    {
        return _handlePositionConstraints;
    }
    protected LantavoSnappingSettings _handleSnappingSettings = new LantavoSnappingSettings();
    public LantavoSnappingSettings GetHandleSnappingSettings()
    {
        return _handleSnappingSettings;
    }

    private Lantavo3DSegmentGizmo mainSegmentGizmo;

    private LantavoModificationTreeExecutionManager modificationTreeExecutionManager;
    public LantavoModificationTreeExecutionManager GetModificationTreeExecutionManager()
    {
        if (modificationTreeExecutionManager == null)
            modificationTreeExecutionManager = new LantavoModificationTreeExecutionManager(simpleColumn.GetModificationEventTree());
        return modificationTreeExecutionManager;
    }

    private LantavoWorldPoint midHandleWP;
    private LantavoSimpleColumnVisualParams visualParams;

    #endregion

    public override List<LantavoGizmoHandle> GetAllGizmosHandles()
    {
        List<LantavoGizmoHandle> handles = new();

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

    public override List<LantavoGizmo> GetSubGizmos()
    {
        List<LantavoGizmo> subGizmos = new();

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
        var hasGizmoModeChanged = newGizmoMode != gizmoMode;
        
        base.SetGizmoMode(newGizmoMode);

        if (!hasGizmoModeChanged)
            return;

        LantavoSegmentVisualParams visualParams = gizmoMode == EGizmoMode.ACTIVE ? this.visualParams.mainSegmentVisualParams : this.visualParams.mainSegmentPassiveVisualParams;

        mainSegmentGizmo?.SetVisualParams(visualParams);
    }

    #region  Constructors && Destructors

    public static LantavoSimpleColumnGizmo Create(LantavoSimpleColumnGizmo existingGizmo, Transform parent, LantavoTool toolOwner, LantavoSimpleColumn simpleColumn,
                                              LantavoSimpleColumnVisualParams visualParams, EGizmoMode gizmoMode,
                                              List<LantavoPositionConstraint> handlePositionConstraints,
                                              LantavoSnappingSettings handleSnappingSettings)
    {
        if (existingGizmo == null)
            existingGizmo = new GameObject("Simple Column Gizmo").AddComponent<LantavoSimpleColumnGizmo>();

        if (parent != null)
            existingGizmo.transform.SetParent(parent);

        existingGizmo.SetProperties(toolOwner, simpleColumn, visualParams, gizmoMode, handlePositionConstraints, handleSnappingSettings);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    public void SetProperties(LantavoTool toolOwner, LantavoSimpleColumn simpleColumn, LantavoSimpleColumnVisualParams visualParams,
                              EGizmoMode gizmoMode,
                              List<LantavoPositionConstraint> handlePositionConstraints,
                              LantavoSnappingSettings handleSnappingSettings)
    {
        SetProperties(simpleColumn, "", toolOwner);
        this.simpleColumn = simpleColumn;
        this.visualParams = visualParams;
        this.gizmoMode = gizmoMode;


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
        InitializeMainSegmentGizmo();

        InitializeMidHandle();
    }

    public void InitializeMainSegmentGizmo()
    {
        Lantavo3DSegment mainSegment = simpleColumn.GetMainSegment();
        
        LantavoSegmentVisualParams visualParams = this.visualParams.mainSegmentVisualParams;

        mainSegmentGizmo = mainSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.ACTIVE, false, visualParams, _handlePositionConstraints, _handleSnappingSettings);

        LantavoWorldPointGizmo aWorldPointGizmo = mainSegment.GetPointA().GetGizmo<LantavoWorldPointGizmo>();
        LantavoWorldPointGizmo bWorldPointGizmo = mainSegment.GetPointB().GetGizmo<LantavoWorldPointGizmo>();

        aWorldPointGizmo.GetHandle().onEndGrabbing += () => OnSegmentHandleEndGrabbing(mainSegment.GetPointA());
        bWorldPointGizmo.GetHandle().onEndGrabbing += () => OnSegmentHandleEndGrabbing(mainSegment.GetPointB());
    }

    private void InitializeMidHandle()
    {
        midHandleWP = LantavoWorldPoint.CreateWorld(midHandleWP, simpleColumn.GetMainSegment().GetMiddleWorldPos(), simpleColumn, this);
        midHandleWP.InitializeGizmo(
            GetToolOwner(), visualParams.midHandleVisualParams, EGizmoMode.ACTIVE,
            _handlePositionConstraints, _handleSnappingSettings, true, this.transform);

        LantavoGizmoHandle handle = midHandleWP.GetGizmo<LantavoWorldPointGizmo>().GetHandle();

        if (handle != null) { 
            handle.onStartGrabbing = OnStartMovingMidHandle;
            handle.onUpdateGrabbing = OnMidHandleMoveUpdate;
            handle.onEndGrabbing = OnEndMovingMidHandle;
        }
    }

    protected override EGizmoMode GetSubGizmoMode(LantavoGizmo subGizmo)
    {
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
        if (!isMovingMidHandle)
        {
            UpdateMidHandlePosition();
        }
        base.UpdateGizmos();
    }

    private bool isMovingMidHandle = false;

    public void OnStartMovingMidHandle()
    {
        GetModificationTreeExecutionManager().StartModification();
        simpleColumn.GetMainSegment().GetPointA().RemoveAllNewLinksAsPort();
        simpleColumn.GetMainSegment().GetPointB().RemoveAllNewLinksAsPort();
        isMovingMidHandle = true;
    }

    public void OnEndMovingMidHandle()
    {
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

        if (simpleColumn.GetPlacementMode() == EColumnPlacementMode.VERTICAL_WALL)
        {
            midHandlePosition = simpleColumn.GetMainSegment().GetPointAWorldPosition();
        }

        midHandleWP.SetWorldPosition(midHandlePosition);
        midHandleWP.GetGizmo().UpdateGizmos();
    }

    public void OnMidHandleMoveUpdate()
    {
        Lantavo3DSegment mainSegment = simpleColumn.GetMainSegment();

        Vector3 midHandlePosition = midHandleWP.GetWorldPosition();

        Vector3 offset = mainSegment.GetPointB().GetWorldPosition() - mainSegment.GetPointA().GetWorldPosition();

        mainSegment.GetPointA().SetWorldPosition(midHandlePosition);
        mainSegment.GetPointB().SetWorldPosition(midHandlePosition + offset);

        GetModificationTreeExecutionManager().UpdateModification();
    }

    private void OnSegmentHandleEndGrabbing(LantavoWorldPoint handlePoint)
    {
       LantavoEntityLinkPort handlePointLink = simpleColumn.GetEntityLinksPort(handlePoint);

       if(handlePointLink == null)
       {
            return;
       }

       ISnappingTarget lastSnappingTarget = handlePoint.GetGizmo<LantavoWorldPointGizmo>()?.GetHandle().GetLastSnappingTarget();
       LantavoEntityLinkPort potentialLinkPort = lastSnappingTarget as LantavoEntityLinkPort;
       if(lastSnappingTarget == null || potentialLinkPort == null) 
       {
            return;
       }

       LantavoPortLinkerManager.TryLinkingPorts(handlePointLink, potentialLinkPort);
    }

    #endregion
}
