/*
 * Provides an in-scene editor for the surface filling parameters stored in the shared library,
 * built on a UI Toolkit document plus an example wall and floor that render the current selection.
 * The single piece of shared state is currentSurfaceFillingParam. The library list, the brick
 * pickers and the inspector fields all read it, and every edit handler parses its input, writes it
 * to that object and then calls RefreshUI. RefreshUI redraws every panel from the model and
 * finishes with Update3D, which resizes and re-fills the example objects. Screenshots run as a
 * coroutine that reshapes the example objects, waits for the frame to render and writes preview
 * textures under Assets/Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Displayer for the surface filling editor. Each inspector section is shown or hidden by testing
/// the runtime type of the current parameter, so one set of UI references serves every filling
/// type.
/// </summary>
public class ScpSurfaceFillingEditor : ScpUIDisplayer
{
    /// <summary>
    /// Template cloned once per library entry when the parameter list is rebuilt.
    /// </summary>
    [SerializeField] private VisualTreeAsset surfaceFillingParamUIPrefab = null;
    /// <summary>
    /// Template cloned once per possible brick of a tile filling parameter.
    /// </summary>
    [SerializeField] private VisualTreeAsset possibleBrickUIPrefab = null;
    /// <summary>
    /// Template cloned once per possible brick of a row brick filling parameter.
    /// </summary>
    [SerializeField] private VisualTreeAsset possibleRowBrickUIPrefab = null;
    /// <summary>
    /// Shared template for both pickers: texture items for new bricks, and filling parameters for
    /// the joint.
    /// </summary>
    [SerializeField] private VisualTreeAsset elementPreviewPrefab = null;

    /// <summary>
    /// One record per entry in the library scroll view. It keeps the button and label so selection
    /// highlight and names can be refreshed without rebuilding the list.
    /// </summary>
    private List<ScpSurfaceFillingParamUIElement> surfaceFillingParamUIElements = new List<ScpSurfaceFillingParamUIElement>();
    /// <summary>
    /// Displayers for the current tile parameter's bricks. They are deleted and rebuilt from the
    /// model whenever the selection or the brick set changes.
    /// </summary>
    private List<ScpPossibleBrickInfosDisplayer> possibleBrickInfosDisplayers = new List<ScpPossibleBrickInfosDisplayer>();
    /// <summary>
    /// Row brick counterpart of possibleBrickInfosDisplayers, rebuilt under the same conditions.
    /// </summary>
    private List<ScpPossibleRowBrickInfosDisplayer> possibleRowBrickInfosDisplayers = new List<ScpPossibleRowBrickInfosDisplayer>();
    /// <summary>
    /// Entries of the texture picker. ClearAssetPreviews empties this list and the filling
    /// parameter list together, so the picker only ever shows one kind.
    /// </summary>
    private List<TextureItemPreviewUIElement> textureItemPreviewUIElements = new List<TextureItemPreviewUIElement>();
    /// <summary>
    /// Entries of the joint filling parameter picker. OpenFillingParamAssetPreviews reuses them
    /// while the list is non-empty.
    /// </summary>
    private List<FillingParamPreviewUIElement> fillingParamPreviewUIElements = new List<FillingParamPreviewUIElement>();

    /// <summary>
    /// Parameter being edited, or null when nothing is selected. With null, the inspector sections
    /// are hidden and Update3D deactivates both example objects. Close resets it to null.
    /// </summary>
    private ScpSurfaceFillingParam currentSurfaceFillingParam = null;
    /// <summary>
    /// Created once in Initialize and then only resized and re-filled, never recreated.
    /// </summary>
    private ScpWall exampleWall = null;
    /// <summary>
    /// Created once in Initialize alongside exampleWall.
    /// </summary>
    private ScpFloorObject exampleFloor = null;
    /// <summary>
    /// X is the wall length and floor width along +X. Y is the wall height and floor depth along
    /// -Z. TakeScreenshots overwrites this with fixed sizes.
    /// </summary>
    private Vector2 exampleSize = new Vector2(2.0f, 2.0f);
    /// <summary>
    /// Tiling applied to the example material's _MainTex only while a screenshot is taken. It is
    /// reset to 1 afterwards.
    /// </summary>
    private float screenshotTextureScaleValue = 0.2f;
    /// <summary>
    /// Library ID used as the fallback filling when the example objects are created before anything
    /// is selected.
    /// </summary>
    private const int DEFAULT_FILLING_PARAM_ID = 21;

    /// <summary>
    /// Used for wall previews; TakeScreenshot picks between this and floorScreenShotter.
    /// </summary>
    [SerializeField] private ScpScreenShotter wallScreenShotter = null;
    [SerializeField] private ScpScreenShotter floorScreenShotter = null;
    
    /// <summary>
    /// Element names that must match the UXML document. Q returns null when a name is missing, and
    /// the later uses of these references would then throw.
    /// </summary>
    private const string ROOT_NAME = "SurfaceFillingEditor";
    private const string SCENE_WINDOW_NAME = "EditWindow_HoverTrigger";
    private const string SAVE_BUTTON_NAME = "Save_Button";
    private const string EXAMPLE_SIZE_X_INPUT_FIELD_NAME = "ExampleSize_X_InputParent";
    private const string EXAMPLE_SIZE_Y_INPUT_FIELD_NAME = "ExampleSize_Y_InputParent";
    private const string SCREENSHOT_TEXTURE_SCALE_INPUT_FIELD_NAME = "ScreenshotTextureScale_InputParent";
    private const string SURFACE_FILLING_PARAMS_SCROLL_VIEW_NAME = "FillingParams_ScrollView";
    private const string SURFACE_FILLING_PARAM_NAME_LABLE_NAME = "FillingParamName_Label";
    private const string SURFACE_FILLING_PARAM_BUTTON_NAME = "FillingParam_Button";
    private const string FILLING_PARAM_TYPE_DROPDOWN_FIELD_NAME = "FillingParamType_Dropdown";
    private const string CREATE_FILLING_PARAM_BUTTON_NAME = "CreateFillingParam_Button";
    private const string INSPECTOR_VISUAL_ELEMENT_NAME = "FillingParamInspector";
    private const string INSPECTOR_TITLE_LABEL_NAME = "FillingParamTitle_Label";
    private const string FILLING_PARAM_ID_LABEL_NAME = "FillingParamID_Label";
    private const string FILLING_PARAM_NAME_TEXT_FIELD_NAME = "FillingParamName_InputParent";
    /// <summary>
    /// Each input wrapper contains a child TextField with this shared name. The wrapper is queried
    /// first so the right field is found.
    /// </summary>
    private const string TEXT_INPUT_FIELD_NAME = "TextField";
    private const string FILLING_PARAM_MATERIAL_ID_TEXT_FIELD_NAME = "FillingParamMaterialID_InputParent";
    private const string FILLING_PARAM_IS_USABLE_ON_WALLS_TOGGLE_NAME = "FillingParamIsUsableOnWalls_Toggle";
    private const string FILLING_PARAM_IS_USABLE_ON_FLOORS_TOGGLE_NAME = "FillingParamIsUsableOnFloors_Toggle";
    private const string TAKE_SCREENSHOT_BUTTON_NAME = "TakeScreenshot_Button";
    private const string STANDARD_BRICK_PARAMS_VISUAL_ELEMENT_NAME = "StandardBrickProperties_Foldout";
    private const string BRICK_SUBDIVISION_COUNT_TEXT_FIELD_NAME = "BrickSubdivisionCount_InputParent";
    private const string DRY_STONE_FILLING_PARAM_VISUAL_ELEMENT_NAME = "DryStoneProperties_Foldout";
    private const string LINE_PREFILL_SEPARATION_TEXT_FIELD_NAME = "LinePrefillSeparation_InputParent";
    private const string MAX_DOWN_OFFSET_TEXT_FIELD_NAME = "MaxDownOffset_InputParent";
    private const string TILE_FILLING_PARAM_VISUAL_ELEMENT_NAME = "TileFillingParamProperties_Foldout";
    private const string TILE_BASE_SIZE_X_TEXT_FIELD_NAME = "TileBaseSize_X_InputParent";
    private const string TILE_BASE_SIZE_Y_TEXT_FIELD_NAME = "TileBaseSize_Y_InputParent";
    private const string TILE_MAX_SIZE_FACTOR_TEXT_FIELD_NAME = "TileSizeFactor_Max_InputParent";
    private const string TILE_MIN_SIZE_FACTOR_TEXT_FIELD_NAME = "TileSizeFactor_Min_InputParent";
    private const string JOINT_FILLING_PARAM_ID_LABEL_NAME = "JointFillingParamID_Label";
    private const string JOINT_FILLING_PARAM_NAME_LABEL_NAME = "JointFillingParamName_Label";
    private const string JOINT_FILLING_PARAM_BUTTON_NAME = "JointFillingParam_Button";
    private const string ADD_POSSIBLE_BRICK_BUTTON_NAME = "AddPossibleBrick_Button";
    private const string POSSIBLE_BRICKS_LIST_VISUAL_ELEMENT_NAME = "PossibleBricks_Container";
    private const string ROW_FILLING_PARAM_VISUAL_ELEMENT_NAME = "RowFillingParamProperties_Foldout";
    private const string ROW_HEIGHT_MIN_TEXT_FIELD_NAME = "RowHeight_Min_InputParent";
    private const string ROW_HEIGHT_MAX_TEXT_FIELD_NAME = "RowHeight_Max_InputParent";
    private const string ROW_ALTERNATE_PATTERN_TEXT_FIELD_NAME = "RowAlternatePattern_InputParent";
    private const string ADD_POSSIBLE_ROW_BRICK_BUTTON_NAME = "RowAddPossibleBrick_Button";
    private const string POSSIBLE_ROW_BRICKS_LIST_VISUAL_ELEMENT_NAME = "RowPossibleBricks_Container";
    private const string ASSET_PREVIEWS_VISUAL_ELEMENT_NAME = "AssetPreviews";
    private const string ASSET_PREVIEWS_CONTAINER_NAME = "Elements_Container";
    private const string CLOSE_ASSET_PREVIEWS_BUTTON_NAME = "CloseAssetPreviews_Button";
    /// <summary>
    /// USS classes that are swapped on the wall and floor usability buttons to show their on or off
    /// state.
    /// </summary>
    private const string TOGGLE_ON_STYLE = "Toggle_Active";
    private const string TOGGLE_OFF_STYLE = "Toggle_Inactive";
    
    /// <summary>
    /// Filled by FindUIReferences and used by BindInteractions and the refresh methods.
    /// </summary>
    private Button saveButton = null;
    private TextField exampleSizeXInputField = null;
    private TextField exampleSizeYInputField = null;
    private TextField screenshotTextureScale = null;
    private ScrollView surfaceFillingParamsScrollView = null;
    private DropdownField fillingParamTypeDropdownField = null;
    private Button createFillingParamButton = null;
    private VisualElement inspectorVisualElement = null;
    private Label inspectorTitleLabel = null;
    private Label fillingParamIDLabel = null;
    private TextField fillingParamNameTextField = null;
    private TextField fillingParamMaterialIDTextField = null;
    /// <summary>
    /// Plain buttons act as toggles here. The state lives on the parameter and is displayed only
    /// through the TOGGLE_ON_STYLE and TOGGLE_OFF_STYLE classes.
    /// </summary>
    private Button fillingParamIsUsableOnWallsToggle = null;
    private Button fillingParamIsUsableOnFloorsToggle = null;
    private Button takeScreenshotButton = null;
    private VisualElement standardBrickParamsVisualElement = null;
    private TextField brickSubdivisionCountTextField = null;
    private VisualElement dryStoneFillingParamVisualElement = null;
    private TextField linePrefillSeparationTextField = null;
    private TextField maxDownOffsetTextField = null;
    private VisualElement tileFillingParamVisualElement = null;
    private TextField tileBaseSizeXTextField = null;
    private TextField tileBaseSizeYTextField = null;
    private TextField tileMaxSizeFactorTextField = null;
    private TextField tileMinSizeFactorTextField = null;
    private Label jointFillingParamIDLabel = null;
    private Label jointFillingParamNameLabel = null;
    private Button jointFillingParamButton = null;
    private VisualElement possibleBricksListVisualElement = null;
    private Button addPossibleBrickButton = null;
    private VisualElement rowFillingParamVisualElement = null;
    private TextField rowHeightMinTextField = null;
    private TextField rowHeightMaxTextField = null;
    private TextField rowAlternatePatternTextField = null;
    private Button addPossibleRowBrickButton = null;
    private VisualElement possibleRowBricksListVisualElement = null;
    private VisualElement assetPreviewsVisualElement = null;
    private ScrollView assetPreviewsContainer = null;
    private Button closeAssetPreviewsButton = null;
    
    /// <summary>
    /// Unity calls OnValidate in the editor when the component loads or a serialized value changes,
    /// so the displayer type is kept set without runtime code.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.SURFACE_FILLING_EDITOR);
    }

    /// <summary>
    /// The example wall and floor are built first because Update3D, reached from RefreshUI, uses
    /// them without a null check. The library list and the type dropdown choices are then filled
    /// once.
    /// </summary>
    public override void Initialize()
    {
        CreateExampleObjects();
        base.Initialize();
        RefreshSurfaceFillingParamsLibraryList();
        SetupFillingParamCreationOptions();
    }

    /// <summary>
    /// Hiding the root element hides the whole editor, including the scene window area.
    /// </summary>
    public override VisualElement[] GetVisualElementsToHide()
    {
        return new[]
        {
            rootVisualElement
        };
    }

    /// <summary>
    /// Enables reversed triangles on the tile mesh builder if one exists. It reactivates the
    /// example objects and rebuilds the library and brick lists from the model. RefreshUI then runs
    /// last, and its Update3D may deactivate either example object again according to the
    /// selection.
    /// </summary>
    public override void Open()
    {
        base.Open();
        TileMeshBuilder.GetRef()?.SetShouldReverseTriangles(true);
        if (exampleWall != null)
        {
            exampleWall.gameObject.SetActive(true);
        }
        if (exampleFloor != null)
        {
            exampleFloor.gameObject.SetActive(true);
        }
        RefreshSurfaceFillingParamsLibraryList();
        RefreshPossibleBricksList();
        RefreshPossibleRowBricksList();
        RefreshUI();
    }

    /// <summary>
    /// The selection is cleared before RefreshUI, so the inspector sections hide and Update3D turns
    /// both example objects off. The triangle order is restored and base.Close runs last.
    /// </summary>
    public override void Close()
    {
        currentSurfaceFillingParam = null;
        RefreshUI();
        TileMeshBuilder.GetRef()?.SetShouldReverseTriangles(false);
        if (exampleWall != null)
        {
            exampleWall.gameObject.SetActive(false);
        }
        if (exampleFloor != null)
        {
            exampleFloor.gameObject.SetActive(false);
        }
        base.Close();
    }

    /// <summary>
    /// Inspector fields are queried inside their own section container rather than from the root. Q
    /// returns the first match, so this keeps identically named children of different sections
    /// apart.
    /// </summary>
    public override void FindUIReferences()
    {
        base.FindUIReferences();

        rootVisualElement =
            uiDocument.rootVisualElement.Q<VisualElement>(ROOT_NAME);
        
        // Registers the hover area so scene ray casts treat it as part of the scene rather than as
        // blocking UI.
        RayCastingHelper.DeclareUIElementAsSceneWindow(
            rootVisualElement.Q<VisualElement>(SCENE_WINDOW_NAME));

        saveButton =
            rootVisualElement.Q<Button>(SAVE_BUTTON_NAME);

        // Each wrapper is located by its own name, then its inner TextField is located by the
        // shared name.
        exampleSizeXInputField = rootVisualElement.Q<VisualElement>(EXAMPLE_SIZE_X_INPUT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        exampleSizeYInputField = rootVisualElement.Q<VisualElement>(EXAMPLE_SIZE_Y_INPUT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        screenshotTextureScale = rootVisualElement.Q<VisualElement>(SCREENSHOT_TEXTURE_SCALE_INPUT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        surfaceFillingParamsScrollView = rootVisualElement.Q<ScrollView>(SURFACE_FILLING_PARAMS_SCROLL_VIEW_NAME);
        fillingParamTypeDropdownField =
            rootVisualElement.Q<DropdownField>(FILLING_PARAM_TYPE_DROPDOWN_FIELD_NAME);
        createFillingParamButton =
            rootVisualElement.Q<Button>(CREATE_FILLING_PARAM_BUTTON_NAME);
        
        inspectorVisualElement =
            rootVisualElement.Q<VisualElement>(INSPECTOR_VISUAL_ELEMENT_NAME);
        inspectorTitleLabel =
            inspectorVisualElement.Q<Label>(INSPECTOR_TITLE_LABEL_NAME);
        fillingParamIDLabel =
            inspectorVisualElement.Q<Label>(FILLING_PARAM_ID_LABEL_NAME);
        fillingParamNameTextField =
            inspectorVisualElement.Q<VisualElement>(FILLING_PARAM_NAME_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        fillingParamMaterialIDTextField =
            inspectorVisualElement.Q<VisualElement>(FILLING_PARAM_MATERIAL_ID_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        fillingParamIsUsableOnWallsToggle =
            inspectorVisualElement.Q<Button>(FILLING_PARAM_IS_USABLE_ON_WALLS_TOGGLE_NAME);
        fillingParamIsUsableOnFloorsToggle =
            inspectorVisualElement.Q<Button>(FILLING_PARAM_IS_USABLE_ON_FLOORS_TOGGLE_NAME);
        takeScreenshotButton =
            inspectorVisualElement.Q<Button>(TAKE_SCREENSHOT_BUTTON_NAME);

        // Foldouts are stored as plain VisualElements because only their display style is ever
        // changed.
        standardBrickParamsVisualElement =
            rootVisualElement.Q<Foldout>(STANDARD_BRICK_PARAMS_VISUAL_ELEMENT_NAME);
        brickSubdivisionCountTextField =
            standardBrickParamsVisualElement.Q<VisualElement>(BRICK_SUBDIVISION_COUNT_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);

        dryStoneFillingParamVisualElement =
            rootVisualElement.Q<Foldout>(DRY_STONE_FILLING_PARAM_VISUAL_ELEMENT_NAME);
        linePrefillSeparationTextField =
            dryStoneFillingParamVisualElement.Q<VisualElement>(LINE_PREFILL_SEPARATION_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        maxDownOffsetTextField =
            dryStoneFillingParamVisualElement.Q<VisualElement>(MAX_DOWN_OFFSET_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        
        tileFillingParamVisualElement =
            rootVisualElement.Q<Foldout>(TILE_FILLING_PARAM_VISUAL_ELEMENT_NAME);
        tileBaseSizeXTextField =
            tileFillingParamVisualElement.Q<VisualElement>(TILE_BASE_SIZE_X_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        tileBaseSizeYTextField =
            tileFillingParamVisualElement.Q<VisualElement>(TILE_BASE_SIZE_Y_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        tileMaxSizeFactorTextField =
            tileFillingParamVisualElement.Q<VisualElement>(TILE_MAX_SIZE_FACTOR_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        tileMinSizeFactorTextField =
            tileFillingParamVisualElement.Q<VisualElement>(TILE_MIN_SIZE_FACTOR_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        jointFillingParamIDLabel =
            tileFillingParamVisualElement.Q<Label>(JOINT_FILLING_PARAM_ID_LABEL_NAME);
        jointFillingParamNameLabel =
            tileFillingParamVisualElement.Q<Label>(JOINT_FILLING_PARAM_NAME_LABEL_NAME);
        jointFillingParamButton =
            tileFillingParamVisualElement.Q<Button>(JOINT_FILLING_PARAM_BUTTON_NAME);
        addPossibleBrickButton =
            tileFillingParamVisualElement.Q<Button>(ADD_POSSIBLE_BRICK_BUTTON_NAME);
        possibleBricksListVisualElement =
            tileFillingParamVisualElement.Q<VisualElement>(POSSIBLE_BRICKS_LIST_VISUAL_ELEMENT_NAME);

        rowFillingParamVisualElement =
            rootVisualElement.Q<Foldout>(ROW_FILLING_PARAM_VISUAL_ELEMENT_NAME);
        rowHeightMinTextField =
            rowFillingParamVisualElement.Q<VisualElement>(ROW_HEIGHT_MIN_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        rowHeightMaxTextField =
            rowFillingParamVisualElement.Q<VisualElement>(ROW_HEIGHT_MAX_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        rowAlternatePatternTextField =
            rowFillingParamVisualElement.Q<VisualElement>(ROW_ALTERNATE_PATTERN_TEXT_FIELD_NAME).Q<TextField>(TEXT_INPUT_FIELD_NAME);
        addPossibleRowBrickButton =
            rowFillingParamVisualElement.Q<Button>(ADD_POSSIBLE_ROW_BRICK_BUTTON_NAME);
        possibleRowBricksListVisualElement =
            rowFillingParamVisualElement.Q<VisualElement>(POSSIBLE_ROW_BRICKS_LIST_VISUAL_ELEMENT_NAME);
        
        assetPreviewsVisualElement =
            rootVisualElement.Q<VisualElement>(ASSET_PREVIEWS_VISUAL_ELEMENT_NAME);
        assetPreviewsContainer =
            assetPreviewsVisualElement.Q<ScrollView>(ASSET_PREVIEWS_CONTAINER_NAME);
        closeAssetPreviewsButton =
            assetPreviewsVisualElement.Q<Button>(CLOSE_ASSET_PREVIEWS_BUTTON_NAME);
    }

    /// <summary>
    /// Numeric fields commit on FocusOutEvent, so a typed value only takes effect when the field
    /// loses focus. The name field commits only on the Return key.
    /// </summary>
    protected override void BindInteractions()
    {
        base.BindInteractions();
        
        // Persists the entire filling parameter library, not only the selected entry.
        saveButton.clickable.clicked += () =>
        {
            ScpLibManager.GetSurfaceFillingParamLib().SaveLib();
        };

        exampleSizeXInputField.RegisterCallback<FocusOutEvent>(_ =>
        {
            OnExampleSizeXChanged(exampleSizeXInputField.value);
        });
        
        exampleSizeYInputField.RegisterCallback<FocusOutEvent>(_ =>
        {
            OnExampleSizeYChanged(exampleSizeYInputField.value);
        });
        
        screenshotTextureScale.RegisterCallback<FocusOutEvent>(_ =>
        {
            OnScreenshotTextureScaleChanged(screenshotTextureScale.value);
        });
        
        createFillingParamButton.clickable.clicked += CreateNewFillingParam;

        // Leaving the name field without pressing Return does not commit the text, and the next
        // RefreshUI writes the stored name back into it.
        fillingParamNameTextField.RegisterCallback(new EventCallback<KeyDownEvent>((KeyDownEvent evt) =>
        {
            if (evt.keyCode == KeyCode.Return)
            {
                OnFillingParamNameChanged(fillingParamNameTextField.value);
            }
        }));
        
        fillingParamMaterialIDTextField.RegisterCallback<FocusOutEvent>(_ =>
        {
            OnFillingParamMaterialIDChanged(fillingParamMaterialIDTextField.value);
        });
        
        // Each click flips the stored flag, and RefreshUI then restyles the button and shows or
        // hides the matching example object.
        fillingParamIsUsableOnWallsToggle.clickable.clicked += ToggleIsUsableOnWalls;
        fillingParamIsUsableOnFloorsToggle.clickable.clicked += ToggleIsUsableOnFloors;
        takeScreenshotButton.clickable.clicked += OnTakeScreenshot;

        brickSubdivisionCountTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnBrickSubdivisionCountChanged(brickSubdivisionCountTextField.value);
        });

        linePrefillSeparationTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnLinePrefillSeparationChanged(linePrefillSeparationTextField.value);
        });
        
        maxDownOffsetTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnMaxDownOffsetChanged(maxDownOffsetTextField.value);
        });

        tileBaseSizeXTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnTileBaseSizeXChanged(tileBaseSizeXTextField.value);
        });
        
        tileBaseSizeYTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnTileBaseSizeYChanged(tileBaseSizeYTextField.value);
        });
        
        tileMaxSizeFactorTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnTileMaxSizeFactorChanged(tileMaxSizeFactorTextField.value);
        });
        
        tileMinSizeFactorTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnTileMinSizeFactorChanged(tileMinSizeFactorTextField.value);
        });
        
        // Opens the filling parameter picker; OnFillingParamPreviewClicked stores the chosen
        // parameter's ID as the joint.
        jointFillingParamButton.clickable.clicked += OpenFillingParamAssetPreviews;
        // The tile and row add buttons open the same texture picker. OnTextureItemPreviewClicked
        // decides by the current parameter's type which brick list receives the new entry.
        addPossibleBrickButton.clickable.clicked += OpenTextureItemAssetPreviews;
        
        rowHeightMinTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnRowHeightMinChanged(rowHeightMinTextField.value);
        });
        
        rowHeightMaxTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnRowHeightMaxChanged(rowHeightMaxTextField.value);
        });
        
        rowAlternatePatternTextField.RegisterCallback<FocusOutEvent>((e) =>
        {
            OnRowAlternatePatternChanged(rowAlternatePatternTextField.value);
        });
        
        addPossibleRowBrickButton.clickable.clicked += OpenTextureItemAssetPreviews;
        
        closeAssetPreviewsButton.clickable.clicked += CloseAssetPreviews;
    }

    /// <summary>
    /// Choices are the enum member names, so CreateNewFillingParam can turn the selected value back
    /// into the enum with Enum.Parse. Clearing first keeps repeated calls from duplicating entries.
    /// </summary>
    private void SetupFillingParamCreationOptions()
    {
        fillingParamTypeDropdownField.choices.Clear();

        foreach (ESurfaceFillingType surfaceFillingType in Enum.GetValues(typeof(ESurfaceFillingType)))
        {
            fillingParamTypeDropdownField.choices.Add(surfaceFillingType.ToString());
        }
    }
    
    /// <summary>
    /// Rebuilds every visible panel from the model, and every edit handler ends here. Text fields
    /// are therefore rewritten with the stored values, so unparsable input reverts on screen. The
    /// picker is closed first, and Update3D runs last to reshape and re-fill the example objects.
    /// </summary>
    public override void RefreshUI()
    {
        base.RefreshUI();
        CloseAssetPreviews();
        RefreshSurfaceFillingParamUI();
        RefreshBaseInspectorUI();
        RefreshTileFillingParamInspectorUI();
        RefreshExampleSize();
        RefreshPossibleBrickDisplayers();
        RefreshSpecificTileFillingParamsProperties();
        RefreshRowFillingParamProperties();
        Update3D();
    }

    /// <summary>
    /// The selected entry is tinted light green (0.5, 1, 0.5) and the others reset to white. Labels
    /// are rewritten each time so renames show without rebuilding the list.
    /// </summary>
    private void RefreshSurfaceFillingParamUI()
    {
        foreach (ScpSurfaceFillingParamUIElement elem in surfaceFillingParamUIElements)
        {
            if (elem.surfaceFillingParam == currentSurfaceFillingParam)
            {
                elem.button.style.unityBackgroundImageTintColor = new StyleColor(new Color(0.5f, 1.0f, 0.5f, 1.0f));
            }
            else
            {
                elem.button.style.unityBackgroundImageTintColor = new StyleColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
            }
            elem.label.text = elem.surfaceFillingParam.GetElementName();
        }
    }

    /// <summary>
    /// Hides the whole inspector when nothing is selected, which also keeps the handlers bound to
    /// its fields out of reach.
    /// </summary>
    private void RefreshBaseInspectorUI()
    {
        if (currentSurfaceFillingParam == null)
        {
            inspectorVisualElement.style.display = DisplayStyle.None;
            return;
        }
        inspectorVisualElement.style.display = DisplayStyle.Flex;

        inspectorTitleLabel.text = currentSurfaceFillingParam.GetElementName();
        fillingParamIDLabel.text = "ID: " + currentSurfaceFillingParam.GetElementID();
        fillingParamNameTextField.value = currentSurfaceFillingParam.GetElementName();
        fillingParamMaterialIDTextField.value = currentSurfaceFillingParam.GetMaterialID().ToString();

        // Removes the class for the opposite state, then adds the one for the current state. If
        // the flag is true, Toggle_Inactive is removed and Toggle_Active added, so exactly one of
        // them remains.
        fillingParamIsUsableOnWallsToggle.RemoveFromClassList(currentSurfaceFillingParam.IsUsableOnWalls() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        fillingParamIsUsableOnWallsToggle.AddToClassList(currentSurfaceFillingParam.IsUsableOnWalls() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
        
        fillingParamIsUsableOnFloorsToggle.RemoveFromClassList(currentSurfaceFillingParam.IsUsableOnFloors() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        fillingParamIsUsableOnFloorsToggle.AddToClassList(currentSurfaceFillingParam.IsUsableOnFloors() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
    }

    /// <summary>
    /// Shown only for ScpTileSurfaceFillingParam and its subclasses. It fills the tile size fields
    /// and describes the joint filling parameter.
    /// </summary>
    private void RefreshTileFillingParamInspectorUI()
    {
        if (currentSurfaceFillingParam == null || !(currentSurfaceFillingParam is ScpTileSurfaceFillingParam))
        {
            tileFillingParamVisualElement.style.display = DisplayStyle.None;
            return;
        }
        tileFillingParamVisualElement.style.display = DisplayStyle.Flex;

        ScpTileSurfaceFillingParam lantavoTileSurfaceFillingParam = currentSurfaceFillingParam as ScpTileSurfaceFillingParam;

        Vector2 tileBaseSize = lantavoTileSurfaceFillingParam.GetTileBaseSize();
        tileBaseSizeXTextField.value = tileBaseSize.x.ToString();
        tileBaseSizeYTextField.value = tileBaseSize.y.ToString();
        
        tileMaxSizeFactorTextField.value = lantavoTileSurfaceFillingParam.GetTileMaxSizeFactor().ToString();
        tileMinSizeFactorTextField.value = lantavoTileSurfaceFillingParam.GetTileMinSizeFactor().ToString();

        int jointFillingParamID = lantavoTileSurfaceFillingParam.GetJointFillingParamID();
        ScpSurfaceFillingParamLib libRef = ScpLibManager.GetSurfaceFillingParamLib();
        ScpSurfaceFillingParam jointFillingParam = null;
        // An ID of -1 means no joint parameter. The labels then read "ID: -1" and "Name: None",
        // and no lookup is done.
        if (jointFillingParamID != -1)
        {
            jointFillingParam = libRef.GetSurfaceFillingParamByID(jointFillingParamID);
        }
        jointFillingParamIDLabel.text = "ID: " + lantavoTileSurfaceFillingParam.GetJointFillingParamID();
        jointFillingParamNameLabel.text = "Name: " + (jointFillingParam != null ? jointFillingParam.GetElementName() : "None");

        bool onWall = currentSurfaceFillingParam.IsUsableOnWalls();
        bool onFloor = currentSurfaceFillingParam.IsUsableOnFloors();
        
        // The joint's preview is chosen with the current parameter's wall and floor flags, not the
        // joint's own flags.
        Texture2D previewTexture = (jointFillingParam != null ? jointFillingParam.GetPreviewTexture(onWall, onFloor) : null);
        if (previewTexture != null)
        {
            // Crops a square from the texture's origin corner using the smaller side. A 400×300
            // texture gives a 300×300 rect at (0, 0), and Cover then scales it to fill the button.
            float squareDim = Mathf.Min(previewTexture.width, previewTexture.height);
            Sprite previewSprite = Sprite.Create(
                previewTexture,
                new Rect(0, 0, squareDim, squareDim),
                new Vector2(0.5f, 0.5f));
            jointFillingParamButton.style.backgroundImage = new StyleBackground(previewSprite);
            jointFillingParamButton.style.backgroundSize = new StyleBackgroundSize(
                new BackgroundSize(BackgroundSizeType.Cover));
        }
    }

    /// <summary>
    /// The `as` cast yields null both for no selection and for non-row types, so one check hides
    /// the section in both cases.
    /// </summary>
    private void RefreshRowFillingParamProperties()
    {
        ScpRowBrickFillingParam lantavoRowBrickFillingParam = currentSurfaceFillingParam as ScpRowBrickFillingParam;
        if (lantavoRowBrickFillingParam == null)
        {
            rowFillingParamVisualElement.style.display = DisplayStyle.None;
            return;
        }
        rowFillingParamVisualElement.style.display = DisplayStyle.Flex;

        rowHeightMinTextField.value = lantavoRowBrickFillingParam.GetRowMinHeight().ToString();
        rowHeightMaxTextField.value = lantavoRowBrickFillingParam.GetRowMaxHeight().ToString();
        rowAlternatePatternTextField.value = lantavoRowBrickFillingParam.GetAlternatePatternCount().ToString();
    }

    /// <summary>
    /// Shows the current example size; TakeScreenshots may have replaced it with its fixed sizes.
    /// </summary>
    private void RefreshExampleSize()
    {
        exampleSizeXInputField.value = exampleSize.x.ToString();
        exampleSizeYInputField.value = exampleSize.y.ToString();
    }

    /// <summary>
    /// Only refreshes the existing displayers. Adding or removing displayers is left to
    /// RefreshPossibleBricksList.
    /// </summary>
    private void RefreshPossibleBrickDisplayers()
    {
        foreach (ScpPossibleBrickInfosDisplayer possibleBrickInfoDisplayer in possibleBrickInfosDisplayers)
        {
            possibleBrickInfoDisplayer.RefreshUI();
        }
    }

    /// <summary>
    /// Standard brick and dry stone each have their own section. The `is` test is false for null,
    /// so both sections hide when nothing is selected.
    /// </summary>
    private void RefreshSpecificTileFillingParamsProperties()
    {
        bool isTileFillingParamStandard = currentSurfaceFillingParam is StandardBrickFillingParam;
        bool isTileFillingParamDryStone = currentSurfaceFillingParam is DryStoneFillingParam;

        standardBrickParamsVisualElement.style.display = isTileFillingParamStandard ? DisplayStyle.Flex : DisplayStyle.None;
        if (isTileFillingParamStandard)
        {
            StandardBrickFillingParam standardBrickFillingParam = currentSurfaceFillingParam as StandardBrickFillingParam;
            brickSubdivisionCountTextField.value = standardBrickFillingParam.GetBrickSubdivisionCount().ToString();
        }
        
        dryStoneFillingParamVisualElement.style.display = isTileFillingParamDryStone ? DisplayStyle.Flex : DisplayStyle.None;
        if (isTileFillingParamDryStone)
        {
            DryStoneFillingParam dryStoneFillingParam = currentSurfaceFillingParam as DryStoneFillingParam;
            linePrefillSeparationTextField.value = dryStoneFillingParam.GetLinePrefillSeparation().ToString();
            maxDownOffsetTextField.value = dryStoneFillingParam.GetMaxDownOffset().ToString();
        }
    }

    /// <summary>
    /// A failed parse keeps the old width, and RefreshUI writes it back into the field. Typing
    /// "abc" over 2 leaves exampleSize.x at 2 and the field showing "2". A valid value resizes the
    /// example objects through Update3D.
    /// </summary>
    private void OnExampleSizeXChanged(string newValue)
    {
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            exampleSize.x = newValueParsed;
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Same flow as the X handler, applied to wall height and floor depth.
    /// </summary>
    private void OnExampleSizeYChanged(string newValue)
    {
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            exampleSize.y = newValueParsed;
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Only stored here; the value is used later by TakeScreenshots when it sets the material
    /// tiling.
    /// </summary>
    private void OnScreenshotTextureScaleChanged(string newValue)
    {
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            screenshotTextureScaleValue = newValueParsed;
        }
        RefreshUI();
    }

    /// <summary>
    /// The brick lists are rebuilt before RefreshUI, because RefreshUI only refreshes displayers
    /// that already exist. Update3D runs here and again at the end of RefreshUI.
    /// </summary>
    private void OnSurfaceFillingParamSelected(ScpSurfaceFillingParam surfaceFillingParam)
    {
        currentSurfaceFillingParam = surfaceFillingParam;
        RefreshPossibleBricksList();
        RefreshPossibleRowBricksList();
        Update3D();
        RefreshUI();
    }

    /// <summary>
    /// Reached only from the name field inside the inspector. RefreshBaseInspectorUI hides that
    /// inspector when nothing is selected.
    /// </summary>
    private void OnFillingParamNameChanged(string newName)
    {
        currentSurfaceFillingParam.SetElementName(newName);
        RefreshUI();
    }

    /// <summary>
    /// The material ID also drives which texture items OpenTextureItemAssetPreviews offers as new
    /// bricks.
    /// </summary>
    private void OnFillingParamMaterialIDChanged(string newValue)
    {
        int newValueParsed;
        if (int.TryParse(newValue, out newValueParsed))
        {
            currentSurfaceFillingParam.SetMaterialID(newValueParsed);
        }
        RefreshUI();
    }

    /// <summary>
    /// Needs both example objects and a selection. It runs as a coroutine because each capture
    /// waits for the end of a frame.
    /// </summary>
    private void OnTakeScreenshot()
    {
        if (exampleWall == null || exampleFloor == null || currentSurfaceFillingParam == null)
        {
            return;
        }
        StartCoroutine(TakeScreenshots());
    }

    /// <summary>
    /// Flips the stored flag; RefreshUI then updates the button style, and Update3D shows or hides
    /// the example wall to match.
    /// </summary>
    private void ToggleIsUsableOnWalls()
    {
        currentSurfaceFillingParam.SetUsableOnWalls(!currentSurfaceFillingParam.IsUsableOnWalls());
        RefreshUI();
    }
    
    private void ToggleIsUsableOnFloors()
    {
        currentSurfaceFillingParam.SetUsableOnFloors(!currentSurfaceFillingParam.IsUsableOnFloors());
        RefreshUI();
    }

    /// <summary>
    /// Maps the dropdown's enum name to a new instance of the matching concrete class. The new
    /// parameter is added to the library and selected. The library list is rebuilt so its entry
    /// exists before RefreshUI highlights it.
    /// </summary>
    private void CreateNewFillingParam()
    {
        string fieldValue = fillingParamTypeDropdownField.value;
        ESurfaceFillingType surfaceFillingType = (ESurfaceFillingType)Enum.Parse(typeof(ESurfaceFillingType), fieldValue);
        ScpSurfaceFillingParam newSurfaceFillingParam = null;

        if (surfaceFillingType == ESurfaceFillingType.STANDARD_BRICK)
        {
            newSurfaceFillingParam = new StandardBrickFillingParam();
        }
        else if (surfaceFillingType == ESurfaceFillingType.DRY_STONE)
        {
            newSurfaceFillingParam = new DryStoneFillingParam();
        }
        else if (surfaceFillingType == ESurfaceFillingType.UNIFIED)
        {
            newSurfaceFillingParam = new ScpUnifiedSurfaceFillingParam();
        }
        else if (surfaceFillingType == ESurfaceFillingType.ROW_BRICK)
        {
            newSurfaceFillingParam = new ScpRowBrickFillingParam();
        }
        else if (surfaceFillingType == ESurfaceFillingType.RAW)
        {
            newSurfaceFillingParam = new ScpRawSurfaceFillingParam();
        }

        ScpLibManager.GetSurfaceFillingParamLib().AddSurfaceFillingParam(newSurfaceFillingParam);
        currentSurfaceFillingParam = newSurfaceFillingParam;
        RefreshSurfaceFillingParamsLibraryList();
        RefreshUI();
    }

    /// <summary>
    /// Ignored unless the current parameter is a standard brick. Non-integer text leaves the count
    /// unchanged and is overwritten by RefreshUI.
    /// </summary>
    private void OnBrickSubdivisionCountChanged(string newValue)
    {
        StandardBrickFillingParam standardBrickFillingParam = currentSurfaceFillingParam as StandardBrickFillingParam;
        if (standardBrickFillingParam == null)
        {
            return;
        }
        
        int newValueParsed;
        if (int.TryParse(newValue, out newValueParsed))
        {
            standardBrickFillingParam.SetBrickSubdivisionCount(newValueParsed);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Dry stone only. The separation is parsed as an int, so "1.5" fails and the old value stays.
    /// </summary>
    private void OnLinePrefillSeparationChanged(string newValue)
    {
        DryStoneFillingParam dryStoneFillingParam = currentSurfaceFillingParam as DryStoneFillingParam;
        if (dryStoneFillingParam == null)
        {
            return;
        }
        
        int newValueParsed;
        if (int.TryParse(newValue, out newValueParsed))
        {
            dryStoneFillingParam.SetLinePrefillSeparation(newValueParsed);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Dry stone only. It is parsed as an int like the separation above.
    /// </summary>
    private void OnMaxDownOffsetChanged(string newValue)
    {
        DryStoneFillingParam dryStoneFillingParam = currentSurfaceFillingParam as DryStoneFillingParam;
        if (dryStoneFillingParam == null)
        {
            return;
        }
        
        int newValueParsed;
        if (int.TryParse(newValue, out newValueParsed))
        {
            dryStoneFillingParam.SetMaxDownOffset(newValueParsed);
        }
        RefreshUI();
    }

    /// <summary>
    /// GetTileBaseSize returns a Vector2 struct, so only a copy is changed here, and it must be
    /// written back with SetTileBaseSize. With a base of (1, 0.5) and input "2", the stored size
    /// becomes (2, 0.5).
    /// </summary>
    private void OnTileBaseSizeXChanged(string newValue)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = currentSurfaceFillingParam as ScpTileSurfaceFillingParam;
        if (tileSurfaceFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            Vector2 tileBaseSize = tileSurfaceFillingParam.GetTileBaseSize();
            tileBaseSize.x = newValueParsed;
            tileSurfaceFillingParam.SetTileBaseSize(tileBaseSize);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Mirror of the X handler, changing only the y component of the copied size.
    /// </summary>
    private void OnTileBaseSizeYChanged(string newValue)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = currentSurfaceFillingParam as ScpTileSurfaceFillingParam;
        if (tileSurfaceFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            Vector2 tileBaseSize = tileSurfaceFillingParam.GetTileBaseSize();
            tileBaseSize.y = newValueParsed;
            tileSurfaceFillingParam.SetTileBaseSize(tileBaseSize);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Tile parameters only. It stores the upper size factor as a float.
    /// </summary>
    private void OnTileMaxSizeFactorChanged(string newValue)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = currentSurfaceFillingParam as ScpTileSurfaceFillingParam;
        if (tileSurfaceFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            tileSurfaceFillingParam.SetTileMaxSizeFactor(newValueParsed);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Tile parameters only. It stores the lower size factor; nothing here compares it with the
    /// maximum.
    /// </summary>
    private void OnTileMinSizeFactorChanged(string newValue)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = currentSurfaceFillingParam as ScpTileSurfaceFillingParam;
        if (tileSurfaceFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            tileSurfaceFillingParam.SetTileMinSizeFactor(newValueParsed);
        }
        RefreshUI();
    }

    /// <summary>
    /// Row brick parameters only. It stores the minimum row height as a float.
    /// </summary>
    private void OnRowHeightMinChanged(string newValue)
    {
        ScpRowBrickFillingParam rowBrickFillingParam = currentSurfaceFillingParam as ScpRowBrickFillingParam;
        if (rowBrickFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            rowBrickFillingParam.SetRowMinHeight(newValueParsed);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Row brick parameters only. It stores the maximum row height; no ordering against the minimum
    /// is applied here.
    /// </summary>
    private void OnRowHeightMaxChanged(string newValue)
    {
        ScpRowBrickFillingParam rowBrickFillingParam = currentSurfaceFillingParam as ScpRowBrickFillingParam;
        if (rowBrickFillingParam == null)
        {
            return;
        }
        
        float newValueParsed;
        if (float.TryParse(newValue, out newValueParsed))
        {
            rowBrickFillingParam.SetRowMaxHeight(newValueParsed);
        }
        RefreshUI();
    }
    
    /// <summary>
    /// Row brick parameters only. The alternate pattern count is parsed as an int.
    /// </summary>
    private void OnRowAlternatePatternChanged(string newValue)
    {
        ScpRowBrickFillingParam rowBrickFillingParam = currentSurfaceFillingParam as ScpRowBrickFillingParam;
        if (rowBrickFillingParam == null)
        {
            return;
        }
        
        int newValueParsed;
        if (int.TryParse(newValue, out newValueParsed))
        {
            rowBrickFillingParam.SetAlternatePatternCount(newValueParsed);
        }
        RefreshUI();
    }

    /// <summary>
    /// Clears the tracking records and the scroll view children together so they stay one-to-one.
    /// </summary>
    private void ClearSurfaceFillingParamsLibrary()
    {
        surfaceFillingParamUIElements.Clear();
        surfaceFillingParamsScrollView.Clear();
    }

    /// <summary>
    /// Rebuilds the list from scratch in library order. It runs on init, on open, after creation
    /// and after screenshots, so new entries and new preview textures appear.
    /// </summary>
    private void RefreshSurfaceFillingParamsLibraryList()
    {
        ClearSurfaceFillingParamsLibrary();

        List<ScpSurfaceFillingParam> surfaceFillingParams = ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParams();
        foreach (ScpSurfaceFillingParam surfaceFillingParam in surfaceFillingParams)
        {
            CreateSurfaceFillingParamUIElement(surfaceFillingParam);
        }
    }

    /// <summary>
    /// The button's closure captures this parameter, so a click selects it directly without any
    /// lookup.
    /// </summary>
    private void CreateSurfaceFillingParamUIElement(ScpSurfaceFillingParam surfaceFillingParam)
    {
        VisualElement newElem = surfaceFillingParamUIPrefab.CloneTree();
        Label label = newElem.Q<Label>(SURFACE_FILLING_PARAM_NAME_LABLE_NAME);
        Button button = newElem.Q<Button>(SURFACE_FILLING_PARAM_BUTTON_NAME);

        label.text = surfaceFillingParam.GetElementName();
        button.clickable.clicked += () => OnSurfaceFillingParamSelected(surfaceFillingParam);
        
        // Uses the wall preview if one exists and falls back to the floor preview. With neither,
        // the button keeps its default background.
        Texture2D previewTexture = surfaceFillingParam.GetPreviewTexture(true, false);
        if (previewTexture == null)
        {
            previewTexture = surfaceFillingParam.GetPreviewTexture(false, true);
        }
        
        if (previewTexture != null)
        {
            float squareDim = Mathf.Min(previewTexture.width, previewTexture.height);
            Sprite previewSprite = Sprite.Create(
                previewTexture,
                new Rect(0, 0, squareDim, squareDim),
                new Vector2(0.5f, 0.5f));
            button.style.backgroundImage = new StyleBackground(previewSprite);
            button.style.backgroundSize = new StyleBackgroundSize(
                new BackgroundSize(BackgroundSizeType.Cover));
        }
        
        surfaceFillingParamsScrollView.Add(newElem);

        surfaceFillingParamUIElements.Add(
            new ScpSurfaceFillingParamUIElement(newElem, button, label, surfaceFillingParam));
    }

    /// <summary>
    /// Called from Initialize before any RefreshUI, because Update3D expects both objects to exist.
    /// </summary>
    private void CreateExampleObjects()
    {
        CreateExampleWall();
        CreateExampleFloor();
    }

    /// <summary>
    /// Builds a wall along +X from the origin to exampleSize.x, which is 2 by default, with height
    /// exampleSize.y.
    /// </summary>
    private void CreateExampleWall()
    {
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(new Vector3(0.0f, 0.0f, 0.0f), null, null);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(new Vector3(exampleSize.x, 0.0f, 0.0f), null, null);
        Scp3DSegment wallSegment = Scp3DSegment.Create(null, pointA, pointB, null);
        ScpSurfaceFillingParamLib libRef = ScpLibManager.GetSurfaceFillingParamLib();
        // Both this value and backFillingParam resolve to the current parameter when one is
        // selected, otherwise to the default library entry. All three filling slots of the wall
        // therefore get the same parameter.
        ScpSurfaceFillingParam fillingParam = currentSurfaceFillingParam;
        if (fillingParam == null)
        {
            fillingParam = libRef.GetSurfaceFillingParamByID(DEFAULT_FILLING_PARAM_ID);
        }
        
        ScpSurfaceFillingParam backFillingParam = libRef.GetSurfaceFillingParamByID(DEFAULT_FILLING_PARAM_ID);
        if (currentSurfaceFillingParam != null)
        {
            backFillingParam = currentSurfaceFillingParam;
        }
        
        ScpWallParams wallParams = new ScpWallParams(
            0, wallSegment, 0.15f, 0.01f, exampleSize.y, fillingParam, fillingParam, backFillingParam);
        exampleWall = ScpWall.Create(null, null, wallParams, -1, true);
    }

    /// <summary>
    /// Builds a rectangular floor from four corners: (0,0,0), (x,0,0), (x,0,-y) and (0,0,-y). The
    /// default 2×2 size gives a square with far corner (2,0,-2). This order matters because
    /// UpdateFloorDimensions moves the points by index.
    /// </summary>
    private void CreateExampleFloor()
    {
        var borderPoints = new List<ScpWorldPoint>();
        borderPoints.Add(ScpWorldPoint.CreateWorld(new Vector3(0.0f, 0.0f, 0.0f), null, null));
        borderPoints.Add(ScpWorldPoint.CreateWorld(new Vector3(exampleSize.x, 0.0f, 0.0f), null, null));
        borderPoints.Add(ScpWorldPoint.CreateWorld(new Vector3(exampleSize.x, 0.0f, -exampleSize.y), null, null));
        borderPoints.Add(ScpWorldPoint.CreateWorld(new Vector3(0.0f, 0.0f, -exampleSize.y), null, null));
        ScpSurfaceFillingParamLib libRef = ScpLibManager.GetSurfaceFillingParamLib();
        // Same selection as the wall: current parameter, else the default library entry. The top
        // and bottom slots therefore end up identical.
        ScpSurfaceFillingParam topFillingParam = currentSurfaceFillingParam;
        if (topFillingParam == null)
        {
            topFillingParam = libRef.GetSurfaceFillingParamByID(DEFAULT_FILLING_PARAM_ID);
        }
        
        ScpSurfaceFillingParam bottomFillingParam = libRef.GetSurfaceFillingParamByID(DEFAULT_FILLING_PARAM_ID);
        if (currentSurfaceFillingParam != null)
        {
            bottomFillingParam = currentSurfaceFillingParam;
        }
        ScpFloorObjectParams floorObjectParams =
            new ScpFloorObjectParams(0, borderPoints, topFillingParam, topFillingParam, bottomFillingParam, 0.0f, 0.1f);
        exampleFloor = ScpFloorObject.Create(null, null, floorObjectParams, -1, true);
    }

    /// <summary>
    /// Height and length are each changed only when they differ by more than AlmostEqual allows.
    /// This avoids touching the wall when Update3D runs without a size change.
    /// </summary>
    private void UpdateWallDimensions()
    {
        if (!exampleWall.GetWallHeight().AlmostEqual(exampleSize.y))
        {
            exampleWall.SetWallHeight(exampleSize.y);
        }

        Vector3 origin = new Vector3(0.25f, 0.0f, 0.0f);
        // On a length change, point A moves to (0.25, 0, 0) and B to A plus (x, 0, 0). For x = 3,
        // B lands at (3.25, 0, 0) and the length is 3. Only B's move goes through
        // SetWorldPositionWithMoveEvent.
        if (!exampleWall.GetWallBaseSegment().GetLength().AlmostEqual(exampleSize.x))
        {
            exampleWall.GetWallBaseSegment().GetPointA().SetWorldPosition(origin);
            exampleWall.GetWallBaseSegment().GetPointB().SetWorldPositionWithMoveEvent(origin + new Vector3(exampleSize.x, 0.0f, 0.0f));
        }
    }
    
    /// <summary>
    /// Corner 0 stays at the origin. The other three corners are moved on every call, in the order
    /// CreateExampleFloor created them.
    /// </summary>
    private void UpdateFloorDimensions()
    {
        var borderPoints = exampleFloor.GetBorderPoints();
        borderPoints[1].SetWorldPositionWithMoveEvent(new Vector3(exampleSize.x, 0.0f, 0.0f));
        borderPoints[2].SetWorldPositionWithMoveEvent(new Vector3(exampleSize.x, 0.0f, -exampleSize.y));
        borderPoints[3].SetWorldPositionWithMoveEvent(new Vector3(0.0f, 0.0f, -exampleSize.y));
    }

    /// <summary>
    /// Each example object is active only when the current parameter is usable on that surface
    /// type, so with no selection both are hidden. It is called from RefreshUI and directly from
    /// brick displayers when one of their fields changes.
    /// </summary>
    private void Update3D()
    {
        bool isUsedOnWalls = (currentSurfaceFillingParam != null && currentSurfaceFillingParam.IsUsableOnWalls());
        bool isUsedOnFloors = (currentSurfaceFillingParam != null && currentSurfaceFillingParam.IsUsableOnFloors());
        exampleWall.gameObject.SetActive(isUsedOnWalls);
        exampleFloor.gameObject.SetActive(isUsedOnFloors);

        if (currentSurfaceFillingParam == null)
        {
            return;
        }

        ScpSurfaceFillingParam surfaceFillingParam = currentSurfaceFillingParam;
        // The same parameter is assigned to both faces, so either side of the wall shows the
        // edited filling.
        if (isUsedOnWalls)
        {
            UpdateWallDimensions();
            exampleWall.SetForwardSurfaceFillingParam(surfaceFillingParam);
            exampleWall.SetBackwardSurfaceFillingParam(surfaceFillingParam);
            // The generation seed is reset each time the filling is assigned, after the resize and
            // the parameter change.
            exampleWall.SetGenerationSeed(-1);
        }
        if (isUsedOnFloors)
        {
            UpdateFloorDimensions();
            exampleFloor.SetTopSurfaceFillingParam(surfaceFillingParam);
            exampleFloor.SetBottomSurfaceFillingParam(surfaceFillingParam);
            exampleFloor.SetGenerationSeed(-1);
        }
    }
    
    /// <summary>
    /// Each displayer's Delete runs before the list is cleared, so the cloned elements do not
    /// linger in the container.
    /// </summary>
    private void ClearPossibleBrickDisplayers()
    {
        foreach (ScpPossibleBrickInfosDisplayer brickInfoDisplayer in possibleBrickInfosDisplayers)
        {
            brickInfoDisplayer.Delete();
        }
        possibleBrickInfosDisplayers.Clear();
    }

    /// <summary>
    /// Only tile parameters carry these bricks. Displayers are recreated in the order returned by
    /// GetPossibleBricks.
    /// </summary>
    private void RefreshPossibleBricksList()
    {
        ClearPossibleBrickDisplayers();
        if (currentSurfaceFillingParam == null || !(currentSurfaceFillingParam is ScpTileSurfaceFillingParam))
        {
            return;
        }
        
        List<SurfaceFillingBrick> surfaceFillingBricks =
            (currentSurfaceFillingParam as ScpTileSurfaceFillingParam).GetPossibleBricks();
        foreach (SurfaceFillingBrick surfaceFillingBrick in surfaceFillingBricks)
        {
            CreatePossibleBrickDisplayer(surfaceFillingBrick);
        }
    }

    /// <summary>
    /// The delete callback captures this brick, so removal needs no index. Field edits call only
    /// Update3D, which rebuilds the example geometry without rewriting the inspector fields.
    /// </summary>
    private void CreatePossibleBrickDisplayer(SurfaceFillingBrick possibleBrick)
    {
        VisualElement newElem = possibleBrickUIPrefab.CloneTree();
        possibleBricksListVisualElement.Add(newElem);
        ScpPossibleBrickInfosDisplayer newDisplayer =
            new ScpPossibleBrickInfosDisplayer(newElem, possibleBrick, () => { DeletePossibleBrick(possibleBrick); });
        possibleBrickInfosDisplayers.Add(newDisplayer);
        newDisplayer.onFieldChanged += Update3D;
    }

    /// <summary>
    /// Removes the brick from the model, rebuilds the displayers from it, then refreshes the rest
    /// of the UI.
    /// </summary>
    private void DeletePossibleBrick(SurfaceFillingBrick brickToDelete)
    {
        if (currentSurfaceFillingParam == null || !(currentSurfaceFillingParam is ScpTileSurfaceFillingParam))
        {
            return;
        }

        (currentSurfaceFillingParam as ScpTileSurfaceFillingParam).RemovePossibleBrick(brickToDelete);
        RefreshPossibleBricksList();
        RefreshUI();
    }
    
    private void ClearPossibleRowBrickDisplayers()
    {
        foreach (ScpPossibleRowBrickInfosDisplayer brickInfoDisplayer in possibleRowBrickInfosDisplayers)
        {
            brickInfoDisplayer.Delete();
        }
        possibleRowBrickInfosDisplayers.Clear();
    }

    /// <summary>
    /// The `is` test also rejects null, so clearing happens even when nothing is selected.
    /// </summary>
    private void RefreshPossibleRowBricksList()
    {
        ClearPossibleRowBrickDisplayers();
        if (!(currentSurfaceFillingParam is ScpRowBrickFillingParam))
        {
            return;
        }
        
        List<ScpRowSurfaceFillingBrick> surfaceFillingBricks =
            ((ScpRowBrickFillingParam)currentSurfaceFillingParam).GetPossibleBricks();
        foreach (ScpRowSurfaceFillingBrick surfaceFillingBrick in surfaceFillingBricks)
        {
            CreatePossibleRowBrickDisplayer(surfaceFillingBrick);
        }
    }

    /// <summary>
    /// Same structure as CreatePossibleBrickDisplayer, using the row template and container.
    /// </summary>
    private void CreatePossibleRowBrickDisplayer(ScpRowSurfaceFillingBrick possibleBrick)
    {
        VisualElement newElem = possibleRowBrickUIPrefab.CloneTree();
        possibleRowBricksListVisualElement.Add(newElem);
        ScpPossibleRowBrickInfosDisplayer newDisplayer =
            new ScpPossibleRowBrickInfosDisplayer(newElem, possibleBrick, () => { DeletePossibleRowBrick(possibleBrick); });
        possibleRowBrickInfosDisplayers.Add(newDisplayer);
        newDisplayer.onFieldChanged += Update3D;
    }

    /// <summary>
    /// Removes the brick from the model, rebuilds the row displayers from it, then refreshes the
    /// rest of the UI.
    /// </summary>
    private void DeletePossibleRowBrick(ScpRowSurfaceFillingBrick brickToDelete)
    {
        ScpRowBrickFillingParam rowBrickFillingParam = (currentSurfaceFillingParam as ScpRowBrickFillingParam);
        if (rowBrickFillingParam == null)
        {
            return;
        }

        rowBrickFillingParam.RemovePossibleBrick(brickToDelete);
        RefreshPossibleRowBricksList();
        RefreshUI();
    }

    /// <summary>
    /// Deletes both kinds of picker entries. Opening the texture picker therefore also forces the
    /// joint picker to rebuild next time it opens.
    /// </summary>
    private void ClearAssetPreviews()
    {
        foreach (TextureItemPreviewUIElement previewUIElement in textureItemPreviewUIElements)
        {
            previewUIElement.Delete();
        }
        textureItemPreviewUIElements.Clear();
        foreach (FillingParamPreviewUIElement previewUIElement in fillingParamPreviewUIElements)
        {
            previewUIElement.Delete();
        }
        fillingParamPreviewUIElements.Clear();
    }

    /// <summary>
    /// Lists only texture items whose material name equals the name of the current parameter's
    /// material or of that material's tessellation counterpart. If the material ID resolves to
    /// element A and its tessellation ID to element B, items named after A or B are shown.
    /// </summary>
    private void OpenTextureItemAssetPreviews()
    {
        assetPreviewsVisualElement.style.display = DisplayStyle.Flex;
        ClearAssetPreviews();
        
        List<ScpTextureItem> possibleTextureItems = ScpLibManager.GetTextureLib().GetTextureItems();
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        int materialID = currentSurfaceFillingParam.GetMaterialID();
        ScpMaterialLibElement libElement = (materialLib.GetLibElementByID(materialID) as ScpMaterialLibElement);
        string materialName = libElement.GetMaterialName();
        int tessellationMaterialID = libElement.GetTessellationCorrespondanceMaterialID();
        string tessellationMaterialName =
            (materialLib.GetLibElementByID(tessellationMaterialID) as ScpMaterialLibElement).GetMaterialName();
        foreach (ScpTextureItem textureItem in possibleTextureItems)
        {
            if (textureItem.GetMaterialName() != materialName && textureItem.GetMaterialName() != tessellationMaterialName)
            {
                continue;
            }
            CreateTextureItemPreviewUIElement(textureItem);
        }
    }
    
    /// <summary>
    /// When joint entries are already listed, they are reused and only the panel is shown. A
    /// previous texture picker clears them, so switching pickers rebuilds this list.
    /// </summary>
    private void OpenFillingParamAssetPreviews()
    {
        assetPreviewsVisualElement.style.display = DisplayStyle.Flex;
        if (fillingParamPreviewUIElements.Count > 0)
        {
            return;
        }
        ClearAssetPreviews();

        List<ScpSurfaceFillingParam> fillingParams =
            ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParams();
        foreach (ScpSurfaceFillingParam fillingParam in fillingParams)
        {
            CreateFillingParamPreviewUIElement(fillingParam);
        }
    }

    /// <summary>
    /// Only hides the panel; the entries stay, which the reuse check in
    /// OpenFillingParamAssetPreviews depends on.
    /// </summary>
    private void CloseAssetPreviews()
    {
        assetPreviewsVisualElement.style.display = DisplayStyle.None;
    }

    private void CreateTextureItemPreviewUIElement(ScpTextureItem textureItem)
    {
        VisualElement newElem = elementPreviewPrefab.CloneTree();
        assetPreviewsContainer.Add(newElem);
        TextureItemPreviewUIElement newPreviewUIElement = new TextureItemPreviewUIElement(textureItem, newElem, () => { OnTextureItemPreviewClicked(textureItem); });
        textureItemPreviewUIElements.Add(newPreviewUIElement);
    }
    
    private void CreateFillingParamPreviewUIElement(ScpSurfaceFillingParam fillingParam)
    {
        VisualElement newElem = elementPreviewPrefab.CloneTree();
        assetPreviewsContainer.Add(newElem);
        FillingParamPreviewUIElement newPreviewUIElement = new FillingParamPreviewUIElement(fillingParam, newElem, () => { OnFillingParamPreviewClicked(fillingParam); });
        fillingParamPreviewUIElements.Add(newPreviewUIElement);
    }

    /// <summary>
    /// The new brick is built with fixed default arguments and the chosen texture ID. Each type
    /// check is independent, and the matching list is rebuilt before the picker closes.
    /// </summary>
    private void OnTextureItemPreviewClicked(ScpTextureItem textureItem)
    {
        if (currentSurfaceFillingParam is ScpTileSurfaceFillingParam)
        {
            SurfaceFillingBrick possibleBrick =
                new SurfaceFillingBrick(textureItem.GetID(), Vector2.one, Vector2.one, Vector2.one, true, false);
            (currentSurfaceFillingParam as ScpTileSurfaceFillingParam).AddPossibleBrick(possibleBrick);
            RefreshPossibleBricksList();
        }
        if (currentSurfaceFillingParam is ScpRowBrickFillingParam)
        {
            ScpRowSurfaceFillingBrick possibleBrick =
                new ScpRowSurfaceFillingBrick(textureItem.GetID(), 1.0f, 1.0f, true, true, 10.0f);
            (currentSurfaceFillingParam as ScpRowBrickFillingParam).AddPossibleBrick(possibleBrick);
            RefreshPossibleRowBricksList();
        }
        CloseAssetPreviews();
        RefreshUI();
    }

    /// <summary>
    /// Only tile parameters have a joint. The chosen parameter's element ID is stored and shown by
    /// RefreshTileFillingParamInspectorUI.
    /// </summary>
    private void OnFillingParamPreviewClicked(ScpSurfaceFillingParam fillingParam)
    {
        if (currentSurfaceFillingParam == null || !(currentSurfaceFillingParam is ScpTileSurfaceFillingParam))
        {
            return;
        }

        (currentSurfaceFillingParam as ScpTileSurfaceFillingParam).SetJointFillingParamID(fillingParam.GetElementID());
        CloseAssetPreviews();
        RefreshUI();
    }

    /// <summary>
    /// For each usable surface, the coroutine sets a fixed example size and resizes that object. It
    /// hides the other object and waits for the end of the frame so the new geometry renders. It
    /// then captures with the screenshot tiling and restores a tiling of 1. exampleSize keeps the
    /// last size written here, and the library list is rebuilt at the end so the new previews
    /// appear.
    /// </summary>
    private IEnumerator TakeScreenshots()
    {
        if (currentSurfaceFillingParam.IsUsableOnWalls())
        {
            // Walls are captured at 2.5 wide by 2 high; floors below use 2 by 2.
            exampleSize = new Vector2(2.5f, 2.0f);
            UpdateWallDimensions();
            exampleFloor.gameObject.SetActive(false);
            
            yield return new WaitForEndOfFrame();

            SetMaterialTextureScale(exampleWall.gameObject, screenshotTextureScaleValue);
            TakeScreenshot(true, false);
            SetMaterialTextureScale(exampleWall.gameObject, 1.0f);
            exampleFloor.gameObject.SetActive(true);
        }

        if (currentSurfaceFillingParam.IsUsableOnFloors())
        {
            exampleSize = new Vector2(2.0f, 2.0f);
            UpdateFloorDimensions();
            exampleWall.gameObject.SetActive(false);
            
            yield return new WaitForEndOfFrame();

            SetMaterialTextureScale(exampleFloor.gameObject, screenshotTextureScaleValue);
            TakeScreenshot(false, true);
            SetMaterialTextureScale(exampleFloor.gameObject, 1.0f);
            exampleWall.gameObject.SetActive(true);
        }
        RefreshSurfaceFillingParamsLibraryList();
    }

    /// <summary>
    /// Sets a uniform _MainTex tiling, so 0.2 becomes (0.2, 0.2). Materials without that property
    /// are left untouched. In Unity, reading Renderer.material yields the renderer's own material
    /// instance.
    /// </summary>
    private void SetMaterialTextureScale(GameObject obj, float newScale)
    {
        Renderer objRenderer = obj.GetComponent<Renderer>();
        Material objMaterial = objRenderer.material;
        if (objMaterial != null && objMaterial.HasProperty("_MainTex"))
        {
            objMaterial.mainTextureScale = newScale * Vector2.one;
        }
        objRenderer.material = objMaterial;
    }

    /// <summary>
    /// The parameter supplies its preview path relative to Resources without an extension.
    /// Prefixing "Assets/Resources/" and adding ".png" saves the file where that same path loads it
    /// back: a path P becomes "Assets/Resources/P.png".
    /// </summary>
    private void TakeScreenshot(bool onWall, bool onFloor)
    {
        ScpScreenShotter screenShotter = onWall ? wallScreenShotter : floorScreenShotter;
        var texPath = currentSurfaceFillingParam.GetPreviewTexturePathFromResourcesWithoutFileExtension(
            onWall, onFloor) + ".png";
        var screenShotPath = "Assets/Resources/" + texPath;
        screenShotter.CaptureScreenshot(
            screenShotPath, "Default", Vector2Int.one, new Vector2Int(400, 400), true);
    }
}
