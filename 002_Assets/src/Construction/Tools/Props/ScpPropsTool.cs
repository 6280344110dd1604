/*
 * Places props from the design item library. While creating, a preview instance follows the mouse
 * on each update. Its position goes through a raycast constraint on the Default layer, then port
 * snapping against column, wall and stair port groups, then the accumulated Y rotation. A left
 * click in creation context builds a real instance from the preview's state, links it to the port
 * it last snapped to, records an undo step, deletes the preview and starts a fresh one, so
 * placement repeats until cancelled. _propsPreview and _propsAnchorPointSnappingPort are the
 * shared state between the update step and the click.
 */
using Habrador_Computational_Geometry;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpPropsToolParams : ScpToolParams
{
    /// <summary>
    /// Passed to every gizmo initialization, both for the creation preview and for instances edited
    /// through InitializeGizmoOfEntity.
    /// </summary>
    public ScpPropsInstanceVisualParams propsVisualParams;

    public ScpPropsToolParams(ScpPropsInstanceVisualParams propsVisualParams)
    {
        this.propsVisualParams = propsVisualParams;
    }
    /// <summary>
    /// Leaves propsVisualParams null until it is assigned.
    /// </summary>
    public ScpPropsToolParams()
    {
    }
    public override EToolName GetToolName()
    {
        return EToolName.PROPS;
    }
}
public class ScpPropsTool : ScpTool
{
    /// <summary>
    /// Set by SetProperties; if the given params are not this type, the cast yields null and the
    /// tool stops.
    /// </summary>
    ScpPropsToolParams propsToolParams;

    /// <summary>
    /// Design item ID used until SetCurrentDesignItemID changes it; it is looked up in the design
    /// item library each time a preview or a final instance is built.
    /// </summary>
    const int DEFAULT_DESIGN_ITEM_ID = 3;
    int currentDesignItemID = DEFAULT_DESIGN_ITEM_ID;

    /// <summary>
    /// Rotation per second while R or T is held, because OnRotateInput multiplies it by
    /// Time.deltaTime; holding R for 0.5 s adds 90.
    /// </summary>
    float _rotationStep = 180f;
    /// <summary>
    /// Rate used instead while Shift is down; holding T with Shift for 0.5 s subtracts 22.5.
    /// </summary>
    float _rotationSmallStep = 45f;

    /// <summary>
    /// Toggled by Shift and Ctrl press start and end in creation context; OnRotateInput reads Shift
    /// from InputManager, not from this field.
    /// </summary>
    bool isShiftPressed = false;
    bool isCtrlPressed = false;

    /// <summary>
    /// The live preview, created by StartCreatingEntity and deleted and nulled by
    /// CancelEntityCreation and EndCreatingEntity.
    /// </summary>
    ScpPropsInstance _propsPreview;

    /// <summary>
    /// Port the preview snapped to in the latest update, or null when snapping found no target or
    /// the target is not an entity link port; EndCreatingEntity links the new instance to it.
    /// </summary>
    ScpEntityLinkPort _propsAnchorPointSnappingPort;
    /// <summary>
    /// Accumulated Y rotation reapplied to the preview each update; nothing here resets it, so the
    /// next preview keeps the last rotation.
    /// </summary>
    float _previewRotation = 0f;

    #region Scp general real-time behavior
    public override ScpToolParams GetToolParams()
    {
        return propsToolParams;
    }

