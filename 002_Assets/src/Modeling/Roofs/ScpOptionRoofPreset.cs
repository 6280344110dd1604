/*
 * Optional reference to a roof preset, held as the preset itself, by its library ID, or built with
 * no argument.
 */
using UnityEngine;

public class ScpOptionRoofPreset : ScpOptionalLibElement<ScpRoofPreset, ScpRoofPresetLib>
{
    public ScpOptionRoofPreset(ScpRoofPreset libElement) : base(libElement)
    {
    }

    public ScpOptionRoofPreset(int libElementID) : base(libElementID)
    {
    }

    public ScpOptionRoofPreset() { }
}
