/*
 * Lets the user create and edit design spawners by wiring input actions to selection, creation,
 * cancel and delete handlers. StartCreatingEntity builds a preview through the overridable
 * CreateEmptySpawnerPreview, which returns null here. While creation is active, each ScpUpdate
 * tick moves the preview's point or points to the constrained and snapped mouse position, and
 * records the port it snapped to. Clicks then either fix the first segment point or finish the
 * spawner. EndCreatingEntity turns the preview into a real spawner via CompleteSpawnerCreation,
 * links its ports to the recorded ports, raises onEntityCreated, records an undo step and deletes
 * the preview. RegisterEntity and UnregisterEntity attach and detach a per-spawner handler that
 * re-registers gizmo handles when the spawner's type changes.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ScpDesignSpawnerTool : ScpTool
{
    protected ScpDesignSpawnerInspectorComponentOld inspectorComponentOld;
    /// <summary>
    /// Read through the GetCompositeDesignInstance method group passed into the position
    /// constraint, so the constraint sees whatever instance is set when it runs, not the one set
    /// when it was built.
    /// </summary>
    private ScpCompositeDesignInstance _compositeDesignInstance;

    private ScpDesignSpawner spawnerPreview; // Just a preview until the user sets the considered position
    private ScpEntityLinkPort spawnerPreviewFirstSnappingPort; // From which port the user began to create the design spawner
    private ScpEntityLinkPort spawnerPreviewCurrentSnappingPort; // From which port the design spawner preview is currently snapped on
    /// <summary>
    /// Becomes true after the first click on a MAIN_SEGMENT preview. While it is false, the preview
    /// update moves both segment ends together. StartCreatingEntity and CancelEntityCreation reset
    /// it.
    /// </summary>
    private bool hasCreatedFirstPoint;

    protected ScpDesignSpawnerToolParams spawnerToolParams;

    /// <summary>
    /// Keeps the exact delegate subscribed to each spawner. A freshly written lambda would be a
    /// different delegate instance, so `-=` in UnregisterEntity could not remove it without this
    /// stored reference.
    /// </summary>
    private readonly Dictionary<ScpDesignSpawner, System.Action> spawnerTypeChangedHandlers = new Dictionary<ScpDesignSpawner, System.Action>();

    public ScpCompositeDesignInstance GetCompositeDesignInstance()
    {
        return _compositeDesignInstance;
    }

    public void SetCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        _compositeDesignInstance = compositeDesignInstance;
    }

    public override ScpToolParams GetToolParams()
    {
        return spawnerToolParams;
    }

    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateSpawnerCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        // This cast throws InvalidCastException if the params are not ScpDesignSpawnerToolParams.
        // The visual params used by every gizmo setup here come from this field.
        this.spawnerToolParams = (ScpDesignSpawnerToolParams)toolParams;
    }

    public override void InitializeTool()
    {
        base.InitializeTool();

        // Left-click selects a spawner under the mouse in the two tool contexts, which differ only
        // in the boolean passed, and drives point placement in the creation context.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => TrySelectMBEntityUnderMouse<ScpDesignSpawner>(true));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => TrySelectMBEntityUnderMouse<ScpDesignSpawner>(false));
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnSpawnerCreationActionInput, true);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation, true);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, UnselectAllEntitiesOfType<ScpDesignSpawner>, true);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, TryDeleteSelectedEntities<ScpDesignSpawner>, true);
        
        // The null-conditional calls skip gizmo work when no gizmos manager reference is
        // available.
        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void StopTool()
    {
        base.StopTool();
        // Drops the selectable handles this tool registered, for example through
        // UpdateSelectableHandlesOf, before clearing the selection.
        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);
        UnselectAllEntitiesOfType<ScpDesignSpawner>();
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        if (!(entity is ScpDesignSpawner spawner)) {
            return;
        }

        // Passive gizmo setup uses constraints and snapping built for this particular spawner on
        // the floor that is current at registration time.
        spawner.InitializeGizmo(this, EGizmoMode.PASSIVE, spawnerToolParams.designSpawnerVisualParams, GetSpawnerPositionConstraints(spawner), GetDesignSpawnerSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), spawner));
        System.Action onSpawnerTypeChanged = () =>
        { UpdateSelectableHandlesOf(spawner); };
        // The handler is stored before subscribing so that UnregisterEntity can always find and
        // detach the same instance.
        spawnerTypeChangedHandlers[spawner] = onSpawnerTypeChanged;
        spawner.onSpawnerTypeChanged += onSpawnerTypeChanged;
        
        base.RegisterEntity(entity);
    }

    public override void UnregisterEntity(IScpEntity entity)
    {
        if (!(entity is ScpDesignSpawner spawner)) {
            return;
        }
        
        // TryGetValue makes unregistering a spawner that has no stored handler a no-op after the
        // base call.
        base.UnregisterEntity(entity);
        if (spawnerTypeChangedHandlers.TryGetValue(spawner, out System.Action onSpawnerTypeChanged)) {
            spawner.onSpawnerTypeChanged -= onSpawnerTypeChanged;
            spawnerTypeChangedHandlers.Remove(spawner);
        }
    }

    /// <summary>
    /// Returns a single composite-design constraint. Its entity-list callback builds a new list
    /// holding only the given spawner each time it is invoked. The preview path passes null here.
    /// </summary>
    public List<ScpPositionConstraint> GetSpawnerPositionConstraints(ScpDesignSpawner designSpawner)
    {
        List<ScpPositionConstraint> constraints = new();
        constraints.Add(new ScpCompositeDesignPositionConstraint(GetCompositeDesignInstance, () =>
        {
            List<IScpEntity> g = new List<IScpEntity>();
            g.Add(designSpawner);
            return g;
        }));

        return constraints;
    }
    /// <summary>
    /// Builds a two-level snapping tree that shares one port-gathering delegate. Both inner lists
    /// use FIRST mode, so their listed order matters. The first list holds point groups: size box
    /// anchors, composite segment points, simple column segment points and surface border points.
    /// The second holds segment ports: size box segments, composite segment port and simple column
    /// segment port. The outer list uses CLOSEST mode to choose between the two inner lists. Every
    /// leaf setting passes the same 0.5f value and the same floor.
    /// </summary>
    public ScpSnappingSettings GetDesignSpawnerSnappingSettings(ScpBuildingFloor buildingFloor, ScpDesignSpawner designSpawner)
    {
        // Ports come from a delegate rather than a fixed list, so each call reads the spawner's
        // ports as they are then. A null spawner yields an empty list. A composite spawner with an
        // instance also contributes its size box ports.
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate getPortsDelegate = () =>
        {
            List<ScpEntityLinkPort> s = new List<ScpEntityLinkPort>();

            if (designSpawner == null)
            {
                return s;
            }

            s.AddRange(designSpawner.GetEntityLinksPorts());
            if (designSpawner is ScpCompositeDesignSpawner compositeDesignSpawner)
            {
                ScpCompositeDesignInstance compositeDesignInstance = compositeDesignSpawner.GetCompositeDesignInstance();
                if (compositeDesignInstance != null)
                {
                    s.AddRange(compositeDesignInstance.GetSizeBox().GetEntityLinksPorts());
                }
            }
            return s;
        };

        ScpPortGroupSnappingSettings sizeBoxAnchorPointsSnappingSettings =
            new ScpPortGroupSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "sizebox_anchor_points_group",
                0.5f,
                getPortsDelegate);
        ScpPortSnappingSettings sizeBoxSegmentsSnappingSettings =
            new ScpPortGroupSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "sizebox_segments_group",
                0.5f,
                getPortsDelegate);

        ScpPortGroupSnappingSettings compositeSegmentPointsSnappingSettings =
            new ScpPortGroupSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "composite_segment_point_group",
                0.5f,
                getPortsDelegate);
        ScpPortSnappingSettings compositeSegmentPortSnappingSettings =
            new ScpPortSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "composite_segment_port",
                0.5f,
                getPortsDelegate);

        ScpPortGroupSnappingSettings simpleColumnSegmentPointsSnappingSettings =
            new ScpPortGroupSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "simple_column_segment_points_group",
                0.5f,
                getPortsDelegate);
        ScpPortSnappingSettings simpleColumnSegmentPortSnappingSettings =
            new ScpPortSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "simple_column_segment_port",
                0.5f,
                getPortsDelegate);

        ScpPortGroupSnappingSettings surfaceBorderPointsSnappingSettings =
            new ScpPortGroupSnappingSettings(
                ESnappingPriorityMode.CLOSEST, buildingFloor,
                "surface_border_points_group",
                0.5f,
                getPortsDelegate);

        ScpPortListSnappingSettings entitySnappingSettings =
            new ScpPortListSnappingSettings(
                ESnappingPriorityMode.FIRST,
                new List<ScpSnappingSettings>
                {
                    sizeBoxAnchorPointsSnappingSettings,
                    compositeSegmentPointsSnappingSettings,
                    simpleColumnSegmentPointsSnappingSettings,
                    surfaceBorderPointsSnappingSettings
                });

        ScpPortListSnappingSettings entitySnappingSettingsSegment =
            new ScpPortListSnappingSettings(
                ESnappingPriorityMode.FIRST,
                new List<ScpSnappingSettings>
                {
                    sizeBoxSegmentsSnappingSettings,
                    compositeSegmentPortSnappingSettings,
                    simpleColumnSegmentPortSnappingSettings
                });

        return new ScpPortListSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            new List<ScpSnappingSettings>
            {
                entitySnappingSettings,
                entitySnappingSettingsSegment
            });
    }

    public override bool CancelEntityCreation()
    {
        // Returns false without touching state when no creation is in progress, so extra cancel
        // presses do nothing.
        if (!IsCreatingEntity())
        {
            return false;
        }

        base.CancelEntityCreation();

        hasCreatedFirstPoint = false;
        spawnerPreview.Delete();
        spawnerPreview = null;

        return true;
    }

    /// <summary>
    /// Example: for a MAIN_SEGMENT preview, the first click calls CreateFirstSpawnerPoint and the
    /// second calls EndCreatingEntity. Any other spawner type finishes on its first click.
    /// </summary>
    public bool OnSpawnerCreationActionInput()
    {
        if (!IsCreatingEntity()) {
            return false;
        }

        if (!hasCreatedFirstPoint && spawnerPreview.GetSpawnerType() == EDesignSpawnerType.MAIN_SEGMENT) {
            CreateFirstSpawnerPoint();
        } else {
            EndCreatingEntity();
        }

        return true;
    }

    private void CreateFirstSpawnerPoint()
    {
        hasCreatedFirstPoint = true;
        // The port under the cursor at the first click becomes the start port. EndCreatingEntity
        // later links it to the new spawner's point A port.
        spawnerPreviewFirstSnappingPort = spawnerPreviewCurrentSnappingPort;
    }

    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity()) {
            return false;
        }

        base.StartCreatingEntity();
        
        // Existing selection is cleared before the preview appears, so creation and selection do
        // not overlap.
        UnselectAllEntitiesOfType<ScpDesignSpawner>();
        hasCreatedFirstPoint = false;

        // The preview starts where the mouse ray meets the horizontal plane through the world
        // origin (y = 0).
        Vector3 mouseWorldPosOnSpawnerPlane = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));
        spawnerPreview = CreateEmptySpawnerPreview(mouseWorldPosOnSpawnerPlane);

        return true;
    }

    /// <summary>
    /// Overridable factory for the preview. It returns null here, and UpdateSpawnerCreationPreview
    /// skips its work while the preview is null.
    /// </summary>
    public virtual ScpDesignSpawner CreateEmptySpawnerPreview(Vector3 pos)
    {
        return null;
    }

    /// <summary>
    /// Overridable hook that builds the real spawner from the preview. It returns null here.
    /// </summary>
    public virtual ScpDesignSpawner CompleteSpawnerCreation(ScpDesignSpawner spawnerPreview)
    {
        return null;
    }

    private List<ScpPositionConstraint> GetSpawnerPreviewPositionConstraints()
    {
        return GetSpawnerPositionConstraints(null);
    }

    private void UpdateSpawnerCreationPreview()
    {
        if (!IsCreatingEntity() || spawnerPreview == null) {
            return;
        }
        
        // The mouse ray is resolved through the preview's constraints, with the spawn point's
        // world center passed as the reference point.
        Vector3 currentPoint = Camera.main.ScreenPointToRay(Input.mousePosition).ApplyPositionConstraints(GetSpawnerPreviewPositionConstraints(), spawnerPreview.GetSpawnPointWorldCenter());

        // Don't update the first point if we're dragging the second point.
        // Therefore, getting the segment, its second point and the anchor point are needed
        ScpWorldPoint anchorPoint = spawnerPreview.GetOriginAnchor();
        ScpWorldPoint firstModifiedPoint = null;
        ScpWorldPoint pointToModify = anchorPoint;

        // A spawner without an origin anchor is treated as a segment. Point B always follows the
        // cursor, and point A follows too until the first point is fixed. Example: before the
        // first click both ends sit on the cursor, giving a zero-length segment. After the click,
        // A stays put and B tracks the mouse.
        if (anchorPoint == null)
        {
            Scp3DSegment designSpawnerSegment = spawnerPreview.GetMainSegment();
            firstModifiedPoint = designSpawnerSegment.GetPointA();

            pointToModify = designSpawnerSegment.GetPointB();
        }
        
        // Snapping may shift currentPoint through `ref`. The target is kept only if it is an
        // ScpEntityLinkPort; otherwise the recorded port becomes null.
        GetDesignSpawnerSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), spawnerPreview).ApplySnapping(null, ref currentPoint, out ISnappingTarget target);
        spawnerPreviewCurrentSnappingPort = target as ScpEntityLinkPort;

        if (!hasCreatedFirstPoint && firstModifiedPoint != null)
        {
            firstModifiedPoint.SetWorldPositionWithMoveEvent(currentPoint);
        }

        pointToModify.SetWorldPositionWithMoveEvent(currentPoint);
    }

    public override bool EndCreatingEntity()
    {
        // The base end step runs before any validity check, so it has already run even when this
        // method discards the preview and returns false.
        base.EndCreatingEntity();

        if (spawnerPreview == null) {
            return false;
        }

        // If we haven't moved the design spawner anchor, the spawner isn't valid so don't create anything
        ScpWorldPoint anchorPoint = spawnerPreview.GetOriginAnchor();
        ScpWorldPoint point1 = null;
        if (anchorPoint == null) {
            Scp3DSegment designSpawnerSegment = spawnerPreview.GetMainSegment();
            point1 = designSpawnerSegment.GetPointA();
            anchorPoint = designSpawnerSegment.GetPointB();
        }
        
        // A segment whose two ends share a position, as after two clicks on the same spot, is
        // deleted instead of created. Unity's Vector3 equality treats nearly equal positions as
        // equal. Anchor spawners skip this check because point1 stays null.
        if (point1 != null && point1.GetWorldPosition() == anchorPoint.GetWorldPosition()) {
            spawnerPreview.Delete();
            spawnerPreview = null;
            return false;
        }

        // Add all entity links ports
        ScpDesignSpawner designSpawner = CompleteSpawnerCreation(spawnerPreview);
        // Ports must exist before linking, because the linking below looks them up by name.
        designSpawner.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        //Link ports
        if (designSpawner.GetMainSegment() != null) {
            if (spawnerPreviewFirstSnappingPort != null) {
                ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { spawnerPreviewFirstSnappingPort, designSpawner.GetEntityLinksPort("design_spawner_main_segment_point_a_port") });
            }
            if (spawnerPreviewCurrentSnappingPort != null) {
                ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { spawnerPreviewCurrentSnappingPort, designSpawner.GetEntityLinksPort("design_spawner_main_segment_point_b_port") });
            }
        } else if (designSpawner.GetOriginAnchor() != null) {
            if (spawnerPreviewCurrentSnappingPort != null)
            {
                ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { spawnerPreviewCurrentSnappingPort, designSpawner.GetEntityLinksPort("design_spawner_origin_anchor_port") });
            }
        }

        // Creation is announced and the undo step is recorded only after the port links have been
        // attempted.
        onEntityCreated?.Invoke(designSpawner.GetEntityID());
        ScpUndoRedoManager.ActionDone(false);

        //reinitializing the spawner
        spawnerPreview.Delete();
        spawnerPreview = null;

        return true;
    }

    /// <summary>
    /// Called from the type-changed handler hooked in RegisterEntity. It registers every gizmo
    /// handle as selectable for this tool and returns early when there is no spawner or no gizmo.
    /// </summary>
    public void UpdateSelectableHandlesOf(ScpDesignSpawner spawner)
    {
        if (spawner == null || spawner.GetGizmo() == null) {
            return;
        }
        foreach (ScpGizmoHandle handle in spawner.GetGizmo().GetAllGizmosHandles()) {
            ScpGizmosManager.GetRef()?.RegisterSelectableHandle(handle, this);
        }
    }

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        if (!(entity is ScpDesignSpawner designSpawner)) {
            return;
        }

        // Same setup as RegisterEntity, but uses the caller's gizmo mode instead of PASSIVE and
        // hooks no handler. Non-spawner entities are ignored.
        designSpawner.InitializeGizmo(this, gizmoMode, spawnerToolParams.designSpawnerVisualParams, GetSpawnerPositionConstraints(designSpawner), GetDesignSpawnerSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), designSpawner));
    }
}
