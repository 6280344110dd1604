/*
 * Holds an editable copy of the roof presets: Awake loads it from the roof preset library, and
 * SaveLib writes the list back into the library and saves it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpTempRoofPresetEditor : MonoBehaviour
{
    [SerializeField] private List<ScpRoofPreset> actualRoofPresets = new List<ScpRoofPreset>();
    protected void Awake()
    {
        ReloadLib();
    }

    public void ReloadLib()
    {
        ScpRoofPresetLib roofPresetLib = ScpLibManager.GetLibOfType<ScpRoofPresetLib>();
        actualRoofPresets = new List<ScpRoofPreset>(roofPresetLib.GetRoofPresets());
    }

    public void SaveLib()
    {
        ScpRoofPresetLib roofPresetLib = ScpLibManager.GetLibOfType<ScpRoofPresetLib>();
        // Each preset is passed as its ScpLibElement base type.
        roofPresetLib.SetLibElements(actualRoofPresets.ConvertAll<ScpLibElement>((x) => { return x; } ));
        roofPresetLib.SaveLib();
    }
}
