/*
 * Integer variant of the text inspector field. Apart from the type tag and the parsing, its
 * overrides only defer to the base.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpIntField : ScpInspectorField<int>
{
    public ScpIntField(OnValueChanged onValueChanged, GetValue getValue, List<ScpInspectorComponent> childrenComponents, string labelValue = "") : 
        base(labelValue, onValueChanged, getValue, childrenComponents)
    {
        
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.INT_FIELD;
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }

    protected override int ConvertValueToType(string value)
    {
        int intValue = 0;
        // Text such as "12.5" or "" fails int.TryParse and becomes an InvalidCastException, so the
        // base field logs it and restores the previous number.
        if (!int.TryParse(value, out intValue))
        {
            throw new System.InvalidCastException();
        }
        return intValue;
    }
}
