/*
 * Binds one column element preset to a row of UI controls, writing edits back into the preset and
 * notifying the owner. Setup stores the preset, rewires every control's listener and fills the
 * fields from the preset. Each edit handler updates one preset value and raises
 * onColumnElementChanged, while the remove button only raises onRemoveBtnClicked for the owner to
 * act on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using System;

public class ScpColumElementDisplayer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI elementNameText;
    [SerializeField] private TMP_Dropdown elementTypeDropdown;
    [SerializeField] private TMP_InputField probabilityInputField;
    /// <summary>
    /// Keeps values serialized under the earlier field name, so existing scenes and prefabs still
    /// fill this field.
    /// </summary>
    [FormerlySerializedAs("minWidthFactorInputField")]
    [SerializeField] private TMP_InputField minLengthInputField;
    [FormerlySerializedAs("maxWidthFactorInputField")]
    [SerializeField] private TMP_InputField maxLengthInputField;
    [SerializeField] private TMP_InputField marginInputField;
    [SerializeField] private Button removeButton;

    private ScpColumnElementPreset columnElementPreset;

    public Action onRemoveBtnClicked;
    public Action onColumnElementChanged;

    public ScpColumnElementPreset GetColumnElementPreset()
    {
        return columnElementPreset;
    }

    public void Setup(ScpColumnElementPreset columnElementPreset)
    {
        this.columnElementPreset = columnElementPreset;
        SetupUI();
        RefreshUI();
    }

    /// <summary>
    /// Clearing listeners first means calling Setup again on a reused row replaces the handlers
    /// instead of stacking them.
    /// </summary>
    public void SetupUI()
    {
        elementTypeDropdown.onValueChanged.RemoveAllListeners();
        elementTypeDropdown.onValueChanged.AddListener(OnElementTypeChanged);

        probabilityInputField.onEndEdit.RemoveAllListeners();
        probabilityInputField.onEndEdit.AddListener(OnProbabilityChanged);

        minLengthInputField.onEndEdit.RemoveAllListeners();
        minLengthInputField.onEndEdit.AddListener(OnMinLengthChanged);

        maxLengthInputField.onEndEdit.RemoveAllListeners();
        maxLengthInputField.onEndEdit.AddListener(OnMaxLengthChanged);

        marginInputField.onEndEdit.RemoveAllListeners();
        marginInputField.onEndEdit.AddListener(OnMarginChanged);

        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(OnRemoveButtonClicked);
    }

    private void OnElementTypeChanged(int value)
    {
        columnElementPreset.SetElementType((EColumnElementType)value);
        onColumnElementChanged?.Invoke();
    }

    private void OnProbabilityChanged(string value)
    {
        // Text that does not parse as a float under the current culture leaves the preset
        // unchanged, yet the change event still fires, so the owner is notified either way.
        if (float.TryParse(value, out float newValue))
        {
            columnElementPreset.SetProba(newValue);

        }
        onColumnElementChanged?.Invoke();
    }

    private void OnMinLengthChanged(string value)
    {
        if (float.TryParse(value, out float newValue))
        {
            columnElementPreset.SetMinLength(newValue);
        }
        onColumnElementChanged?.Invoke();
    }

    private void OnMaxLengthChanged(string value)
    {
        if (float.TryParse(value, out float newValue))
        {
            columnElementPreset.SetMaxLength(newValue);
        }
        onColumnElementChanged?.Invoke();

    }
    private void OnMarginChanged(string value)
    {
        if (float.TryParse(value, out float newValue))
        {
            columnElementPreset.SetMarginFactor(newValue);
        }
        onColumnElementChanged?.Invoke();

    }

    private void OnRemoveButtonClicked()
    {
        onRemoveBtnClicked?.Invoke();
    }

    public void RefreshUI()
    {
        // Values are shown with two decimals, e.g. 0.5 as "0.50". Since listeners are already
        // attached, assigning the dropdown value can raise OnElementTypeChanged, whereas setting
        // input field text does not trigger onEndEdit.
        elementNameText.text = columnElementPreset.GetElementName();
        elementTypeDropdown.value = (int)columnElementPreset.GetElementType();
        probabilityInputField.text = columnElementPreset.GetProba().ToString("F2");
        minLengthInputField.text = columnElementPreset.GetMinLength().ToString("F2");
        maxLengthInputField.text = columnElementPreset.GetMaxLength().ToString("F2");
        marginInputField.text = columnElementPreset.GetMarginFactor().ToString("F2");
    }

}
