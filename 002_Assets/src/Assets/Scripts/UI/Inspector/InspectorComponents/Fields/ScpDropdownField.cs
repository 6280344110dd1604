/*
 * A dropdown inspector field whose options and value come from three virtual members that
 * subclasses must override. The base versions throw. Initialize fills the choices from GetOptions,
 * a user choice is passed to SetCurrentOptionValue, and RefreshUI shows GetCurrentOptionValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

public class ScpDropdownField : ScpInspectorComponent
{
    DropdownField dropdown;

    protected const string DROPDOWN_NAME = "Dropdown";

    /// <summary>
    /// Any subclass used here must override all three members, since the base bodies throw.
    /// </summary>
    public virtual List<string> GetOptions()
    {
        throw new NotImplementedException();
    }

    public virtual string GetCurrentOptionValue()
    {
        throw new NotImplementedException();
    }

    public virtual void SetCurrentOptionValue(string optionValue)
    {
        throw new NotImplementedException();
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.DROPDOWN_FIELD;
    }

    public ScpDropdownField(List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
        // Filling the choices needs the dropdown reference, so FindUIRefs must already have run.
        SetupDropdownOptions();
    }

    private void SetupDropdownOptions()
    {
        // Clearing first means repeat calls replace the options instead of appending to them.
        dropdown.choices.Clear();
        foreach (string option in GetOptions())
        {
            dropdown.choices.Add(option);
        }
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        // The string is passed on unchanged. Converting it back to a typed value is left to the
        // subclass.
        dropdown.RegisterValueChangedCallback(evt =>
        {
            SetCurrentOptionValue(evt.newValue);
        });
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        dropdown = visualElement.Q<DropdownField>(DROPDOWN_NAME);
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        // Assigning value raises the change callback when it differs from what is shown, which
        // writes it back through SetCurrentOptionValue.
        dropdown.value = GetCurrentOptionValue();
    }
}
