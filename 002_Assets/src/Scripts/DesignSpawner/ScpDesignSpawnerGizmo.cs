/*
 * Editing gizmo for a design spawner. It combines a size-box gizmo with either a segment gizmo or
 * an origin-anchor gizmo, matching the spawner's mode. Create reuses or builds the component,
 * stores settings, and runs Initialize. Initialize makes the size box before the sub-gizmos
 * because the size-box gizmo is created from it. UpdateGizmos copies the spawner's centre, size
 * and origin offset into the box. When a handle is released over a snap target that is a link
 * port, the gizmo asks the port manager to link it with the spawner's port for that point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpDesignSpawnerVisualParams
{
    /// <summary>
    /// One visual-settings object per sub-gizmo type.
    /// </summary>
    public ScpWorldPointVisualParams originAnchorVisualParams;
    public ScpSegmentVisualParams mainSegmentVisualParams;
    public ScpSizeBoxVisualParams sizeBoxVisualParams;

    public ScpDesignSpawnerVisualParams(
        ScpWorldPointVisualParams originAnchorVisualParams,
        ScpSegmentVisualParams mainSegmentVisualParams,
        ScpSizeBoxVisualParams sizeBoxVisualParams)
    {
        this.originAnchorVisualParams = originAnchorVisualParams;
        this.mainSegmentVisualParams = mainSegmentVisualParams;
        this.sizeBoxVisualParams = sizeBoxVisualParams;
    }
}

public class ScpDesignSpawnerGizmo : ScpGizmo
{
    /// <summary>
    /// Despite the name, this list is given both to the segment gizmo and to the anchor gizmo.
    /// </summary>
    private List<ScpPositionConstraint> mainSegmentPositionConstraints = new List<ScpPositionConstraint>();
    private ScpSizeBoxGizmo sizeBoxGizmo;
    private Scp3DSegmentGizmo mainSegmentGizmo;
    private ScpWorldPointGizmo originAnchorGizmo;
    private ScpDesignSpawner designSpawner;
    private ScpSizeBox sizeBox;
    private ScpDesignSpawnerVisualParams designSpawnerVisualParams;
    private ScpSnappingSettings _handleSnappingSettings;

    public ScpDesignSpawner GetDesignSpawner()
    {
        return designSpawner;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetDesignSpawner();
    }

    public ScpSizeBox GetSizeBox()
    {
        return sizeBox;
    }

    /// <summary>
    /// Only the segment or anchor gizmo contributes handles; the size box adds none.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();
        if (mainSegmentGizmo != null)
        {
            handles.AddRange(mainSegmentGizmo.GetAllGizmosHandles());
        }

        if (originAnchorGizmo != null)
        {
            handles.AddRange(originAnchorGizmo.GetAllGizmosHandles());
        }

        return handles;
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = new List<ScpGizmo>();
        if (sizeBoxGizmo != null)
        {
            subGizmos.Add(sizeBoxGizmo);
        }

        if (mainSegmentGizmo != null)
        {
            subGizmos.Add(mainSegmentGizmo);
        }
        if (originAnchorGizmo != null)
        {
            subGizmos.Add(originAnchorGizmo);
        }

        return subGizmos;
    }

    public static ScpDesignSpawnerGizmo Create(ScpDesignSpawnerGizmo existingSpawnerGizmo,
        ScpTool toolOwner,
        Transform parent,
        ScpDesignSpawner designSpawner,
        EGizmoMode gizmoMode,
        ScpDesignSpawnerVisualParams designSpawnerVisualParams,
        List<ScpPositionConstraint> mainSegmentPositionConstraints,
        ScpSnappingSettings handleSnappingSettings)
    {
        if (existingSpawnerGizmo == null)
        {
            // A new GameObject is made only when there is no gizmo to reuse. It is re-parented
            // only when a parent is given.
            GameObject constraintsViewerGO = new GameObject("DesignSpawnerGizmo");
            existingSpawnerGizmo = constraintsViewerGO.AddComponent<ScpDesignSpawnerGizmo>();
        }
        if (parent != null)
        {
            existingSpawnerGizmo.transform.SetParent(parent);
        }

        // PreInitialize, SetProperties, Initialize must run in this order, since Initialize reads
        // the spawner and visual params stored by SetProperties.
        existingSpawnerGizmo.PreInitialize(toolOwner, true);

        existingSpawnerGizmo.SetProperties(
            designSpawner,
            gizmoMode,
            designSpawnerVisualParams,
            mainSegmentPositionConstraints,
            handleSnappingSettings);

        existingSpawnerGizmo.Initialize();

        return existingSpawnerGizmo;
    }

    public void SetProperties(
        ScpDesignSpawner designSpawner,
        EGizmoMode gizmoMode,
        ScpDesignSpawnerVisualParams designSpawnerVisualParams,
        List<ScpPositionConstraint> mainSegmentPositionConstraints = null,
        ScpSnappingSettings handleSnappingSettings = null)
    {
        this.designSpawner = designSpawner;
        this.designSpawnerVisualParams = designSpawnerVisualParams;
        // Omitting the constraints replaces the initial empty list with null.
        this.mainSegmentPositionConstraints = mainSegmentPositionConstraints;
        this._handleSnappingSettings = handleSnappingSettings;
        this.gizmoMode = gizmoMode;
    }

    public override void Initialize()
    {
        SetupSizeBox();
        SetupGizmos();
        base.Initialize();
    }

    public override void Delete()
    {
        sizeBox?.Delete();
        sizeBoxGizmo?.Delete();
        mainSegmentGizmo?.Delete();
        originAnchorGizmo?.Delete();
        base.Delete();
    }

    public override void BindListeners()
    {
        base.BindListeners();

        UnbindListeners();
    }

    public override void UnbindListeners()
    {
    }

    /// <summary>
    /// The box is created once. Later changes go through UdpateSizeBoxSizeAndPos rather than
    /// rebuilding it.
    /// </summary>
    private void SetupSizeBox()
    {
        if (sizeBox != null)
        {
            return;
        }

        Vector3 sizeBoxWorldCenter = designSpawner.GetSpawnPointWorldCenter();
        Vector3 currentLocalSize = designSpawner.GetDesiredLocalSize();
        Vector3 originRelativeCoords = designSpawner.GetOriginRelativeCoords();
        sizeBox = ScpSizeBox.Create(sizeBox,
            this,
            sizeBoxWorldCenter,
            currentLocalSize,
            originRelativeCoords);
    }

    /// <summary>
    /// The size-box gizmo is always set up. The segment is preferred over the anchor, and with
    /// neither only the size box exists.
    /// </summary>
    public void SetupGizmos()
    {
        SetupSizeBoxGizmo();
        if (designSpawner.GetMainSegment() != null)
        {
            SetupMainSegmentGizmo();
        }
        else if (designSpawner.GetOriginAnchor() != null)
        {
            SetupOriginAnchorGizmo();
        }
    }

    private void SetupSizeBoxGizmo()
    {
        sizeBoxGizmo = sizeBox.InitializeGizmo(GetToolOwner(),
            transform,
            EGizmoMode.PASSIVE,
            designSpawnerVisualParams.sizeBoxVisualParams);
    }

    public void SetupMainSegmentGizmo()
    {
        Scp3DSegment mainSegment = designSpawner.GetMainSegment();
        mainSegmentGizmo = mainSegment.InitializeGizmo(transform,
            GetToolOwner(),
            EGizmoMode.PASSIVE,
            true,
            designSpawnerVisualParams.mainSegmentVisualParams,
            mainSegmentPositionConstraints,
            _handleSnappingSettings);

        // Releasing an endpoint handle sends that endpoint to OnHandleEndDragging for linking.
        mainSegmentGizmo.GetPointAGizmo().GetHandle().onEndGrabbing += () => OnHandleEndDragging(mainSegment.GetPointA());
        mainSegmentGizmo.GetPointBGizmo().GetHandle().onEndGrabbing += () => OnHandleEndDragging(mainSegment.GetPointB());
    }

    public void SetupOriginAnchorGizmo()
    {
        ScpWorldPoint originAnchor = designSpawner.GetOriginAnchor();
        // This gizmo is created ACTIVE while the segment gizmo is created PASSIVE.
        this.originAnchorGizmo = originAnchor.InitializeGizmo(GetToolOwner(),
            designSpawnerVisualParams.originAnchorVisualParams,
            EGizmoMode.ACTIVE,
            mainSegmentPositionConstraints,
            _handleSnappingSettings,
            true,
            transform);

        this.originAnchorGizmo.GetHandle().onEndGrabbing += () => OnHandleEndDragging(originAnchor);
    }

    /// <summary>
    /// DISABLED disables everything. The segment and anchor gizmos follow this gizmo's mode. The
    /// size box is PASSIVE only when this gizmo is ACTIVE, so a PASSIVE spawner gizmo hides the
    /// box. Unknown sub-gizmos are disabled.
    /// </summary>
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        if (gizmoMode == EGizmoMode.DISABLED)
        {
            return EGizmoMode.DISABLED;
        }

        if (subGizmo == mainSegmentGizmo || subGizmo == originAnchorGizmo)
        {
            return gizmoMode;
        }
        else if (subGizmo == sizeBoxGizmo)
        {
            return gizmoMode == EGizmoMode.ACTIVE ? EGizmoMode.PASSIVE : EGizmoMode.DISABLED;
        }

        return EGizmoMode.DISABLED;
    }

    public override void UpdateGizmos()
    {
        // The box is synced first so the base update draws current values.
        UdpateSizeBoxSizeAndPos();

        base.UpdateGizmos();
    }

    public void UdpateSizeBoxSizeAndPos()
    {
        Vector3 sizeBoxWorldCenter = designSpawner.GetSpawnPointWorldCenter();
        Vector3 currentLocalSize = designSpawner.GetDesiredLocalSize();
        Vector3 originRelativeCoords = designSpawner.GetOriginRelativeCoords();
        sizeBox.SetCurrentLocalSize(currentLocalSize);
        sizeBox.SetCurrentWorldCenter(sizeBoxWorldCenter);
        sizeBox.SetCurrentRelativeOriginCoords(originRelativeCoords);
    }

    private void OnHandleEndDragging(ScpWorldPoint handlePoint)
    {
        // Only snap targets that are link ports lead to a link.
        ScpEntityLinkPort targetPort = handlePoint.GetGizmo<ScpWorldPointGizmo>().GetHandle().GetLastSnappingTarget() as ScpEntityLinkPort;
        if(targetPort == null)
        {
            return;
        }

        // Both ports must exist, or nothing is linked.
        ScpEntityLinkPort thisPort = designSpawner.GetEntityLinksPort(handlePoint);
        if(thisPort == null)
        {
            return;
        }

        ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { targetPort, thisPort });
    }
}
