using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Describes the inspector of one entity: creates its components (groups, rows, fields...) in the inspector,
/// keeps them to refresh or delete them, and refreshes them when the entity changes.
/// </summary>
public abstract class ScpInspectorDescriptor
{
    protected IScpEntity targetEntity;

    private List<ScpInspectorComponent> inspectorComponents = new List<ScpInspectorComponent>();

    public ScpInspectorDescriptor(IScpEntity targetEntity)
    {
        this.targetEntity = targetEntity;
    }

    public IScpEntity GetTargetEntity()
    {
        return targetEntity;
    }

    /// <summary>
    /// Creates the components describing the target entity in the given parent.
    /// </summary>
    public abstract void CreateInspectorComponents(VisualElement parentVisualElement);

    /// <summary>
    /// Refreshes this descriptor's components when the target entity changes.
    /// </summary>
    public abstract void BindRefreshUIOnTarget();

    public abstract void UnbindRefreshUIOnTarget();

    /// <summary>
    /// Instantiates the component (and its children) in the parent, targets it on the entity and keeps it.
    /// </summary>
    public ScpInspectorComponent CreateInspectorComponent(VisualElement parentVisualElement, ScpInspectorComponent inspectorComponent)
    {
        inspectorComponent.SetupUI(parentVisualElement);
        inspectorComponent.SetTargetEntity(targetEntity);
        inspectorComponent.RefreshUI();

        inspectorComponents.Add(inspectorComponent);

        return inspectorComponent;
    }

    public virtual void RefreshUI()
    {
        foreach (ScpInspectorComponent inspectorComponent in inspectorComponents)
        {
            inspectorComponent.RefreshUI();
        }
    }

    /// <summary>
    /// Removes this descriptor's components from the inspector.
    /// </summary>
    public virtual void Delete()
    {
        foreach (ScpInspectorComponent inspectorComponent in inspectorComponents)
        {
            inspectorComponent.Delete();
        }

        inspectorComponents.Clear();
    }
}
