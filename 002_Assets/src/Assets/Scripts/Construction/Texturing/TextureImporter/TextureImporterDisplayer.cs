using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using TMPro;


using Habrador_Computational_Geometry;

using static UnityEngine.UI.Button;
using System.Linq;
using ByteCobra.Logging;

/// <summary>
/// Draws the mega texture, its texture item list and draggable corner handles. With a current item
/// the handles are that item's corners. Without one they are every item's corners of the selected
/// material in a single list, so handle indices then do not map to a single item.
/// </summary>
public class TextureImporterDisplayer : ScpOpenable
{
    private List<Button> textureItemsBtns = new List<Button>();

    [SerializeField] private float scrollInputSensitivity = 1.0f;
    [SerializeField] private float maxTextureZoom = 10.0f;

    private MegaTextureExplorer megaTextureExplorer = null;
    private TextureImporter textureImporter = null;

    private List<Material> megaTextureMaterials = new List<Material>();
    private Material selectedMegaTextureMaterial = null;

    [FormerlySerializedAs("megaTextureElementPrefab")]
    [SerializeField] private GameObject textureItemPrefab = null;
    [SerializeField] private GameObject cornerPrefab = null;
    [SerializeField] private GameObject edgePrefab = null;

    [SerializeField] private Transform textureItemsParent = null;
    [SerializeField] private Transform cornersParent = null;

    [SerializeField] private Transform currentTextureItemsUIs = null;
    [SerializeField] private Transform imageAndCornersUIs = null;
    [SerializeField] private Transform currentMegaTextureUIs = null;
    [SerializeField] private Transform textureCornerEditorUIs = null;

    [SerializeField] private TextMeshProUGUI megaTextureNameComp = null;

    [SerializeField] private Image textureImageComp = null;

    [SerializeField] private TMP_InputField textureNameInputField = null;
    [SerializeField] private TMP_Dropdown textureShapeDropdown = null;
    [SerializeField] private TextMeshProUGUI idTextComp = null;

    [SerializeField] private Slider zoomSlider = null;


    // Texture Corners
    [SerializeField] private VectorDisplayer textureCornerPosDisplayer = null;

    [SerializeField] private Toggle textureCornerSnappingToggle = null;
    [SerializeField] private TMP_InputField textureCornerSnappingInputField = null;

    private float currentTextureZoom = 1.0f;

    private List<TextureCorner> textureCorners = new List<TextureCorner>();

    private int currentTextureCornerIndex = -1;
    private float textureCornerSnappingSubdivisions = 10;
    private bool isTextureCornerSnappingToggled = true;

    private ScpTextureItem _currentLantavoTextureItem = null;


    [SerializeField] private Transform imageBottomLeftCorner = null;
    [SerializeField] private Transform imageTopRightCorner = null;


    /// <summary>
    /// Keeps the same list reference the importer passed in. Requires the explorer found in Awake.
    /// </summary>
    public void SetMegaTextureMaterials(List<Material> megaTextureMaterials)
    {
        this.megaTextureMaterials = megaTextureMaterials;

        megaTextureExplorer.SetMegaTextureMaterials(megaTextureMaterials);
    }

    public void SetSelectedMegaTextureMaterial(Material selectedMegaTextureMaterial)
    {
        this.selectedMegaTextureMaterial = selectedMegaTextureMaterial;
    }

    public void SetCurrentTextureItem(ScpTextureItem currentLantavoTextureItem)
    {
        _currentLantavoTextureItem = currentLantavoTextureItem;
    }

    /// <summary>
    /// Zoom is clamped to [1, maxTextureZoom]. At zoom 1.5, a scroll of -1 with sensitivity 1 gives
    /// 0.5, which clamps to 1.
    /// </summary>
    public void SetCurrentTextureZoom(float textureZoom)
    {
        currentTextureZoom = Mathf.Clamp(textureZoom, 1.0f, maxTextureZoom);
    }

