/*
 * A checkbox-style inspector field backed by a getter delegate and a change delegate. A click
 * sends the negated current value through the change delegate and then redraws. The icon is drawn
 * only from the getter, so it shows whatever the owner actually stored.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpBoolField : ScpInspectorComponent
{
    public delegate bool GetValueBool();
    public delegate void OnValueChangedBool(bool value);

    /// <summary>
    /// The field keeps no value of its own; every read goes through this delegate.
    /// </summary>
    private GetValueBool _getValueBool;
    private OnValueChangedBool _onValueChangedBool;

    private Button _toggleButton;
    private VisualElement _toggleIcon;

    protected const string TOGGLE_BUTTON_NAME = "Button_Toggle";
    protected const string TOGGLE_ICON_NAME = "Icon_ToggleCheck";
    protected const string TOGGLE_ICON_CHECKED = "Icon_Toggle_Active";
    protected const string TOGGLE_ICON_UNCHECKED = "Icon_Toggle_Inactive";

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.BOOL_FIELD;
    }

    public ScpBoolField(GetValueBool getValueBool, OnValueChangedBool onValueChangedBool, List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
        _getValueBool = getValueBool;
        _onValueChangedBool = onValueChangedBool;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        _toggleButton.clickable.clicked += () =>
        {
            // The new value is computed from the getter at click time, not from the icon. For
            // example, true leads to _onValueChangedBool(false).
            _onValueChangedBool(!_getValueBool());
            RefreshUI();
        };
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        _toggleButton = GetVisualElement().Q<Button>(TOGGLE_BUTTON_NAME);
        // The icon is searched for inside the toggle button, not the whole element.
        _toggleIcon = _toggleButton.Q<VisualElement>(TOGGLE_ICON_NAME);
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        RefreshToggleIcon();
    }

    private void RefreshToggleIcon()
    {
        bool isChecked = _getValueBool();
        // Removing the opposite class first leaves exactly one of the two state classes on the
        // icon.
        _toggleIcon.RemoveFromClassList(isChecked ? TOGGLE_ICON_UNCHECKED : TOGGLE_ICON_CHECKED);
        _toggleIcon.AddToClassList(isChecked ? TOGGLE_ICON_CHECKED : TOGGLE_ICON_UNCHECKED);
    }

}
