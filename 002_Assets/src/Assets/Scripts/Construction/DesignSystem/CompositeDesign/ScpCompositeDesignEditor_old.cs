/*
 * Drives an editor screen where a stored composite design is loaded into the scene as a live
 * instance and edited by adding sub-elements through a set of tools. Opening runs Setup, which
 * resets the entity manager, hands one params object per tool to the tool manager, creates and
 * wires the tools and the three library and property displayers, binds the buttons and builds two
 * hidden example walls. Selecting a design spawns its instance through the composite design tool.
 * It then reruns tool setup so the params point at that instance and the tools register its
 * existing sub-entities. Tool callbacks feed created or deleted entities back into the instance,
 * and the screenshot buttons cut a temporary door or window opening into an example wall to
 * capture a preview image.
 */
using System.Collections;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Serialized fields hold buttons, screenshotters, the instance parent and the tool params; the
/// displayers, tools, instance and example walls are filled at runtime by Setup and by later
/// selection.
/// </summary>
public class ScpCompositeDesignEditor_old : ScpOpenable
{
    #region Variables

    //-------------- SERIALIZED --------------

    [Header("COMPOSITE EDITOR")]

    [SerializeField] private Button saveBtn;

    [SerializeField]
    private ScpOpenableSwitcher topWindowSwitcher;

    [SerializeField]
    private Button addSegmentBtn;

    [SerializeField]
    private Button addDesignItemBtn;

    [SerializeField]
    private Button addCompositeDesignBtn;

    [SerializeField]
    private Button addSimpleColumnBtn;

    [SerializeField]
    private Button addLinkedColumnBtn;

    [SerializeField]
    private Button addChainedColumnBtn;

    [SerializeField]
    private Button addSurfaceObjectBtn;

    private ScpInspector inspector; // reference the inspector

    /// <summary>
    /// Found among the children in Setup and refreshed together by RefreshUI, so all three must
    /// exist before RefreshUI is called.
    /// </summary>
    private ScpDesignItemLibDisplayer designLibDisplayer;
    private ScpCompositeDesignLibDisplayer compositeDesignLibDisplayer;
    private ScpCompositeDesignPropertiesDisplayer compositeDesignPropertiesDisplayer;

    /// <summary>
    /// Registered with the entity manager in Setup and used as the parent when a design instance is
    /// spawned.
    /// </summary>
    [SerializeField]
    private ScpMBEntity compositeDesignInstanceParentEntity;

    /// <summary>
    /// The live instance being edited; null until a design is selected and again after
    /// DeleteCompositeDesignInstance clears it.
    /// </summary>
    private ScpCompositeDesignInstance compositeDesignInstance;

    /// <summary>
    /// Filled by SetupTool as the tool manager hands tools out; simpleColumnTool may stay null,
    /// which CancelSubElementsCreation allows for.
    /// </summary>
    private ScpCompositeSegmentTool segmentTool;
    private ScpDesignItemSpawnerTool designItemSpawnerTool;
    private ScpCompositeDesignSpawnerTool compositeDesignSpawnerTool;
    private ScpSimpleColumnTool simpleColumnTool;
    private ScpLinkedColumnTool linkedColumnTool;
    private ScpChainedColumnTool chainedColumnTool;
    private ScpSurfaceObjectTool surfaceObjectTool;

    /// <summary>
    /// True between a tool's start and end of creation callbacks; a second start while it is set
    /// cancels every pending creation first.
    /// </summary>
    private bool isCreatingSubElement;

    [SerializeField] private Button windowScreenShotBtn;
    [SerializeField] private Button doorScreenShotBtn;

    [SerializeField] private ScpScreenShotter doorScreenShotter;
    [SerializeField] private ScpScreenShotter windowScreenShotter;

    /// <summary>
    /// Hidden example walls, built once per Setup and shown only while a preview is captured.
    /// </summary>
    private ScpWall doorWall;
    private ScpWall windowWall;

