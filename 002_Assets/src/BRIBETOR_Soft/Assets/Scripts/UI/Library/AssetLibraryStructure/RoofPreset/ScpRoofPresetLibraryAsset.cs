/*
 * Offers a roof preset in the asset library. Dropping it onto a roof under the mouse applies the
 * preset and sets the roof tool's default preset. Clicking it sets that default and starts roof
 * creation.
 */
using UnityEngine;

public class ScpRoofPresetLibraryAsset : ScpLibraryAsset
{
    private ScpRoofPreset roofPreset = null;

    public ScpRoofPreset GetRoofPreset() { return roofPreset; }
    public void SetRoofPreset(ScpRoofPreset roofPreset) { this.roofPreset = roofPreset; }

    public override IScpEntity GetDroppableEntityUnderMouse() {
        return RayCastingHelper.GetComponentUnderMouse<ScpRoof>(-65);
    }

    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        // Any entity other than a roof is refused, and nothing changes.
        if (entity is not ScpRoof roof)
            return false;

        // The roof is updated first, then the tool default. The undo point is recorded after both.
        roof.SetRoofPreset(roofPreset, true);
        (ScpToolManager.GetRef().GetToolOfType(EToolName.ROOF) as ScpRoofTool)
                     ?.SetCurrentRoofPresetId(roofPreset.GetElementID());

        ScpUndoRedoManager.ActionDone();
        return true;
    }

    public override void StartCreatingNewAsset()
    {
        var roofTool = ScpToolManager.GetRef().GetToolOfType(EToolName.ROOF) as ScpRoofTool;

        // The default is set through a null-conditional call. Creation starts only when a roof
        // tool exists.
        roofTool?.SetCurrentRoofPresetId(roofPreset.GetElementID());

        if (roofTool == null)
            return;

        roofTool.StartCreatingEntity();
    }

    /// <summary>
    /// The ID is read while calling the base constructor, so roofPreset must not be null.
    /// </summary>
    public ScpRoofPresetLibraryAsset(ScpLibraryFolder parentFolder,
        ScpRoofPreset roofPreset,
        ELibraryAssetType libraryAssetType) : base(
            parentFolder: parentFolder,
            getPreviewSprite: roofPreset.GetPreviewSprite,
            getName: roofPreset.GetElementName,
            assetType: libraryAssetType,
            roofPreset.GetElementID())
    {
        this.roofPreset = roofPreset;
    }
}
