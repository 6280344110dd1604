/*
 * Fills a scroll view with one clickable entry per column preset in the library, rebuilding all
 * entries from scratch on every RefreshUI. Each entry is cloned from a UXML template and marked as
 * selected when its preset equals the stored selection. Each entry passes its clicks on through
 * onColumnPresetSelected to whoever subscribed before the rebuild.
 */
using System.Collections.Generic;
using ByteCobra.ExtensionMethods;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpColumnPresetLibraryUIDisplayer : ScpUIElement
{
    
    private ScrollView presetListScrollView;
    
    private VisualTreeAsset columnPresetUIElementTemplate;

    private ScpSimpleColumnPreset selectedColumnPreset;

    /// <summary>
    /// Listeners must be attached before the entries are built, because each entry copies this
    /// delegate when it is created.
    /// </summary>
    public System.Action<ScpSimpleColumnPreset> onColumnPresetSelected;
    
    private const string PRESET_LIST_SCROLL_VIEW_NAME = "ColumnPresets_ScrollView";

    /// <summary>
    /// Only stores the reference; the highlight changes on the next RefreshUI.
    /// </summary>
    public void SetSelectedColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        selectedColumnPreset = columnPreset;
    }
    
    public ScpColumnPresetLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset columnPresetUIElementTemplate) : base(rootElement)
    {
        this.columnPresetUIElementTemplate = columnPresetUIElementTemplate;
    }

    public override void Initialize()
    {
        base.Initialize();
    }
    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        
        presetListScrollView = FindVisualElement<ScrollView>(PRESET_LIST_SCROLL_VIEW_NAME);
    }
    protected override void BindInteractions()
    {
        base.BindInteractions();

    }
    protected override void UnbindInteractions(){
        base.UnbindInteractions();

    }
    
    public override void RefreshUI()
    {
        base.RefreshUI();
        RefreshColumnPresetUIElements();
    }
    
    #region Column preset UI elements

    /// <summary>
    /// Entries created by the last refresh; the list is cleared and refilled each time.
    /// </summary>
    private List<ScpColumnPresetUIElement> columnPresetUIElements = new List<ScpColumnPresetUIElement>();

    private void ClearColumnPresetUIElements()
    {
        foreach (ScpColumnPresetUIElement columnPresetUIElement in columnPresetUIElements)
        {
            // Each entry is deleted before the list and the scroll view's children are emptied.
            columnPresetUIElement.Delete();
        }
        columnPresetUIElements?.Clear();
        presetListScrollView?.Clear();
    }

    private void RefreshColumnPresetUIElements()
    {
        // If the scroll view was not found, nothing is cleared or built.
        if (presetListScrollView == null)
        {
            return;
        }

        ClearColumnPresetUIElements();

        List<ScpSimpleColumnPreset> columnPresets =
            ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElements().ConvertToChildList<ScpLibElement,ScpSimpleColumnPreset>();

        // Entries appear in the order the library returns its elements.
        foreach (ScpSimpleColumnPreset columnPreset in columnPresets)
        {
            CreateColumnPresetUIElement(columnPreset);
        }
    }

    private void CreateColumnPresetUIElement(ScpSimpleColumnPreset columnPreset)
    {
        // Each entry gets a fresh clone of the template, so no visual state carries over between
        // refreshes.
        VisualElement cpPreview = columnPresetUIElementTemplate.CloneTree();
        presetListScrollView.Add(cpPreview);
        // Compared with == against the stored selection.
        bool isSelected = columnPreset == selectedColumnPreset;
        ScpColumnPresetUIElement cpPreviewUIElement = new ScpColumnPresetUIElement(cpPreview, columnPreset, isSelected);
        cpPreviewUIElement.Initialize();
        columnPresetUIElements.Add(cpPreviewUIElement);
        // This adds the delegate value held at this moment, so handlers subscribed to this
        // displayer later reach these entries only after the next rebuild.
        cpPreviewUIElement.onColumnPresetSelected += onColumnPresetSelected;
        cpPreviewUIElement.RefreshUI();
    }
    
    #endregion
}
