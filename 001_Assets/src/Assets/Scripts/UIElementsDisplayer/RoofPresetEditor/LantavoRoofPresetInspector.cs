/*
 * Edits the selected roof preset: its name, ID and preview, the roof thickness, two column preset
 * IDs, the surface filling parameter ID, the texture rotation, and an image of the filling
 * parameter. Each input wrapper gets three things: a getter that reads the selected preset (or -1
 * when there is none), a setter that writes into the preset and raises onRefreshUI, and a
 * validator. The owning editor subscribes its RefreshUI to onRefreshUI, so each accepted edit
 * refreshes the whole screen, this panel included. Setting the selection does not refresh
 * anything; the caller must call RefreshUI afterwards.
 */
using System;
using UnityEngine.UIElements;

public class ScpRoofPresetInspector : ScpUIElement
{
    /// <summary>
    /// Set by the editor; it is null until a preset is chosen.
    /// </summary>
    private ScpRoofPreset? selectedRoofPreset = null;

    #region UI References

    private Label? title;
    private VisualElement? previewImage;

    private ScpStringInputField? nameInputField;

    private Label? idLabel;

    private Button? retakeScreenshotButton;

    private ScpFloatInputField? roofThicknessFloatField;

    private ScpIntInputField? borderColumnPresetIDInputField;
    private ScpIntInputField? linkingColumnPresetIDInputField;

    private ScpIntInputField? roofSurfaceFillingParamIDInputField;
    private ScpIntInputField? roofSurfaceTextureRotationInputField;

    private VisualElement? roofSurfaceFillingParamImage;

    private const string TITLE_NAME = "RoofPresetTitle_Label";
    private const string STAIR_PREVIEW_IMAGE_NAME = "RoofPreset_Image";
    private const string NAME_INPUT_FIELD_NAME = "RoofPresetName_InputParent";
    private const string ID_LABEL_NAME = "RoofPresetID_Label";
    private const string RETAKE_SCREENSHOT_BUTTON_NAME = "RetakeScreenshot_Button";
    private const string ROOF_THICKNESS_FLOAT_FIELD_NAME = "RoofThickness_InputParent";
    private const string BORDER_COLUMN_PRESET_ID_INPUT_FIELD_NAME = "BorderColumnPresetID_InputParent";
    private const string LINKING_COLUMN_PRESET_ID_INPUT_FIELD_NAME = "LinkingColumnPresetID_InputParent";
    private const string ROOF_SURFACE_FILLING_PARAM_ID_INPUT_FIELD_NAME = "RoofSurfaceFillingParamID_InputParent";
    private const string ROOF_SURFACE_TEXTURE_ROTATION_INPUT_FIELD_NAME = "RoofSurfaceTextureRotation_InputParent";
    private const string ROOF_SURFACE_FILLING_PARAM_IMAGE_NAME = "RoofSurfaceFillingParam_Image";

    #endregion


    public ScpRoofPreset GetSelectedRoofPreset()
    {
        return selectedRoofPreset;
    }

    /// <summary>
    /// Only stores the preset; nothing on screen changes until RefreshUI runs.
    /// </summary>
    public void SetSelectedRoofPreset(ScpRoofPreset selectedRoofPreset)
    {
        this.selectedRoofPreset = selectedRoofPreset;
    }

    public string? GetSelectedRoofPresetName()
    {
        // Returns null when no preset is selected.
        return selectedRoofPreset?.GetElementName();
    }


    /// <summary>
    /// With no preset the name is not stored, but onRefreshUI is still raised.
    /// </summary>
    public void SetSelectedRoofPresetName(string name)
    {
        selectedRoofPreset?.SetElementName(name);
        onRefreshUI?.Invoke();
    }

    public Action? onRefreshUI = null;
    public Action? onRetakeScreenshotButtonPressed = null;

    public ScpRoofPresetInspector(VisualElement rootElement) : base(rootElement){ }

    public override void Initialize()
    {
        base.Initialize();
    }

    #region UI Binding

