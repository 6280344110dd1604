/*
 * Runs the editor screen where a composite design from the library is loaded into a fresh level,
 * edited with tools, saved back, and photographed for its preview images. Picking a design in the
 * library panel resets the entities and builds a new level and tool set. It then rebuilds two
 * hidden example walls, instantiates the design and hands its sub-elements to each editing tool.
 * Entities that those tools create or delete are routed by type into the live instance, which
 * keeps it in step with what the user builds. The save button writes the instance back to its
 * design and saves the library, and the inspector's buttons start coroutines that write preview
 * images under Assets/Resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using ByteCobra.Logging;
using Bribetor;

public class ScpCompositeDesignEditor : ScpUIDisplayer {
	/// <summary>
	/// Cached singleton, filled lazily by GetRef.
	/// </summary>
	private static ScpCompositeDesignEditor _instance;
	/// <summary>
	/// Set only by OnCompositeDesignSelected. While it is null, RefreshUI keeps the toolbar and
	/// inspector hidden. Both screenshot coroutines build their file paths from it.
	/// </summary>
	private ScpCompositeDesignKeyInfos selectedCompositeDesign;

	[SerializeField] private VisualTreeAsset compositeDesignUIElementTemplate;
	[SerializeField] private VisualTreeAsset compositeDesignToolBarBtnTemplate;
	
	/// <summary>
	/// The live, editable instance of the selected design. CreateCompositeDesignInstance assigns
	/// it, and DeleteCompositeDesignInstance deletes it and sets it back to null.
	/// </summary>
	private ScpCompositeDesignInstance _compositeDesignInstance;
	
	/// <summary>
	/// Captures the design itself. The door and window shotters capture an opening of the design
	/// placed on the matching example wall.
	/// </summary>
	[SerializeField] private ScpScreenShotter compositeDesignScreenshotter;
	[SerializeField] private ScpScreenShotter doorScreenShotter;
	[SerializeField] private ScpScreenShotter windowScreenShotter;
	
	/// <summary>
	/// Wall sizes are (length along x, height, thickness). A 0.8 wide door in a 1 long wall leaves
	/// 0.1 on each side, and its height of 1.5 leaves 0.1 above it.
	/// </summary>
	private Vector3 doorWallSize = new Vector3(1f, 1.6f, 0.6f);
	private Vector2 doorSize = new Vector2(0.8f, 1.5f);
	
	/// <summary>
	/// A 1.4 by 1 window in a 1.6 by 1.2 wall leaves 0.1 of padding on every side.
	/// </summary>
	private Vector3 windowWallSize = new Vector3(1.6f, 1.2f, 0.6f);
	private Vector2 windowSize = new Vector2(1.4f, 1f);
	
	/// <summary>
	/// Example walls and their openings are shifted 10 units along x, while the composite
	/// screenshot places the design at the world origin.
	/// </summary>
	private Vector3 wallOffset = new Vector3(10, 0, 0);
	
	/// <summary>
	/// Rebuilt on each selection and kept inactive except while their own screenshot is being
	/// taken.
	/// </summary>
	private ScpWall doorWall;
	private ScpWall windowWall;
	
	private Button saveButton;
	
	private ScpCompositeDesignLibraryUIDisplayer compositeDesignLibraryUIDisplayer;
	private ScpCompositeDesignInspector compositeDesignPresetInspector;
	
	private ScpCompositeToolBarDisplayer compositeDesignToolBarDisplayer;

	private const string ROOT_ELEMENT_NAME = "CompositeDesignEditor";
	
	private const string SAVE_BUTTON_NAME = "SaveCompositeDesignLib_Button";
	
	private const string COMPOSITE_DESIGN_LIBRARY_UI_DISPLAYER_NAME = "CompositeDesignLibrary";
	
	private const string COMPOSITE_DESIGN_PRESET_INSPECTOR_NAME = "CompositeDesignInspector";
	
	private const string COMPOSITE_DESGIN_TOOLBAR_NAME = "CompositeDesignToolBar";

	/// <summary>
	/// Searches the scene only when the cache is null, and returns null if the scene has no editor.
	/// </summary>
	public static ScpCompositeDesignEditor GetRef() {
		if (_instance == null) {
			_instance = FindObjectOfType<ScpCompositeDesignEditor>();
		}
		
		return _instance;
	}

	public override string GetRootVisualElementName() {
		return ROOT_ELEMENT_NAME;
	}

	/// <summary>
	/// Hiding the root hides every child panel with it.
	/// </summary>
	public override VisualElement[] GetVisualElementsToHide() {
		return new[] { rootVisualElement };
	}

	public ScpCompositeDesignInstance GetCompositeDesignInstance() {
		return _compositeDesignInstance;
	}

	/// <summary>
	/// Runs in the Unity editor whenever serialized values change, so the displayer type stays
	/// COMPOSITE_DESIGN_EDITOR.
	/// </summary>
	public void OnValidate() {
		SetDisplayerType(EUIDisplayerType.COMPOSITE_DESIGN_EDITOR);
	}

	public override void Initialize() {
		base.Initialize();
		
		// Tools that don't exist yet are skipped by SetupTool. OnCompositeDesignSelected runs this
		// again after it recreates the tools.
		SetupTools();
	}

	/// <summary>
	/// Builds the library, inspector and toolbar panels from named child elements. A library
	/// selection goes to OnCompositeDesignSelected, and refresh requests from the inspector and
	/// toolbar come back to RefreshUI, so a refresh always covers all three panels.
	/// </summary>
	public override void FindUIReferences() {
		base.FindUIReferences();

		saveButton = FindVisualElement<Button>(SAVE_BUTTON_NAME);
		
		compositeDesignLibraryUIDisplayer = new ScpCompositeDesignLibraryUIDisplayer(FindVisualElement(COMPOSITE_DESIGN_LIBRARY_UI_DISPLAYER_NAME), compositeDesignUIElementTemplate);
		compositeDesignLibraryUIDisplayer.onCompositeDesignSelected += OnCompositeDesignSelected;
		compositeDesignLibraryUIDisplayer.Initialize();
		
		compositeDesignPresetInspector = new ScpCompositeDesignInspector(FindVisualElement(COMPOSITE_DESIGN_PRESET_INSPECTOR_NAME));
		compositeDesignPresetInspector.onRefreshUI += RefreshUI;
		compositeDesignPresetInspector.onRetakeScreenshotButtonPressed += TakeCompositeDesignScreenshot;
		// A window retake passes true, a door retake false.
		compositeDesignPresetInspector.onRetakeWindowScreenshotButtonPressed += () => {
			TakeOpeningScreenshot(true);
		};
		compositeDesignPresetInspector.onRetakeDoorScreenshotButtonPressed += () => {
			TakeOpeningScreenshot(false);
		};
		compositeDesignPresetInspector.Initialize();
		
		compositeDesignToolBarDisplayer = new ScpCompositeToolBarDisplayer(FindVisualElement(COMPOSITE_DESGIN_TOOLBAR_NAME), compositeDesignToolBarBtnTemplate);
		compositeDesignToolBarDisplayer.onRefreshUI += RefreshUI;
		compositeDesignToolBarDisplayer.Initialize();
	}

	protected override void BindInteractions() {
		base.BindInteractions();
		
		saveButton.clicked += SaveButtonClicked;
	}

	protected override void UnbindInteractions() {
		base.UnbindInteractions();
		
		saveButton.clicked -= SaveButtonClicked;
	}
	
	
	public override void Close() {
		// Removes the preview instance and the example walls before the screen closes.
		DeleteCompositeDesignInstance();
		base.Close();
	}

	/// <summary>
	/// The toolbar and inspector are shown only while a design is selected, but all three panels
	/// are refreshed either way.
	/// </summary>
	public override void RefreshUI() {
		base.RefreshUI();

		if (selectedCompositeDesign != null) {
			compositeDesignToolBarDisplayer.Show();
			compositeDesignPresetInspector.Show();
		} else {
			compositeDesignToolBarDisplayer.Hide();
			compositeDesignPresetInspector.Hide();
		}
		
		compositeDesignLibraryUIDisplayer.RefreshUI();
		compositeDesignPresetInspector.RefreshUI();
		compositeDesignToolBarDisplayer.RefreshUI();
	}

	/// <summary>
	/// Wipes the entity registry and opens a new level named after the design plus " Level". Tools
	/// are then rebuilt by the tool manager component on this GameObject and subscribed again.
	/// </summary>
	public void OnCompositeDesignSelected(ScpCompositeDesignKeyInfos compositeDesignKeyInfos) {
		ScpEntityManager.Reset();
		
		ScpLevelManager.CreateLevel(compositeDesignKeyInfos.GetCompositeDesignName() + " Level");
		GetComponent<ScpCompositeDesignEditorToolManager>().CreateTools();
		SetupTools();
		
		// This also deletes the example walls, so it has to run before CreateExampleWalls, or the
		// new walls would be deleted.
		DeleteCompositeDesignInstance();
		CreateExampleWalls();

		// The selection is stored and passed to both panels before the instance is built, and
		// RefreshUI runs last.
		selectedCompositeDesign = compositeDesignKeyInfos;
		compositeDesignLibraryUIDisplayer.SetSelectedCompositeDesign(compositeDesignKeyInfos);
		compositeDesignPresetInspector.SetSelectedCompositeDesign(compositeDesignKeyInfos);

		CreateCompositeDesignInstance(compositeDesignKeyInfos);
		RefreshUI();
	}
	
	/// <summary>
	/// Subscribes to the five editing tools. The COMPOSITE_DESIGN tool is only used to instantiate
	/// the design.
	/// </summary>
	private void SetupTools() {
		SetupTool(EToolName.COMPOSITE_SEGMENT);
		SetupTool(EToolName.COMPOSITE_DESIGN_COLUMN);
		SetupTool(EToolName.SURFACE);
		SetupTool(EToolName.DESIGN_ITEM_SPAWNER);
		SetupTool(EToolName.COMPOSITE_DESIGN_SPAWNER);
	}

	/// <summary>
	/// A missing tool is skipped silently. Each tool found reports entity creation and deletion
	/// here, and is left INACTIVE so no tool starts out active.
	/// </summary>
	private void SetupTool(EToolName toolName) {
		ScpToolManager toolManager = ScpToolManager.GetRef();
		
		ScpTool tool = toolManager.GetToolOfType(toolName);
		
		if (tool == null) {
			return;
		}
		
		tool.onEntityCreated += OnEntityCreated;
		tool.onEntityDeleted += OnEntityDeleted;
		
		toolManager.ChangeToolState(tool, EToolState.INACTIVE);
	}

	/// <summary>
	/// Looks the entity up by ID and adds it to the instance list that matches its type; the first
	/// matching branch wins. A linked column also adds its columns A and B as simple columns. An
	/// unknown ID returns without refreshing, while an unmatched type still refreshes.
	/// </summary>
	private void OnEntityCreated(int entityID) {
		IScpEntity entity = ScpEntityManager.GetEntity(entityID);

		if (entity == null) {
			return;
		}

		if (entity is ScpCompositeSegment) {
			_compositeDesignInstance.AddSubSegment(entity as ScpCompositeSegment);
		} else if (entity is ScpDesignSpawner) {
			_compositeDesignInstance.AddSubDesignSpawner(entity as ScpDesignSpawner);
		} else if (entity is ScpSimpleColumn) {
			_compositeDesignInstance.AddSubSimpleColumn(entity as ScpSimpleColumn);
		} else if (entity is ScpChainedColumn) {
			_compositeDesignInstance.AddSubChainedColumn(entity as ScpChainedColumn);
		} else if (entity is ScpLinkedColumn) {
			_compositeDesignInstance.AddSubLinkedColumn(entity as ScpLinkedColumn);
			_compositeDesignInstance.AddSubSimpleColumn((entity as ScpLinkedColumn).GetColumnA());
			_compositeDesignInstance.AddSubSimpleColumn((entity as ScpLinkedColumn).GetColumnB());
		} else if (entity is ScpSurfaceObject) {
			_compositeDesignInstance.AddSubSurfaceObject(entity as ScpSurfaceObject);
		}
		
		RefreshUI();
	}

	/// <summary>
	/// Mirrors OnEntityCreated. The entity must still be found by ID, because if GetEntity returns
	/// null nothing is removed and the UI is not refreshed.
	/// </summary>
	private void OnEntityDeleted(int entityID) {
		IScpEntity entity = ScpEntityManager.GetEntity(entityID);

		if (entity == null) {
			return;
		}

		if (entity is ScpCompositeSegment) {
			_compositeDesignInstance.RemoveSubSegment(entity as ScpCompositeSegment);
		} else if (entity is ScpDesignSpawner) {
			_compositeDesignInstance.RemoveSubDesignSpawner(entity as ScpDesignSpawner);
		} else if (entity is ScpSimpleColumn) {
			_compositeDesignInstance.RemoveSubSimpleColumn(entity as ScpSimpleColumn);
		} else if (entity is ScpChainedColumn) {
			_compositeDesignInstance.RemoveSubChainedColumn(entity as ScpChainedColumn);
		} else if (entity is ScpLinkedColumn) {
			_compositeDesignInstance.RemoveSubLinkedColumn(entity as ScpLinkedColumn);
			_compositeDesignInstance.RemoveSubSimpleColumn((entity as ScpLinkedColumn).GetColumnA());
			_compositeDesignInstance.RemoveSubSimpleColumn((entity as ScpLinkedColumn).GetColumnB());
		} else if (entity is ScpSurfaceObject) {
			_compositeDesignInstance.RemoveSubSurfaceObject(entity as ScpSurfaceObject);
		}
		
		RefreshUI();
	}

	/// <summary>
	/// The example walls are deleted even when no instance exists.
	/// </summary>
	private void DeleteCompositeDesignInstance() {
		if (_compositeDesignInstance != null) {
			_compositeDesignInstance.Delete();
			_compositeDesignInstance = null;
		}
		
		DeleteExampleWalls();
	}

	/// <summary>
	/// Without the COMPOSITE_DESIGN tool it logs a warning and leaves any existing instance in
	/// place. A null design clears the old instance and leaves none. The tile mesh builder is
	/// switched to reversed triangles before the instance is built on the current building floor.
	/// </summary>
	private void CreateCompositeDesignInstance(ScpCompositeDesignKeyInfos compositeDesignKeyInfos) {
		
		ScpCompositeDesignTool tool =
			ScpToolManager.GetRef().GetToolOfType(EToolName.COMPOSITE_DESIGN) as ScpCompositeDesignTool;
		
		if (tool == null) {
			Log.Warning("No composite design tool found");
			return;
		}
		
		if (_compositeDesignInstance != null) {
			DeleteCompositeDesignInstance();
		}

		if (compositeDesignKeyInfos == null) {
			return;
		}
		
		TileMeshBuilder.GetRef().SetShouldReverseTriangles(true);

		_compositeDesignInstance =
			tool.InstantiateCompositeDesign(compositeDesignKeyInfos,
				ScpLevelManager.GetCurrentBuildingFloor(), true);
		
		// The tools get the instance's current sub-elements so they can edit them. The hierarchy
		// and UI managers are optional because of the null-conditional calls.
		RegisterPreviewSubElementsToTools(_compositeDesignInstance);
		
		ScpHierarchyManager.GetRef()?.CreateHierarchyOfType(_compositeDesignInstance, EHierarchyType.COMPOSITE_EDITOR);
		
		ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.LIBRARY);
	}
	
	/// <summary>
	/// For each of the five tools, copies the instance's current sub-element list into a new List
	/// of IScpEntity, registers it, and points the tool at the instance. Tools that are missing are
	/// skipped.
	/// </summary>
	private void RegisterPreviewSubElementsToTools(ScpCompositeDesignInstance compositeDesignInstance) {
		ScpToolManager toolManager = ScpToolManager.GetRef();
		
		ScpCompositeSegmentTool _compositeSegmentTool = toolManager.GetToolOfType(EToolName.COMPOSITE_SEGMENT) as ScpCompositeSegmentTool;
		_compositeSegmentTool?.RegisterEntities(new List<IScpEntity>(compositeDesignInstance.GetSubSegments()));
		_compositeSegmentTool?.SetCurrentCompositeDesignInstance(compositeDesignInstance);
		
		ScpCompositeDesignColumnTool _compositeColumnTool =
			toolManager.GetToolOfType(EToolName.COMPOSITE_DESIGN_COLUMN) as ScpCompositeDesignColumnTool;
		
		_compositeColumnTool?.RegisterEntities(new List<IScpEntity>(compositeDesignInstance.GetSubSimpleColumns()));
		_compositeColumnTool?.SetCurrentCompositeDesignInstance(compositeDesignInstance);
		
		ScpSurfaceObjectTool _compositeSurfaceObjectTool =
			toolManager.GetToolOfType(EToolName.SURFACE) as ScpSurfaceObjectTool;
		
		_compositeSurfaceObjectTool?.RegisterEntities(new List<IScpEntity>(compositeDesignInstance.GetSubSurfaceObjects()));
		_compositeSurfaceObjectTool?.SetCurrentCompositeDesignInstance(compositeDesignInstance);
		
		ScpDesignItemSpawnerTool _compositeDesignItemSpawnerTool =
			toolManager.GetToolOfType(EToolName.DESIGN_ITEM_SPAWNER) as ScpDesignItemSpawnerTool;
		
		_compositeDesignItemSpawnerTool?.RegisterEntities(new List<IScpEntity>(compositeDesignInstance.GetSubDesignItemSpawners()));
		_compositeDesignItemSpawnerTool?.SetCompositeDesignInstance(compositeDesignInstance);
		
		ScpCompositeDesignSpawnerTool _compositeDesignCompositeSpawnerTool =
			toolManager.GetToolOfType(EToolName.COMPOSITE_DESIGN_SPAWNER) as ScpCompositeDesignSpawnerTool;
		
		_compositeDesignCompositeSpawnerTool?.RegisterEntities(new List<IScpEntity>(compositeDesignInstance.GetSubCompositeDesignSpawners()));
		_compositeDesignCompositeSpawnerTool?.SetCompositeDesignInstance(compositeDesignInstance);
	}

	/// <summary>
	/// Writes the edited instance into its design, then saves the whole composite design library.
	/// With no instance it does nothing.
	/// </summary>
	private void SaveButtonClicked() {
		if (_compositeDesignInstance == null) {
			return;
		}
		
		_compositeDesignInstance.SaveInstanceToCompositeDesign();
		
		ScpLibManager.GetCompositeDesignLib().SaveLib();
	}

	private void TakeCompositeDesignScreenshot() {
		StartCoroutine(TakeCompositeDesignScreenshotCoroutine());
	}
	
	/// <summary>
	/// Moves the instance to the world origin with a local size of 2 on each axis and applies the
	/// change at once. It waits two end-of-frames before capturing. The file goes to
	/// "Assets/Resources/" plus the NORMAL preview path plus ".png", at 400 by 400.
	/// </summary>
	private IEnumerator TakeCompositeDesignScreenshotCoroutine() {
		if (_compositeDesignInstance == null) {
			yield break;
		}
	
		if (compositeDesignScreenshotter == null) {
			throw new System.Exception("Roof screenshotter is null");
		}
	
		_compositeDesignInstance.SetCurrentWorldCenter(Vector3.zero);
		_compositeDesignInstance.SetCurrentLocalSize(Vector3.one * 2);
		
		_compositeDesignInstance.InstantModify();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		string sceneName = selectedCompositeDesign.GetPreviewTexturePathFromRessources(ECompositeDesignPreviewType.NORMAL) +
		                   ".png";
		
		string path = "Assets/Resources/" + sceneName;
		
		compositeDesignScreenshotter.CaptureScreenshot(path,
			"Default", Vector2Int.one, new Vector2Int(400, 400), true, false);
		
		RefreshUI();
	}

	private void TakeOpeningScreenshot(bool isWindow) {
		StartCoroutine(TakeScreenShot(isWindow));
	}

	private void CreateExampleWalls() {
		doorWall = CreateExampleWall(doorWallSize);
		windowWall = CreateExampleWall(windowWallSize);
	}

	/// <summary>
	/// For the door wall the segment runs from (10,0,0) to (11,0,0), with 0.3 of thickness on each
	/// side and a height of 1.6. The default forward filling is used on both faces and the side
	/// filling on the edges. Link ports are created so an opening can attach, and the wall stays
	/// inactive until a screenshot.
	/// </summary>
	private ScpWall CreateExampleWall(Vector3 wallSize) {
		ScpWorldPoint pointA =
			ScpWorldPoint.CreateWorld(new Vector3(0, 0, 0) + wallOffset);
		ScpWorldPoint pointB =
			ScpWorldPoint.CreateWorld(new Vector3(wallSize.x, 0, 0) + wallOffset);

		Scp3DSegment wallSegment =
			Scp3DSegment.Create(null, pointA, pointB);

		ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
		
		ScpSurfaceFillingParam wallSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(ScpWallTool.DEFAULT_FORWARD_FILLING_PARAM_ID);
		ScpSurfaceFillingParam wallEdgeSurfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(ScpWallTool.DEFAULT_SIDE_FILLING_PARAM_ID);
		
		ScpWallParams wallParams = new ScpWallParams(0, wallSegment, wallSize.z / 2, wallSize.z / 2,
			wallSize.y, wallSurfaceFillingParam, wallSurfaceFillingParam, wallEdgeSurfaceFillingParam);

		ScpWall wall = ScpWall.Create(null, null, wallParams);

		wall.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
		
		wall.gameObject.SetActive(false);

		return wall;
	}

	private void DeleteExampleWalls() {
		if (doorWall != null) {
			doorWall.Delete();
		}
		
		if (windowWall != null) {
			windowWall.Delete();
		}
	}

	/// <summary>
	/// Shows only the wall that matches the shot and builds an opening of the selected design on
	/// it. Both of the opening's base points are linked to the wall's base-segment port, and two
	/// frames pass before the capture. The file goes to Assets/Resources at the DOOR or WINDOW
	/// preview path. Afterwards the opening is deleted and both walls are hidden again.
	/// </summary>
	private IEnumerator TakeScreenShot(bool isWindow) {
		ScpCompositeDesignKeyInfos compositeDesign = selectedCompositeDesign;

		if (compositeDesign == null) {
			Log.Error("No composite design selected", true);
		}
		
		doorWall.gameObject.SetActive(!isWindow);
		windowWall.gameObject.SetActive(isWindow);

		ScpSurfaceOpening opening =
			isWindow ? CreateWindowOnWall(compositeDesign) : CreateDoorOnWall(compositeDesign);
		
		ScpEntityLinkPort wallLink = (isWindow ? windowWall : doorWall).GetEntityLinksPort("wall_base_segment");
		ScpEntityLinkPort doorLinkA = (opening).GetEntityLinksPort("opening_base_segment_point_a");
		ScpEntityLinkPort doorLinkB = (opening).GetEntityLinksPort("opening_base_segment_point_b");

		ScpPortLinkerManager.TryLinkingPorts(wallLink, doorLinkA);
		ScpPortLinkerManager.TryLinkingPorts(wallLink, doorLinkB);

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		ECompositeDesignPreviewType previewType = isWindow
			? ECompositeDesignPreviewType.WINDOW
			: ECompositeDesignPreviewType.DOOR;
		
		string sceneName = compositeDesign.GetPreviewTexturePathFromRessources(previewType) + ".png";
		
		string path = "Assets/Resources/" + sceneName;
		
		(isWindow ? windowScreenShotter : doorScreenShotter).CaptureScreenshot(path,
			"Default", Vector2Int.one, new Vector2Int(400, 400), true, false);
		
		yield return new WaitForEndOfFrame();
		
		opening.Delete();
		doorWall.gameObject.SetActive(false);
		windowWall.gameObject.SetActive(false);
	}

	/// <summary>
	/// For a door, x runs from 0.1 to 0.9 (10.1 to 10.9 after the offset), it starts at floor
	/// level, and its height is 1.5.
	/// </summary>
	private ScpDoor CreateDoorOnWall(ScpCompositeDesignKeyInfos compositeDesignKeyInfos) {
		float minPosX = (doorWallSize.x - doorSize.x) / 2f;
		float maxPosX = minPosX + doorSize.x;
		float posY = 0f;

		float height = doorSize.y;

		ScpWorldPoint pointA =
			ScpWorldPoint.CreateWorld(new Vector3(minPosX, 0, 0) + wallOffset);
		ScpWorldPoint pointB =
			ScpWorldPoint.CreateWorld(new Vector3(maxPosX, 0, 0) + wallOffset);

		Scp3DSegment doorSegment =
			Scp3DSegment.Create(null, pointA, pointB);

		ScpDoor door = ScpSurfaceOpening.Create<ScpDoor>(null, null,
			doorWall, doorSegment, height, posY,
			compositeDesignKeyInfos);

		door.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

		return door;
	}

	/// <summary>
	/// For a window, the padding is 0.2 in each direction, so x runs from 0.1 to 1.5, the bottom
	/// sits at 0.1, and the top is at 1.1 inside the 1.2 high wall.
	/// </summary>
	private ScpWindow CreateWindowOnWall(ScpCompositeDesignKeyInfos compositeDesignKeyInfos) {
		float paddingWidth = windowWallSize.x - windowSize.x;
		float paddingHeight = windowWallSize.y - windowSize.y;

		float minPosX = paddingWidth / 2f;
		float maxPosX = minPosX + windowSize.x;

		float posY = paddingHeight / 2f;

		float height = windowSize.y;

		ScpWorldPoint pointA =
			ScpWorldPoint.CreateWorld(new Vector3(minPosX, 0, 0) + wallOffset);
		ScpWorldPoint pointB =
			ScpWorldPoint.CreateWorld(new Vector3(maxPosX, 0, 0) + wallOffset);

		Scp3DSegment windowSegment =
			Scp3DSegment.Create(null, pointA, pointB);

		ScpWindow window = ScpSurfaceOpening.Create<ScpWindow>(null, null,
			windowWall, windowSegment, height, posY,
			compositeDesignKeyInfos);

		window.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

		return window;
	}
}