    /// <summary>
    /// x is length along the wall, y height and z thickness, as CreateExampleWall reads them; the
    /// door wall is 1 long, 1.6 high and 0.6 thick.
    /// </summary>
    private Vector3 doorWallSize = new Vector3(1, 1.6f, 0.6f);
    /// <summary>
    /// x is opening width and y height; a 0.8 wide, 1.5 high door fits the 1 long, 1.6 high door
    /// wall.
    /// </summary>
    private Vector2 doorSize = new Vector2(0.8f, 1.5f);
    private Vector3 windowWallSize = new Vector3(1.6f, 1.2f, 0.6f);
    private Vector2 windowSize = new Vector2(1.4f, 1f);
    /// <summary>
    /// Added to every point of the example walls and their openings, so the previews sit 10 units
    /// along x from the origin.
    /// </summary>
    private Vector3 wallOffset = new Vector3(10f, 0f, 0f);
    /// <summary>
    /// Looked up in the surface filling param library and used for all three filling slots of each
    /// example wall.
    /// </summary>
    private const int DEFAULT_FILLING_PARAM_ID = 9;

    [SerializeField]
    private ScpCompositeDesignToolParams compositeDesignToolParams;

    /// <summary>
    /// FormerlySerializedAs lets values saved under the name segmentToolParams load into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("segmentToolParams")] [SerializeField]
    private ScpCompositeSegmentToolParams compositeSegmentToolParams;
    [SerializeField]
    private ScpDesignSpawnerToolParams designSpawnerToolParams;
    [SerializeField]
    private ScpSimpleColumnToolParams simpleColumnToolParams;
    [SerializeField]
    private ScpLinkedColumnToolParams linkedColumnToolParams;
    [SerializeField]
    private ScpChainedColumnToolParams chainedColumnToolParams;
    [SerializeField]
    private ScpSurfaceObjectToolParams surfaceObjectToolParams;

    //-------------- STATIC ------------------

    private static ScpCompositeDesignEditor_old instance;

    #endregion

    #region Methods

    //-------------- GETTER ------------------

    public ScpCompositeDesignInstance GetCompositeDesignInstance()
    {
        return compositeDesignInstance;
    }

    //-------------- MANAGEMENT --------------
    /// <summary>
    /// Retrieve the instance if there is one
    /// </summary>
    /// <returns> The instance</returns>
	public static ScpCompositeDesignEditor_old GetRef()
    {
        // Finds the editor in the scene on first use and caches it; if none exists, returns null
        // and searches again on the next call.
        if (instance == null)
            instance = FindObjectOfType<ScpCompositeDesignEditor_old>();
        return instance;
    }


    protected void Update()
    {
        // Each frame, tells RayCastingHelper whether the pointer is currently over a UI element.
        RayCastingHelper.SetIsMouseOverUI(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject());
    }

    //-----------------------------------------

    //-------------- OPENABLE ----------------

    public override void Open()
    {
        base.Open();
        // Runs the full Setup after base.Open, on every open.
        Setup();
    }

    public override void Close()
    {
        // Stop runs only when the editor is open, so closing a closed editor does not reset the
        // inspector or tear down tools.
        if (GetIsOpen())
            Stop();
        base.Close();
    }

    //-----------------------------------------


    public void Setup()
    {
        // The registry is cleared and only the instance parent is registered before any tool is
        // created.
        ScpEntityManager.Reset();
        ScpEntityManager.RegisterEntity(compositeDesignInstanceParentEntity);
        inspector = GetComponentInChildren<ScpInspector>(); // retrieve inspector

        // On first open and after Stop has deleted the instance, compositeDesignInstance is null
        // here, so the params get a null parent and the tools register no sub-entities;
        // SpawnCompositeDesignInstance reruns this step once an instance exists.
        SetupTools();

        SetupDesignLibDisplayer();

        SetupCompositeDesignLibDisplayer();

        SetupCompositeDesignPropertiesDisplayer();
        SetupSaveBtn();

        SetupAddButtons();

        SetupScreenShotter();

        // RefreshUI uses all three displayers, so it must come after their setup.
        RefreshUI();

        CreateExampleWalls();

    }

    private void SetupDesignLibDisplayer()
    {
        designLibDisplayer = GetComponentInChildren<ScpDesignItemLibDisplayer>();
        designLibDisplayer.Setup();
    }

    private void SetupCompositeDesignLibDisplayer()
    {
        compositeDesignLibDisplayer = GetComponentInChildren<ScpCompositeDesignLibDisplayer>();
        compositeDesignLibDisplayer.Setup();

        // A newly created design is selected at once, which spawns its instance.
        compositeDesignLibDisplayer.onCompositeDesignCreated = OnCompositeDesignCreated;
        compositeDesignLibDisplayer.onCompositeDesignSelected = SelectCompositeDesign;
    }

