/*
 * Edits a float through a UI Toolkit text field but never stores the value itself. RefreshUI reads
 * the value through the getter delegate and shows it formatted, with a suffix added. On submission
 * the text loses that suffix, is parsed, is checked by the optional validator and is passed to the
 * setter. The base class decides when submission happens.
 */
using UnityEngine.UIElements;

public class ScpFloatInputField : ScpInputField
{
    public delegate float GetFloatValueDelegate();
    private GetFloatValueDelegate getFloatValue;

    public delegate void SetFloatValueDelegate(float value);
    private SetFloatValueDelegate setFloatValue;

    public delegate bool FloatValidationDelegate(float value);
    private FloatValidationDelegate floatValidation;

    private string valueFormat;
    private string suffix;

    /// <summary>
    /// By default the field submits when focus leaves it, shows two decimals and adds no suffix.
    /// </summary>
    public ScpFloatInputField(VisualElement rootElement, GetFloatValueDelegate getFloatValue, SetFloatValueDelegate setFloatValue, FloatValidationDelegate floatValidation, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit, string valueFormat = "F2", string suffix = "") : base(rootElement, submissionType)
    {
        this.getFloatValue = getFloatValue;
        this.setFloatValue = setFloatValue;
        this.floatValidation = floatValidation;

        this.valueFormat = valueFormat;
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

        // Formatting and float.TryParse both use the current culture, so the shown text parses
        // back; e.g. 3.14159 with "F2" and suffix " m" shows "3.14 m".
        textField.value = getFloatValue().ToString(valueFormat) + suffix;
    }

    protected override void OnInputSubmitted(string newValue)
    {
        // Only an exact trailing suffix is removed: "2.5 m" becomes "2.5", but "2.5m" keeps its
        // text and fails to parse.
        if (!string.IsNullOrEmpty(suffix) && newValue != null && newValue.EndsWith(suffix))
        {
            newValue = newValue.Substring(0, newValue.Length - suffix.Length);
        }

        if(float.TryParse(newValue, out float newValueConverted))
        {
            // A null validator accepts every parsed value; a rejected or unparsable value leaves
            // the stored value untouched.
            if (floatValidation == null || floatValidation(newValueConverted))
            {
                setFloatValue(newValueConverted);
            }
        }

        // while typing (value changed), a partial number such as "1." or "-" stays as typed
        if (inputSubmissionType == EInputSubmissionType.OnEndEdit)
        {
            RefreshUI();
        }
    }
}
