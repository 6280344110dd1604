/*
 * Edits an int through a text field. RefreshUI shows the getter's value plus a suffix. Submitted
 * text loses that suffix, is parsed as an int, passes the optional validator and goes to the
 * setter. No format string is applied, so the number is shown in its default form.
 */
using UnityEngine.UIElements;

public class ScpIntInputField : ScpInputField
{
    public delegate int GetIntValueDelegate();
    private GetIntValueDelegate getIntValue;
    
    public delegate void SetIntValueDelegate(int value);
    private SetIntValueDelegate setIntValue;

    public delegate bool ValidateIntValueDelegate(int value);
    private ValidateIntValueDelegate validateIntValue;

    private string suffix;

    public ScpIntInputField(VisualElement rootElement, GetIntValueDelegate getIntValue, SetIntValueDelegate setIntValue, ValidateIntValueDelegate validateIntValue, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit, string suffix = "") : base(rootElement, submissionType)
    {
        this.getIntValue = getIntValue;
        this.setIntValue = setIntValue;
        this.validateIntValue = validateIntValue;

        this.suffix = suffix;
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

        // E.g. 42 with suffix " px" shows "42 px".
        textField.value = getIntValue().ToString() + suffix;
    }

    protected override void OnInputSubmitted(string value)
    {
        if (!string.IsNullOrEmpty(suffix) && value != null && value.EndsWith(suffix))
        {
            value = value.Substring(0, value.Length - suffix.Length);
        }

        // int.TryParse rejects decimals such as "2.5" and values beyond the int range such as
        // "3000000000", so neither reaches the setter.
        if(int.TryParse(value, out int newValue))
        {
            if (validateIntValue == null || validateIntValue(newValue))
            {
                setIntValue(newValue);
            }
        }

        // while typing (value changed), a partial number such as "-" stays as typed
        if (inputSubmissionType == EInputSubmissionType.OnEndEdit)
        {
            // This rewrites the text from the getter, so rejected input is replaced by the stored
            // value and accepted input is shown in canonical form, e.g. "007" becomes "7".
            RefreshUI();
        }
    }
}
