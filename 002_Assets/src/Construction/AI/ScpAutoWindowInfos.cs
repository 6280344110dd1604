using System;
using UnityEngine;

/// <summary>
/// A window of the automatic building: its centre on the wall, the wall's direction, its size, its height
/// above the floor and its style.
/// </summary>
[Serializable]
public class ScpAutoWindowInfos
{
    public Vector2 position;
    public Vector2 direction;
    public float width;
    public float height;
    public float baseHeightOffset;
    public string styleName;

    public ScpAutoWindowInfos(Vector2 position, Vector2 direction, float width, float height, float baseHeightOffset, string styleName)
    {
        this.position = position;
        this.direction = direction;
        this.width = width;
        this.height = height;
        this.baseHeightOffset = baseHeightOffset;
        this.styleName = styleName;
    }
}
