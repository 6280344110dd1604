/*
 * Holds the UI Toolkit elements that show one texture item, namely its container, button, label
 * and geometry-data indicator, alongside the ScpTextureItem they display.
 */
using ByteCobra.Logging;

using ShaderFaceCombiner;


using UnityEngine;
using UnityEngine.UIElements;

public class TextureItemUIElement
{
    public VisualElement visualElement;
    public Button button;
    public Label label;

    public VisualElement hasGeometryDataIndicator;

    public ScpTextureItem textureItem;

    /// <summary>
    /// Stores each reference exactly as passed, with no null checks, so the caller must already
    /// have built or queried every element.
    /// </summary>
    public TextureItemUIElement(VisualElement visualElement, Button button, Label label, VisualElement hasGeometryDataIndicator, ScpTextureItem textureItem)
    {
        this.visualElement = visualElement;
        this.button = button;
        this.label = label;
        this.hasGeometryDataIndicator = hasGeometryDataIndicator;
        this.textureItem = textureItem;
    }
}
