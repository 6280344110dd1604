/*
 * Builds the main library's folder tree from the loaded data libraries on each RefreshLibrary.
 * Surface fillings, composite designs and stair presets are sorted into design-category folders
 * under an "All Assets" root. Roof and column presets go directly into the root, and design items
 * go into the folder for category 10. One dictionary keyed by category ID is shared by every step,
 * so items of different kinds in the same category land in one folder. Clicking an asset starts
 * its creation tool.
 */
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

public class ScpMainLibrary : ScpAssetLibrary
{
    public ScpMainLibrary() : base()
    {
        // Marks this library as the MAIN_LIBRARY type, and the library manager presumably looks
        // libraries up by this type.
        libraryType = EAssetLibraryType.MAIN_LIBRARY;
    }

    public override void RefreshLibrary()
    {
        base.RefreshLibrary();

        // Create the root folder
        ScpLibraryFolder rootFolder = new ScpLibraryFolder(this, () => null, "All Assets");

        // Create design category folders
        Dictionary<int, ScpLibraryFolder> designCategoryFolders = new Dictionary<int, ScpLibraryFolder>();

        // Add filling params
        AddFillingParamAssets(rootFolder, false, designCategoryFolders); // Floors
        AddFillingParamAssets(rootFolder, true, designCategoryFolders); // Walls

        // Add Composite Designs
        AddCompositeDesigns(rootFolder, designCategoryFolders);

        // Add Stair Presets
        AddStairPresetAssets(rootFolder, designCategoryFolders);
        // Roof and column presets take no category and go straight into the root folder.
        AddRoofPresetAssets(rootFolder);
        AddColumnPresetAssets(rootFolder);

        // Get or create the folder of category 10 for design items
        ScpLibraryFolder mediasFolder = GetCorrespondingFolder(rootFolder, 10, null, designCategoryFolders);
        
        // Add Design Items 
        AddDesignItemAssets(mediasFolder, designCategoryFolders);
    }

    /// <summary>
    /// Works in three steps: category 9 maps to currentFolder itself, a known category returns its
    /// cached folder, and any other category creates a child folder, caches it and returns it. Null
    /// is returned only when currentFolder is null.
    /// </summary>
    private ScpLibraryFolder GetCorrespondingFolder(ScpLibraryFolder currentFolder,
        int categoryID,
        Sprite previewSprite,
        Dictionary<int, ScpLibraryFolder> packFolders)
    {
        if (currentFolder == null)
            return null;

        // Category 9 always stays in the current folder
        if (categoryID == 9)
            return currentFolder;

        // If the folder has already been created, return it
        if (packFolders.ContainsKey(categoryID))
            return packFolders[categoryID];

        // Otherwise create a new pack folder
        // Design categories
        string folderName = GetFolderNameFromCategoryID(categoryID);

        // The lambda captures the sprite as it was now, so the folder keeps the preview of the
        // first item that created it.
        ScpLibraryFolder newFolder = new ScpLibraryFolder(currentFolder, () => previewSprite, folderName);

        // The folder is cached and attached to its parent, so later callers with the same ID get
        // this same instance.
        packFolders.Add(categoryID, newFolder);
        currentFolder.AddChildrenElement(newFolder);

        return newFolder;
    }

    /// <summary>
    /// Returns "Unknown Category" and logs a warning in three cases: no category library, no
    /// category with this ID, or an empty or null name.
    /// </summary>
    private string GetFolderNameFromCategoryID(int categoryID)
    {
        ScpDesignCategoryLib designCategoryLib = ScpLibManager.GetDesignCategoryLib();
        if (designCategoryLib == null)
        {
            ScpLog.Warning($"designCategoryLib is null, cannot get folder name from category ID: {categoryID}");
            return "Unknown Category";
        }
        
        ScpDesignCategory designCategory = designCategoryLib.GetDesignCategoryByID(categoryID);
        if (designCategory == null)
        {
            ScpLog.Warning($"designCategory is null for category ID: {categoryID}");
            return "Unknown Category";
        }
        
        string folderName = designCategory.GetDesignCategoryName();
        if (string.IsNullOrEmpty(folderName))
        {
            ScpLog.Warning($"Folder name is empty for category ID: {categoryID}");
            return "Unknown Category";
        }
        
        return folderName;
    }

