/*
 * Editor gizmo for a prop, made of an anchor-point handle that moves the prop and a size box drawn
 * around it. Create reuses or builds the component, parents it to the given transform at identity
 * and stores the settings; Initialize then builds the anchor gizmo, the size box and the size box
 * gizmo in that order before the base setup runs. While the anchor handle is dragged, the prop is
 * in preview and turns to the surface under the mouse; on release the anchor is linked to the port
 * it last snapped to. Changes to the prop's size, relative rotation or design item refresh the
 * size box.
 */
using System.Collections.Generic;
using Habrador_Computational_Geometry;
using UnityEngine;

/// <summary>
/// Visual settings, handed separately to the anchor point gizmo and to the size box gizmo.
/// </summary>
[System.Serializable]
public class ScpPropsInstanceVisualParams
{
    public ScpWorldPointVisualParams anchorPointVisualParams;
    public ScpSizeBoxVisualParams sizeBoxVisualParams;

    public ScpPropsInstanceVisualParams(ScpWorldPointVisualParams anchorPointVisualParams, ScpSizeBoxVisualParams sizeBoxVisualParams)
    {
        this.anchorPointVisualParams = anchorPointVisualParams;
        this.sizeBoxVisualParams = sizeBoxVisualParams;
    }
}

public class ScpPropsInstanceGizmo : ScpGizmo
{
    /// <summary>
    /// Stays null when the prop has no anchor point.
    /// </summary>
    ScpWorldPointGizmo _anchorPointGizmo;
    ScpSizeBox _sizeBox;
    ScpSizeBoxGizmo _sizeBoxGizmo;

    ScpPropsInstance _propsInstance;
    ScpPropsInstanceVisualParams _visualParams;
    List<ScpPositionConstraint> _handlePositionConstraints;
    ScpSnappingSettings _handleSnappingSettings;

    public ScpPropsInstance GetPropsInstance()
    {
        return _propsInstance;
    }
    
    public override IScpEntity GetAssociatedEntity()
    {
        return GetPropsInstance();
    }
    
    /// <summary>
    /// Only the anchor handles are listed here; the size box gizmo is reported through
    /// GetSubGizmos.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        var gizmoHandles = new List<ScpGizmoHandle>();
        if (_anchorPointGizmo != null)
        {
            gizmoHandles.AddRange(_anchorPointGizmo.GetAllGizmosHandles());
        }
        
