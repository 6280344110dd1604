/*
 * RefreshUI rebuilds the panel only when the inspected entity changes: for the same entity it just
 * refreshes the current descriptor's values. Otherwise it unbinds and deletes the old descriptor,
 * asks the entity for a new one, builds its components in the "Inspector" container, binds it to
 * the entity's events and refreshes it. FindUIReferences must run first, since with no container
 * nothing gets built. GetPrefab serves the template assets that the components request for each
 * component type.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The inspector: shows the inspector descriptor of the selected entity (one entity selected), built from
/// one template per inspector component type.
/// </summary>
public class ScpInspectorUIDisplayer : ScpUIDisplayer
{
    /// <summary>
    /// Assigned in the Unity inspector; a template left unassigned makes GetPrefab return null for
    /// that component type.
    /// </summary>
    [SerializeField] private VisualTreeAsset inspectorGroupPrefab;
    [SerializeField] private VisualTreeAsset inspectorRowPrefab;
    [SerializeField] private VisualTreeAsset inspectorFramePrefab;
    [SerializeField] private VisualTreeAsset inspectorFloatFieldPrefab;
    [SerializeField] private VisualTreeAsset inspectorIntFieldPrefab;
    [SerializeField] private VisualTreeAsset inspectorBoolFieldPrefab;
    [SerializeField] private VisualTreeAsset inspectorDropdownFieldPrefab;
    [SerializeField] private VisualTreeAsset inspectorSimpleButtonPrefab;
    [SerializeField] private VisualTreeAsset inspectorDropZonePrefab;

    private VisualElement inspectorContainer;
    /// <summary>
    /// The descriptor currently built in the container and bound to its entity; null while nothing
    /// is shown.
    /// </summary>
    private ScpInspectorDescriptor currentDescriptor;

    private const string INSPECTOR_CONTAINER_NAME = "Inspector";

    public static ScpInspectorUIDisplayer GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpInspectorUIDisplayer>(false);
    }

    /// <summary>
    /// Runs in the editor when the component loads or its values change, keeping the displayer type
    /// set to INSPECTOR.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.INSPECTOR);
    }

    public VisualTreeAsset GetPrefab(EInspectorComponentType componentType)
    {
        switch (componentType)
        {
            case EInspectorComponentType.GROUP:
                return inspectorGroupPrefab;
            case EInspectorComponentType.ROW:
                return inspectorRowPrefab;
            case EInspectorComponentType.FRAME:
                return inspectorFramePrefab;
            case EInspectorComponentType.FLOAT_FIELD:
                return inspectorFloatFieldPrefab;
            case EInspectorComponentType.INT_FIELD:
                return inspectorIntFieldPrefab;
            case EInspectorComponentType.BOOL_FIELD:
                return inspectorBoolFieldPrefab;
            case EInspectorComponentType.DROPDOWN_FIELD:
                return inspectorDropdownFieldPrefab;
            case EInspectorComponentType.SIMPLE_BUTTON:
                return inspectorSimpleButtonPrefab;
            case EInspectorComponentType.DROP_ZONE:
                return inspectorDropZonePrefab;
        }

        // A component type with no case here is logged and gets no template.
        Log.Warning("No inspector prefab for the component type " + componentType);
        return null;
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        inspectorContainer = FindVisualElement(INSPECTOR_CONTAINER_NAME);
    }

    public override VisualElement[] GetVisualElementsToHide()
    {
        return new VisualElement[] { inspectorContainer };
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        IScpEntity inspectedEntity = GetInspectedEntity();

        // Same entity: only its values change
        if (currentDescriptor != null && currentDescriptor.GetTargetEntity() == inspectedEntity)
        {
            // Same entity as before: the existing components are only refreshed, not rebuilt.
            currentDescriptor.RefreshUI();
            return;
        }

        // Reached when the entity changed or nothing is inspected; for example, selecting two
        // walls gives a null entity, so the old descriptor is removed and the panel stays empty.
        ClearCurrentDescriptor();

        if (inspectedEntity == null || inspectorContainer == null)
        {
            return;
        }

        // An entity may have no descriptor; the panel then stays empty.
        currentDescriptor = inspectedEntity.GetInspectorDescriptor();
        if (currentDescriptor == null)
        {
            return;
        }

        // Components are created before binding, so the events raised by the entity refresh
        // components that already exist.
        currentDescriptor.CreateInspectorComponents(inspectorContainer);
        currentDescriptor.BindRefreshUIOnTarget();
        currentDescriptor.RefreshUI();
    }

    /// <summary>
    /// The entity to inspect: the selected one, when only one is selected.
    /// </summary>
    private IScpEntity GetInspectedEntity()
    {
        List<IScpEntity> selection = ScpEntitySelector.GetSelection(ESelectionType.NORMAL);
        // Zero selected entities, or two or more, inspect nothing.
        if (selection.Count != 1)
        {
            return null;
        }
        return selection[0];
    }

    private void ClearCurrentDescriptor()
    {
        if (currentDescriptor == null)
        {
            return;
        }

        // Unbinding comes before Delete, so the entity's events no longer reach the deleted
        // components.
        currentDescriptor.UnbindRefreshUIOnTarget();
        currentDescriptor.Delete();
        // Cleared so that the next RefreshUI builds a new descriptor, even for the same entity.
        currentDescriptor = null;
    }

    public override void Delete()
    {
        // The descriptor is unbound and deleted before the base displayer is deleted.
        ClearCurrentDescriptor();

        base.Delete();
    }
}
