/*
 * Offers a design item (prop) in the asset library. Dropping it onto a props instance under the
 * mouse sets that instance's design item. Clicking it sets the props tool's current item and
 * starts placing a new one.
 */
using UnityEngine;

public class ScpDesignItemLibraryAsset : ScpLibraryAsset
{
    private ScpDesignItem designItem = null;

    public ScpDesignItem GetDesignItem() { return designItem; }
    public void SetDesignItem(ScpDesignItem designItem) { this.designItem = designItem; }

    public override IScpEntity GetDroppableEntityUnderMouse() {
        return RayCastingHelper.GetComponentUnderMouse<ScpPropsInstance>(-65);
    }

    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        // The as-cast gives null for any other entity type, and the drop is then refused.
        ScpPropsInstance propsInstance = entity as ScpPropsInstance;
        if (propsInstance == null)
            return false;

        propsInstance.SetDesignItem(designItem);
        // GetRef's result is used without a null check here.
        var manager = ScpToolManager.GetRef();
        (manager.GetToolOfType(EToolName.PROPS) as ScpPropsTool)?.SetCurrentDesignItemID(designItem.GetElementID());
        ScpUndoRedoManager.ActionDone();
        return true;
    }

    public override void StartCreatingNewAsset()
    {
        var manager = ScpToolManager.GetRef();

        var propTool = manager.GetToolOfType(EToolName.PROPS) as ScpPropsTool;
        // The item ID is set before the null check through a null-conditional call. Creation runs
        // only when the props tool exists.
        propTool?.SetCurrentDesignItemID(designItem.GetElementID());

        if (propTool == null)
            return;

        propTool.StartCreatingEntity();
    }

    /// <summary>
    /// The ID is read during construction, so designItem must not be null.
    /// </summary>
    public ScpDesignItemLibraryAsset(ScpLibraryFolder parentFolder, 
        ScpDesignItem designItem, 
        ELibraryAssetType libraryAssetType) : base(
            parentFolder: parentFolder,
            getPreviewSprite: designItem.GetPreviewSprite,
            getName: designItem.GetElementName,
            assetType: libraryAssetType,
            assetID: designItem.GetElementID())
    {
        this.designItem = designItem;
    }
}
