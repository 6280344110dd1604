using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

#if SCP_DUPLICATE_DEFINITIONS // second copy: the one built is Scripts/_Enums/EInspectorComponentType.cs
public enum EInspectorComponentType
{
    INSPECTOR_ROW = 0,
    INSPECTOR_GROUP = 1,
    TEXT_FIELD = 2,
    FLOAT_FIELD = 3,
    DROPDOWN_FIELD = 4,
    INT_FIELD = 5,
    SIMPLE_BUTTON = 6,
    COLOR_PICKER = 7
}
#endif

public abstract partial class ScpInspectorComponent
{
    protected ScpInspectorComponent parentComponent;
    protected List<ScpInspectorComponent> childrenComponents = new List<ScpInspectorComponent>();
    protected VisualElement visualElement;
    protected IScpEntity targetEntity;

    public IScpEntity GetTargetEntity() { return targetEntity; }
    public void SetTargetEntity(IScpEntity targetEntity) 
    { 
        this.targetEntity = targetEntity;
        foreach(ScpInspectorComponent childrenComponent in childrenComponents)
        {
            childrenComponent.SetTargetEntity(targetEntity);
        }
    }

    public ScpInspectorComponent GetParentComponent() { return parentComponent; }
    public void SetParentComponent(ScpInspectorComponent parentComponent) { this.parentComponent = parentComponent; }
    public List<ScpInspectorComponent> GetChildren() { return childrenComponents; }
    public VisualElement GetVisualElement() { return visualElement; }

    public ScpInspectorComponent(List<ScpInspectorComponent> childrenComponents)
    {
        this.childrenComponents = childrenComponents;
        if (childrenComponents == null) { return; }
        foreach(ScpInspectorComponent childrenComponent in childrenComponents) 
        {
            childrenComponent.parentComponent = this; 
        } 
    }

    public VisualTreeAsset GetComponentPrefab()
    {
        return ScpInspectorUIDisplayer.GetRef().GetPrefab(GetInspectorComponentType());
    }

    public virtual void SetupUI(VisualElement parentVisualElement)
    {
        InstantiateUI(parentVisualElement);
        Initialize();
    }

    /// <summary>
    /// Called after visualElement instancing
    /// </summary>
    public virtual void Initialize()
    {
        FindUIRefs();
        BindInteractions();
    }

    protected virtual void BindInteractions()
    {
        
    }

    public virtual void InstantiateUI(VisualElement parentVisualElement)
    {
        var prefab = GetComponentPrefab();
        visualElement = prefab?.CloneTree();
        parentVisualElement.Add(visualElement);
    }

    protected virtual void FindUIRefs()
    {

    }

    public virtual void Delete()
    {
        foreach(ScpInspectorComponent childrenComponent in childrenComponents)
        {
            childrenComponent.Delete();
        }

        visualElement.parent.Remove(visualElement);
    }

    public virtual void RefreshUI()
    {
        foreach (ScpInspectorComponent childrenComponent in childrenComponents)
        {
            childrenComponent.RefreshUI();
        }
    }

    public virtual void OnSubFieldChange()
    {
        parentComponent?.OnSubFieldChange();
    }

    public virtual void SetVisibility(bool isVisible)
    {
        visualElement.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
