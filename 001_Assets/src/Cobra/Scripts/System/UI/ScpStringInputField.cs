/*
 * Binds a text field directly to a string value through getter, setter and optional validator
 * delegates, with no parsing and no suffix. A submitted string is stored when it passes the
 * validator or when no validator is given; otherwise the field is redrawn from the getter.
 */
using UnityEngine.UIElements;

public class ScpStringInputField : ScpInputField
{
    public delegate string GetStringValueDelegate();
    private GetStringValueDelegate getStringValue;

    public delegate void SetStringValueDelegate(string value);
    private SetStringValueDelegate setStringValue;

    public delegate bool ValidateStringValueDelegate(string value);
    private ValidateStringValueDelegate validateStringValue;

    public ScpStringInputField(VisualElement rootElement, GetStringValueDelegate getStringValue, SetStringValueDelegate setStringValue, ValidateStringValueDelegate validateStringValue = null, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit) : base(rootElement, submissionType)
    {
        this.getStringValue = getStringValue;
        this.setStringValue = setStringValue;

        this.validateStringValue = validateStringValue;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        textField.value = getStringValue();
    }

    /// <summary>
    /// Unlike the numeric fields, an accepted value does not call RefreshUI here, so the field
    /// keeps the typed text. With per-change submission, every keystroke that passes the validator
    /// reaches the setter.
    /// </summary>
    protected override void OnInputSubmitted(string value)
    {
        if(validateStringValue == null || validateStringValue(value))
        {
            setStringValue(value);
        }
        else
        {
            RefreshUI();
        }
    }
}
