/*
 * Shows the selected design item in a panel: a title, a preview image, an ID label and an editable
 * name field, plus a retake-screenshot button whose press is forwarded to the owner. The owner
 * sets the selection and then calls RefreshUI. The name field reads and writes through this
 * class's getter and setter, and each rename raises onRefreshUI so the owner redraws everything.
 */
using ByteCobra.ExtensionMethods;
using UnityEngine.UIElements;
using UnityEngine;

public class ScpDesignItemInspector : ScpUIElement
{
    private ScpDesignItem selectedDesignItem;

    private const string TITLE_NAME = "DesignItemTitle_Label";
    private const string STAIR_PREVIEW_IMAGE_NAME = "DesignItem_Image";
    private const string NAME_INPUT_FIELD_NAME = "DesignItemName_InputParent";
    private const string ID_LABEL_NAME = "DesignItemID_Label";
    private const string RETAKE_SCREENSHOT_BUTTON_NAME = "RetakeScreenshot_Button";
    
    /// <summary>
    /// Raised after each rename, even when no item is selected.
    /// </summary>
    public System.Action onRefreshUI;
    /// <summary>
    /// Forwarded from the retake button; this class takes no screenshot itself.
    /// </summary>
    public System.Action onRetakeScreenshotButtonPressed;

    public ScpDesignItem GetSelectedDesignItem()
    {
        return selectedDesignItem;
    }

    /// <summary>
    /// Only stores the reference; nothing is redrawn until RefreshUI is called.
    /// </summary>
    public void SetSelectedDesignItem(ScpDesignItem selectedDesignItem)
    {
        this.selectedDesignItem = selectedDesignItem;
    }

    public string GetSelectedDesignItemName()
    {
        // Returns null when nothing is selected.
        return selectedDesignItem?.GetElementName();
    }

    public void SetSelectedDesignItemName(string name)
    {
        selectedDesignItem?.SetElementName(name);
        // The event fires even when the rename was skipped because no item is selected.
        onRefreshUI?.Invoke();
    }
    
    public ScpDesignItemInspector(VisualElement rootElement) : base(rootElement)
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
            // whichever item is selected when the getter or setter is called.
            nameInputField = new ScpStringInputField(nameInputFieldRootElement,
                GetSelectedDesignItemName, SetSelectedDesignItemName, null,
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
        if(selectedDesignItem == null) return;
        
        RefreshTopSectionUI();
    }

    #region Top section

    private void RefreshTopSectionUI()
    {
        title.text = selectedDesignItem.GetElementName();
            
        Sprite sprite = selectedDesignItem.GetPreviewSprite();
        if (sprite != null)
        {
            previewImage.style.backgroundImage = new StyleBackground(sprite);
        }
        else
        {
            // Setting StyleKeyword.Null removes the inline image, so a previous item's screenshot
            // does not stay on an item that has no sprite.
            previewImage.style.backgroundImage = StyleKeyword.Null;
        }
        
        // Example: element ID 12 shows as "ID: 12".
        idLabel.text = "ID: "+selectedDesignItem.GetElementID();
        
        // Makes the name field reread through GetSelectedDesignItemName after a selection change.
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