    private void SetupSaveBtn()
    {
        // Removing all listeners first keeps repeated Setup calls from binding the save handler
        // more than once.
        saveBtn.onClick.RemoveAllListeners();
        saveBtn.onClick.AddListener(SaveCompositeDesignLib);
    }

    private void SetupCompositeDesignPropertiesDisplayer()
    {
        compositeDesignPropertiesDisplayer = GetComponentInChildren<ScpCompositeDesignPropertiesDisplayer>();
        compositeDesignPropertiesDisplayer.Setup();

        compositeDesignPropertiesDisplayer.onDeletedCompositeDesign = OnCompositeDesignDeleted;
        // Any property change refreshes all three displayers.
        compositeDesignPropertiesDisplayer.onPropertiesChanged = RefreshUI;
    }

    private void SetupAddButtons()
    {
        addSegmentBtn.onClick.RebindListener(OnAddSegmentBtnClicked);
        addDesignItemBtn.onClick.RebindListener(OnAddDesignItemBtnClicked);
        addCompositeDesignBtn.onClick.RebindListener(OnAddCompositeDesinBtnClicked);
        addSimpleColumnBtn.onClick.RebindListener(OnAddSimpleColumnBtnClicked);
        addLinkedColumnBtn.onClick.RebindListener(OnAddLinkedColumnBtnClicked);
        addChainedColumnBtn.onClick.RebindListener(OnAddChainedColumnBtnClicked);
        addSurfaceObjectBtn.onClick.RebindListener(OnAddSurfaceObjectBtnClicked);
    }

    private void SetupScreenShotter()
    {
        windowScreenShotBtn.onClick.AddListener(WindowScreenshotBtnClicked);
        doorScreenShotBtn.onClick.AddListener(DoorScreenshotBtnClicked);
    }

    private void Stop()
    {
        if (inspector != null)
            inspector.Reset();
        DeleteCompositeDesignInstance();

        // The tool manager may be absent, in which case no tools are stopped.
        ScpToolManager.GetRef()?.StopAllTools();
    }
    public void RefreshUI()
    {
        designLibDisplayer.RefreshUI();
        compositeDesignLibDisplayer.RefreshUI();
        compositeDesignPropertiesDisplayer.RefreshUI();
    }

    public void OnCompositeDesignCreated(int compositeDesignID)
    {
        SelectCompositeDesign(compositeDesignID);
    }

    public void SaveCompositeDesignLib()
    {
        // Writes the live instance's edits back into its design first so the library save includes
        // them; with no design loaded only the library is saved.
        if (compositeDesignInstance != null)
        {
            compositeDesignInstance.SaveInstanceToCompositeDesign();
        }

        ScpLibManager.GetCompositeDesignLib().SaveLib();
    }

    public void OnCompositeDesignDeleted()
    {
        // Deleting a design in the properties panel leads to the editor unselecting it.
        UnselectCurrentCompositeDesign();
    }
    
    public void OnAddSegmentBtnClicked()
    {
        segmentTool.StartCreatingEntity();
    }

    public void OnAddDesignItemBtnClicked()
    {
        designItemSpawnerTool.StartCreatingEntity();
    }

    public void OnAddCompositeDesinBtnClicked()
    {
        compositeDesignSpawnerTool.StartCreatingEntity();
    }

    public void OnAddSimpleColumnBtnClicked()
    {
        simpleColumnTool.StartCreatingEntity();
    }

    public void OnAddLinkedColumnBtnClicked()
    {
        linkedColumnTool.StartCreatingEntity();
    }

    public void OnAddChainedColumnBtnClicked()
    {
        chainedColumnTool.StartCreatingEntity();
    }

    public void OnAddSurfaceObjectBtnClicked()
    {
        surfaceObjectTool.StartCreatingEntity();
    }

    public void WindowScreenshotBtnClicked()
    {
        StartCoroutine(TakeScreenShot(true));
    }

    public void DoorScreenshotBtnClicked()
    {
        StartCoroutine(TakeScreenShot(false));
    }

