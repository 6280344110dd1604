/*
 * Creates simple columns with a two-click flow driven by input callbacks and a per-frame preview.
 * StartCreatingEntity spawns a zero-length preview column at the cursor. Every ScpUpdate then
 * projects the mouse ray through the position constraints, snaps it to nearby ports unless CTRL is
 * held, and moves point B, and point A too until the first click. The first creation click freezes
 * point A and remembers its snap port. The second click calls EndCreatingEntity, which builds a
 * real column from the preview segment, links it to the remembered ports, records an undo step and
 * deletes the preview. The preview's snapping settings are built lazily and dropped at each start,
 * end and cancel.
 */
using AggroBird.StraightSkeleton;
using System.Collections.Generic;
using UnityEngine;

public class ScpSimpleColumnTool : ScpTool
{
    protected ScpSimpleColumnInspectorComponentOld inspectorComponentOld;
    protected ScpSimpleColumnToolParams simpleColumnToolParams;

    /// <summary>
    /// Preset ID looked up in the ScpSimpleColumnPresetLib whenever a preview or column is built;
    /// it starts at DEFAULT_COLUMN_PRESET_ID.
    /// </summary>
    private int currentColumnPresetID = DEFAULT_COLUMN_PRESET_ID;
    public const int DEFAULT_COLUMN_PRESET_ID = 3;

    // Creation preview
    protected ScpSimpleColumn simpleColumnPreview;
    /// <summary>
    /// Port snapped to when the first click fixed point A; on completion it is linked to the new
    /// column's point A port.
    /// </summary>
    protected ScpEntityLinkPort simpleColumnPreviewSnappingFirstPort;
    /// <summary>
    /// Port snapped to in the latest preview update. It is copied to the first-port field on the
    /// first click and linked to point B on completion. It is null when CTRL is held or when the
    /// snap target is not a port.
    /// </summary>
    protected ScpEntityLinkPort simpleColumnPreviewSnappingPort;
    /// <summary>
    /// False while point A still follows the cursor; true once the first click has fixed it.
    /// </summary>
    protected bool hasCreatedFirstPoint;

    /// <summary>
    /// Cached snapping settings bound to the current preview; null means they are rebuilt on next
    /// access.
    /// </summary>
    private ScpSnappingSettings simpleColumnPreviewSnappingSettings;

    public override ScpToolParams GetToolParams()
    {
        return simpleColumnToolParams;
    }

    public int GetCurrentColumnPresetID()
    {
        return currentColumnPresetID;
    }

    /// <summary>
    /// The ID is always stored, and a live preview switches preset at once. If the ID does not
    /// resolve to an ScpSimpleColumnPreset, the as-cast hands null to the preview.
    /// </summary>
    public void SetCurrentColumnPresetID(int columnPresetID)
    {
        currentColumnPresetID = columnPresetID;
        // Change preview
        if (simpleColumnPreview != null)
        {
            ScpLibElement libElem = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElementByID(currentColumnPresetID);
            ScpSimpleColumnPreset preset = libElem as ScpSimpleColumnPreset;
            simpleColumnPreview.SetColumnPreset(preset);
        }
    }

    #region Preview and snapping methods

    /// <summary>
    /// Built on first use for the current preview and floor, and OnStartModification is called only
    /// then, once per cache. This is only called from the preview update, which has already checked
    /// that a preview exists.
    /// </summary>
    private ScpSnappingSettings GetSimpleColumnPreviewSnappingSettings()
    {
        if (simpleColumnPreviewSnappingSettings == null)
        {
            simpleColumnPreviewSnappingSettings = GetColumnSnappingSettings(simpleColumnPreview, ScpLevelManager.GetCurrentBuildingFloor());
            simpleColumnPreviewSnappingSettings.OnStartModification(null);
        }
        return simpleColumnPreviewSnappingSettings;
    }

    /// <summary>
    /// Called at start, end and cancel, so the next preview gets settings built for itself rather
    /// than for a deleted preview.
    /// </summary>
    private void ResetSimpleColumnPreviewSnappingSettings()
    {
        simpleColumnPreviewSnappingSettings = null;
    }

