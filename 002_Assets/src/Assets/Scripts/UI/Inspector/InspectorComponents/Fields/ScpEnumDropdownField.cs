/*
 * Binds a dropdown to an enum type E. The options are the enum's names, and the chosen name is
 * parsed back into E and passed to the change delegate. The current value is shown as its ToString
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class ScpEnumDropdownField<E> : ScpDropdownField where E : Enum
{
    public delegate E GetValueEnum();
    public delegate void OnValueChangedEnum(E value);

    protected GetValueEnum getValueEnum;
    protected OnValueChangedEnum onValueChangedEnum;

    public override List<string> GetOptions()
    {
        List<string> options = new List<string>();
        // Options follow the enum's declared values. For an enum with A and B, the options are
        // ["A", "B"].
        foreach (E enumValue in Enum.GetValues(typeof(E)))
        {
            options.Add(enumValue.ToString());
        }
        return options;
    }

    public override string GetCurrentOptionValue()
    {
        return getValueEnum().ToString();
    }

    public override void SetCurrentOptionValue(string optionValue)
    {
        // Enum.Parse throws on a name that E does not define. Choices built by GetOptions parse
        // back, for example "B" to E.B.
        E enumValue = (E) Enum.Parse(typeof(E), optionValue);
        onValueChangedEnum(enumValue);
    }

    public ScpEnumDropdownField(GetValueEnum getValueEnum, OnValueChangedEnum onValueChangedEnum, List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
        this.getValueEnum = getValueEnum;
        this.onValueChangedEnum = onValueChangedEnum;
    }
}
