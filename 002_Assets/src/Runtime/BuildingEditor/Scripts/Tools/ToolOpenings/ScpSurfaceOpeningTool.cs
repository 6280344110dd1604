/*
 * Drives interactive creation of windows and doors on walls. StartCreatingWindow or
 * StartCreatingDoor builds an unregistered preview opening on a zero-length segment. Each update
 * projects the mouse onto the global grid's horizontal plane, tracks the closest wall until the
 * first click, and snaps the segment ends onto that wall's base segment. The first left click
 * fixes point A, and the second calls EndCreatingEntity. That step rebuilds the preview as a
 * registered opening with clamped defaults, links it to the wall's base segment port, selects it
 * and records an undo action. Cancel, undo, escape and delete are bound alongside creation.
 */
using NSpline;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpSurfaceOpeningTool : ScpTool
{
    public const int DEFAULT_DOOR_FRAME_OPENING_ID = 0;
    public const int DEFAULT_WINDOW_FRAME_OPENING_ID = 0;

    public const int DEFAULT_DOOR_INSIDE_OPENING_ID = 0;
    public const int DEFAULT_WINDOW_INSIDE_OPENING_ID = 0;

    /// <summary>
    /// Composite design IDs given to every opening this tool finalizes, windows and doors alike;
    /// they are changed through the setters.
    /// </summary>
    private int frameOpeningID = DEFAULT_WINDOW_FRAME_OPENING_ID;
    private int insideOpeningID = DEFAULT_WINDOW_INSIDE_OPENING_ID;

    /// <summary>
    /// Set by SetProperties; CreateOpeningPreviewFromSegment and InitializeGizmoOfEntity read its
    /// visual params, so SetProperties must run before them.
    /// </summary>
    private ScpSurfaceOpeningToolParams surfaceOpeningToolParams;
    /// <summary>
    /// Built when a creation starts; it is set back to null on cancel and when finalization either
    /// succeeds or drops a too-short opening.
    /// </summary>
    private ScpSurfaceOpening openingPreview;

    /// <summary>
    /// The wall closest to the mouse, re-evaluated each update until the first click and then held,
    /// so both ends snap onto the same wall.
    /// </summary>
    private ScpWall targetOpeningWall;
    /// <summary>
    /// False while point A still follows the mouse; true once the first click has fixed A and only
    /// B keeps following.
    /// </summary>
    private bool hasCreatedOpeningFirstPoint = false;

    public override ScpToolParams GetToolParams()
    {
        return surfaceOpeningToolParams;
    }

    public int GetFrameOpeningID() => frameOpeningID;
    public void SetFrameOpeningID(int frameOpeningID)
    {
        this.frameOpeningID = frameOpeningID;
    }

    public int GetInsideOpeningID() => insideOpeningID;
    public void SetInsideOpeningID(int insideOpeningID) 
    {
        this.insideOpeningID = insideOpeningID;
    }

    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> libraryAssetTypes = new List<ELibraryAssetType>();

        libraryAssetTypes.Add(ELibraryAssetType.WINDOW_COMPOSITE_DESIGN);
        libraryAssetTypes.Add(ELibraryAssetType.DOOR_COMPOSITE_DESIGN);

        return libraryAssetTypes;

    }

    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateOpeningCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        surfaceOpeningToolParams = toolParams as ScpSurfaceOpeningToolParams;
    }
    public override void InitializeTool()
    {
        base.InitializeTool();
        // The gizmo manager is set up, if one exists, before the existing openings of the floor
        // are registered.
        ScpGizmosManager.GetRef()?.SetupManager();
        UpdateExistingOpenings();
    }

    public override void BindInputs()
    {
        base.BindInputs();
        const EInputPressStep INPUT_STEP = EInputPressStep.PRESS_START;

        // Left click is subscribed three times: selection one priority step below
        // ACTION_RECEPTION, selection at ACTION_RECEPTION with the opposite flag, and the creation
        // handler, which returns false unless a creation is running.
        SubscribeToInput(EInputAction.LEFT_CLICK, INPUT_STEP, (int)EInputPriority.ACTION_RECEPTION - 1, () => TrySelectMBEntityUnderMouse<ScpSurfaceOpening>(true), false, true, false);
        SubscribeToInput(EInputAction.LEFT_CLICK, INPUT_STEP, (int)EInputPriority.ACTION_RECEPTION, () => TrySelectMBEntityUnderMouse<ScpSurfaceOpening>(false), false, true, false);
        SubscribeToInput(EInputAction.LEFT_CLICK, INPUT_STEP, (int)EInputPriority.ACTION_RECEPTION, OnOpeningCreationActionInput, false, true, false);
        SubscribeToInput(EInputAction.CANCEL, INPUT_STEP, (int)EInputPriority.ACTION_RECEPTION, CancelEntityCreation, true, true, false);
        // Escape uses EMERGENCY priority to deselect all openings, while undo uses HIGH priority
        // and steps back through the creation.
        SubscribeToInput(EInputAction.ESCAPE, INPUT_STEP, (int)EInputPriority.EMERGENCY, UnselectAllEntitiesOfType<ScpSurfaceOpening>, true, true, false);
        SubscribeToInput(EInputAction.DELETE, INPUT_STEP, (int)EInputPriority.ACTION_RECEPTION, TryDeleteSelectedEntities<ScpSurfaceOpening>, true, true, false);
        SubscribeToInput(EInputAction.UNDO, INPUT_STEP, (int)EInputPriority.HIGH, RevertCreationStep, true, true, false);

    }

    public override void StopTool()
    {
        base.StopTool();
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        base.RegisterEntity(entity);
    }

    public override void UnregisterEntity(IScpEntity entity)
    {
        base.UnregisterEntity(entity);
        // The hierarchy UI is refreshed after unregistering, though not after registering.
        ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
    }

    private void UpdateExistingOpenings()
    {
        // Registers every opening on the current floor, and returns early when no floor is
        // available.
        ScpBuildingFloor buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
        if (buildingFloor == null)
        {
            return;
        }

        List<ScpSurfaceOpening> surfaceOpenings = buildingFloor.GetSurfaceOpenings();
        foreach (ScpSurfaceOpening surfaceOpening in surfaceOpenings)
        {
            RegisterEntity(surfaceOpening);
        }

    }

    public override bool CancelEntityCreation()
    {
        // Returns false when nothing is being created. Otherwise it disables the target wall's
        // gizmo, deletes the preview, resets the click state, and then lets the base leave
        // creation mode.
        if (!IsCreatingEntity())
        {
            return false;
        }

        // Deactivate gizmos and destroy preview
        if (targetOpeningWall != null)
        {
            targetOpeningWall.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
        }

        openingPreview?.Delete();
        openingPreview = null;

        hasCreatedOpeningFirstPoint = false;
        targetOpeningWall = null;

        base.CancelEntityCreation();
        return true;
    }

    public override bool RevertCreationStep()
    {
        // The base revert runs first. Then, if still creating, an undo before the first click
        // cancels the whole creation. After the first click it only unfixes A, so the next update
        // makes A follow the mouse again.
        base.RevertCreationStep();
        if (!IsCreatingEntity()) { return false; }

        if (!hasCreatedOpeningFirstPoint)
        {
            return CancelEntityCreation();
        }

        hasCreatedOpeningFirstPoint = false;

        return true;
    }

    private bool OnOpeningCreationActionInput()
    {
        if (!IsCreatingEntity())
        {
            return false;
        }

        // Each left click during creation advances one step: the first click fixes point A, and
        // the second finalizes.
        if (!hasCreatedOpeningFirstPoint)
        {
            // Create first point
            CreateFirstOpeningPoint();
        }
        else
        {
            // Create second point & finalize the creation
            EndCreatingEntity();
        }

        return true;
    }

    private void CreateFirstOpeningPoint()
    {
        // Only the flag changes here; point A keeps its last projected position because updates
        // stop writing it.
        hasCreatedOpeningFirstPoint = true;
    }

    public bool StartCreatingWindow()
    {
        return StartCreatingOpening(true);
    }

    public bool StartCreatingDoor()
    {
        return StartCreatingOpening(false);
    }

    private bool StartCreatingOpening(bool isWindow)
    {
        // Refuses to start while another creation runs. Openings are deselected, creation mode
        // begins, and then the preview is built that UpdateOpeningCreationPreview moves every
        // update.
        if (IsCreatingEntity())
        {
            return false;
        }

        UnselectAllEntitiesOfType<ScpSurfaceOpening>();

        base.StartCreatingEntity();
        hasCreatedOpeningFirstPoint = false;

        openingPreview = CreateOpeningPreview(isWindow);
        return true;
    }

    private ScpSurfaceOpening CreateOpeningPreview(bool isWindow)
    {
        // Both points start at the origin, so the preview segment has zero length until updates
        // place it on a wall.
        const int worldPointLibElementID = -1;

        Vector3 defaultPointWorldPosition = Vector3.zero;
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(defaultPointWorldPosition, null, null, worldPointLibElementID, true);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(defaultPointWorldPosition, null, null, worldPointLibElementID, true);

        Scp3DSegment openingSegment = Scp3DSegment.Create(null, pointA, pointB, null, true, worldPointLibElementID, true);

        return CreateOpeningPreviewFromSegment(openingSegment, isWindow);
    }

    private ScpSurfaceOpening CreateOpeningPreviewFromSegment(Scp3DSegment segment, bool isWindow)
    {
        ScpSurfaceOpening surfaceOpening;

        if (isWindow)
        {
            // Preview params: not registered, flagged as a creation preview, and tool owner
            // override disallowed. parentEntity is the wall targeted at that moment and may be
            // null.
            ScpWindowFactoryParams windowParams = new ScpWindowFactoryParams()
            {
                toolOwner = this,
                parentEntity = targetOpeningWall,

                shouldRegisterEntity = false,

                bIsCreationPreview = true,
                allowToolOwnerOverride = false,

                baseSegment = new ScpOptional3DSegment(segment),
            };

            surfaceOpening = new ScpWindowFactory(windowParams).CreateEntity();
        }
        else
        {
            ScpDoorFactoryParams doorParams = new ScpDoorFactoryParams()
            {
                toolOwner = this,
                parentEntity = targetOpeningWall,

                shouldRegisterEntity = false,

                bIsCreationPreview = true,
                allowToolOwnerOverride = false,

                baseSegment = new ScpOptional3DSegment(segment),
            };

            surfaceOpening = new ScpDoorFactory(doorParams).CreateEntity();
        }

        // Create gizmo
        const EGizmoMode INITIAL_GIZMO_MODE = EGizmoMode.PASSIVE;
        // The preview gizmo starts passive and uses the visual params stored by SetProperties.
        surfaceOpening.InitializeGizmos(surfaceOpeningToolParams.openingVisualParams, this, INITIAL_GIZMO_MODE);

        return surfaceOpening;
    }

    private void UpdateOpeningCreationPreview()
    {
        if (!IsCreatingEntity() || openingPreview == null)
        {
            return;
        }

        // The mouse ray is intersected with a horizontal plane through the global grid origin, and
        // that point is used to pick and snap to a wall.
        Vector3 globalGridOrigin = ScpGridManager.GetOrCreateGrid("Global").GetOrigin();

        // Get position in world from mouse using a plane 
        Plane projectionPlane = new Plane(Vector3.up, globalGridOrigin);
        Vector3 projectedMousePos = RayCastingHelper.GetMouseWorldPositionOnPlane(projectionPlane);

        ScpWall oldParentWall = targetOpeningWall;
        if (!hasCreatedOpeningFirstPoint)
        {
            // The closest wall is looked up only before the first click; it is null when there is
            // no floor or no wall is found.
            targetOpeningWall = ScpLevelManager.GetCurrentBuildingFloor()?.FindClosestWallToPos(projectedMousePos);
        }

        // Update gizmos
        if (oldParentWall != targetOpeningWall)
        {
            // When the target changes, the previous wall's gizmo is disabled and the new wall's
            // gizmo is made passive.
            if (oldParentWall != null)
            {
                oldParentWall.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
            }
            if (targetOpeningWall != null)
            {
                targetOpeningWall.GetGizmo()?.SetGizmoMode(EGizmoMode.PASSIVE);
            }
        }

        // With no target wall, the preview keeps its last positions.
        if (targetOpeningWall == null)
        {
            return;
        }

        // Project the mouse pos on the wall segment
        Scp3DSegment wallBaseSegment = targetOpeningWall.GetWallBaseSegment();
        ScpSegmentConstraint _positionConstraint = new ScpSegmentConstraint(wallBaseSegment);
        Vector3 originalPos = projectedMousePos;

        var positionConstraint = new List<ScpPositionConstraint>() { _positionConstraint };
        // The planar mouse point is snapped onto the wall's base segment through a segment
        // constraint.
        projectedMousePos = ScpConstraintApplier.ApplyPositionConstraints(originalPos, positionConstraint);

        // Set one of the opening points based on mouse pos
        if (!hasCreatedOpeningFirstPoint)
        {
            // Point B always follows the mouse, and point A follows only before the first click,
            // so until then the preview has zero length.
            openingPreview.GetOpeningBaseSegment().GetPointA().SetWorldPosition(projectedMousePos);
        }

        openingPreview.GetOpeningBaseSegment().GetPointB().SetWorldPosition(projectedMousePos);

        // Update gizmos
        openingPreview.GetGizmo()?.UpdateGizmos();
    }

    public override bool EndCreatingEntity()
    {
        // The base end runs before any check, including on the early returns below.
        base.EndCreatingEntity();

        if (openingPreview == null || targetOpeningWall == null)
        {
            return false;
        }


        // A segment shorter than 0.1, such as from two clicks at the same spot, is discarded by
        // deleting the preview, and the method still returns true.
        const float MINIMUM_CREATED_OPENING_LENGTH = 0.1f;
        if (openingPreview.GetOpeningBaseSegment().GetLength() < MINIMUM_CREATED_OPENING_LENGTH)
        {
            openingPreview.Delete();
            openingPreview = null;
            return true;
        }

        ScpSurfaceOpening creationResult = CompleteOpeningCreation(openingPreview);

        // Find & link ports based on name and type
        ScpEntityLinkPort wallBaseSegmentPort = targetOpeningWall.GetEntityLinksPort("wall_base_segment");
        ScpEntityLinkPort openingBaseSegmentPointAPort = creationResult.GetEntityLinksPort("opening_base_segment_point_a");
        ScpEntityLinkPort openingBaseSegmentPointBPort = creationResult.GetEntityLinksPort("opening_base_segment_point_b");

        ScpPortLinkerManager.TryLinkingPorts(wallBaseSegmentPort, openingBaseSegmentPointAPort);
        ScpPortLinkerManager.TryLinkingPorts(wallBaseSegmentPort, openingBaseSegmentPointBPort);

        // The finalized opening is registered and selected, the tool state is cleared, and one
        // undo step is recorded.
        RegisterEntity(creationResult);
        SelectEntity(creationResult, false);

        openingPreview = null;
        targetOpeningWall = null;

        ScpUndoRedoManager.ActionDone();
        return true;
    }

    /// <summary>
    /// Creates the opening with default values when using the required UX
    /// </summary>
    private ScpSurfaceOpening CompleteOpeningCreation(ScpSurfaceOpening openingPreview)
    {
        Scp3DSegment segment = openingPreview.GetOpeningBaseSegment();

        // Defaults are chosen by the preview type and then clamped to the wall: height into
        // [MIN_OPENING_HEIGHT, wallHeight], and offset into [0, wallHeight - height]. For example,
        // wall 2.5, height 1.2 and offset 1.5 end with offset 1.3.
        float defaultOpeningHeight = openingPreview is ScpWindow ? ScpSurfaceOpening.DEFAULT_WINDOW_HEIGHT : ScpSurfaceOpening.DEFAULT_DOOR_HEIGHT;

        float defaultBaseHeightOffset = openingPreview is ScpWindow ? ScpSurfaceOpening.DEFAULT_WINDOW_BASE_HEIGHT_OFFSET : ScpSurfaceOpening.DEFAULT_DOOR_BASE_HEIGHT_OFFSET;

        float wallHeight = targetOpeningWall.GetWallHeight();

        defaultOpeningHeight = Mathf.Clamp(defaultOpeningHeight, ScpSurfaceOpening.MIN_OPENING_HEIGHT, wallHeight);
        defaultBaseHeightOffset = Mathf.Clamp(defaultBaseHeightOffset, 0f, wallHeight - defaultOpeningHeight);

        ScpSurfaceOpening openingCreated = null;

        ScpWindow window = openingPreview as ScpWindow;
        if (window != null)
        {
            // The preview is handed to the factory as existingEntity, together with the final
            // height, offset and the tool's frame and inside design IDs, and marked for
            // registration.
            ScpWindowFactoryParams windowParams = new ScpWindowFactoryParams()
            {
                existingEntity = window,
                toolOwner = this,
                parentEntity = targetOpeningWall,

                shouldRegisterEntity = true,
                bIsCreationPreview = false,

                baseSegment = new ScpOptional3DSegment(segment),

                openingHeight = defaultOpeningHeight,
                baseHeightOffset = defaultBaseHeightOffset,
                frameCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(frameOpeningID),
                insideCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(insideOpeningID),
            };

            openingCreated = new ScpWindowFactory(windowParams).CreateEntity();

            
        }
        else
        {
            ScpDoor door = openingPreview as ScpDoor;
            if (door != null)
            {
                ScpDoorFactoryParams doorParams = new ScpDoorFactoryParams()
                {
                    existingEntity = door,
                    toolOwner = this,
                    parentEntity = targetOpeningWall,

                    shouldRegisterEntity = true,
                    bIsCreationPreview = false,

                    baseSegment = new ScpOptional3DSegment(segment),

                    openingHeight = defaultOpeningHeight,
                    baseHeightOffset = defaultBaseHeightOffset,
                    frameCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(frameOpeningID),
                    insideCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(insideOpeningID),
                };

                openingCreated = new ScpDoorFactory(doorParams).CreateEntity();
            }

            
        }

        // Throws when the preview was neither a window nor a door, or a factory returned null.
        if (openingCreated == null)
        {
            throw new Exception("The opening could not be created");
        }
        // The wall gizmo, which was passive while the wall was targeted, is turned off once the
        // opening exists.
        targetOpeningWall.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
        return openingCreated;
    }

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        // Entities that are not surface openings are ignored.
        if (entity is not ScpSurfaceOpening surfaceOpening)
        {
            return;
        }

        surfaceOpening.InitializeGizmos(surfaceOpeningToolParams.openingVisualParams, this, gizmoMode);
    }
}