    public int GetCurrentDesignItemID() { return currentDesignItemID; }
    /// <summary>
    /// The current preview keeps the design item it was created with, but the committed instance
    /// takes the new ID, because GetPropsCreationParams reads it at click time.
    /// </summary>
    public void SetCurrentDesignItemID(int designItemID) { currentDesignItemID = designItemID; }

    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> libraryAssetTypes = new List<ELibraryAssetType>();
        libraryAssetTypes.Add(ELibraryAssetType.DESIGN_ITEM);
        return libraryAssetTypes;
    }

    /// <summary>
    /// Base update runs first, then the preview is moved for this frame.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();

        UpdatePropsCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        // An `as` cast, so a wrong params type gives null instead of throwing; the check below
        // handles that case.
        propsToolParams = toolParams as ScpPropsToolParams;

        if (propsToolParams == null)
        {
            ByteCobra.Logging.Log.Error("The tool params should be of type ScpPropsToolParams");
            StopTool();
            return;
        }
    }
    #endregion

    #region Inputs
    public override void InitializeTool()
    {
        base.InitializeTool();

        // The single-selection and multi-selection click handlers differ only in the boolean
        // passed to TrySelectMBEntityUnderMouse.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => TrySelectMBEntityUnderMouse<ScpPropsInstance>(true));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => TrySelectMBEntityUnderMouse<ScpPropsInstance>(false));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnPropsCreationActionInput);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation, true);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, UnselectAllEntitiesOfType<ScpPropsInstance>, true);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, TryDeleteSelectedEntities<ScpPropsInstance>, true);

        SubscribeToInput(EInputAction.SHIFT, EInputPressStep.PRESS_START, EInputContext.CREATION, () => isShiftPressed = true, true);
        SubscribeToInput(EInputAction.SHIFT, EInputPressStep.PRESS_END, EInputContext.CREATION, () => isShiftPressed = false, true);
        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_START, EInputContext.CREATION, () => isCtrlPressed = true, true);
        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_END, EInputContext.CREATION, () => isCtrlPressed = false, true);

        // PRESS_HOLD repeats while the key is held, which is why OnRotateInput scales by frame
        // time rather than stepping by fixed angles.
        SubscribeToInput(EInputAction.R, EInputPressStep.PRESS_HOLD, EInputContext.CREATION, () => OnRotateInput(true), true);
        SubscribeToInput(EInputAction.T, EInputPressStep.PRESS_HOLD, EInputContext.CREATION, () => OnRotateInput(false), true);

        ScpGizmosManager.GetRef().SetupManager();
    }
    public override void StopTool()
    {
        base.StopTool();

        // Clears this tool's gizmo handles and then drops the props selection, so nothing stays
        // selected after the tool stops.
        ScpGizmosManager.GetRef().ClearSelectableHandles(this);
        UnselectAllEntitiesOfType<ScpPropsInstance>();
    }
    /// <summary>
    /// Returns false when no preview is active. Otherwise the preview is deleted before the base
    /// cancel runs.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        _propsPreview.Delete();
        _propsPreview = null;
        base.CancelEntityCreation();
        return true;
    }

    public override bool StartCreatingEntity()
    {
        // Any existing preview is cancelled first, so at most one preview exists at a time.
        if (IsCreatingEntity())
        {
            CancelEntityCreation();
        }

        UnselectAllEntitiesOfType<ScpPropsInstance>();
        base.StartCreatingEntity();

        _propsPreview = CreatePropsInstancePreview();

        return true;
    }

    /// <summary>
    /// Builds the preview at the world origin on the current floor, with up direction Vector3.up
    /// and zero forward, size and rotation. The first update then moves it under the mouse. Its
    /// gizmo is passive and gets the same constraints and snapping as edited instances.
    /// </summary>
    ScpPropsInstance CreatePropsInstancePreview()
    {
        ScpDesignItem designItem = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElementByID(currentDesignItemID) as ScpDesignItem;
        ScpPropsInstanceCreationParams propsCreationParams = new ScpPropsInstanceCreationParams(ScpWorldPoint.CreateWorld(Vector3.zero, ScpLevelManager.GetCurrentBuildingFloor(), null, -1, false), designItem, Vector3.up, Vector3.zero, Vector3.zero, Vector3.zero);

        ScpPropsInstance propsPreview = ScpPropsInstance.Create(null, null, propsCreationParams, -1, false, this, "PropsPreview");
        propsPreview.SetIsPreview(true);
        propsPreview.InitializeGizmo(propsToolParams.propsVisualParams, this, EGizmoMode.PASSIVE, GetPropsPositionConstraint(), GetPropsSnappingSettings(propsPreview));
        return propsPreview;
    }

    /// <summary>
    /// Returns false outside creation; otherwise commits the preview through EndCreatingEntity.
    /// </summary>
    bool OnPropsCreationActionInput()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        EndCreatingEntity();
        return true;
    }

    /// <summary>
    /// The order matters. The constrained position is snapped, then rotation and position are set
    /// before UpdatePropsInstance rebuilds the instance, and the normal and gizmos are refreshed
    /// last.
    /// </summary>
    void UpdatePropsCreationPreview()
    {
        if (!IsCreatingEntity())
        {
            return;
        }

        Ray currentMouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        List<ScpPositionConstraint> positionConstraints = GetPropsPositionConstraint();
        Vector3 currentPosition = _propsPreview.GetAnchorPoint().GetWorldPosition();
        // The preview's current anchor position is passed along with the mouse ray.
        // uncosntrainedPosition holds the constrained result, and snapping then modifies it in
        // place.
        Vector3 uncosntrainedPosition = ScpConstraintApplier.ApplyPositionConstraints(currentMouseRay, positionConstraints, currentPosition);

        // applying snapping
        ISnappingTarget activeSnappingTarget;
        GetPropsSnappingSettings(_propsPreview).ApplySnapping(null, ref uncosntrainedPosition, out activeSnappingTarget);
        // Non-port snapping targets become null here, so they are never linked.
        _propsAnchorPointSnappingPort = activeSnappingTarget as ScpEntityLinkPort;

        _propsPreview.SetRelativeRotation(new Vector3(0, _previewRotation, 0));
        _propsPreview.GetAnchorPoint().SetWorldPosition(uncosntrainedPosition);
        _propsPreview.UpdatePropsInstance();
        _propsPreview.UpdateNormalFromColliderUnderMouse();
        // The gizmo may be absent, hence the null-conditional call.
        _propsPreview.GetGizmo()?.UpdateGizmos();
    }

    bool OnRotateInput(bool bPositive)
    {
        bool isSmallStepInput = InputManager.GetRef().ReadInputValue(EInputAction.SHIFT);
        float rotationValue = isSmallStepInput ? _rotationSmallStep : _rotationStep;

        // Positive input adds and negative subtracts; at 60 fps one R frame without Shift adds 180
        // × 1/60 = 3.
        _previewRotation += rotationValue * ((bPositive) ? 1 : -1) * Time.deltaTime;
        return true;
    }

    /// <summary>
    /// CompletePropsCreation reads _propsPreview, so the preview is deleted only after the instance
    /// is built and linked. The undo step is recorded after linking, and a new preview is started
    /// at the end.
    /// </summary>
    public override bool EndCreatingEntity()
    {
        base.EndCreatingEntity();

        ScpPropsInstance propsInstance = CompletePropsCreation();

        if (_propsAnchorPointSnappingPort != null)
        {
            // The new instance's anchor port is looked up by name; it exists because
            // CompletePropsCreation calls CreateEntityLinkPorts.
            ScpPortLinkerManager.TryLinkingPorts(_propsAnchorPointSnappingPort, propsInstance.GetEntityLinksPort("props_instance_anchor_point_port"));
        }

        ScpUndoRedoManager.ActionDone(false);

        _propsPreview.Delete();
        _propsPreview = null;
        StartCreatingEntity();

        return true;
    }

    /// <summary>
    /// Copies the preview's anchor position, up and forward directions, size and rotation into
    /// creation params on the current floor. The design item is looked up again from
    /// currentDesignItemID.
    /// </summary>
    ScpPropsInstanceCreationParams GetPropsCreationParams(ScpPropsInstance propsPreview)
    {
        ScpDesignItem designItem = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElementByID(currentDesignItemID) as ScpDesignItem;

        ScpBuildingFloor buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();

        // adjusting final position
        return new ScpPropsInstanceCreationParams(ScpWorldPoint.CreateWorld(propsPreview.GetAnchorPoint().GetWorldPosition(), buildingFloor, null, -1, true), designItem, propsPreview.GetUpLocalDirection(), propsPreview.GetForwardLocalDirection(), propsPreview.GetLocalSize(), propsPreview.GetRelativeRotation());
    }
    #endregion

    #region Creation completion
    /// <summary>
    /// Creates the instance under the current building floor and creates its link ports. It then
    /// registers the instance and selects it.
    /// </summary>
    ScpPropsInstance CompletePropsCreation()
    {
        Vector3 propsPosition = _propsPreview.GetAnchorPoint().GetWorldPosition();

        ScpPropsInstanceCreationParams directionParams = GetPropsCreationParams(_propsPreview);

        ScpBuildingFloor buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();

        // creation
        ScpPropsInstance propsInstance = ScpPropsInstance.Create(null, buildingFloor, directionParams, -1, true, this, "");
        // we need to create entity link ports after setting the parent
        propsInstance.CreateEntityLinkPorts(buildingFloor);

        RegisterEntity(propsInstance);

        SelectEntity(propsInstance, false);

        return propsInstance;
    }
    List<ScpPositionConstraint> GetPropsPositionConstraint()
    {
        // A new list is built on each call, so callers never share constraint objects.
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        constraints.Add(new ScpRayCastingPositionConstraint(LayerMask.GetMask("Default"), new List<ScpPositionConstraint>() { new ScpPlaneConstraint("Global") }));

        return constraints;
    }
    /// <summary>
    /// Each port group uses FIRST priority internally, and the three groups are combined by
    /// CLOSEST. Search radii are 0.5 for column segment points, 0.4 for column segment ports, and
    /// 0.05 for wall and stair surfaces. The floor searched is the instance's parent floor, or the
    /// current floor when it has none.
    /// </summary>
    ScpSnappingSettings GetPropsSnappingSettings(ScpPropsInstance propsInstance)
    {
        // The delegate is evaluated later by the snapping settings and yields an empty list when
        // there is no instance.
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate delegeObject = () => (propsInstance == null) ? new List<ScpEntityLinkPort>() : propsInstance.GetEntityLinksPorts();

        ScpBuildingFloor buildingFloor = propsInstance.GetParentOfType<ScpBuildingFloor>();
        if(buildingFloor == null)
        {
            buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
        }

        // find snapping to column segment points first
        ScpPortSnappingSettings posBASnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.FIRST, buildingFloor, new List<string>() { "simple_column_segment_points_group" }, searchRadius: 0.5f, delegeObject);
        ScpPortSnappingSettings posASnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.FIRST, buildingFloor, new List<string>() { "simple_column_segment_port" }, searchRadius: 0.4f, delegeObject);

        ScpPortSnappingSettings wallMountedSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.FIRST, buildingFloor, new List<string>() { "wall_surface_object_ports_group", "stair_surfaces_group" }, searchRadius: 0.05f, delegeObject);

        // after focus on wall or edge
        return new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>() { posBASnappingSettings, posASnappingSettings, wallMountedSnappingSettings });
    }
    #endregion

    #region Gizmo edition
    /// <summary>
    /// Entities that are not props instances are ignored.
    /// </summary>
    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpPropsInstance propsInstance = entity as ScpPropsInstance;
        if (propsInstance == null)
        {
            return;
        }

        propsInstance.InitializeGizmo(propsToolParams.propsVisualParams, this, gizmoMode, GetPropsPositionConstraint(), GetPropsSnappingSettings(propsInstance));
    }
    #endregion
}
