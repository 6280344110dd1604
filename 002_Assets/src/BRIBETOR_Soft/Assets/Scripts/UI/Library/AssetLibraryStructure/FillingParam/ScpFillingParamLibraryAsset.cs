/*
 * Offers a surface filling for walls or floors in the asset library. When dropped, it applies to a
 * wall or a floor under the mouse, as long as the filling allows that surface. It then sets both
 * faces of the target and the matching tool's defaults, and records an undo point. Clicking it
 * starts wall or floor creation, chosen by the asset type fixed at construction.
 */
using UnityEngine;

public class ScpFillingParamLibraryAsset : ScpLibraryAsset
{
    private ScpSurfaceFillingParam fillingParam = null;

    public ScpSurfaceFillingParam GetFillingParam() { return fillingParam; }
    public void SetFillingParam(ScpSurfaceFillingParam fillingParam) { this.fillingParam = fillingParam; }

    public override IScpEntity GetDroppableEntityUnderMouse() {
        // The search order gives walls priority. A filling usable on both surfaces returns a wall
        // whenever one is under the mouse, and floors are searched only when no wall was found.
        IScpEntity droppableEntity = null;

        // Check walls first
        if (fillingParam.IsUsableOnWalls())
            droppableEntity = RayCastingHelper.GetComponentUnderMouse<ScpWall>(-65);

        if (droppableEntity != null)
            return droppableEntity;
        
        // Then check floors
        if (fillingParam.IsUsableOnFloors())
            droppableEntity = RayCastingHelper.GetComponentUnderMouse<ScpFloorObject>(-65);
        
        return droppableEntity;
    }

    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        // Check if it's a wall first
        if (entity is ScpWall wall && fillingParam.IsUsableOnWalls()) {
            return TryDroppingAssetOnWall(wall);
        }
        
        // Then check if it's a floor
        if (entity is ScpFloorObject floor && fillingParam.IsUsableOnFloors()) {
            return TryDroppingAssetOnFloor(floor);
        }
        
        // Refused for entities that are neither walls nor floors, and for targets the filling does
        // not allow.
        return false;
    }

    private bool TryDroppingAssetOnWall(ScpWall wall) {
        if (wall == null)
            return false;

        // The same filling is applied to both faces of the wall.
        wall.SetForwardSurfaceFillingParam(fillingParam);
        wall.SetBackwardSurfaceFillingParam(fillingParam);

        // The manager and the tool are both null-conditional. Dropping still succeeds without a
        // wall tool, and only the defaults are skipped.
        var manager = ScpToolManager.GetRef();
        var wallTool = manager?.GetToolOfType(EToolName.WALL) as ScpWallTool;
        wallTool?.SetForwardSurfaceFillingParamID(fillingParam.GetElementID());
        wallTool?.SetBackwardSurfaceFillingParamID(fillingParam.GetElementID());
        ScpUndoRedoManager.ActionDone();
        return true;
    }

    private bool TryDroppingAssetOnFloor(ScpFloorObject floor) {
        if (floor == null)
            return false;

        // The top and bottom faces both receive the same filling.
        floor.SetTopSurfaceFillingParam(fillingParam);
        floor.SetBottomSurfaceFillingParam(fillingParam);

        var manager = ScpToolManager.GetRef();
        var floorTool = manager?.GetToolOfType(EToolName.FLOOR) as ScpFloorObjectTool;
        floorTool?.SetTopSurfaceFillingParamID(fillingParam.GetElementID());
        floorTool?.SetBottomSurfaceFillingParamID(fillingParam.GetElementID());
        // The undo point is recorded after the floor and the tool defaults have changed.
        ScpUndoRedoManager.ActionDone();
        return true;
    }

    public override void StartCreatingNewAsset()
    {
        // Every type other than WALL_FILLING_PARAM, including FLOOR_FILLING_PARAM, starts floor
        // creation.
        if (GetAssetType() == ELibraryAssetType.WALL_FILLING_PARAM) {
            StartCreatingWallFromAsset();
        } else {
            StartCreatingFloorFromAsset();
        }
    }

    private void StartCreatingWallFromAsset()
    {
        var manager = ScpToolManager.GetRef();
        var wallTool = manager?.GetToolOfType(EToolName.WALL) as ScpWallTool;
        // The defaults for both faces are set before creation starts, so the new wall uses this
        // filling.
        wallTool?.SetForwardSurfaceFillingParamID(fillingParam.GetElementID());
        wallTool?.SetBackwardSurfaceFillingParamID(fillingParam.GetElementID());

        if (wallTool == null)
            return;

        wallTool.StartCreatingEntity();
    }

    private void StartCreatingFloorFromAsset()
    {
        var manager = ScpToolManager.GetRef();
        var floorTool = manager?.GetToolOfType(EToolName.FLOOR) as ScpFloorObjectTool;
        // Both face defaults are set here, and floor creation is started only when the floor tool
        // exists.
        floorTool?.SetTopSurfaceFillingParamID(fillingParam.GetElementID());
        floorTool?.SetBottomSurfaceFillingParamID(fillingParam.GetElementID());

        if (floorTool == null)
            return;

        floorTool.StartCreatingEntity();
    }

    /// <summary>
    /// The preview lambda passes two flags taken from the asset type. For WALL_FILLING_PARAM it
    /// passes (true, false), and for FLOOR_FILLING_PARAM (false, true). The name and the ID are
    /// bound now, so fillingParam must not be null.
    /// </summary>
    public ScpFillingParamLibraryAsset(ScpLibraryFolder parentFolder, 
        ScpSurfaceFillingParam fillingParam, 
        ELibraryAssetType libraryAssetType) : base(
            parentFolder: parentFolder,
            getPreviewSprite: () => fillingParam?.GetPreviewSprite(libraryAssetType == ELibraryAssetType.WALL_FILLING_PARAM, libraryAssetType == ELibraryAssetType.FLOOR_FILLING_PARAM),
            getName: fillingParam.GetElementName,
            assetType: libraryAssetType,
            assetID: fillingParam.GetElementID())
    {
        this.fillingParam = fillingParam;
    }
}
