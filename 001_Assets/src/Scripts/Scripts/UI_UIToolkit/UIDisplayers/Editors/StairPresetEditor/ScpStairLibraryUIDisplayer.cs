/*
 * Lists every stair preset in the stair preset library as rows in a scroll view, and adds a button
 * that appends a new preset to the library. Each RefreshUI deletes the old rows and clones the row
 * template once per preset. It marks the row matching the stored selection and wires each row's
 * click to onStairPresetSelected. In ScpStairPresetEditor that event stores the selection and
 * calls RefreshUI, so a click or a new preset rebuilds this list with the right row highlighted.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpStairLibraryUIDisplayer : ScpUIElement
{
    // Inspector
    private Button createNewPresetButton;
    private ScrollView presetListScrollView;

    /// <summary>
    /// Cloned once per stair preset; the clone is the root of that row.
    /// </summary>
    private VisualTreeAsset stairPresetUIElementTemplate;

    // Data
    private ScpStairPreset selectedStairPreset;

    /// <summary>
    /// Raised when a row is clicked or a preset is created; its value at build time is what each
    /// row receives.
    /// </summary>
    public Action<ScpStairPreset> onStairPresetSelected;

    // UI Elements
    const string CREATE_NEW_PRESET_BUTTON_NAME = "AddStairPreset_Button";
    const string PRESET_LIST_SCROLL_VIEW_NAME = "StairPresets_ScrollView";

    /// <summary>
    /// Only records the preset; rows change on the next RefreshUI.
    /// </summary>
    public void SetSelectedStairPreset(ScpStairPreset stairPreset)
    {
        this.selectedStairPreset = stairPreset;
    }

    /// <summary>
    /// Rows from the last rebuild, held so they can be deleted before new ones are made.
    /// </summary>
    List<ScpStairPresetUIElement> stairPresetUIElements = new List<ScpStairPresetUIElement>();

    public ScpStairLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset stairPresetUIElementTemplate) : base(rootElement)
    {
        this.stairPresetUIElementTemplate = stairPresetUIElementTemplate;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        this.createNewPresetButton = FindVisualElement<Button>(CREATE_NEW_PRESET_BUTTON_NAME);
        this.presetListScrollView  = FindVisualElement<ScrollView>(PRESET_LIST_SCROLL_VIEW_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        this.createNewPresetButton.clickable.clicked += OnCreateNewPresetButtonClick;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        this.createNewPresetButton.clickable.clicked -= OnCreateNewPresetButtonClick;
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        RefreshStairPresetUIElements();
    }

    private void ClearStairPresetUIElements()
    {
        // Deleting each row before clearing the scroll view removes rows and their visual children
        // together.
        foreach (ScpStairPresetUIElement stairPresetUIElement in stairPresetUIElements)
        {
            stairPresetUIElement.Delete();
        }

        this.stairPresetUIElements?.Clear();
        this.presetListScrollView?.Clear();
    }

    private void RefreshStairPresetUIElements()
    {
        // Skips the rebuild until FindUIReferences has found the scroll view.
        if (this.presetListScrollView == null)
        {
            return;
        }

        ClearStairPresetUIElements();

        ScpStairPresetLib stairLib = ScpLibManager.GetLibOfType<ScpStairPresetLib>();

        List<ScpStairPreset> presets = stairLib.GetStairPresets();

        foreach (ScpStairPreset preset in presets)
        {
            CreateStairPresetUIElement(preset);
        }
    }

    private void CreateStairPresetUIElement(ScpStairPreset stairPreset)
    {
        // Instantiate the template for the UI Element
        VisualElement stairPresetUIElementTemplateClone = this.stairPresetUIElementTemplate.CloneTree();

        // Instantiate the display
        this.presetListScrollView.Add(stairPresetUIElementTemplateClone);

        // Initialize stair preset UI Element
        bool isSelected = this.selectedStairPreset == stairPreset;
        // The flag comes from == against the stored selection; with no selection every row is
        // unmarked.
        ScpStairPresetUIElement stairPresetUIElement = new ScpStairPresetUIElement(stairPresetUIElementTemplateClone, stairPreset, isSelected);
        stairPresetUIElement.Initialize();
        this.stairPresetUIElements.Add(stairPresetUIElement);
        // Combines the handler as it is now, so handlers attached after this point miss existing
        // rows until the next rebuild.
        stairPresetUIElement.onStairPresetSelected += this.onStairPresetSelected;
        stairPresetUIElement.RefreshUI();
    }

    private void OnCreateNewPresetButtonClick()
    {
        ScpStairPresetLib stairLib = ScpLibManager.GetLibOfType<ScpStairPresetLib>();

        // One above what GetMaxID returns, e.g. 12 gives 13.
        int nextID = stairLib.GetMaxID() + 1;

        // Create new stair preset
        ScpStairPreset newPreset = new ScpStairPreset(
            nextID, 
            "New Stair Preset", 
            "New Stair Preset", 
            new List<int>(),
            22, 
            ScpStair.DEFAULT_STEP_HEIGHT, 
            -1f);

        // Only added to the library here; the list picks it up when the selection event triggers a
        // refresh.
        stairLib.AddLibElement(newPreset);

        // Fire stair Preset selected, because the stair preset editor will directly select the new stair Preset
        onStairPresetSelected?.Invoke(newPreset);
    }
}
