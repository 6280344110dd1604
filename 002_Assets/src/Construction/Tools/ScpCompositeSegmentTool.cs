/*
 * Lets the user draw a composite segment with two clicks, then turns it into a registered, linked
 * entity. StartCreatingEntity spawns a preview whose two points both sit at the mouse hit on the
 * ground plane. Each ScpUpdate, UpdateSegmentCreationPreview moves the preview through position
 * constraints and snapping and remembers any link port it snapped to. The first left click in the
 * CREATION context fixes point A and keeps that port. The second click calls EndCreatingEntity,
 * which drops zero-length previews or builds the final segment, links both ends to their snapped
 * ports and records an undo step.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Mathf;

/// <summary>
/// Settings handed to ScpCompositeSegmentTool through SetProperties; the tool reads parentEntity as
/// both the parent of new points and the spawn root for gizmos, so it must be set before creation
/// starts.
/// </summary>
[System.Serializable]
public class ScpCompositeSegmentToolParams : ScpToolParams
{
    public ScpSegmentVisualParams segmentVisualParams;
    public ScpMBEntity parentEntity;
    /// <summary>
    /// Forwarded as the last argument of ScpCompositeSegment.Create in CompleteSegmentCreation; the
    /// parameterless constructor leaves it true.
    /// </summary>
    public bool shouldRegisterSegments = true;

    public ScpCompositeSegmentToolParams(
        bool shouldDisableGizmosWhenDisabled,
        ScpSegmentVisualParams segmentVisualParams,
        ScpMBEntity parentEntity,
        bool shouldRegisterSegments
    ) : base(shouldDisableGizmosWhenDisabled)
    {
        this.segmentVisualParams = segmentVisualParams;
        this.parentEntity = parentEntity;
        this.shouldRegisterSegments = shouldRegisterSegments;
    }

    public ScpCompositeSegmentToolParams()
    {
    }

    /// <summary>
    /// ScpToolManager.RegisterToolParams keys default params by this value, which is what ties
    /// these params to ScpCompositeSegmentTool through ScpToolDescription.
    /// </summary>
    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_SEGMENT;
    }
}

public class ScpCompositeSegmentTool : ScpTool
{
    /// <summary>
    /// Assigned in SetProperties; ScpToolManager.CreateTool calls SetProperties before
    /// InitializeTool, and preview creation dereferences its parentEntity.
    /// </summary>
    private ScpCompositeSegmentToolParams _compositeSegmentToolParams;

    private ScpCompositeSegment segmentPreview;
    /// <summary>
    /// Port that point A snapped to, copied from segmentPreviewSnappingPort on the first click.
    /// </summary>
    ScpEntityLinkPort segmentPreviewFirstSnappingPort;
    /// <summary>
    /// Rewritten every preview frame from the snapping result; on the second click it holds the
    /// port for point B, or null if the last snap target was not a link port.
    /// </summary>
    ScpEntityLinkPort segmentPreviewSnappingPort;
    private bool hasCreatedFirstPoint = false;

    /// <summary>
    /// Read through the GetCurrentCompositeDesignInstance delegate each time the position
    /// constraint runs, so setting a new instance affects gizmos already built.
    /// </summary>
    private ScpCompositeDesignInstance _currentCompositeDesignInstance;

    public override ScpToolParams GetToolParams()
    {
        return _compositeSegmentToolParams;
    }

    public ScpCompositeDesignInstance GetCurrentCompositeDesignInstance()
    {
        return _currentCompositeDesignInstance;
    }

    public void SetCurrentCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        _currentCompositeDesignInstance = compositeDesignInstance;
    }

    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateSegmentCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        _compositeSegmentToolParams = (ScpCompositeSegmentToolParams)toolParams;
    }

    public override void InitializeTool()
    {
        base.InitializeTool();

        // Left click does one of two jobs: in the TOOL context it selects a segment gizmo under
        // the mouse, and in the CREATION context it advances the two-click creation.
        SubscribeToInput(
            EInputAction.LEFT_CLICK,
            EInputPressStep.PRESS_START,
            EInputContext.TOOL,
            this.TrySelectEntityFromGizmoUnderMouse<Scp3DSegmentGizmo, Scp3DSegment>
        );
        SubscribeToInput(
            EInputAction.LEFT_CLICK,
            EInputPressStep.PRESS_START,
            EInputContext.CREATION,
            OnSegmentCreationActionInput
        );
        SubscribeToInput(
            EInputAction.CANCEL,
            EInputPressStep.PRESS_START,
            EInputContext.CREATION,
            CancelEntityCreation,
            receiveInputOverButton: true
        );
        SubscribeToInput(
            EInputAction.ESCAPE,
            EInputPressStep.PRESS_START,
            EInputContext.TOOL,
            this.UnselectAllEntitiesOfType<Scp3DSegment>,
            receiveInputOverButton: true
        );
        SubscribeToInput(
            EInputAction.DELETE,
            EInputPressStep.PRESS_START,
            EInputContext.CREATION,
            this.TryDeleteSelectedEntities<Scp3DSegment>,
            receiveInputOverButton: true
        );

        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void CleanTool()
    {
        CancelEntityCreation();
    }

    public override void StopTool()
    {
        base.StopTool();

        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);

        this.UnselectAllEntitiesOfType<Scp3DSegment>();
    }

    /// <summary>
    /// The constraint gets the design instance getter as a delegate and a lambda that builds a
    /// fresh one-item list with the captured segment on each call, so both are evaluated when the
    /// constraint is applied, not now.
    /// </summary>
    private List<ScpPositionConstraint> GetSegmentPositionConstraints(Scp3DSegment segment)
    {
        var positionConstraints = new List<ScpPositionConstraint>();

        positionConstraints.Add(new ScpCompositeDesignPositionConstraint(
            GetCurrentCompositeDesignInstance,
            () =>
            {
                var entities = new List<IScpEntity>();
                entities.Add(segment);
                return entities;
            }
        ));

        return positionConstraints;
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        base.RegisterEntity(entity);
    }

    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        // The preview is deleted before the base cancel runs, so the half-drawn segment does not
        // stay in the scene.
        segmentPreview.Delete();
        segmentPreview = null;

        base.CancelEntityCreation();

        return true;
    }

    public bool OnSegmentCreationActionInput()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        // First click fixes point A; any later click finishes the segment.
        if (!hasCreatedFirstPoint)
        {
            CreateFirstSegmentPoint();
        }
        else
        {
            EndCreatingEntity();
        }

        return true;
    }

    void CreateFirstSegmentPoint()
    {
        hasCreatedFirstPoint = true;
        // Snapshot taken because segmentPreviewSnappingPort keeps changing while point B follows
        // the mouse.
        segmentPreviewFirstSnappingPort = segmentPreviewSnappingPort;
    }

    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity())
        {
            return false;
        }

        // Clears any existing segment selection so the new segment can be selected alone when it
        // is completed.
        this.UnselectAllEntitiesOfType<Scp3DSegment>();

        base.StartCreatingEntity();

        // Reset so a fresh creation starts by placing point A again.
        hasCreatedFirstPoint = false;

        // Horizontal plane through the world origin, so the preview starts at height 0 under the
        // cursor.
        var origin = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));
        segmentPreview = CreateEmptySegmentPreview(origin);

        return true;
    }

    List<ScpPositionConstraint> GetSegmentPreviewPositionConstraints(Scp3DSegment segment)
    {
        return GetSegmentPositionConstraints(segment);
    }

    void UpdateSegmentCreationPreview()
    {
        if (!IsCreatingEntity())
        {
            return;
        }

        if (segmentPreview == null)
        {
            return;
        }

        // Mouse ray is resolved through the segment's position constraints, with point B's current
        // position also passed in, then snapped.
        var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        var origin = ScpConstraintApplier.ApplyPositionConstraints(
            mouseRay,
            GetSegmentPreviewPositionConstraints(segmentPreview),
            segmentPreview.GetPointB().GetWorldPosition()
        );
        // Snapping may move origin in place and reports what it snapped to; the cast keeps only
        // ScpEntityLinkPort targets and stores null for any other kind.
        ScpCompositeSegmentGizmo.GetSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), segmentPreview).ApplySnapping(
            null,
            ref origin,
            out ISnappingTarget snappingTarget
        );
        segmentPreviewSnappingPort = snappingTarget as ScpEntityLinkPort;

        // Before the first click both points track the cursor, so the preview has zero length;
        // afterwards only point B moves.
        if (!hasCreatedFirstPoint)
        {
            segmentPreview.EditPointA(origin, true);
        }

        segmentPreview.EditPointB(origin, true);
        segmentPreview.GetGizmo()?.UpdateGizmos();
    }

    public override bool EndCreatingEntity()
    {
        base.EndCreatingEntity();

        if (segmentPreview == null)
        {
            return false;
        }

        // Unity's Vector3 == treats near-identical points as equal, so two clicks without moving
        // the mouse end here: the preview is deleted and no entity or undo step is made.
        if (segmentPreview.GetPointAWorldPosition() == segmentPreview.GetPointBWorldPosition())
        {
            segmentPreview.Delete();
            segmentPreview = null;
            return false; // we can't create a segment of length 0
        }

        // The preview is passed as the first argument of Create together with its own points, then
        // the two ends are linked by port name.
        var completedSegment = CompleteSegmentCreation(segmentPreview);

        // Point A links to the port captured on the first click, point B to the port found in the
        // last preview update.
        if (segmentPreviewFirstSnappingPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(
                segmentPreviewFirstSnappingPort,
                completedSegment.GetEntityLinksPort("composite_point_a_port")
            );
        }

        if (segmentPreviewSnappingPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(
                segmentPreviewSnappingPort,
                completedSegment.GetEntityLinksPort("composite_point_b_port")
            );
        }

        // The undo step is recorded after the port links are attempted.
        ScpUndoRedoManager.ActionDone();

        // Only the reference is cleared here; unlike the zero-length path, the preview is not
        // deleted, since it was handed to CompleteSegmentCreation.
        segmentPreview = null;
        return true;
    }

    /// <summary>
    /// Both world points start at the same position and hang under parentEntity, while the segment
    /// itself gets no parent entity; its gizmo is passive and uses the same constraints and floor
    /// snapping as the live preview.
    /// </summary>
    public ScpCompositeSegment CreateEmptySegmentPreview(Vector3 pos)
    {
        var segmentPointA = ScpWorldPoint.CreateWorld(
            pos,
            _compositeSegmentToolParams.parentEntity,
            _compositeSegmentToolParams.parentEntity
        );
        var segmentPointB = ScpWorldPoint.CreateWorld(
            pos,
            _compositeSegmentToolParams.parentEntity,
            _compositeSegmentToolParams.parentEntity
        );
        var segment = ScpCompositeSegment.Create(
            null,
            segmentPointA,
            segmentPointB,
            parentEntity: null
        );

        var spawnRoot = _compositeSegmentToolParams.parentEntity.transform;

        segment.InitializeGizmo(
            spawnRoot,
            this,
            EGizmoMode.PASSIVE,
            true,
            _compositeSegmentToolParams.segmentVisualParams,
            GetSegmentPositionConstraints(segment),
            ScpCompositeSegmentGizmo.GetSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), segment),
            string.Empty
        );

        return segment;
    }

    /// <summary>
    /// Order: create the parented segment with the register flag, build its link ports for the
    /// current floor, raise onEntityCreated with its ID, register it with the tool, then select it.
    /// EndCreatingEntity needs the ports to exist before linking.
    /// </summary>
    public ScpCompositeSegment CompleteSegmentCreation(ScpCompositeSegment segmentPreview)
    {
        var segment = ScpCompositeSegment.Create(
            segmentPreview,
            segmentPreview.GetPointA(),
            segmentPreview.GetPointB(),
            _compositeSegmentToolParams.parentEntity,
            true,
            -1,
            _compositeSegmentToolParams.shouldRegisterSegments
        );

        segment.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        onEntityCreated?.Invoke(segment.GetEntityID());
        RegisterEntity(segment);

        SelectEntity(segment, false);

        return segment;
    }

    /// <summary>
    /// Entities that are not composite segments are ignored; others get the same gizmo setup as the
    /// preview but in the requested mode.
    /// </summary>
    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        if (entity is not ScpCompositeSegment compositeSegment)
        {
            return;
        }

        compositeSegment.InitializeGizmo(
            _compositeSegmentToolParams.parentEntity.transform,
            this,
            gizmoMode,
            true,
            _compositeSegmentToolParams.segmentVisualParams,
            GetSegmentPositionConstraints(compositeSegment),
            ScpCompositeSegmentGizmo.GetSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), compositeSegment),
            string.Empty
        );
    }
}
