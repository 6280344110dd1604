/*
 * Owns the running tools, one per EToolName, and their params, and moves tools between states.
 * CreateTool looks up the description, takes the params (lazily filled from GetDefaultToolParams),
 * instantiates the tool by class name, sets properties, initializes it, stores it and sets it
 * INACTIVE. State changes go through ChangeToolState, which refreshes floor visibility, logs all
 * states and refreshes the library UI. MatchActiveToolsToSelection reshapes tool states to
 * whatever entities are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

public class ScpToolManager : ScpInputReceiverMB
{
    /// <summary>
    /// At most one tool per name; AddTool overwrites an existing entry.
    /// </summary>
    private Dictionary<EToolName, ScpTool> tools = new Dictionary<EToolName, ScpTool>();
    /// <summary>
    /// Left null until first use; GetToolParams and SetToolParams call RegisterToolParams when it
    /// is null.
    /// </summary>
    private Dictionary<EToolName, ScpToolParams> toolParams;

    private bool isCreatingEntity = false;
    /// <summary>
    /// Raised by AddTool with the tool's name, also when an existing tool is replaced.
    /// </summary>
    public Action<EToolName> onToolCreated;

    public static ScpToolManager GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpToolManager>(true);
    }

    public List<ScpTool> GetTools()
    {
        return new List<ScpTool>(tools.Values);
    }

    /// <summary>
    /// In test mode a missing tool is created on demand and stored, so HasToolOfType and state
    /// changes can also create tools there.
    /// </summary>
    public ScpTool GetToolOfType(EToolName toolName)
    {
        if (tools.ContainsKey(toolName))
        {
            return tools[toolName];
        }
        else if (ScpStateManager.IsInTestMode())
        {
            return CreateTool(toolName);
        }

        return null;
    }

    public ScpTool GetToolFromEntity(IScpEntity entity)
    {
        if (entity == null)
        {
            return null;
        }

        var toolName = entity.GetToolName();

        return GetToolOfType(toolName);
    }

    public bool HasToolOfType(EToolName toolName)
    {
        return GetToolOfType(toolName) != null;
    }

    /// <summary>
    /// A tool with the same name replaces the old one without the old one being stopped.
    /// </summary>
    public void AddTool(ScpTool tool)
    {
        if (tools.ContainsKey(tool.GetToolName()))
        {
            tools[tool.GetToolName()] = tool;
        }
        else
        {
            tools.Add(tool.GetToolName(), tool);
        }

        onToolCreated?.Invoke(tool.GetToolName());
    }

    public void RemoveTool(ScpTool tool)
    {
        if (tools.ContainsKey(tool.GetToolName()))
        {
            tools.Remove(tool.GetToolName());
        }
    }

    /// <summary>
    /// Iterates a copy from GetTools; the local list shadows the field of the same name.
    /// </summary>
    public List<ScpTool> GetToolsWithState(EToolState toolState)
    {
        var tools = new List<ScpTool>();
        foreach (var tool in GetTools())
        {
            if (tool.GetToolState() == toolState)
            {
                tools.Add(tool);
            }
        }

        return tools;
    }

    public List<ScpTool> GetActiveTools()
    {
        return GetToolsWithState(EToolState.ACTIVE);
    }

    public List<ScpTool> GetInactiveTools()
    {
        return GetToolsWithState(EToolState.INACTIVE);
    }

    public ScpToolParams GetToolParams(EToolName toolName)
    {
        if (toolParams == null)
        {
            RegisterToolParams();
        }

        if (toolParams.ContainsKey(toolName))
        {
            return toolParams[toolName];
        }

        return null;
    }

    public void SetToolParams(EToolName toolName, ScpToolParams toolParam)
    {
        if (toolParams == null)
        {
            RegisterToolParams();
        }

        if (toolParams.ContainsKey(toolName))
        {
            toolParams[toolName] = toolParam;
        }
        else
        {
            toolParams.Add(toolName, toolParam);
        }
    }

    /// <summary>
    /// Base returns an empty list, so without an override every tool name has no params and
    /// CreateTool warns and returns null.
    /// </summary>
    public virtual List<ScpToolParams> GetDefaultToolParams()
    {
        return new List<ScpToolParams>();
    }

    public bool IsCreatingEntity()
    {
        return isCreatingEntity;
    }

    public void SetIsCreatingEntity(bool value)
    {
        isCreatingEntity = value;
    }

    /// <summary>
    /// Replaces the dictionary, discarding params set earlier.
    /// </summary>
    public void RegisterToolParams()
    {
        toolParams = new Dictionary<EToolName, ScpToolParams>();
        foreach (var defaultToolParams in GetDefaultToolParams())
        {
            SetToolParams(defaultToolParams.GetToolName(), defaultToolParams);
        }
    }

    /// <summary>
    /// Order matters: SetProperties before InitializeTool, since a tool's init may read its params;
    /// AddTool raises onToolCreated before the tool is set INACTIVE.
    /// </summary>
    public ScpTool CreateTool(EToolName toolName)
    {
        var toolDescription = ScpToolDescription.GetToolDescriptionFromName(toolName);
        if (toolDescription == null)
        {
            Log.Warning($"no tool description for tool name : {toolName.ToString()}");
            return null;
        }

        var toolParams = GetToolParams(toolName);
        if (toolParams == null)
        {
            Log.Warning($"no tool params for tool name : {toolName.ToString()}");
            return null;
        }

        var toolInstance = SpawnTool(toolDescription);

        if (toolInstance == null)
        {
            return null;
        }

        toolInstance.SetProperties(toolParams, toolDescription.toolName);

        toolInstance.InitializeTool();

        AddTool(toolInstance);

        ChangeToolState(toolInstance, EToolState.INACTIVE);

        return toolInstance;
    }

    private ScpTool SpawnTool(ScpToolDescription toolDescription)
    {
        return (ScpTool)Activator.CreateInstance(Type.GetType(toolDescription.toolType));
    }

    /// <summary>
    /// Clears instead of nulling toolParams, so later GetToolParams calls do not refill defaults
    /// until RegisterToolParams or SetToolParams runs.
    /// </summary>
    public void Reset()
    {
        StopAllTools();
        toolParams?.Clear();
    }

    /// <summary>
    /// Creates seven tools; others are created elsewhere or, in test mode, on demand.
    /// </summary>
    public void StartAllTools()
    {
        CreateTool(EToolName.WALL);
        CreateTool(EToolName.OPENING);
        CreateTool(EToolName.FLOOR);
        CreateTool(EToolName.FREE_COLUMN);
        CreateTool(EToolName.STAIR);
        CreateTool(EToolName.ROOF);
        CreateTool(EToolName.PROPS);
    }

    /// <summary>
    /// Safe to remove while looping, since GetTools returns a copy.
    /// </summary>
    public void StopAllTools()
    {
        foreach (var tool in GetTools())
        {
            StopTool(tool);
        }
    }

    /// <summary>
    /// Gizmos are deleted before the tool's own stop, then the tool is dropped from the dictionary.
    /// </summary>
    public void StopTool(ScpTool tool)
    {
        ScpGizmosManager.GetRef()?.DeleteAllGizmosOf(tool);

        tool.StopTool();

        RemoveTool(tool);
    }

    public void StopToolOfType(EToolName toolName)
    {
        var tool = GetToolOfType(toolName);
        if (tool != null)
        {
            StopTool(tool);
        }
    }

    /// <summary>
    /// NONE means no tool is ignored.
    /// </summary>
    public void ChangeAllToolsStates(EToolState newToolState, EToolName toolNameToIgnore = EToolName.NONE)
    {
        var toolNamesToIgnore = new List<EToolName>();
        if (toolNameToIgnore != EToolName.NONE)
        {
            toolNamesToIgnore.Add(toolNameToIgnore);
        }

        ChangeAllToolsStates(newToolState, toolNamesToIgnore);
    }

    public void ChangeAllToolsStates(EToolState newToolState, List<EToolName> toolNamesToIgnore)
    {
        foreach (var tool in GetTools())
        {
            if (!toolNamesToIgnore.Contains(tool.GetToolName()))
            {
                ChangeToolState(tool, newToolState);
            }
        }
    }

    /// <summary>
    /// Change the state of the tool if possible and return true if the state is changed
    /// </summary>
    /// <param name="tool"></param>
    /// <param name="newToolState"></param>
    public bool ChangeToolState(ScpTool tool, EToolState newToolState, EToolState changeOtherToolsToState = EToolState.NONE)
    {
        // Other tools are changed first; the result reflects only the target tool, so it can be
        // false even when other tools changed state.
        if (changeOtherToolsToState != EToolState.NONE)
        {
            ChangeAllToolsStates(changeOtherToolsToState, tool.GetToolName());
        }

        var currentToolState = tool.GetToolState();
        if (currentToolState == newToolState)
        {
            return false;
        }

        tool.SetToolState(newToolState);
        ScpLevelManager.UpdateBuildingFloorVisibility();
        DebugTools();

        ScpUIManager.GetRef()
            ?.RefreshUIOfTypesOnEndOfFrame(EUIDisplayerType.LIBRARY);
        return true;
    }

    public bool ChangeToolStateFromType(EToolName toolName, EToolState newToolState, EToolState changeOtherToolsToState = EToolState.NONE)
    {
        var tool = GetToolOfType(toolName);
        if (tool == null)
        {
            return false;
        }

        return ChangeToolState(tool, newToolState, changeOtherToolsToState);
    }

    /// <summary>
    /// Returns true if at least one named tool changed; names with no tool count as unchanged.
    /// </summary>
    public bool ChangeToolStatesFromTypes(List<EToolName> toolNames, EToolState newToolState, EToolState changeOtherToolsToState = EToolState.NONE)
    {
        if (changeOtherToolsToState != EToolState.NONE)
        {
            ChangeAllToolsStates(changeOtherToolsToState, toolNames);
        }

        bool stateChangedHasSucceeded = false;

        foreach (var toolName in toolNames)
        {
            // |= keeps true once any tool changed, and still runs every call.
            stateChangedHasSucceeded |= ChangeToolStateFromType(toolName, newToolState);
        }

        return stateChangedHasSucceeded;
    }

    public void ActivateToolOfType(EToolName toolName, bool deactivateOthers = false)
    {
        ChangeToolStateFromType(toolName, EToolState.ACTIVE, deactivateOthers ? EToolState.INACTIVE : EToolState.NONE);
    }

    public void RefreshAllGizmosModes()
    {
        foreach (var tool in GetActiveTools())
        {
            tool.UpdateAllEntitiesGizmoMode();
        }
    }

    /// <summary>
    /// Example: selecting one wall activates the wall tool and deactivates the rest; selecting a
    /// wall and two floors gives names [WALL, FLOOR], any other active tool goes INACTIVE, those
    /// two go MULTI_SELECTION and all three entities get passive gizmos.
    /// </summary>
    public void MatchActiveToolsToSelection(List<IScpEntity> selectedEntities)
    {
        // Empty selection with one active tool keeps that tool active; an empty selection
        // otherwise makes every tool INACTIVE.
        if (selectedEntities.Count == 0 && GetActiveTools().Count == 1)
        {
            return;
        }

        var toolsNames = new List<EToolName>();
        foreach (var entity in selectedEntities)
        {
            var toolName = entity.GetToolName();

            if (toolsNames.Contains(toolName))
            {
                continue;
            }

            toolsNames.Add(toolName);
        }

        if (selectedEntities.Count <= 1)
        {
            ChangeToolStatesFromTypes(toolsNames, EToolState.ACTIVE, EToolState.INACTIVE);
            return;
        }

        var toolsToRemove = new List<EToolName>();
        foreach (var activeTool in GetActiveTools())
        {
            if (toolsNames.Contains(activeTool.GetToolName()))
            {
                continue;
            }

            toolsToRemove.Add(activeTool.GetToolName());
        }

        ChangeToolStatesFromTypes(toolsToRemove, EToolState.INACTIVE);
        ChangeToolStatesFromTypes(toolsNames, EToolState.MULTI_SELECTION);

        if (selectedEntities.Count > 1 && !ScpStateManager.IsInTestMode())
        {
            foreach (var entity in selectedEntities)
            {
                var tool = GetToolFromEntity(entity);
                if (tool == null)
                {
                    continue;
                }

                tool.InitializeGizmoOfEntity(entity, EGizmoMode.PASSIVE);
            }
        }
    }

    public void CancelAllEntityCreation()
    {
        foreach (var tool in GetTools())
        {
            tool.CancelEntityCreation();
        }
    }

    /// <summary>
    /// Logs lines like "Tools : WALL : ACTIVE | FLOOR : INACTIVE | "; ChangeToolState calls this on
    /// each real change.
    /// </summary>
    public void DebugTools()
    {
        var s = "Tools : ";
        foreach (var tool in GetTools())
        {
            s += tool.GetToolName().ToString() + " : " + tool.GetToolState().ToString() + " | ";
        }

        Log.Info(s);
    }
}
