using System;
using UnityEngine.UIElements;

/// <summary>
/// A UI element in the UI Editor.
/// </summary>
public class ScpUIElement
{
    protected VisualElement rootElement;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScpUIElement"/> class.
    /// </summary>
    /// <param name="rootElement">Root element of this UI element.</param>
    public ScpUIElement(VisualElement rootElement)
    {
        // Fails at construction, since every lookup and Delete dereference rootElement.
        if (rootElement == null)
            throw new ArgumentNullException(nameof(rootElement));

        this.rootElement = rootElement;
    }

    /// <summary>
    /// Initializes the UI Element.
    /// </summary>
    public virtual void Initialize()
    {
        // References are cached before handlers are attached to them.
        FindUIReferences();
        BindInteractions();
    }

    /// <summary>
    /// Finds the ui references of this element.
    /// </summary>
    protected virtual void FindUIReferences()
    {
    }

    /// <summary>
    /// Finds the visualElement in the rootElement.
    /// </summary>
    protected VisualElement FindVisualElement(string name)
    {
        return rootElement.Q<VisualElement>(name);
    }
    /// <summary>
    /// Finds the visualElement of type T in the rootElement.
    /// </summary>
    protected T FindVisualElement<T>(string name) where T : VisualElement
    {
        return rootElement.Q<T>(name);
    }

    protected virtual void BindInteractions()
    {
    }

    protected virtual void UnbindInteractions()
    {
    }

    public virtual void Delete()
    {
        UnbindInteractions();

        // Detaches the subtree. The wrapper still holds its references afterwards.
        rootElement.RemoveFromHierarchy();
    }

    /// <summary>
    /// Shows the UI Element.
    /// </summary>
    public virtual void Show()
    {
        rootElement.style.display = DisplayStyle.Flex;
        // Restores position picking on show, overriding any Ignore set in the template.
        rootElement.pickingMode = PickingMode.Position;
    }

    /// <summary>
    /// Hides the UI Element.
    /// </summary>
    public virtual void Hide()
    {
        rootElement.style.display = DisplayStyle.None;
        // Ignore keeps the hidden element out of pointer picking as well as layout.
        rootElement.pickingMode = PickingMode.Ignore;
    }

    /// <summary>
    /// Refreshes the values for this element's divisions.
    /// </summary>
    public virtual void RefreshUI()
    {
    }
}
