/*
 * Keeps, per tool, the gizmos that tool owns and the gizmo handles that may be grabbed, and turns
 * left-click and Ctrl input into handle selection. Gizmos register their handles through
 * RegisterSelectableHandle. A left-click press raycasts on the GizmosTools layer and starts
 * grabbing the hit handle if any tool lists it, and the release ends that grab. Only one handle is
 * selected at a time, held in selectedHandle. Holding Ctrl makes IsSnappingEnabled return false
 * for its callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ScpGizmosManager : ScpInputReceiverMB
{
    private static ScpGizmosManager instance;

    //List of all gizmos and associated tools
    Dictionary<ScpTool, List<ScpGizmo>> gizmos = new Dictionary<ScpTool, List<ScpGizmo>>();
    /// <summary>
    /// Handles that may be grabbed, grouped by owning tool. A handle counts as selectable while any
    /// tool's list holds it, so a handle listed under two tools stays selectable until it is
    /// removed from both.
    /// </summary>
    Dictionary<ScpTool, List<ScpGizmoHandle>> selectableHandles = new Dictionary<ScpTool, List<ScpGizmoHandle>>();

    /// <summary>
    /// The handle being grabbed between a left-click press and its release, or null.
    /// </summary>
    private ScpGizmoHandle selectedHandle;
    private bool isCtrlPressed;

    public static ScpGizmosManager GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpGizmosManager>(true);
    }

    public static int GetGizmosLayer()
    {
        return LayerMask.NameToLayer("GizmosTools");
    }

    public static int GetGizmosLayerMask()
    {
        // Example: if the layer index were 8, the mask would be 1 << 8 = 256.
        return 1 << GetGizmosLayer();
    }

    public List<ScpGizmo> GetGizmos(ScpTool tool)
    {
        // Throws KeyNotFoundException for a tool that never had a gizmo added through AddGizmo.
        return gizmos[tool];
    }

    public bool IsCtrlPressed()
    {
        return isCtrlPressed;
    }

    public bool StartCtrlPress()
    {
        isCtrlPressed = true;
        // Both Ctrl callbacks return false, unlike TrySelectHandleUnderCursor, which returns true
        // only when it grabbed a handle.
        return false;
    }

    public bool EndCtrlPress()
    {
        isCtrlPressed = false;
        return false;
    }

    public bool IsSnappingEnabled()
    {
        // Snapping is on by default and off while Ctrl is held.
        return !IsCtrlPressed();
    }

    //-----------

    protected void Awake()
    {
        instance = this;
    }

    protected void Start()
    {
        SetupManager();
    }

    private void OnDestroy()
    {
        ScpStateManager.SetGameState(EGameState.CLOSING);
    }


    //-----------

    public void SetupManager()
    {
        // Clearing first means a second SetupManager call does not stack a second set of
        // callbacks. All four subscriptions pass the same value 3.
        RemoveAllInputSubscriptions(true);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, 3,
            TrySelectHandleUnderCursor);
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_END, 3, UnselectCurrent,
            true);
        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_START, 3, StartCtrlPress, true);
        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_END, 3, EndCtrlPress, true);
    }

    public void EndManager()
    {
        RemoveAllInputSubscriptions(true);
    }


    public void Reset()
    {
        // Only drops references: no gizmo is deleted, and the selected handle is not sent
        // EndGrabbing.
        ClearGizmos();
        selectableHandles = new Dictionary<ScpTool, List<ScpGizmoHandle>>();
        selectedHandle = null;
    }

    public void DeleteAllGizmosOf(ScpTool tool)
    {
        if (!gizmos.ContainsKey(tool))
        {
            return;
        }

        // Iterating a copy keeps the loop valid even if a Delete call removes entries from this
        // tool's list. Gizmos owned by another tool are not deleted, but the Clear below still
        // drops them from this tool's list.
        List<ScpGizmo> generationGizmos = new List<ScpGizmo>(gizmos[tool]);
        foreach (var gizmo in generationGizmos)
        {
            ScpTool gizmoTool = gizmo.GetToolOwner();
            if (gizmoTool == null || gizmoTool == tool)
            {
                gizmo.Delete();
            }
        }

        gizmos[tool].Clear();
    }

    public void ClearGizmos()
    {
        gizmos.Clear();
    }

    public void AddGizmo(ScpGizmo newGizmo, ScpTool tool)
    {
        if (tool == null)
        {
            Log.Warning("Cannot add a gizmo without a tool");
            return;
        }

        if (!gizmos.ContainsKey(tool))
        {
            gizmos.Add(tool, new List<ScpGizmo>());
        }
        else
        {
            // Duplicates are ignored, so adding the same gizmo twice leaves a single entry.
            if (gizmos[tool].Contains(newGizmo))
            {
                return;
            }
        }

        gizmos[tool].Add(newGizmo);
    }

    public void RemoveGizmo(ScpGizmo gizmoToRemove, ScpTool tool)
    {
        if (tool == null)
        {
            return;
        }

        if (!gizmos.ContainsKey(tool))
        {
            return;
        }

        if (!gizmos[tool].Contains(gizmoToRemove))
        {
            return;
        }

        gizmos[tool].Remove(gizmoToRemove);
    }

    public void RegisterSelectableHandle(ScpGizmoHandle newHandle, ScpTool tool)
    {
        if (tool == null)
        {
            // Unlike AddGizmo and RemoveSelectableHandle, which only warn on a null tool, this
            // throws, so callers must have an owning tool before registering.
            throw new Exception("Cannot register a handle without a tool");
        }

        if (!selectableHandles.ContainsKey(tool))
        {
            selectableHandles.Add(tool, new List<ScpGizmoHandle>());
        }
        else
        {
            if (selectableHandles[tool].Contains(newHandle))
            {
                return;
            }
        }

        selectableHandles[tool].Add(newHandle);
        // Only a newly registered handle gets the back-reference; a duplicate returns before
        // reaching this line.
        newHandle.SetGizmosManager(this);
    }

    public void RemoveSelectableHandle(ScpGizmoHandle handleToRemove, ScpTool tool)
    {
        if (tool == null)
        {
            Log.Warning("Cannot remove a handle without a tool");
            return;
        }

        if (!selectableHandles.ContainsKey(tool))
        {
            return;
        }

        if (!selectableHandles[tool].Contains(handleToRemove))
        {
            return;
        }

        selectableHandles[tool].Remove(handleToRemove);
    }

    public void ClearSelectableHandles(ScpTool tool)
    {
        // The current grab is ended first, even if its handle belongs to a tool whose handles are
        // kept.
        UnselectCurrent();

        //If tool is null, then we clear all selectable handles
        if (tool == null)
        {
            selectableHandles.Clear();
            return;
        }

        //Otherwise we clear only the handles of the given tool
        if (selectableHandles.ContainsKey(tool))
        {
            selectableHandles.Remove(tool);
        }
    }

    private ScpGizmoHandle FindHandleUnderMouse()
    {
        return RayCastingHelper.GetComponentUnderMouse<ScpGizmoHandle>(GetGizmosLayerMask());
    }

    public bool TrySelectHandleUnderCursor()
    {
        //If we are creating an entity, we don't want to select a handle
        if (ScpToolManager.GetRef().IsCreatingEntity())
        {
            return false;
        }

        ScpGizmoHandle handleUnderMouse = FindHandleUnderMouse();
        // No hit, or a hit on a handle that no tool lists, leaves the current selection unchanged
        // and returns false.
        if (handleUnderMouse == null || !IsHandleSelectable(handleUnderMouse))
        {
            return false;
        }

        SelectHandle(handleUnderMouse);
        return true;
    }

    public bool IsHandleSelectable(ScpGizmoHandle handle)
    {
        // Linear scan over every tool's list; the first list that contains the handle ends the
        // search.
        foreach (var selectableHandlesEntry in selectableHandles.Where(selectableHandlesEntry =>
                     selectableHandlesEntry.Value.Contains(handle)))
        {
            return true;
        }

        return false;
    }

    public void SelectHandle(ScpGizmoHandle handle)
    {
        if (selectedHandle != null)
        {
            // The previous handle is released before the selectability check, so asking to select
            // a non-selectable handle still leaves nothing selected.
            Unselect(selectedHandle);
        }

        if (!IsHandleSelectable(handle))
        {
            return;
        }

        selectedHandle = handle;
        selectedHandle.StartGrabbing();
    }

    public bool UnselectCurrent()
    {
        if (selectedHandle == null)
        {
            return false;
        }

        Unselect(selectedHandle);
        return true;
    }

    private void Unselect(ScpGizmoHandle handle)
    {
        if (handle == null)
        {
            return;
        }

        // EndGrabbing is sent to any handle passed in, but selectedHandle is cleared only when it
        // is that handle.
        handle.EndGrabbing();

        if (selectedHandle != handle)
        {
            return;
        }

        selectedHandle = null;
    }
}
