/*
 * Inspector panel showing the selected composite design's name, ID and preview, with an editable
 * name and three buttons that ask for new preview screenshots. It does none of that work itself.
 * Each button click invokes a public Action that the owner subscribes to, and a rename invokes
 * onRefreshUI. The owner supplies the selection through SetSelectedCompositeDesign, and with none,
 * RefreshUI leaves the widgets as they are.
 */
using System;
using UnityEngine.UIElements;

public class ScpCompositeDesignInspector : ScpUIElement {

	/// <summary>
	/// Supplied by the owner. While it is null, RefreshUI does nothing beyond the base refresh.
	/// </summary>
	private ScpCompositeDesignKeyInfos selectedCompositeDesign;
	
	/// <summary>
	/// Every Action is invoked null-safely, so an unsubscribed one is simply skipped.
	/// </summary>
	public Action onRefreshUI;
	public Action onRetakeScreenshotButtonPressed;
	public Action onRetakeWindowScreenshotButtonPressed;
	public Action onRetakeDoorScreenshotButtonPressed;
	
	private Label title;
	private VisualElement previewImage;

	private ScpStringInputField nameInputField;
	private Label idLabel;
	private Button retakeScreenshotButton;
	private Button retakeWindowScreenshotButton;
	private Button retakeDoorScreenshotButton;

	private const string TITLE_NAME = "CompositeDesignTitle_Label";
	private const string STAIR_PREVIEW_IMAGE_NAME = "CompositeDesign_Image";
	
	private const string NAME_INPUT_FIELD_NAME = "CompositeDesignName_InputParent";
	private const string ID_LABEL_NAME = "CompositeDesignID_Label";
	
	private const string RETAKE_SCREENSHOT_BUTTON_NAME = "RetakeScreenshot_Button";
	private const string RETAKE_WINDOW_SCREENSHOT_BUTTON_NAME = "RetakeWindowScreenshot_Button";
	private const string RETAKE_DOOR_SCREENSHOT_BUTTON_NAME = "RetakeDoorScreenshot_Button";
	
	public ScpCompositeDesignKeyInfos GetSelectedCompositeDesign() {
		return selectedCompositeDesign;
	}
	
	public void SetSelectedCompositeDesign(ScpCompositeDesignKeyInfos selectedCompositeDesign) {
		this.selectedCompositeDesign = selectedCompositeDesign;
	}
	
	
	/// <summary>
	/// These two methods are the name field's callbacks. With no selection the getter returns null,
	/// and the setter changes nothing but still fires onRefreshUI.
	/// </summary>
	public string GetSelectedCompositeDesignName() {
		return selectedCompositeDesign?.GetCompositeDesignName();
	}
	
	public void SetSelectedCompositeDesignName(string name) {
		selectedCompositeDesign?.SetCompositeDesignName(name);
		
		onRefreshUI?.Invoke();
	}
	
	public ScpCompositeDesignInspector(VisualElement rootElement) : base(rootElement) { }

	public override void Initialize() {
		base.Initialize();
	}

	protected override void FindUIReferences() {
		base.FindUIReferences();
		
		FindTopSectionUIRefs();
	}

	private void FindTopSectionUIRefs() {
		title = FindVisualElement<Label>(TITLE_NAME);
		previewImage = FindVisualElement<VisualElement>(STAIR_PREVIEW_IMAGE_NAME);
		
		// The string input field reads and writes the name through the two callbacks, so edits go
		// straight into the selected key infos.
		VisualElement nameInputParent = FindVisualElement(NAME_INPUT_FIELD_NAME);
		nameInputField =
			new ScpStringInputField(nameInputParent, 
				GetSelectedCompositeDesignName, SetSelectedCompositeDesignName);
		nameInputField.Initialize();
		
		idLabel = FindVisualElement<Label>(ID_LABEL_NAME);
		retakeScreenshotButton = FindVisualElement<Button>(RETAKE_SCREENSHOT_BUTTON_NAME);
		retakeWindowScreenshotButton = FindVisualElement<Button>(RETAKE_WINDOW_SCREENSHOT_BUTTON_NAME);
		retakeDoorScreenshotButton = FindVisualElement<Button>(RETAKE_DOOR_SCREENSHOT_BUTTON_NAME);
	}

	protected override void BindInteractions() {
		base.BindInteractions();

		retakeScreenshotButton.clicked += RetakeScreenshotButtonClicked;
		retakeWindowScreenshotButton.clicked += RetakeWindowScreenshotButtonClicked;
		retakeDoorScreenshotButton.clicked += RetakeDoorScreenshotButtonClicked;
	}

	protected override void UnbindInteractions() {
		base.UnbindInteractions();
		
		retakeScreenshotButton.clicked -= RetakeScreenshotButtonClicked;
		retakeWindowScreenshotButton.clicked -= RetakeWindowScreenshotButtonClicked;
		retakeDoorScreenshotButton.clicked -= RetakeDoorScreenshotButtonClicked;
	}
	
	public override void Delete() {
		base.Delete();
	}

	public override void RefreshUI() {
		base.RefreshUI();

		if (selectedCompositeDesign == null) {
			return;
		}
		
		RefreshTopSectionUI();
	}

	/// <summary>
	/// The preview prefers the DOOR image and falls back to WINDOW. If neither exists, the
	/// background is cleared with StyleKeyword.Null, and the NORMAL preview is never shown here.
	/// The name field is refreshed last so it reloads the current name.
	/// </summary>
	private void RefreshTopSectionUI() {
		title.text = selectedCompositeDesign.GetCompositeDesignName();
		
		var previewSprite = selectedCompositeDesign.GetPreviewSprite(ECompositeDesignPreviewType.DOOR);

		if (previewSprite == null) {
			previewSprite = selectedCompositeDesign.GetPreviewSprite(ECompositeDesignPreviewType.WINDOW);
		}
		
		if (previewSprite != null) {
			previewImage.style.backgroundImage = new StyleBackground(previewSprite);
		} else {
			previewImage.style.backgroundImage = StyleKeyword.Null;
		}
		
		idLabel.text = "ID: " + selectedCompositeDesign.GetCompositeDesignID();
		
		nameInputField.RefreshUI();
	}

	private void RetakeScreenshotButtonClicked() {
		onRetakeScreenshotButtonPressed?.Invoke();
	}
	
	private void RetakeWindowScreenshotButtonClicked() {
		onRetakeWindowScreenshotButtonPressed?.Invoke();
	}
	
	private void RetakeDoorScreenshotButtonClicked() {
		onRetakeDoorScreenshotButtonPressed?.Invoke();
	}
}
