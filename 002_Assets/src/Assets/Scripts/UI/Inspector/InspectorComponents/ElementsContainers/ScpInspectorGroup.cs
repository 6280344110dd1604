/*
 * A collapsible container of inspector components. The fold button flips isFolded, and RefreshFold
 * shows or hides the elements container and swaps the button between two style classes. Every
 * state change goes through SetIsFolded, which ignores calls that would not change the state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Similar to a row, but with a custom container for the elements and a fold button
/// </summary>
public class ScpInspectorGroup : ScpInspectorElementsContainer
{
    protected Button foldButton;

    /// <summary>
    /// Groups start unfolded.
    /// </summary>
    private bool isFolded = false;

    private const string FOLD_BUTTON_NAME = "Button_Icon_Deploy";
    private const string FOLD_BUTTON_FOLDED_CLASS = "DropDown_Deploy";
    private const string FOLD_BUTTON_UNFOLDED_CLASS = "DropDown_Retract";

    public bool GetIsFolded()
    {
        return isFolded;
    }

    public void SetIsFolded(bool newState)
    {
        // Setting the current state again does nothing, which avoids a needless refresh.
        if (isFolded == newState)
        {
            return;
        }
        isFolded = newState;
        RefreshUI();
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.GROUP;
    }

    protected override string GetTitleLabelName()
    {
        return "Group_Label";
    }

    protected override string GetElementsContainerName()
    {
        return "Group_Elements_Frame_Container";
    }

    public ScpInspectorGroup(GetLabelValueDelegate getLabelValueDelegate, List<ScpInspectorComponent> childrenComponents): base(getLabelValueDelegate, childrenComponents)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        foldButton = visualElement.Q<Button>(FOLD_BUTTON_NAME);
        if (foldButton == null)
        {
            Debug.LogError("Fold Button not found in prefab");
        }
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // Clicking toggles the state through SetIsFolded, so the redraw happens there.
        foldButton.clicked += OnFoldButtonClicked;
    }

    public override void Delete()
    {
        base.Delete();
    }

    private void OnFoldButtonClicked()
    {
        SetIsFolded(!isFolded);
    }
    
    public override void RefreshUI()
    {
        // The fold state is applied before the base refresh updates the children.
        RefreshFold();
        base.RefreshUI();
    }

    private void RefreshFold()
    {
        // Returns early while either element is missing, such as before FindUIRefs has run.
        if (foldButton == null || elementsContainer == null)
        {
            return;
        }
        // The opposite class is removed first, so the button carries exactly one of the two. When
        // folded, it shows the DropDown_Deploy class and the container is hidden.
        foldButton.RemoveFromClassList(isFolded ? FOLD_BUTTON_UNFOLDED_CLASS : FOLD_BUTTON_FOLDED_CLASS);
        foldButton.AddToClassList(isFolded ? FOLD_BUTTON_FOLDED_CLASS : FOLD_BUTTON_UNFOLDED_CLASS);
        elementsContainer.style.display = isFolded ? DisplayStyle.None : DisplayStyle.Flex;
    }
}
