/*
 * Base for inspector components that hold other components under a title. It finds a child
 * container element inside its own prefab and sets up each child inside that container. On refresh
 * it updates its title from a label delegate before refreshing the children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract partial class ScpInspectorElementsContainer : ScpInspectorComponent
{
    public delegate string GetLabelValueDelegate();

    protected VisualElement elementsContainer;
    protected Label titleLabel;

    private GetLabelValueDelegate getLabelValueDelegate;

    /// <summary>
    /// Returns null when no delegate was given.
    /// </summary>
    public string GetLabelValue() { return getLabelValueDelegate?.Invoke(); }

    protected virtual string GetElementsContainerName() { return "Elements_Container"; }

    // Constructor
    public ScpInspectorElementsContainer(GetLabelValueDelegate getLabelValueDelegate, List<ScpInspectorComponent> childrenComponents) : 
        base(childrenComponents)
    {
        this.getLabelValueDelegate = getLabelValueDelegate;
    }

    public override void SetupUI(VisualElement parentVisualElement)
    {
        base.SetupUI(parentVisualElement);

        // The container is only known after base.SetupUI has run FindUIRefs. If the prefab lacks
        // it, an error is logged there and no child gets any UI.
        if(elementsContainer == null) { return; }
        
        foreach(ScpInspectorComponent childrenComponent in childrenComponents)
        {
            childrenComponent.SetupUI(elementsContainer);
        }
    }


    protected override void FindUIRefs()
    {
        base.FindUIRefs();

        elementsContainer = visualElement.Q<VisualElement>(GetElementsContainerName());
        if(elementsContainer == null)
        {
            Debug.LogError("Elements Container not found in prefab");
        }

        titleLabel = visualElement.Q<Label>(GetTitleLabelName());
    }


    public override void RefreshUI()
    {
        RefreshLabelText();
        base.RefreshUI();
    }

    protected void RefreshLabelText()
    {
        if(titleLabel != null)
        {
            titleLabel.text = GetLabelValue();
        }
    }
}
