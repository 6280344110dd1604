/*
 * Drives an editor screen for column presets. It builds a library list and an inspector as child
 * UI elements, and rebuilds a 3D preview column for the current selection in the scene. Picking a
 * preset in the list goes through OnColumnPresetSelected into the stored selection, both children
 * and a full RefreshUI, which redraws the list, the inspector and the preview. Screenshots of the
 * preview are written as PNG files under Assets/Resources, either for the selection or, in a
 * coroutine, for every preset that has no preview sprite yet. Saving writes the whole column
 * preset library.
 */
using System.Collections;
using System.Collections.Generic;
using ByteCobra.Miscellaneous;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpColumnPresetEditor : ScpUIDisplayer
{
    /// <summary>
    /// Current selection, used by the preview, the single-screenshot path and every RefreshUI
    /// rebuild; null until a preset is picked in the list.
    /// </summary>
    private ScpSimpleColumnPreset selectedColumnPreset;
    
    [SerializeField] private VisualTreeAsset columnPresetUIElementTemplate;
    
    /// <summary>
    /// The one preview column in the scene; at most one exists, because creating a new one always
    /// deletes the previous one first.
    /// </summary>
    private ScpSimpleColumn _columnPreview;
    [SerializeField] private ScpScreenShotter columnPresetScreenshotter;
   
    private Button _saveButton;
    private Button _takeAllMissingScreenshotsButton;

    private VisualElement rootElement;
    private ScpColumnPresetLibraryUIDisplayer columnPresetLibraryUIDisplayer;
    private ScpColumnPresetInspector columnPresetInspector;

    private const string ROOT_ELEMENT_NAME = "ColumnPresetEditor";
    private const string SAVE_BUTTON_NAME = "SaveColumnPresetLib_Button";
    private const string TAKE_ALL_MISSING_SCREENSHOTS_BUTTON_NAME = "TakeAllMissingColumnPresetScreenshots_Button";
    private const string LIBRARY_UI_DISPLAYER_NAME = "ColumnPresetLibrary";
    private const string INSPECTOR_NAME = "ColumnPresetInspector";

    /// <summary>
    /// Only the root is returned, so hiding the editor hides its whole subtree; the value is null
    /// until FindUIReferences has run.
    /// </summary>
    public override VisualElement[] GetVisualElementsToHide()
    {
        return new[]
        {
            rootElement
        };
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when the script loads or an inspector value changes, so
    /// the displayer type stays set on the serialized component.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.COLUMN_PRESET_EDITOR);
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
        rootElement = FindVisualElement(ROOT_ELEMENT_NAME);

        columnPresetLibraryUIDisplayer =
            new ScpColumnPresetLibraryUIDisplayer(FindVisualElement(LIBRARY_UI_DISPLAYER_NAME),
                columnPresetUIElementTemplate);
        {
            // The handler is attached before Initialize runs, so anything the list raises during
            // its own initialization already reaches this editor.
            columnPresetLibraryUIDisplayer.onColumnPresetSelected += OnColumnPresetSelected;
            columnPresetLibraryUIDisplayer.Initialize();
        }
        
        columnPresetInspector = new ScpColumnPresetInspector(FindVisualElement(INSPECTOR_NAME));

        {
            // A rename in the inspector triggers this editor's full RefreshUI, so the list labels
            // are redrawn with the new name too.
            columnPresetInspector.onRefreshUI += RefreshUI;
            columnPresetInspector.onRetakeScreenshotButtonPressed += TakeScreenshotOfSelected;
            columnPresetInspector.Initialize();
        }
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        // UnbindInteractions removes exactly these handlers; the two methods must stay paired, or
        // a button fires its handler twice after a rebind.
        _saveButton.clicked += SaveButtonClicked;
        _takeAllMissingScreenshotsButton.clicked += TakeAllMissingScreenshotsButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        
        _saveButton.clicked -= SaveButtonClicked;
        _takeAllMissingScreenshotsButton.clicked -= TakeAllMissingScreenshotsButtonClicked;
    }

    public override void Close()
    {
        // The preview is removed before the base close, so no column is left in the scene after
        // the editor closes.
        DeleteColumnPresetPreview();
        base.Close();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        columnPresetLibraryUIDisplayer.RefreshUI();
        columnPresetInspector.RefreshUI();
        // Every refresh deletes the preview and builds it again from the selection; with no
        // selection it is only deleted.
        CreateColumnPresetFromPreset(selectedColumnPreset);
    }

    #region Column Preset Library

    private void OnColumnPresetSelected(ScpSimpleColumnPreset columnPreset)
    {
        selectedColumnPreset = columnPreset;
        columnPresetLibraryUIDisplayer.SetSelectedColumnPreset(columnPreset);
        columnPresetInspector.SetSelectedColumnPreset(columnPreset);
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
    ScpSimpleColumnPresetLib columnPresetLib = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>();

    foreach (ScpLibElement element in columnPresetLib.GetLibElements())
    {
        ScpSimpleColumnPreset columnPreset = element as ScpSimpleColumnPreset;
        // Presets that already have a preview sprite are skipped, so running the batch again only
        // fills in the gaps.
        if (columnPreset.GetPreviewSprite() == null)
        {
            CreateColumnPresetFromPreset(columnPreset);
            // The capture waits for two frame ends, so the column created just above has been
            // through rendering before it is read.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // TakeScreenshot ends with RefreshUI, which puts the preview back to the selected
            // preset; the next loop pass replaces it again.
            TakeScreenshot(columnPreset);
            yield return new WaitForEndOfFrame();
        }
    }

    // A final refresh redraws the list and inspector with the new sprites and restores the preview
    // of the selection.
    RefreshUI();
}
    #endregion

    #region ColumnPreset preview

    private void DeleteColumnPresetPreview()
    {
        if (_columnPreview != null)
        {
            _columnPreview.Delete();
            _columnPreview = null;
        }
    }

    private void CreateColumnPresetFromPreset(ScpSimpleColumnPreset columnPreset)
    {
        if (_columnPreview != null)
        {
            DeleteColumnPresetPreview();
        }

        // With a null preset the scene is left without a preview, and TakeScreenshot then returns
        // without capturing.
        if (columnPreset == null) return;

        // The shared mesh builder is switched to reversed triangles before the column is built
        // from the preset.
        TileMeshBuilder.GetRef().SetShouldReverseTriangles(true);

        _columnPreview = ScpSimpleColumn.Create(null, null, columnPreset, Scp3DSegment.CreateEmpty(null, null, Vector3.zero, Vector3.one),
            new ScpSimpleColumnInstanceParams(-1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f,
                EColumnPlacementMode.FREE_COMPOSITE_DESIGN), -1, true);
    }

    #endregion
    

    #region Saving
     private void SaveButtonClicked()
    {
        // The whole library is saved, not just the selected preset.
        ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().SaveLib();
    }
    #endregion


    #region Take screenshots

    private void TakeScreenshotOfSelected()
    {
        // With nothing selected, the retake button does nothing.
        if (selectedColumnPreset == null) return;
        TakeScreenshot(selectedColumnPreset);
    }

    private void TakeScreenshot(ScpSimpleColumnPreset columnPreset)
    {
        // With no preview there is nothing to capture, so the call returns quietly; only a missing
        // screenshotter reference raises an exception.
        if (_columnPreview == null) return;
        if (columnPresetScreenshotter == null)
        {
            throw new System.Exception("ColumnPreset screenshotter is null");
        }

        string columnPresetTexturePathFromResources = columnPreset.GetPreviewTexturePathFromResources();
        {
            columnPresetTexturePathFromResources += ".png";
        }

        // Example: a resources path "Previews/Col" becomes "Assets/Resources/Previews/Col.png", a
        // path relative to the project.
        string fullPath = $"Assets/Resources/{columnPresetTexturePathFromResources}";
        
        columnPresetScreenshotter.CaptureScreenshot(fullPath, "Default", new Vector2Int(1,1), new Vector2Int(400,400), true);
        
        // The refresh reloads the list and inspector so the new image can show, and rebuilds the
        // preview from the selection.
        RefreshUI();
    }
    #endregion
}
