using System;
using UnityEngine;

/// <summary>
/// A stair of the automatic building, from its foot to its top (seen from above), with its width and style.
/// </summary>
[Serializable]
public class ScpAutoStairInfos
{
    public Vector2 positionFrom;
    public Vector2 positionTo;
    public float width;
    public string styleName;

    public ScpAutoStairInfos(Vector2 positionFrom, Vector2 positionTo, float width, string styleName)
    {
        this.positionFrom = positionFrom;
        this.positionTo = positionTo;
        this.width = width;
        this.styleName = styleName;
    }
}
