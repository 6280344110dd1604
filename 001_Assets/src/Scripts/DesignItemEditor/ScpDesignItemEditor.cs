/*
 * Drives an editor screen for design items. It builds a library list and an inspector as child
 * elements, spawns a 3D preview of the selection, writes PNG screenshots under Assets/Resources
 * and saves the whole design item library. It also imports prefabs: every .prefab file directly in
 * Assets/Resources/Designs/ToImport becomes a new library item with the next free ID, and the file
 * is moved to Designs/Imported. Selection goes from the list through OnDesignItemSelected into
 * both children and a full RefreshUI, which also shows the import button only while such files
 * exist. The preview is given a size whose largest component is 1.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ByteCobra.Logging;
using ByteCobra.Miscellaneous;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpDesignItemEditor : ScpUIDisplayer
{
    /// <summary>
    /// Used for the preview, the single-screenshot path and every refresh; null until an item is
    /// picked.
    /// </summary>
    private ScpDesignItem selectedDesignItem;
    
    [SerializeField] private VisualTreeAsset designItemUIElementTemplate;
   
    /// <summary>
    /// The one preview object in the scene; creating a new one always deletes the previous one
    /// first.
    /// </summary>
    private ScpDesignItemSpawner _designItemSpawner;
    [SerializeField] private ScpScreenShotter designItemScreenshotter;
    
    private Button _saveButton;
    private Button _takeAllMissingScreenshotsButton;
    private Button _importAllDesignItemsButton;
    
    private VisualElement rootElement;
    private ScpDesignItemLibraryUIDisplayer designItemLibraryUIDisplayer;
    private ScpDesignItemInspector designItemInspector;

    private const string ROOT_ELEMENT_NAME = "DesignItemEditor";
    private const string SAVE_BUTTON_NAME = "SaveDesignItemLib_Button";
    private const string TAKE_ALL_MISSING_SCREENSHOTS_BUTTON_NAME = "TakeAllMissingScreenshots_Button";
    private const string IMPORT_ALL_DESIGN_ITEMS_BUTTON_NAME = "ImportAllDesignItems_Button";
    private const string LIBRARY_UI_DISPLAYER_NAME = "DesignItemLibrary";
    private const string INSPECTOR_NAME = "DesignItemInspector";

    public override VisualElement[] GetVisualElementsToHide()
    {
        return new[]
        {
            rootElement
        };
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when the script loads or an inspector value changes,
    /// which keeps the displayer type set.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.DESIGN_ITEM_EDITOR);
    }
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        _saveButton = FindVisualElement<Button>(SAVE_BUTTON_NAME);
        _takeAllMissingScreenshotsButton = FindVisualElement<Button>(TAKE_ALL_MISSING_SCREENSHOTS_BUTTON_NAME);
        _importAllDesignItemsButton = FindVisualElement<Button>(IMPORT_ALL_DESIGN_ITEMS_BUTTON_NAME);
        
        rootElement = FindVisualElement(ROOT_ELEMENT_NAME);

        designItemLibraryUIDisplayer =
            new ScpDesignItemLibraryUIDisplayer(FindVisualElement(LIBRARY_UI_DISPLAYER_NAME),
                designItemUIElementTemplate);
        {
            // The handler is attached before Initialize runs, so events raised during the list's
            // initialization already reach this editor.
            designItemLibraryUIDisplayer.onDesignItemSelected += OnDesignItemSelected;
            designItemLibraryUIDisplayer.Initialize();
        }
        
        designItemInspector = new ScpDesignItemInspector(FindVisualElement(INSPECTOR_NAME));

        {
            // A rename in the inspector causes a full refresh, so the list labels show the new
            // name as well.
            designItemInspector.onRefreshUI += RefreshUI;
            designItemInspector.onRetakeScreenshotButtonPressed += TakeScreenshotOfSelected;
            designItemInspector.Initialize();
        }
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        _saveButton.clicked += SaveButtonClicked;
        _takeAllMissingScreenshotsButton.clicked += TakeAllMissingScreenshotsButtonClicked;
        // UnbindInteractions removes exactly these three handlers; keep the two methods paired, or
        // a button fires twice after a rebind.
        _importAllDesignItemsButton.clicked += ImportAllDesignItemsButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        
        _saveButton.clicked -= SaveButtonClicked;
        _takeAllMissingScreenshotsButton.clicked -= TakeAllMissingScreenshotsButtonClicked;
        _importAllDesignItemsButton.clicked -= ImportAllDesignItemsButtonClicked;
    }

    public override void Close()
    {
        // The preview object is removed before the base close, so nothing stays in the scene.
        DeleteDesignItemPreview();
        base.Close();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        designItemLibraryUIDisplayer.RefreshUI();
        designItemInspector.RefreshUI();
        // The import folder is scanned on every refresh; the button is hidden when the folder
        // holds no .prefab files.
        _importAllDesignItemsButton.style.display =
            GetDesignItemsToImportNames().Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        // The preview is deleted and respawned on every refresh; with no selection it is only
        // deleted.
        CreateDesignItemFromPreset(selectedDesignItem);
    }

    #region Design Item Library

    private void OnDesignItemSelected(ScpDesignItem designItem)
    {
        selectedDesignItem = designItem;
        designItemLibraryUIDisplayer.SetSelectedDesignItem(designItem);
        designItemInspector.SetSelectedDesignItem(designItem);
        RefreshUI();
    }

    #endregion

    #region Screenshots
    private void TakeAllMissingScreenshotsButtonClicked()
    {
        StartCoroutine(TakeAllMissingScreenshots());
    }
    
    private IEnumerator TakeAllMissingScreenshots()
    {
        ScpDesignItemLib designItemLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();

        foreach (ScpLibElement element in designItemLib.GetLibElements())
        {
            ScpDesignItem designItem = element as ScpDesignItem;
            // Items that already have a preview sprite are skipped, so a rerun only fills in the
            // gaps.
            if (designItem.GetPreviewSprite() == null)
            {
                // Bounds are read from the prefab mesh before spawning, because GetDesiredSize
                // reads the stored bounds size when the preview is created.
                designItem.UpdateBoundsSizeFromPrefabMesh();
                designItem.UpdateRelativeBoundsCenterFromPrefabMesh();
                CreateDesignItemFromPreset(designItem);
                // Only one frame-end wait comes before the capture here.
                yield return new WaitForEndOfFrame();
                // TakeScreenshot ends with RefreshUI, which restores the selection's preview until
                // the next pass replaces it.
                TakeScreenshot(designItem);
                yield return new WaitForEndOfFrame();
            }
        }

        // A final refresh shows the new sprites and puts the selection's preview back.
        RefreshUI();
    }

    #endregion

    #region Designs Importing

    private List<string> GetDesignItemsToImportNames()
    {
        // Directory.GetFiles resolves this relative path against the process working directory;
        // the folder must exist, or it throws, and this runs on every RefreshUI.
        return GetAllFileNamesInFolder("Assets/Resources/Designs/ToImport/", ".prefab");
    }

    private void ImportAllDesignItemsButtonClicked()
    {
        // The list of names is taken once; each import then moves its file and refreshes.
        List<string> designItemsToImportNames = GetDesignItemsToImportNames();
        foreach (string designItemPrefabName in designItemsToImportNames)
        {
            ImportDesign(designItemPrefabName);
        }
    }

    private List<string> GetAllFileNamesInFolder(string folderPathFromProjectRoot, string desiredFileExtension)
    {
        List<string> allFileNamesInFolder = new List<string>();

        // Only files directly in the folder are listed; subfolders are not searched.
        foreach (string filePath in Directory.GetFiles(folderPathFromProjectRoot))
        {
            string fileName = Path.GetFileName(filePath);
            string fileExtension = Path.GetExtension(filePath);

            // The extension test is an ordinal, case-sensitive comparison, so "Chair.PREFAB" is
            // not matched; .meta files are excluded by name as well.
            if (!fileName.EndsWith(".meta") && fileExtension == desiredFileExtension)
            {
                // Example: "Chair.prefab" gives "Chair".
                string fileNameWithoutExtension = fileName.Replace(fileExtension, "");
                Log.Debug("Prefab: " + fileNameWithoutExtension);
                allFileNamesInFolder.Add(fileNameWithoutExtension);
            }
        }
        
        return allFileNamesInFolder;
    }

    private ScpDesignItem CreateDesignItemFromPrefabName(string designItemPrefabName)
    {
        // The new ID is one above the library's current maximum, e.g. 41 gives 42. Because
        // ImportDesign adds each item before the next one is created, a batch gets consecutive
        // IDs. The prefab name is passed both as the second and as the fourth argument.
        return ScpDesignItem.Create(ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetMaxID() + 1,
            designItemPrefabName, "", designItemPrefabName, new List<int>(), EScpDesignStyle.NONE, Vector3.zero,
            Vector3.one);
    }

    private void ImportDesign(string designItemPrefabName)
    {
        ScpDesignItem designItem = CreateDesignItemFromPrefabName(designItemPrefabName);
        ScpLibManager.GetLibOfType<ScpDesignItemLib>().AddLibElement(designItem);
        // Both paths are relative to Resources. If the prefab path is "Chair", the file
        // Assets/Resources/Designs/ToImport/Chair.prefab is moved to
        // Assets/Resources/Designs/Imported/Chair.prefab; File.Move throws if the source is
        // missing or the target already exists.
        string toImportPath = "Designs/ToImport/" + designItem.GetDesignPrefabPath();
        string importedPath = "Designs/Imported/" + designItem.GetDesignPrefabPath();
        File.Move("Assets/Resources/" + toImportPath + ".prefab", "Assets/Resources/" + importedPath + ".prefab");
        // Bounds are updated only after the item is in the library and its file has been moved.
        designItem.UpdateRelativeBoundsCenterFromPrefabMesh();
        designItem.UpdateBoundsSizeFromPrefabMesh();
        // Refreshing after each import also rechecks the folder, hiding the import button once it
        // is empty.
        RefreshUI();
    }

    #endregion

    #region DesignItem previews

    private void DeleteDesignItemPreview()
    {
        if (_designItemSpawner != null)
        {
            _designItemSpawner.Delete();
            _designItemSpawner = null;
        }
    }

    private void CreateDesignItemFromPreset(ScpDesignItem designItem)
    {
        if (_designItemSpawner != null)
        {
            DeleteDesignItemPreview();
        }

        // With a null item no preview exists, and TakeScreenshot then returns without capturing.
        if (designItem == null) return;

        // The shared mesh builder is switched to reversed triangles before the preview is spawned.
        TileMeshBuilder.GetRef().SetShouldReverseTriangles(true);

        // The size comes from the bounds stored on entry; the bounds update after spawning only
        // affects later calls.
        _designItemSpawner = ScpDesignItemSpawner.Create(null, null, designItem,
            ScpWorldPoint.CreateWorld(Vector3.zero, null, null,-1,false), GetDesiredSize(designItem),
            Quaternion.identity, -1, false, -1,false);
        designItem.UpdateBoundsSizeFromPrefabMesh();
        designItem.UpdateRelativeBoundsCenterFromPrefabMesh();
    }

    private Vector3 GetDesiredSize(ScpDesignItem designItem)
    {
        Vector3 designItemSize = designItem.GetBoundsSize();
        float scaleToOne = 1;
        // Scales the bounds size so that its largest component becomes 1 while keeping its
        // proportions. Example: for (2, 4, 1), y is largest, the scale is 0.25 and the result is
        // (0.5, 1, 0.25). Ties go to x when x is at least both others; when y equals z and exceeds
        // x, the z branch runs with the same value. A largest component of 0 makes the float
        // division give infinity.
        if (designItemSize.x >= designItemSize.y && designItemSize.x >= designItemSize.z)
        {
            scaleToOne = 1f / designItemSize.x;
        }
        else if (designItemSize.y > designItemSize.x && designItemSize.y > designItemSize.z)
        {
            scaleToOne = 1f / designItemSize.y;
        }
        else
        {
            scaleToOne = 1f / designItemSize.z;
        }

        return designItemSize * scaleToOne;
    }

    #endregion

    #region Saving

    private void SaveButtonClicked()
    {
        // The whole design item library is saved, not just the selection.
        ScpLibManager.GetLibOfType<ScpDesignItemLib>().SaveLib();
    }

    #endregion


    #region Take screenshots

    private void TakeScreenshotOfSelected()
    {
        // With nothing selected, the retake button does nothing.
        if (selectedDesignItem == null) return;
        TakeScreenshot(selectedDesignItem);
    }

    private void TakeScreenshot(ScpDesignItem designItem)
    {
        // With no preview there is nothing to capture, so the call returns quietly; only a missing
        // screenshotter reference throws.
        if (_designItemSpawner == null) return;
        if (designItemScreenshotter == null)
        {
            throw new System.Exception("DesignItem screenshotter is null");
        }

        string designItemTexturePathFromResources = designItem.GetPreviewTexturePathFromResources();
        {
            designItemTexturePathFromResources += ".png";
        }

        // Example: "Previews/Chair" becomes "Assets/Resources/Previews/Chair.png".
        string fullPath = $"Assets/Resources/{designItemTexturePathFromResources}";
        
        designItemScreenshotter.CaptureScreenshot(fullPath, "Default", new Vector2Int(1,1), new Vector2Int(400,400), true);
        
        // The refresh reloads the list and inspector so the new image can show, and respawns the
        // preview of the selection.
        RefreshUI();
    }

    #endregion
}
