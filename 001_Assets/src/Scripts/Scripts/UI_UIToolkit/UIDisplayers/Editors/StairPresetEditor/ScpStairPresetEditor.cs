/*
 * Runs the stair preset editor screen, joining a preset list, a detail inspector and a 3D preview
 * stair built from the selected preset. Picking or creating a preset in the list calls
 * OnStairPresetSelected, which gives the preset to both child panels and refreshes. Inspector
 * edits call back through onRefreshUI into RefreshUI. Each RefreshUI refreshes both panels, then
 * deletes and rebuilds the preview. The retake-screenshot button captures that preview to a PNG
 * under Assets/Resources, and the save button writes the whole stair preset library.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpStairPresetEditor : ScpUIDisplayer
{
    /// <summary>
    /// Null until a preset is picked or created; while null no preview is built.
    /// </summary>
    private ScpStairPreset selectedStairPreset;

    /// <summary>
    /// Handed to the list displayer, which clones it once per preset row.
    /// </summary>
    [SerializeField]
    private VisualTreeAsset stairPresetUIElementTemplate;

    // Stairs
    private ScpStair stairPreview;

    // Inspector
    [SerializeField] 
    private ScpScreenShotter stairScreenshotter;
    private Button saveButton;
    /// <summary>
    /// Found by name in FindUIReferences and returned by GetVisualElementsToHide.
    /// </summary>
    private VisualElement rootElement;
    private ScpStairLibraryUIDisplayer stairLibraryUIDisplayer;
    private ScpStairPresetInspector stairPresetInspector;

    // UI Elements
    const string ROOT_ELEMENT_NAME              = "StairPresetEditor";
    const string SAVE_BUTTON_NAME               = "SaveStairPresetLib_Button";
    const string STAIR_LIBRARY_UI_DISPLAYER_NAME= "StairPresetLibrary";
    const string STAIR_PRESET_INSPECTOR_NAME    = "StairPresetInspector";

    public override VisualElement[] GetVisualElementsToHide()
    {
        return new VisualElement[1] { rootElement };
    }

    /// <summary>
    /// Unity calls OnValidate in the editor; it tags this displayer as the stair editor.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.STAIR_EDITOR);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        this.saveButton = FindVisualElement<Button>(SAVE_BUTTON_NAME);

        this.rootElement = FindVisualElement(ROOT_ELEMENT_NAME);

        // Both child panels are created and wired here, each handler attached before its
        // Initialize call.
        this.stairLibraryUIDisplayer = new ScpStairLibraryUIDisplayer(FindVisualElement(STAIR_LIBRARY_UI_DISPLAYER_NAME), stairPresetUIElementTemplate);
        this.stairLibraryUIDisplayer.onStairPresetSelected += this.OnStairPresetSelected;
        this.stairLibraryUIDisplayer.Initialize();
        
        this.stairPresetInspector = new ScpStairPresetInspector(FindVisualElement(STAIR_PRESET_INSPECTOR_NAME));
        // Inspector edits lead back to RefreshUI, which rebuilds the preview from the edited
        // preset.
        this.stairPresetInspector.onRefreshUI += this.RefreshUI;
        this.stairPresetInspector.onRetakeScreenshotButtonPressed += this.TakeScreenshot;
        this.stairPresetInspector.Initialize();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        this.saveButton.clicked += this.SaveButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();

        this.saveButton.clicked -= this.SaveButtonClicked;
    }

    public override void Close()
    {
        // The preview stair is deleted before closing so it does not outlive the screen.
        this.DeleteStairPreview();
        base.Close();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        this.stairLibraryUIDisplayer.RefreshUI();
        this.stairPresetInspector.RefreshUI();

        // Runs on every refresh, so the preview is deleted and rebuilt even when only the list
        // changed.
        CreateStairFromPreset(selectedStairPreset);
    }

    //==========================================================================
    #region Preset actions

    public void OnStairPresetSelected(ScpStairPreset stairPreset)
    {
        this.selectedStairPreset = stairPreset;
        // Both panels get the same preset before the refresh, so list highlight, inspector and
        // preview agree.
        this.stairLibraryUIDisplayer.SetSelectedStairPreset(stairPreset);
        this.stairPresetInspector.SetSelectedStairPreset(stairPreset);
        RefreshUI();
    }

    #endregion

    //==========================================================================
    #region Stair preview

    private void DeleteStairPreview()
    {
        if (this.stairPreview != null)
        {
            this.stairPreview.Delete();
            this.stairPreview = null;
        }
    }

    private void CreateStairFromPreset(ScpStairPreset preset)
    {
        if (this.stairPreview != null)
        {
            DeleteStairPreview();
        }

        if (preset == null)
        {
            return;
        }

        // The ?. skips the call when GetRef returns null; the flag is set before the stair is
        // created.
        TileMeshBuilder.GetRef()?.SetShouldReverseTriangles(true);

        ScpStairCreationParams stairCreationParams = GetStairCreationParams(preset);

        this.stairPreview = ScpStair.Create(null, null, stairCreationParams, -1, true);
    }

    private ScpStairCreationParams GetStairCreationParams(ScpStairPreset stairPreset)
    {
        // The preview segment runs from the origin to (4, 2, 0): a 4-unit run along X rising 2
        // units.
        float stairLength = 4f;
        float stairHeight = 2f;

        ScpWorldPoint startWorldPoint = ScpWorldPoint.CreateWorld(null, Vector3.zero, null, null, -1, true);
        ScpWorldPoint endWorldPoint   = ScpWorldPoint.CreateWorld(null, new Vector3(stairLength, stairHeight, 0f), null, null, -1, true);

        Scp3DSegment stairSegment = Scp3DSegment.Create(null, startWorldPoint, endWorldPoint, null, true, -1, true);

        // The remaining arguments are fixed; default(EStairSegmentAlignmentMode) is the enum's
        // zero-valued member.
        return new ScpStairCreationParams(
            stairPreset,
            stairSegment,
            2f,
            0f,
            0,
            default(EStairSegmentAlignmentMode));
    }

    #endregion

    //==========================================================================
    #region Buttons

    private void SaveButtonClicked()
    {
        // Saves the whole library, not only the selected preset.
        ScpStairPresetLib stairLib = ScpLibManager.GetLibOfType<ScpStairPresetLib>();
        stairLib.SaveLib();
    }

    private void TakeScreenshot()
    {
        // A preview exists only after a refresh with a non-null selection, so this check also
        // keeps selectedStairPreset non-null below.
        if (this.stairPreview == null)
        {
            return;
        }

        if (this.stairScreenshotter == null)
        {
            throw new Exception("Stair screenshotter is null");
        }

        // For a resources path of Stairs/Preview_5 this gives
        // Assets/Resources/Stairs/Preview_5.png.
        string filePath = this.selectedStairPreset.GetPreviewTexturePathFromResources() + ".png";

        string fullPath = "Assets/Resources/" + filePath;

        // Captured at 400 by 400 pixels.
        this.stairScreenshotter.CaptureScreenshot(fullPath, "Default", Vector2Int.one, new Vector2Int(400, 400), true, false);

        // Refreshing afterwards rebuilds the panels and the preview.
        this.RefreshUI();
    }

    #endregion

    //==========================================================================
}
