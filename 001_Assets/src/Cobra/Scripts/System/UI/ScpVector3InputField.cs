/*
 * Edits a Vector3 as three float fields bound to the child elements named InputParent_X,
 * InputParent_Y and InputParent_Z, with component indexes 0, 1 and 2 mapped to x, y and z. Every
 * per-component read, write or check fetches the whole vector from the getter, so one field edit
 * changes a single component and keeps the other two as currently stored. Validation runs on the
 * whole candidate vector, not on the lone component.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpVector3InputField : ScpVectorInputField
{
    protected override float GetVectorValue(int index)
    {
        Vector3 _currentValue = getVector3Value();

        // Any index other than 0 or 1 falls through to z.
        switch(index)
        {
            case 0:
                return _currentValue.x;
            case 1:
                return _currentValue.y;
            default:
                return _currentValue.z;
        }
    }

    protected override void SetVectorValue(int index, float value)
    {
        // Vector3 is a struct, so this is a copy, and changing it has no effect until it is passed
        // to the setter below. Example: stored (1, 2, 3) with index 1 and value 5 sends (1, 5, 3).
        Vector3 _currentValue = getVector3Value();

        if(index == 0)
        {
            _currentValue.x = value;
        }
        else if(index == 1)
        {
            _currentValue.y = value;
        }
        else
        {
            _currentValue.z = value;
        }

        setVector3Value(_currentValue);
    }

    protected override bool ValidateVectorValue(int index, float value)
    {
        // A null validator accepts every value; the candidate vector is built only when a
        // validator is set.
        if (validateVector3Value == null) return true;

        Vector3 currentValue = getVector3Value();

        if (index == 0)
        {
            currentValue.x = value;
        }
        else if (index == 1)
        {
            currentValue.y = value;
        }
        else
        {
            currentValue.z = value;
        }

        return validateVector3Value(currentValue);
    }

    public delegate Vector3 GetVector3ValueDelegate();
    private GetVector3ValueDelegate getVector3Value;

    public delegate void SetVector3ValueDelegate(Vector3 value);
    private SetVector3ValueDelegate setVector3Value;

    public delegate bool ValidateVector3ValueDelegate(Vector3 value);
    private ValidateVector3ValueDelegate validateVector3Value;

    public ScpVector3InputField(VisualElement rootElement, GetVector3ValueDelegate getVector3Value, SetVector3ValueDelegate setVector3Value, ValidateVector3ValueDelegate validateVector3Value, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit) : base(rootElement, new string[] {"_X", "_Y", "_Z"}, submissionType)
    {
        this.getVector3Value = getVector3Value;
        this.setVector3Value = setVector3Value;

        this.validateVector3Value = validateVector3Value;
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
    }
}
