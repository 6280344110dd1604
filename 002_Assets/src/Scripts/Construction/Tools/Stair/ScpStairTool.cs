/*
 * Runs the interactive stair placement tool: each creation click advances a small state machine,
 * and every update moves the active preview point under the mouse, then rebuilds a live preview
 * stair. Three shared preview world points carry the state between steps. The first preview
 * segment links points 0 and 1, the second links 1 and 2, and the width segment sits on its own
 * cloned pair. Snapping ports found while the points are placed decide the width mode and the
 * alignment. The last click clones the points into a real stair, links the snapped ports and
 * registers the stair. InitializeTool must run before StartCreatingEntity, because it allocates
 * the point array that StartCreatingEntity and the update path read.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpStairTool : ScpTool
{
    /// <summary>
    /// Picked on the first creation click from held modifiers (SHIFT gives FREE, CTRL gives
    /// TWO_STEP, otherwise NORMAL) and reset to NORMAL by StartCreatingEntity. In TWO_STEP the
    /// stair runs from point 0 to point 2, and point 2 is held on a vertical segment above point 1.
    /// NORMAL and FREE build the same horizontal plane constraint.
    /// </summary>
    private enum EStairCreationMode
    {
        NORMAL,
        FREE,
        TWO_STEP
    }

    /// <summary>
    /// Fixed once, on the width click, by ComputeStairWidthMode: SIDE when both snapped ports
    /// belong to the same wall, otherwise MIDDLE. In MIDDLE the width segment is mirrored about the
    /// chosen stair end; in SIDE it starts at that end. Holding SHIFT swaps the two behaviours,
    /// both in the preview and in the final parameters.
    /// </summary>
    private enum EStairWidthMode
    {
        MIDDLE,
        SIDE
    }

    /// <summary>
    /// Set from the generic params in SetProperties; the as-cast leaves it null for any other
    /// params type.
    /// </summary>
    private ScpStairToolParams stairToolParams;

    public const int DEFAULT_STAIR_PRESET_ID = 0;

    /// <summary>
    /// Read on every GetStairParams call, so a new id from SetStairPresetID applies to the next
    /// preview stair or final stair that is built.
    /// </summary>
    private int stairPresetId;

    private ScpStair stairPreview;

    /// <summary>
    /// Index 0 is the stair start, index 1 the end of the first segment, and index 2 the top point
    /// used only in TWO_STEP. The array is null until CreatePreviewWorldPoints runs, stays null in
    /// test mode or without preview visuals, and is nulled again by DeleteAllPreviews.
    /// </summary>
    private ScpWorldPoint[] previewSegmentsPoints;
    /// <summary>
    /// The first and second segments reference the array's points directly, so moving a point moves
    /// the segments that share it.
    /// </summary>
    private Scp3DSegment firstSegmentPreview;
    private Scp3DSegment secondSegmentPreview;
    /// <summary>
    /// Built on clones of point 0, so dragging its ends never moves the stair's own points.
    /// </summary>
    private Scp3DSegment widthSegmentPreview;

    /// <summary>
    /// On the first click it receives whatever port the start point had snapped to during that
    /// frame.
    /// </summary>
    private ScpEntityLinkPort stairPreviewFirstSnappingPort;
    /// <summary>
    /// Overwritten every update by the current point's snap result, and null when nothing snapped
    /// or CTRL is held. When the first and last ports sit on the same wall, the width becomes
    /// one-sided.
    /// </summary>
    private ScpEntityLinkPort stairPreviewLastSnappingPort;

    /// <summary>
    /// The three flags record completed clicks. CreateThirdPoint also sets the second flag, so in
    /// NORMAL and FREE the second flag becomes true together with the third.
    /// </summary>
    bool hasCreatedFirstStairPoint;
    bool hasCreatedSecondStairPoint;
    bool hasCreatedThirdPoint;

    private EStairCreationMode stairCreationMode;
    private EStairWidthMode stairWidthMode;

    #region ScpTool

    public override ScpToolParams GetToolParams()
    {
        return stairToolParams;
    }

    public void SetStairPresetID(int newStairPresetId)
    {
        stairPresetId = newStairPresetId;
    }

    /// <summary>
    /// Only the stair preset library is offered while this tool is active.
    /// </summary>
    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> librariesToShow = new();
        librariesToShow.Add(ELibraryAssetType.STAIR_PRESET);
        return librariesToShow;
    }

    /// <summary>
    /// The base update runs first, then the preview follows the mouse every frame.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateStairCreationPreview();
    }

    /// <summary>
    /// If the cast fails, the error is logged and the tool stops at once.
    /// </summary>
    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);

        stairToolParams = toolParams as ScpStairToolParams;

        if (stairToolParams == null)
        {
            Log.Error("The tool params should be of type ScpStairToolParams");
            StopTool();
        }
    }

    /// <summary>
    /// Old previews are deleted before new ones are made, so a repeated initialization does not
    /// leave stale entities. The points must exist before CreateSegmentPreviews, because the
    /// segments are built from them.
    /// </summary>
    public override void InitializeTool()
    {
        base.InitializeTool();

        DeleteAllPreviews();
        CreatePreviewWorldPoints();
        CreateSegmentPreviews();
        ScpGizmosManager.GetRef().SetupManager();
    }

    public override void BindInputs()
    {
        base.BindInputs();

        // Outside creation, left click selects stairs under the mouse; the two selection contexts
        // differ only in the flag passed.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => TrySelectMBEntityUnderMouse<ScpStair>(true), false, true, false);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => TrySelectMBEntityUnderMouse<ScpStair>(false), false, true, false);
        // In the creation context, left click drives the placement steps.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnStairCreationActionInput, false, true, false);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation, true, true, false);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, () => UnselectAllEntitiesOfType<ScpStair>(), true, true, false);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, () => TryDeleteSelectedEntities<ScpStair>(), true, true, false);
        // Bound in the ANY context, so undo steps back through creation clicks as well.
        SubscribeToInput(EInputAction.UNDO, EInputPressStep.PRESS_START, EInputContext.ANY, RevertCreationStep, true, true, false);
    }

    /// <summary>
    /// Returns false when no creation is active, true otherwise. Trace in NORMAL or FREE: click 1
    /// places the start, click 2 goes straight to CreateThirdPoint (the TWO_STEP branch is
    /// skipped), and click 3 ends creation. TWO_STEP needs four clicks.
    /// </summary>
    private bool OnStairCreationActionInput()
    {
        if (!IsCreatingEntity())
            return false;

        if (!hasCreatedFirstStairPoint)
        {
            // SHIFT is checked first, so holding SHIFT and CTRL together gives FREE.
            if (InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT))
                stairCreationMode = EStairCreationMode.FREE;
            else if (InputManager.GetRef().GetInputActionHoldState(EInputAction.CTRL))
                stairCreationMode = EStairCreationMode.TWO_STEP;
            else
                stairCreationMode = EStairCreationMode.NORMAL;

            CreateFirstStairPoint();
        }
        else if (!hasCreatedSecondStairPoint && stairCreationMode == EStairCreationMode.TWO_STEP)
            CreateSecondStairPoint();
        else if (!hasCreatedThirdPoint)
            CreateThirdPoint();
        else
            EndCreatingEntity();

        return true;
    }

    /// <summary>
    /// Undoes one click. After the width click in NORMAL, the third and second flags are cleared,
    /// which returns to the state just after the first click. In TWO_STEP the second flag stays
    /// true, which returns to the state just after the second click. After only the first click,
    /// the start is released, its port and the preview stair are dropped, and the later check also
    /// clears the second flag.
    /// </summary>
    public override bool RevertCreationStep() {
        base.RevertCreationStep();
        if (!IsCreatingEntity()) return false;
        
        // With nothing placed yet, undo cancels the whole creation.
        if (!hasCreatedFirstStairPoint) {
            return CancelEntityCreation();
        }

        if (!hasCreatedSecondStairPoint) {
            hasCreatedFirstStairPoint = false;
            stairPreviewFirstSnappingPort = null;
            DeleteStairPreview();
        }
        if (!hasCreatedThirdPoint) hasCreatedSecondStairPoint = false;
        else {
            hasCreatedThirdPoint = false;
            hasCreatedSecondStairPoint = stairCreationMode == EStairCreationMode.TWO_STEP;
            stairPreviewLastSnappingPort = null;
        }
        
        // Gizmos are re-synced from the rolled-back flags: each is ACTIVE if its step is still
        // done, otherwise DISABLED.
        widthSegmentPreview.GetGizmo().SetGizmoMode(hasCreatedThirdPoint ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED);
        secondSegmentPreview.GetGizmo().SetGizmoMode(hasCreatedSecondStairPoint ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED);
        firstSegmentPreview.GetGizmo().SetGizmoMode(hasCreatedFirstStairPoint ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED);
        firstSegmentPreview.GetPointB().GetGizmo().SetGizmoMode(hasCreatedFirstStairPoint ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED);
        return true;
    }

    /// <summary>
    /// Previews are deleted before the base stop. Then this tool's selectable handles are cleared
    /// and all stairs are unselected.
    /// </summary>
    public override void StopTool()
    {
        DeleteAllPreviews();
        base.StopTool();
        ScpGizmosManager.GetRef().ClearSelectableHandles(this);
        UnselectAllEntitiesOfType<ScpStair>();
    }

    /// <summary>
    /// Hides every preview gizmo and deletes the preview stair, but keeps the point and segment
    /// entities so the next StartCreatingEntity can reuse them. The flags are reset only there.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity())
            return false;

        foreach (ScpWorldPoint worldPoint in previewSegmentsPoints)
        {
            worldPoint.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        }
        
        firstSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        secondSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        widthSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);

        DeleteStairPreview();

        base.CancelEntityCreation();
        return true;
    }


    #endregion ScpTool

    #region Previewing

    private void CreatePreviewWorldPoints()
    {
        // In test mode or without preview visuals, no points are made and the array stays null.
        if (stairToolParams.previewSegmentVisualParams == null || ScpStateManager.IsInTestMode()) return;

        previewSegmentsPoints = new ScpWorldPoint[3];

        // Three points are always created, each hidden until a placement step shows it.
        for (int i = 0; i < 3; i++)
        {
            // Creates and initialized gizmo of world point
            ScpWorldPointFactoryParams wpFactoryParams = new ScpWorldPointFactoryParams
            {
                entityName = "StairPreviewPoint" + i
            };
            previewSegmentsPoints[i] = new ScpWorldPointFactory(wpFactoryParams).CreateEntity();
            previewSegmentsPoints[i].InitializeGizmo(this,
                stairToolParams.previewSegmentVisualParams?.pointAVisualParams,
                EGizmoMode.DISABLED,
                new List<ScpPositionConstraint>());
            previewSegmentsPoints[i].GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        }
    }

    private void CreateSegmentPreviews()
    {
        if (stairToolParams.previewSegmentVisualParams == null || ScpStateManager.IsInTestMode()) return;

        firstSegmentPreview = CreateSegmentPreview(previewSegmentsPoints[0], previewSegmentsPoints[1], stairToolParams.previewSegmentVisualParams, "StairFirstSegmentPreview");
        secondSegmentPreview = CreateSegmentPreview(previewSegmentsPoints[1], previewSegmentsPoints[2], stairToolParams.previewSegmentVisualParams, "StairSecondSegmentPreview");
        
        // wpB is cloned from wpA, so both width ends start at point 0's position.
        ScpWorldPoint wpA = previewSegmentsPoints[0].Clone();
        ScpWorldPoint wpB = wpA.Clone();
        widthSegmentPreview = CreateSegmentPreview(wpA, wpB, stairToolParams.widthPreviewSegmentVisualParams, "StairWidthSegmentPreview");
    }

    /// <summary>
    /// The segment does not control its points and is created with its gizmo disabled, owned by
    /// this tool.
    /// </summary>
    private Scp3DSegment CreateSegmentPreview(ScpWorldPoint pointFrom, ScpWorldPoint pointTo, ScpSegmentVisualParams visualParams, string segmentName)
    {
        Scp3DSegmentFactoryParams previewSegmentFactoryParam = new Scp3DSegmentFactoryParams
        {
            entityName = segmentName,
            pointA = new ScpOptionalWorldPoint(pointFrom),
            pointB = new ScpOptionalWorldPoint(pointTo),
            hasControlOverPoints = false
        };

        Scp3DSegment previewSegment = new Scp3DSegmentFactory(previewSegmentFactoryParam).CreateEntity();
        previewSegment.InitializeGizmo(null, this,
            EGizmoMode.DISABLED,
            false,
            visualParams,
            new List<ScpPositionConstraint>());
        previewSegment.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        return previewSegment;
    }

    /// <summary>
    /// Works on a clone so the preview stair's main segment can be moved independently. It starts
    /// 2.0 wide and CENTER aligned; UpdateStairPreview corrects the end, the alignment and the mesh
    /// each frame.
    /// </summary>
    private ScpStair CreateStairPreview(Scp3DSegment previewSegment)
    {
        Scp3DSegment stairMainSegment = previewSegment.Clone();
        ScpStairCreationParams stairParams = GetStairParams(stairMainSegment, 2.0f, EStairSegmentAlignmentMode.CENTER);
        ScpStair stairPreview = ScpStair.Create(null, ScpLevelManager.GetCurrentBuildingFloor(), stairParams, -1, false);
        stairPreview.SetIsPreview(true);
        stairPreview.SetIsCreationPreview(true);

        return stairPreview;
    }

    /// <summary>
    /// The null check makes repeated calls harmless, and clearing the field lets UpdateStairPreview
    /// skip work.
    /// </summary>
    private void DeleteStairPreview()
    {
        if (stairPreview == null)
            return;

        stairPreview.Delete();
        stairPreview = null;
    }

    /// <summary>
    /// Nulling the array makes the next CreatePreviewWorldPoints build fresh points.
    /// </summary>
    private void DeleteAllPreviews()
    {
        DeleteStairPreview();
        
        if (firstSegmentPreview != null) firstSegmentPreview.Delete();
        if (secondSegmentPreview != null) secondSegmentPreview.Delete();
        if (widthSegmentPreview != null) widthSegmentPreview.Delete();

        if (previewSegmentsPoints != null)
            foreach (ScpWorldPoint wp in previewSegmentsPoints)
                if (wp != null) wp.Delete();

        previewSegmentsPoints = null;
    }

    #endregion // Previewing

    #region Placing new stairs

    /// <summary>
    /// Making the first segment and point 1 PASSIVE shows the segment while point 1 follows the
    /// mouse. The port the start had snapped to during this frame is kept as the first port, and
    /// the preview stair is rebuilt from the first segment.
    /// </summary>
    private void CreateFirstStairPoint()
    {
        hasCreatedFirstStairPoint = true;
        firstSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
        previewSegmentsPoints[1].GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
        
        stairPreviewFirstSnappingPort = stairPreviewLastSnappingPort;
        DeleteStairPreview();
        stairPreview = CreateStairPreview(firstSegmentPreview);
    }

    /// <summary>
    /// Reached only in TWO_STEP. From here on, point 2 moves along the vertical segment above point
    /// 1.
    /// </summary>
    private void CreateSecondStairPoint()
    {
        hasCreatedSecondStairPoint = true;
        secondSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
        previewSegmentsPoints[2].GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
    }

    /// <summary>
    /// Setting the second flag here makes UpdateStairPreview and the end-point choice treat the
    /// main segment as complete in every mode. The width mode is taken from the ports held at the
    /// moment of this click.
    /// </summary>
    private void CreateThirdPoint()
    {
        hasCreatedSecondStairPoint = true;
        hasCreatedThirdPoint = true;

        stairWidthMode = ComputeStairWidthMode();

        widthSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
    }

    /// <summary>
    /// Returns SIDE only when both ports are present and both hold the same ScpWall; a missing port
    /// or a non-wall holder gives MIDDLE.
    /// </summary>
    private EStairWidthMode ComputeStairWidthMode()
    {
        if (stairPreviewFirstSnappingPort == null || stairPreviewLastSnappingPort == null)
        {
            return EStairWidthMode.MIDDLE;
        }

        ScpWall firstWall = stairPreviewFirstSnappingPort?.GetPortHolderEntity() as ScpWall;
        ScpWall lastWall = stairPreviewLastSnappingPort?.GetPortHolderEntity() as ScpWall;

        if (firstWall == null || lastWall == null || firstWall != lastWall)
            return EStairWidthMode.MIDDLE;

        return EStairWidthMode.SIDE;
    }

    /// <summary>
    /// Any creation in progress is cancelled first, so the previews start hidden. The mode returns
    /// to NORMAL until the first click picks one, and showing point 0 makes the start visible under
    /// the mouse.
    /// </summary>
    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity())
        {
            CancelEntityCreation();
        }

        UnselectAllEntitiesOfType<ScpStair>();
        
        base.StartCreatingEntity();
        stairCreationMode = EStairCreationMode.NORMAL;
        
        hasCreatedFirstStairPoint = false;
        hasCreatedSecondStairPoint = false;
        hasCreatedThirdPoint = false;
        
        previewSegmentsPoints[0].GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
        return true;
    }

    /// <summary>
    /// Before the width click, the mouse drives the current stair point; after it, the mouse drives
    /// the width segment.
    /// </summary>
    private void UpdateStairCreationPreview()
    {
        if (!IsCreatingEntity()) return;
        
        if (hasCreatedThirdPoint)
        {
            UpdateStairWidthCreationPreview();
        }
        else
        {
            UpdateStairSegmentCreationPreview();
        }
        
        UpdateStairPreview();
    }

    /// <summary>
    /// A preview stair exists only after the first click. Its end is point 2 once TWO_STEP's second
    /// click is done, otherwise point 1. Alignment is recomputed from the ports each frame, and
    /// InstantModify rebuilds the mesh.
    /// </summary>
    private void UpdateStairPreview()
    {
        if (stairPreview == null)
            return;

        // Update main segment end point
        stairPreview.GetMainSegment().GetPointB().SetWorldPosition((hasCreatedSecondStairPoint && stairCreationMode == EStairCreationMode.TWO_STEP ? previewSegmentsPoints[2] : firstSegmentPreview.GetPointB()).GetWorldPosition());

        // Update alignment mode
        EStairSegmentAlignmentMode alignmentMode = ComputeStairPreviewAlignmentMode();
        stairPreview.SetAlignmentMode(alignmentMode);

        // Update mesh
        stairPreview.InstantModify();
    }

    /// <summary>
    /// Uses the same wall test as ComputeStairWidthMode, so SIDE always pairs with LEFT or RIGHT
    /// here and MIDDLE with CENTER. Directions are flattened to XZ, and a dot product of exactly 0
    /// (perpendicular) counts as opposite. The start left of the wall with the same direction gives
    /// LEFT; reversing the stair direction swaps it to RIGHT.
    /// </summary>
    private EStairSegmentAlignmentMode ComputeStairPreviewAlignmentMode()
    {
        if (stairPreviewFirstSnappingPort == null || stairPreviewLastSnappingPort == null)
        {
            return EStairSegmentAlignmentMode.CENTER;
        }

        ScpWall firstWall = stairPreviewFirstSnappingPort?.GetPortHolderEntity() as ScpWall;
        ScpWall lastWall = stairPreviewLastSnappingPort?.GetPortHolderEntity() as ScpWall;

        if (firstWall == null || lastWall == null || firstWall != lastWall)
            return EStairSegmentAlignmentMode.CENTER;

        // The first segment is used even in TWO_STEP, so the horizontal leg gives the direction.
        Vector3 stairDirection3 = (firstSegmentPreview.GetPointB().GetWorldPosition() - firstSegmentPreview.GetPointA().GetWorldPosition()).normalized;
        Vector2 stairDirection = new Vector2(stairDirection3.x, stairDirection3.z).normalized;

        Vector3 wallDirection3 = firstWall.GetWallBaseSegment().GetWorldDirection();
        Vector2 wallDirection = new Vector2(wallDirection3.x, wallDirection3.z).normalized;

        Vector3 wallPointA3 = firstWall.GetWallBaseSegment().GetPointA().GetWorldPosition();
        Vector2 wallPointA = new Vector2(wallPointA3.x, wallPointA3.z);
        Vector3 wallPointB3 = firstWall.GetWallBaseSegment().GetPointB().GetWorldPosition();
        Vector2 wallPointB = new Vector2(wallPointB3.x, wallPointB3.z);

        // If the two segments are pointing in roughly the same direction :
        bool bRoughlySameDirection = Vector2.Dot(stairDirection, wallDirection) > 0;

        // Check if the start of the stair is on the left or right of the wall
        Vector3 stairSegmentStartingPoint3 = firstSegmentPreview.GetPointA().GetWorldPosition();
        Vector2 stairSegmentStartingPoint = new Vector2(stairSegmentStartingPoint3.x, stairSegmentStartingPoint3.z);
        // The side is tested in the XZ plane against the wall's base segment, from its point A
        // toward its point B.
        bool bIsLeftOfLine = GeometryHelper.Is2DPointLeftOfLine(wallPointA, wallPointB, stairSegmentStartingPoint);

        // We need the alignment mode to be relative to the stair main segment direction
        if (bIsLeftOfLine)
        {
            return bRoughlySameDirection ? EStairSegmentAlignmentMode.LEFT : EStairSegmentAlignmentMode.RIGHT;
        }

        // bIsRightOfLine
        return bRoughlySameDirection ? EStairSegmentAlignmentMode.RIGHT : EStairSegmentAlignmentMode.LEFT;
    }

    /// <summary>
    /// Point B is constrained to the perpendicular segment through the nearer stair end. In the
    /// mirrored case A = end - (B - end): with the end at (0,0,0) and B at (3,0,0), A lands at
    /// (-3,0,0), giving a centred width of 6. Otherwise A sits on the end and the width is 3. The
    /// preview stair takes the segment length as its width.
    /// </summary>
    private void UpdateStairWidthCreationPreview()
    {
        ScpWorldPoint wp = widthSegmentPreview.GetPointB();
        Vector3 finalPosition = ScpConstraintApplier.ApplyPositionConstraints(Camera.main.ScreenPointToRay(Input.mousePosition), GetWidthPointPreviewPositionConstraints(), wp.GetWorldPosition());
        wp.SetWorldPosition(finalPosition);

        // The end nearer to the aimed mouse point carries the width.
        ScpWorldPoint closestMainSegmentWP = PickStairWPForWidthPlacement();

        bool bShouldFlipSegment = InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT);

        if ((stairWidthMode == EStairWidthMode.MIDDLE && !bShouldFlipSegment) ||
            (stairWidthMode == EStairWidthMode.SIDE && bShouldFlipSegment))
        {
            Vector3 offset = wp.GetWorldPosition() - closestMainSegmentWP.GetWorldPosition();
            widthSegmentPreview.GetPointA().SetWorldPosition(closestMainSegmentWP.GetWorldPosition() - offset);
        }
        else
        {
            widthSegmentPreview.GetPointA().SetWorldPosition(closestMainSegmentWP.GetWorldPosition());
        }

        // Update preview mesh
        if (stairPreview != null)
            stairPreview.SetStairWidth(widthSegmentPreview.GetLength());

        widthSegmentPreview.GetGizmo().UpdateGizmos();
    }

    /// <summary>
    /// Picks the point for the current step: point 0 before the first click, point 1 before the
    /// second, then point 2. Only TWO_STEP reaches point 2 here, because the other modes switch to
    /// the width update once their second flag is set.
    /// </summary>
    private void UpdateStairSegmentCreationPreview()
    {
        ScpWorldPoint wp;

        if (!hasCreatedFirstStairPoint)
        {
            wp = previewSegmentsPoints[0];
        }
        else if (!hasCreatedSecondStairPoint)
        {
            wp = previewSegmentsPoints[1];
        }
        else
        {
            wp = previewSegmentsPoints[2];
        }

        Vector3 finalPosition = ScpConstraintApplier.ApplyPositionConstraints(Camera.main.ScreenPointToRay(Input.mousePosition), GetStairPreviewPositionConstraint(), wp.GetWorldPosition());

        ISnappingTarget newSnappingTarget = null;
        ScpEntityLinkPort oldSnappingPort = stairPreviewLastSnappingPort;

        // Holding CTRL skips snapping, so the target stays null and the last port is cleared.
        if (!InputManager.GetRef().GetInputActionHoldState(EInputAction.CTRL))
        {
            // The first-point snapping settings apply before the first click, the second-point
            // settings after it.
            ScpSnappingSettings snappingSettings = !hasCreatedFirstStairPoint ? ScpStairGizmo.GetStairFirstPointSnappingSettings(null) : ScpStairGizmo.GetStairSecondPointSnappingSettings(null);
            snappingSettings.ApplySnapping(null, ref finalPosition, out newSnappingTarget);
        }

        wp.SetWorldPosition(finalPosition);
        // Snap targets that are not link ports become null through the as-cast.
        stairPreviewLastSnappingPort = newSnappingTarget as ScpEntityLinkPort;

        // Gizmos change only when the port changes: the old port is hidden and the new one shown
        // as PASSIVE.
        if ((newSnappingTarget as ScpEntityLinkPort) != oldSnappingPort)
        {
            oldSnappingPort?.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
            stairPreviewLastSnappingPort?.getPortEntity().GetGizmo()?.SetGizmoMode(EGizmoMode.PASSIVE);
        }

        firstSegmentPreview.GetGizmo().UpdateGizmos();
        secondSegmentPreview.GetGizmo().UpdateGizmos();
        foreach (var wpPreview in previewSegmentsPoints)
        {
            wpPreview.GetGizmo().UpdateGizmos();
        }
    }

    /// <summary>
    /// Without preview segments (test mode or no visuals), only the base end runs and false is
    /// returned.
    /// </summary>
    public override bool EndCreatingEntity()
    {
        if (firstSegmentPreview == null || secondSegmentPreview == null)
        {
            base.EndCreatingEntity();
            return false;
        }

        // Disable gizmo for all preview elements
        foreach (ScpWorldPoint worldPoint in previewSegmentsPoints)
        {
            worldPoint.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        }
        
        firstSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        secondSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        widthSegmentPreview.GetGizmo().SetGizmoMode(EGizmoMode.DISABLED);
        
        // A degenerate stair cancels instead of being built: a start equal to point 1 in any mode,
        // or, in TWO_STEP, a top equal to the start. True is still returned.
        if (previewSegmentsPoints[0].GetWorldPosition().AlmostEqual(previewSegmentsPoints[1].GetWorldPosition())
        || (stairCreationMode == EStairCreationMode.TWO_STEP && previewSegmentsPoints[2].GetWorldPosition().AlmostEqual(previewSegmentsPoints[0].GetWorldPosition())))
        {
            CancelEntityCreation();
            return true;
        }

        // The base end runs before the stair is built. The preview is deleted afterwards, and
        // ActionDone records the result for undo.
        base.EndCreatingEntity();
        CompleteStairCreation();

        DeleteStairPreview();

        ScpUndoRedoManager.ActionDone();
        return true;
    }

    /// <summary>
    /// SHIFT is read at the time of the call, matching the per-frame width preview. In the
    /// one-sided cases, the side is found from Cross(main, up): for a main direction of (0,0,1)
    /// this is (-1,0,0), so a width pointing toward -x gives a positive dot and LEFT. The mirrored
    /// cases stay CENTER.
    /// </summary>
    private ScpStairCreationParams GetStairParams(Scp3DSegment stairMainSegment, Scp3DSegment stairWidthSegment)
    {
        // We need to determine the orientation of the alignmentMode based, since the width segment MAY be shifted backwards depending
        // on SHIFT key
        EStairSegmentAlignmentMode alignmentMode = EStairSegmentAlignmentMode.CENTER;
        bool bShouldFlipSegment = InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT);

        if ((stairWidthMode == EStairWidthMode.SIDE && !bShouldFlipSegment) ||
            (stairWidthMode == EStairWidthMode.MIDDLE && bShouldFlipSegment))
        {
            Vector3 mainSegmentDir = (stairMainSegment.GetPointB().GetWorldPosition() - stairMainSegment.GetPointA().GetWorldPosition()).normalized;
            Vector3 widthSegmentDir = (stairWidthSegment.GetPointB().GetWorldPosition() - stairWidthSegment.GetPointA().GetWorldPosition()).normalized;

            // Determine if the width direction is to the left or right of the main segment direction
            float dot = Vector3.Dot(Vector3.Cross(mainSegmentDir, Vector3.up).normalized, widthSegmentDir);
            alignmentMode = dot > 0 ? EStairSegmentAlignmentMode.LEFT : EStairSegmentAlignmentMode.RIGHT;
        }

        return GetStairParams(stairMainSegment, stairWidthSegment.GetLength(), alignmentMode);
    }

    /// <summary>
    /// When the preset id is missing from the library, an error is logged and default params are
    /// returned.
    /// </summary>
    private ScpStairCreationParams GetStairParams(Scp3DSegment stairMainSegment, float stairWidth, EStairSegmentAlignmentMode alignmentMode)
    {        
        ScpStairPreset stairPreset = ScpLibManager.GetLibOfType<ScpStairPresetLib>().GetLibElementByID(stairPresetId) as ScpStairPreset;

        if (stairPreset == null)
        {
            Log.Error("The stair preset with id " + stairPresetId.ToString() + " does not exist");
            return new ScpStairCreationParams();
        }

        return new ScpStairCreationParams(stairPreset,
            stairMainSegment,
            stairWidth,
            -1.0f,
            0,
            alignmentMode);
    }

    /// <summary>
    /// Clones the points so the stair owns its own points, apart from the previews that are reused.
    /// The end is point 2 in TWO_STEP, otherwise point 1. Each snapped port is linked to the
    /// matching end port of the stair before the stair is registered and selected.
    /// </summary>
    public void CompleteStairCreation()
    {
        ScpWorldPoint wpA = previewSegmentsPoints[0].Clone();
        ScpWorldPoint wpB = stairCreationMode == EStairCreationMode.TWO_STEP ? previewSegmentsPoints[2].Clone() : previewSegmentsPoints[1].Clone();

        Scp3DSegment stairMainSegment = Scp3DSegment.Create(null, wpA, wpB);

        ScpStair stair = ScpStair.Create(null, ScpLevelManager.GetCurrentBuildingFloor(), GetStairParams(stairMainSegment, widthSegmentPreview), -1, true);

        if (stairPreviewFirstSnappingPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { stair.GetEntityLinksPort("stair_main_segment_point_a"), stairPreviewFirstSnappingPort });
        }

        if (stairPreviewLastSnappingPort != null)
        {
            ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[] { stair.GetEntityLinksPort("stair_main_segment_point_b"), stairPreviewLastSnappingPort });
        }

        RegisterEntity(stair);
        SelectEntity(stair, false);
    }

    /// <summary>
    /// FREE and TWO_STEP have their own builders; every other mode uses the direct plane.
    /// </summary>
    private List<ScpPositionConstraint> GetStairPreviewPositionConstraint()
    {
        if (stairCreationMode == EStairCreationMode.FREE)
            return GetFreeStairPreviewPositionConstraint();

        if (stairCreationMode == EStairCreationMode.TWO_STEP)
            return Get2StepStairPreviewPositionConstraint(hasCreatedSecondStairPoint);

        return GetDirectStairPreviewPositionConstraint();
    }

    private List<ScpPositionConstraint> GetDirectStairPreviewPositionConstraint()
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        // Before the first click the plane passes through the "Global" grid origin; after it,
        // through the "GlobalAbove" origin. The end therefore lies on a different level than the
        // start.
        Vector3 originOfGrid = ScpGridManager.GetOrCreateGrid(hasCreatedFirstStairPoint ? "GlobalAbove" : "Global").GetOrigin();
        ScpPlaneConstraint planeConstraint = new ScpPlaneConstraint(new Plane(Vector3.up, originOfGrid));
        constraints.Add(planeConstraint);

        return constraints;
    }

    private List<ScpPositionConstraint> GetFreeStairPreviewPositionConstraint()
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        Vector3 originOfGrid = ScpGridManager.GetOrCreateGrid(hasCreatedFirstStairPoint ? "GlobalAbove" : "Global").GetOrigin();
        ScpPlaneConstraint planeConstraint = new ScpPlaneConstraint(new Plane(Vector3.up, originOfGrid));
        constraints.Add(planeConstraint);

        return constraints;
    }

    /// <summary>
    /// After TWO_STEP's second click, point 2 is held on a segment from point 1 to 20 units
    /// straight above it. Before that, the first two points share the "Global" plane, which keeps
    /// the first leg flat.
    /// </summary>
    private List<ScpPositionConstraint> Get2StepStairPreviewPositionConstraint(bool hasPlacedSecondPoint)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        if (hasPlacedSecondPoint)
        {
            ScpWorldPoint wp1 = previewSegmentsPoints[1];

            ScpWorldPoint wp2 = wp1.Clone().Move(Vector3.up * 20.0f);
            ScpSegmentConstraint segmentConstraint = new ScpSegmentConstraint(wp1, wp2);
            constraints.Add(segmentConstraint);
        }
        else
        {
            Vector3 originOfGrid = ScpGridManager.GetOrCreateGrid("Global").GetOrigin();
            ScpPlaneConstraint planeConstraint = new ScpPlaneConstraint(new Plane(Vector3.up, originOfGrid));
            constraints.Add(planeConstraint);
        }

        return constraints;
    }

    /// <summary>
    /// Builds a segment through the chosen end along Cross(stair direction, up), reaching
    /// defaultWidth on each side. The side named by the preview alignment collapses to 0. In MIDDLE
    /// with CENTER it spans 10 each way (20 in total); in SIDE with LEFT, offsetLeft is 0, so it
    /// runs from the end 20 along the positive direction only.
    /// </summary>
    private List<ScpPositionConstraint> GetWidthPointPreviewPositionConstraints()
    {
        ScpWorldPoint closestWP = PickStairWPForWidthPlacement();

        var (wpStart, wpEnd) = GetStairPreviewStartAndEndWP();

        Vector3 mainSegmentDir = wpEnd.GetWorldPosition() - wpStart.GetWorldPosition();
        mainSegmentDir = Vector3.Cross(mainSegmentDir.normalized, Vector3.up);
        var dirNormalizedFromStart = mainSegmentDir.normalized;

        float defaultWidth = stairWidthMode == EStairWidthMode.MIDDLE ? 10.0f : 20.0f;
        EStairSegmentAlignmentMode alignmentMode = ComputeStairPreviewAlignmentMode();
        float offsetRight = alignmentMode == EStairSegmentAlignmentMode.RIGHT ? 0.0f : defaultWidth;
        float offsetLeft = alignmentMode == EStairSegmentAlignmentMode.LEFT ? 0.0f : defaultWidth;

        ScpWorldPoint wpLeft = closestWP.Clone().Move(-dirNormalizedFromStart * offsetLeft);
        ScpWorldPoint wpRight = closestWP.Clone().Move(dirNormalizedFromStart * offsetRight);

        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        ScpSegmentConstraint segmentConstraint = new ScpSegmentConstraint(wpLeft, wpRight);
        constraints.Add(segmentConstraint);

        return constraints;
    }

    /// <summary>
    /// The end is point 2 in TWO_STEP, otherwise point 1.
    /// </summary>
    private (ScpWorldPoint, ScpWorldPoint) GetStairPreviewStartAndEndWP()
    {
        ScpWorldPoint wpStart = previewSegmentsPoints[0];
        ScpWorldPoint wpEnd = stairCreationMode == EStairCreationMode.TWO_STEP ? previewSegmentsPoints[2] : previewSegmentsPoints[1];
        return (wpStart, wpEnd);
    }

    /// <summary>
    /// The mouse ray is cast onto a horizontal plane at each end's own height, so ends at different
    /// heights in TWO_STEP are compared fairly. On a tie, IsLessThan fails and the end is returned.
    /// </summary>
    private ScpWorldPoint PickStairWPForWidthPlacement()
    {
        ScpWorldPoint wpPreview = widthSegmentPreview.GetPointB();
        var (wpStart, wpEnd) = GetStairPreviewStartAndEndWP();
        Vector3 startPosition = wpStart.GetWorldPosition();
        Vector3 endPosition = wpEnd.GetWorldPosition();

        // Projects this in a horizontal plane at "wp.Start" location
        Vector3 mousePosInPlane = GetAimedPointOnHorizontalPlane(startPosition, wpPreview.GetWorldPosition());
        Vector3 mousePosInPlane2 = GetAimedPointOnHorizontalPlane(endPosition, wpPreview.GetWorldPosition());

        float distanceToStart = Vector3.Distance(mousePosInPlane, startPosition);
        float distanceToEnd = Vector3.Distance(mousePosInPlane2, endPosition);


        if (distanceToStart.IsLessThan(distanceToEnd))
            return wpStart;

        return wpEnd;
    }

    /// <summary>
    /// A temporary horizontal plane through planeOrigin is the only constraint, with currentPos
    /// passed on as the current position.
    /// </summary>
    private Vector3 GetAimedPointOnHorizontalPlane(Vector3 planeOrigin, Vector3 currentPos)
    {
        ScpPlaneConstraint tmpPC = new ScpPlaneConstraint(new Plane(Vector3.up, planeOrigin));
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        constraints.Add(tmpPC);

        return ScpConstraintApplier.ApplyPositionConstraints(ray, constraints, currentPos);
    }

    #endregion // Placing a new stair
    #region Stair Utils

    /// <summary>
    /// Entities that are not stairs are ignored. Stairs get this tool's stair visuals and the
    /// requested gizmo mode.
    /// </summary>
    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpStair stair = entity as ScpStair;
        if (stair == null)
            return;
        stair.InitializeGizmo(this, stairToolParams.stairVisualParams, gizmoMode);
    }


    #endregion //Stair Util
}
