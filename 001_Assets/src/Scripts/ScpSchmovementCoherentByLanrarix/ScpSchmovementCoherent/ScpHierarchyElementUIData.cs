/*
 * Holds the UI state of one node in a tree display: the hierarchy element it shows, its visual
 * elements, its tree-branch visuals and its folded flag. The constructor appends the new object to
 * its parent's child list, so parents must be built before their children, and the order of
 * construction sets the child order. Branch visuals are kept both in a list and as children of a
 * container element, and AddTreeBranchUI needs that container to be set first. Every other member
 * only stores or returns a value.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// The UI side of one ScpHierarchyElement in the HierarchyDisplayer: its row, its templates, its tree branches
/// and its folded state, with the UI data of its children in the same order as the element's children.
/// </summary>
public class ScpHierarchyElementUIData
{
    /// <summary>
    /// Can be replaced through SetHierarchyElement without rebuilding any of the visual elements
    /// below.
    /// </summary>
    private ScpHierarchyElement hierarchyElement;
    private bool isFolderUI;
    /// <summary>
    /// Only stored and returned here; this class never reads its content.
    /// </summary>
    private string treePrefix;
    /// <summary>
    /// Only a flag: changing it does not fold or unfold any visual element by itself.
    /// </summary>
    private bool isRetracted = false;

    /// <summary>
    /// Null for a root node; set only by the constructor, so a node is never moved under another
    /// parent here.
    /// </summary>
    private ScpHierarchyElementUIData parentUIData;
    /// <summary>
    /// Filled by the constructors of the children, in construction order.
    /// </summary>
    private List<ScpHierarchyElementUIData> childrenUIData = new List<ScpHierarchyElementUIData>();

    /// <summary>
    /// Each visual element reference stays null until its setter is called.
    /// </summary>
    private VisualElement rowUI = null;
    private VisualElement elementUI = null;
    private VisualElement foldBtnImageUI = null;
    private VisualElement childrenContainerUI = null;
    private VisualElement treeBranchesContainerUI = null;
    /// <summary>
    /// SetTreeBranchesUI can replace this list without touching the container's children.
    /// </summary>
    private List<VisualElement> treeBranchesUI = new List<VisualElement>();

    public ScpHierarchyElementUIData(bool isFolder, string treePrefix, ScpHierarchyElement hierarchyElement, ScpHierarchyElementUIData parentUIData)
    {
        isFolderUI = isFolder;
        this.treePrefix = treePrefix;
        this.hierarchyElement = hierarchyElement;
        this.parentUIData = parentUIData;

        // A null parent marks a root and registers nowhere. Building the same child twice adds two
        // entries.
        parentUIData?.childrenUIData.Add(this);
    }

    //-------------- HIERARCHY ELEMENT --------------

    public ScpHierarchyElement GetHierarchyElement()
    {
        return hierarchyElement;
    }

    public void SetHierarchyElement(ScpHierarchyElement newHierarchyElement)
    {
        hierarchyElement = newHierarchyElement;
    }

    public string GetHierarchyElementName()
    {
        // The entity's name wins; the folder name is used only when no entity is associated. A
        // hierarchy element must be set before this is called.
        IScpEntity associatedEntity = hierarchyElement.GetAssociatedEntity();
        if (associatedEntity != null)
        {
            return associatedEntity.GetEntityName();
        }
        return hierarchyElement.GetFolderName();
    }

    public bool IsFolderUI()
    {
        return isFolderUI;
    }

    public void SetIsFolderUI(bool isFolder)
    {
        isFolderUI = isFolder;
    }

    public string GetTreePrefix()
    {
        return treePrefix;
    }

    public void SetTreePrefix(string newTreePrefix)
    {
        treePrefix = newTreePrefix;
    }

    public bool GetIsRetracted()
    {
        return isRetracted;
    }

    public void SetIsRetracted(bool retracted)
    {
        isRetracted = retracted;
    }

    //-------------- PARENT AND CHILDREN --------------

    public ScpHierarchyElementUIData GetParentUIData()
    {
        return parentUIData;
    }

    public List<ScpHierarchyElementUIData> GetChildrenUIData()
    {
        // Returns the live list, so changes made by callers apply to this node directly.
        return childrenUIData;
    }

    public void RemoveChildUIData(ScpHierarchyElementUIData childUIData)
    {
        // Removes only the first matching entry. The child keeps its parent reference and its
        // visual elements.
        childrenUIData.Remove(childUIData);
    }

    //-------------- UI ELEMENTS --------------

    public VisualElement GetRowUI()
    {
        return rowUI;
    }

    public void SetRowUI(VisualElement newRowUI)
    {
        rowUI = newRowUI;
    }

    public VisualElement GetElementUI()
    {
        return elementUI;
    }

    public void SetElementUI(VisualElement newElementUI)
    {
        elementUI = newElementUI;
    }

    public VisualElement GetFoldBtnUI()
    {
        return foldBtnImageUI;
    }

    public void SetFoldBtnImageUI(VisualElement newFoldBtnImageUI)
    {
        foldBtnImageUI = newFoldBtnImageUI;
    }

    public VisualElement GetChildrenContainerUI()
    {
        return childrenContainerUI;
    }

    public void SetChildrenContainerUI(VisualElement newChildrenContainerUI)
    {
        childrenContainerUI = newChildrenContainerUI;
    }

    public void SetTreeBranchesContainerUI(VisualElement newTreeBranchesContainerUI)
    {
        treeBranchesContainerUI = newTreeBranchesContainerUI;
    }

    //-------------- TREE BRANCHES --------------

    public List<VisualElement> GetTreeBranchesUI()
    {
        return treeBranchesUI;
    }

    public void SetTreeBranchesUI(List<VisualElement> newTreeBranchesUI)
    {
        treeBranchesUI = newTreeBranchesUI;
    }

    public void AddTreeBranchUI(VisualElement treeBranchUI)
    {
        // The container must have been set through SetTreeBranchesContainerUI first, otherwise
        // this call has no element to add to.
        treeBranchesUI.Add(treeBranchUI);
        treeBranchesContainerUI.Add(treeBranchUI);
    }

    public void RemoveTreeBranchUI(VisualElement treeBranchUI)
    {
        treeBranchesUI.Remove(treeBranchUI);
        // Detaches the element from whatever visual parent it has, even if it was placed outside
        // the container.
        treeBranchUI.RemoveFromHierarchy();
    }
}
