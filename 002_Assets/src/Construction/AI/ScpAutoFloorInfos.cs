using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The floor slab of one room of the automatic building: its outline, thickness and style.
/// </summary>
[Serializable]
public class ScpAutoFloorInfos
{
    public List<Vector2> borderPoints = new();
    public float thickness;
    public string styleName;

    public ScpAutoFloorInfos(List<Vector2> borderPoints, float thickness, string styleName)
    {
        this.borderPoints = borderPoints;
        this.thickness = thickness;
        this.styleName = styleName;
    }
}
