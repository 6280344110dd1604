/// <summary>
/// When an input field submits its text: when the edit ends (focus leaves the field) or at each change of its value.
/// </summary>
public enum EInputSubmissionType
{
    OnEndEdit,
    OnValueChanged
}
