/*
 * One clickable row for a stair preset. It shows the preset's name and preview sprite, adds or
 * removes the StairPreset_selected style class according to its selection flag, and raises
 * onStairPresetSelected with its own preset when its button is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpStairPresetUIElement : ScpUIElement
{
    // Data
    private ScpStairPreset stairPreset;
    /// <summary>
    /// Set by the constructor or SetIsSelected; RefreshUI turns it into the style class.
    /// </summary>
    private bool isSelected;

    public Action<ScpStairPreset> onStairPresetSelected;

    // UI Elements
    const string BUTTON_NAME = "StairPreset_Button";
    const string LABEL_NAME = "StairPreset_Label";
    private Button button;
    private Label label;

    const string SELECTED_STYLE = "StairPreset_selected";

    // Actions
    public void SetIsSelected(bool isSelected)
    {
        // Refreshes right away so the highlight matches the new flag.
        this.isSelected = isSelected;
        RefreshUI();
    }

    public ScpStairPresetUIElement(VisualElement rootVisualElement , ScpStairPreset stairPreset, bool isSelected) : base(rootVisualElement)
    {
        this.stairPreset = stairPreset;
        this.isSelected = isSelected;
    }

    public override void Initialize()
    {
        base.Initialize();
    }


    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        // Q searches only this row's root, so each cloned row binds its own button and label.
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

        // Without a preset the row keeps what the template shows.
        if (this.stairPreset == null)
        {
            return;
        }

        this.label.text = this.stairPreset.GetElementName();

        // With no sprite the current background stays as it is.
        if (this.stairPreset.GetPreviewSprite() != null)
        {
            this.button.style.backgroundImage = new StyleBackground(this.stairPreset.GetPreviewSprite());
        }

        if (this.isSelected)
        {
            this.button.AddToClassList(SELECTED_STYLE);
        }
        else
        {
            this.button.RemoveFromClassList(SELECTED_STYLE);
        }
    }

    private void OnButtonClicked()
    {
        // Sends the preset captured by the constructor.
        this.onStairPresetSelected?.Invoke(this.stairPreset);
    }
}
