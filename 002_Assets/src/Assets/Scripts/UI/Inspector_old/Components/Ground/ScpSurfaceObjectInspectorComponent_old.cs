/*
 * Inspector panel for a surface object. SetProperties stores the object, and SetupUI fills a
 * dropdown from the surface filling parameter library and hooks the dropdown, seed, regenerate,
 * double-sided, reverse-side and rotation widgets to handlers. Each handler updates the object and
 * calls the inspector's RefreshUI, which calls back into RefreshUI here to copy the object's state
 * into the widgets. The dropdown and the object's parameter are linked through
 * surfaceFillingParamIDs, which maps option positions to element IDs.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpSurfaceObjectInspectorComponentParams : ScpInspectorComponentParams
{
    /// <summary>
    /// Entity shown by the panel, passed on by SetProperties.
    /// </summary>
    public ScpSurfaceObject surfaceObject;

    public ScpSurfaceObjectInspectorComponentParams(ScpSurfaceObject surfaceObject)
        : base("Surface Object")
    {
        this.surfaceObject = surfaceObject;
    }

    public override string GetComponentPrefabPath()
    {
        return "Prefabs/UI/Inspector/SurfaceObjectInspectorComponentPrefab";
    }
}

public class ScpSurfaceObjectInspectorComponentOld : ScpInspectorComponent_old
{
    [SerializeField]
    private TMP_Dropdown surfaceFillingParamDropdown;


    [SerializeField]
    protected TMP_InputField generationSeedInputField;
    [SerializeField]
    protected Button regenerateBtn;

    [SerializeField]
    private Toggle isDoubleSidedToggle;
    [SerializeField]
    protected Button reverseSideBtn;

    [SerializeField]
    private TMP_InputField currentRotationInputField;

    protected ScpSurfaceObject surfaceObject;
    protected bool isSearchingForSurface = false;


    protected override void SetProperties(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        base.SetProperties(inspector, inspectorComponentParams);

        ScpSurfaceObjectInspectorComponentParams componentParams = inspectorComponentParams as ScpSurfaceObjectInspectorComponentParams;
        if (componentParams == null)
        {
            Log.Error("ScpSurfaceObjectInspectorComponentParams is null!");
            return;
        }
        this.surfaceObject = componentParams.surfaceObject;
    }

    protected override void SetupUI()
    {
        base.SetupUI();

        SetupFillingParamDropdown();
        SetupToggle();

        SetupGenerationSeedUI();
        SetupRotationInput();
    }

    /// <summary>
    /// Parallel to the dropdown options: the ID at index i belongs to option i. With parameters
    /// whose IDs are 7 and 3, the list is [7, 3] and option 1 means ID 3.
    /// </summary>
    List<int> surfaceFillingParamIDs = new List<int>();
    private void SetupFillingParamDropdown()
    {
        List<ScpSurfaceFillingParam> surfaceFillingParams = ScpLibManager.GetSurfaceFillingParamLib()?.GetSurfaceFillingParams();
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        // Cleared before refilling so that indices line up with the options built in this pass.
        surfaceFillingParamIDs.Clear();
        foreach (ScpSurfaceFillingParam param in surfaceFillingParams)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(param.GetElementName());
            options.Add(option);
            surfaceFillingParamIDs.Add(param.GetElementID());
        }

        // Replaces any existing options with the list built above.
        surfaceFillingParamDropdown.options = options;

        // listener
        surfaceFillingParamDropdown.onValueChanged.AddListener(OnSurfaceFillingParamSelected);
    }

    private void SetupToggle()
    {
        isDoubleSidedToggle.onValueChanged.AddListener(OnDoubleSidedToggleChanged);
        reverseSideBtn.onClick.AddListener(OnReverseSideBtnClicked);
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

    public void OnSurfaceFillingParamSelected(int indexOption)
    {
        // Turns the option position back into a library ID, which is then looked up again to get
        // the parameter object.
        int fillingParamID = surfaceFillingParamIDs[indexOption];

        if (surfaceObject == null)
        {
            return;
        }

        // Null if the library is missing or holds no parameter with that ID; the object receives
        // that null.
        ScpSurfaceFillingParam selectedParam = ScpLibManager.
            GetSurfaceFillingParamLib()?.
            GetSurfaceFillingParamByID(fillingParamID);

        surfaceObject.SetSurfaceFillingParam(selectedParam);
        isSearchingForSurface = false;
        inspector.RefreshUI();
    }

    public void OnGenerationSeedChanged(string value)
    {
        int generationSeed = int.Parse(value);
        surfaceObject.SetGenerationSeed(generationSeed);
        inspector.RefreshUI();
    }

    public void OnRegenerateBtnClicked()
    {
        // Overload without a seed, leaving the new value to the surface object.
        surfaceObject.SetGenerationSeed();
        inspector.RefreshUI();
    }

    public void OnCurrentRotationChanged(string value)
    {
        float currentRotation = float.Parse(value);
        // The rotation field edits the texture's rotation, not the object's.
        surfaceObject.SetTextureRotation(currentRotation);
        inspector.RefreshUI();
    }

    public void OnDoubleSidedToggleChanged(bool value)
    {
        surfaceObject.SetIsDoubleSided(value);
        inspector.RefreshUI();
    }

    public void OnReverseSideBtnClicked()
    {
        // Takes no value; the refresh afterwards updates the widgets to the new state.
        surfaceObject.ReverseSide();
        inspector.RefreshUI();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // Nullcheck
        if (surfaceObject == null)
        {
            return;
        }

        RefreshFillingParamDropdown();
        RefreshGenerationSeedInputField();
        RefreshCurrentRotationInputField();
        RefreshIsDoubleSidedToggle();
    }

    protected void RefreshFillingParamDropdown()
    {
        if (surfaceObject == null)
        {
            return;
        }

        // An object with no parameter gives -1, so IndexOf returns -1 unless some library ID is
        // -1. For ID 3 in [7, 3] the index is 1.
        int currentFillingParamID = surfaceObject.GetSurfaceFillingParam()?.GetElementID() ?? -1;
        int index = surfaceFillingParamIDs.IndexOf(currentFillingParamID);

        surfaceFillingParamDropdown.value = index;
    }

    protected virtual void RefreshGenerationSeedInputField()
    {
        generationSeedInputField.text = surfaceObject.GetGenerationSeed().ToString();
    }

    protected virtual void RefreshCurrentRotationInputField()
    {
        currentRotationInputField.text = surfaceObject.GetTextureRotation().ToString();
    }

    protected virtual void RefreshIsDoubleSidedToggle()
    {
        isDoubleSidedToggle.isOn = surfaceObject.GetIsDoubleSided();
    }
}
