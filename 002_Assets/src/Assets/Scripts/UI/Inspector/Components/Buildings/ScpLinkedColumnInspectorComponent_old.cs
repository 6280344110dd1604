/*
 * Inspector panel for a linked column made of two columns, A and B.
 * ScpLinkedColumnInspectorComponentParams carries the column and the prefab path. The component
 * stores the column in SetProperties and wires its widgets in SetupUI. Each widget handler writes
 * the new value to the model and then asks the whole inspector to refresh, which calls RefreshUI
 * here to copy values back into the widgets. Preset, length, alignment and rotation edits go to
 * both columns alike, while the values shown are read from column A alone.
 */
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpLinkedColumnInspectorComponentParams : ScpInspectorComponentParams
{
    /// <summary>
    /// The entity being edited, handed to the component through SetProperties.
    /// </summary>
    public ScpLinkedColumn linkedColumn;

    public ScpLinkedColumnInspectorComponentParams(ScpLinkedColumn linkedColumn)
        : base("Linked Column")
    {
        this.linkedColumn = linkedColumn;
    }

    public override string GetComponentPrefabPath()
    {
        // Resources path that ScpInspector loads to instantiate this panel.
        return "Prefabs/UI/Inspector/LinkedColumnInspectorComponentPrefab";
    }
}

public class ScpLinkedColumnInspectorComponentOld : ScpInspectorComponent_old
{
    [SerializeField]
    protected ScpSimpleColumnPresetLibDisplayer columnPresetLibDisplayer;

    [SerializeField]
    protected Button searchBtn;
    [SerializeField]
    protected TextMeshProUGUI columnPresetNameText;

    [SerializeField]
    protected TMP_InputField generationSeedInputField;
    [SerializeField]
    protected Button regenerateBtn;

    [SerializeField]
    protected TMP_Dropdown lengthModeDropdown;
    [SerializeField]
    protected TMP_Dropdown alignementModeDropdown;
    [SerializeField]
    protected TMP_InputField currentRotationInputField;

    /// <summary>
    /// Null until SetProperties succeeds; RefreshUI and OnColumnPresetSelected skip their work
    /// while it is null.
    /// </summary>
    protected ScpLinkedColumn linkedColumn;
    /// <summary>
    /// When true, RefreshUI opens the preset library so a preset can be picked; the search button
    /// flips it and a pick clears it.
    /// </summary>
    protected bool isSearchingForColumn = false;


    protected override void SetProperties(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        base.SetProperties(inspector, inspectorComponentParams);

        // The as cast gives null for any other params type, so the mismatch is logged and the
        // column is left unset.
        ScpLinkedColumnInspectorComponentParams componentParams = inspectorComponentParams as ScpLinkedColumnInspectorComponentParams;
        if (componentParams == null)
        {
            Log.Error("ScpLinkedColumnInspectorComponentParams is null!");
            return;
        }
        this.linkedColumn = componentParams.linkedColumn;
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

        // The library raises this with the chosen element's ID, which OnColumnPresetSelected
        // resolves to a preset.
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

    public virtual void OnColumnPresetSelected(int columnPresetID)
    {
        if (linkedColumn == null)
        {
            return;
        }

        // Both ?. and the as cast can give null, when no preset library is registered or the ID is
        // not a simple column preset, and that null is what gets passed to both columns.
        ScpSimpleColumnPreset selectedPreset = ScpLibManager.
            GetLibOfType<ScpSimpleColumnPresetLib>()?.
            GetLibElementByID(columnPresetID) as ScpSimpleColumnPreset;

        linkedColumn.GetColumnA().SetColumnPreset(selectedPreset);
        linkedColumn.GetColumnB().SetColumnPreset(selectedPreset);
        isSearchingForColumn = false;
        inspector.RefreshUI();
    }

    public void OnGenerationSeedChanged(string value)
    {
        // int.Parse accepts only whole-number text; anything else throws before the column is
        // changed.
        int generationSeed = int.Parse(value);
        // The seed goes to the linked column as a whole rather than to A and B one by one.
        linkedColumn.ChangeGenerationSeed(generationSeed);
        inspector.RefreshUI();
    }

    public void OnRegenerateBtnClicked()
    {
        // Called with no argument, leaving the choice of the new seed to the linked column.
        linkedColumn.ChangeGenerationSeed();
        inspector.RefreshUI();
    }

    public void OnLengthModeChanged(int value)
    {
        // The dropdown index is cast straight to the enum, so option order must match the enum's
        // values: option 2 becomes (EColumnLengthMode)2.
        EColumnLengthMode lengthMode = (EColumnLengthMode)value;
        linkedColumn.GetColumnA().SetLengthMode(lengthMode);
        linkedColumn.GetColumnB().SetLengthMode(lengthMode);
        inspector.RefreshUI();
    }

    public void OnAlignementModeChanged(int value)
    {
        EColumnAlignementMode alignementMode = (EColumnAlignementMode)value;
        linkedColumn.GetColumnA().SetAlignementMode(alignementMode);
        linkedColumn.GetColumnB().SetAlignementMode(alignementMode);
        inspector.RefreshUI();
    }

    public void OnCurrentRotationChanged(string value)
    {
        // float.Parse uses the current culture, the same culture ToString uses when the field is
        // refreshed.
        float currentRotation = float.Parse(value);
        linkedColumn.GetColumnA().SetCurrentRotation(currentRotation);
        linkedColumn.GetColumnB().SetCurrentRotation(currentRotation);
        inspector.RefreshUI();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // Nullcheck
        if (linkedColumn == null)
        {
            return;
        }

        RefreshColumnPresetLibDisplayer();
        RefreshColumnPresetNameText();

        RefreshGenerationSeedInputField();

        RefreshLengthModeDropdown();
        RefreshAlignementModeDropdown();
        RefreshCurrentRotationInputField();
    }

    /// <summary>
    /// Shows or hides the library to match isSearchingForColumn on every refresh.
    /// </summary>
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
        // Column A stands in for both columns, because the preset handler above writes A and B
        // together.
        columnPresetNameText.text = linkedColumn.GetColumnA().GetColumnPreset()?.GetElementName();
    }

    protected virtual void RefreshGenerationSeedInputField()
    {
        generationSeedInputField.text = linkedColumn.GetColumnA().GetGenerationSeed().ToString();
    }

    protected virtual void RefreshLengthModeDropdown()
    {
        // Inverse of the cast in OnLengthModeChanged: the enum's integer value selects the
        // dropdown option.
        lengthModeDropdown.value = (int)linkedColumn.GetColumnA().GetLengthMode();
    }

    protected virtual void RefreshAlignementModeDropdown()
    {
        alignementModeDropdown.value = (int)linkedColumn.GetColumnA().GetAlignementMode();
    }

    protected virtual void RefreshCurrentRotationInputField()
    {
        currentRotationInputField.text = linkedColumn.GetColumnA().GetCurrentRotation().ToString();
    }
}
