/*
 * Offers a column preset in the asset library. Dropping it onto a free column under the mouse
 * applies the preset to that column. Clicking it starts the free column tool with this preset. In
 * both cases the tool's current preset ID is set, so later columns use this preset too.
 */
using UnityEngine;
public class ScpColumnPresetLibraryAsset : ScpLibraryAsset
{
    private ScpSimpleColumnPreset columnPreset = null;

    public ScpSimpleColumnPreset GetColumnPreset() { return columnPreset; }
    public void SetColumnPreset(ScpSimpleColumnPreset columnPreset) { this.columnPreset = columnPreset; }

    public override IScpEntity GetDroppableEntityUnderMouse() {
        // Only free columns can receive a dropped column preset.
        return RayCastingHelper.GetComponentUnderMouse<ScpFreeColumn>(-65);
    }

    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        if (entity is not ScpFreeColumn)
            return false;

        ScpFreeColumn freeColumn = (ScpFreeColumn)entity;

        // The column is changed first, then the tool default. The undo point is recorded last,
        // after both changes.
        freeColumn.SetColumnPreset(columnPreset);
        (ScpToolManager.GetRef().GetToolOfType(EToolName.FREE_COLUMN) as ScpFreeColumnTool)
                     ?.SetCurrentColumnPresetID(columnPreset.GetElementID());

        ScpUndoRedoManager.ActionDone();
        return true;
    }

    public override void StartCreatingNewAsset()
    {
        var freeColumnTool = ScpToolManager.GetRef().GetToolOfType(EToolName.FREE_COLUMN) as ScpFreeColumnTool;

        // The ID is set through a null-conditional call. Creation then starts only if the tool
        // exists and is a ScpFreeColumnTool.
        freeColumnTool?.SetCurrentColumnPresetID(columnPreset.GetElementID());

        if (freeColumnTool == null)
            return;

        freeColumnTool.StartCreatingEntity();
    }

    /// <summary>
    /// The preview and the name are read later through method groups, but the ID is read now.
    /// columnPreset must not be null.
    /// </summary>
    public ScpColumnPresetLibraryAsset(ScpLibraryFolder parentFolder,
        ScpSimpleColumnPreset columnPreset,
        ELibraryAssetType libraryAssetType) : base(
            parentFolder: parentFolder,
            getPreviewSprite: columnPreset.GetPreviewSprite,
            getName: columnPreset.GetElementName,
            assetType: libraryAssetType,
            columnPreset.GetElementID())
    {
        this.columnPreset = columnPreset;
    }
}
