/*
 * Unity component that, on Start, switches the camera to perspective, hooks the export button and
 * opens the last saved level. It exposes save and load actions for UI events that forward to
 * ScpLevelManager. It also holds per-tool parameter assets that RegisterToolParams hands to
 * ScpToolManager, and ActivateTool clears selections before switching a tool on.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.InputSystem;

using TMPro;

public class TempLevelUI : ScpInputReceiverMB
{
    /// <summary>
    /// Name opened by LoadLevel; an empty value opens the manager's default name, and a name with
    /// no save creates a new level.
    /// </summary>
    [SerializeField] private string levelName = "LevelDefaultName";

    [SerializeField] private ScpWallToolParams wallToolParams;
    [SerializeField] private ScpSurfaceOpeningToolParams openingToolParams;
    [SerializeField] private ScpFloorObjectToolParams floorObjectToolParams;
    [SerializeField] private ScpSimpleColumnToolParams wallColumnToolParams;
    [SerializeField] private ScpStairToolParams stairToolParams;
    [SerializeField] private ScpRoofToolParams roofToolParams;

    [SerializeField] private Button exportBtn;

    //*
    // --- Level management ---
    //*

    public void SaveCurrentLevel()
    {
        ScpLevelManager.SaveCurrentLevel();
    }

    public void LoadLevel()
    {
        ScpLevelManager.OpenLevel(levelName);
    }

    public void ExportLevel()
    {
    }

    //*
    // --- Unity Methods ---
    //*
    protected void Start()
    {
        CameraController.SwitchToCameraMode(ECameraMode.PERSPECTIVE);

        // The listener is only added when a button is assigned in the inspector.
        if (exportBtn != null)
        {
            exportBtn.onClick.AddListener(ExportLevel);
        }

        ScpLevelManager.OpenLastSavedLevel();
    }

    //*
    // --- Tools management ---
    //*

    protected void RegisterToolParams()
    {
        ScpToolManager.GetRef()?.SetToolParams(EToolName.WALL, wallToolParams);
        ScpToolManager.GetRef()?.SetToolParams(EToolName.OPENING, openingToolParams);
        ScpToolManager.GetRef()?.SetToolParams(EToolName.FLOOR, floorObjectToolParams);
        ScpToolManager.GetRef()?.SetToolParams(EToolName.STAIR, stairToolParams);
        ScpToolManager.GetRef()?.SetToolParams(EToolName.ROOF, roofToolParams);
    }

    protected bool ActivateTool(EToolName toolName)
    {
        ScpEntitySelector.ClearSelections();
        // Returns whatever the tool manager reports for the state change.
        return ScpToolManager.GetRef().ChangeToolStateFromType(toolName, EToolState.ACTIVE);
    }
}
