using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Abstract HUD displayer for one part of the UI Editor.
/// Needs to be in the class's name.
/// Don't initialize it with a Start() method.
/// Don't use LateUpdate() or Update().
/// Initiate it in hard via the Awake() method, or it's children's.
/// </summary>
public class ScpUIDisplayer : ScpInputReceiverMB
{
    /// <summary>
    /// Should be "UIDisplayer".
    /// </summary>
    [SerializeField] private EUIDisplayerType displayerType;

    /// <summary>
    /// Starts open, matching elements that stay visible until Close hides them.
    /// </summary>
    private bool _isOpen = true;

    protected UIDocument uiDocument;
    protected VisualElement rootVisualElement;

    protected VisualElement editWindow;

    public EUIDisplayerType GetDisplayerType()
    {
        return displayerType;
    }

    public void SetDisplayerType(EUIDisplayerType newDisplayerType)
    {
        displayerType = newDisplayerType;
    }

    public bool IsOpen()
    {
        return _isOpen;
    }

    /// <summary>
    /// Gets the name of the edit window VisualElement.
    /// </summary>
    public virtual string GetEditWindowElementName()
    {
        return "EditWindow_HoverTrigger";
    }

    /// <summary>
    /// Gets the Root VisualElement's name to search the UIElements in.
    /// </summary>
    public virtual string GetRootVisualElementName() { return null; }

    /// <summary>
    /// Gets the VisualElements to hide when the UI is closed.
    /// </summary>
    public virtual VisualElement[] GetVisualElementsToHide() { return new VisualElement[0]; }

    /// <summary>
    ///  Called by Unity when the script instance is loaded. Override if you need this method to have different behaviours.
    /// </summary>
    public virtual void Awake()
    {
        // Setup runs in Awake so references and bindings exist before any Start.
        Initialize();
    }

    /// <summary>
    /// Initializes the Displayer.
    /// </summary>
    public virtual void Initialize()
    {
        // References are found before bindings, registration follows both, and the first refresh
        // runs last, once every reference is cached.
        FindUIReferences();
        BindInteractions();
        // Without a UI manager instance the displayer is not registered, so it cannot be opened or
        // closed by type.
        ScpUIManager.GetRef()?.AddDisplayer(this, displayerType);

        RefreshUI();
    }

    /// <summary>
    /// Opens the Displayer (and its VisualElements).
    /// </summary>
    public virtual void Open()
    {
        _isOpen = true;

        // Shows the VisualElements
        foreach (VisualElement visualElement in GetVisualElementsToHide())
        {
            // Entries are null when a name lookup found nothing, and they are skipped.
            if (visualElement != null)
            {
                visualElement.style.display = DisplayStyle.Flex;
            }
        }

        // Refresh the UI
        RefreshUI();
    }

    /// <summary>
    /// Closes the Displayer (and its VisualElements).
    /// </summary>
    public virtual void Close()
    {
        // Unlike Open, closing does not refresh the UI.
        _isOpen = false;

        // Hides the VisualElements
        foreach (VisualElement visualElement in GetVisualElementsToHide())
        {
            if (visualElement != null)
            {
                visualElement.style.display = DisplayStyle.None;
            }
        }
    }

    protected virtual void BindInteractions()
    {
        // editWindow is null when no element carries that name, and binding is then skipped.
        if (editWindow != null)
        {
            RayCastingHelper.DeclareUIElementAsSceneWindow(editWindow);
        }
    }

    protected virtual void UnbindInteractions()
    {
        if (editWindow != null)
        {
            RayCastingHelper.UnregisterUIElementAsSceneWindow(editWindow);
        }
    }

    /// <summary>
    /// Destroys this Displayer's element.
    /// </summary>
    public virtual void Delete()
    {
        UnbindInteractions();

        // Unregisters only. The GameObject and its elements are left in place.
        ScpUIManager.GetRef()?.RemoveDisplayer(this, displayerType);
    }

    /// <summary>
    /// Finds the ui references of this displayer.
    /// </summary>
    public virtual void FindUIReferences()
    {
        // Also checks this GameObject. Without a UIDocument the next line throws.
        uiDocument = GetComponentInParent<UIDocument>();
        rootVisualElement = uiDocument.rootVisualElement;
        if (GetRootVisualElementName() != null)
            rootVisualElement = FindVisualElement(GetRootVisualElementName());
        // Searched inside the narrowed root, so the edit window must sit under it.
        editWindow = FindVisualElement(GetEditWindowElementName());
    }

    /// <summary>
    /// Find the VisualElement with the given name.
    /// </summary>
    /// <param name="elementName"> The name of the VisualElement to find. </param>
    /// <returns> The found VisualElement, or null if not found. </returns>
    public VisualElement FindVisualElement(string elementName)
    {
        // Q returns the first descendant with that name, or null.
        return rootVisualElement.Q(elementName);
    }

    /// <summary>
    /// Find the VisualElement of type T with the given name.
    /// </summary>
    /// <typeparam name="T"> Type of VisualElement needed (it it's a button ? input ? etc...) </typeparam>
    /// <param name="elementName"> The name of the VisualElement to find. </param>
    /// <returns> The found VisualElement, or null if not found. </returns>
    public T FindVisualElement<T>(string elementName) where T : VisualElement
    {
        return rootVisualElement.Q<T>(elementName);
    }

    /// <summary>
    /// Refreshes the values for this Displayer's divisions.
    /// </summary>
    public virtual void RefreshUI() { }
}