    /// <summary>
    /// An index of -1 means none; any other value must be a valid index into the handle list.
    /// Returning on the same index avoids toggling one handle off and on.
    /// </summary>
    public void SetCurrentTextureCornerIndex(int textureCornerIndex)
    {
        // Check if its the same ID as the current one, we do not want to do the process if it's the same
        if (currentTextureCornerIndex == textureCornerIndex)
        {
            return;
        }

        // Deselect current corner if there is one
        if (currentTextureCornerIndex != -1)
        {
            textureCorners[currentTextureCornerIndex].SetSelected(false);
        }

        currentTextureCornerIndex = textureCornerIndex;
        // Select the new corner if there is one
        if (currentTextureCornerIndex != -1)
        {
            textureCorners[currentTextureCornerIndex].SetSelected(true);
        }
    }

    public float GetTextureCornerSnappingSubdivisions()
    {
        return textureCornerSnappingSubdivisions;
    }
    public void SetTextureCornerSnappingSubdivisions(float subdivisions)
    {
        textureCornerSnappingSubdivisions = subdivisions;
    }

    public bool IsTextureCornerSnappingToggled()
    {
        return isTextureCornerSnappingToggled;
    }

    public void SetIsTextureCornerSnappingToggled(bool isSnappingToggled)
    {
        isTextureCornerSnappingToggled = isSnappingToggled;
    }

    public Image GetTextureImageComp()
    {
        return textureImageComp;
    }

    public Transform GetImageBottomLeftCorner()
    {
        return imageBottomLeftCorner;
    }
    public Transform GetImageTopRightCorner()
    {
        return imageTopRightCorner;
    }

