/*
 * UI component that ties a TextMeshPro dropdown to the surface filling library. SetupUI must run
 * first: it finds the dropdown among the children, listens for changes and fills the options with
 * element names in library order. Picking an option maps its text back to an ID by name, and
 * setting an ID maps it back to an option index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using static UnityEngine.EventSystems.EventTrigger;

public class WallSurfaceFillerSwitcher : MonoBehaviour
{
    private ScpSurfaceFillingParamLib surfaceFillingParamLib;
    private ScpWallTool wallTool;

    [SerializeField]
    private TMP_Dropdown surfaceFillingParamDropdown;
    /// <summary>
    /// -1 until an option is picked or an ID is set.
    /// </summary>
    private int currentSurfaceFillingParamID = -1;

    public int GetCurrentSurfaceFillingParamID() { return currentSurfaceFillingParamID; }
    public void SetCurrentSurfaceFillingParamID(int newID) { 
        currentSurfaceFillingParamID = newID;
        UpdateSelection();
    }
    public void SetupUI(ScpWallTool wallTool) {
        this.wallTool = wallTool;
        surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();

        // Replaces whatever dropdown was assigned in the inspector with the first one found among
        // the children.
        surfaceFillingParamDropdown = GetComponentInChildren<TMP_Dropdown>();
        surfaceFillingParamDropdown.onValueChanged.AddListener(p => { OnSurfaceFillingParamDropdownValueChanged(); });

        SetupDropdownOptions();
    }

    public void OnSurfaceFillingParamDropdownValueChanged() {
        // Looks the ID up by the displayed name, so the result depends on how the library resolves
        // that name.
        currentSurfaceFillingParamID = surfaceFillingParamLib.GetSurfaceFillingParamIDByName(surfaceFillingParamDropdown.options[surfaceFillingParamDropdown.value].text);
    }

    private void SetupDropdownOptions() {
        surfaceFillingParamDropdown.ClearOptions();
        List<string> surfaceFillingParams = new List<string>();
        foreach (var surfaceFillingParam in surfaceFillingParamLib.GetSurfaceFillingParams()) surfaceFillingParams.Add(surfaceFillingParam.GetElementName());
        surfaceFillingParamDropdown.AddOptions(surfaceFillingParams);
    }

    public void UpdateSelection()
    {
        // Relies on the option order matching the library order set up by SetupDropdownOptions;
        // FindIndex yields -1 when no element has the current ID.
        surfaceFillingParamDropdown.value = surfaceFillingParamLib.GetSurfaceFillingParams().FindIndex(x => x.GetElementID() == currentSurfaceFillingParamID);
    }
}
