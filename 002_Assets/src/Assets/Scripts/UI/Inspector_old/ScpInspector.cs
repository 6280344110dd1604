/*
 * Inspector panel that shows one component for the single selected entity. RefreshUI first
 * reconciles the components with the current normal selection: it drops panels whose tool does not
 * match and creates the missing one from parameters built per tool. It then refreshes every
 * remaining panel. Panels are loaded from Resources prefabs under componentsParent and tracked in
 * a dictionary keyed by tool name, so at most one panel per tool exists. Panels remove themselves
 * through UnregisterComponent when deleted.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpInspector : ScpOpenable
{
    /// <summary>
    /// Cached by GetRef and filled on the first call by searching the scene.
    /// </summary>
    public static ScpInspector instance;

    [SerializeField]
    protected Transform componentsParent;

    // Inspector Component Management

    public static ScpInspector GetRef()
    {
        if (instance == null)
        {
            // The scene search runs only while the cache is null; if no inspector exists it stays
            // null and the search repeats on the next call.
            instance = UnityEngine.Object.FindObjectOfType<ScpInspector>();
        }

        return instance;
    }

    public void Setup()
    {
    }

    public ScpInspectorComponent_old CreateInspectorComponent(EToolName toolName, ScpInspectorComponentParams componentParams)
    {
        string prefabPath = componentParams.GetComponentPrefabPath();
        // The prefab path comes from the params subclass, so each entity type chooses its own
        // panel.
        GameObject prefab = Resources.Load<GameObject>(prefabPath);

        if (prefab == null)
        {
            Log.Error($"No prefab found at path: {prefabPath}");
            return null;
        }

        ScpInspectorComponent_old newComponent = Instantiate(prefab, componentsParent).GetComponent<ScpInspectorComponent_old>();
        // Setup runs before registration, so the panel already holds its entity and listeners when
        // it becomes visible to RefreshUI.
        newComponent.Setup(this, componentParams);
        RegisterComponent(toolName, newComponent);

        return newComponent;
    }

    /// <summary>
    /// One panel per tool name; RegisterComponent ignores a second panel for a tool already
    /// present.
    /// </summary>
    protected Dictionary<EToolName, ScpInspectorComponent_old> components = new Dictionary<EToolName, ScpInspectorComponent_old>();

    // Inspector Management

    public void Reset()
    {
        ClearComponents();
    }

    private void ClearComponents()
    {
        foreach (ScpInspectorComponent_old component in components.Values)
        {
            // Destroy only schedules removal, so the objects linger until the end of the frame
            // even though the dictionary is emptied at once.
            Destroy(component.gameObject);
        }
        components.Clear();
    }

    private void RegisterComponent(EToolName toolName, ScpInspectorComponent_old componentOld)
    {
        if (!components.ContainsKey(toolName))
        {
            components.Add(toolName, componentOld);
        }
    }

    // From the gameObject
    public void UnregisterComponent(ScpInspectorComponent_old componentOld)
    {
        // Research componentOld in components
        EToolName toolName = EToolName.NONE;
        // Linear search by value; if the panel is not found, toolName stays NONE.
        foreach (var component in components)
        {
            if (component.Value == componentOld)
            {
                toolName = component.Key;
                break;
            }
        }
        UnregisterComponent(toolName);
    }

    private void UnregisterComponent(EToolName toolName)
    {
        if (components.ContainsKey(toolName))
        {
            components.Remove(toolName);
        }
    }

    public void RefreshUI()
    {
        // Reconciling before refreshing means the loop below refreshes only the panels for the
        // current selection.
        MatchComponentsToSelection(ScpEntitySelector.GetSelection(ESelectionType.NORMAL));
        foreach (ScpInspectorComponent_old component in components.Values)
        {
            component.RefreshUI();
        }
    }

    private void MatchComponentsToSelection(List<IScpEntity> entities)
    {
        // Multi Object
        if (entities.Count > 1 || entities.Count == 0)
        {
            // Zero or several selected entities show no panels.
            ClearComponents();
            return;
        }

        // just one object
        IScpEntity entity = entities[0];
        EToolName toolName = entity.GetToolName();

        // Handle Inspector
        List<ScpInspectorComponent_old> componentsToDelete = new List<ScpInspectorComponent_old>();
        foreach (EToolName componentToolName in components.Keys)
        {
            if (componentToolName != toolName)
            {
                // find component
                componentsToDelete.Add(components[componentToolName]);
            }
        }

        // Deletion happens in a second loop because Delete calls UnregisterComponent, which
        // removes dictionary entries, and changing the dictionary while enumerating Keys would
        // throw.
        foreach (ScpInspectorComponent_old component in componentsToDelete)
        {
            component.Delete();
        }

        ScpInspectorComponentParams componentParams = GetParamsFromToolName(toolName, entity);
        // Tools without a panel give null params; no new panel is made when one for this tool
        // already exists.
        if (componentParams == null || components.ContainsKey(toolName))
        {
            return;
        }

        var newComponent = CreateInspectorComponent(toolName, componentParams);

        // Registration inside CreateInspectorComponent has already added this tool, so this call
        // finds the key and changes nothing.
        RegisterComponent(toolName, newComponent);
    }

    private ScpInspectorComponentParams GetParamsFromToolName(EToolName toolName, IScpEntity entity)
    {
        // Each case wraps the entity in its tool's params type; the as casts leave the params
        // field null when the entity is not of the expected class.
        switch (toolName)
        {
            // Building Tools
            case EToolName.SIMPLE_COLUMN:
                return new ScpSimpleColumnInspectorComponentParams(entity as ScpSimpleColumn);
            case EToolName.LINKED_COLUMN:
                return new ScpLinkedColumnInspectorComponentParams(entity as ScpLinkedColumn);
            case EToolName.CHAINED_COLUMN:
                return new ScpChainedColumnInspectorComponentParams(entity as ScpChainedColumn);

            // Design tools
            case EToolName.DESIGN_ITEM_SPAWNER:
                return new ScpDesignItemSpawnerInspectorComponentParams(entity as ScpDesignSpawner);
            case EToolName.COMPOSITE_DESIGN_SPAWNER:
                return new ScpCompositeDesignSpawnerInspectorComponentParams(entity as ScpDesignSpawner);

            case EToolName.SURFACE:
                return new ScpSurfaceObjectInspectorComponentParams(entity as ScpSurfaceObject);

            default:
                return null;
        }
    }
}
