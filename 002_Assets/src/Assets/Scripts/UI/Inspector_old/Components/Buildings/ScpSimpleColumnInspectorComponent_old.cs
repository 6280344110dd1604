/*
 * Inspector panel for a single column. ScpSimpleColumnInspectorComponentParams carries the column
 * and its prefab path. SetProperties stores the column and SetupUI hooks each widget to a handler.
 * Each handler writes one setting to the column and calls the inspector's RefreshUI, which calls
 * back into RefreshUI here to copy the column's current values into the widgets. The search button
 * toggles a preset library that closes once a preset is chosen.
 */
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpSimpleColumnInspectorComponentParams : ScpInspectorComponentParams
{
    /// <summary>
    /// Entity shown by the panel, copied into the component by SetProperties.
    /// </summary>
    public ScpSimpleColumn simpleColumn;

    public ScpSimpleColumnInspectorComponentParams(ScpSimpleColumn simpleColumn)
        : base("Simple Column")
    {
        this.simpleColumn = simpleColumn;
    }

    public override string GetComponentPrefabPath()
    {
        // Loaded through Resources by ScpInspector.CreateInspectorComponent.
        return "Prefabs/UI/Inspector/SimpleColumnInspectorComponentPrefab";
    }
}

public class ScpSimpleColumnInspectorComponentOld : ScpInspectorComponent_old
{
    [SerializeField]
    private ScpSimpleColumnPresetLibDisplayer columnPresetLibDisplayer;

    [SerializeField]
    protected Button searchBtn;

    [SerializeField]
    protected TextMeshProUGUI columnPresetNameText;

    [SerializeField]
    protected TMP_InputField generationSeedInputField;
    [SerializeField]
    protected Button regenerateBtn;

    [SerializeField]
    private TMP_Dropdown lengthModeDropdown;
    [SerializeField]
    private TMP_Dropdown alignementModeDropdown;
    [SerializeField]
    private TMP_InputField currentRotationInputField;

    /// <summary>
    /// Stays null if SetProperties got the wrong params type; RefreshUI then does nothing beyond
    /// the base refresh.
    /// </summary>
    protected ScpSimpleColumn simpleColumn;
    /// <summary>
    /// Read by RefreshColumnPresetLibDisplayer to open or close the library.
    /// </summary>
    protected bool isSearchingForColumn = false;


    protected override void SetProperties(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        base.SetProperties(inspector, inspectorComponentParams);

        ScpSimpleColumnInspectorComponentParams componentParams = inspectorComponentParams as ScpSimpleColumnInspectorComponentParams;
        if (componentParams == null)
        {
            Log.Error("ScpSimpleColumnInspectorComponentParams is null!");
            return;
        }
        this.simpleColumn = componentParams.simpleColumn;
    }

    protected override void SetupUI()
    {
        base.SetupUI();

        SetupColumnPresetLibDisplayer();
        SetupDropdowns();
        SetupGenerationSeedUI();
        SetupRotationInput();

        // Search Btn
        searchBtn.onClick.AddListener(OnSearchBtnClicked);
    }

    private void SetupColumnPresetLibDisplayer()
    {
        columnPresetLibDisplayer.Setup();

        // The ID of each selected element arrives in OnColumnPresetSelected.
        columnPresetLibDisplayer.onElementSelected += OnColumnPresetSelected;
    }

    private void SetupDropdowns()
    {
        lengthModeDropdown.onValueChanged.AddListener(OnLengthModeChanged);

        alignementModeDropdown.onValueChanged.AddListener(OnAlignementModeChanged);
    }

    private void SetupGenerationSeedUI()
    {
        generationSeedInputField.onEndEdit.AddListener(OnGenerationSeedChanged);

        regenerateBtn.onClick.AddListener(OnRegenerateBtnClicked);
    }

    private void SetupRotationInput()
    {
        currentRotationInputField.onEndEdit.AddListener(OnCurrentRotationChanged);
    }

    public void OnSearchBtnClicked()
    {
        isSearchingForColumn = !isSearchingForColumn;
        inspector.RefreshUI();
    }

    public  void OnColumnPresetSelected(int columnPresetID)
    {
        if (simpleColumn == null)
        {
            return;
        }

        // Null when no preset library exists or the ID does not belong to a simple column preset;
        // the null is still set on the column.
        ScpSimpleColumnPreset selectedPreset = ScpLibManager.
            GetLibOfType<ScpSimpleColumnPresetLib>()?.
            GetLibElementByID(columnPresetID) as ScpSimpleColumnPreset;

        simpleColumn.SetColumnPreset(selectedPreset);
        // Clearing the search here means the refresh below hides the library.
        isSearchingForColumn = false;
        inspector.RefreshUI();
    }

    public  void OnGenerationSeedChanged(string value)
    {
        // Only integer text parses; other text throws and leaves the seed unchanged.
        int generationSeed = int.Parse(value);
        simpleColumn.SetGenerationSeed(generationSeed);
        inspector.RefreshUI();
    }

    public void OnRegenerateBtnClicked()
    {
        // The overload without a seed leaves the choice of value to the column.
        simpleColumn.SetGenerationSeed();
        inspector.RefreshUI();
    }

    public void OnLengthModeChanged(int value)
    {
        // The option index maps directly to the enum value, so the first option is value 0.
        EColumnLengthMode lengthMode = (EColumnLengthMode)value;
        simpleColumn.SetLengthMode(lengthMode);
        inspector.RefreshUI();
    }

    public void OnAlignementModeChanged(int value)
    {
        EColumnAlignementMode alignementMode = (EColumnAlignementMode)value;
        simpleColumn.SetAlignementMode(alignementMode);
        inspector.RefreshUI();
    }

    public void OnCurrentRotationChanged(string value)
    {
        // Parsed with the current culture, matching the ToString used when the field is refreshed.
        float currentRotation = float.Parse(value);
        simpleColumn.SetCurrentRotation(currentRotation);
        inspector.RefreshUI();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // Nullcheck
        if (simpleColumn == null)
        {
            return;
        }

        // Library visibility comes first, then each widget is overwritten from the column's
        // values.
        RefreshColumnPresetLibDisplayer();
        RefreshColumnPresetNameText();

        RefreshGenerationSeedInputField();

        RefreshLengthModeDropdown();
        RefreshAlignementModeDropdown();
        RefreshCurrentRotationInputField();
    }

    protected void RefreshColumnPresetLibDisplayer()
    {
        if (isSearchingForColumn)
        {
            columnPresetLibDisplayer.Open();
            return;
        }
        columnPresetLibDisplayer.Close();
    }

    protected virtual void RefreshColumnPresetNameText()
    {
        columnPresetNameText.text = simpleColumn.GetColumnPreset()?.GetElementName();
    }

    protected virtual void RefreshGenerationSeedInputField()
    {
        generationSeedInputField.text = simpleColumn.GetGenerationSeed().ToString();
    }

    protected virtual void RefreshLengthModeDropdown()
    {
        // Reverses the cast used in OnLengthModeChanged.
        lengthModeDropdown.value = (int)simpleColumn.GetLengthMode();
    }

    protected virtual void RefreshAlignementModeDropdown()
    {
        alignementModeDropdown.value = (int)simpleColumn.GetAlignementMode();
    }

    protected virtual void RefreshCurrentRotationInputField()
    {
        currentRotationInputField.text = simpleColumn.GetCurrentRotation().ToString();
    }
}
