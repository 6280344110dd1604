using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
public class ScpTempStairEditor : MonoBehaviour
{
    [SerializeField]
    private List<ScpStairPreset> actualStairPresets = new List<ScpStairPreset>();

    protected void Awake()
    {
        ReloadLib();
    }

    public void ReloadLib()
    {
        ScpStairPresetLib lib = ScpLibManager.GetLibOfType<ScpStairPresetLib>();

        actualStairPresets = new List<ScpStairPreset>(lib.GetStairPresets());
    }

    public void SaveLib()
    {
        ScpStairPresetLib stairPresetLib = ScpLibManager.GetLibOfType<ScpStairPresetLib>();
        stairPresetLib.SetLibElements(actualStairPresets.ConvertAll<ScpLibElement>(x => x));

        stairPresetLib.SaveLib();
    }
}
#endif // UNITY_EDITOR