    public void SelectCompositeDesign(int compositeDesignID)
    {
        // Index 1 of the top switcher is shown while a design is selected, and index 0 after
        // UnselectCurrentCompositeDesign.
        topWindowSwitcher.SelectOpenable(1);
        // Entities from the previous selection are cleared from the registry before the new
        // instance is spawned.
        ScpEntityManager.Reset();
        ScpCompositeDesignKeyInfos compositeDesign =
            ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(compositeDesignID);
        compositeDesignPropertiesDisplayer.SetCompositeDesign(compositeDesign);
        SpawnCompositeDesignInstance(compositeDesign);
        // Frames the spawned instance with the perspective camera, if that camera exists.
        CameraController.GetRef(ECameraMode.PERSPECTIVE)?.FocusOnObject(compositeDesignInstance.gameObject, false);
        RefreshUI();
    }

    public void UnselectCurrentCompositeDesign()
    {
        compositeDesignPropertiesDisplayer.SetCompositeDesign(null);
        topWindowSwitcher.SelectOpenable(0);

        ScpCompositeDesignTool compositeDesignTool = ScpToolManager.GetRef().GetToolOfType(EToolName.COMPOSITE_DESIGN) as ScpCompositeDesignTool;
        if (compositeDesignTool == null)
        {
            Log.Warning("No composite design tool found");
            return;
        }
        // Passes the current instance straight to the tool for deletion; unlike
        // DeleteCompositeDesignInstance it does not save the instance first or set the field to
        // null.
        compositeDesignTool.DeleteCompositeDesignInstance(compositeDesignInstance);
        RefreshUI();
    }


    private void CreateExampleWalls()
    {
        doorWall = CreateExampleWall(doorWallSize);
        windowWall = CreateExampleWall(windowWallSize);
    }

    private ScpWall CreateExampleWall(Vector3 wallSize)
    {
        // Builds the wall base line from (10,0,0) to (10 + length,0,0); for example, the window
        // wall runs from x 10 to 11.6.
        ScpWorldPoint wp1 = ScpWorldPoint.CreateWorld(new Vector3(0, 0, 0) + wallOffset);
        ScpWorldPoint wp2 = ScpWorldPoint.CreateWorld(new Vector3(wallSize.x, 0, 0) + wallOffset);
        Scp3DSegment wallSegment = Scp3DSegment.Create(null, wp1, wp2);

        ScpSurfaceFillingParam fillingParam = ScpLibManager.GetSurfaceFillingParamLib().GetSurfaceFillingParamByID(DEFAULT_FILLING_PARAM_ID);

        // Passes wallSize.z / 2 twice (0.3 each for the 0.6 thick walls) and wallSize.y, with the
        // same filling param in all three filling slots.
        ScpWallParams wallParams = new ScpWallParams(0, wallSegment, wallSize.z / 2, wallSize.z / 2, wallSize.y, fillingParam, fillingParam, fillingParam);

        ScpWall wall = ScpWall.Create(null, null, wallParams);

        // Walls stay hidden until TakeScreenShot shows the one it needs.
        wall.gameObject.SetActive(false);

        return wall;
    }

    private IEnumerator TakeScreenShot(bool isWindow)
    {
        ScpCompositeDesignKeyInfos compositeDesign = compositeDesignPropertiesDisplayer.GetCompositeDesign();
        // Without a selected design there is nothing to preview, so the coroutine ends before any
        // wall is shown.
        if (compositeDesign == null)
        {
            Log.Error("No composite design selected");
            yield break;
        }

        // Only the wall for the requested preview type is active during the capture.
        doorWall.gameObject.SetActive(!isWindow);
        windowWall.gameObject.SetActive(isWindow);

        ScpSurfaceOpening opening;

        if (!isWindow)
        {
            opening = CreateDoorOnWall(compositeDesign);
        }
        else
        {
            opening = CreateWindowOnWall(compositeDesign);
        }

        // Two frame ends pass after the opening is created, so the wall and opening have been
        // rendered before the capture.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ECompositeDesignPreviewType previewType = isWindow ? ECompositeDesignPreviewType.WINDOW : ECompositeDesignPreviewType.DOOR;

        // The design's preview path gets .png appended and the prefix Assets/Resources/, so the
        // image is written inside the project's Resources folder.
        string imgPath = compositeDesign.GetPreviewTexturePathFromRessources(previewType) + ".png";

        string path = $"Assets/Resources/{imgPath}";
        (isWindow ? windowScreenShotter : doorScreenShotter).CaptureScreenshot(path, "Default", Vector2Int.one, new Vector2Int(400,400), true, false);

        // One more frame end passes before the temporary opening is deleted and both walls are
        // hidden again.
        yield return new WaitForEndOfFrame();

        opening.Delete();

        doorWall.gameObject.SetActive(false);
        windowWall.gameObject.SetActive(false);
    }