        return gizmoHandles;
    }
    
    public override List<ScpGizmo> GetSubGizmos()
    {
        var subGizmos = new List<ScpGizmo>();

        if (_anchorPointGizmo != null)
        {
            subGizmos.Add(_anchorPointGizmo);
        }

        if (_sizeBoxGizmo != null)
        {
            subGizmos.Add(_sizeBoxGizmo);
        }
        
        return subGizmos;
    }
    
    public override void SetGizmoMode(EGizmoMode newGizmoMode)
    {
        var gizmoModeUpdated = newGizmoMode != gizmoMode;

        base.SetGizmoMode(newGizmoMode);
    }

    /// <summary>
    /// Parented at identity, the gizmo follows the prop's position and rotation; with a null parent
    /// it keeps its current place.
    /// </summary>
    public static ScpPropsInstanceGizmo Create(ScpPropsInstanceGizmo existingGizmo, Transform parent, ScpTool toolOwner,
        ScpPropsInstance propsInstance, ScpPropsInstanceVisualParams visualParams, EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        if (existingGizmo == null)
        {
            existingGizmo = new GameObject("PropsInstance Gizmo").AddComponent<ScpPropsInstanceGizmo>();
        }
        
        if (parent != null)
        {
            existingGizmo.transform.SetParent(parent);
            existingGizmo.transform.localPosition = Vector3.zero;
            existingGizmo.transform.localRotation = Quaternion.identity;
            existingGizmo.transform.localScale = Vector3.one;
        }
        
        existingGizmo.SetProperties(toolOwner, propsInstance, visualParams, gizmoMode,
            handlePositionConstraints, handleSnappingSettings);

        existingGizmo.Initialize();

        return existingGizmo;
    }
    
    /// <summary>
    /// Hands the prop and an empty name to the base SetProperties before storing the gizmo's own
    /// settings.
    /// </summary>
    public void SetProperties(ScpTool toolOwner, ScpPropsInstance newPropsInstance, ScpPropsInstanceVisualParams newVisualParams,
        EGizmoMode newGizmoMode, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        SetProperties(newPropsInstance, "", toolOwner);
        _propsInstance = newPropsInstance;
        _visualParams = newVisualParams;
        gizmoMode = newGizmoMode;
        _handlePositionConstraints = handlePositionConstraints;
        _handleSnappingSettings = handleSnappingSettings;
    }

    /// <summary>
    /// The size box gizmo needs the box created just before it, and both read the prop and visual
    /// params stored by SetProperties.
    /// </summary>
    public override void Initialize()
    {
        SetupAnchorPointGizmo();
        SetupSizeBox();
        SetupSizeBoxGizmos();
        
        base.Initialize();
    }

    void SetupAnchorPointGizmo()
    {
        var anchorPoint = _propsInstance?.GetAnchorPoint();
        if (anchorPoint == null)
        {
            return;
        }
        
        _anchorPointGizmo = anchorPoint.InitializeGizmo(GetToolOwner(), _visualParams.anchorPointVisualParams, gizmoMode,
            _handlePositionConstraints, _handleSnappingSettings, true, transform);
    }

    /// <summary>
    /// When the gizmo sits at identity under the prop, as InitializeGizmo arranges, this round trip
    /// gives back the prop's local size. The old box is handed to Create for reuse.
    /// </summary>
    void SetupSizeBox()
    {
        var localPos = _propsInstance.GetPropsCenterLocalPos();
        var worldSize = _propsInstance.GetWorldSize();
        var localSize = transform.InverseTransformVector(worldSize);
        _sizeBox = ScpSizeBox.Create(_sizeBox, this, localPos, localSize);
    }

    void SetupSizeBoxGizmos()
    {
        _sizeBoxGizmo = _sizeBox.InitializeGizmo(GetToolOwner(), transform, gizmoMode, _visualParams.sizeBoxVisualParams);
    }

    /// <summary>
    /// The three grab events drive the preview, the surface alignment and the linking of the
    /// anchor.
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();

        _propsInstance.onLocalSizeChanged += UpdateGizmos;
        _propsInstance.onRelativeRotationChanged += UpdateGizmos;
        _propsInstance.onDesignItemChanged += UpdateGizmos;
        
        _anchorPointGizmo.GetHandle().onStartGrabbing += OnStartGrabbingAnchorPoint;
        _anchorPointGizmo.GetHandle().onUpdateGrabbing += OnUpdateAnchorPointPosition;
        _anchorPointGizmo.GetHandle().onEndGrabbing += OnEndGrabbingAnchorPoint;
    }

    /// <summary>
    /// Mirrors BindListeners so that no handler stays on the prop or on the handle.
    /// </summary>
    public override void UnbindListeners()
    {
        base.UnbindListeners();
        
        _propsInstance.onLocalSizeChanged -= UpdateGizmos;
        _propsInstance.onRelativeRotationChanged -= UpdateGizmos;
        _propsInstance.onDesignItemChanged -= UpdateGizmos;
        
        _anchorPointGizmo.GetHandle().onStartGrabbing -= OnStartGrabbingAnchorPoint;
        _anchorPointGizmo.GetHandle().onUpdateGrabbing -= OnUpdateAnchorPointPosition;
        _anchorPointGizmo.GetHandle().onEndGrabbing -= OnEndGrabbingAnchorPoint;
    }

    public override void Delete()
    {
        base.Delete();
    }

    /// <summary>
    /// The size box is refreshed before the base update runs.
    /// </summary>
    public override void UpdateGizmos()
    {
        UpdateSizeBox();
        base.UpdateGizmos();
    }

    /// <summary>
    /// Follows the prop's current centre height and size.
    /// </summary>
    void UpdateSizeBox()
    {
        var localPos = _propsInstance.GetPropsCenterLocalPos();
        _sizeBox.SetLocalPosition(localPos);
        var worldSize = _propsInstance.GetWorldSize();
        var localSize = transform.InverseTransformVector(worldSize);
        _sizeBox.SetCurrentLocalSize(localSize);
    }

    /// <summary>
    /// The anchor gizmo takes this gizmo's mode; the size box is ACTIVE only while this gizmo is
    /// ACTIVE and is DISABLED in every other mode.
    /// </summary>
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        if (subGizmo == _anchorPointGizmo)
        {
            return gizmoMode;
        }
        else if (subGizmo == _sizeBoxGizmo)
        {
            if (gizmoMode != EGizmoMode.ACTIVE)
            {
                return EGizmoMode.DISABLED;
            }
            return EGizmoMode.ACTIVE;
        }
        return gizmoMode;
    }

    /// <summary>
    /// Preview turns off the prop's collider for the length of the drag.
    /// </summary>
    void OnStartGrabbingAnchorPoint()
    {
        _propsInstance.SetIsPreview(true);
    }

    /// <summary>
    /// At each drag step the prop's up follows the surface normal under the mouse.
    /// </summary>
    void OnUpdateAnchorPointPosition()
    {
        _propsInstance.UpdateNormalFromColliderUnderMouse();
    }

    /// <summary>
    /// Preview ends first, so the collider comes back even when no link is made. Linking happens
    /// only when the last snap target was an entity link port, and it pairs that port with this
    /// prop's anchor port.
    /// </summary>
    void OnEndGrabbingAnchorPoint()
    {
        _propsInstance.SetIsPreview(false);
        var anchorPointHandle = _anchorPointGizmo.GetHandle();
        if (anchorPointHandle == null)
        {
            return;
        }
        
        var lastSnappingTarget = anchorPointHandle.GetLastSnappingTarget();
        var targetPositionLinkPort = lastSnappingTarget as ScpEntityLinkPort;
        if (targetPositionLinkPort == null)
        {
            return;
        }
        
        ScpPortLinkerManager.TryLinkingPorts(new []{ targetPositionLinkPort, _propsInstance.GetEntityLinksPort(ScpPropsInstance.ANCHOR_POINT_PORT)});
    }
}
