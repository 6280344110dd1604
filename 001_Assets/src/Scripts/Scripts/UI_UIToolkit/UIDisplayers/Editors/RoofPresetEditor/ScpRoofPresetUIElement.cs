/*
 * One clickable row for a roof preset. It shows the preset's name and preview sprite, adds or
 * removes the RoofPreset_selected style class according to its selection flag, and raises
 * onRoofPresetSelected with its own preset when its button is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpRoofPresetUIElement : ScpUIElement
{
    // Data
    private ScpRoofPreset roofPreset;
    /// <summary>
    /// Set by the constructor or SetIsSelected and read by RefreshUI to choose the style class.
    /// </summary>
    private bool isSelected;

    public Action<ScpRoofPreset> onRoofPresetSelected;

    // UI Elements
    const string BUTTON_NAME = "RoofPreset_Button";
    const string LABEL_NAME = "RoofPreset_Label";
    private Button button;
    private Label label;

    const string SELECTED_STYLE = "RoofPreset_selected";

    // Actions
    public void SetIsSelected(bool isSelected)
    {
        // Refreshes at once so the style class matches the new flag.
        this.isSelected = isSelected;
        RefreshUI();
    }

    public ScpRoofPresetUIElement(VisualElement rootVisualElement , ScpRoofPreset roofPreset, bool isSelected) : base(rootVisualElement)
    {
        this.roofPreset = roofPreset;
        this.isSelected = isSelected;
    }

    public override void Initialize()
    {
        base.Initialize();
    }


    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        // Searched with Q inside this row's own root, so each cloned row finds its own button and
        // label.
        this.button = rootElement.Q<Button>(BUTTON_NAME);
        this.label  = rootElement.Q<Label>(LABEL_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        this.button.clickable.clicked += OnButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        this.button.clickable.clicked -= OnButtonClicked;
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // With no preset the row keeps the template's text and look.
        if (this.roofPreset == null)
        {
            return;
        }

        this.label.text = this.roofPreset.GetElementName();

        // Without a sprite the background is left untouched.
        if (this.roofPreset.GetPreviewSprite() != null)
        {
            this.button.style.backgroundImage = new StyleBackground(this.roofPreset.GetPreviewSprite());
        }

        if (this.isSelected)
        {
            // Adding or removing the class each refresh keeps the style in line with the flag
            // whichever way it changed.
            this.button.AddToClassList(SELECTED_STYLE);
        }
        else
        {
            this.button.RemoveFromClassList(SELECTED_STYLE);
        }
    }

    private void OnButtonClicked()
    {
        // Sends the preset this row was built with.
        this.onRoofPresetSelected?.Invoke(this.roofPreset);
    }
}
