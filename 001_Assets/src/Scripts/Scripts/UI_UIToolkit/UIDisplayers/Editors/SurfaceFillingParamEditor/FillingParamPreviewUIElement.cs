/*
 * A standalone preview tile for one surface filling param, not derived from ScpUIElement. Its
 * constructor at once finds the button and label in the given root, binds the click callback, and
 * fills in the title and texture. Delete unbinds the callback and removes the root from the
 * hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class FillingParamPreviewUIElement
{
    private VisualElement rootElement;

    // UI Element
    const string BUTTON_NAME = "AssetPreview_Button";
    const string LABEL_NAME  = "Title_Label";

    private Button button;
    private Label label;

    // Data
    private ScpSurfaceFillingParam fillingParam;

    // Actions
    private System.Action onClick;

    // Getters / Setters
    public ScpSurfaceFillingParam GetSurfaceFillingParam()
    {
        return this.fillingParam;
    }

    /// <summary>
    /// Unbinds before swapping, because removing after the swap would target the new callback and
    /// leave the old one attached.
    /// </summary>
    private void SetOnClick(System.Action newOnClick)
    {
        UnbindInteractions();
        this.onClick = newOnClick;
        BindInteractions();
    }

    public FillingParamPreviewUIElement(ScpSurfaceFillingParam fillingParam, VisualElement rootElement, System.Action onClick)
    {
        this.fillingParam = fillingParam;
        this.rootElement  = rootElement;
        this.onClick      = onClick;
        Initialize();
    }

    private void Initialize()
    {
        FindElementsReferences();
        BindInteractions();
        RefreshUI();
    }

    private void FindElementsReferences()
    {
        this.button = rootElement.Q<Button>(BUTTON_NAME);
        this.label  = rootElement.Q<Label>(LABEL_NAME);
    }

    private void BindInteractions()
    {
        this.button.clickable.clicked += this.onClick;
    }

    private void UnbindInteractions()
    {
        this.button.clickable.clicked -= this.onClick;
    }

    public void Delete()
    {
        // The callback is unbound before the root leaves the hierarchy.
        UnbindInteractions();
        this.rootElement.RemoveFromHierarchy();
    }

    private void RefreshUI()
    {
        this.label.text = fillingParam.GetElementName();

        // Without a texture the button keeps its template background.
        Texture2D tex = fillingParam.GetPreviewTexture(true, false);

        if (tex != null)
        {
            // The sprite spans the whole texture with a centred pivot, so a 256 by 128 texture
            // gives Rect(0, 0, 256, 128); StretchToFill then stretches it over the button.
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            this.button.style.backgroundImage = new StyleBackground(sprite);
            this.button.style.unityBackgroundScaleMode = ScaleMode.StretchToFill;
        }
    }
}
