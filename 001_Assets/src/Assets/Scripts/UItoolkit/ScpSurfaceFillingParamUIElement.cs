/*
 * Bundles a visual element, a button, a label and a surface filling parameter so they travel
 * together through public fields.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpSurfaceFillingParamUIElement
{
    public VisualElement rootVisualElement;
    public Button button;
    public Label label;
    public ScpSurfaceFillingParam surfaceFillingParam;
    /// <summary>
    /// Stores the four references as given, without null checks or copying.
    /// </summary>
    public ScpSurfaceFillingParamUIElement(VisualElement rootVisualElement, Button button, Label label, ScpSurfaceFillingParam surfaceFillingParam)
    {
        this.rootVisualElement = rootVisualElement;
        this.button = button;
        this.label = label;
        this.surfaceFillingParam = surfaceFillingParam;
    }

}
