/*
 * Keeps a named color palette persisted as JSON, with a name-to-position index for lookups. Adding
 * or removing elements rebuilds the index. Loading registers the library with the scene displayer,
 * which saves it on teardown. Asking for an unknown name creates a white entry under the next free
 * ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Lib of colors, with multiple included functionalities
/// </summary>
[Serializable]
public class ScpColorLib : ScpLib
{
    [SerializeField] private List<ScpColorLibElement> colorLibElements = new();
    /// <summary>
    /// Maps each element name to its position in colorLibElements; positions shift after a removal,
    /// hence the full rebuild.
    /// </summary>
    [SerializeField] private Dictionary<string, int> colorsIndexes = new();

    private ScpColorLibDisplayer colorLibDisplayer;

    public override string GetLibPath()
    {
        return "Assets/Resources/Save/ColorLib.json";
    }

    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpColorLibElement;
    }

    public override List<ScpLibElement> GetLibElements()
    {
        return colorLibElements.ConvertAll(x => (ScpLibElement)x);
    }
    public Color GetColor(string colorName)
    {
        if (!colorsIndexes.ContainsKey(colorName))
        {
            // maxID is bumped before use, so with maxID 9 the new entry gets ID 10.
            ScpColorLibElement colorLibElement = new ScpColorLibElement(++maxID, Color.white, colorName, new List<int>(), "");
            AddLibElement(colorLibElement);
            return colorLibElement.GetColor();
        }
        return colorLibElements[colorsIndexes[colorName]].GetColor();
    }

    public override void SetLibElements(List<ScpLibElement> elements)
    {
        colorLibElements = elements.ConvertAll(x => (ScpColorLibElement)x);
    }

    public override void AddLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
            return;
        int id = libElementItem.GetElementID();
        // Tracks the highest ID seen so that generated IDs stay above it: adding ID 9 when maxID
        // is 4 raises it to 9.
        if (id > maxID)
            maxID = id;
        colorLibElements.Add(libElementItem as ScpColorLibElement);

        UpdateColorsIndexes();
    }

    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
            return;

        ScpColorLibElement tagElement = libElementItem as ScpColorLibElement;
        if (tagElement == null)
            return;

        if (!colorLibElements.Contains(tagElement))
            return;
        colorLibElements.Remove(tagElement);

        UpdateColorsIndexes();
    }

    public void UpdateColorsIndexes()
    {
        colorsIndexes.Clear();
        for (int i = 0; i < colorLibElements.Count; i++)
        {
            // Element names must be distinct, because Dictionary.Add throws on a repeated key.
            colorsIndexes.Add(colorLibElements[i].GetElementName(), i);
        }
    }

    protected override ScpLib GetSavedLib()
    {
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpColorLib>(GetLibPath());
    }

    public override void LoadLib()
    {
        base.LoadLib();
        colorLibDisplayer = ScpColorLibDisplayer.GetRef();
        colorLibDisplayer.SetColorLib(this);
        // Rebuilt here because GetColor looks names up only through the index.
        UpdateColorsIndexes();
    }
}
