/*
 * Generic text-backed inspector field. It shows a value read through a getter delegate in a text
 * input. When the input loses focus, a subclass converts the text to T; the field then writes it
 * through a setter delegate, tells the parent, redisplays the result and records an undo step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class ScpInspectorField<T> : ScpInspectorComponent
{
    public delegate T GetValue();
    public delegate void OnValueChanged(T value);

    protected OnValueChanged onValueChanged;
    protected GetValue getValue;

    protected Label label;
    protected TextField inputField;


    protected bool shouldShowLabel = true;
    protected string labelValue = "";

    protected const string LABEL_NAME = "Field_Label";
    protected const string INPUT_FIELD_NAME = "TextField";

    protected bool _isUndoRedoAction = true;

    public ScpInspectorField(string labelValue, OnValueChanged onValueChanged, GetValue getValue, List<ScpInspectorComponent> childrenComponents, bool isUndoRedoAction = true) : base(childrenComponents)
    {
        this.labelValue = labelValue;
        // An empty label means no label text is shown, and the branch in RefreshUI depends on
        // this.
        this.shouldShowLabel = labelValue != "";
        this.onValueChanged = onValueChanged;
        this.getValue = getValue;
        _isUndoRedoAction = isUndoRedoAction;
    }

    public string GetLabelValue() { return labelValue; }
    public void SetLabelValue(string newValue) 
    {
        if (labelValue == newValue) { return; }
        labelValue = newValue;
        RefreshUI();
    }
    public bool GetShouldShowLabel() { return shouldShowLabel; }
    public void SetShouldShowLabel(bool newValue) 
    {
        if (shouldShowLabel == newValue) { return; }
        shouldShowLabel = newValue;
        RefreshUI();
    }


    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // Edits are committed only when focus leaves the input, not on each keystroke. If the
        // prefab has no TextField of that name, no callback is registered.
        inputField?.RegisterCallback<FocusOutEvent>((evt) =>
        {
            OnFieldValueChanged(inputField.value);
        }, TrickleDown.NoTrickleDown);
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();

        label = visualElement.Q<Label>(LABEL_NAME);
        inputField = visualElement.Q<TextField>(INPUT_FIELD_NAME);
    }

    public override void Delete()
    {
        base.Delete();
    }
    
    public override void RefreshUI()
    {
        base.RefreshUI();

        if (shouldShowLabel)
        {
            label.text = labelValue;
        }
        else
        {
            label.text = "";
        }

        string value = GetValueString();
        // SetValueWithoutNotify writes the text without firing the field's change events, so a
        // redisplay is never treated as a user edit.
        inputField?.SetValueWithoutNotify(value);
    }


    protected virtual T ConvertValueToType(string value)
    {
        throw new System.InvalidCastException();
    }

    public virtual string GetValueString()
    {
        return getValue().ToString();
    }

    protected void OnFieldValueChanged(string newValue)
    {
        // Text equal to the current display string is skipped. Leaving an unchanged field
        // therefore neither calls the setter nor records an undo step.
        if(newValue == GetValueString()) { return; }
        try
        {
            T convertedValue = ConvertValueToType(newValue);
            onValueChanged(convertedValue);

            parentComponent?.OnSubFieldChange();

            // Refreshing after the setter shows the value as the getter now returns it, so a float
            // field typed as "3" then reads "3.00".
            RefreshUI();

            if (_isUndoRedoAction)
            {
                ScpUndoRedoManager.ActionDone(false);
            }
        }
        catch(System.InvalidCastException ex)
        {
            Debug.LogWarning("Error while converting the value to the type T: " + ex.Message);
            // Puts the current value back into the input, so invalid text does not stay on screen.
            RefreshUI();
        }
    }
}
