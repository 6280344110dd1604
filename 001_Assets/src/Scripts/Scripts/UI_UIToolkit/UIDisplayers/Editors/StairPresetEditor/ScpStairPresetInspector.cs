/*
 * Shows and edits the selected stair preset: name, ID, preview image, filling param ID with its
 * preview, default step height and default stair thickness. Each editable field is an input
 * wrapper built from a getter, a setter and a validator. Setters write straight into the preset
 * and then raise onRefreshUI so the owning screen can refresh. SetSelectedStairPreset must be
 * called before RefreshUI has anything to show. The retake-screenshot button only forwards to
 * onRetakeScreenshotButtonPressed.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpStairPresetInspector : ScpUIElement
{
    // Data
    private ScpStairPreset selectedStairPreset;

    // Action
    public Action onRefreshUI;
    /// <summary>
    /// Raised by the retake-screenshot button; the inspector takes no screenshot itself.
    /// </summary>
    public Action onRetakeScreenshotButtonPressed;

    // Inspector
    
    // Top section
    private Label title;
    private VisualElement previewImage;
    private ScpStringInputField nameInputField;
    private Label idLabel;
    private Button retakeScreenshotButton;

    // Filling params
    private ScpIntInputField fillingParamIntInputField;
    private VisualElement fillingParamPreviewImage;

    // Steps
    private ScpFloatInputField defaultStepHeightInputField;

    // Stair thickness
    private ScpFloatInputField defaultStairThicknessInputField;

    // UI Elements
    // Top section
    private const string TITLE_NAME              = "StairPresetTitle_Label";
    private const string STAIR_PREVIEW_IMAGE_NAME= "StairPreset_Image";
    private const string NAME_INPUT_FIELD_NAME   = "StairPresetName_InputParent";
    private const string ID_LABEL_NAME           = "StairPresetID_Label";
    private const string RETAKE_SCREENSHOT_BUTTON_NAME = "RetakeScreenshot_Button";

    // Filling params
    private const string FILLING_PARAM_ID_INPUT_FIELD_NAME = "StairFillingParamID_InputParent";
    private const string FILLING_PARAM_PREVIEW_IMAGE_NAME = "StairFillingParamPreview_Image";

    // Steps
    private const string DEFAULT_STEP_HEIGHT_INPUT_FIELD_NAME = "DefaultStepHeight_InputParent";

    // Stair thickness
    private const string DEFAULT_STAIR_THICKNESS_INPUT_FIELD_NAME = "DefaultStairThickness_InputParent";

    // Getters / Setters
    public ScpStairPreset GetSelectedStairPreset()
    {
        return this.selectedStairPreset;
    }

    /// <summary>
    /// Stores only; nothing is redrawn until RefreshUI runs.
    /// </summary>
    public void SetSelectedStairPreset(ScpStairPreset selectedStairPreset)
    {
        this.selectedStairPreset = selectedStairPreset;
    }

    public string GetSelectedStairPresetName()
    {
        // Getter for the name field; gives null when no preset is selected.
        return this.selectedStairPreset?.GetElementName();
    }

    public void SetSelectedStairPresetName(string name)
    {
        // Setter for the name field: with no preset the rename is skipped, but onRefreshUI still
        // fires.
        this.selectedStairPreset?.SetElementName(name);
        this.onRefreshUI?.Invoke();
    }

    public ScpStairPresetInspector(VisualElement rootElement) : base(rootElement)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        FindTopSectionUIRefs();
        FindFillingParamsUIRefs();
        FindStepsUIRefs();
        FindStairThicknessUIRefs();
    }

    private void FindTopSectionUIRefs()
    {
        this.title          = FindVisualElement<Label>(TITLE_NAME);
        this.previewImage   = FindVisualElement<VisualElement>(STAIR_PREVIEW_IMAGE_NAME);
        VisualElement nameInputField = FindVisualElement(NAME_INPUT_FIELD_NAME);
        // No validator is passed, and the name is submitted when editing ends.
        this.nameInputField = new ScpStringInputField(nameInputField,
            GetSelectedStairPresetName,
            SetSelectedStairPresetName,
            null,
            EInputSubmissionType.OnEndEdit);
        this.nameInputField.Initialize();
        this.idLabel        = FindVisualElement<Label>(ID_LABEL_NAME);

        this.retakeScreenshotButton = FindVisualElement<Button>(RETAKE_SCREENSHOT_BUTTON_NAME);
    }

    private void FindFillingParamsUIRefs()
    {
        VisualElement fillingParamIntInputField = FindVisualElement(FILLING_PARAM_ID_INPUT_FIELD_NAME);
        // The getter shows -1 with no preset; the validator admits -1 and every larger ID, so -1
        // and 3 pass and -2 does not.
        this.fillingParamIntInputField = new ScpIntInputField(fillingParamIntInputField,
            () => this.selectedStairPreset != null ? selectedStairPreset.GetFillingParamID() : -1,
            this.OnFillingParamIDValueChanged,
            (int value) => { return value >= -1; },
            EInputSubmissionType.OnEndEdit,
            "");
        this.fillingParamIntInputField.Initialize();

        this.fillingParamPreviewImage = FindVisualElement(FILLING_PARAM_PREVIEW_IMAGE_NAME);
    }

    private void FindStepsUIRefs()
    {
        VisualElement defaultStepHeight = FindVisualElement(DEFAULT_STEP_HEIGHT_INPUT_FIELD_NAME);
        // Shown with format F2, so 0.2 reads 0.20; values below 0 fail the validator, and -1 is
        // shown with no preset.
        this.defaultStepHeightInputField = new ScpFloatInputField(defaultStepHeight,
            () => this.selectedStairPreset != null ? selectedStairPreset.GetDefaultStepHeight() : -1,
            OnDefaultStepHeightValueChanged,
            (value) => { return value >= 0; },
            EInputSubmissionType.OnEndEdit,
            "F2",
            "");
        this.defaultStepHeightInputField.Initialize();
    }

    private void FindStairThicknessUIRefs()
    {
        VisualElement defaultStairThickness = FindVisualElement(DEFAULT_STAIR_THICKNESS_INPUT_FIELD_NAME);
        // Same rules as step height: 0 passes, anything negative fails, and -1 is shown with no
        // preset.
        this.defaultStairThicknessInputField = new ScpFloatInputField(defaultStairThickness,
            () => this.selectedStairPreset != null ? selectedStairPreset.GetDefaultStairThickness() : -1,
            OnDefaultStairThicknessValueChanged,
            (value) => { return value >= 0; },
            EInputSubmissionType.OnEndEdit,
            "F2",
            "");
        this.defaultStairThicknessInputField.Initialize();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // Bound and unbound with the same method so the removal matches.
        this.retakeScreenshotButton.clicked += this.RetakeScreenshotButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        this.retakeScreenshotButton.clicked -= this.RetakeScreenshotButtonClicked;
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // With no preset nothing below runs, so title, images and fields keep their last values.
        if (this.selectedStairPreset == null)
        {
            return;
        }

        RefreshTopSectionUI();
        RefreshFillingParamsUI();
        RefreshStepsUI();
        RefreshStairThicknessUI();
    }

    private void RefreshTopSectionUI()
    {
        this.title.text = this.selectedStairPreset.GetElementName();

        Sprite previewSprite = selectedStairPreset.GetPreviewSprite();
        if (previewSprite != null)
        {
            this.previewImage.style.backgroundImage = new StyleBackground(previewSprite);
        }
        else
        {
            // StyleKeyword.Null clears the inline background, so a preset without a sprite does
            // not show the previous preset's image.
            this.previewImage.style.backgroundImage = StyleKeyword.Null;
        }

        // ID 12 shows as "ID: 12".
        this.idLabel.text = "ID: " + this.selectedStairPreset.GetElementID().ToString();

        this.nameInputField.RefreshUI();
    }

    private void RefreshFillingParamsUI()
    {
        this.fillingParamIntInputField.RefreshUI();

        // The image is optional; when it is null only the input field is refreshed.
        if (this.fillingParamPreviewImage != null)
        {
            RefreshFillingParamImage(this.fillingParamPreviewImage, this.selectedStairPreset.GetFillingParamID());
        }
    }

    private void RefreshStepsUI()
    {
        this.defaultStepHeightInputField.RefreshUI();
    }

    private void RefreshStairThicknessUI()
    {
        this.defaultStairThicknessInputField.RefreshUI();
    }

    private void RefreshFillingParamImage(VisualElement imageToRefresh, int correspondingFillingParamID)
    {
        // When the lookup returns null the method returns, and the image keeps whatever background
        // it had.
        ScpSurfaceFillingParam fillingParam = ScpLibManager.GetSurfaceFillingParamLib()
            .GetSurfaceFillingParamByID(correspondingFillingParamID);

        if (fillingParam == null)
        {
            return;
        }

        Sprite previewSprite = fillingParam.GetPreviewSprite(true, false);

        if (previewSprite != null)
        {
            imageToRefresh.style.backgroundImage = new StyleBackground(previewSprite);
        }
        else
        {
            imageToRefresh.style.backgroundImage = StyleKeyword.Null;
        }
    }

    // Action
    private void RetakeScreenshotButtonClicked()
    {
        this.onRetakeScreenshotButtonPressed?.Invoke();
    }

    private void OnFillingParamIDValueChanged(int newValue)
    {
        if (this.selectedStairPreset == null)
        {
            return;
        }

        // The preset is changed before any refresh, so the image lookup and the owner's refresh
        // both read the new ID.
        this.selectedStairPreset.SetFillingParamID(newValue);

        RefreshFillingParamsUI();
        // Through ScpStairPresetEditor this also rebuilds the preview stair with the new filling.
        this.onRefreshUI?.Invoke();
    }

    private void OnDefaultStepHeightValueChanged(float newValue)
    {
        if (this.selectedStairPreset == null)
        {
            return;
        }

        this.selectedStairPreset.SetDefaultStepHeight(newValue);

        RefreshStepsUI();
        // Lets the owner rebuild the preview with the new step height.
        onRefreshUI?.Invoke();
    }

    private void OnDefaultStairThicknessValueChanged(float newValue)
    {
        if (this.selectedStairPreset == null)
        {
            return;
        }

        this.selectedStairPreset.SetDefaultStairThickness(newValue);

        RefreshStairThicknessUI();
        // Lets the owner rebuild the preview with the new thickness.
        onRefreshUI?.Invoke();
    }
}
