/*
 * Wraps one cloned template entry for a design item. It fills the label with the item's name, uses
 * the item's preview sprite as the button background and toggles a selected style class. A click
 * invokes onDesignItemSelected with the wrapped item, so the parent list can react without
 * touching the button.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpDesignItemUIElement : ScpUIElement
{
    #region Members
    
    private ScpDesignItem designItem;
    /// <summary>
    /// Unlike the constructor flag, this setter restyles the entry at once through RefreshUI.
    /// </summary>
    private bool isSelected; public void SetIsSelected(bool isSelected) { this.isSelected = isSelected; RefreshUI(); }
    public Action<ScpDesignItem> onDesignItemSelected;
    
    #endregion

    #region Naming

    private const string BUTTON_NAME = "DesignItem_Button";
    private const string LABEL_NAME = "DesignItem_Label";

    private const string SELECTED_STYLE = "DesignItem_selected";

    #endregion

    public ScpDesignItemUIElement(VisualElement rootVisualElement, ScpDesignItem designItem, bool isSelected) 
        :base(rootVisualElement)
    { 
        this.designItem = designItem; 
        this.isSelected = isSelected; 
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    #region FindUIReferences

    private Button button;
    private Label label;

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        button = rootElement.Q<Button>(BUTTON_NAME);
        label = rootElement.Q<Label>(LABEL_NAME);
    }

    #endregion

    #region Bind

    protected override void BindInteractions()
    {
        base.BindInteractions();
        button.clickable.clicked += OnButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        button.clickable.clicked -= OnButtonClicked;
    }

    #endregion

    #region Delete

    public override void Delete()
    {
        base.Delete();
    }

    #endregion

    #region SetDesignItem/RefreshUI

    public override void RefreshUI()
    {
        base.RefreshUI();
        // With no item, the label and button keep their template content.
        if(designItem == null) return;

        label.text = designItem.GetElementName();

        // Without a sprite, the button keeps whatever background the template gives it.
        if(designItem.GetPreviewSprite() != null)
            button.style.backgroundImage = new StyleBackground(designItem.GetPreviewSprite());

        // The class is removed as well as added, so a repeated refresh after deselection clears
        // the highlight.
        if(isSelected)
            button.AddToClassList(SELECTED_STYLE);
        else
            button.RemoveFromClassList(SELECTED_STYLE);
    }
    #endregion

    #region Actions

    private void OnButtonClicked()
    {
        onDesignItemSelected?.Invoke(designItem);
    }

    #endregion

}