    #endregion //

    #region MonoBehaviour callbacks

    /// <summary>
    /// Moves the creation preview every frame; the preview update returns at once outside creation.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();

        UpdateSimpleColumnCreationPreview();
    }

    #endregion //

    #region Tool & Editor callbacks

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);

        // Direct cast: params of another type throw InvalidCastException here.
        simpleColumnToolParams = (ScpSimpleColumnToolParams)toolParams;
    }

    public override void InitializeTool()
    {
        base.InitializeTool();

        // Init gizmos manager
        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void BindInputs()
    {
        base.BindInputs();
        // Left click
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => TrySelectMBEntityUnderMouse<ScpSimpleColumn>(true));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => TrySelectMBEntityUnderMouse<ScpSimpleColumn>(false));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnSimpleColumnCreationActionInput);
        // Cancel
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation, true, true);
        // Escape
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, UnselectAllEntitiesOfType<ScpSimpleColumn>, true, true);

        // Delete
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, TryDeleteSelectedEntities<ScpSimpleColumn>, true, true);

        // Undo
        SubscribeToInput(EInputAction.UNDO, EInputPressStep.PRESS_START, EInputContext.ANY, RevertCreationStep, true, true);
    }

    public override void StopTool()
    {
        base.StopTool();
        // Clear gizmo manager
        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);

        // Leaving the tool drops its gizmo handles and clears the column selection.
        UnselectAllEntitiesOfType<ScpSimpleColumn>();
    }

    #region Register/Unregister callbacks

    public override void RegisterEntity(IScpEntity entity)
    {
        // Anything that is not a ScpSimpleColumn is ignored and never reaches the base
        // registration.
        ScpSimpleColumn simpleColumn = entity as ScpSimpleColumn;

        if (simpleColumn == null)
        {
            return;
        }

        base.RegisterEntity(entity);
    }

    #endregion //

    #endregion //

    #region Constraints and snapping

    /// <summary>
    /// FREE_COMPOSITE_DESIGN takes its constraints from the current composite design's gizmo. The
    /// list stays empty when no instance exists or when its gizmo is not a
    /// ScpCompositeDesignInstanceGizmo. VERTICAL_WALL uses a horizontal plane through the Global
    /// grid origin. Any other mode returns an empty list. simpleColumn may be null, as the preview
    /// update passes.
    /// </summary>
    protected virtual List<ScpPositionConstraint> GetColumnPositionConstraints(ScpSimpleColumn simpleColumn, EColumnPlacementMode placementMode)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        switch (placementMode)
        {
            case EColumnPlacementMode.FREE_COMPOSITE_DESIGN:
                ScpCompositeDesignInstanceGizmo sizeBoxGizmo = ScpCompositeDesignEditor_old.GetRef().GetCompositeDesignInstance()?.GetGizmo() as ScpCompositeDesignInstanceGizmo;
                if (sizeBoxGizmo)
                {
                    constraints.AddRange(sizeBoxGizmo.GetSimpleColumnPositionConstraints(simpleColumn));
                }
                break;
            case EColumnPlacementMode.VERTICAL_WALL:
                Vector3 gridOrigin = ScpGridManager.GetGrid("Global").GetOrigin();
                constraints.Add(new ScpPlaneConstraint(new Plane(Vector3.up, gridOrigin)));
                break;
        }
        return constraints;
    }

    /// <summary>
    /// Seven snap sources are built, each CLOSEST within a 0.5 search radius around the column's
    /// link ports. They are split into a points list (anchor points, composite segment points,
    /// column segment points, surface border points) and a ports list (sizebox segments, composite
    /// segment ports, column segment ports). Each list uses CLOSEST among its members; the top list
    /// uses FIRST, with points placed ahead of ports. A new tree is built per call, so every caller
    /// gets its own.
    /// </summary>
    protected virtual ScpSnappingSettings GetColumnSnappingSettings(ScpSimpleColumn simpleColumn, ScpBuildingFloor buildingFloor)
    {
        ScpPortGroupSnappingSettings anchorPointsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "sizebox_anchor_points_group", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortGroupSnappingSettings segmentPointsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "sizebox_segments_group", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortGroupSnappingSettings compositeSegmentPointsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "composite_segment_point_group", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortSnappingSettings compositeSegmentPortsSnappingSettings = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "composite_segment_port", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortSnappingSettings columnPortsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "simple_column_segment_points_group", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortSnappingSettings columnSegmentPortsSnappingSettings = new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "simple_column_segment_port", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);
        ScpPortGroupSnappingSettings surfaceBorderPointsSnappingSettings = new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "surface_border_points_group", searchRadius: 0.5f, simpleColumn.GetEntityLinksPorts);

        ScpPortListSnappingSettings pointsSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            anchorPointsSnappingSettings,
            compositeSegmentPointsSnappingSettings,
            columnPortsSnappingSettings,
            surfaceBorderPointsSnappingSettings
        });
        ScpPortListSnappingSettings portsSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            segmentPointsSnappingSettings,
            compositeSegmentPortsSnappingSettings,
            columnSegmentPortsSnappingSettings
        });

        ScpPortListSnappingSettings finalSnappingSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST, new List<ScpSnappingSettings>()
        {
            pointsSnappingSettings,
            portsSnappingSettings
        });

        return finalSnappingSettings;
    }

    #endregion //

    #region Entity creation

    /// <summary>
    /// Returns false when nothing is being created. Otherwise it drops the cached snapping and the
    /// preview before the base cancel runs.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!isCreatingEntity)
        {
            return false;
        }
        ResetSimpleColumnPreviewSnappingSettings();
        DeleteColumnPreview();

        base.CancelEntityCreation();

        return true;
    }

    /// <summary>
    /// Undo during creation has two levels. Before the first click, it cancels creation outright.
    /// After it, clearing the flag and the first port puts point A back under the cursor on the
    /// next preview update, and then the base revert runs.
    /// </summary>
    public override bool RevertCreationStep()
    {
        if (!isCreatingEntity)
        {
            return false;
        }
        if (!hasCreatedFirstPoint)
        {
            return CancelEntityCreation();
        }
        else
        {
            hasCreatedFirstPoint = false;
            simpleColumnPreviewSnappingFirstPort = null;
            return base.RevertCreationStep();
        }
    }

    /// <summary>
    /// The first click fixes point A and the second finishes the column; returns false outside
    /// creation.
    /// </summary>
    public virtual bool OnSimpleColumnCreationActionInput()
    {
        if (!isCreatingEntity)
        {
            return false;
        }

        // Select mode
        if (!hasCreatedFirstPoint)
        {
            CreateFirstSimpleColumnPoint();
        }
        else
        {
            EndCreatingEntity();
        }

        return true;
    }

    private void CreateFirstSimpleColumnPoint()
    {
        hasCreatedFirstPoint = true;
        // Takes the port snapped in the last preview update, so point A links to whatever was
        // under the cursor at click time. A stops moving because the preview update only edits it
        // while the flag is false.
        simpleColumnPreviewSnappingFirstPort = simpleColumnPreviewSnappingPort;
    }

    public override bool StartCreatingEntity()
    {
        // End if already creating
        if (isCreatingEntity)
        {
            return false;
        }

        // Resetting here makes the snapping cache rebuild for the preview created below.
        ResetSimpleColumnPreviewSnappingSettings();
        UnselectAllEntitiesOfType<ScpSimpleColumn>();
        base.StartCreatingEntity();

        isCreatingEntity = true;
        hasCreatedFirstPoint = false;

        // Init preview
        Vector3 mousePos = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));
        simpleColumnPreview = CreateEmptySimpleColumnPreview(mousePos);

        return true;
    }

    protected virtual void UpdateSimpleColumnCreationPreview()
    {
        if (!isCreatingEntity || simpleColumnPreview == null)
        {
            return;
        }

        Scp3DSegment mainSegment = simpleColumnPreview.GetMainSegment();

        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        // The preview always uses FREE_COMPOSITE_DESIGN constraints, whatever placementMode the
        // tool params hold.
        List<ScpPositionConstraint> positionConstraints = GetColumnPositionConstraints(null, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);

        // Point B's current position is passed along for constraints that depend on it, such as
        // the adaptive plane.
        Vector3 currentPos = mainSegment.GetPointB().GetWorldPosition();
        Vector3 nextPos = ScpConstraintApplier.ApplyPositionConstraints(mouseRay, positionConstraints, currentPos);

        // Retrieve snapping pos
        ISnappingTarget finalSnappingTarget = null;
        var inputManager = InputManager.GetRef();
        // Holding CTRL skips snapping and clears the snap port, so that end is placed freely and
        // left unlinked.
        if (!inputManager.GetInputActionHoldState(EInputAction.CTRL))
        {
            // ApplySnapping may move nextPos in place; a target that is not an ScpEntityLinkPort
            // leaves the port null.
            GetSimpleColumnPreviewSnappingSettings().ApplySnapping(null, ref nextPos, out finalSnappingTarget);
            simpleColumnPreviewSnappingPort = finalSnappingTarget as ScpEntityLinkPort;
        }
        else
        {
            simpleColumnPreviewSnappingPort = null;
        }

        // Update segment
        if (!hasCreatedFirstPoint)
        {
            // Set both points to the same position
            mainSegment.EditPointA(nextPos, true);
        }
        mainSegment.EditPointB(nextPos, true);
        mainSegment.GetGizmo()?.UpdateGizmos();
    }

    public override bool EndCreatingEntity()
    {
        // Creation state is cleared first, so even the early returns below leave the tool out of
        // creation mode.
        isCreatingEntity = false;

        if (simpleColumnPreview == null)
        {
            return false;
        }

        ResetSimpleColumnPreviewSnappingSettings();
        base.EndCreatingEntity();

        // Unity's Vector3 equality tolerates tiny differences, so a column of near-zero length,
        // such as two clicks on the same spot, is discarded.
        if (simpleColumnPreview.GetMainSegment().GetPointAWorldPosition() == simpleColumnPreview.GetMainSegment().GetPointBWorldPosition())
        {
            // Same position, cancel creation
            DeleteColumnPreview();
            return false;
        }

        // The real column is built from the preview's segment before the preview is deleted at the
        // end.
        ScpSimpleColumn createdColumn = CompleteSimpleColumnCreation(simpleColumnPreview.GetMainSegment());

        // Each end links to the port it snapped to: the first click's port to point A, the final
        // one to point B.
        if (simpleColumnPreviewSnappingFirstPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(simpleColumnPreviewSnappingFirstPort, createdColumn.GetEntityLinksPort("simple_column_point_a_port"));
        }
        if (simpleColumnPreviewSnappingPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(simpleColumnPreviewSnappingPort, createdColumn.GetEntityLinksPort("simple_column_point_b_port"));
        }
        // The undo step is recorded once the column and its links exist.
        ScpUndoRedoManager.ActionDone(false);

        DeleteColumnPreview();

        return true;
    }

    /// <summary>
    /// Creates a preview of a simple column.
    /// It doesn't take into account alignement and length mode and is applied when creating the final column.
    /// </summary>
    private ScpSimpleColumn CreateEmptySimpleColumnPreview(Vector3 pos)
    {
        Scp3DSegment mainSegment = CreateEmptySimpleColumnSegmentPreview(pos);

        ScpLibElement libElem = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElementByID(currentColumnPresetID);
        ScpSimpleColumnPreset preset = libElem as ScpSimpleColumnPreset;

        ScpSimpleColumn column = CreateSimpleColumnFromParams(null, null, preset, mainSegment, -1, false, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f);
        column.SetIsPreview(true);
        column.SetIsCreationPreview(true);

        return column;
    }

    public virtual Scp3DSegment CreateEmptySimpleColumnSegmentPreview(Vector3 pos)
    {
        // Both points start at pos and are parented to the tool params' parent entity.
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(pos, simpleColumnToolParams.GetParentMbEntity(), simpleColumnToolParams.GetParentMbEntity(), -1, true);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(pos, simpleColumnToolParams.GetParentMbEntity(), simpleColumnToolParams.GetParentMbEntity(), -1, true);

        Scp3DSegment simpleColumnSegment = Scp3DSegment.Create(null, pointA, pointB, null, true);
        simpleColumnSegment.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false, simpleColumnToolParams.simpleColumnVisualParams.mainSegmentVisualParams);

        return simpleColumnSegment;
    }

    /// <summary>
    /// Creates a column from a preview segment.
    /// Preview segment can be null in the case of one-click columns placement (wall or outer borders object columns).
    /// </summary>
    protected virtual ScpSimpleColumn CompleteSimpleColumnCreation(Scp3DSegment simpleColumnSegmentPreview, IScpEntity parentEntity = null)
    {
        // A null parent falls back to the tool params' parent entity.
        if (parentEntity == null)
        {
            parentEntity = simpleColumnToolParams.GetParentMbEntity();
        }

        ScpLibElement libElem = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElementByID(currentColumnPresetID);
        ScpSimpleColumnPreset preset = libElem as ScpSimpleColumnPreset;

        // The column gets a clone of the preview segment. The preset is looked up again, so a
        // preset changed during creation is the one used. Seed -1, CENTER, FULL_LENGTH and
        // rotation 0 are fixed here.
        Scp3DSegment mainSegment = simpleColumnSegmentPreview.Clone();
        int currentGenerationSeed = -1;
        EColumnAlignementMode alignementMode = EColumnAlignementMode.CENTER;
        EColumnLengthMode lengthMode = EColumnLengthMode.FULL_LENGTH;
        float currentRotation = 0f;
        ScpSimpleColumn column = CreateSimpleColumnFromParams(null, parentEntity, preset, mainSegment, currentGenerationSeed, true, alignementMode, lengthMode, currentRotation);

        // Ports are created before onEntityCreated fires and before registration and selection, so
        // listeners and the linking in EndCreatingEntity can find them.
        column.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        onEntityCreated?.Invoke(column.GetEntityID());

        RegisterEntity(column);

        SelectEntity(column);

        return column;
    }

    protected virtual ScpSimpleColumn CreateSimpleColumnFromParams(ScpSimpleColumn simpleColumnPreview, IScpEntity parentEntity, ScpSimpleColumnPreset simpleColumnPreset, Scp3DSegment mainSegment,
        int generationSeed, bool shouldRegisterColumn, EColumnAlignementMode alignementMode, EColumnLengthMode lengthMode, float currentRotation)
    {
        // A column is registered only when the tool params allow it and the caller asks for it;
        // previews pass false and are never registered.
        return ScpSimpleColumn.Create(simpleColumnPreview, parentEntity, simpleColumnPreset, mainSegment, generationSeed, alignementMode, lengthMode, currentRotation,
            simpleColumnToolParams.placementMode, shouldRegisterEntity: simpleColumnToolParams.shouldRegisterSimpleColumns && shouldRegisterColumn);
    }

    /// <summary>
    /// Null-safe. Clearing the field also stops the per-frame preview update.
    /// </summary>
    private void DeleteColumnPreview()
    {
        if (simpleColumnPreview == null)
        {
            return;
        }

        simpleColumnPreview.Delete();
        simpleColumnPreview = null;
    }

    #endregion //

    #region Gizmos

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpSimpleColumn column = entity as ScpSimpleColumn;

        if (column == null)
        {
            return;
        }

        // Each gizmo gets FREE_COMPOSITE_DESIGN constraints and a fresh snapping tree for its own
        // ports.
        column.InitializeGizmo(this, simpleColumnToolParams.simpleColumnVisualParams, gizmoMode, GetColumnPositionConstraints(column, EColumnPlacementMode.FREE_COMPOSITE_DESIGN),
            GetColumnSnappingSettings(column, ScpLevelManager.GetCurrentBuildingFloor()));
    }

    #endregion //
}