    #region Open/Update/Close
    /// <summary>
    /// FindObjectOfType yields null when no such object exists, and every later use here
    /// dereferences these two references.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        megaTextureExplorer = FindObjectOfType<MegaTextureExplorer>();
        textureImporter = FindObjectOfType<TextureImporter>();
    }

    void Start()
    {
        // Update the display
        SetupDisplay();
    }

    /// <summary>
    /// Corner handles are repositioned every frame, so they follow the image when zoom or layout
    /// moves it. A positive scroll zooms in.
    /// </summary>
    private void Update()
    {
        // if mouse scroll wheel wiggled down or down, zoom in or out
        if (Input.mouseScrollDelta.y != 0)
        {
            float newZoom = currentTextureZoom + Input.mouseScrollDelta.y * scrollInputSensitivity;
            SetCurrentTextureZoom(newZoom);

            UpdateDisplay();
        }

        UpdateTextureCornersPos();
    }

    /// <summary>
    /// Options follow EFaceType's value order. The dropdown index is cast to and from the enum,
    /// which holds only while its values run 0, 1, 2…
    /// </summary>
    public void SetupDisplay()
    {
        // Reset Option dropdowns
        textureShapeDropdown.ClearOptions();

        // Populate a list of options using the faceType enum
        List<string> faceTypeOptionNames = new List<string>();

        foreach (var faceType in System.Enum.GetValues(typeof(EFaceType)))
        {
            faceTypeOptionNames.Add(faceType.ToString());
        }

        textureShapeDropdown.AddOptions(faceTypeOptionNames);
    }


    public void UpdateDisplay()
    {
        megaTextureExplorer.UpdateDisplay();

        // Update UI visibilities
        UpdateUIVisibility();


        // Display the info of the currently selected mega texture
        DisplayMegaTextureInfos();

        // Display Texture list of current mega texture if there is one
        DisplayTextureItemList();

        // Display Texture Item Corners
        DisplayTextureCorners();

        // Display image
        DisplayTextureImage();

        // Display current texture item info
        DisplayCurrentTextureItemInfos();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so old buttons stay in the hierarchy until
    /// then, while the button list is emptied at once.
    /// </summary>
    public void ClearTextureItemList()
    {
        // Clear the texture item list
        foreach (Transform child in textureItemsParent)
        {
            Destroy(child.gameObject);
        }

        textureItemsBtns.Clear();
    }


    public void UpdateUIVisibility()
    {
        currentMegaTextureUIs.gameObject.SetActive(selectedMegaTextureMaterial != null);
        imageAndCornersUIs.gameObject.SetActive(selectedMegaTextureMaterial != null);
        currentTextureItemsUIs.gameObject.SetActive(_currentLantavoTextureItem != null);

        // The texture corner ui should only be available if a texture corner is selected
        textureCornerEditorUIs.gameObject.SetActive(currentTextureCornerIndex != -1 && _currentLantavoTextureItem != null);
    }


    public void DisplayMegaTextureInfos()
    {
        if (selectedMegaTextureMaterial == null)
        {
            megaTextureNameComp.text = "";

            return;
        }

        megaTextureNameComp.text = selectedMegaTextureMaterial.name;
    }


    public void DisplayTextureItemList()
    {
        // Clear the current list
        ClearTextureItemList();

        // The list is rebuilt on every redraw and assumes the texture lib exists.
        foreach (ScpTextureItem textureItem in ScpLibManager.GetTextureLib().GetTextureItemsOfMaterial(selectedMegaTextureMaterial))
        {
            // vreate a texture lib element
            GameObject elementObject = Instantiate(textureItemPrefab, textureItemsParent);
            Button elementBtn = elementObject.GetComponent<Button>();

            // save the button in the list so we can modify it later
            textureItemsBtns.Add(elementBtn);

            // Set the name of the element
            elementObject.GetComponentInChildren<TextMeshProUGUI>().text = textureItem.GetName();

            // Make it selectable
            elementBtn.onClick.AddListener(() => OnTextureItemBtnClicked(textureItem));
        }
    }


    public void DisplayTextureCorners()
    {
        UpdateTextureCornersPos();

        DisplayCurrentTextureItemCornersEditionInfos();
    }
    public void DisplayTextureImage()
    {
        if (selectedMegaTextureMaterial == null)
        {
            Log.Debug("no selected mega texture material");
            return;
        }

        Log.Debug(" Disply texture image : " + selectedMegaTextureMaterial.name);

        // Get the texture
        Texture2D texture = (Texture2D)selectedMegaTextureMaterial.mainTexture;

        // Create a sprite from the texture
        textureImageComp.sprite = texture == null ? null : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public void DisplayCurrentTextureItemInfos()
    {
        // If no current texture item, we reset the fields
        if (_currentLantavoTextureItem == null)
        {
            textureNameInputField.text = "";
            textureShapeDropdown.value = 0;

            idTextComp.text = "ID: ";

            return;
        }

        // Update texture item info
        textureNameInputField.text = _currentLantavoTextureItem.GetName();
        textureShapeDropdown.value = (int)_currentLantavoTextureItem.GetFaceType();

        // Update zoom info
        zoomSlider.value = currentTextureZoom;
        // The image scale only follows zoom while a texture item is current; otherwise it keeps
        // its last scale.
        textureImageComp.transform.localScale = Vector3.one * currentTextureZoom;

        // Update Texture ID
        idTextComp.text = "ID: " + _currentLantavoTextureItem.GetID().ToString();
    }

    public void DisplayCurrentTextureItemCornersEditionInfos()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        // Displya the texture item corners
        foreach (TextureCorner textureCorner in textureCorners)
        {
            textureCorner.UpdateDisplay();
        }

        // Update Texture Corner snapping info
        textureCornerSnappingToggle.isOn = isTextureCornerSnappingToggled;
        textureCornerSnappingInputField.text = textureCornerSnappingSubdivisions.ToString();

        // Update corner edition options
        if (_currentLantavoTextureItem == null || currentTextureCornerIndex == -1)
        {
            // (-1, -1) is shown when no corner is selected.
            textureCornerPosDisplayer.SetCurrentValues(new float[] { -1, -1 });
        }
        else
        {
            // currentTextureCornerIndex must be within the current item's corners here.
            textureCornerPosDisplayer.SetCurrentValues(new float[] { _currentLantavoTextureItem.GetTextureCorners()[currentTextureCornerIndex].x, _currentLantavoTextureItem.GetTextureCorners()[currentTextureCornerIndex].y });
        }
    }
    #endregion



    #region Response Callback
    public void CreateTextureItem()
    {
        // Retrieve the number of texture item of the mega texture
        // We need to check library because we need to account for texture item that were not loadex because of the name/material mishmash
        ScpTextureLib textureItemLib = ScpLibManager.GetTextureLib();
        // Create a name for the texture item
        string textureItemName = selectedMegaTextureMaterial.name + " " + (textureItemLib.GetTextureItemsOfMaterial(selectedMegaTextureMaterial).Count + 1);

        // Create the texture item
        textureImporter.CreateTextureItem(textureItemName, true);
    }

    public void OnZoomSliderValueChanged()
    {
        float textureZoom = zoomSlider.value;

        SetCurrentTextureZoom(textureZoom);

        UpdateDisplay();
    }

    public void OnTextureItemBtnClicked(ScpTextureItem lantavoTextureItem)
    {
        textureImporter.SelectTextureItem(lantavoTextureItem);
    }

    public void OnTextureItemShapeDropdownValueChanged()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        EFaceType newFaceType = (EFaceType)textureShapeDropdown.value;
        textureImporter.SetTextureItemFaceType(newFaceType);
    }

    public void OnTextureItemNameChanged()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        _currentLantavoTextureItem.SetName(textureNameInputField.text);

        UpdateDisplay();
    }


    public void OnSaveBtnClicked()
    {
        textureImporter.SaveTextureLib();
    }


    public void OnTextureCornerSnappingToggleChanged()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        SetIsTextureCornerSnappingToggled(textureCornerSnappingToggle.isOn);
        UpdateDisplay();
    }
    public void OnTextureCornerSnappingInputFieldChanged()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        // Check for valid float
        if (float.TryParse(textureCornerSnappingInputField.text, out float subdivisions))
        {
            SetTextureCornerSnappingSubdivisions(subdivisions);
        }
        else
        {
            Log.Error("Could not parse the snapping value");
        }

        UpdateDisplay();
    }

    public void OnTextureCornerPosInputChanged()
    {
        if (_currentLantavoTextureItem == null)
        {
            return;
        }

        // Retrieve the new pos from the display
        float[] newValues = textureCornerPosDisplayer.GetCurrentValues();

        // Assumes the displayer returns at least two values, x then y.
        Vector2 newCornerPos = new Vector2(newValues[0], newValues[1]);

        // Moves the importer's selected corner; an out-of-range value is rejected there.
        textureImporter.MoveTextureCorner(newCornerPos);

    }
    #endregion

    #region Texture Corner Management

    /// <summary>
    /// Trimming from the end keeps the indices of the remaining handles stable.
    /// </summary>
    private void AdaptNumberOfCornerToTexture(int numberOfCorners)
    {
        // if we have too many, we remove until the count is equal
        while (textureCorners.Count > numberOfCorners)
        {
            RemoveTextureCorner(textureCorners.Count - 1);
        }

        // If it's smaller, we add as many as we need
        while (textureCorners.Count < numberOfCorners)
        {
            AddTextureCorner();
        }
    }

    private void RemoveTextureCorner(int indexCorner)
    {
        TextureCorner textureCorner = textureCorners[indexCorner];

        // Remove from the list
        textureCorners.RemoveAt(indexCorner);

        // Delete the object
        Destroy(textureCorner.gameObject);
    }

    /// <summary>
    /// Callbacks are wired once at creation. Selectability is refreshed again in
    /// AdaptTextureCornerSelection.
    /// </summary>
    private void AddTextureCorner()
    {
        // Create a corner object
        GameObject cornerObject = Instantiate(cornerPrefab, cornersParent);
        TextureCorner textureCorner = cornerObject.GetComponent<TextureCorner>();

        // Add it to the list
        textureCorners.Add(textureCorner);

        // Setup its functions
        textureCorner.SetCanBeSelected(_currentLantavoTextureItem != null);
        textureCorner.SetOnSelectCallBack(OnTextureCornerSelected);
        textureCorner.SetOnBeginDragCallBack(OnTextureCornerBeginDrag);
        textureCorner.SetOnEndDragCallBack(OnTextureCornerEndDrag);
    }

    private void AdaptTextureCornerSelection()
    {
        for (int i = 0; i < textureCorners.Count; i++)
        {
            TextureCorner textureCorner = textureCorners[i];

            // Set selected of the one corresponding to the saved ID
            textureCorner.SetSelected(i == currentTextureCornerIndex);

            textureCorner.SetCanBeSelected(_currentLantavoTextureItem != null);
        }
    }


    /// <summary>
    /// Updates the texture corners pos, shape and selection state
    /// </summary>
    public void UpdateTextureCornersPos()
    {
        // This local array shadows the handle list field, which below is reached as
        // this.textureCorners.
        Vector2[] textureCorners = null;

        // Update texture corners pos
        if (_currentLantavoTextureItem != null)
        {
            // Update the visualization of the current texture item
            textureCorners = _currentLantavoTextureItem.GetTextureCorners();
        }
        else
        {
            // Load the texture items of this material
            textureCorners = GetCornersPosForAllTextureItems();
        }

        // Check for null texture corners
        if (textureCorners == null)
        {
            return;
        }

        // Check the count
        int numberOfCorners = textureCorners.Length;

        AdaptNumberOfCornerToTexture(numberOfCorners);
        AdaptTextureCornerSelection();


        // Update the pos of the corners
        for (int i = 0; i < this.textureCorners.Count; i++)
        {
            TextureCorner textureCorner = this.textureCorners[i];

            // After AdaptNumberOfCornerToTexture the handle count equals this array's length, so
            // the index stays in range.
            Vector2 texturePos = textureCorners[i];

            // convert from the 0-1 range to the pos of the ui
            texturePos = ConvertTextureCornerPosToUIPos(texturePos);

            textureCorner.transform.position = texturePos;

            // Update its edges 
            textureCorner.UpdateTextureItemEdges();
        }
    }

    public Vector3 ConvertTextureCornerPosToUIPos(Vector2 textureCornerPos)
    {
        // Calculate the pos of the corner relative to the texture image
        Vector2 startPoint = imageBottomLeftCorner.transform.position;
        // Calculate a direction to the other spectrum corner
        Vector2 dirToEndPoint = (Vector2)imageTopRightCorner.transform.position - startPoint;

        // Component-wise linear map. With the bottom-left marker at (100, 50) and top-right at
        // (300, 250), (0.5, 0.25) maps to (200, 100).
        return startPoint + textureCornerPos * dirToEndPoint;
    }

    public Vector3 ConvertUIToTextureCornerPos(Vector2 uiPos)
    {
        // Calculate the pos of the corner relative to the texture image
        Vector2 startPoint = imageBottomLeftCorner.transform.position;
        // Calculate a direction to the other spectrum corner
        Vector2 dirToEndPoint = (Vector2)imageTopRightCorner.transform.position - startPoint;

        // Inverse of the map above. If the two markers share an x or y, the division yields
        // infinity or NaN.
        return (uiPos - startPoint) / dirToEndPoint;
    }

    /// <summary>
    /// Returns null without a selected material. Corners of all items are concatenated in library
    /// order.
    /// </summary>
    public Vector2[] GetCornersPosForAllTextureItems()
    {
        if (selectedMegaTextureMaterial == null)
        {
            return null;
        }

        // Load the lib
        ScpTextureLib libToLoad = ScpLibManager.GetTextureLib();

        // Retrieve all the texture item of this mega texture
        List<ScpTextureItem> textureItems = libToLoad.GetTextureItemsOfMaterial(selectedMegaTextureMaterial);

        // Store the list of texture corner pos
        List<Vector2> textureCornerPoss = new List<Vector2>();
        foreach (ScpTextureItem textureItem in textureItems)
        {
            textureCornerPoss.AddRange(textureItem.GetTextureCorners());
        }

        return textureCornerPoss.ToArray();
    }


    #endregion

    #region Texture Corner Callback
    public void OnTextureCornerSelected(TextureCorner textureCorner)
    {
        // Find the texture corner id
        int id = textureCorners.IndexOf(textureCorner);

        // Select the texture corner
        textureImporter.SelectTextureCorner(id);

        UpdateDisplay();
    }
    public void OnTextureCornerBeginDrag(TextureCorner textureCorner)
    {
        // Hide the edges
        textureCorner.EnableEdges(false);
    }
    /// <summary>
    /// The stored data changes only through the importer's selected corner; cornerIndex is used for
    /// the log line. A rejected position is undone next frame when Update redraws the handle from
    /// the stored corners.
    /// </summary>
    public void OnTextureCornerEndDrag(TextureCorner textureCorner)
    {
        // Update the pos to the final pos
        int cornerIndex = textureCorners.IndexOf(textureCorner);

        Vector2 newUIPos = textureCorner.transform.position;

        // transform the ui pos in 0-1 range
        newUIPos = ConvertUIToTextureCornerPos(newUIPos);

        Log.Debug("corner pos " + cornerIndex + " : " + newUIPos + " => " + textureCorner.transform.position);

        textureImporter.MoveTextureCorner(newUIPos);


        // Show the edges
        textureCorner.EnableEdges(true);
    }
    #endregion
}
