/*
 * Makes the edit window behave as a scene area rather than a UI panel for mouse input. OnValidate
 * tags the displayer as EDIT_WINDOW. FindUIReferences looks up the hover trigger element by name.
 * Initialize then attaches enter and leave callbacks that report to RayCastingHelper whether the
 * mouse counts as being over UI.
 */
using UnityEngine.UIElements;

public class ScpEditWindowUIDisplayer : ScpUIDisplayer
{
    #region UI Names

    private const string EDIT_WINDOW_NAME = "EditWindow_HoverTrigger";

    #endregion

    #region Methods

    /// <summary>
    /// Called when is loaded or changed
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.EDIT_WINDOW);
    }

    /// <summary>
    /// Callbacks are registered after base.Initialize because that call runs the overridden
    /// FindUIReferences, which assigns editWindow; registering first would dereference null.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Hovering
        editWindow.RegisterCallback<MouseEnterEvent>(OnEditWindowStartHover);
        editWindow.RegisterCallback<MouseLeaveEvent>(OnEditWindowEndHover);
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        // Hovering
        editWindow = uiDocument.rootVisualElement.Q(EDIT_WINDOW_NAME);
    }

    /// <summary>
    /// Refresh the UI elements with the values from the variables.
    /// </summary>
    public override void RefreshUI()
    {
        base.RefreshUI();
    }

    #endregion

    private void OnEditWindowStartHover(MouseEnterEvent evt)
    {
        // The base BindInteractions declares this element as a scene window, so entering it
        // reports the mouse as not over UI and leaving reports the reverse.
        RayCastingHelper.SetIsMouseOverUI(false);
    }

    private void OnEditWindowEndHover(MouseLeaveEvent evt)
    {
        RayCastingHelper.SetIsMouseOverUI(true);
    }
}
