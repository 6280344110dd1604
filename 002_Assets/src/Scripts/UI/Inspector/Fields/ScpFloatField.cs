/*
 * Text inspector field for float values. It formats the value read through the getter with a fixed
 * number of decimals and an optional unit suffix. Edited text is parsed back after stripping that
 * suffix, and an optional range clamps both the shown value and the parsed value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;


public class ScpFloatField : ScpInspectorField<float>
{
    //Class used to store the floats min and max values if needed
    public class FloatRange
    {
        public float min;
        public float max;

        /// <summary>
        /// Min is checked first, so with a range of 0 to 10 an input of 12 gives 10 and -3 gives 0.
        /// </summary>
        public float ClampValue(float value)
        {
            if (value < min) { return min; }
            if (value > max) { return max; }
            return value;
        }

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }


    private FloatRange floatRange;

    public ScpFloatField(OnValueChanged onValueChanged, GetValue getValue, List<ScpInspectorComponent> childrenComponents, string labelValue = "", int decimalsCount = 2, string unitSufix = "", FloatRange floatRange = null) :
    base(labelValue, onValueChanged, getValue, childrenComponents)
    {
        this.floatRange = floatRange;
        this.unitSufix = unitSufix;
        this.decimalsCount = decimalsCount;
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.FLOAT_FIELD;
    }

    /// <summary>
    /// These initializers run before the constructor body, so the values passed to the constructor
    /// always win.
    /// </summary>
    private string unitSufix = "";
    private int decimalsCount = 2;

    public string GetValueFormat()
    {
        // With the default of 2 this gives "F2", so 3 is shown as "3.00".
        return "F" + decimalsCount;
    }

    public override string GetValueString()
    {
        float value = getValue();

        if (floatRange != null)
        {
            value = floatRange.ClampValue(value);
        }

        string output = value.ToString(GetValueFormat());

        if (unitSufix != "")
        {
            output += unitSufix;
        }

        return output;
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


    protected override float ConvertValueToType(string value)
    {
        if (unitSufix != "") { value = value.Replace(unitSufix, ""); }

        float floatValue = 0;
        // A failed parse becomes an InvalidCastException. The base field's OnFieldValueChanged
        // catches it, logs a warning and restores the displayed value, so typing "abc" leaves the
        // float unchanged.
        if (!float.TryParse(value, out floatValue))
        {
            throw new System.InvalidCastException();
        }

        if (floatRange != null)
        {
            floatValue = floatRange.ClampValue(floatValue);
        }

        return floatValue;
    }


}
