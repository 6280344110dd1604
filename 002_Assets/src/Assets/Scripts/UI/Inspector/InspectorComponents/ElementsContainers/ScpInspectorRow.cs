/*
 * An inspector row whose children always show, plus an optional second set of children in a
 * foldable container. Foldable children get this row as their parent in the constructor, are set
 * up inside the foldable container, and are refreshed with the row. A null foldable list turns the
 * feature off: the fold button is styled inactive, the container is hidden, and the fold refresh
 * is skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using static ScpDropdownField;

public class ScpInspectorRow : ScpInspectorElementsContainer
{
    private VisualElement foldableRowsContainer;

    private Button foldButton;

    /// <summary>
    /// Null means the row has no foldable part. The fold logic checks this rather than treating it
    /// as an empty list.
    /// </summary>
    private List<ScpInspectorComponent> foldableChildrenComponents;

    private bool isFolded = false;

    private const string FOLDABLE_ROWS_CONTAINER_NAME = "Elements_Foldable_Row_Container";
    private const string FOLD_BUTTON_NAME = "Fold_Button";
    private const string FOLD_BUTTON_ICON_DEPLOY = "DropDown_Deploy";
    private const string FOLD_BUTTON_ICON_RETRACT = "DropDown_Retract";
    private const string FOLD_BUTTON_ICON_INACTIVE = "DropDown_Inactive";

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.ROW;
    }

    protected override string GetTitleLabelName()
    {
        return "Row_Label";
    }

    protected override string GetElementsContainerName()
    {
        return "Elements_Container";
    }

    public ScpInspectorRow(GetLabelValueDelegate getLabelValueDelegate, List<ScpInspectorComponent> childrenComponents, List<ScpInspectorComponent> foldableChildrenComponents = null): base(getLabelValueDelegate, childrenComponents)
    {
        // The list is kept by reference, and each entry's parent is set to this row.
        this.foldableChildrenComponents = foldableChildrenComponents;
        if (foldableChildrenComponents != null)
        {
            foreach (ScpInspectorComponent foldableComponent in foldableChildrenComponents)
            {
                foldableComponent.SetParentComponent(this);
            }
        }
    }

    public override void SetupUI(VisualElement parentVisualElement)
    {
        base.SetupUI(parentVisualElement);

        if (foldableChildrenComponents == null)
        {
            return;
        }
        foreach (ScpInspectorComponent foldableComponent in foldableChildrenComponents)
        {
            // Foldable children are built inside the foldable container, separate from the regular
            // elements container.
            foldableComponent.SetupUI(foldableRowsContainer);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // Without foldable children, the container stays hidden for good, because RefreshUI
        // returns before it would touch the display.
        if (foldableChildrenComponents == null)
        {
            foldButton.AddToClassList(FOLD_BUTTON_ICON_INACTIVE);
            foldableRowsContainer.style.display = DisplayStyle.None;
        }
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        foldableRowsContainer = visualElement.Q<VisualElement>(FOLDABLE_ROWS_CONTAINER_NAME);
        foldButton = visualElement.Q<Button>(FOLD_BUTTON_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // The button stays wired even on inactive rows, where toggling changes isFolded but has no
        // visible effect.
        foldButton.clicked += ToggleFoldableRowsContainer;
    }

    private void ToggleFoldableRowsContainer()
    {
        // Unlike ScpInspectorGroup, this toggles the field directly and always refreshes.
        isFolded = !isFolded;
        RefreshUI();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        if (foldableChildrenComponents == null)
        {
            return;
        }

        // Folded hides the container and puts the retract icon on the button. Unfolded shows the
        // container with the deploy icon.
        foldableRowsContainer.style.display = isFolded ? DisplayStyle.None : DisplayStyle.Flex;

        if (isFolded)
        {
            foldButton.RemoveFromClassList(FOLD_BUTTON_ICON_DEPLOY);
            foldButton.AddToClassList(FOLD_BUTTON_ICON_RETRACT);
        }
        else
        {
            foldButton.RemoveFromClassList(FOLD_BUTTON_ICON_RETRACT);
            foldButton.AddToClassList(FOLD_BUTTON_ICON_DEPLOY);
        }

        foreach (ScpInspectorComponent foldableComponent in foldableChildrenComponents)
        {
            foldableComponent.RefreshUI();
        }
    }

    public override void OnSubFieldChange()
    {
        base.OnSubFieldChange();
        // A change in any sub-field redraws the whole row, including the fold state and the
        // foldable children.
        RefreshUI();
    }
}
