/*
 * Inspector panel that edits one column preset: its name, its column element list, its dimension
 * mode and limits, and its rotation mode with a step or a random offset. Setup wires the UI
 * callbacks after clearing earlier listeners. Each edit writes straight into the selected preset
 * and then raises onRefreshUI. RefreshUI rebuilds the element rows from a template child and shows
 * or hides fields to match the current modes. Adding an element takes two steps. The add button
 * sets a flag that opens the design item library, and picking an item creates the element preset
 * and clears the flag.
 */
using System;
using System.Collections.Generic;
using ScpColumnDesignTool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpSimpleColumnPresetPropertiesDisplayer : ScpOpenable
{
    // Container
    private GameObject columnElementDisplayerPrefab;
    /// <summary>
    /// Rows built for the preset's elements; cleared and rebuilt on every element refresh.
    /// </summary>
    [SerializeField] private List<ScpColumElementDisplayer> columnElementDisplayers;
    [SerializeField] private Transform columnElementDisplayersContainer;
    [SerializeField] private Button addColumnElementBtn;

    [SerializeField] private ScpDesignItemLibDisplayer designItemLibDisplayer;

    [SerializeField] private TextMeshProUGUI idText;
    [SerializeField] private TMP_InputField nameInputField;

    [SerializeField] private Button backBtn;

    // Dimensions

    [SerializeField] private TMP_Dropdown widthModeDropdown;
    [SerializeField] private VectorDisplayer minDimensionVectorDisplayer;
    [SerializeField] private VectorDisplayer maxDimensionVectorDisplayer;

    [SerializeField] private TMP_Dropdown rotationModeDropdown;
    [SerializeField] private TMP_InputField rotationStepInputField;
    [SerializeField] private TMP_InputField rotationDeltaInputField;

    private ScpSimpleColumnPreset selectedColumnPreset = null;
    /// <summary>
    /// True from the add-button click until a valid design item is picked; RefreshUI shows the
    /// library only while it is set.
    /// </summary>
    private bool isAddingColumnElement = false;

    public Action onBackBtnClicked;
    public Action onRefreshUI;

    public void SetSelectedColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        selectedColumnPreset = columnPreset;
        // A null preset closes the panel instead of refreshing, because the refresh methods read
        // the preset.
        if (selectedColumnPreset != null)
        {
            onRefreshUI?.Invoke();
        }
        else
        {
            Close();
        }
    }

    // SETUP

    public void Setup()
    {
        // Clearing the flag stops an earlier add request from reopening the library.
        isAddingColumnElement = false;
        SetupUI();
    }
    
    public void SetupUI()
    {
        SetupColumnElementDisplayers();
        SetupMainUI();
        SetupDimensionUI();
    }

    public void SetupColumnElementDisplayers()
    {
        // The container's first child is the row template. The refresh keeps both it and the last
        // child, so the container needs at least those two children.
        columnElementDisplayerPrefab = columnElementDisplayersContainer.GetChild(0).gameObject;

        addColumnElementBtn.onClick.RemoveAllListeners();
        addColumnElementBtn.onClick.AddListener(OnAddColumnElementBtnClicked);

        designItemLibDisplayer.Setup();
        designItemLibDisplayer.onElementSelected += OnDesignItemSelected;
    }
    
    public void SetupMainUI()
    {
        nameInputField.onEndEdit.RemoveAllListeners();
        nameInputField.onEndEdit.AddListener(OnNameChanged);

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            onBackBtnClicked?.Invoke();
        });
    }
    
    public void SetupDimensionUI()
    {
        widthModeDropdown.onValueChanged.RemoveAllListeners();
        widthModeDropdown.onValueChanged.AddListener(OnWidthModeChanged);

        // Setting the delegate to null before += drops earlier handlers, just as
        // RemoveAllListeners does for the Unity events.
        minDimensionVectorDisplayer.onValueChanged = null;
        minDimensionVectorDisplayer.onValueChanged += OnMinWidthChanged;
        maxDimensionVectorDisplayer.onValueChanged = null;
        maxDimensionVectorDisplayer.onValueChanged += OnMaxWidthChanged;

        rotationModeDropdown.onValueChanged.RemoveAllListeners();
        // Overload resolution sends the dropdown's int to the OnRotationStepChanged that sets
        // rotation mode. The step field's string goes to the overload that sets the rotation step.
        rotationModeDropdown.onValueChanged.AddListener(OnRotationStepChanged);

        rotationStepInputField.onEndEdit.RemoveAllListeners();
        rotationStepInputField.onEndEdit.AddListener(OnRotationStepChanged);
        rotationDeltaInputField.onEndEdit.RemoveAllListeners();
        rotationDeltaInputField.onEndEdit.AddListener(OnRotationDeltaChanged);

    }

    // EVENT

    public void OnNameChanged(string value)
    {
        selectedColumnPreset.SetElementName(value);
        onRefreshUI?.Invoke();
    }

    public void OnWidthModeChanged(int widthMode)
    {
        // The dropdown index is cast straight to the enum, so the option order must match
        // EColumnDimensionsMode.
        selectedColumnPreset.SetDimensionsMode((EColumnDimensionsMode)widthMode);
        onRefreshUI?.Invoke();
    }

    public void OnMinWidthChanged()
    {
        Vector2 values = minDimensionVectorDisplayer.GetCurrentValues2D();
        selectedColumnPreset.SetMinDimensions(values);
        onRefreshUI?.Invoke();
    }

    public void OnMaxWidthChanged()
    {
        Vector2 values = maxDimensionVectorDisplayer.GetCurrentValues2D();
        selectedColumnPreset.SetMaxDimensions(values);
        onRefreshUI?.Invoke();
    }

    public void OnRotationStepChanged(int rotationMode)
    {
        selectedColumnPreset.SetRotationMode((ERotationMode)rotationMode);
        onRefreshUI?.Invoke();
    }

    public void OnRotationDeltaChanged(string value)
    {
        // Parsing uses the current culture. Text that fails to parse leaves the offset unchanged,
        // but onRefreshUI is still raised.
        if (float.TryParse(value, out float rotationDelta))
        {
            selectedColumnPreset.SetRotationMaxOffset(rotationDelta);
        }
        onRefreshUI?.Invoke();
    }

    public void OnRotationStepChanged(string value)
    {
        if (float.TryParse(value, out float rotationStep))
        {
            selectedColumnPreset.SetRotationStep(rotationStep);
        }
        onRefreshUI?.Invoke();
    }

    public void OnColumnElementDisplayerRemoveBtnClicked(ScpColumnElementPreset columnElementPreset)
    {
        selectedColumnPreset.RemoveColumnElement(columnElementPreset);
        onRefreshUI?.Invoke();
    }

    public void OnAddColumnElementBtnClicked()
    {
        isAddingColumnElement = true;
        onRefreshUI?.Invoke();
    }

    public void OnDesignItemSelected(int designItemID)
    {
        // An unknown ID or a library element that is not a design item returns early; the flag
        // stays set and the library stays open.
        ScpDesignItem designItem = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElementByID(designItemID) as ScpDesignItem;
        if (designItem == null) return;
        // The footprint uses bounds X and Z, and the constructor also gets 0.75 and 1.25 times
        // bounds Y plus Y itself. For example, bounds (0.4, 2, 0.4) give footprint (0.4, 0.4) and
        // values 1.5, 2.5 and 2.
        Vector2 dimension = new Vector2(designItem.GetBoundsSize().x, designItem.GetBoundsSize().z);
        Vector3 itemMinMaxHeight = designItem.GetBoundsSize();
        ScpColumnElementPreset newColumnElementPreset = new ScpColumnElementPreset(designItem.GetElementName(), EColumnElementType.HYBRID,
            designItemID, false, 10.0f, itemMinMaxHeight.y * 0.75f, itemMinMaxHeight.y * 1.25f, itemMinMaxHeight.y,
            0.99f, dimension);
        selectedColumnPreset.AddColumnElement(newColumnElementPreset);
        isAddingColumnElement = false;
        onRefreshUI?.Invoke();
    }

    // REFRESH

    public void RefreshUI()
    {
        RefreshMainUI();
        RefreshColumnElementDisplayers();
        RefreshDimensionUI();
        // Library visibility follows the add flag on every refresh.
        if (isAddingColumnElement)
            designItemLibDisplayer.Open();
        else
            designItemLibDisplayer.Close();
    }
    
    public void RefreshMainUI()
    {
        idText.text = "ID: " + selectedColumnPreset.GetElementID().ToString();
        nameInputField.text = selectedColumnPreset.GetElementName();
    }
    
    public void RefreshColumnElementDisplayers()
    {
        // Child 0 (the template) and the last child survive. Unity defers Destroy to the end of
        // the frame, so the doomed rows still count in childCount for the rest of this refresh.
        for (int i = 1; i < columnElementDisplayersContainer.childCount - 1; i++)
        {
            Destroy(columnElementDisplayersContainer.GetChild(i).gameObject);
        }
        columnElementDisplayers.Clear();
        // With no preset or no element list, only the template and the last child remain.
        if (selectedColumnPreset == null || selectedColumnPreset.GetColumnElements() == null) return;
        foreach (ScpColumnElementPreset columnElementPreset in selectedColumnPreset.GetColumnElements())
        {
            ScpColumElementDisplayer columnElementDisplayer = 
                Instantiate(columnElementDisplayerPrefab, columnElementDisplayersContainer).GetComponent<ScpColumElementDisplayer>();
            // Each copy is activated explicitly, so the template's own active state has no effect
            // on the rows.
            columnElementDisplayer.gameObject.SetActive(true);
            // childCount - 2 puts the new row just before the container's last child. For example,
            // with 3 children before instantiating, the copy is moved to index 2 of 4.
            columnElementDisplayer.transform.SetSiblingIndex(columnElementDisplayersContainer.childCount - 2);
            columnElementDisplayer.Setup(columnElementPreset);
            // Each lambda captures its own iteration's preset, so a row's remove button removes
            // that row's element.
            columnElementDisplayer.onRemoveBtnClicked += () => OnColumnElementDisplayerRemoveBtnClicked(columnElementPreset);
            // An edit inside a row calls RefreshUI directly instead of raising onRefreshUI.
            columnElementDisplayer.onColumnElementChanged += RefreshUI;
            columnElementDisplayers.Add(columnElementDisplayer);
        }
    }

    public void RefreshDimensionUI()
    {
        // SetValueWithoutNotify syncs the dropdown without firing OnWidthModeChanged again.
        widthModeDropdown.SetValueWithoutNotify((int)selectedColumnPreset.GetDimensionsMode());
        bool isMinMax = selectedColumnPreset.GetDimensionsMode() == EColumnDimensionsMode.MIN_MAX;
        bool isFixed = selectedColumnPreset.GetDimensionsMode() == EColumnDimensionsMode.FIXED;
        // MIN_MAX shows both vectors and FIXED shows only the min vector; any other mode shows
        // neither. Values are written only into visible displayers.
        maxDimensionVectorDisplayer.transform.parent.gameObject.SetActive(isMinMax);
        minDimensionVectorDisplayer.gameObject.SetActive(isMinMax || isFixed);
        if (isMinMax || isFixed)
            minDimensionVectorDisplayer.SetCurrentValues2D(selectedColumnPreset.GetMinDimensions());
        if (isMinMax)
            maxDimensionVectorDisplayer.SetCurrentValues2D(selectedColumnPreset.GetMaxDimensions());

        // The rotation dropdown is also synced without firing its listener.
        rotationModeDropdown.SetValueWithoutNotify((int)selectedColumnPreset.GetRotationMode());
        ERotationMode rotationMode = selectedColumnPreset.GetRotationMode();
        // The step field is shown only in SEQUENTIAL mode and the offset field only in RANDOM
        // mode. Values use two decimals, so a step of 15 shows as 15.00.
        rotationStepInputField.transform.parent.gameObject.SetActive(rotationMode == ERotationMode.SEQUENTIAL);
        rotationDeltaInputField.transform.parent.gameObject.SetActive(rotationMode == ERotationMode.RANDOM);
        if (rotationMode == ERotationMode.SEQUENTIAL)
            rotationStepInputField.text = selectedColumnPreset.GetRotationStep().ToString("F2");
        if (rotationMode == ERotationMode.RANDOM)
            rotationDeltaInputField.text = selectedColumnPreset.GetRotationMaxOffset().ToString("F2");
    }
}