    private ScpDoor CreateDoorOnWall(ScpCompositeDesignKeyInfos compositeDesignKeyInfos)
    {
        // Centres the door horizontally: (1 - 0.8) / 2 = 0.1, so the door spans x 0.1 to 0.9,
        // starts at the floor (y 0) and is 1.5 high.
        float xLeft = (doorWallSize.x - doorSize.x) / 2;
        float xRight = xLeft + doorSize.x;
        float y = 0;
        float height = doorSize.y;

        // Shifted by wallOffset so the opening base line lies on the door wall, for example from x
        // 10.1 to 10.9.
        ScpWorldPoint wp1 = ScpWorldPoint.CreateWorld(new Vector3(xLeft, 0, 0) + wallOffset);
        ScpWorldPoint wp2 = ScpWorldPoint.CreateWorld(new Vector3(xRight, 0, 0) + wallOffset);
        Scp3DSegment wallSegment = Scp3DSegment.Create(null, wp1, wp2);

        return ScpSurfaceOpening.Create<ScpDoor>(null, null, doorWall, wallSegment, height, y, compositeDesignKeyInfos);
    }

    private ScpWindow CreateWindowOnWall(ScpCompositeDesignKeyInfos compositeDesignKeyInfos)
    {
        // Centres the window on both axes: slack is 1.6 - 1.4 = 0.2 in length and 1.2 - 1.0 = 0.2
        // in height, giving x 0.1 to 1.5 and a sill at y 0.1 with height 1.
        float wallSlack = windowWallSize.x - windowSize.x;
        float roofSlack = windowWallSize.y - windowSize.y;

        float xLeft = wallSlack / 2;
        float xRight = xLeft + windowSize.x;
        float y = roofSlack / 2;
        float height = windowSize.y;

        ScpWorldPoint wp1 = ScpWorldPoint.CreateWorld(new Vector3(xLeft, 0, 0) + wallOffset);
        ScpWorldPoint wp2 = ScpWorldPoint.CreateWorld(new Vector3(xRight, 0, 0) + wallOffset);
        Scp3DSegment wallSegment = Scp3DSegment.Create(null, wp1, wp2);

        return ScpSurfaceOpening.Create<ScpWindow>(null, null, windowWall, wallSegment, height, y, compositeDesignKeyInfos);
    }

    public void RegisterToolParams()
    {
        ScpToolManager toolManager = ScpToolManager.GetRef();
        if (toolManager == null)
        {
            Log.Warning("No tool manager found");
            return;
        }

        // Each params object gets parentEntity set to the current instance before it is
        // registered, which is null when no design is loaded.
        toolManager.SetToolParams(EToolName.COMPOSITE_DESIGN, compositeDesignToolParams);

        compositeSegmentToolParams.parentEntity = compositeDesignInstance;
        toolManager.SetToolParams(EToolName.COMPOSITE_SEGMENT, compositeSegmentToolParams);

        // One params object serves both spawner tools, so a change to it affects both.
        designSpawnerToolParams.parentEntity = compositeDesignInstance;
        toolManager.SetToolParams(EToolName.DESIGN_ITEM_SPAWNER, designSpawnerToolParams);
        toolManager.SetToolParams(EToolName.COMPOSITE_DESIGN_SPAWNER, designSpawnerToolParams);

        // The simple column params get a placement mode rather than a parent entity.
        simpleColumnToolParams.placementMode = EColumnPlacementMode.FREE_COMPOSITE_DESIGN;
        toolManager.SetToolParams(EToolName.SIMPLE_COLUMN, simpleColumnToolParams);

        linkedColumnToolParams.parentEntity = compositeDesignInstance;
        toolManager.SetToolParams(EToolName.LINKED_COLUMN, linkedColumnToolParams);

        chainedColumnToolParams.parentEntity = compositeDesignInstance;
        toolManager.SetToolParams(EToolName.CHAINED_COLUMN, chainedColumnToolParams);

        surfaceObjectToolParams.parentEntity = compositeDesignInstance;
        toolManager.SetToolParams(EToolName.SURFACE, surfaceObjectToolParams);
    }