    private void AddFillingParamAssets(ScpLibraryFolder folder, bool forWalls, Dictionary<int, ScpLibraryFolder> packFolders)
    {
        foreach (var fillingParam in ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParams())
        {
            // Skip if wrong usage
            if (forWalls && !fillingParam.IsUsableOnWalls() || !forWalls && !fillingParam.IsUsableOnFloors())
                continue;

            ELibraryAssetType libraryAssetType = forWalls ? ELibraryAssetType.WALL_FILLING_PARAM : ELibraryAssetType.FLOOR_FILLING_PARAM;
            // One asset is made for each category ID. A filling in two categories appears in both
            // folders, and one with no IDs appears nowhere.
            foreach (int categoryID in fillingParam.GetDesignCategoryIDs())
            {
                Sprite previewSprite = fillingParam.GetPreviewSprite(
                    libraryAssetType == ELibraryAssetType.WALL_FILLING_PARAM,
                    libraryAssetType == ELibraryAssetType.FLOOR_FILLING_PARAM);

                ScpLibraryFolder correspondingFolder = GetCorrespondingFolder(folder, categoryID, previewSprite, packFolders);

                // The folder is null only when the root is null, so in practice every category
                // reaches creation.
                if (correspondingFolder != null)
                    CreateFillingParamAsset(fillingParam, correspondingFolder, libraryAssetType);
            }
        }
    }

    private void CreateFillingParamAsset(ScpSurfaceFillingParam fillingParam, 
        ScpLibraryFolder folder, 
        ELibraryAssetType libraryAssetType)
    {
        // Check preview sprite
        bool forWalls = libraryAssetType == ELibraryAssetType.WALL_FILLING_PARAM;
        bool forFloors = libraryAssetType == ELibraryAssetType.FLOOR_FILLING_PARAM;
        Sprite previewSprite = fillingParam.GetPreviewSprite(forWalls, forFloors);
        // Fillings without a preview for this surface are skipped. Their category folder may
        // already have been created above and can stay empty.
        if (previewSprite == null)
            return;

        // Create library asset
        _ = new ScpFillingParamLibraryAsset(folder, fillingParam, libraryAssetType);
    }

    private void AddCompositeDesigns(ScpLibraryFolder folder, Dictionary<int, ScpLibraryFolder> packFolders)
    {
        foreach (var designKeyInfos in ScpLibManager.GetCompositeDesignLib().GetCompositeDesigns())
        {
            // Both previews are checked once for each design.
            bool isDoor = designKeyInfos.GetPreviewSprite(ECompositeDesignPreviewType.DOOR) != null;
            bool isWindow = designKeyInfos.GetPreviewSprite(ECompositeDesignPreviewType.WINDOW) != null;
            
            foreach (int categoryID in designKeyInfos.GetDesignCategoryIDs())
            {
                // Create visual : preview sprite
                Sprite previewSprite = isDoor ? 
                    designKeyInfos.GetPreviewSprite(ECompositeDesignPreviewType.DOOR) :
                    isWindow ? 
                    designKeyInfos.GetPreviewSprite(ECompositeDesignPreviewType.WINDOW) : null;

                ScpLibraryFolder correspondingFolder = GetCorrespondingFolder(folder, categoryID, previewSprite, packFolders);
                
                if (correspondingFolder != null)
                {
                    // Any design without a door preview, including one with no previews at all, is
                    // filed as a window design.
                    ELibraryAssetType libraryAssetType = isDoor ? ELibraryAssetType.DOOR_COMPOSITE_DESIGN : ELibraryAssetType.WINDOW_COMPOSITE_DESIGN;
                    CreateCompositeDesignAsset(designKeyInfos, correspondingFolder, libraryAssetType);
                }
            }
        }
    }

    private void CreateCompositeDesignAsset(ScpCompositeDesignKeyInfos compositeDesign, 
        ScpLibraryFolder folder, 
        ELibraryAssetType libraryAssetType)
    {
        // Create library asset
        _ = new ScpCompositeDesignLibraryAsset(folder, compositeDesign, libraryAssetType);
    }

    private void AddStairPresetAssets(ScpLibraryFolder folder, Dictionary<int, ScpLibraryFolder> packFolders)
    {
        foreach (var stairPreset in ScpLibManager.GetLibOfType<ScpStairPresetLib>().GetStairPresets())
        {
            foreach (int categoryID in stairPreset.GetDesignCategoryIDs())
            {
                // Stair presets get no preview check, so presets without a preview are still
                // listed.
                Sprite previewSprite = stairPreset.GetPreviewSprite();

                ScpLibraryFolder correspondingFolder = GetCorrespondingFolder(folder, categoryID, previewSprite, packFolders);

                if (correspondingFolder != null)
                    CreateStairPresetAsset(stairPreset, correspondingFolder);
            }
        }
    }

