/*
 * Drives interactive wall drawing. StartCreatingEntity spawns an unregistered preview wall with
 * both points at the mouse. UpdateWallCreationPreview then moves it every frame, snapping it
 * unless Ctrl is held. The first left click fixes point A and keeps the port it snapped to. The
 * second click calls EndCreatingEntity, which builds a registered wall from the preview, links
 * both end ports, records an undo step, and then either chains a new preview from point B or stops
 * and asks the floor tool for an automatic floor. The methods share the preview, the first-point
 * flag, both link ports and a cached snapping object, which must be reset whenever the preview is
 * replaced.
 */
using ByteCobra.Logging;
using System.Collections.Generic;
using UnityEngine;

public class ScpWallTool : ScpTool
{
    /// <summary>
    /// Set by SetProperties; its wallVisualParams are used for every gizmo this tool sets up.
    /// </summary>
    private ScpWallToolParams wallToolParams;

    public const int DEFAULT_FORWARD_FILLING_PARAM_ID = 21;
    public const int DEFAULT_SIDE_FILLING_PARAM_ID = 21;

    /// <summary>
    /// These IDs are looked up in the surface filling library for the preview and for every wall
    /// this tool builds.
    /// </summary>
    private int forwardSurfaceFillingParamID = DEFAULT_FORWARD_FILLING_PARAM_ID;
    private int backwardSurfaceFillingParamID = DEFAULT_FORWARD_FILLING_PARAM_ID;
    private int sideSurfaceFillingParamID = DEFAULT_SIDE_FILLING_PARAM_ID;

    /// <summary>
    /// The in-progress wall. It is created with shouldRegisterEntity false and is null when no
    /// creation is under way or after a chain ends.
    /// </summary>
    private ScpWall wallPreview;
    /// <summary>
    /// The port that point A snapped to on the first click; it is linked to the new wall's point A
    /// when the wall is finished.
    /// </summary>
    private ScpPositionLinkPort wallPreviewFirstLinkPort;
    /// <summary>
    /// The port the moving point is snapped to in the current frame, or null if there is none.
    /// </summary>
    private ScpPositionLinkPort wallPreviewLinkPort;
    private bool hasCreatedFirstWallPoint;

    /// <summary>
    /// Cleared only when the end of a new wall links to a wall with the same parent, which ends the
    /// chain.
    /// </summary>
    private bool shouldContinueCreatingWalls = true;


    public override ScpToolParams GetToolParams()
    {
        return wallToolParams;
    }

    public int GetForwardSurfaceFillingParamID() { return forwardSurfaceFillingParamID; }
    public void SetForwardSurfaceFillingParamID(int newForwardSurfaceFillingParamID) {
        forwardSurfaceFillingParamID = newForwardSurfaceFillingParamID;
        // Reapplies the fillings to the preview so the change shows at once; this does nothing
        // when there is no preview.
        UpdateWallPreviewSurfaceFillingParams();
    }
    public int GetBackwardSurfaceFillingParamID() { return backwardSurfaceFillingParamID; }
    public void SetBackwardSurfaceFillingParamID(int newBackwardSurfaceFillingParamID) {
        backwardSurfaceFillingParamID = newBackwardSurfaceFillingParamID;
        UpdateWallPreviewSurfaceFillingParams();
    }

    /// <summary>
    /// Looks up all three IDs again on every call, not just the one that changed.
    /// </summary>
    private void UpdateWallPreviewSurfaceFillingParams() {
        if (wallPreview == null) return;
        ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
        ScpSurfaceFillingParam forwardSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(forwardSurfaceFillingParamID);
        ScpSurfaceFillingParam backwardSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(backwardSurfaceFillingParamID);
        ScpSurfaceFillingParam sideSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(sideSurfaceFillingParamID);
        wallPreview.SetForwardSurfaceFillingParam(forwardSurfaceFillingParam);
        wallPreview.SetBackwardSurfaceFillingParam(backwardSurfaceFillingParam);
        wallPreview.SetSideSurfaceFillingParam(sideSurfaceFillingParam);
    }


    //++++++++++++++++++++++++//
    // Snapping + Link Ports //
    //++++++++++++++++++++++//