    private void SetupTools()
    {
        // Params are registered before the tools are created, so newly created tools find them.
        RegisterToolParams();

        ScpToolManager toolManager = ScpToolManager.GetRef();
        if (toolManager == null)
        {
            Log.Warning("No tool manager found");
            return;
        }

        // the tools of the params registered above are made here (GetToolOfType makes them only in test mode)
        foreach (EToolName toolName in new[] { EToolName.COMPOSITE_DESIGN, EToolName.COMPOSITE_SEGMENT, EToolName.DESIGN_ITEM_SPAWNER, EToolName.COMPOSITE_DESIGN_SPAWNER, EToolName.LINKED_COLUMN, EToolName.CHAINED_COLUMN, EToolName.SURFACE })
        {
            // HasToolOfType prevents duplicate tools, since SetupTools runs on each Open and for
            // each spawned instance.
            if (!toolManager.HasToolOfType(toolName))
            {
                toolManager.CreateTool(toolName);
            }
        }

        SetupTool(toolManager.GetToolOfType(EToolName.COMPOSITE_SEGMENT));
        SetupTool(toolManager.GetToolOfType(EToolName.DESIGN_ITEM_SPAWNER));
        SetupTool(toolManager.GetToolOfType(EToolName.COMPOSITE_DESIGN_SPAWNER));
        SetupTool(toolManager.GetToolOfType(EToolName.SIMPLE_COLUMN));
        SetupTool(toolManager.GetToolOfType(EToolName.LINKED_COLUMN));
        SetupTool(toolManager.GetToolOfType(EToolName.CHAINED_COLUMN));
        SetupTool(toolManager.GetToolOfType(EToolName.SURFACE));
    }

    private void SetupTool(ScpTool tool)
    {
        if (tool == null) // SIMPLE_COLUMN has no tool description
        {
            return;
        }
        // The first matching type check wins; with these is checks, a derived tool type must be
        // tested before its base type.
        if (tool is ScpCompositeSegmentTool)
        {
            SetupSegmentTool(tool as ScpCompositeSegmentTool);
        }
        else if (tool is ScpDesignSpawnerTool)
        {
            SetupDesignSpawnerTool(tool as ScpDesignSpawnerTool);
        }
        else if (tool is ScpSimpleColumnTool)
        {
            SetupSimpleColumnTool(tool as ScpSimpleColumnTool);
        }
        else if (tool is ScpChainedColumnTool)
        {
            SetupChainedColumnTool(tool as ScpChainedColumnTool);
        }
        else if (tool is ScpLinkedColumnTool)
        {
            SetupLinkedColumnTool(tool as ScpLinkedColumnTool);
        }
        else if (tool is ScpSurfaceObjectTool)
        {
            SetupSurfaceObjectTool(tool as ScpSurfaceObjectTool);
        }

        // The callbacks are assigned rather than added, so rerunning setup replaces them instead
        // of stacking them.
        tool.onEntityCreated = OnSubEntityCreated;
        tool.onEntityDeleted = OnSubEntityDeleted;
        tool.onStartCreatingEntity = StartCreatinSubElement;
        tool.onEndCreatingEntity = EndCreatingSubElement;
        // Each tool that gets set up is put into the INACTIVE state.
        ScpToolManager.GetRef()?.ChangeToolState(tool, EToolState.INACTIVE, EToolState.NONE);
    }

    public void StartCreatinSubElement()
    {
        // Starting a creation while another is pending cancels the pending creations in all tools
        // first; then the normal selection is cleared.
        if (isCreatingSubElement)
        {
            CancelSubElementsCreation();
        }

        ScpEntitySelector.ClearSelection(ESelectionType.NORMAL);
        isCreatingSubElement = true;
    }

    public void CancelSubElementsCreation()
    {
        segmentTool.CancelEntityCreation();
        designItemSpawnerTool.CancelEntityCreation();
        // simpleColumnTool can be null because SetupTool returns early on a null tool; the other
        // calls expect their tools to be set.
        simpleColumnTool?.CancelEntityCreation();
        linkedColumnTool.CancelLinkedColumnCreation();
        chainedColumnTool.CancelLinkedColumnCreation();
        surfaceObjectTool.CancelSurfaceObjectCreation();
    }

    public void EndCreatingSubElement()
    {
        isCreatingSubElement = false;
    }

