/*
 * Shows a Vector3 in three input fields with two decimals and reads edits back into it.
 * SetCurrentValue writes the fields; OnChangeDisplay parses each field and then invokes
 * onValueChanged.
 */
using TMPro;
using UnityEngine;
using System;
using ByteCobra.Logging;


public class Vector3Displayer : MonoBehaviour
{
    [SerializeField] TMP_InputField xInputField;
    [SerializeField] TMP_InputField yInputField;
    [SerializeField] TMP_InputField zInputField;
    public Action onValueChanged;
    Vector3 currentValue;


    public Vector3 GetCurrentValue()
    {
        return currentValue;
    }
    public void SetCurrentValue(Vector3 value)
    {
        currentValue = value;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        // Formatting rounds what is shown, so 1.234 shows as 1.23, but currentValue keeps full
        // precision until the fields are parsed back.
        xInputField.text = currentValue.x.ToString("0.00");
        yInputField.text = currentValue.y.ToString("0.00");
        zInputField.text = currentValue.z.ToString("0.00");
    }

    public void OnChangeDisplay()
    {
        // A component that fails to parse keeps its previous value, and onValueChanged is still
        // invoked.
        if (float.TryParse(xInputField.text, out float x)) currentValue.x = x;
        if (float.TryParse(yInputField.text, out float y)) currentValue.y = y;
        if (float.TryParse(zInputField.text, out float z)) currentValue.z = z;
        Log.Debug(this.gameObject.name + ": OnChangeDisplay: " + currentValue.ToString());
        onValueChanged?.Invoke();
    }
}
