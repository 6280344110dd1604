/*
 * Shows one ScpWorldPoint in the scene as a prefab visual and gives it a grabbable handle. Create
 * or SetProperties stores the point, constraints, snapping and look. Initialize then clears old
 * handle callbacks, loads the visual once, adds or reconfigures the handle, and registers it with
 * ScpGizmosManager when it may be grabbed. UpdateVisuals moves the gizmo to the point's world
 * position and reapplies scale, colors and visibility; mode changes and modification callbacks
 * feed into it or into selectability. The parameter class holds a scale, two color keys looked up
 * in ScpColorLib, and a visibility flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpWorldPointVisualParams
{
    public float pointVisualScale = 0.1f;
    public string pointVisualColor = "";
    public string pointEmissiveColor = "";
    public bool isVisible = true;

    public ScpWorldPointVisualParams(float pointVisualScale, string pointVisualColor, string pointEmissiveColor,
        bool isVisible)
    {
        this.pointVisualScale = pointVisualScale;
        this.pointVisualColor = pointVisualColor;
        this.pointEmissiveColor = pointEmissiveColor;
        this.isVisible = isVisible;
    }

    public ScpWorldPointVisualParams()
    {
        pointVisualScale = 0.1f;
        pointVisualColor = "";
        pointEmissiveColor = "";
        isVisible = true;
    }

    public ScpWorldPointVisualParams Clone()
    {
        // Copies all four values into a new instance, so later edits to either object do not reach
        // the other.
        return new ScpWorldPointVisualParams(pointVisualScale,
            pointVisualColor, pointEmissiveColor, isVisible);
    }
}


public class ScpWorldPointGizmo : ScpGizmo
{
    /// <summary>
    /// Path under a Resources folder, loaded with Resources.Load in InitializeVisual.
    /// </summary>
    public static string pointVisualPrefabPath = "Prefabs/Gizmos/WorldPointVisual";

    /// <summary>
    /// The same list reference is handed to the handle; SetHandlePositionConstraints swaps the
    /// reference on both.
    /// </summary>
    private List<ScpPositionConstraint> handlePositionConstraints = new List<ScpPositionConstraint>();

    private ScpWorldPoint worldPoint;

    private GameObject pointVisual;

    private ScpGizmoHandle handle;
    private ScpSnappingSettings _handleSnappingSettings;

    private float pointVisualScale = 0.1f;
    private string pointVisualColor = "";
    private string pointEmissiveColor = "";

    /// <summary>
    /// Visibility taken from the visual parameters. UpdateVisualVisibility combines it with the
    /// base isVisible flag.
    /// </summary>
    private bool isVisibleVisualParam;

    /// <summary>
    /// When false, the handle still exists but is never registered as selectable; ScpSizeBoxGizmo
    /// creates its origin this way.
    /// </summary>
    private bool hasControlOnPoint = true;

    #region Accessors

    public ScpWorldPoint GetWorldPoint()
    {
        return worldPoint;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return worldPoint;
    }

    public ScpGizmoHandle GetHandle()
    {
        return handle;
    }

    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();
        // A destroyed handle component tests false through Unity's bool conversion and is left
        // out.
        if (handle)
        {
            handles.Add(handle);
        }

        return handles;
    }

    #endregion

    public void SetPointVisualColor(string pointVisualColor)
    {
        this.pointVisualColor = pointVisualColor;
        UpdateVisuals();
    }

    public override void SetGizmoMode(EGizmoMode newMode)
    {
        // Captured before the base call so the comparison sees the old mode. Setting the same mode
        // again skips the collider and selectability refresh.
        var changed = newMode != gizmoMode;

        base.SetGizmoMode(newMode);

        if (!changed) return;
        
        UpdateCollidersState();
        UpdateHandleSelectability();
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        return new List<ScpGizmo>();
    }

    public override GameObject GetGizmoVisualObject()
    {
        return pointVisual;
    }

    public void SetVisualParams(ScpWorldPointVisualParams visualParams)
    {
        pointVisualScale = visualParams.pointVisualScale;
        pointVisualColor = visualParams.pointVisualColor;
        pointEmissiveColor = visualParams.pointEmissiveColor;
        isVisibleVisualParam = visualParams.isVisible;
        UpdateVisuals();
    }

    public void SetHandlePositionConstraints(List<ScpPositionConstraint> handlePositionConstraints)
    {
        this.handlePositionConstraints = handlePositionConstraints;
        if (handle != null)
        {
            handle.SetHandlePositionConstraints(handlePositionConstraints);
        }
    }

    public void SetHandleSnappingSettings(ScpSnappingSettings handleSnappingSettings)
    {
        _handleSnappingSettings = handleSnappingSettings;
        if (handle != null)
        {
            handle.SetHandleSnappingSettings(handleSnappingSettings);
        }
    }


    public static ScpWorldPointGizmo Create(ScpWorldPointGizmo existingGizmo, ScpTool tool,
        Transform parentTransform, ScpWorldPoint worldPoint, EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings = null,
        ScpWorldPointVisualParams visualParams = null, bool hasControlOnPoint = true, string entityName = "")
    {
        if (existingGizmo == null)
        {
            // A new object is named after the point's entity ID and parented in the object
            // initializer. A reused gizmo keeps its current parent, and parentTransform is
            // ignored.
            existingGizmo = new GameObject("WorldPointGizmo " + worldPoint.GetEntityID().ToString())
                { transform = { parent = parentTransform } }.AddComponent<ScpWorldPointGizmo>();
        }

        // Properties are set before PreInitialize here, the opposite order from
        // ScpSizeBoxGizmo.Create.
        existingGizmo.SetProperties(worldPoint, gizmoMode, handlePositionConstraints, handleSnappingSettings,
            visualParams, hasControlOnPoint, entityName);
        existingGizmo.PreInitialize(tool);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    public void SetProperties(ScpWorldPoint worldPoint, EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings,
        ScpWorldPointVisualParams visualParams, bool hasControlOnPoint, string entityName)
    {
        this.worldPoint = worldPoint;
        SetEntityName(entityName);
        this.handlePositionConstraints = handlePositionConstraints;
        _handleSnappingSettings = handleSnappingSettings;
        // Fields are read from visualParams directly, so callers pass a non-null instance.
        isVisibleVisualParam = visualParams.isVisible;
        pointVisualScale = visualParams.pointVisualScale;
        pointVisualColor = visualParams.pointVisualColor;
        pointEmissiveColor = visualParams.pointEmissiveColor;
        this.hasControlOnPoint = hasControlOnPoint;
        this.gizmoMode = gizmoMode;
    }

    public override void Initialize()
    {
        // Clearing the callbacks first means a reused gizmo starts with no listeners left over
        // from an earlier Initialize.
        ResetEvents();
        InitializeVisual();
        InitializeHandle();
        // Selectability is updated after the handle exists, because it only acts on a non-null
        // handle.
        UpdateHandleSelectability();

        base.Initialize();
    }

    private void ResetEvents()
    {
        if (handle == null)
        {
            return;
        }

        // Reset all events
        handle.onStartGrabbing = null;
        handle.onUpdateGrabbing = null;
        handle.onEndGrabbing = null;
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void UpdateGizmos()
    {
        // Does nothing once the gizmo has been destroyed.
        if (hasBeenDestroyed)
        {
            return;
        }

        base.UpdateGizmos();
        UpdateVisuals();
    }

    public void InitializeVisual()
    {
        // The prefab is instantiated once per gizmo; later calls keep the existing visual.
        if (pointVisual != null)
        {
            return;
        }

        pointVisual =
            Instantiate(Resources.Load<GameObject>(pointVisualPrefabPath), transform);
    }

    public void UpdateVisuals()
    {
        Vector3 worldPosition = worldPoint.GetWorldPosition();
        // The position follows the world point even when there is no visual.
        transform.position = worldPosition;

        if (pointVisual == null)
        {
            return;
        }

        // Example: the default scale 0.1 gives a local scale of (0.1, 0.1, 0.1) relative to this
        // object.
        pointVisual.transform.localScale = Vector3.one * pointVisualScale;

        MeshRenderer pointVisualMeshRenderer = pointVisual.GetComponentInChildren<MeshRenderer>();
        if (pointVisualMeshRenderer != null)
        {
            ScpColorLib colorLib = ScpLibManager.GetLibOfType<ScpColorLib>();

            Color pointColor = colorLib.GetColor(pointVisualColor);
            Color emissiveColor = colorLib.GetColor(pointEmissiveColor);

            // Reading .material gives the renderer its own material instance, so color changes
            // affect this point only.
            pointVisualMeshRenderer.material.color = pointColor;
            pointVisualMeshRenderer.material.SetColor("_EmissionColor", emissiveColor);
        }

        UpdateVisualVisibility();
    }

    public void UpdateVisualVisibility()
    {
        if (pointVisual == null)
        {
            return;
        }

        // Both the gizmo-level isVisible and the visual parameter must be true for the visual to
        // show.
        bool isVisibleComposite = isVisible && isVisibleVisualParam;

        pointVisual.SetActive(isVisibleComposite);
    }

    public void InitializeHandle()
    {
        if (handle == null)
        {
            // The handle lives on this same GameObject and is added once. Later calls only refresh
            // its target point, constraints and snapping.
            handle = gameObject.AddComponent<ScpGizmoHandle>();
        }

        handle.SetProperties(worldPoint, handlePositionConstraints, _handleSnappingSettings);
    }

    public void UpdateHandleSelectability()
    {
        // Without an owning tool there is no key to register the handle under, so nothing changes.
        if (GetToolOwner() == null)
        {
            return;
        }

        if (handle != null)
        {
            // Example: a PASSIVE gizmo, a preview, a hidden gizmo, or one created with
            // hasControlOnPoint false falls to the else branch, and its handle is removed from the
            // tool's selectable list.
            if (gizmoMode == EGizmoMode.ACTIVE && hasControlOnPoint && isVisible && !IsPreview())
            {
                // The manager ignores duplicate registrations, so calling this again with the same
                // handle adds no second entry.
                ScpGizmosManager.GetRef()?.RegisterSelectableHandle(handle, GetToolOwner());
            }
            else
            {
                ScpGizmosManager.GetRef()?.RemoveSelectableHandle(handle, GetToolOwner());
            }
        }
    }

    public override string GetDefaultEntityName()
    {
        if (worldPoint == null)
        {
            return "WorldPointGizmo";
        }

        // Example: a point whose entity name is Corner gives CornerGizmo.
        return worldPoint.GetEntityName() + "Gizmo";
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        base.OnUpdateModification(sourceEntity);
        // Reapplying the current color goes through UpdateVisuals, which also moves the gizmo to
        // the point's updated position.
        SetPointVisualColor(pointVisualColor);
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        base.OnEndModification(sourceEntity);
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        // The measurement brackets both the base call and the visual refresh.
        ScpProfiler.StartMeasurement("ScpWorldPointGizmo.OnInstantModification");
        base.OnInstantModification(sourceEntity);
        SetPointVisualColor(pointVisualColor);
        ScpProfiler.EndCurrentMeasurement();
    }
}
