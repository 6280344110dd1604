/*
 * Renders the hierarchy selected by hierarchyType as a tree of UI Toolkit rows inside a scroll
 * view, and brings it back in line with the hierarchy manager on every refresh. RefreshUI first
 * reconciles a parallel tree of ScpHierarchyElementUIData nodes with the current element tree,
 * reusing, retyping or dropping existing nodes. It then walks that tree in pre-order to create
 * missing rows from the templates and to set names, branch glyphs, icons and selection highlight.
 * Finally it applies fold state from the top down. FindUIReferences must run before any refresh,
 * because the root row is inserted into the content container it stores. Fold clicks flip a node's
 * retracted flag and refresh again; selection clicks go to ScpEntitySelector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class HierarchyDisplayer : ScpUIDisplayer
{
    /// <summary>
    /// Chooses which hierarchy the manager is asked for; RefreshUI does nothing while the manager
    /// has none of this type.
    /// </summary>
    [SerializeField] private EHierarchyType hierarchyType;
    
    /// <summary>
    /// Templates: a row shell, the folder or entity element placed into the row's Hierarchy_Asset
    /// slot, and one branch glyph per tree prefix character.
    /// </summary>
    [SerializeField] private VisualTreeAsset folderTreeAsset;
    [SerializeField] private VisualTreeAsset entityAsset;
    [SerializeField] private VisualTreeAsset treeBranchAsset;
    [SerializeField] private VisualTreeAsset rowTreeAsset;

    /// <summary>
    /// Parent for the root row only; every other row goes into its parent's Children_Container.
    /// </summary>
    private VisualElement hierarchyRootContainer = null;
    /// <summary>
    /// Root of the UI-side mirror tree, kept between refreshes so rows can be reused instead of
    /// rebuilt; null until the first refresh that gets a root element.
    /// </summary>
    private ScpHierarchyElementUIData rootHierarchyElementUIData = null;
    
    private const string HIERARCHY_SCROLL_VIEW_NAME = "Hierarchy_ScrollView";
    
    private const string FOLDER_ELEMENT_NAME = "VE_Folder_Tree";
    private const string ELEMENT_FOLD_BTN_NAME = "Fold_Button";
    private const string ELEMENT_NAME_BTN_NAME = "Name_Button";
    private const string ELEMENT_TREE_BRANCH_IMAGE_NAME = "Tree_Branch_Image";
    private const string FOLDER_FOLD_BTN_IMAGE_NAME = "Fold_Button_Image";
    private const string ASSET_SELECTION_BUTTON_NAME = "Selection_Button";
    private const string ASSET_ICON_IMAGE_NAME = "Icon_Image";
    private const string ASSET_BACKGROUND_NAME = "Background";
    private const string ROW_ELEMENTS_CONTAINER_NAME = "Children_Container";
    private const string ROW_TREEBRANCH_CONTAINER_NAME = "Tree_Branches";
    private const string ROW_HIERARCHY_ELEMENT_CONTAINER_NAME = "Hierarchy_Asset";

    private const string ELEMENT_TREE_DEPLOYED_CLASS = "VE_Folder_Tree_Deployed";
    private const string ELEMENT_TREE_RETRACTED_CLASS = "VE_Folder_Tree_Retracted";
    private const string FOLDER_FOLD_BTN_DEPLOYED_CLASS = "Fold_Button_Image_Deployed";
    private const string FOLDER_FOLD_BTN_RETRACTED_CLASS = "Fold_Button_Image_Retracted";
    private const string ROW_DEPLOYED_CLASS = "Row_Deployed";
    private const string ROW_RETRACTED_CLASS = "Row_Retracted";
    private const string CHILDREN_DEPLOYED_CLASS = "Children_Deployed";
    private const string CHILDREN_RETRACTED_CLASS = "Children_Retracted";

    private const float DEFAULT_CHILDREN_HEIGHT = 26.0f;
    
    private const string SELECTED_CLASS = "Element_Selected";
    private const string UNSELECTED_CLASS = "Element_Unselected";
    
    /// <summary>
    /// Branch glyph classes, picked for each character of a node's tree prefix by
    /// GetTreeBranchClass.
    /// </summary>
    private const string TREE_BRANCH_MIDDLE_CLASS = "TreeBranch_Middle";
    private const string TREE_BRANCH_LAST_CLASS = "TreeBranch_End";
    private const string TREE_BRANCH_BAR_CLASS = "TreeBranch_Bar";
    private const string TREE_BRANCH_EMPTY_CLASS = "TreeBranch_Empty";

    #region UI Initialization

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        // Rows are added under contentContainer rather than the ScrollView itself, so they scroll
        // with its content.
        ScrollView hierarchyScrollView = uiDocument.rootVisualElement.Q<ScrollView>(HIERARCHY_SCROLL_VIEW_NAME);

        hierarchyRootContainer = hierarchyScrollView.contentContainer;
    }

    #endregion

    public override void RefreshUI()
    {
        // Returning here leaves any rows built earlier as they are and also skips the base
        // refresh.
        if (!ScpHierarchyManager.GetRef().HasHierarchyOfType(hierarchyType))
        {
            return;
        }
        
        RefreshHierarchyElementsUI();

        base.RefreshUI();
    }

    private void RefreshHierarchyElementsUI()
    {
        // Structure and content come first, because the visibility pass reads each node's children
        // container, which only exists once its row has been created.
        UpdateHierarchyElementsUI();
        UpdateHierarchyRowsVisibility();
    }
    
    private void UpdateHierarchyElementsUI()
    {
        // The manager returns the current root element; on null the UI tree is left as it was.
        ScpHierarchyElement hierarchyRootElement =
            ScpHierarchyManager.GetRef().UpdateHierarchyOfType(hierarchyType);
        
        if (hierarchyRootElement == null)
        {
            return;
        }

        // The previous root node is passed in so its rows can be reused, and the node returned
        // replaces it.
        rootHierarchyElementUIData =
            AdaptHierarchyElementsUIStructure(hierarchyRootElement, rootHierarchyElementUIData);

        UpdateHierarchyElementUI(rootHierarchyElementUIData);
    }

    /// <summary>
    /// Reconciles one UI data node with one hierarchy element, then recurses into its children, and
    /// returns the node to keep. treePrefix carries the ancestors' continuation characters, and
    /// isLastElement says whether this node closes its sibling list. Example: the root gets prefix
    /// "", its children get "+" and the last one "L", a last grandchild under a non-last child gets
    /// "|L", and one under the last child gets " L".
    /// </summary>
    private ScpHierarchyElementUIData AdaptHierarchyElementsUIStructure(ScpHierarchyElement currentHierarchyElement,
        ScpHierarchyElementUIData correspondingUIData,
        ScpHierarchyElementUIData parentUIData = null,
        string treePrefix = "",
        bool isLastElement = true)
    {
        // Only the root is called without a parent node.
        bool isRootElement = parentUIData == null;

        string newTreePrefix = treePrefix + (isLastElement ? 'L' : '+');
        if (isRootElement)
        {
            // The root row draws no branch glyph.
            newTreePrefix = "";
        }
        bool isFolder = currentHierarchyElement.IsFolder();

        // A node needs work when it is new, when it was bound to a different element at this
        // position, or when it was built as the other kind (folder versus entity).
        bool hasChanged = correspondingUIData == null ||
                          correspondingUIData.GetHierarchyElement() != currentHierarchyElement ||
                          correspondingUIData.IsFolderUI() != isFolder;
                          
        if (hasChanged)
        {
            if (correspondingUIData != null)
            {
                // cette hierarchyelement existait déjà en UI, mais pas avec le bon type
                if (correspondingUIData.IsFolderUI() != isFolder)
                {
                    // on remplace l'ancienne ui par la nouvelle
                    correspondingUIData.GetRowUI().RemoveFromHierarchy();
                    // With the row cleared, UpdateHierarchyElementUI builds a new one from the
                    // right template, and the empty branch list makes AdaptTreeBranchesCount
                    // create a full set again.
                    correspondingUIData.SetRowUI(null);
                    correspondingUIData.SetTreeBranchesUI(new List<VisualElement>());
                    correspondingUIData.SetIsFolderUI(isFolder);
                }

                // A reused node of the same kind keeps its row; the name, icon and selection are
                // rewritten on the next UI pass.
                correspondingUIData.SetTreePrefix(newTreePrefix);
                correspondingUIData.SetHierarchyElement(currentHierarchyElement);
            }
            else
            {
                // No row is built here; the new node has none until UpdateHierarchyElementUI runs.
                correspondingUIData = new ScpHierarchyElementUIData(isFolder,
                    newTreePrefix, currentHierarchyElement, parentUIData);
            }
        }
        else
        {
            // Same element and same kind, so only the prefix can differ, for example when a
            // sibling was added after it and it is no longer last.
            correspondingUIData.SetTreePrefix(newTreePrefix);
        }
        
        if (!isRootElement)
        {
            // Extends the prefix handed to children: a blank column under a last element, a bar
            // under one with later siblings. The root adds nothing, so its children have
            // one-character prefixes.
            treePrefix += isLastElement ? " " : "|";
        }

        // on délete les elements ui des children supprimés
        for (int i = 0; i < correspondingUIData.GetChildrenUIData().Count; i++)
        {
            ScpHierarchyElementUIData childData = correspondingUIData.GetChildrenUIData()[i];
            // Children are compared by element reference; any node whose element is no longer a
            // child loses its row.
            if (!currentHierarchyElement.GetChildrenElements().Contains(childData.GetHierarchyElement()))
            {
                correspondingUIData.RemoveChildUIData(childData);
                childData.GetRowUI().RemoveFromHierarchy();
                // Steps back so that, if the removal shortens the list, the entry moving into this
                // index is still checked.
                i--;
            }
        }
        
        // on adapte récursivement la structure des children
        for (int i = 0; i < currentHierarchyElement.GetChildrenElements().Count; i++)
        {
            ScpHierarchyElement childElement = currentHierarchyElement.GetChildrenElements()[i];
            // Matching is by position: after the removals above, the i-th remaining node is
            // offered to the i-th element, and the checks in the recursive call rebind it if it
            // belonged to another element.
            ScpHierarchyElementUIData correspondingChildUIData =
                correspondingUIData.GetChildrenUIData().Count > i ? 
                    correspondingUIData.GetChildrenUIData()[i] : null; 

            // Recomputed for each child so that only the final sibling draws the closing glyph.
            isLastElement = i == currentHierarchyElement.GetChildrenElements().Count - 1;

            AdaptHierarchyElementsUIStructure(childElement, correspondingChildUIData,
                correspondingUIData,
                treePrefix, isLastElement);
        }
        
        return correspondingUIData;
    }

    /// <summary>
    /// Pre-order walk: a parent's row is created before its children's rows, which is required
    /// because a child's row is inserted into its parent's children container.
    /// </summary>
    private void UpdateHierarchyElementUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        if (hierarchyElementUIData.GetRowUI() == null)
        {
            CreateHierarchyElementUI(hierarchyElementUIData);
        }
        // Set on every pass because a reused row may now show a different element.
        hierarchyElementUIData.GetElementUI().Q<Button>(ASSET_SELECTION_BUTTON_NAME).text = hierarchyElementUIData.GetHierarchyElementName();

        UpdateTreeBranchesUI(hierarchyElementUIData);
        UpdateIcon(hierarchyElementUIData);
        UpdateSelectionState(hierarchyElementUIData);
        
        foreach (ScpHierarchyElementUIData childHierarchyElementUIData in 
                 hierarchyElementUIData.GetChildrenUIData())
        {
            UpdateHierarchyElementUI(childHierarchyElementUIData);
        }
    }

    /// <summary>
    /// Builds the row shell and places it at the node's index among its parent's children nodes
    /// (index 0 in the scroll view for the root). It then fills the element slot with the folder or
    /// entity template, stores the sub-element references and wires the buttons.
    /// </summary>
    private void CreateHierarchyElementUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        ScpHierarchyElementUIData parentUIData = 
            hierarchyElementUIData.GetParentUIData();
        VisualElement parentContainer = 
            parentUIData == null ? hierarchyRootContainer : parentUIData.GetChildrenContainerUI();

        VisualElement rowUI = rowTreeAsset.Instantiate();
        int insertIndex =
            parentUIData == null ? 0 : parentUIData.GetChildrenUIData().IndexOf(hierarchyElementUIData);
        parentContainer.Insert(insertIndex, rowUI);
        
        VisualElement associatedTemplate =
            hierarchyElementUIData.GetHierarchyElement().IsFolder() ?  
                folderTreeAsset.Instantiate() : entityAsset.Instantiate();
        
        VisualElement hierarchyElementContainer =
            rowUI.Q<VisualElement>(ROW_HIERARCHY_ELEMENT_CONTAINER_NAME);
        hierarchyElementContainer.Add(associatedTemplate);

        // References are stored before binding because the bind methods read them back from the
        // node.
        SetHierarchyElementUIDataRefs(rowUI, associatedTemplate, hierarchyElementUIData);
        BindHierarchyElementUI(hierarchyElementUIData);
    }

    private void SetHierarchyElementUIDataRefs(VisualElement rowUI, VisualElement elementUI,
        ScpHierarchyElementUIData hierarchyElementUIData)
    {
        hierarchyElementUIData.SetRowUI(rowUI);
        hierarchyElementUIData.SetElementUI(elementUI);
        // Q returns null when no element of that name exists, and a null fold image makes
        // UpdateFoldBtn do nothing for this node.
        hierarchyElementUIData.SetFoldBtnImageUI(elementUI.Q<VisualElement>(FOLDER_FOLD_BTN_IMAGE_NAME));
        hierarchyElementUIData.SetChildrenContainerUI(rowUI.Q<VisualElement>(ROW_ELEMENTS_CONTAINER_NAME));
        hierarchyElementUIData.SetTreeBranchesContainerUI(rowUI.Q<VisualElement>(ROW_TREEBRANCH_CONTAINER_NAME));
    }

    private void BindHierarchyElementUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        VisualElement elementUI = hierarchyElementUIData.GetElementUI();
        string treeName = hierarchyElementUIData.GetHierarchyElementName();
        
        elementUI.name = "FolderTree_" + treeName;

        Button selectionButton = elementUI.Q<Button>(ASSET_SELECTION_BUTTON_NAME);
        if (selectionButton != null)
        {
            selectionButton.text = treeName;    
        }
        else
        {
            Debug.LogWarning("name button is null");
        }
        
        // Each row is bound once, at creation; the handlers capture the node rather than the
        // element, so a node later rebound to another element keeps working.
        if (hierarchyElementUIData.GetHierarchyElement().IsFolder())
        {
            BindFolderUI(hierarchyElementUIData);
        }
        else
        {
            BindEntityUI(hierarchyElementUIData);
        }
    }

    private void BindFolderUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        Button foldButton = hierarchyElementUIData.GetElementUI().Q<Button>(ELEMENT_FOLD_BTN_NAME);
        if (foldButton != null)
        {
            // Folder rows respond only to their fold button.
            foldButton.clicked += () => OnFolderTreeElementFoldButtonClicked(hierarchyElementUIData);
        }
        else
        {
            Debug.LogWarning("fold button is null");
        }
    }

    private void BindEntityUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        Button selectionButton = hierarchyElementUIData.GetElementUI().Q<Button>(ASSET_SELECTION_BUTTON_NAME);
        if (selectionButton != null)
        {
            selectionButton.clicked += () => OnSelectionButtonClicked(hierarchyElementUIData);
            selectionButton.RegisterCallback<MouseDownEvent>(evt => OnSelectionButtonClicked(hierarchyElementUIData));
        }
        else
        {
            Debug.LogWarning("selection button is null");
        }
    }

    /// <summary>
    /// Gives branch i the class for prefix character i; the count is matched first, so indexing
    /// treePrefix never runs past its end.
    /// </summary>
    private void UpdateTreeBranchesUI(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        AdaptTreeBranchesCount(hierarchyElementUIData);
        
        string treePrefix = hierarchyElementUIData.GetTreePrefix();
        List<VisualElement> treeBranchesUI = hierarchyElementUIData.GetTreeBranchesUI();
        for (int i = 0; i < treeBranchesUI.Count; i++)
        {
            VisualElement currentTreeBranch = 
                treeBranchesUI[i].Q<VisualElement>(ELEMENT_TREE_BRANCH_IMAGE_NAME);
            string treeBranchClass = GetTreeBranchClass(treePrefix[i]);

            // The class list is rewritten only when it changes, and afterwards it holds exactly
            // one class.
            if (!currentTreeBranch.ClassListContains(treeBranchClass))
            {
                currentTreeBranch.ClearClassList();
                currentTreeBranch.AddToClassList(treeBranchClass);
            }
        }
    }

    /// <summary>
    /// 'L' is the closing corner, '+' a tee and '|' a through bar; anything else, which here is the
    /// blank left by a last ancestor, maps to an empty cell.
    /// </summary>
    private string GetTreeBranchClass(char prefixChar)
    {
        switch (prefixChar)
        {
            case 'L':
                return TREE_BRANCH_LAST_CLASS;
            case '+':
                return TREE_BRANCH_MIDDLE_CLASS;
            case '|':
                return TREE_BRANCH_BAR_CLASS;
            default:
                return TREE_BRANCH_EMPTY_CLASS;
        }
    }

    /// <summary>
    /// Grows or trims the branch list to one element per prefix character, trimming from the end so
    /// earlier branches keep their positions. Example: prefix "|+" with three branches removes the
    /// third.
    /// </summary>
    private void AdaptTreeBranchesCount(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        int prefixLength = hierarchyElementUIData.GetTreePrefix().Length;
        int treeBranchesUICount = hierarchyElementUIData.GetTreeBranchesUI().Count;

        if (prefixLength > treeBranchesUICount)
        {
            for (int i = treeBranchesUICount; i < prefixLength; i++)
            {
                VisualElement treeBranchElement = treeBranchAsset.Instantiate();
                hierarchyElementUIData.AddTreeBranchUI(treeBranchElement);
            }
        }
        else if(prefixLength < treeBranchesUICount)
        {
            for (int i = treeBranchesUICount - 1; i >= prefixLength; i--)
            {
                VisualElement treeBranchElement = hierarchyElementUIData.GetTreeBranchesUI()[i];
                hierarchyElementUIData.RemoveTreeBranchUI(treeBranchElement);
            }
        }
    }

    private void UpdateHierarchyRowsVisibility()
    {
        UpdateHierarchyRowVisibility(rootHierarchyElementUIData, false);
    }
    
    /// <summary>
    /// A node counts as hidden when it or any ancestor is retracted; the class switch acts on the
    /// node's children container, so a retracted folder keeps its own row and folds what lies below
    /// it.
    /// </summary>
    private void UpdateHierarchyRowVisibility(ScpHierarchyElementUIData hierarchyElementUIData,
        bool isParentRetracted)
    {
        isParentRetracted = isParentRetracted || hierarchyElementUIData.GetIsRetracted();
        
        SetRowVisibility(hierarchyElementUIData, !isParentRetracted);
        UpdateFoldBtn(hierarchyElementUIData);
        
        // Nothing below a retracted node is visited, so the descendants' classes are left as they
        // were.
        if (isParentRetracted)
        {
            return;
        }
        
        foreach (ScpHierarchyElementUIData childHierarchyElementUIData in hierarchyElementUIData.GetChildrenUIData())
        {
            UpdateHierarchyRowVisibility(childHierarchyElementUIData, isParentRetracted);
        }
    }

    private void UpdateFoldBtn(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        // Null when the element template had no fold image, in which case nothing is toggled.
        VisualElement foldButtonUI = hierarchyElementUIData.GetFoldBtnUI();
        if (foldButtonUI == null)
        {
            return;
        }

        if (hierarchyElementUIData.GetIsRetracted())
        {
            foldButtonUI.RemoveFromClassList(FOLDER_FOLD_BTN_DEPLOYED_CLASS);
            foldButtonUI.AddToClassList(FOLDER_FOLD_BTN_RETRACTED_CLASS);
        }
        else
        {
            foldButtonUI.RemoveFromClassList(FOLDER_FOLD_BTN_RETRACTED_CLASS);
            foldButtonUI.AddToClassList(FOLDER_FOLD_BTN_DEPLOYED_CLASS);
        }
    }

    private void SetRowVisibility(ScpHierarchyElementUIData hierarchyElementUIData, bool isVisible)
    {
        // Only folder templates are expected to contain this element; when it is absent, only the
        // children container changes.
        VisualElement folderUI = hierarchyElementUIData.GetElementUI().Q<VisualElement>(FOLDER_ELEMENT_NAME);
        VisualElement childrenContainerUI = hierarchyElementUIData.GetChildrenContainerUI();

        // Switches only from the opposite class, so a container that carries neither class is left
        // unchanged.
        if (isVisible && childrenContainerUI.ClassListContains(CHILDREN_RETRACTED_CLASS))
        {
            childrenContainerUI.SetClassList(CHILDREN_DEPLOYED_CLASS);
            if (folderUI != null)
            {
                folderUI.SetClassList(ELEMENT_TREE_DEPLOYED_CLASS);
            }
        }
        else if (!isVisible && childrenContainerUI.ClassListContains(CHILDREN_DEPLOYED_CLASS))
        {
            childrenContainerUI.SetClassList(CHILDREN_RETRACTED_CLASS);
            if (folderUI != null)
            {
                folderUI.SetClassList(ELEMENT_TREE_RETRACTED_CLASS);
            }
        }
    }
    
    private void UpdateIcon(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        if (hierarchyElementUIData.GetHierarchyElement().IsFolder())
        {
            return;
        }
        
        VisualElement iconImageUI = hierarchyElementUIData.GetElementUI().Q<VisualElement>(ASSET_ICON_IMAGE_NAME);
        if (iconImageUI == null)
        {
            Debug.LogWarning("Icon image is null");
            return;
        }

        string iconClassName = hierarchyElementUIData.GetHierarchyElement().GetAssociatedEntity().GetHierarchyIconClassName();
        // "none" keeps whatever icon classes the image already has.
        if (iconClassName != "none")
        {
            iconImageUI.SetClassList(iconClassName);
        }
    }
    
    private void UpdateSelectionState(ScpHierarchyElementUIData hierarchyElementUIData)
    {
        if (hierarchyElementUIData.GetHierarchyElement().IsFolder())
        {
            return;
        }
        
        VisualElement backgroundUI = 
            hierarchyElementUIData.GetElementUI().Q<VisualElement>(ASSET_BACKGROUND_NAME);
        if (backgroundUI == null)
        {
            return;
        }

        IScpEntity associatedEntity = hierarchyElementUIData.GetHierarchyElement().GetAssociatedEntity();
        if (associatedEntity == null)
        {
            return;
        }

        // The class is touched only when it disagrees with the entity's selection state.
        if (associatedEntity.IsSelected() && !backgroundUI.ClassListContains(SELECTED_CLASS))
        {
            backgroundUI.AddToClassList(SELECTED_CLASS);
        }
        else if(!associatedEntity.IsSelected() && backgroundUI.ClassListContains(SELECTED_CLASS))
        {
            backgroundUI.RemoveFromClassList(SELECTED_CLASS);
        }
    }


    #region Button Callback

    private void OnFolderTreeElementFoldButtonClicked(ScpHierarchyElementUIData hierarchyElementUI)
    {
        // Flips the stored flag and runs a full refresh, which also re-syncs the structure with
        // the manager before the fold classes are applied.
        hierarchyElementUI.SetIsRetracted(!hierarchyElementUI.GetIsRetracted());
        RefreshUI();
    }
    
    private void OnSelectionButtonClicked(ScpHierarchyElementUIData hierarchyElementUI)
    {
        // Shift state is read through the legacy Input API at the moment of the click.
        bool isPressingShiftKey = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        IScpEntity associatedEntity = hierarchyElementUI.GetHierarchyElement().GetAssociatedEntity();
        
        // Clicking a selected entity deselects it; otherwise Shift adds it to the selection and a
        // plain click replaces the selection with it.
        if (associatedEntity.IsSelected())
        {
            ScpEntitySelector.RemoveFromSelection(associatedEntity, ESelectionType.NORMAL, true);
        }
        else
        {
            if (isPressingShiftKey)
            {
                ScpEntitySelector.AddToSelection(associatedEntity, ESelectionType.NORMAL, true);
            }
            else
            {
                ScpEntitySelector.SetSelection(associatedEntity, ESelectionType.NORMAL, true);
            }
        }
    }

    #endregion
}
