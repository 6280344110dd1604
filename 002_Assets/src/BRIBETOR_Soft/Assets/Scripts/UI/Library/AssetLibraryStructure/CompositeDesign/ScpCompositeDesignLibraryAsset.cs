/*
 * Offers a composite door or window design in the asset library. The asset type chosen at
 * construction decides whether the door or the window preview is used, and which creation mode a
 * click starts. Dropping it onto a surface opening under the mouse sets that opening's frame
 * design and the opening tool's default design ID.
 */
using UnityEngine;

public class ScpCompositeDesignLibraryAsset : ScpLibraryAsset
{
    private ScpCompositeDesignKeyInfos compositeDesign = null;

    public ScpCompositeDesignKeyInfos GetCompositeDesign() { return compositeDesign; }
    public void SetCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign) { this.compositeDesign = compositeDesign; }

    public override IScpEntity GetDroppableEntityUnderMouse() {
        return RayCastingHelper.GetComponentUnderMouse<ScpSurfaceOpening>(-65);
    }

    public override bool TryDroppingAssetOnEntity(IScpEntity entity) {
        // The pattern match both checks the type and casts. Any other entity, or null, is refused.
        if (entity is not ScpSurfaceOpening surfaceOpening)
            return false;

        // The tool lookup is null-conditional at each step, so a missing manager or tool still
        // lets the drop succeed.
        surfaceOpening.SetFrameCompositeDesign(compositeDesign);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.OPENING) as ScpSurfaceOpeningTool)
                     ?.SetFrameOpeningID(compositeDesign.GetCompositeDesignID());
        // An undo point is recorded after the opening and the tool default have changed.
        ScpUndoRedoManager.ActionDone();
        return true;
    }

    public override void StartCreatingNewAsset()
    {
        var surfaceOpeningTool = ScpToolManager.GetRef()?.GetToolOfType(EToolName.OPENING) as ScpSurfaceOpeningTool;

        surfaceOpeningTool?.SetFrameOpeningID(compositeDesign.GetCompositeDesignID());
        // Any type other than DOOR_COMPOSITE_DESIGN starts window creation.
        if (GetAssetType() == ELibraryAssetType.DOOR_COMPOSITE_DESIGN)
            surfaceOpeningTool?.StartCreatingDoor();
        else
            surfaceOpeningTool?.StartCreatingWindow();
    }

    /// <summary>
    /// The preview lambda is evaluated on each call and picks the DOOR or the WINDOW preview from
    /// the asset type. The name and the ID are bound now, so compositeDesign must not be null.
    /// </summary>
    public ScpCompositeDesignLibraryAsset(ScpLibraryFolder parentFolder, 
        ScpCompositeDesignKeyInfos compositeDesign, 
        ELibraryAssetType libraryAssetType) : base(
            parentFolder: parentFolder,
            getPreviewSprite: () => compositeDesign?.GetPreviewSprite(libraryAssetType == ELibraryAssetType.DOOR_COMPOSITE_DESIGN ? ECompositeDesignPreviewType.DOOR : ECompositeDesignPreviewType.WINDOW),
            getName: compositeDesign.GetCompositeDesignName,
            assetType: libraryAssetType,
            assetID: compositeDesign.GetCompositeDesignID())
    {
        this.compositeDesign = compositeDesign;
    }
}