    private ScpSnappingSettings wallPreviewSnappingSettings = null;
    /// <summary>
    /// Built lazily from the current preview and started on its point A. Settings left over from an
    /// earlier preview would snap against that wall, so every path that replaces the preview resets
    /// this cache first.
    /// </summary>
    private ScpSnappingSettings GetWallPreviewSnappingSettings() {
        if (wallPreviewSnappingSettings == null) {
            wallPreviewSnappingSettings = ScpWallGizmo.GetWallPointSnappingSettings(wallPreview);
            wallPreviewSnappingSettings.OnStartModification(wallPreview.GetWallBaseSegment().GetPointA());
        }
        return wallPreviewSnappingSettings;
    }

    private void ResetWallPreviewSnappingSettings() {
        wallPreviewSnappingSettings = null;
    }


    //+++++++++++//
    // Overrides //
    //+++++++++//

    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> libAssetTypesList = new List<ELibraryAssetType>();
        libAssetTypesList.Add(ELibraryAssetType.WALL_FILLING_PARAM);
        return libAssetTypesList;
    }

    /// <summary>
    /// Runs the base update first, then moves the preview to follow the mouse each frame.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateWallCreationPreview();
    }


    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        ScpWallToolParams newParams = toolParams as ScpWallToolParams;
        // A params object of the wrong type logs an error and stops the tool, and wallToolParams
        // keeps its old value.
        if (newParams == null) {
            Log.Error("The tool params should be of type ScpWallToolParams", true);
            StopTool();
            return;
        }
        this.wallToolParams = newParams;
    }

    public override void InitializeTool()
    {
        base.InitializeTool();
        // The null-conditional call skips setup when no gizmos manager exists.
        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void BindInputs()
    {
        base.BindInputs();
        // Left click is bound in three contexts: the tool and multi-selection contexts select
        // walls, and the creation context places wall points.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => { return TrySelectMBEntityUnderMouse<ScpWall>(true); }, false, true);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => { return TrySelectMBEntityUnderMouse<ScpWall>(false); }, false, true);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnWallCreationActionInput, false, true);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation, true, true);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, UnselectAllEntitiesOfType<ScpWall>, true, true);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, TryDeleteSelectedEntities<ScpWall>, true, true);
        // Undo is bound in any context and first steps back inside a wall creation, through
        // RevertCreationStep.
        SubscribeToInput(EInputAction.UNDO, EInputPressStep.PRESS_START, EInputContext.ANY, RevertCreationStep, true, true);
    }

    public override void StopTool()
    {
        base.StopTool();
        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);
        UnselectAllEntitiesOfType<ScpWall>();
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        base.RegisterEntity(entity);
        // Nothing to do
    }

    public override void UnregisterEntity(IScpEntity entity)
    {
        base.UnregisterEntity(entity);
        // Nothing to do
    }

    /// <summary>
    /// Returns false when nothing is being created. The snapping cache is reset before the preview
    /// is deleted because the cache was built from that preview.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity()) return false;
        ResetWallPreviewSnappingSettings();
        wallPreview.Delete();
        wallPreview = null;
        base.CancelEntityCreation();
        return true;
    }

    /// <summary>
    /// Steps back one point. If point A is fixed, it is released, so both points follow the mouse
    /// again. If no point is fixed yet, the whole creation is cancelled.
    /// </summary>
    public override bool RevertCreationStep() {
        if (!isCreatingEntity) return false;
        if (!hasCreatedFirstWallPoint) return CancelEntityCreation();
        hasCreatedFirstWallPoint = false;
        wallPreviewFirstLinkPort = null;
        return true;
    }

    /// <summary>
    /// The first click fixes point A and the second click finishes the wall; outside creation it
    /// returns false.
    /// </summary>
    private bool OnWallCreationActionInput()
    {
        if (!IsCreatingEntity()) return false;
        if (!hasCreatedFirstWallPoint)
        {
            CreateFirstWallPoint();
        }
        else
        {
            EndCreatingEntity();
        }
        return true;
    }

    private void CreateFirstWallPoint() {
        ScpWall newWall1 = null, newWall2 = null;
        // A split reported as successful returns early and leaves point A unfixed.
        if (
            TrySplittingWall(true, ref newWall1, ref newWall2)) return;
        hasCreatedFirstWallPoint = true;
        // The port snapped at this click becomes the start port. The current port is cleared so
        // that later frames snap point B on their own.
        wallPreviewFirstLinkPort = wallPreviewLinkPort;
        wallPreviewLinkPort = null;
    }

    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity()) return false;
        ResetWallPreviewSnappingSettings();
        UnselectAllEntitiesOfType<ScpWall>();
        base.StartCreatingEntity();
        shouldContinueCreatingWalls = true;
        hasCreatedFirstWallPoint = false;
        // The first placement uses the horizontal plane at y = 0. Later frames use a plane through
        // the grid origin.
        Vector3 mouseWorldPos = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));
        wallPreview = CreateEmptyWallPreview(mouseWorldPos);
        wallPreview.GetGizmo().UpdateGizmos();
        return true;
    }

    private void UpdateWallCreationPreview()
    {
        if (!IsCreatingEntity() || wallPreview == null) return;
        // The grid named "Global" is created if it does not exist yet.
        Vector3 gridOrigin = ScpGridManager.GetOrCreateGrid("Global").GetOrigin();
        Vector3 mouseWorldPos = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, gridOrigin));
        ISnappingTarget newSnappingPort = null;
        // Holding Ctrl skips snapping, so newSnappingPort stays null and no port is linked at that
        // end.
        if (!InputManager.GetRef().GetInputActionHoldState(EInputAction.CTRL))
            GetWallPreviewSnappingSettings().ApplySnapping(null, ref mouseWorldPos, out newSnappingPort);
        // A snap target that is not a ScpPositionLinkPort becomes null here.
        wallPreviewLinkPort = newSnappingPort as ScpPositionLinkPort;
        // Before the first click both points follow the mouse, giving a zero-length wall with no
        // mesh planned. After it, only B moves and the mesh is re-planned.
        if (!hasCreatedFirstWallPoint) wallPreview.GetWallBaseSegment().GetPointA().SetWorldPosition(mouseWorldPos);
        wallPreview.GetWallBaseSegment().GetPointB().SetWorldPosition(mouseWorldPos);
        if (hasCreatedFirstWallPoint) wallPreview.PlanMeshGeneration();
        wallPreview.GetGizmo()?.UpdateGizmos();
    }
    public override bool EndCreatingEntity()
    {
        ResetWallPreviewSnappingSettings();
        base.EndCreatingEntity();
        if (wallPreview == null) return false;

        // Unity's Vector3 == treats very close points as equal. A second click on the same snapped
        // spot as A therefore deletes the preview and returns true without building a wall.
        if (wallPreview.GetWallBaseSegment().GetPointAWorldPosition() == wallPreview.GetWallBaseSegment().GetPointBWorldPosition()) {
            wallPreview.Delete();
            wallPreview = null;
            return true;
        }

        ScpWall newWall1 = null, newWall2 = null;
        TrySplittingWall(false, ref newWall1, ref newWall2);

        // The preview is passed to ScpWall.Create along with fresh params built from the current
        // filling IDs over the preview's segment.
        ScpWall newWall = CompleteWallCreation(wallPreview);
        // Linking ports :
        if (wallPreviewFirstLinkPort != null)
        {
            // A successful link runs InstantModify so the wall adopts the linked position.
            ScpEntityLinkPort myLink = newWall.GetEntityLinksPort("wall_base_segment_point_a");
            ScpEntityLink2 createdLink = ScpPortLinkerManager.TryLinkingPorts(myLink, wallPreviewFirstLinkPort);
            if (createdLink != null) newWall.InstantModify();// Snapping and modifying
        }
        if (wallPreviewLinkPort != null)
        {
            ScpEntityLinkPort myLink = newWall.GetEntityLinksPort("wall_base_segment_point_b");
            ScpEntityLink2 createdLink = ScpPortLinkerManager.TryLinkingPorts(myLink, wallPreviewLinkPort);
            if (createdLink != null) newWall.InstantModify();// Snapping and modifying
            ScpWall otherWall = wallPreviewLinkPort.GetPortHolderEntity() as ScpWall;
            // The chain continues unless a link was made to a wall that has the same parent as the
            // new wall. For example, ending on empty ground or on a non-wall port continues the
            // chain, while closing onto a wall of the same parent stops it.
            shouldContinueCreatingWalls = createdLink == null || otherWall == null || (otherWall.GetParentEntity() != newWall.GetParentEntity());
        }
        // Recorded after the wall is built and both links are tried.
        ScpUndoRedoManager.ActionDone();
        // End
        if (shouldContinueCreatingWalls) CreateNextWall();
        else {
            wallPreview = null;
            // Both null-conditionals tolerate a missing tool manager or floor tool.
            ScpFloorObjectTool floorObjectTool = ScpToolManager.GetRef()?.GetToolOfType(EToolName.FLOOR) as ScpFloorObjectTool;
            floorObjectTool?.TryCreatingAutoFloorFromCreatedWall(newWall);
        }
        // Holding Shift starts a new wall; the guard at the top of StartCreatingEntity ignores the
        // call if creation is already active.
        if (InputManager.GetRef().GetInputActionHoldState(EInputAction.SHIFT)) StartCreatingEntity();
        return true;
    }

    private void CreateNextWall()
    {
        // The old preview is kept because StartCreatingEntity replaces wallPreview, and its point
        // B and port are still needed.
        ScpWall endWallPreview = wallPreview;
        StartCreatingEntity();
        // Starting a new wall is like going to the first point again, with point a at point b of the wall preview
        Vector3 nextStartPointWorldPos = endWallPreview.GetWallBaseSegment().GetPointBWorldPosition();
        wallPreview.GetWallBaseSegment().EditPointA(nextStartPointWorldPos, true);
        // Posing the previous wall's point-B port as the current snap lets CreateFirstWallPoint
        // store it as the start port, so the two walls are linked when the new one is finished.
        wallPreviewLinkPort = endWallPreview.GetEntityLinksPort("wall_base_segment_point_b") as ScpPositionLinkPort;
        CreateFirstWallPoint();
    }

    /// <summary>
    /// Backward and side IDs default to -1. Both thicknesses are 0.15, the height is the wall
    /// default and the seed is -1.
    /// </summary>
    private ScpWallParams GetWallParams(Scp3DSegment wallBaseSegment, int newForwardSurfaceFillingParamID, int newBackwardSurfaceFillingParamID = -1, int newSideSurfaceFillingParamID = -1)
    {
        ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
        ScpSurfaceFillingParam wallForwardSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(newForwardSurfaceFillingParamID);
        ScpSurfaceFillingParam wallBackwardSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(newBackwardSurfaceFillingParamID);
        ScpSurfaceFillingParam wallSideSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(newSideSurfaceFillingParamID);
        float wallPositiveThickness = 0.15f;
        float wallNegativeThickness = 0.15f;
        float wallHeight = ScpWall.DEFAULT_WALL_HEIGHT;

        return new ScpWallParams(-1, wallBaseSegment, wallPositiveThickness, wallNegativeThickness, wallHeight,
            wallForwardSurfaceFillingParam, wallBackwardSurfaceFillingParam, wallSideSurfaceFillingParam);
    }

    /// <summary>
    /// Both points start at the same position, so the wall has zero length until the mouse moves.
    /// </summary>
    public ScpWall CreateEmptyWallPreview(Vector3 pos)
    {
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(pos);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(pos);
        Scp3DSegment baseSegment = Scp3DSegment.Create(null, pointA, pointB);
        return CreateWallPreviewFromSegment(baseSegment);
    }
    public ScpWall CreateWallPreviewFromSegment(Scp3DSegment segment)
    {
        // A preview is not registered and gets passive gizmos.
        ScpWall newWall = ScpWall.Create(null, ScpLevelManager.GetCurrentBuildingFloor(), GetWallParams(segment, forwardSurfaceFillingParamID, backwardSurfaceFillingParamID, sideSurfaceFillingParamID), shouldRegisterEntity: false);
        newWall.SetIsCreationPreview(true);
        newWall.SetIsPreview(true);
        newWall.InitializeGizmos(wallToolParams.wallVisualParams, this, EGizmoMode.PASSIVE);
        return newWall;
    }

    public ScpWall CompleteWallCreation(ScpWall wallPreview)
    {
        // Unlike the preview, the result is registered, selected and given its mesh right away.
        ScpWall wall = ScpWall.Create(wallPreview, ScpLevelManager.GetCurrentBuildingFloor(), GetWallParams(wallPreview.GetWallBaseSegment(), forwardSurfaceFillingParamID, backwardSurfaceFillingParamID, sideSurfaceFillingParamID));
        wall.SetIsCreationPreview(false);
        wall.SetIsPreview(false);
        RegisterEntity(wall);
        SelectEntity(wall);
        wall.GenerateWallMesh();
        return wall;
    }

    //+++++++++//
    // Merging //
    //+++++++//

    public bool TrySplittingWall(bool splitOnPointA, ref ScpWall newWall1, ref ScpWall newWall2) {
        return false;
    }


    //+++++++++++//
    // Gizmos //
    //+++++++++//

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        // Entities that are not walls are ignored.
        ScpWall wall = entity as ScpWall;
        if (wall == null) return;
        wall.InitializeGizmos(wallToolParams.wallVisualParams, this, gizmoMode);
    }
}
