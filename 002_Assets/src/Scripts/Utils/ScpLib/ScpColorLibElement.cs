/*
 * Library element carrying a single Unity Color, with ID, name, description and category IDs
 * passed to the base element; GetColor returns the color unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A color library element
/// contains a color
/// </summary>
[Serializable]
public class ScpColorLibElement : ScpLibElement
{
    [SerializeField]
    private Color color;

    public Color GetColor()
    {
        return color;
    }


    public ScpColorLibElement(int elementID, Color color, string colorName, List<int> categoryIDs, string description) : base(elementID, colorName, description, categoryIDs)
    {
        this.color = color;
    }
}
