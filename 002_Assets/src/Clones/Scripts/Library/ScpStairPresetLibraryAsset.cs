using UnityEngine;

/// <summary>
/// Library entry wrapping a stair preset. Dropping it on a stair applies the preset to that stair.
/// </summary>
public class ScpStairPresetLibraryAsset : ScpLibraryAsset {
    
    private ScpStairPreset stairPreset;
    
    public ScpStairPreset GetStairPreset() { return stairPreset; }
    public void SetStairPreset(ScpStairPreset stairPreset) { this.stairPreset = stairPreset; }

    //Returns null if nothing is found
    public override IScpEntity GetDroppableEntityUnderMouse() { 
        return RayCastingHelper.GetComponentUnderMouse<ScpStair>(-65);
    }

    //Returns true if action was done
    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        if (entity is ScpStair stair) {
            //Change the current tool to the correct tool
            ScpStairTool currentStairTool = ScpToolManager.GetRef()?.GetToolOfType(EToolName.STAIR) as ScpStairTool;
            //Change the stair preset for future entities
            stair.SetStairPreset(stairPreset, true);
            // The stair tool is also pointed at this preset so stairs created afterwards use it.
            // This is skipped if the tool manager or stair tool is missing.
            currentStairTool?.SetStairPresetID(stairPreset.GetElementID());
            // Records the change with the undo/redo history.
            ScpUndoRedoManager.ActionDone(false);
            return true;
        }
        return false;
    }

    //Used when Ctrl-CLicking on the asset to create a new entity with it
    public override void StartCreatingNewAsset() {
        //Change the current tool to the correct tool
        ScpStairTool stairTool = ScpToolManager.GetRef().GetToolOfType(EToolName.STAIR) as ScpStairTool;
        //Change the stair preset for future entities
        stairTool?.SetStairPresetID(stairPreset.GetElementID());
        // The preset ID is set before creation starts so the new entity is built with this preset.
        stairTool?.StartCreatingEntity();
    }
    
    /// <summary>
    /// The preset's element ID doubles as the asset ID. stairPreset is dereferenced before the body
    /// runs, so it must not be null.
    /// </summary>
    public ScpStairPresetLibraryAsset(ScpLibraryFolder parentFolder, ScpStairPreset stairPreset, ELibraryAssetType libraryAssetType) : base(parentFolder, stairPreset.GetPreviewSprite, stairPreset.GetElementName, libraryAssetType, stairPreset.GetElementID()) {
        this.stairPreset = stairPreset;
        
    }
    
}
