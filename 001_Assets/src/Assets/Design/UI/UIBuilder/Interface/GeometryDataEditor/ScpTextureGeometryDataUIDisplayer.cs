using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpTextureGeometryDataUIDisplayer : ScpUIDisplayer
{
    private const string MAIN_ELEMENT_NAME = "GeometryDataEditor";
    private const string LIBRARY_NAME = "TextureItemList";
    private const string INSPECTOR_NAME = "TextureGeometryContentWindow";
    private const string SCENE_WINDOW_NAME = "EditWindow_HoverTrigger";
    private const string SAVE_BUTTON_NAME = "Save_Button";
    private const string MANUAL_CREATION_HELPER_BUTTON_NAME = "ManualGeometryHelper_Button";
    private const string MATERIAL_DROPDOWN_NAME = "Materials_Dropdown";
    private const string GEOMETRY_DATA_PARAMS_DROPDOWN_NAME = "GeometryDataParams_Dropdown";
    private const string GEOMETRY_DATA_EDITOR_MODE_DROPDOWN_NAME = "GeometryDataEditorMode_Dropdown";
    private const string TEXTURE_ELEMENTS_CONTAINER_NAME = "TextureElements_Container";
    private const string SELECTED_NORMAL_MAP_IMAGE_DISPLAYER_NAME = "NormalMap_ImageDisplayer";
    private const string SELECTED_HEIGHT_MAP_IMAGE_DISPLAYER_NAME = "HeightMap_ImageDisplayer";
    private const string SELECTED_ZONE_MAP_IMAGE_DISPLAYER_NAME = "ZoneMap_ImageDisplayer";
    private const string SELECTED_SIMPLIFIED_ZONE_MAP_IMAGE_DISPLAYER_NAME = "SimplifiedZoneMap_ImageDisplayer";
    private const string SELECTED_HEIGHT_SLICES_MAP_IMAGE_DISPLAYER_NAME = "HeightSlices_ImageDisplayer";
    private const string SELECTED_GEOMETRY_MAP_IMAGE_DISPLAYER_NAME = "GeometryMap_ImageDisplayer";
    private const string GENERATE_GEOMETRY_DATA_BUTTON_NAME = "GenerateGeometryData_Button";
    private const string GEOMETRY_DATA_ERROR_LABEL_NAME = "GeometryDataError_Label";
    private const string SELECTED_TEXTURE_ITEM_TITLE_NAME = "TextureItemTitle_Label";
    private const string TEST_SECTION_NAME = "TestSection";
    private const string TEST_NAME_LABEL_NAME = "TestName_Label";
    private const string CREATE_VALID_TEST_BUTTON_NAME = "CreateValidTest_Button";
    private const string CREATE_FAILING_TEST_BUTTON_NAME = "CreateFailingTest_Button";
    private const string UPDATE_VALID_TEST_BUTTON_NAME = "UpdateValidTest_Button";
    private const string UPDATE_FAILING_TEST_BUTTON_NAME = "UpdateFailingTest_Button";
    private const string DELETE_TEST_BUTTON_NAME = "DeleteTest_Button";
    private const string TEST_CONTENT_LABEL_NAME = "TestContent_Label";

    private const string HAS_GEOMETRYDATA_INDICATOR_CLASS = "HasGeometryData_Indicator";
    private const string HAS_NOT_GEOMETRYDATA_INDICATOR_CLASS = "HasNotGeometryData_Indicator";
    
    // Saved/Restored properties
    [SerializeField] private bool isInDebugMode;
    [SerializeField] private Material testMaterial;
    
    [SerializeField] private List<ScpGeometryDataParams> defaultGeometryDataParams = new List<ScpGeometryDataParams>();
    
    // Base UI
    VisualElement library;
    VisualElement inspector;
    ScpManualGeometryCreationHelper manualGeometryCreationHelper;
    Button manualCreationHelperButton;
    Button saveButton;
    
    // Textures section
    ScrollView textureElementsContainer;
    DropdownField materialDropdown;
    DropdownField geometryDataParamsDropdown;
    DropdownField geometryDataEditorModeDropdown;
    Button selectedNormalMapImage;
    Button selectedHeightMapImage;
    Button selectedZoneMapImage;
    Button selectedHeightSlicesMapImage;
    Button selectedSimplifiedZoneMapImage;
    Button selectedGeometryMapImage;
    Button generateGeometryDataButton;
    Label geometryDataError_Label;
    Label selectedTextureItemTitle_Label;

    // Test section
    VisualElement testSection;
    Label testNameLabel;
    Button createValidTestButton;
    Button createFailingTestButton;
    Button updateValidTestButton;
    Button updateFailingTestButton;
    Button deleteTestButton;
    Label testContentLabel;

    TileMesh standardTileMesh;
    TileMesh tessellatedTileMesh;
    
    // Geometry data section
    ScpGeometryDataParams selectedGeometryDataParam;
    int selectedMaterialID;
    
    // Assets reference
    [SerializeField] private VisualTreeAsset textureElementPrefab;

    // Selected item info
    private List<TextureItemUIElement> textureItemUIElements = new List<TextureItemUIElement>();
    private ScpTextureItem selectedTextureItem;
    
    private string testFileName = "TEST_AutoGeometryDataBuilder";

    public override VisualElement[] GetVisualElementsToHide()
    {
        return new[] { rootVisualElement };
    }

#if UNITY_EDITOR
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.TEXTURE_GEOMETRY_DATA);
    }
