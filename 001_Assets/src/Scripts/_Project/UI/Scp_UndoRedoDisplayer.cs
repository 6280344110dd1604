/*
 * Connects undo and redo to both on-screen buttons and keyboard input actions, all routed to the
 * static undo/redo manager. RefreshUI enables each button only when the manager reports the action
 * is possible. Keyboard handlers check availability themselves and return a bool reporting whether
 * the action ran.
 */
using UnityEngine.UIElements;

public class ScpUndoRedoDisplayer : ScpUIDisplayer
{
    private Button undoButton;
    private Button redoButton;
    private const string UNDO_BUTTON_PARENT_NAME = "Button_Undo";
    private const string REDO_BUTTON_PARENT_NAME = "Button_Redo";
    /// <summary>
    /// Both buttons share this inner name and are told apart by their parent element.
    /// </summary>
    private const string UNDO_REDO_BUTTON_NAME = "Button_UndoRedo";

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.UNDO_REDO);
    }

    public override void Initialize()
    {
        base.Initialize();
        SetupButtons();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        VisualElement undoButtonParent = uiDocument.rootVisualElement.Q<VisualElement>(UNDO_BUTTON_PARENT_NAME);
        undoButton = undoButtonParent.Q<Button>(UNDO_REDO_BUTTON_NAME);

        VisualElement redoButtonParent = uiDocument.rootVisualElement.Q<VisualElement>(REDO_BUTTON_PARENT_NAME);
        redoButton = redoButtonParent.Q<Button>(UNDO_REDO_BUTTON_NAME);
    }

    protected override void BindInteractions()
    {
        // The keyboard Undo and Redo are subscribed to the start of a key press, with the
        // interaction type and flags passed as given here.
        SubscribeToInput(
            EInputAction.UNDO, EInputPressStep.PRESS_START, EInputInteractionType.KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER
            , Undo, true, true, false);
        SubscribeToInput(
            EInputAction.REDO, EInputPressStep.PRESS_START, EInputInteractionType.KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER
            , Redo, true, true, false);
    }

    private void SetupButtons()
    {
        undoButton.clickable.clicked += OnUndoButtonClicked;
        redoButton.clickable.clicked += OnRedoButtonClicked;
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        // Re-evaluated on every refresh so the buttons follow the manager's history state.
        undoButton.SetEnabled(ScpUndoRedoManager.CanUndo());
        redoButton.SetEnabled(ScpUndoRedoManager.CanRedo());
    }

    private bool Undo()
    {
        if (!ScpUndoRedoManager.CanUndo()) return false;
        ScpUndoRedoManager.Undo();
        return true;
    }

    /// <summary>
    /// No availability check is made here, because RefreshUI disables the button whenever CanUndo
    /// is false. OnRedoButtonClicked relies on CanRedo in the same way.
    /// </summary>
    private void OnUndoButtonClicked()
    {
        ScpUndoRedoManager.Undo();
    }

    private bool Redo()
    {
        if (!ScpUndoRedoManager.CanRedo()) return false;
        ScpUndoRedoManager.Redo();
        return true;
    }

    private void OnRedoButtonClicked()
    {
        ScpUndoRedoManager.Redo();
    }
}