    public void OnSubEntityCreated(int entityID)
    {
        // Looks the new entity up by ID and adds it to the instance list that matches its type; an
        // unknown ID or an unmatched type is ignored.
        IScpEntity entity = ScpEntityManager.GetEntity(entityID);
        if (entity == null)
        {
            return;
        }

        if (entity is Scp3DSegment)
        {
            compositeDesignInstance.AddSubSegment(entity as ScpCompositeSegment);
        }
        else if (entity is ScpDesignSpawner)
        {
            compositeDesignInstance.AddSubDesignSpawner(entity as ScpDesignSpawner);
        }
        else if (entity is ScpSimpleColumn)
        {
            compositeDesignInstance.AddSubSimpleColumn(entity as ScpSimpleColumn);
        }
        else if (entity is ScpChainedColumn)
        {
            compositeDesignInstance.AddSubChainedColumn(entity as ScpChainedColumn);
        }
        else if (entity is ScpLinkedColumn)
        {
            compositeDesignInstance.AddSubLinkedColumn(entity as ScpLinkedColumn);
        }
        else if (entity is ScpSurfaceObject)
        {
            compositeDesignInstance.AddSubSurfaceObject(entity as ScpSurfaceObject);
        }
    }

    public void OnSubEntityDeleted(int entityID)
    {
        // The entity must still be in the registry when this callback runs; if the lookup returns
        // null, nothing is removed from the instance.
        IScpEntity entity = ScpEntityManager.GetEntity(entityID);
        if (entity == null)
        {
            return;
        }

        if (entity is Scp3DSegment)
        {
            compositeDesignInstance.RemoveSubSegment(entity as ScpCompositeSegment);
        }
        else if (entity is ScpDesignSpawner)
        {
            compositeDesignInstance.RemoveSubDesignSpawner(entity as ScpDesignSpawner);
        }
        else if (entity is ScpSimpleColumn)
        {
            compositeDesignInstance.RemoveSubSimpleColumn(entity as ScpSimpleColumn);
        }
        else if (entity is ScpChainedColumn)
        {
            compositeDesignInstance.RemoveSubChainedColumn(entity as ScpChainedColumn);
        }
        else if (entity is ScpLinkedColumn)
        {
            compositeDesignInstance.RemoveSubLinkedColumn(entity as ScpLinkedColumn);
        }
        else if (entity is ScpSurfaceObject)
        {
            compositeDesignInstance.RemoveSubSurfaceObject(entity as ScpSurfaceObject);
        }
    }

    //Spawns a composite design instance and register it in the composite tool
    public void SpawnCompositeDesignInstance(ScpCompositeDesignKeyInfos compositeDesign)
    {
        // Without a composite design tool, returns before the current instance is touched.
        ScpCompositeDesignTool compositeDesignTool = ScpToolManager.GetRef()?.GetToolOfType(EToolName.COMPOSITE_DESIGN) as ScpCompositeDesignTool;
        if (compositeDesignTool == null)
        {
            Log.Warning("No composite design tool found");
            return;
        }

        // Deleting the old instance saves its edits into its design first, so switching designs
        // keeps those edits in the library data until the next SaveLib.
        DeleteCompositeDesignInstance();

        compositeDesignInstance = compositeDesignTool.InstantiateCompositeDesign(compositeDesign, compositeDesignInstanceParentEntity, true);

        // Reruns tool setup so the params point at the new instance and the tools register its
        // existing sub-entities.
        SetupTools();

        // Builds the composite editor hierarchy for the new instance, then refreshes the hierarchy
        // UI.
        ScpHierarchyManager.GetRef()?.CreateHierarchyOfType(compositeDesignInstance, EHierarchyType.COMPOSITE_EDITOR);
        ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
    }

    public void DeleteCompositeDesignInstance()
    {
        if (compositeDesignInstance == null)
        {
            return;
        }

        ScpCompositeDesignTool compositeDesignTool = ScpToolManager.GetRef()?.GetToolOfType(EToolName.COMPOSITE_DESIGN) as ScpCompositeDesignTool;
        // Without the tool, the instance is neither saved nor cleared.
        if (compositeDesignTool == null)
        {
            Log.Warning("No composite design tool found");
            return;
        }

        compositeDesignInstance.SaveInstanceToCompositeDesign();

        compositeDesignTool.DeleteCompositeDesignInstance(compositeDesignInstance);
        // Setting the field to null makes later calls return early.
        compositeDesignInstance = null;
    }

    //Tools setup