    private void CreateStairPresetAsset(ScpStairPreset stairPreset, 
        ScpLibraryFolder folder)
    {
        ELibraryAssetType libraryAssetType = ELibraryAssetType.STAIR_PRESET;

        // Create library asset
        _ = new ScpStairPresetLibraryAsset(folder, stairPreset, libraryAssetType);
    }

    private void AddRoofPresetAssets(ScpLibraryFolder folder)
    {
        foreach (var roofPreset in ScpLibManager.GetLibOfType<ScpRoofPresetLib>().GetRoofPresets())
        {
            // One asset per roof preset in the root, with no category handling.
            CreateRoofPresetAsset(roofPreset, folder);
        }
    }

    private void CreateRoofPresetAsset(ScpRoofPreset roofPreset, 
        ScpLibraryFolder folder)
    {
        // Check preview sprite
        if (roofPreset.GetPreviewSprite() == null)
            return;

        ELibraryAssetType libraryAssetType = ELibraryAssetType.ROOF_PRESET;

        // Create library asset
        _ = new ScpRoofPresetLibraryAsset(folder, roofPreset, libraryAssetType);
    }

    private void AddDesignItemAssets(ScpLibraryFolder folder, Dictionary<int, ScpLibraryFolder> packFolders)
    {
        foreach (ScpDesignItem designItem in ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElements().ConvertToChildList<ScpLibElement, ScpDesignItem>()) {
            foreach (int categoryID in designItem.GetDesignCategoryIDs()) {
                // Create pack folder if not existing

                ScpLibraryFolder correspondingFolder = GetOrCreateDesignCategoryFolder(categoryID, packFolders, folder, designItem);
                
                if (correspondingFolder != null)
                    CreateDesignItemAsset(designItem, correspondingFolder);
            }
        }
    }

    /// <summary>
    /// Looks up the shared dictionary first, so categories created by earlier steps are reused
    /// wherever they sit. An unknown category ID returns null, and the item is then skipped.
    /// Category 9 gets no special case here.
    /// </summary>
    private ScpLibraryFolder GetOrCreateDesignCategoryFolder(int categoryID, Dictionary<int, ScpLibraryFolder> designCategoryFolders, ScpLibraryFolder parentFolder, ScpDesignItem designItem)
    {
        if (designCategoryFolders.ContainsKey(categoryID))
            return designCategoryFolders[categoryID];
        
        ScpDesignCategory designCategory = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(categoryID);
        if (designCategory == null)
            return null;
        
        // The folder's preview getter is bound to this first item and is read each time it is
        // shown.
        ScpLibraryFolder newCategoryFolder = new ScpLibraryFolder(parentFolder, designItem.GetPreviewSprite, designCategory.GetDesignCategoryName());
        designCategoryFolders.Add(categoryID, newCategoryFolder);
        
        return newCategoryFolder;
    }

    private void CreateDesignItemAsset(ScpDesignItem designItem, ScpLibraryFolder folder)
    {
        // Check preview sprite
        if (designItem.GetPreviewSprite() == null)
            return;

        ELibraryAssetType libraryAssetType = ELibraryAssetType.DESIGN_ITEM;
        
        // Create library asset
        _ = new ScpDesignItemLibraryAsset(folder, designItem, libraryAssetType);
    }

    private void AddColumnPresetAssets(ScpLibraryFolder folder)
    {
        // Column presets are converted from generic library elements and placed in the root folder
        // without categories.
        foreach (ScpSimpleColumnPreset columnPreset in ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElements().ConvertToChildList<ScpLibElement, ScpSimpleColumnPreset>()) {
            CreateColumnPresetAsset(columnPreset, folder);
        }
    }

    private void CreateColumnPresetAsset(ScpSimpleColumnPreset columnPreset, ScpLibraryFolder folder)
    {
        // Check preview sprite
        if (columnPreset.GetPreviewSprite() == null)
            return;

        ELibraryAssetType libraryAssetType = ELibraryAssetType.COLUMN_PRESET;

        // Create library asset
        _ = new ScpColumnPresetLibraryAsset(folder, columnPreset, libraryAssetType);
    }

    public override void OnLibraryAssetClicked(ScpLibraryAsset libraryAsset)
    {
        base.OnLibraryAssetClicked(libraryAsset);
        // The base handling runs first, then the asset starts its own creation tool.
        libraryAsset.StartCreatingNewAsset();
    }
}
