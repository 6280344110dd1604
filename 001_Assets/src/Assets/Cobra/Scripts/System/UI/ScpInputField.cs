/*
 * Base for text inputs: it finds a child TextField by name under the root element and routes its
 * text to OnInputSubmitted, which subclasses override to parse and store it. The submission type
 * picks the trigger: OnEndEdit submits once when focus leaves the field, and any other type
 * submits on every value change.
 */
using UnityEngine.UIElements;

public class ScpInputField : ScpUIElement
{
    protected EInputSubmissionType inputSubmissionType;

    protected TextField textField;
    private const string TEXT_FIELD_NAME = "TextField";

    public ScpInputField(VisualElement rootElement, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit) : base(rootElement) 
    {
        inputSubmissionType = submissionType;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        // BindInteractions and UnbindInteractions use textField, so this lookup has to run before
        // them.
        textField = FindVisualElement<TextField>(TEXT_FIELD_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        switch (inputSubmissionType)
        {
            case EInputSubmissionType.OnEndEdit:
                textField.RegisterCallback<FocusOutEvent>(OnTextFieldFocusOut);
                break;
            default:
                // Every type other than OnEndEdit lands here and submits on each keystroke.
                textField.RegisterValueChangedCallback(OnTextFieldValueChanged);
                break;
        }
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();

        // This must remove the same callback that BindInteractions added, so inputSubmissionType
        // has to stay unchanged between the two calls.
        switch (inputSubmissionType)
        {
            case EInputSubmissionType.OnEndEdit:
                textField.UnregisterCallback<FocusOutEvent>(OnTextFieldFocusOut);
                break;
            default:
                textField.UnregisterValueChangedCallback(OnTextFieldValueChanged);
                break;
        }
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }

    protected virtual void OnInputSubmitted(string input)
    {
    }

    private void OnTextFieldValueChanged(ChangeEvent<string> evt)
    {
        OnInputSubmitted(evt.newValue);
    }

    private void OnTextFieldFocusOut(FocusOutEvent evt)
    {
        // FocusOutEvent carries no text, so the field's current value is read instead.
        OnInputSubmitted(textField.value);
    }
}