#endif
    
    // INIT
    public override void Initialize()
    {
        base.Initialize();
        
        generateGeometryDataButton.clickable.clicked += () => { OnGenerateGeometryDataButtonClicked(); };

        UpdateGeometryDataParams();
        
        SetupDropdowns();
        SetupTestButtons();

        RefreshTextureElementsList();
        
        
        // Setup tile meshes
        
        GameObject standardTileMeshGameObject = new GameObject("StandardTileMesh");
        standardTileMesh = standardTileMeshGameObject.AddComponent<TileMesh>();
        standardTileMesh.AddMissingComponents();
        
        GameObject tessellatedTileMeshGameObject = new GameObject("TessellatedTileMesh");
        tessellatedTileMesh = tessellatedTileMeshGameObject.AddComponent<TileMesh>();
        tessellatedTileMesh.AddMissingComponents();

        SetupManualGeometryCreationHelper();
        
        RefreshUI();
    }

    // Manual creation helper
    void SetupManualGeometryCreationHelper()
    {
        manualGeometryCreationHelper = GetComponent<ScpManualGeometryCreationHelper>();
        manualGeometryCreationHelper.Setup(uiDocument);
        manualGeometryCreationHelper.Close();

        manualCreationHelperButton.clickable.clicked += () =>
        {
            if (manualGeometryCreationHelper.IsOpen())
            {
                manualGeometryCreationHelper.Close();
            }
            else
            {
                manualGeometryCreationHelper.Open(selectedTextureItem);
            }
        };
    }
    
    // OPEN
    public override void Open()
    {
        base.Open();
        
        saveButton.clickable.clicked += OnSaveButtonClicked;

        TileMeshBuilder builder = TileMeshBuilder.GetRef();
        
        builder.SetShouldAddHeightFromGeometryData(true);
        
        ClearTextureItemList();
        RefreshTextureElementsList();
    }

    // CLOSE
    public override void Close()
    {
        base.Close();

        TileMeshBuilder builder = TileMeshBuilder.GetRef();
        
        builder.SetShouldAddHeightFromGeometryData(false);

        if (standardTileMesh != null && standardTileMesh.gameObject != null)
        {
            standardTileMesh.gameObject.SetActive(false);
        }
        
        if (tessellatedTileMesh != null && tessellatedTileMesh.gameObject != null)
        {
            tessellatedTileMesh.gameObject.SetActive(false);
        }

        saveButton.clickable.clicked -= OnSaveButtonClicked;
    }

    // FIND UI REFERENCES
    public override void FindUIReferences()
    {
        base.FindUIReferences();
        
        rootVisualElement = FindVisualElement(MAIN_ELEMENT_NAME);
        library = FindVisualElement(LIBRARY_NAME);
        inspector = FindVisualElement(INSPECTOR_NAME);
        RayCastingHelper.DeclareUIElementAsSceneWindow(FindVisualElement(SCENE_WINDOW_NAME));

        manualCreationHelperButton = uiDocument.rootVisualElement.Q<Button>(MANUAL_CREATION_HELPER_BUTTON_NAME);
        saveButton = uiDocument.rootVisualElement.Q<Button>(SAVE_BUTTON_NAME);

        textureElementsContainer = uiDocument.rootVisualElement.Q<ScrollView>(TEXTURE_ELEMENTS_CONTAINER_NAME);
        materialDropdown = uiDocument.rootVisualElement.Q<DropdownField>(MATERIAL_DROPDOWN_NAME);
        geometryDataParamsDropdown = uiDocument.rootVisualElement.Q<DropdownField>(GEOMETRY_DATA_PARAMS_DROPDOWN_NAME);
        geometryDataEditorModeDropdown = uiDocument.rootVisualElement.Q<DropdownField>(GEOMETRY_DATA_EDITOR_MODE_DROPDOWN_NAME);

        selectedTextureItemTitle_Label = uiDocument.rootVisualElement.Q<Label>(SELECTED_TEXTURE_ITEM_TITLE_NAME);
        
        var normalMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_NORMAL_MAP_IMAGE_DISPLAYER_NAME);
        selectedNormalMapImage = normalMapImageDisplayer.Q<Button>();

        var heightMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_HEIGHT_MAP_IMAGE_DISPLAYER_NAME);
        selectedHeightMapImage = heightMapImageDisplayer.Q<Button>();
        
        var zoneMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_ZONE_MAP_IMAGE_DISPLAYER_NAME);
        selectedZoneMapImage = zoneMapImageDisplayer.Q<Button>();
        
        var simplifiedZoneMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_SIMPLIFIED_ZONE_MAP_IMAGE_DISPLAYER_NAME);
        selectedSimplifiedZoneMapImage = simplifiedZoneMapImageDisplayer.Q<Button>();
        
        var heightSlicesMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_HEIGHT_SLICES_MAP_IMAGE_DISPLAYER_NAME);
        selectedHeightSlicesMapImage = heightSlicesMapImageDisplayer.Q<Button>();
        
        var geometryMapImageDisplayer = uiDocument.rootVisualElement.Q<VisualElement>(SELECTED_GEOMETRY_MAP_IMAGE_DISPLAYER_NAME);
        selectedGeometryMapImage = geometryMapImageDisplayer.Q<Button>();
        
        generateGeometryDataButton = uiDocument.rootVisualElement.Q<Button>(GENERATE_GEOMETRY_DATA_BUTTON_NAME);
        geometryDataError_Label = uiDocument.rootVisualElement.Q<Label>(GEOMETRY_DATA_ERROR_LABEL_NAME);

        testSection = uiDocument.rootVisualElement.Q<VisualElement>(TEST_SECTION_NAME);
        testNameLabel = uiDocument.rootVisualElement.Q<Label>(TEST_NAME_LABEL_NAME);
        createValidTestButton = uiDocument.rootVisualElement.Q<Button>(CREATE_VALID_TEST_BUTTON_NAME);
        createFailingTestButton = uiDocument.rootVisualElement.Q<Button>(CREATE_FAILING_TEST_BUTTON_NAME);
        updateValidTestButton = uiDocument.rootVisualElement.Q<Button>(UPDATE_VALID_TEST_BUTTON_NAME);
        updateFailingTestButton = uiDocument.rootVisualElement.Q<Button>(UPDATE_FAILING_TEST_BUTTON_NAME);
        deleteTestButton = uiDocument.rootVisualElement.Q<Button>(DELETE_TEST_BUTTON_NAME);
        testContentLabel = uiDocument.rootVisualElement.Q<Label>(TEST_CONTENT_LABEL_NAME);
    }

    void UpdateGeometryDataParams()
    {
        ScpGeometryDataParamsLib geometryDataParamsLib = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>();

        // Update geometry data params from SO
        foreach (ScpGeometryDataParams defaultGeometryDataParam in defaultGeometryDataParams)
        {
            if (!geometryDataParamsLib.HasSameElement(defaultGeometryDataParam))
            {
                geometryDataParamsLib.AddLibElement(defaultGeometryDataParam);
            }
        }

        geometryDataParamsLib.SaveLib();
        
        // Set geometry data params
        selectedGeometryDataParam = geometryDataParamsLib.GetLibElements()[0] as ScpGeometryDataParams;
    }
    
    void SetupDropdowns()
    {
        // Update choices
        materialDropdown.RegisterCallback<ChangeEvent<string>>(OnMaterialSelected);
        
        var geometryParamsNames = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>().GetLibElements().ConvertAll(x => x.GetElementName());
        geometryDataParamsDropdown.choices = geometryParamsNames;
        geometryDataParamsDropdown.value = geometryParamsNames[0];
        geometryDataParamsDropdown.RegisterValueChangedCallback(evt =>
        {
            OnGeometryDataParamsDropdownChanged();
        });
        
        geometryDataEditorModeDropdown.choices = new List<string>() { "Normal", "Debug" };
        geometryDataEditorModeDropdown.value = "Normal";
        geometryDataEditorModeDropdown.RegisterValueChangedCallback(evt =>
        {
            OnGeometryDataEditorModeDropdownChanged();
        });
    }

    void SetupTestButtons()
    {
        createValidTestButton.clickable.clicked += () =>
        {
            CreateOrEditTest(false);
        };
        createFailingTestButton.clickable.clicked += () =>
        {
            CreateOrEditTest(true);
        };
        updateValidTestButton.clickable.clicked += () =>
        {
            CreateOrEditTest(false);
        };
        updateFailingTestButton.clickable.clicked += () =>
        {
            CreateOrEditTest(true);
        };
        deleteTestButton.clickable.clicked += () =>
        {
            OnDeleteTestButtonClicked();
        };
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        RefreshMaterialsList();
        RefreshSelectedTextureItem();
        RefreshTextureElementsVisuals();
        RefreshTileMeshes();
        RefreshTestSection();
    }

    void RefreshMaterialsList()
    {
        materialDropdown.choices.Clear();

        
        // Keep only the non tessellated materials
        var materialLibElements = ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElements();
        for (var i = 0; i < materialLibElements.Count; i++)
        {
            var materialLibElement = (ScpMaterialLibElement)materialLibElements[i];
            
            if (!materialLibElement.GetHasTessellation())
            {
                materialDropdown.choices.Add(materialLibElement.GetElementName());
                
                if (materialLibElement.GetElementID() == selectedMaterialID)
                {
                    materialDropdown.value = materialLibElement.GetElementName();
                }
            }
        }
    }

    void ClearTextureItemList()
    {
        foreach (TextureItemUIElement textureItemUIElement in textureItemUIElements)
        {
            textureItemUIElement.visualElement.RemoveFromHierarchy();
        }
        textureItemUIElements.Clear();
    }

    void RefreshTextureElementsList()
    {
        if (selectedMaterialID == -1)
        {
            return;
        }
        
        var textureLibs = ScpLibManager.GetTextureLib().GetTextureItems();

        ScpMaterialLibElement materialLibElement = ScpLibManager.GetLibOfType<ScpMaterialLib>().GetLibElementByID(selectedMaterialID) as ScpMaterialLibElement;

        if (materialLibElement == null)
        {
            return;
        }
        
        string materialName = materialLibElement.GetElementName();
        
        foreach (ScpTextureItem textureItem in textureLibs)
        {
            if (textureItem.GetMaterialName() == materialName && 
                !textureItemUIElements.Exists(x => x.textureItem.GetID() == textureItem.GetID()) &&
                textureItem.IsTestTexture() == isInDebugMode)
            {
                VisualElement newTextureElement = textureElementPrefab.CloneTree();
                Button textureButton = newTextureElement.Q<Button>();
                Label textureName = newTextureElement.Q<Label>();
                Image textureImage = textureButton.Q<Image>();

                TextureItemUIElement textureItemUIElement = new TextureItemUIElement(newTextureElement, textureButton, textureName, textureImage, textureItem);
                textureItemUIElement.textureItem = textureItem;
                
                textureName.text = textureItem.GetName();
                textureButton.clickable.clicked += () => { OnTextureElementClicked(textureItemUIElement); };

                Texture2D textureToDisplay = textureItem.GetSubTexture(ETextureType.EMainTexture);
                
                textureButton.style.backgroundImage = textureToDisplay;
                textureElementsContainer.Add(newTextureElement);
                
                textureItemUIElements.Add(textureItemUIElement);
            }
        }
    }

    void RefreshTextureElementsVisuals()
    {
        foreach (TextureItemUIElement textureItemUIElement in textureItemUIElements)
        {
            if (ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>()
                .GetGeometryDataFromTextureItemID(textureItemUIElement.textureItem.GetID(),
                    selectedGeometryDataParam.GetElementID()) != null)
            {
                textureItemUIElement.visualElement.RemoveFromClassList(HAS_NOT_GEOMETRYDATA_INDICATOR_CLASS);
                textureItemUIElement.visualElement.AddToClassList(HAS_GEOMETRYDATA_INDICATOR_CLASS);
            }
            else
            {
                textureItemUIElement.visualElement.RemoveFromClassList(HAS_GEOMETRYDATA_INDICATOR_CLASS);
                textureItemUIElement.visualElement.AddToClassList(HAS_NOT_GEOMETRYDATA_INDICATOR_CLASS);
            }
        }
    }

    void RefreshSelectedTextureItem()
    {
        UpdateSelectedTextureUIVisibility();
        
        // If no texture element is selected
        if (selectedTextureItem == null)
        {
            return;
        }

        
        
        // Update selected texture name
        selectedTextureItemTitle_Label.text = selectedTextureItem.GetName();

        
        
        // Get first sub textures to display
        var normalTexture = selectedTextureItem.GetSubTexture(ETextureType.ENormalMap);
        var heightTexture = Texturer.CreateContrastedHeightMap(selectedTextureItem.GetSubTexture(ETextureType.EHeightMap));
        
        // Display sub textures in texture displayers
        selectedNormalMapImage.style.backgroundImage = normalTexture;
        selectedHeightMapImage.style.backgroundImage = heightTexture;

        
        
        // Get prebuilt geometry data textures
        ScpTextureGeometryData geometryData =
            ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().GetGeometryDataFromTextureItemID(selectedTextureItem.GetID(),
                selectedGeometryDataParam.GetElementID());

        if (geometryData != null)
        {
            normalTexture = geometryData.GetNormalMapTexture();
            heightTexture = geometryData.GetHeightMapTexture();
            var zoneMapTexture = geometryData.GetZoneMapTexture();
            var simplifiedZoneMapTexture = geometryData.GetSimplifiedZoneMapTexture();
            var heightSlicesTexture = geometryData.GetHeightSlicesTexture();
            var geometryMapTexture = geometryData.GetGeometryMapTexture();
        
        
            // Display geometry sub textures in texture displayers
            selectedNormalMapImage.style.backgroundImage = normalTexture;
            selectedHeightMapImage.style.backgroundImage = heightTexture;
            selectedZoneMapImage.style.backgroundImage = zoneMapTexture;
            selectedSimplifiedZoneMapImage.style.backgroundImage = simplifiedZoneMapTexture;
            selectedHeightSlicesMapImage.style.backgroundImage = heightSlicesTexture;
            selectedGeometryMapImage.style.backgroundImage = geometryMapTexture;
        }
        
        // Display geometry data error
        geometryDataError_Label.text = geometryData?.GetErrorString();
    }

    void UpdateSelectedTextureUIVisibility()
    {
        var geometryDataLib = ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>();
        ScpTextureGeometryData selectedTextureGeometryData = selectedTextureItem == null ? null : geometryDataLib.GetGeometryDataFromTextureItemID(selectedTextureItem.GetID(),
            selectedGeometryDataParam.GetElementID());
        
        selectedTextureItemTitle_Label.style.display = selectedTextureItem == null ? DisplayStyle.None : DisplayStyle.Flex;
        selectedNormalMapImage.parent.parent.style.display = selectedTextureItem == null ? DisplayStyle.None : DisplayStyle.Flex;
        selectedHeightMapImage.parent.parent.style.display = selectedTextureItem == null ? DisplayStyle.None : DisplayStyle.Flex;

        selectedZoneMapImage.parent.parent.style.display = selectedTextureGeometryData == null ? DisplayStyle.None : DisplayStyle.Flex;
        selectedSimplifiedZoneMapImage.parent.parent.style.display = selectedTextureGeometryData == null ? DisplayStyle.None : DisplayStyle.Flex;
        selectedHeightSlicesMapImage.parent.parent.style.display = selectedTextureGeometryData == null ? DisplayStyle.None : DisplayStyle.Flex;
        selectedGeometryMapImage.parent.parent.style.display = selectedTextureGeometryData == null ? DisplayStyle.None : DisplayStyle.Flex;
            
        generateGeometryDataButton.style.display = selectedTextureItem == null ? DisplayStyle.None : DisplayStyle.Flex;
        geometryDataError_Label.style.display = selectedTextureGeometryData == null ? DisplayStyle.None : DisplayStyle.Flex;
    }

    void RefreshTileMeshes()
    {
        RefreshTileMesh(false);
        RefreshTileMesh(true);
    }
    
    void RefreshTileMesh(bool isTessellatedTileMesh)
    {
        TileMesh tileMeshToRefresh = isTessellatedTileMesh ? tessellatedTileMesh : standardTileMesh;

        if (tileMeshToRefresh == null)
        {
            return;
        }
        
        tileMeshToRefresh.gameObject.SetActive(selectedTextureItem != null);
        if (selectedTextureItem == null) { return;  }
        
        TileMeshBuilder builder = TileMeshBuilder.GetRef();
        builder.SetShouldAddHeightFromGeometryData(!isTessellatedTileMesh);

        tileMeshToRefresh.ClearMesh();
        tileMeshToRefresh.ClearTileMeshSurfaces();

        ScpTextureGeometryData geometryData =
            ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().GetGeometryDataFromTextureItemID(selectedTextureItem.GetID(), selectedGeometryDataParam.GetElementID());

        float tileSize = 0.2f;

        Vector3 offset = isTessellatedTileMesh ? Vector3.right * tileSize * 1.2f : Vector3.zero;

        
        // Create surface
        List<ScpWorldPoint> points = new List<ScpWorldPoint>()
        {
            ScpWorldPoint.CreateWorld(new Vector3(0, 0, 0)+offset),
            ScpWorldPoint.CreateWorld(new Vector3(0, 0, tileSize)+offset),
            ScpWorldPoint.CreateWorld(new Vector3(tileSize, 0, tileSize)+offset),
            ScpWorldPoint.CreateWorld(new Vector3(tileSize, 0, 0)+offset)
        };
        ScpSurface surface = new ScpSurface(points, null, Vector3.right, Vector3.forward, true);
        
        TileMeshSurface tMeshSurface = new TileMeshSurface(surface, 1);
        
        List<MeshTile> tMeshTiles = new List<MeshTile>()
        {
            new MeshTile(0, Vector2.zero, surface, 1),
        };
        tMeshSurface.SetMeshTiles(tMeshTiles);
        tMeshSurface.SetMeshBricks(new List<TileMeshBrick>()
        {
            new TileMeshBrick(tMeshTiles, selectedTextureItem.GetID(), surface, Vector2.one, 0f, 
                false, false, false)
        });
        
        tileMeshToRefresh.AddTileMeshSurface(tMeshSurface, default(EFaceDirection));
        
        int geometryDataID = selectedGeometryDataParam?.GetElementID() ?? -1;

        if (geometryData == null)
        {
            geometryDataID = -1;
        }
        
        builder.GenerateTileMesh(tileMeshToRefresh, geometryDataID, true);
        
        
        
        // Update material
        var materialName = selectedTextureItem.GetMaterialName();
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        var materialLibElement = materialLib.GetMaterialLibElementByName(materialName);

        if (materialLibElement == null)
        {
            return;
        }

        if (materialLibElement.GetHasTessellation() != isTessellatedTileMesh)
        {
            materialLibElement = materialLib.GetMaterialElementTessellationCounterPart(materialLibElement);
        }
        
        tileMeshToRefresh.GetComponent<MeshRenderer>().sharedMaterial = materialLibElement.GetMaterial();
    }

    void RefreshTestSection()
    {
        testSection.style.display = selectedTextureItem == null ? DisplayStyle.None : DisplayStyle.Flex;
        
        if (selectedTextureItem == null) { return;  }
        
        ScpTextureGeometryData geometryData =
            ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().GetGeometryDataFromTextureItemID(selectedTextureItem.GetID(), selectedGeometryDataParam.GetElementID());

        string testName = ScpGeometryDataTestGenerator.GetGeometryDataTestName(selectedTextureItem.GetName(), 
            selectedGeometryDataParam.GetElementName());
        bool hasTest = TestGenerator.HasTest(testFileName, true, testName);
        
        testNameLabel.text = hasTest ? "Test: " + testName : "No test";
        createValidTestButton.style.display = !hasTest && geometryData != null ? DisplayStyle.Flex : DisplayStyle.None;
        createFailingTestButton.style.display = !hasTest && geometryData != null ? DisplayStyle.Flex : DisplayStyle.None;
        updateValidTestButton.style.display = hasTest && geometryData != null ? DisplayStyle.Flex : DisplayStyle.None;
        updateFailingTestButton.style.display = hasTest && geometryData != null ? DisplayStyle.Flex : DisplayStyle.None;
        deleteTestButton.style.display = hasTest ? DisplayStyle.Flex : DisplayStyle.None;

        string testContent = hasTest ? TestGenerator.GetTestContent(testFileName, true, testName) : "";
        testContentLabel.text = testContent;
    }

    void OnMaterialSelected(ChangeEvent<string> evt)
    {
        selectedMaterialID =
            ScpLibManager.GetLibOfType<ScpMaterialLib>().GetMaterialLibElementByName(evt.newValue).GetElementID();

        selectedTextureItem = null;
        ClearTextureItemList();
        RefreshTextureElementsList();
        RefreshUI();
    }

    void OnTextureElementClicked(TextureItemUIElement textureItemUIElement)
    {
        selectedTextureItem = textureItemUIElement.textureItem;
        RefreshUI();
    }

    void OnSaveButtonClicked()
    {
        ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().SaveLib();
        RefreshUI();
    }
    
    void OnGenerateGeometryDataButtonClicked()
    {
        if (selectedTextureItem == null)
        {
            Log.Warning("ScpTextureGeometryDataUIDisplayer:OnGenerateGeometryDataButtonClicked: no texture item selected");
            return;
        }
        
        ScpTextureGeometryDataEditor.CreateGeometryDataForTextureItem(selectedTextureItem, selectedGeometryDataParam, true);
        RefreshUI();
    }
    
    private void OnGeometryDataParamsDropdownChanged()
    {
        ScpGeometryDataParamsLib paramsLib = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>();

        selectedGeometryDataParam = paramsLib.GetLibElements()[geometryDataParamsDropdown.index] as ScpGeometryDataParams;
        RefreshUI();
    }

    private void OnGeometryDataEditorModeDropdownChanged()
    {
        isInDebugMode = geometryDataEditorModeDropdown.index == 1;
        selectedTextureItem = null;

        ClearTextureItemList();
        RefreshTextureElementsList();
        RefreshUI();
    }

    void CreateOrEditTest(bool shouldTestFail)
    {
        ScpTextureGeometryData geometryData =
            ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().GetGeometryDataFromTextureItemID(selectedTextureItem.GetID(), 
                selectedGeometryDataParam.GetElementID());

        if (geometryData == null)
        {
            Log.Error("ScpTextureGeometryDataUIDisplayer:OnCreateTestButtonClicked: geometry data not created", true);
            return;
        }

        var testName = ScpGeometryDataTestGenerator.GetGeometryDataTestName(selectedTextureItem.GetName(), 
            selectedGeometryDataParam.GetElementName());
        var testContent = ScpGeometryDataTestGenerator.GetGeometryDataTestContent(geometryData, shouldTestFail);
        
        TestGenerator.EditOrCreateTest(testFileName, true, testName, testContent);
        
        RefreshUI();
    }

    void OnDeleteTestButtonClicked()
    {
        ScpGeometryDataParams paramsToUse = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>().GetLibElements()[geometryDataParamsDropdown.index] as ScpGeometryDataParams;
        ScpTextureGeometryData geometryData = ScpTextureGeometryDataEditor.GetGeometryDataForTextureItem(selectedTextureItem, paramsToUse, false);
        
        if (geometryData == null)
        {
            Log.Error("ScpTextureGeometryDataUIDisplayer:OnCreateTestButtonClicked: geometry data not created", true);
            return;
        }
        
        var testName = ScpGeometryDataTestGenerator.GetGeometryDataTestName(geometryData);
        TestGenerator.DeleteTest(testFileName, true, testName);
        
        RefreshUI();
    }

    
    
    
    private void CreateTestTextures()
    {
        Texturer.TextureDrawInfos[] testTexturesToBuild =
        {
            // 0
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.green,
                polygons = new List<Texturer.TexturePolygon>()
            },
            // 1
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.green,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(0, 0), new Vector2Int(20, 50), Color.white)
                }
            },
            // 2
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.green,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 10), new Vector2Int(40, 40), Color.white)
                }
            },
            // 3
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.green,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 10), new Vector2Int(40, 40), Color.white),
                    new Texturer.TextureRectangle(new Vector2Int(20, 20), new Vector2Int(30, 30), Color.red)
                }
            },
            // 4
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.green,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(0, 0), new Vector2Int(50, 10), Color.white),
                    new Texturer.TextureRectangle(new Vector2Int(20, 20), new Vector2Int(40, 50), Color.red)
                }
            },
            // 5
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.white,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 10), new Vector2Int(40, 40), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(20, 20), new Vector2Int(30, 30), Color.red)
                }
            },
            // 6
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.white,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(0, 0), new Vector2Int(50, 10), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(0, 40), new Vector2Int(50, 50), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(0, 10), new Vector2Int(10, 40), Color.red),
                    new Texturer.TextureRectangle(new Vector2Int(40, 10), new Vector2Int(50, 40), Color.red)
                }
            },
            // 7
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.white,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 0), new Vector2Int(40, 10), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(10, 40), new Vector2Int(40, 50), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(0, 0), new Vector2Int(10, 10), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(0, 40), new Vector2Int(10, 50), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(40, 0), new Vector2Int(50, 10), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(40, 40), new Vector2Int(50, 50), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(0, 10), new Vector2Int(10, 40), Color.red),
                    new Texturer.TextureRectangle(new Vector2Int(40, 10), new Vector2Int(50, 40), Color.red)
                }
            },
            // 8
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.white,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(20, 10), new Vector2Int(30, 20), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(20, 30), new Vector2Int(30, 40), Color.green),
                    new Texturer.TextureRectangle(new Vector2Int(10, 10), new Vector2Int(20, 20), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(10, 30), new Vector2Int(20, 40), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(30, 10), new Vector2Int(40, 20), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(30, 30), new Vector2Int(40, 40), Color.yellow),
                    new Texturer.TextureRectangle(new Vector2Int(10, 20), new Vector2Int(20, 30), Color.red),
                    new Texturer.TextureRectangle(new Vector2Int(30, 20), new Vector2Int(40, 30), Color.red)
                }
            },
            // 9 add a size 2x2 rect at index 10 10
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = Color.white,
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 10), new Vector2Int(12, 12), Color.green)
                }
            },
            // 10 add rects vertical
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0.2f, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 0), new Vector2Int(20, 50), new Color(0.4f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(20, 0), new Vector2Int(30, 50), new Color(0.7f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(30, 0), new Vector2Int(40, 50), new Color(1f, 0, 0))
                }
            },
            // 11
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0.2f, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 0), new Vector2Int(20, 50), new Color(0.4f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(20, 0), new Vector2Int(30, 50), new Color(0.7f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(30, 0), new Vector2Int(40, 50), new Color(1f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(23, 5), new Vector2Int(27, 10), new Color(1f, 0, 0))
                }
            },
            // 12
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0.2f, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(23, 5), new Vector2Int(27, 10), new Color(1f, 0, 0))
                }
            },
            // 13
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0.2f, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(10, 0), new Vector2Int(20, 50), new Color(0.4f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(20, 0), new Vector2Int(30, 50), new Color(0.7f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(30, 0), new Vector2Int(40, 50), new Color(1f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(26, 5), new Vector2Int(27, 10), new Color(1f, 0, 0))
                }
            },
            // 14
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0.2f, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(26, 5), new Vector2Int(27, 10), new Color(1f, 0, 0))
                }
            },
            // 15
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0, 0, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(20, 5), new Vector2Int(40, 40), new Color(1f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(19, 5), new Vector2Int(20, 20), new Color(0.4f, 0, 0))
                }
            },
            // 16 change color of previous block
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0, 1, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TextureRectangle(new Vector2Int(20, 5), new Vector2Int(40, 40), new Color(1f, 0, 0)),
                    new Texturer.TextureRectangle(new Vector2Int(19, 5), new Vector2Int(20, 20), new Color(0.4f, 0, 1f))
                }
            },
            // 17 change shape of previous block
            new Texturer.TextureDrawInfos
            {
                textureSize = new Vector2Int(50, 50),
                defaultColor = new Color(0, 1, 0),
                polygons = new List<Texturer.TexturePolygon>()
                {
                    new Texturer.TexturePolygon(new Vector2Int[]
                    {
                        new Vector2Int(20, 5), 
                        new Vector2Int(20, 40), 
                        new Vector2Int(30, 20), 
                        new Vector2Int(20, 10) 
                    }, Color.red)
                }
            }
        };

        foreach (Texturer.TextureDrawInfos drawInfos in testTexturesToBuild)
        {
            Texture2D texture = Texturer.CreateTexture(drawInfos);
            CreateTestTextureItemFromTexture(texture);
        }
    }

    private void CreateTestTextureItemFromTexture(Texture2D texture)
    {
        if (testMaterial == null)
        {
            testMaterial = new Material(Shader.Find("Standard"));
        }
        
        Material material = new Material(testMaterial);
        material.SetTexture("_BaseMap", texture);
        material.SetTexture("_BumpMap", texture);
        material.SetTexture("_ParallaxMap", texture);
        
        Vector2[] uvs = 
        {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(1, 0)
        };
        
        ScpTextureLib textureLib = ScpLibManager.GetTextureLib();
        
        ScpTextureItem textureItem = new ScpTextureItem("TestTextureItem" + (textureLib.GetMaxID() + 1), textureLib.GetMaxID() + 1,
            uvs, material);
        textureItem.SetIsTestTexture(true);
        
        textureLib.AddTextureItem(textureItem);
    }
}
