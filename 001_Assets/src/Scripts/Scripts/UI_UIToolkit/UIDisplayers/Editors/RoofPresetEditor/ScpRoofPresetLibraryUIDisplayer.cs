/*
 * Lists every roof preset in the roof preset library as rows in a scroll view, and adds a button
 * that creates a new preset. RefreshUI deletes all existing rows and builds one
 * ScpRoofPresetUIElement per preset from a cloned template. The row equal to the stored selection
 * is highlighted, and each row's click is forwarded to onRoofPresetSelected. SetSelectedRoofPreset
 * only stores the selection, so the highlight moves on the next RefreshUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpRoofPresetLibraryUIDisplayer : ScpUIElement
{
    // Inspector
    private Button createNewPresetButton;
    private ScrollView presetListScrollView;

    /// <summary>
    /// Cloned once per row; each clone becomes the root of one ScpRoofPresetUIElement.
    /// </summary>
    private VisualTreeAsset roofPresetUIElementTemplate;

    // Data
    private ScpRoofPreset selectedRoofPreset;

    /// <summary>
    /// Raised with a clicked row's preset or with a newly created preset.
    /// </summary>
    public Action<ScpRoofPreset> onRoofPresetSelected;

    // UI Elements
    const string CREATE_NEW_PRESET_BUTTON_NAME = "AddRoofPreset_Button";
    const string PRESET_LIST_SCROLL_VIEW_NAME = "RoofPresets_ScrollView";

    /// <summary>
    /// Stores only; the list shows the new highlight after the next RefreshUI.
    /// </summary>
    public void SetSelectedRoofPreset(ScpRoofPreset roofPreset)
    {
        this.selectedRoofPreset = roofPreset;
    }

    /// <summary>
    /// Rows built by the last refresh, kept so each can be deleted before the list is rebuilt.
    /// </summary>
    List<ScpRoofPresetUIElement> roofPresetUIElements = new List<ScpRoofPresetUIElement>();

    public ScpRoofPresetLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset roofPresetUIElementTemplate) : base(rootElement)
    {
        this.roofPresetUIElementTemplate = roofPresetUIElementTemplate;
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

        RefreshRoofPresetUIElements();
    }

    private void ClearRoofPresetUIElements()
    {
        // Rows are deleted first, then both the row list and the scroll view's children are
        // cleared, so the two stay in step.
        foreach (ScpRoofPresetUIElement roofPresetUIElement in roofPresetUIElements)
        {
            roofPresetUIElement.Delete();
        }

        this.roofPresetUIElements?.Clear();
        this.presetListScrollView?.Clear();
    }

    private void RefreshRoofPresetUIElements()
    {
        // Until FindUIReferences has found the scroll view there is nowhere to put rows, so
        // nothing is built.
        if (this.presetListScrollView == null)
        {
            return;
        }

        ClearRoofPresetUIElements();

        ScpRoofPresetLib roofLib = ScpLibManager.GetLibOfType<ScpRoofPresetLib>();

        List<ScpRoofPreset> presets = roofLib.GetRoofPresets();

        foreach (ScpRoofPreset preset in presets)
        {
            CreateRoofPresetUIElement(preset);
        }
    }

    private void CreateRoofPresetUIElement(ScpRoofPreset roofPreset)
    {
        // Instantiate the template for the UI Element
        VisualElement roofPresetUIElementTemplateClone = this.roofPresetUIElementTemplate.CloneTree();

        // Instantiate the display
        this.presetListScrollView.Add(roofPresetUIElementTemplateClone);

        // Initialize roof preset UI Element
        bool isSelected = this.selectedRoofPreset == roofPreset;
        // The row gets the flag computed just above with ==, so only the preset matching the
        // stored selection is marked; a null selection marks none.
        ScpRoofPresetUIElement roofPresetUIElement = new ScpRoofPresetUIElement(roofPresetUIElementTemplateClone, roofPreset, isSelected);
        roofPresetUIElement.Initialize();
        this.roofPresetUIElements.Add(roofPresetUIElement);
        // The handler's current value is combined into the row, so handlers added to this
        // displayer later reach the rows only after the next rebuild.
        roofPresetUIElement.onRoofPresetSelected += this.onRoofPresetSelected;
        roofPresetUIElement.RefreshUI();
    }

    private void OnCreateNewPresetButtonClick()
    {
        ScpRoofPresetLib roofLib = ScpLibManager.GetLibOfType<ScpRoofPresetLib>();

        // The new ID is one above what GetMaxID returns; a highest ID of 7 gives the new preset 8.
        int nextID = roofLib.GetMaxID() + 1;

        // Create new roof preset
        ScpRoofPreset newPreset = new ScpRoofPreset(
            nextID, 
            "New Roof Preset", 
            "New Roof Preset", 
            new List<int>(),
            -1,
            0,
            -1,
            -1,
            0.05f);

        // Added to the library only; this method does not rebuild the list.
        roofLib.AddLibElement(newPreset);

        // Fire roof Preset selected, because the roof preset editor will directly select the new roof Preset
        onRoofPresetSelected?.Invoke(newPreset);
    }
}