    private void SetupSegmentTool(ScpCompositeSegmentTool segmentTool)
    {
        // The reference is stored even without an instance, so the add button and the cancel path
        // can reach the tool.
        this.segmentTool = segmentTool;

        if (compositeDesignInstance == null)
        {
            return;
        }

        SetupSegmentToolInput(segmentTool);
    }

    private void SetupSegmentToolInput(ScpCompositeSegmentTool segmentTool)
    {

    }

    private void SetupDesignSpawnerTool(ScpDesignSpawnerTool designSpawnerTool)
    {
        // One method serves both spawner tools; the runtime type decides which field is set.
        if (designSpawnerTool is ScpCompositeDesignSpawnerTool)
        {
            compositeDesignSpawnerTool = designSpawnerTool as ScpCompositeDesignSpawnerTool;
        }
        else
        {
            designItemSpawnerTool = designSpawnerTool as ScpDesignItemSpawnerTool;
        }

        if (compositeDesignInstance == null)
        {
            return;
        }

        List<ScpDesignSpawner> designSpawners = compositeDesignInstance.GetSubDesignSpawners();
        // The list is copied into a List<IScpEntity> because List<ScpDesignSpawner> does not
        // convert to it directly; both spawner tools receive the same full list of sub design
        // spawners.
        designSpawnerTool.RegisterEntities(new List<IScpEntity>(designSpawners));

        SetupDesignSpawnerToolInput(designSpawnerTool);
    }

    private void SetupDesignSpawnerToolInput(ScpDesignSpawnerTool designSpawnerTool)
    {

    }

    private void SetupSimpleColumnTool(ScpSimpleColumnTool simpleColumnTool)
    {
        this.simpleColumnTool = simpleColumnTool;

        if (compositeDesignInstance == null)
        {
            return;
        }

        List<ScpSimpleColumn> simpleColumns = compositeDesignInstance.GetSubSimpleColumns();
        // The instance's existing simple columns are registered with the tool, copied into a
        // List<IScpEntity> for the same reason as the spawners.
        simpleColumnTool.RegisterEntities(new List<IScpEntity>(simpleColumns));

        SetupSimpleColumnToolInput(simpleColumnTool);
    }

    private void SetupSimpleColumnToolInput(ScpSimpleColumnTool simpleColumnTool)
    {

    }

    private void SetupLinkedColumnTool(ScpLinkedColumnTool linkedColumnTool)
    {
        this.linkedColumnTool = linkedColumnTool;

        if (compositeDesignInstance == null)
        {
            return;
        }

        List<ScpLinkedColumn> linkedColumns = compositeDesignInstance.GetSubLinkedColumns();
        // The instance's existing linked columns are registered with the tool.
        linkedColumnTool.RegisterEntities(new List<IScpEntity>(linkedColumns));

        SetupLinkedColumnToolInput(linkedColumnTool);
    }

    private void SetupLinkedColumnToolInput(ScpLinkedColumnTool linkedColumnTool)
    {

    }

    private void SetupChainedColumnTool(ScpChainedColumnTool chainedColumnTool)
    {
        this.chainedColumnTool = chainedColumnTool;

        if (compositeDesignInstance == null)
        {
            return;
        }

        List<ScpChainedColumn> chainedColumns = compositeDesignInstance.GetSubChainedColumns();
        // The instance's existing chained columns are registered with the tool.
        chainedColumnTool.RegisterEntities(new List<IScpEntity>(chainedColumns));

        SetupChainedColumnToolInput(chainedColumnTool);
    }

    private void SetupChainedColumnToolInput(ScpChainedColumnTool chainedColumnTool)
    {

    }

    private void SetupSurfaceObjectTool(ScpSurfaceObjectTool surfaceObjectTool)
    {
        this.surfaceObjectTool = surfaceObjectTool;

        if (compositeDesignInstance == null)
        {
            return;
        }

        List<ScpSurfaceObject> surfaceObjects = compositeDesignInstance.GetSubSurfaceObjects();
        // The instance's existing surface objects are registered with the tool.
        surfaceObjectTool.RegisterEntities(new List<IScpEntity>(surfaceObjects));

        SetupSurfaceObjectToolInput(surfaceObjectTool);
    }

    private void SetupSurfaceObjectToolInput(ScpSurfaceObjectTool surfaceObjectTool)
    {

    }

    //-----------------------------------------
    #endregion
}
