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
        xInputField.text = currentValue.x.ToString("0.00");
        yInputField.text = currentValue.y.ToString("0.00");
        zInputField.text = currentValue.z.ToString("0.00");
    }

    public void OnChangeDisplay()
    {
        currentValue.x = float.Parse(xInputField.text);
        currentValue.y = float.Parse(yInputField.text);
        currentValue.z = float.Parse(zInputField.text);
        Log.Debug(this.gameObject.name + ": OnChangeDisplay: " + currentValue.ToString());
        onValueChanged?.Invoke();
    }
}
