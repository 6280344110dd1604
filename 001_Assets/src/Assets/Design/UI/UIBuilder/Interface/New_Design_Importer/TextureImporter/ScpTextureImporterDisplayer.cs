/*
 * Runs an editor screen that cuts texture items out of a material's main texture. When the screen
 * opens, it refreshes and saves the material library. It then rebuilds two lists for the material
 * picked in the dropdown: thumbnail buttons for that material's texture items, and rectangle
 * overlays ("borders") drawn over the main texture image. Clicking a border starts a two-click
 * editing mode driven from Update. The first click fixes one corner on a snapping grid. The second
 * click writes the four corners to the item and regenerates its sub-textures. The shared fields
 * currentMaterialID and selectedTextureItemID, where -1 means nothing is selected, decide what
 * every refresh shows. A separate action edits the material's height map in place, using the item
 * rectangles.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpTextureImporterDisplayer : ScpUIDisplayer
{
	private const string ROOT_ELEMENT_NAME = "TextureImporter";
	private const string LIBRARY_ELEMENT_NAME = "TextureItemLibrary";
	private const string MAIN_TEXTURE_IMAGE_NAME = "MainTexture_Image";
	private const string SAVE_BUTTON_NAME = "Save_Button";
	private const string INSPECTOR_NAME = "TextureItemInspector";
	private const string SCENE_WINDOW_NAME = "EditWindow_HoverTrigger";
	private const string TEXTURES_DROPDOWN_FIELD_NAME = "Textures_Dropdown";
	private const string TEXTURE_ELEMENTS_CONTAINER_NAME = "TextureItemsElements_Container";
	private const string ADD_TEXTURE_ITEM_BUTTON_NAME = "AddTextureItem_Button";

	private const string TEXTURE_ITEM_BORDER_BUTTON_NAME = "Border_Button";

	private const string SNAPPING_GRID_INPUT_NAME = "SnappingGrid_Input";
	private const string SNAPPING_GRID_INPUT_FIELD_NAME = "TextField";

	private const string SELECTED_TEXTURE_ITEM_LABEL_NAME = "TextureItemTitle_Label2";
	private const string SELECTED_TEXTURE_ITEM_NAME_PARENT_NAME = "TextureItemName_InputParent";
	private const string SELECTED_TEXTURE_ITEM_NAME_FIELD_NAME = "TextField";
	private const string SELECTED_TEXTURE_ITEM_ID_LABEL_NAME = "TextureItemID_Label";
	private const string SELECTED_TEXTURE_ITEM_IMAGE_NAME = "TextureItem_Image";

	private const string CLEAN_ALL_MATERIALS_HEIGHTS_BUTTON_NAME = "CleanAllMaterialsHeights_Button";

	private VisualElement			libraryElement			= null;

	private VisualElement			mainTextureImage		= null;

	private Button					saveButton				= null;

	/// <summary>
	/// Parallel UI caches rebuilt from the texture library. Borders are created only for items that
	/// have a thumbnail entry here, so this list must be rebuilt first.
	/// </summary>
	private List<TextureItemUIElement>		textureItemUIElements	= new List<TextureItemUIElement>();
	private List<TextureItemBorder>			textureItemBorders		= new List<TextureItemBorder>();

	private VisualElement			inspector				= null;

	private DropdownField			texturesDropdownField	= null;

	private VisualElement			textureElementsContainer = null;
	private Button					AddTextureItemButton	= null;

	private VisualElement			snappingGridInputVisualElement = null;
	private TextField				snappingGridInputField			= null;

	private Label					selectedTextureItemTitleLabel			= null;
	private TextField				selectedTextureItemNameField			= null;
	private Label					selectedTextureItemIDLabel				= null;
	private VisualElement			selectedTextureItemImage				= null;

	private Button					cleanAllMaterialsHeightsButton			= null;

	/// <summary>
	/// Import queues: the height and normal lists are matched to texturesToImport by index, and a
	/// missing index yields a null map.
	/// </summary>
	private List<Texture2D>		texturesToImport = new List<Texture2D>();
	private List<Texture2D>		texturesHeightMapToImport = new List<Texture2D>();
	private List<Texture2D>		texturesNormalMapToImport = new List<Texture2D>();

	private int				currentMaterialID		= 0;
	/// <summary>
	/// -1 means no item is selected: the inspector is hidden and every border is shown.
	/// </summary>
	private int				selectedTextureItemID	= -1;
	/// <summary>
	/// Number of grid cells per axis of the main image, used by ApplyGridSnapping. The Enter
	/// handler keeps it strictly positive.
	/// </summary>
	private int				snappingGridSize		= 16;

	[SerializeField] private VisualTreeAsset	textureElementPrefab		= default;
	[SerializeField] private VisualTreeAsset	textureItemBorderPrefab		= default;

	/// <summary>
	/// Editing state. editedBorder is non-null only while isEditingBorder is true. firstCorner
	/// holds fractional image coordinates once hasChosenFirstCorner is set.
	/// </summary>
	private TextureItemBorder	editedBorder			= null;
	private bool				isEditingBorder			= false;
	private Vector2				firstCorner				= Vector2.zero;
	private bool				hasChosenFirstCorner	= false;

	public override VisualElement[] GetVisualElementsToHide() =>  new [] { rootVisualElement };

	public void OnValidate()
    {
		SetDisplayerType(EUIDisplayerType.TEXTURE_IMPORTER);
    }

    public void Update()
	{
		// Per-frame driver of border editing. The preview is updated before the click is handled,
		// so the first click stores the same snapped position the preview box was just placed at.
		if (isEditingBorder)
		{
			UpdateBorderEditing();

			if (Input.GetMouseButtonDown(0))
				OnBorderEditingActionTriggered();

			if (Input.GetKeyDown(KeyCode.Escape))
				EndEditingBorder();
		}
	}

	public override void Initialize()
	{
		base.Initialize();
	}
	
	/// <summary>
	/// Order matters here: the material library is updated before the lists are built from it, and
	/// item thumbnails are rebuilt before borders, because borders are made from the thumbnail
	/// list.
	/// </summary>
	public override void Open()
	{
		base.Open();

		ImportAllTexture();
		RefreshMegaTexturesMaterialsList();

		ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
		if (materialLib != null)
		{
			materialLib.UpdateMaterialLib();
			materialLib.SaveLib();
		}

		//Bind events
		saveButton.clickable.clicked += ScpLibManager.GetTextureLib().SaveTextureLib;

		RefreshTextureItemsList();
		RefreshTextureItemsBordersList();

		RefreshUI();
	}

	public override void Close()
	{
		// Cancels any pending edit first so the edited border's button becomes clickable again
		// before the screen closes.
		EndEditingBorder();

		base.Close();

		//Unbind events
		saveButton.clickable.clicked -= ScpLibManager.GetTextureLib().SaveTextureLib;
	}

    protected override void BindInteractions()
    {
		base.BindInteractions();

		texturesDropdownField.RegisterCallback<ChangeEvent<string>>(OnTextureSelected);
		// Applies the grid size only on Enter and only for a positive integer. RefreshUI then
		// rewrites the field from snappingGridSize, so invalid text such as "abc" or "0" reverts
		// to the previous value.
		snappingGridInputField.RegisterCallback<KeyDownEvent>(evt => {
			if (evt.keyCode != KeyCode.Return)
				return;

			if (int.TryParse(snappingGridInputField.value, out int value) && value > 0)
			{
				snappingGridSize = value;
			}
			RefreshUI();
		});
		AddTextureItemButton.clickable.clicked += CreateTextureItem;

		// Renames the selected item on Enter, looking it up by selectedTextureItemID.
		selectedTextureItemNameField.RegisterCallback<KeyDownEvent>(evt =>
		{
			if (evt.keyCode != KeyCode.Return)
				return;

			ScpLibManager.GetTextureLib().GetTextureItemByID(selectedTextureItemID).SetName(selectedTextureItemNameField.value);
			RefreshUI();
		});

		cleanAllMaterialsHeightsButton.clickable.clicked += CleanCurrentMaterialHeights;
	}

	public override void FindUIReferences()
	{
		base.FindUIReferences();

		rootVisualElement					= FindVisualElement<VisualElement>(ROOT_ELEMENT_NAME);
		// Registers the hover-trigger element with RayCastingHelper as a scene window.
		RayCastingHelper.DeclareUIElementAsSceneWindow(FindVisualElement(SCENE_WINDOW_NAME));

		libraryElement						= FindVisualElement<VisualElement>(LIBRARY_ELEMENT_NAME);
		mainTextureImage					= FindVisualElement<VisualElement>(MAIN_TEXTURE_IMAGE_NAME);
		saveButton							= FindVisualElement<Button>(SAVE_BUTTON_NAME);
		inspector							= FindVisualElement<VisualElement>(INSPECTOR_NAME);
		texturesDropdownField				= FindVisualElement<DropdownField>(TEXTURES_DROPDOWN_FIELD_NAME);
		textureElementsContainer			= FindVisualElement<VisualElement>(TEXTURE_ELEMENTS_CONTAINER_NAME);

		snappingGridInputVisualElement		= FindVisualElement<VisualElement>(SNAPPING_GRID_INPUT_NAME);
		// The snapping and name inputs are inner TextFields that share the name "TextField", so
		// each is queried inside its own parent element rather than globally.
		snappingGridInputField				= snappingGridInputVisualElement.Q<TextField>(SNAPPING_GRID_INPUT_FIELD_NAME);

		AddTextureItemButton				= FindVisualElement<Button>(ADD_TEXTURE_ITEM_BUTTON_NAME);

		selectedTextureItemTitleLabel		= FindVisualElement<Label>(SELECTED_TEXTURE_ITEM_LABEL_NAME);
		selectedTextureItemNameField		= FindVisualElement<VisualElement>(SELECTED_TEXTURE_ITEM_NAME_PARENT_NAME).Q<TextField>(SELECTED_TEXTURE_ITEM_NAME_FIELD_NAME);
		selectedTextureItemIDLabel			= FindVisualElement<Label>(SELECTED_TEXTURE_ITEM_ID_LABEL_NAME);
		selectedTextureItemImage			= FindVisualElement<VisualElement>(SELECTED_TEXTURE_ITEM_IMAGE_NAME);

		cleanAllMaterialsHeightsButton		= FindVisualElement<Button>(CLEAN_ALL_MATERIALS_HEIGHTS_BUTTON_NAME);
	}

	public override void RefreshUI()
	{
		base.RefreshUI();

		RefreshTextureItemsSelectionColor();
		RefreshTexturesList();
		RefreshMainTextureImage();
		RefreshBorderVisuals();
		RefreshSnappingGridInputField();
		RefreshSelectedTextureItem();
	}

	/// <summary>
	/// Tints the thumbnail of the selected item green and all others white.
	/// </summary>
	private void RefreshTextureItemsSelectionColor()
	{
		foreach(TextureItemUIElement textureItemUIElement in textureItemUIElements)
		{
			bool mustShowTextureItemAsSelected = textureItemUIElement.textureItem.GetID() == selectedTextureItemID;
			textureItemUIElement.button.style.unityBackgroundImageTintColor = mustShowTextureItemAsSelected ? new StyleColor(Color.green) : new StyleColor(Color.white);
		}
	}

	/// <summary>
	/// Rebuilds the dropdown from the material library and skips tessellated materials. The
	/// dropdown value is set to the entry whose ID equals currentMaterialID, if that material is
	/// listed.
	/// </summary>
	private void RefreshTexturesList()
	{
		texturesDropdownField.choices.Clear();

		List<ScpLibElement> materialsList = ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElements();
		for (int i = 0; i < materialsList.Count; i++)
		{
			ScpMaterialLibElement materialLibElement = (ScpMaterialLibElement)materialsList[i];

			//Filter out materials with tessellation
			if (materialLibElement.GetHasTessellation())
				continue;

			texturesDropdownField.choices.Add(materialLibElement.GetElementName());
			if (materialLibElement.GetElementID() == currentMaterialID)
				texturesDropdownField.value = materialLibElement.GetElementName();
		}
	}

	/// <summary>
	/// Shows the current material's main texture as a sprite covering the whole texture with a
	/// centred pivot. A missing material or texture clears the image.
	/// </summary>
	private void RefreshMainTextureImage()
	{
		ScpMaterialLibElement currentMaterialLibElement = (ScpMaterialLibElement)ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElementByID(currentMaterialID);

		if (currentMaterialLibElement == null)
		{
			mainTextureImage.style.backgroundImage = (Texture2D)null;
			return;
		}

		Material currentMaterial = currentMaterialLibElement.GetMaterial();
		if (currentMaterial == null || currentMaterial.mainTexture == null)
		{
			mainTextureImage.style.backgroundImage = (Texture2D)null;
			return;
		}

		Sprite textureSprite = Sprite.Create((Texture2D)currentMaterial.mainTexture, new Rect(0,0,currentMaterial.mainTexture.width, currentMaterial.mainTexture.height), new Vector2(0.5f, 0.5f));
		mainTextureImage.style.backgroundImage = new StyleBackground(textureSprite);
	}

	private void ClearTextureItemsList()
	{
		foreach(TextureItemUIElement textureItemUIElement in textureItemUIElements)
		{
			textureItemUIElement.visualElement.RemoveFromHierarchy();
		}
		textureItemUIElements.Clear();
	}

	/// <summary>
	/// Only items whose material name equals the current material's name get a thumbnail. If the
	/// current material ID is not found, the list stays empty after clearing.
	/// </summary>
	private void RefreshTextureItemsList()
	{
		ClearTextureItemsList();

		List<ScpTextureItem> textureItemsInLib = ScpLibManager.GetTextureLib().GetTextureItems();

		ScpMaterialLibElement libElementWithCurrentID = (ScpMaterialLibElement)ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElementByID(currentMaterialID);
		if (libElementWithCurrentID == null)
			return;

		string materialName = libElementWithCurrentID.GetMaterialName();
		foreach (ScpTextureItem textureItem in textureItemsInLib)
		{
			if (textureItem.GetMaterialName() != materialName)
				continue;

			VisualElement textureElement = textureElementPrefab.CloneTree();

			Button button = textureElement.Q<Button>();
			Label label = textureElement.Q<Label>();
			VisualElement image = button.Q<Image>();

			TextureItemUIElement textureItemUIElement = new TextureItemUIElement(textureElement, button, label, image, textureItem);
			textureItemUIElement.textureItem = textureItem;

			label.text = textureItem.GetName();
			// The lambda captures this item's element, so each button selects its own item.
			button.clickable.clicked += () => OnTextureElementClicked(textureItemUIElement);
			Texture2D tex = textureItem.GetSubTexture(ETextureType.EMainTexture);
			button.style.backgroundImage = tex;

			textureElementsContainer.Add(textureElement);


			textureItemUIElements.Add(textureItemUIElement);
		}
	}

	/// <summary>
	/// Destroys every overlay and recreates one per thumbnail entry, so RefreshTextureItemsList
	/// must run before this.
	/// </summary>
	private void RefreshTextureItemsBordersList()
	{
		foreach(TextureItemBorder border in textureItemBorders)
		{
			border.visualElement.RemoveFromHierarchy();
		}
		textureItemBorders.Clear();

		foreach (TextureItemUIElement textureItemUIElement in textureItemUIElements)
		{
			CreateTextureItemBorder(textureItemUIElement.textureItem.GetID());
		}

		RefreshBorderVisuals();
	}

	/// <summary>
	/// Corners are fractions of the image, with corner 0 as the bottom-left origin and corner 2 as
	/// the opposite corner. For example, corners[0]=(0.25,0.5) and corners[2]=(0.75,1) give left
	/// 25%, bottom 50%, width 50% and height 50%.
	/// </summary>
	private void MatchBorderToTextureItem(TextureItemBorder border)
	{
		Vector2[] corners = border.textureItem.GetTextureCorners();
		float posX = corners[0].x;
		float posY = corners[0].y;
		Vector2 size = corners[2] - corners[0];

		border.visualElement.style.left = new StyleLength(new Length(posX * 100, LengthUnit.Percent));
		// Anchored from the bottom so that y grows upward, like the fractional corner coordinates.
		border.visualElement.style.bottom = new StyleLength(new Length(posY * 100, LengthUnit.Percent));
		border.visualElement.style.width = new StyleLength(new Length(size.x * 100, LengthUnit.Percent));
		border.visualElement.style.height = new StyleLength(new Length(size.y * 100, LengthUnit.Percent));
	}

	/// <summary>
	/// The overlay is absolutely positioned inside mainTextureImage, so the percentages set by
	/// MatchBorderToTextureItem are relative to that image. Clicking the overlay's button starts
	/// editing that border.
	/// </summary>
	private TextureItemBorder CreateTextureItemBorder(int textureItemID)
	{
		ScpTextureItem textureItem = ScpLibManager.GetTextureLib().GetTextureItemByID(textureItemID);

		VisualElement textureBorderElement = textureItemBorderPrefab.CloneTree();
		Button button = textureBorderElement.Q<Button>(TEXTURE_ITEM_BORDER_BUTTON_NAME);

		textureBorderElement.style.position = Position.Absolute;

		mainTextureImage.Add(textureBorderElement);

		TextureItemBorder newBorder = new TextureItemBorder(textureBorderElement, textureItem, button);
		textureItemBorders.Add(newBorder);

		button.clickable.clicked += () => StartEditingBorder(newBorder);

		return newBorder;
	}

	/// @brief Refresh the borders. Must be called after the RefreshMainTextureImage method
	private void RefreshBorderVisuals()
	{
		foreach(TextureItemBorder border in textureItemBorders)
		{
			MatchBorderToTextureItem(border);

			// With no selection every border is visible. Otherwise only the selected item's border
			// is visible.
			bool mustBeDisplayed = selectedTextureItemID == -1 || selectedTextureItemID == border.textureItem.GetID();
			border.visualElement.style.display = mustBeDisplayed ? DisplayStyle.Flex : DisplayStyle.None;
		}
	}

	private void RefreshSnappingGridInputField()
	{
		snappingGridInputField.value = snappingGridSize.ToString();
	}

	/// <summary>
	/// Fills the inspector from the library entry of the selected item. It is hidden and left
	/// untouched when the selection is -1.
	/// </summary>
	private void RefreshSelectedTextureItem()
	{
		inspector.style.display = selectedTextureItemID == -1 ? DisplayStyle.None : DisplayStyle.Flex;

		if (selectedTextureItemID == -1)
			return;

		ScpTextureItem selectedTextureItem = ScpLibManager.GetTextureLib().GetTextureItemByID(selectedTextureItemID);

		selectedTextureItemTitleLabel.text = selectedTextureItem.GetName();
		selectedTextureItemNameField.value = selectedTextureItem.GetName();
		selectedTextureItemIDLabel.text = "ID: " + selectedTextureItemID;

		Texture2D tex = selectedTextureItem.GetSubTexture(ETextureType.EMainTexture);
		selectedTextureItemImage.style.backgroundImage = tex;
	}

	/// <summary>
	/// Switching material clears the selection and cancels editing, because both refer to items of
	/// the previous material. The item lists are then rebuilt for the new material.
	/// </summary>
	public void OnTextureSelected(ChangeEvent<string> evt)
	{
		ScpMaterialLibElement libElement = ScpLibManager.GetLibOfType<ScpMaterialLib>().GetMaterialLibElementByName(evt.newValue);
		if (libElement == null)
			return;

		currentMaterialID = libElement.GetElementID();
		selectedTextureItemID = -1;
		EndEditingBorder();

		RefreshTextureItemsList();
		RefreshTextureItemsBordersList();
		RefreshUI();
	}

	public void OnTextureElementClicked(TextureItemUIElement textureItemUIElement)
	{
		EndEditingBorder();

		selectedTextureItemID = textureItemUIElement.textureItem.GetID();
		RefreshUI();
	}

	/// <summary>
	/// Ends any edit first because StartEditingBorder returns early while an edit is active. The
	/// new name is the material name plus the count of its existing items plus one; for example, a
	/// material "Stone" with 2 items gives "Stone_3".
	/// </summary>
	public void CreateTextureItem()
	{
		EndEditingBorder();

		ScpMaterialLibElement currentMaterialLibElement = (ScpMaterialLibElement)ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElementByID(currentMaterialID);
		if (currentMaterialLibElement == null)
			return;

		ScpTextureLib textureLib = ScpLibManager.GetTextureLib();
		string newTextureItemName = currentMaterialLibElement.GetMaterialName() + "_" + (textureLib.GetTextureItemsOfMaterial(currentMaterialLibElement.GetMaterial()).Count+1);
		ScpTextureItem textureItem = new ScpTextureItem(newTextureItemName, -1, currentMaterialLibElement.GetMaterialName(), -1);
		textureLib.AddTextureItem(textureItem);

		RefreshTextureItemsList();
		RefreshTextureItemsBordersList();
		RefreshUI();

		// Start editing the created textureItem
		TextureItemBorder matchingBorder = textureItemBorders.Find(b => b.textureItem.GetID() == textureItem.GetID());
		StartEditingBorder(matchingBorder);
	}

	public void RefreshTexturesToImportList()
	{
		texturesToImport = new List<Texture2D>();
	}

	/// <summary>
	/// Reads from texturesToImport only after RefreshTexturesToImportList has replaced it, pairing
	/// each entry with the height and normal maps at the same index.
	/// </summary>
	public void ImportAllTexture()
	{
		RefreshTexturesToImportList();

		for(int i = 0; i < texturesToImport.Count; i++)
		{
			Texture2D textureToImport = texturesToImport[i];
			Texture2D heightMap = texturesHeightMapToImport.Count > i ? texturesHeightMapToImport[i] : null;
			Texture2D normalMap = texturesNormalMapToImport.Count > i ? texturesNormalMapToImport[i] : null;

			ImportTexture(textureToImport, heightMap, normalMap);
		}
	}

	/// <summary>
	/// Builds a URP Lit material named after the texture plus "_Standard". The normal map goes to
	/// _BumpMap and the height map to _ParallaxMap; this is the same _ParallaxMap that
	/// CleanCurrentMaterialHeights later reads.
	/// </summary>
	public void ImportTexture(Texture2D textureToImport, Texture2D heightMap, Texture2D normalMap)
	{
		string texturePath = textureToImport.name;

		Material material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
		material.name = texturePath + "_Standard";
		material.mainTexture = textureToImport;
		material.SetTexture("_BumpMap", normalMap);
		material.SetTexture("_ParallaxMap", heightMap);

		// Add the new created material to the material lib.
		ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
		ScpMaterialLibElement newElement = new ScpMaterialLibElement(-1, material, material.name, false, -1, "", new List<int>());
		materialLib.AddLibElement(newElement);
	}

	public void RefreshMegaTexturesMaterialsList()
	{
		ScpLibManager.GetLibOfType<ScpMaterialLib>().UpdateMaterialLib();
		RefreshUI();
	}

	/// <summary>
	/// Edits the current material's _ParallaxMap texture in place. The texture must be CPU-readable
	/// because GetPixel and SetPixel are used. Each item region is first shifted so its lowest
	/// height becomes 0, then the region outlines are painted black.
	/// </summary>
	public void CleanCurrentMaterialHeights()
	{
		// Get the current material.
		ScpMaterialLibElement currentMaterialLibElement = (ScpMaterialLibElement)ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElementByID(currentMaterialID);
		if (currentMaterialLibElement == null)
			return;

		Log.Info($"Cleaning the height of the material {currentMaterialLibElement.GetElementName()}");

		// Get each texture item of this material.
		Texture2D mainHeightTexture = currentMaterialLibElement.GetMaterial().GetTexture("_ParallaxMap") as Texture2D;
		if (mainHeightTexture == null)
			return;

		if (mainHeightTexture.isReadable == false)
		{
			Log.Warning($"The height texture of the material {currentMaterialLibElement.GetMaterialName()} is not readable.");
			return;
		}

		// Clean the height for each texture item.
		List<ScpTextureItem> textureItems = ScpLibManager.GetTextureLib().GetTextureItemsOfMaterial(currentMaterialLibElement.GetMaterial());
		CleanMaterialOverallHeightOffset(textureItems, mainHeightTexture);
		CleanMaterialItemsBorderHeights(textureItems, mainHeightTexture);
	}

	private void CleanMaterialOverallHeightOffset(List<ScpTextureItem> textureItems, Texture2D mainHeightTexture)
	{
		foreach(var item in textureItems)
		{
			CleanMaterialOverallHeightOffset(item.Get4TextureCorners(), mainHeightTexture);
		}
	}

	/// <summary>
	/// Two passes over the item's pixel rectangle. The first finds the minimum red value and the
	/// second subtracts it and writes the result as grey. For example, with a minimum of 0.2, a
	/// pixel with red 0.7 becomes (0.5, 0.5, 0.5) and keeps its alpha. A minimum already near 0
	/// leaves the texture unchanged.
	/// </summary>
	private void CleanMaterialOverallHeightOffset(Vector2[] corners, Texture2D mainHeightTexture)
	{
		int textureWidth = mainHeightTexture.width;
		int textureHeight = mainHeightTexture.height;

		Vector2 size = corners[2] - corners[0];
		// Fractions are converted to pixels by truncation. For example, on a 512-pixel texture,
		// corners[0].x=0.25 gives posX 128, and size.x 0.5 gives a width of 256.
		int width = (int)(size.x * textureWidth);
		int height = (int)(size.y * textureHeight);

		int posX = (int)(corners[0].x * textureWidth);
		int posY = (int)(corners[0].y * textureHeight);

		float minColorValue = float.MaxValue;
		for(int x = 0; x < width; x++)
		{
			for(int y = 0; y < height; y++)
			{
				Color color = mainHeightTexture.GetPixel(posX + x, posY + y);
				if (color.r < minColorValue)
					minColorValue = color.r;
			}
		}

		if (minColorValue.AlmostEqual(0f, UnityExtensions.DEFAULT_EPSILON))
			return;

		for(int x = 0; x < width; x++)
		{
			for(int y = 0; y < height; y++)
			{
				Color color = mainHeightTexture.GetPixel(posX + x, posY + y);
				color.r -= minColorValue;
				color = new Color(color.r, color.r, color.r, color.a);

				mainHeightTexture.SetPixel(posX + x, posY + y, color);
			}
		}

		// Apply uploads the CPU-side pixel changes to the GPU copy of the texture.
		mainHeightTexture.Apply();
	}

	public void CleanMaterialItemsBorderHeights(List<ScpTextureItem> textureItems, Texture2D heightTexture)
	{
		foreach(ScpTextureItem textureItem in textureItems)
		{
			CleanTextureItemsHeights(heightTexture, textureItem);
		}
	}

	/// <summary>
	/// Paints a black band around the item rectangle. Each perimeter pixel is widened to a 5x5
	/// block, which covers 2 pixels on each side.
	/// </summary>
	public void CleanTextureItemsHeights(Texture2D mainHeightTexture, ScpTextureItem textureItem)
	{
		Vector2[] corners = textureItem.GetTextureCorners();

		int textureWidth = mainHeightTexture.width;
		int textureHeight = mainHeightTexture.height;

		Vector2 size = corners[2] - corners[0];
		int width = (int)(size.x * textureWidth);
		int height = (int)(size.y * textureHeight);

		int posX = (int)(corners[0].x * textureWidth);
		int posY = (int)(corners[0].y * textureHeight);

		for(int x = 0; x < width; x++)
		{
			for(int y = 0; y < height; y++)
			{
				// Interior pixels are skipped; only the first and last column and row are
				// processed.
				if (x != 0 && x != width-1 && y != 0 && y != height - 1)
					continue;

				// Add a safety padding of 2 pixels in each cardinals.
				for(int i = -2; i <= 2; i++)
				{
					for(int j = -2; j <= 2; j++)
					{
						int xBorderPos = posX + x + i;
						int yBorderPos = posY + y + j;

						// Out-of-range coordinates wrap to the opposite edge, so the band
						// continues across a tiling seam. For example, x = -1 becomes textureWidth
						// - 1.
						if (xBorderPos < 0)
							xBorderPos += textureWidth;
						
						if (yBorderPos < 0)
							yBorderPos += textureHeight;

						if (xBorderPos >= textureWidth)
							xBorderPos -= textureWidth;

						if (yBorderPos >= textureHeight)
							yBorderPos -= textureHeight;

						mainHeightTexture.SetPixel(xBorderPos, yBorderPos, Color.black);
					}
				}
			}
		}

		mainHeightTexture.Apply();
	}

	/// <summary>
	/// Ignored while another edit is active. The border's own button stops receiving pointer events
	/// so that clicks on the image are not swallowed by it; EndEditingBorder restores this.
	/// </summary>
	private void StartEditingBorder(TextureItemBorder borderToEdit)
	{
		if (isEditingBorder)
			return;
		
		selectedTextureItemID = borderToEdit.textureItem.GetID();
		borderToEdit.button.pickingMode = PickingMode.Ignore;
		RefreshUI();

		isEditingBorder = true;
		hasChosenFirstCorner = false;
		editedBorder = borderToEdit;
	}

	/// <summary>
	/// Before the first corner is chosen, a 1-pixel box follows the snapped cursor. Afterwards,
	/// left and bottom stay at the first corner and the size follows the cursor.
	/// </summary>
	private void UpdateBorderEditing()
	{
		if (editedBorder == null || !isEditingBorder)
		{
			EndEditingBorder();
			return;
		}

		Vector2 currentRelativeMousePos = GetRelativeMousePos();

		if (!hasChosenFirstCorner)
		{
			editedBorder.visualElement.style.left = new StyleLength(new Length(currentRelativeMousePos.x * 100f, LengthUnit.Percent));
			editedBorder.visualElement.style.bottom = new StyleLength(new Length(currentRelativeMousePos.y * 100f, LengthUnit.Percent));
			editedBorder.visualElement.style.width = new StyleLength(new Length(1f, LengthUnit.Pixel));
			editedBorder.visualElement.style.height = new StyleLength(new Length(1f, LengthUnit.Pixel));
		}
		else
		{
			Vector2 newSize = currentRelativeMousePos - firstCorner;

			editedBorder.visualElement.style.width = new StyleLength(new Length(newSize.x * 100f, LengthUnit.Percent));
			editedBorder.visualElement.style.height = new StyleLength(new Length(newSize.y * 100f, LengthUnit.Percent));
		}
	}

	/// <summary>
	/// Returns the cursor position on the main image as fractions, snapped to the grid.
	/// </summary>
	private Vector2 GetRelativeMousePos()
	{
		Vector2 mousePosPercentage = GraphicHelper.GetMousePositionPercentageOnImage(uiDocument, mainTextureImage, out bool isPointerInImage);
		mousePosPercentage = ApplyGridSnapping(mousePosPercentage);
		return mousePosPercentage;
	}

	/// <summary>
	/// Rounds each axis to the nearest multiple of 1/snappingGridSize. For example, with a size of
	/// 16 the cell is 0.0625, and x = 0.3 gives 4.8 cells, which rounds to 5, so x becomes 0.3125.
	/// </summary>
	private Vector2 ApplyGridSnapping(Vector2 mousePosPercentage)
	{
		int gridStepCount = snappingGridSize;
		float cellSize = 1.0f / gridStepCount;

		float snappedX = Mathf.Round(mousePosPercentage.x / cellSize) * cellSize;
		float snappedY = Mathf.Round(mousePosPercentage.y / cellSize) * cellSize;

		return new Vector2(snappedX, snappedY);
	}

	/// <summary>
	/// The first click stores the first corner and the second click commits the rectangle.
	/// </summary>
	private void OnBorderEditingActionTriggered()
	{
		if (!isEditingBorder || editedBorder == null)
			return;

		Vector2 currentMousePosPercentage = GetRelativeMousePos();

		if (!hasChosenFirstCorner)
		{
			firstCorner = currentMousePosPercentage;
			hasChosenFirstCorner = true;
			return;
		}

		ValidateEdition(currentMousePosPercentage);
	}

	/// <summary>
	/// Corners are stored in the order first corner, (first.x, second.y), second corner, (second.x,
	/// first.y). For example, first corner (0.25,0.5) and second corner (0.75,1) give [1]=(0.25,1)
	/// and [3]=(0.75,0.5).
	/// </summary>
	private void ValidateEdition(Vector2 secondCorner)
	{
		if (!isEditingBorder || editedBorder == null)
			return;

		Vector2 size = secondCorner - firstCorner;
		Vector2[] correctCorners = new Vector2[4];
		correctCorners[0] = firstCorner;
		correctCorners[1] = firstCorner + new Vector2(0, size.y);
		correctCorners[2] = secondCorner;
		correctCorners[3] = firstCorner + new Vector2(size.x, 0);

		editedBorder.textureItem.SetTextureCorners(correctCorners);

		//Refresh the textures
		editedBorder.textureItem.CreateAndSaveTexture(ETextureType.EMainTexture);
		editedBorder.textureItem.CreateAndSaveTexture(ETextureType.ENormalMap);
		editedBorder.textureItem.CreateAndSaveTexture(ETextureType.EHeightMap);

		RefreshTextureItemsList();

		EndEditingBorder();
	}

	/// <summary>
	/// Safe to call when no edit is active. It restores clicks on the edited button, clears the
	/// editing state and refreshes the UI, so it also serves as the cancel path for Escape.
	/// </summary>
	private void EndEditingBorder()
	{
		if (editedBorder != null)
		{
			editedBorder.button.pickingMode = PickingMode.Position;
		}
		isEditingBorder = false;
		editedBorder = null;

		RefreshUI();
	}
}

/// <summary>
/// Ties one cloned thumbnail tree and its button, label and image to the texture item it shows.
/// </summary>
public class TextureItemUIElement
{
	public VisualElement visualElement;
	public Button button;
	public Label label;
	public VisualElement image;

	public ScpTextureItem textureItem;

	public TextureItemUIElement(VisualElement visualElement, Button button, Label label,VisualElement image, ScpTextureItem textureItem)
	{
		this.visualElement = visualElement;
		this.button = button;
		this.label = label;
		this.image = image;
		this.textureItem = textureItem;
	}
}

/// <summary>
/// Ties one overlay rectangle and its click button to a texture item. The item's corners drive the
/// rectangle's position and size.
/// </summary>
public class TextureItemBorder
{
	public VisualElement visualElement;
	public ScpTextureItem textureItem;
	public Button button;

	public TextureItemBorder(VisualElement visualElement, ScpTextureItem textureItem, Button button)
	{
		this.visualElement = visualElement;
		this.textureItem = textureItem;
		this.button = button;
	}
}
