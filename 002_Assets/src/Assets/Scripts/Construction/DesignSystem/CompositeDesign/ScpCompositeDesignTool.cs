/*
 * Defines the parameters of the composite design tool and the tool that tracks composite design
 * instances. Instances enter through RegisterCompositeDesignInstance. It gives each one a passive
 * gizmo built from the visual parameters, registers its handles as selectable with the gizmos
 * manager under this tool, creates its link ports on the current building floor, and adds it to
 * the list. At most one instance is selected at a time: SelectCompositeDesignInstance unselects
 * the previous one first. Creation and deletion call ScpUndoRedoManager.ActionDone after the list
 * has been updated.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Serializable parameter set for the composite design tool. Its only field is the visual
/// parameters handed to each instance's gizmo.
/// </summary>
[System.Serializable]
public class ScpCompositeDesignToolParams : ScpToolParams
{
    public ScpCompositeDesignVisualParams compositeDesignVisualParams = default;

    public ScpCompositeDesignToolParams(ScpCompositeDesignVisualParams compositeDesignVisualParams)
    {
        this.compositeDesignVisualParams = compositeDesignVisualParams;
    }

    public ScpCompositeDesignToolParams()
    {

    }

    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_DESIGN;
    }
}

public class ScpCompositeDesignTool : ScpTool
{
    /// <summary>
    /// Every instance that registered successfully, in registration order. An instance whose gizmo
    /// could not be created is never added.
    /// </summary>
    [SerializeField]
    List<ScpCompositeDesignInstance> existingCompositeDesignInstances = new List<ScpCompositeDesignInstance>();

    /// <summary>
    /// The currently selected instance, or null. It is changed only by the select and unselect
    /// methods below.
    /// </summary>
    ScpCompositeDesignInstance selectedCompositeDesignInstance;

    [SerializeField]
    ScpCompositeDesignToolParams toolParams = default;

    public List<ScpCompositeDesignInstance> GetExistingCompositeDesignInstances()
    {
        return existingCompositeDesignInstances;
    }

    public ScpCompositeDesignInstance GetSelectedCompositeDesignInstance()
    {
        return selectedCompositeDesignInstance;
    }

    public override ScpToolParams GetToolParams()
    {
        return toolParams;
    }

    protected override void ScpUpdate()
    {
        base.ScpUpdate();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);
        // Params of any other type are ignored here, which leaves the previous toolParams in
        // place.
        if (toolParams is ScpCompositeDesignToolParams compositeDesignToolParams)
        {
            this.toolParams = compositeDesignToolParams;
        }
    }

    public override void InitializeTool()
    {
        base.InitializeTool();
        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void StopTool()
    {
        base.StopTool();
        // Handles registered under this tool are cleared before the selection is dropped, so
        // leaving the tool removes its selectable handles and leaves nothing selected.
        ScpGizmosManager.GetRef()?.ClearSelectableHandles(this);
        UnselectCurrentCompositeDesignInstance();
    }

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        // Nothing for now
    }

    public void RegisterCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        if (compositeDesignInstance == null)
        {
            return;
        }

        ScpGizmo gizmo = compositeDesignInstance.InitializeGizmo(this, toolParams.compositeDesignVisualParams, EGizmoMode.PASSIVE);
        // Without a gizmo the instance is not registered at all: it gets no handles and no link
        // ports, and it is not listed.
        if (gizmo == null)
        {
            return;
        }

        // Register selectable gizmo's handles
        foreach (ScpGizmoHandle handle in gizmo.GetAllGizmosHandles())
        {
            ScpGizmosManager.GetRef()?.RegisterSelectableHandle(handle, this);
        }

        // Link ports are created on whichever floor is current at the moment of registration.
        compositeDesignInstance.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        existingCompositeDesignInstances.Add(compositeDesignInstance);
    }

    public void RegisterCompositeDesignInstances(List<ScpCompositeDesignInstance> compositeDesignInstances)
    {
        foreach (ScpCompositeDesignInstance compositeDesignInstance in compositeDesignInstances)
        {
            RegisterCompositeDesignInstance(compositeDesignInstance);
        }
    }

    public void UnregisterCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        // Instances that are not listed are ignored, so a second call for the same instance does
        // nothing.
        if (!existingCompositeDesignInstances.Contains(compositeDesignInstance))
        {
            return;
        }

        existingCompositeDesignInstances.Remove(compositeDesignInstance);
        // The selection is dropped first so that selectedCompositeDesignInstance never points at
        // an instance that is no longer listed.
        UnselectCompositeDesignInstance(compositeDesignInstance);

        // Unregister selectable gizmo's handles
        foreach (ScpGizmoHandle handle in compositeDesignInstance.GetGizmo().GetAllGizmosHandles())
        {
            ScpGizmosManager.GetRef()?.RemoveSelectableHandle(handle, this);
        }
    }

    public ScpCompositeDesignInstance InstantiateCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign, ScpMBEntity parentEntity, bool shouldSelectCreateInstance = true)
    {
        // Creates the instance from the given design at unit scale under the parent entity,
        // passing this tool to Create.
        ScpCompositeDesignInstance compositeDesignInstance = ScpCompositeDesignInstance.Create(null, compositeDesign, Vector3.one, parentEntity, this, -1, true);
        RegisterCompositeDesignInstance(compositeDesignInstance);

        // Registration happens before selection, so a newly selected instance already has its
        // gizmo and handles.
        if (shouldSelectCreateInstance)
        {
            SelectCompositeDesignInstance(compositeDesignInstance);
        }

        ScpUndoRedoManager.ActionDone(false);
        return compositeDesignInstance;
    }

    /// <summary>
    /// Instantiate an empty composite design, that can be edited by drag and dropping it on the map
    /// </summary>
    public ScpCompositeDesignInstance CreateEmptyCompositeDesignInstance(ScpMBEntity parentEntity, bool shouldSelectCreateInstance = true)
    {
        ScpCompositeDesignInstance compositeDesignInstance = ScpCompositeDesignInstance.Create(null, null, parentEntity, null, -1, false);
        RegisterCompositeDesignInstance(compositeDesignInstance);

        if (shouldSelectCreateInstance)
        {
            SelectCompositeDesignInstance(compositeDesignInstance);
        }

        ScpUndoRedoManager.ActionDone(false);
        return compositeDesignInstance;
    }

    public bool TryDeleteSelectedCompositeDesignInstance()
    {
        if (selectedCompositeDesignInstance == null)
        {
            return false;
        }

        // Returns false only when nothing is selected. Otherwise it returns the result of
        // DeleteCompositeDesignInstance, which is true for any non-null instance.
        return DeleteCompositeDesignInstance(selectedCompositeDesignInstance);
    }

    public bool DeleteCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        if (compositeDesignInstance == null)
        {
            return false;
        }

        // The instance is unselected before Delete so that the tool's selection field is cleared
        // while the instance still exists.
        UnselectCompositeDesignInstance(compositeDesignInstance);

        compositeDesignInstance.Delete();
        existingCompositeDesignInstances.Remove(compositeDesignInstance);

        ScpUndoRedoManager.ActionDone(false);
        return true;
    }

    public bool TrySelectCompositeDesignInstanceUnderMouse()
    {
        // The mask ~(1 << 6) clears bit 6, so the raycast considers every layer except layer 6.
        ScpCompositeDesignInstanceGizmo compositeDesignInstanceGizmo = RayCastingHelper.GetComponentUnderMouse<ScpCompositeDesignInstanceGizmo>(~(1 << 6));
        if (compositeDesignInstanceGizmo == null)
        {
            return false;
        }

        ScpCompositeDesignInstance compositeDesignInstanceToSelect = compositeDesignInstanceGizmo.GetCompositeDesignInstance();
        if (compositeDesignInstanceToSelect == null)
        {
            return false;
        }

        SelectCompositeDesignInstance(compositeDesignInstanceToSelect);
        return true;
    }

    public void SelectCompositeDesignInstance(ScpCompositeDesignInstance newCompositeDesignInstance)
    {
        // Re-selecting the current instance is a no-op, so Select is not called on it a second
        // time.
        if (newCompositeDesignInstance == null || newCompositeDesignInstance == selectedCompositeDesignInstance)
        {
            return;
        }

        UnselectCurrentCompositeDesignInstance();

        selectedCompositeDesignInstance = newCompositeDesignInstance;
        selectedCompositeDesignInstance.Select();
    }

    public bool UnselectCurrentCompositeDesignInstance()
    {
        if (selectedCompositeDesignInstance == null)
        {
            return false;
        }
        UnselectCompositeDesignInstance(selectedCompositeDesignInstance);
        return true;
    }

    public void UnselectCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance)
    {
        if (compositeDesignInstance == null)
        {
            return;
        }

        // Unselect runs on the instance even when it is not the tracked selection. The field is
        // cleared only when the two match.
        compositeDesignInstance.Unselect();
        if (selectedCompositeDesignInstance == compositeDesignInstance)
        {
            selectedCompositeDesignInstance = null;
        }
    }
}