    /// <summary>
    /// Each helper below looks up its elements and builds and initializes its input wrappers.
    /// </summary>
    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        FindTopSectionUIRefs();
        FindGeneralUIRefs();
        FindColumnsUIRefs();
        FindSurfacesUIRefs();
    }

    private void FindTopSectionUIRefs()
    {
        title = FindVisualElement<Label>(TITLE_NAME);
        previewImage = FindVisualElement<VisualElement>(STAIR_PREVIEW_IMAGE_NAME);
        VisualElement inputParent = FindVisualElement(NAME_INPUT_FIELD_NAME);
        // Passed as method groups, so the field always reads and writes the preset that is
        // selected at that moment.
        nameInputField = new ScpStringInputField(inputParent, GetSelectedRoofPresetName, SetSelectedRoofPresetName);
        nameInputField.Initialize();
        idLabel = FindVisualElement<Label>(ID_LABEL_NAME);
        retakeScreenshotButton = FindVisualElement<Button>(RETAKE_SCREENSHOT_BUTTON_NAME);
    }

    private void FindGeneralUIRefs()
    {
        VisualElement inputParent = FindVisualElement(ROOF_THICKNESS_FLOAT_FIELD_NAME);
        // The getter gives -1 without a preset, and the validator accepts only values of 0 or
        // more. "F2" is the .NET fixed-point format with two decimals, so 1.5 is formatted as
        // "1.50".
        roofThicknessFloatField = new ScpFloatInputField(inputParent, () => { return selectedRoofPreset != null ? selectedRoofPreset.GetRoofThickness() : -1; }, OnRoofThicknessValueChanged, (float value) => { return value >= 0; }, EInputSubmissionType.OnEndEdit, "F2");
        roofThicknessFloatField.Initialize();
    }

    private void FindColumnsUIRefs()
    {
        VisualElement inputParent = FindVisualElement(BORDER_COLUMN_PRESET_ID_INPUT_FIELD_NAME);
        // This validator accepts -1 and above, so -1 passes and -2 is rejected.
        borderColumnPresetIDInputField = new ScpIntInputField(inputParent, () => { return selectedRoofPreset != null ? selectedRoofPreset.GetBorderColumnPresetID() : -1; }, OnBorderColumnPresetIDValueChanged, (int value) => { return value >= -1; });
        borderColumnPresetIDInputField.Initialize();

        VisualElement inputParent_2 = FindVisualElement(LINKING_COLUMN_PRESET_ID_INPUT_FIELD_NAME);
        linkingColumnPresetIDInputField = new ScpIntInputField(inputParent_2, () => { return selectedRoofPreset != null ? selectedRoofPreset.GetInSurfaceEdgeColumnPresetID() : -1; }, OnLinkingColumnPresetIDValueChanged, (int value) => { return value >= -1; });
        linkingColumnPresetIDInputField.Initialize();
    }

    private void FindSurfacesUIRefs()
    {
        VisualElement inputParent = FindVisualElement(ROOF_SURFACE_FILLING_PARAM_ID_INPUT_FIELD_NAME);
        roofSurfaceFillingParamIDInputField = new ScpIntInputField(inputParent, () => { return selectedRoofPreset != null ? selectedRoofPreset.GetRoofSurfaceFillingParamID() : -1; }, OnRoofSurfaceFillingParamIDValueChanged, (int value) => { return value >= -1; });
        roofSurfaceFillingParamIDInputField.Initialize();

        VisualElement inputParent_2 = FindVisualElement(ROOF_SURFACE_TEXTURE_ROTATION_INPUT_FIELD_NAME);
        // Unlike the ID fields, rotation rejects -1, even though the getter returns -1 when no
        // preset is selected.
        roofSurfaceTextureRotationInputField = new ScpIntInputField(inputParent_2, () => { return selectedRoofPreset != null ? selectedRoofPreset.GetRoofSurfaceTextureRotation() : -1; }, OnRoofSurfaceTextureRotationValueChanged, (int value) => { return value >= 0; });
        roofSurfaceTextureRotationInputField.Initialize();

        // A plain element without a wrapper; RefreshFillingParamImage sets its background.
        roofSurfaceFillingParamImage = FindVisualElement(ROOF_SURFACE_FILLING_PARAM_IMAGE_NAME);
    }
    #endregion

    #region Bind UI

    protected override void BindInteractions()
    {
        base.BindInteractions();
        retakeScreenshotButton.clicked += RetakeScreenshotButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        retakeScreenshotButton.clicked -= RetakeScreenshotButtonClicked;
    }

    #endregion

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        // With no preset, every field and image keeps what an earlier refresh put there.
        if (selectedRoofPreset == null)
        {
            return;
        }

        RefreshTopSectionUI();
        RefreshGeneralUI();
        RefreshColumnsUI();
        RefreshSurfacesUI();
    }

    private void RefreshTopSectionUI()
    {
        title.text = selectedRoofPreset.GetElementName();
        UnityEngine.Sprite selectedRoofSprite = selectedRoofPreset.GetPreviewSprite();
        if (selectedRoofSprite != null)
        {
            previewImage.style.backgroundImage = new StyleBackground(selectedRoofSprite);
        }
        else
        {
            // Clearing the background stops the image of a previously shown preset from remaining.
            previewImage.style.backgroundImage = StyleKeyword.Null;
        }
        // Example: element ID 12 is shown as "ID: 12".
        idLabel.text = "ID: " + selectedRoofPreset.GetElementID();
        nameInputField.RefreshUI();
    }

    private void RefreshGeneralUI()
    {
        roofThicknessFloatField?.RefreshUI();
    }

    private void RefreshColumnsUI()
    {
        borderColumnPresetIDInputField?.RefreshUI();
        linkingColumnPresetIDInputField?.RefreshUI();
    }

    private void RefreshSurfacesUI()
    {
        roofSurfaceFillingParamIDInputField?.RefreshUI();
        roofSurfaceTextureRotationInputField?.RefreshUI();
        // The image follows the filling parameter ID stored in the preset, so it changes after
        // that field is edited and the screen refreshes.
        RefreshFillingParamImage(roofSurfaceFillingParamImage, selectedRoofPreset.GetRoofSurfaceFillingParamID());
    }

    private void RefreshFillingParamImage(VisualElement imageToRefresh, int correspondingFillingParamID)
    {
        ScpSurfaceFillingParam? surfaceFillingParam = ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParamByID(correspondingFillingParamID);
        // When the library returns null for the ID, the image is not cleared, so the picture from
        // an earlier refresh stays.
        if (surfaceFillingParam == null)
        {
            return;
        }
        UnityEngine.Sprite? previewSprite = surfaceFillingParam.GetPreviewSprite(true, false);
        if (previewSprite != null)
        {
            imageToRefresh.style.backgroundImage = new StyleBackground(previewSprite);
        }
        else
        {
            imageToRefresh.style.backgroundImage = StyleKeyword.Null;
        }
    }

    private void RetakeScreenshotButtonClicked()
    {
        // Only forwards the click; the editor performs the capture.
        onRetakeScreenshotButtonPressed?.Invoke();
    }

    #region Value Changed
    /// <summary>
    /// Each value handler writes into the preset and then raises onRefreshUI; the editor's refresh
    /// then rebuilds the preview with the new value.
    /// </summary>
    private void OnRoofThicknessValueChanged(float value)
    {
        selectedRoofPreset?.SetRoofThickness(value);
        onRefreshUI?.Invoke();
    }

    private void OnBorderColumnPresetIDValueChanged(int value)
    {
        selectedRoofPreset?.SetBorderColumnPresetID(value);
        onRefreshUI?.Invoke();
    }

    private void OnLinkingColumnPresetIDValueChanged(int value)
    {
        selectedRoofPreset?.SetInSurfaceEdgeColumnPresetID(value);
        onRefreshUI?.Invoke();
    }

    private void OnRoofSurfaceFillingParamIDValueChanged(int value)
    {
        selectedRoofPreset?.SetRoofSurfaceFillingParamID(value);
        onRefreshUI?.Invoke();
    }

    private void OnRoofSurfaceTextureRotationValueChanged(int value)
    {
        selectedRoofPreset?.SetRoofSurfaceTextureRotation(value);
        onRefreshUI?.Invoke();
    }

    #endregion
}
