/*
 * Shows the selected column preset in a panel: a title, a preview image, an ID label and an
 * editable name field, plus a button whose press is passed on to the owner as a retake-screenshot
 * request. The owner sets the selection and then calls RefreshUI. Renames go through this class's
 * getter and setter into the preset, and each one raises onRefreshUI so the owner redraws
 * everything.
 */
using ByteCobra.ExtensionMethods;
using UnityEngine.UIElements;
using UnityEngine;

public class ScpColumnPresetInspector : ScpUIElement
{
    private ScpSimpleColumnPreset selectedColumnPreset;

    private const string TITLE_NAME = "ColumnPresetTitle_Label";
    private const string STAIR_PREVIEW_IMAGE_NAME = "ColumnPreset_Image";
    private const string NAME_INPUT_FIELD_NAME = "ColumnPresetName_InputParent";
    private const string ID_LABEL_NAME = "ColumnPresetID_Label";
    private const string RETAKE_SCREENSHOT_BUTTON_NAME = "RetakeScreenshot_Button";
    
    /// <summary>
    /// Raised after each rename, even when no preset is selected.
    /// </summary>
    public System.Action onRefreshUI;
    /// <summary>
    /// Forwarded from the retake button; this class takes no screenshot itself.
    /// </summary>
    public System.Action onRetakeScreenshotButtonPressed;

    public ScpSimpleColumnPreset GetSelectedColumnPreset()
    {
        return selectedColumnPreset;
    }

    /// <summary>
    /// Only stores the reference; nothing is redrawn until RefreshUI is called.
    /// </summary>
    public void SetSelectedColumnPreset(ScpSimpleColumnPreset selectedColumnPreset)
    {
        this.selectedColumnPreset = selectedColumnPreset;
    }

    public string GetSelectedColumnPresetName()
    {
        // Returns null when nothing is selected.
        return selectedColumnPreset?.GetElementName();
    }

    public void SetSelectedColumnPresetName(string name)
    {
        selectedColumnPreset?.SetElementName(name);
        // The event fires even when the rename was skipped because no preset is selected.
        onRefreshUI?.Invoke();
    }
    
    public ScpColumnPresetInspector(VisualElement rootElement) : base(rootElement)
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
    }

    #region Top section
    private Label title;
    private VisualElement previewImage;
    private ScpStringInputField nameInputField;
    private Label idLabel;
    private Button retakeScreenshotButton;

    private void FindTopSectionUIRefs()
    {
        title = FindVisualElement<Label>(TITLE_NAME);
        previewImage = FindVisualElement<VisualElement>(STAIR_PREVIEW_IMAGE_NAME);
        
        VisualElement nameInputFieldRootElement = 
            FindVisualElement(NAME_INPUT_FIELD_NAME);
        
            // The field is given method groups rather than a fixed name, so it reads and writes
            // whichever preset is selected when the getter or setter is called.
            nameInputField = new ScpStringInputField(nameInputFieldRootElement,
                GetSelectedColumnPresetName, SetSelectedColumnPresetName, null,
                EInputSubmissionType.OnEndEdit);
            nameInputField.Initialize();
        
        idLabel = FindVisualElement<Label>(ID_LABEL_NAME);
        retakeScreenshotButton = FindVisualElement<Button>(RETAKE_SCREENSHOT_BUTTON_NAME);
    }
    #endregion
    #region BindInteractions
    protected override void BindInteractions()
    {
        base.BindInteractions();
        // UnbindInteractions removes this same handler, so the two must stay paired.
        retakeScreenshotButton.clicked += RetakeScreenshotButtonClicked;
    }
    protected override void UnbindInteractions(){
        base.UnbindInteractions();
        retakeScreenshotButton.clicked -= RetakeScreenshotButtonClicked;
    }
    #endregion
    
    #region Delete
    public override void Delete()
    {
        base.Delete();
        
    }
    #endregion
    
    #region RefreshUI

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        // With no selection the panel is not touched and keeps whatever it last showed.
        if(selectedColumnPreset == null) return;
        
        RefreshTopSectionUI();
    }

    #region Top section

    private void RefreshTopSectionUI()
    {
        title.text = selectedColumnPreset.GetElementName();
            
        Sprite sprite = selectedColumnPreset.GetPreviewSprite();
        if (sprite != null)
        {
            previewImage.style.backgroundImage = new StyleBackground(sprite);
        }
        else
        {
            // Setting StyleKeyword.Null removes the inline image, so a previous preset's
            // screenshot does not stay on a preset that has no sprite.
            previewImage.style.backgroundImage = StyleKeyword.Null;
        }
        
        // Example: element ID 7 shows as "ID: 7".
        idLabel.text = "ID: "+selectedColumnPreset.GetElementID();
        
        // Makes the name field reread through GetSelectedColumnPresetName after a selection
        // change.
        nameInputField.RefreshUI();
    }
    
    #endregion

    #endregion


    #region Buttons

    private void RetakeScreenshotButtonClicked()
    {
        onRetakeScreenshotButtonPressed?.Invoke();
    }
    #endregion
}
