/*
 * Base for editors that split a vector into one ScpFloatInputField per component. FindUIReferences
 * creates a float field for each suffix under the matching InputParent element. Each field's
 * getter, setter and validator call the virtual GetVectorValue, SetVectorValue and
 * ValidateVectorValue with that component's index, and subclasses override these three. RefreshUI
 * redraws every component field.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpVectorInputField : ScpUIElement
{
    private string[] inputFieldSuffixes;
    private EInputSubmissionType submissionType;

    /// <summary>
    /// Fixed from the length of the suffix array, e.g. three for "_X", "_Y", "_Z".
    /// </summary>
    private int vectorSize;

    private ScpFloatInputField[] inputFields;

    private const string INPUT_FIELD_PARENT_DEFAULT_NAME = "InputParent";

    protected virtual float GetVectorValue(int index)
    {
        return 0f;
    }

    protected virtual void SetVectorValue(int index, float value)
    {
    }

    protected virtual bool ValidateVectorValue(int index, float value)
    {
        return true;
    }

    public ScpVectorInputField(VisualElement rootElement, string[] inputFieldSuffixes, EInputSubmissionType submissionType = EInputSubmissionType.OnEndEdit) : base(rootElement)
    {
        this.submissionType = submissionType;
        this.inputFieldSuffixes = inputFieldSuffixes;
        vectorSize = inputFieldSuffixes.Length;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        // The array is rebuilt on each call, and each float field is initialized as soon as it is
        // created.
        inputFields = new ScpFloatInputField[vectorSize];

        for(int i = 0; i < vectorSize; i++)
        {
            string fieldSuffix = inputFieldSuffixes[i];
            VisualElement floatInputFieldParent = FindVisualElement<VisualElement>(INPUT_FIELD_PARENT_DEFAULT_NAME + fieldSuffix);

            if(floatInputFieldParent == null)
            {
                // A missing parent throws, so the layout must contain an InputParent element for
                // every suffix.
                throw new Exception("InputFieldParent VisualElement not found for suffix: " + fieldSuffix);
            }

            // Without this copy, every lambda would share i and read vectorSize after the loop, so
            // all edits would go to an out-of-range index.
            int index = i; // Capture the index in a local variable
            inputFields[i] = new ScpFloatInputField(floatInputFieldParent, () => GetVectorValue(index), (value) => SetVectorValue(index, value), (value) => ValidateVectorValue(index, value), submissionType);
            
            inputFields[i].Initialize();
        }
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

        // Requires FindUIReferences to have filled inputFields first.
        for(int i = 0; i < inputFields.Length; i++)
        {
            inputFields[i].RefreshUI();
        }
    }
}
