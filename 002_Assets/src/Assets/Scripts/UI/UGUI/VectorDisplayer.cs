/*
 * Shows a float array in however many TMP input fields sit under this object, with 2D and 3D
 * shortcuts over the same array. Awake collects the fields, hooks their end-of-edit events to
 * OnChangeDisplay and sizes the array to the number of fields. The setters replace the array and
 * redraw the fields.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using Unity.Mathematics;


public class VectorDisplayer : MonoBehaviour
{
    List<TMPro.TMP_InputField> inputFields;
    public Action onValueChanged;
    float[] currentValues;

    public Vector2 GetCurrentValues2D()
    {
        return new Vector2(currentValues[0], currentValues[1]);
    }
    public void SetCurrentValues2D(Vector2 values)
    {
        currentValues = new float[2] { values.x, values.y };
        UpdateDisplay();
    }
    public Vector3 GetCurrentValues3D()
    {
        return new Vector3(currentValues[0], currentValues[1], currentValues[2]);
    }
    public void SetCurrentValues3D(Vector3 values)
    {
        currentValues = new float[3] { values.x, values.y, values.z };
        UpdateDisplay();
    }
    public float[] GetCurrentValues()
    {
        return currentValues;
    }
    public void SetCurrentValues(float[] values)
    {
        // The caller's array is kept rather than copied, so GetCurrentValues returns it and
        // OnChangeDisplay writes parsed edits into it.
        currentValues = values;
        UpdateDisplay();
    }
    void Awake()
    {
        inputFields = new List<TMPro.TMP_InputField>();
        var inputs = GetComponentsInChildren<TMPro.TMP_InputField>();
        foreach (var input in inputs)
        {
            inputFields.Add(input);
            input.onEndEdit.AddListener((s) => OnChangeDisplay());
        }
        currentValues = new float[inputFields.Count];
        UpdateDisplay();
    }

    /// <summary>
    /// Reads one entry per field, so any array set through the setters needs at least as many
    /// entries as there are input fields.
    /// </summary>
    public void UpdateDisplay()
    {
        for (int j = 0; j < inputFields.Count; j++)
        {
            inputFields[j].text = currentValues[j].ToString("0.00");
        }
    }

    public void OnChangeDisplay()
    {
        for (int j = 0; j < inputFields.Count; j++)
        {
            // A field that fails to parse leaves its entry unchanged.
            if (float.TryParse(inputFields[j].text, out float parsed))
                currentValues[j] = parsed;
        }
        onValueChanged?.Invoke();
    }
}
