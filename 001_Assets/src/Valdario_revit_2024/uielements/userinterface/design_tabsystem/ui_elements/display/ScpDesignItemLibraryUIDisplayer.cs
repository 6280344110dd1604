/*
 * Builds a scrolling list of clickable entries, one per design item in the design item library,
 * and passes clicks on to whoever subscribes to onDesignItemSelected. The base class drives the
 * lifecycle. After FindUIReferences finds the scroll view, each RefreshUI deletes the previous
 * entries, clones the template once per library item and wraps each clone in a
 * ScpDesignItemUIElement. The stored selected item only decides which entry gets the selected
 * styling, and a change to it shows on the next refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;  
using UnityEngine.UIElements;

public class ScpDesignItemLibraryUIDisplayer : ScpUIElement
{
    #region SerializeFields

    private ScrollView presetListScrollView;
    private VisualTreeAsset designItemUIElementTemplate;

    #endregion

    #region Members

    private ScpDesignItem selectedDesignItem;
    public Action<ScpDesignItem> onDesignItemSelected;

    #endregion

    #region Names

    private const string PRESET_LIST_SCROLL_VIEW_NAME = "DesignItems_ScrollView";

    #endregion

    #region Methods

    /// <summary>
    /// Does not redraw; the new selection shows up only after the next RefreshUI rebuilds the
    /// entries.
    /// </summary>
    public void SetSelectedDesignItem(ScpDesignItem designItem) { this.selectedDesignItem = designItem; }

    #endregion

    public ScpDesignItemLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset designItemUIElementTemplate) 
        : base(rootElement)
    {
        this.designItemUIElementTemplate = designItemUIElementTemplate;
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
    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        RefreshDesignItemUIElements();
    }

    #region Private Methods

    /// <summary>
    /// Tracks the wrappers made for the current scroll view children, so each one can be deleted
    /// before the view itself is emptied.
    /// </summary>
    private List<ScpDesignItemUIElement> designItemUIElements = new List<ScpDesignItemUIElement>();

    private void ClearDesignItemUIElements()
    {
        foreach(ScpDesignItemUIElement designItemUIElement in designItemUIElements)
            designItemUIElement.Delete();
        designItemUIElements?.Clear();
        presetListScrollView?.Clear();
    }

    private void RefreshDesignItemUIElements()
    {
        // Before FindUIReferences has run, or when the named scroll view is absent, the refresh
        // does nothing instead of building entries with nowhere to put them.
        if(presetListScrollView == null) return;
        ClearDesignItemUIElements();
        foreach(ScpDesignItem designItem in ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElements().ConvertToChildList<ScpLibElement, ScpDesignItem>())
        {
            CreateDesignItemUIElement(designItem);
        }
    }

    private void CreateDesignItemUIElement(ScpDesignItem designItem)
    {
        VisualElement designItemUIElementRoot = designItemUIElementTemplate.CloneTree();
        presetListScrollView.Add(designItemUIElementRoot);
        bool designItemIsSelected = designItem == selectedDesignItem;
        ScpDesignItemUIElement designItemButton = new ScpDesignItemUIElement(designItemUIElementRoot, designItem, designItemIsSelected);
        designItemButton.Initialize();
        designItemUIElements.Add(designItemButton);
        // Delegates are immutable, so this copies only the handlers attached right now. Handlers
        // added to the displayer later reach existing entries only after a rebuild.
        designItemButton.onDesignItemSelected += this.onDesignItemSelected;
        designItemButton.RefreshUI();
    }

    #endregion
}
