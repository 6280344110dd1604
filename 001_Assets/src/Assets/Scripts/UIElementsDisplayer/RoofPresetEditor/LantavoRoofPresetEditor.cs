/*
 * Runs the roof preset editor screen: it wires a preset library list and an inspector under its
 * root, keeps the selected preset, and builds a preview roof from that preset. A pick in the
 * library goes to OnRoofPresetSelected, which hands the preset to both children and refreshes the
 * whole screen. Inspector edits also call RefreshUI through onRefreshUI, and every RefreshUI
 * deletes the preview and builds it again. The preview always uses the same 4 by 4 square base at
 * height 0 with one top segment at height 2. Save writes the roof preset library, and the
 * screenshot action writes a PNG at the selected preset's preview path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpRoofPresetEditor : ScpUIDisplayer
{
	/// <summary>
	/// Stays null until a preset is picked; it drives the preview and the screenshot path.
	/// </summary>
	private ScpRoofPreset? selectedRoofPreset = null;

	#region Prefabs
	[SerializeField]
	private VisualTreeAsset? roofPresetUIElementTemplate = null;
	#endregion

	/// <summary>
	/// At most one preview exists at a time; it is replaced on each refresh and deleted on Close.
	/// </summary>
	private ScpRoof? roofPreview = null;
	[SerializeField]
	private ScpScreenShotter? roofScreenshotter = null;

	#region UI References
	private Button? saveButton;
	private VisualElement? rootElement;

	private ScpRoofPresetLibraryUIDisplayer? roofLibraryUIDisplayer = null;
	private ScpRoofPresetInspector? roofPresetInspector = null;

	private const string ROOT_ELEMENT_NAME = "RoofPresetEditor";
	private const string SAVE_BUTTON_NAME = "SaveRoofPresetLib_Button";

	private const string STAIR_LIBRARY_UI_DISPLAYER_NAME = "RoofPresetLibrary";
	private const string STAIR_PRESET_INSPECTOR_NAME = "RoofPresetInspector";
	#endregion

	#region UI

	public override VisualElement[] GetVisualElementsToHide()
	{
		return new VisualElement[] { rootElement };
	}
	#endregion

	/// <summary>
	/// Unity calls OnValidate in the editor, and this sets the displayer type for this screen.
	/// </summary>
	public void OnValidate()
	{
		SetDisplayerType(EUIDisplayerType.ROOF_EDITOR);
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void FindUIReferences()
	{
		base.FindUIReferences();
		saveButton = FindVisualElement<Button>(SAVE_BUTTON_NAME);
		rootElement = FindVisualElement(ROOT_ELEMENT_NAME);

		// Both children are built here, and their callbacks are subscribed before their Initialize
		// runs.
		roofLibraryUIDisplayer = new ScpRoofPresetLibraryUIDisplayer(FindVisualElement(STAIR_LIBRARY_UI_DISPLAYER_NAME), roofPresetUIElementTemplate);
		roofLibraryUIDisplayer.onRoofPresetSelected += OnRoofPresetSelected;
		roofLibraryUIDisplayer.Initialize();

		roofPresetInspector = new ScpRoofPresetInspector(FindVisualElement(STAIR_PRESET_INSPECTOR_NAME));
		// Every inspector edit triggers a full refresh, which rebuilds the preview with the new
		// values.
		roofPresetInspector.onRefreshUI += RefreshUI;
		roofPresetInspector.onRetakeScreenshotButtonPressed += TakeScreenshot;
		roofPresetInspector.Initialize();
	}


	#region Bind UI

	protected override void BindInteractions()
	{
		base.BindInteractions();
		saveButton.clicked += SaveButtonClicked;
	}

	protected override void UnbindInteractions()
	{
		base.UnbindInteractions();
		saveButton.clicked -= SaveButtonClicked;
	}
	#endregion

	#region Close
	public override void Close()
	{
		// The preview roof is removed before the base close runs.
		DeleteRoofPreview();
		base.Close();
	}
	#endregion

	#region RefreshUI

	public override void RefreshUI()
	{
		base.RefreshUI();
		roofLibraryUIDisplayer.RefreshUI();
		roofPresetInspector.RefreshUI();
		// The preview is rebuilt on every refresh, even when the preset has not changed.
		CreateRoofFromPreset(selectedRoofPreset);
	}

	public void OnRoofPresetSelected(ScpRoofPreset roofPreset)
	{
		// The selection is stored and passed to both children before the refresh, so that the
		// refresh draws the new preset.
		this.selectedRoofPreset = roofPreset;
		roofLibraryUIDisplayer.SetSelectedRoofPreset(roofPreset);
		roofPresetInspector.SetSelectedRoofPreset(roofPreset);
		RefreshUI();
	}

	#endregion

	#region RoofPreview
	private void DeleteRoofPreview()
	{
		if (roofPreview != null)
		{
			roofPreview.Delete();
			roofPreview = null;
		}
	}

	private void CreateRoofFromPreset(ScpRoofPreset? preset)
	{
		// The old preview is deleted first; a null preset therefore leaves no preview at all.
		if (roofPreview != null)
		{
			DeleteRoofPreview();
		}
		if (preset == null)
		{
			return;
		}
		// The flag is set on the shared builder before the roof is created and is not reset here.
		TileMeshBuilder.GetRef().SetShouldReverseTriangles(true);
		ScpRoofCreationParams roofParams = GetRoofCreationParams(preset);
		roofPreview = ScpRoof.Create(null, null, roofParams);
	}

	private ScpRoofCreationParams GetRoofCreationParams(ScpRoofPreset roofPreset)
	{
		List<Scp3DSegment> surfaceSegs = CreateRoofBottomSegments();
		List<Scp3DSegment>? topSegs = CreateRoofTopSegments();

		// One zero is added for each bottom segment, so the four segments give [0, 0, 0, 0].
		List<float> penteValues = new List<float>();
		foreach (Scp3DSegment surfaceSeg in surfaceSegs)
		{
			penteValues.Add(0);
		}

		return new ScpRoofCreationParams(-1, surfaceSegs, topSegs, roofPreset, penteValues);
	}

	private List<Scp3DSegment> CreateRoofBottomSegments()
	{
		// Corners of a 4-unit square at height 0, listed in order around its edge.
		Vector3[] tilesPositions = {
			new(0, 0, 0),
			new(4, 0, 0),
			new(4, 0, 4),
			new(0, 0, 4)
		};

		List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
		foreach (Vector3 tilesPosition in tilesPositions)
		{
			ScpWorldPoint worldPoint = ScpWorldPoint.CreateWorld(null, tilesPosition);
			worldPoints.Add(worldPoint);
		}

		List<Scp3DSegment> segments = new List<Scp3DSegment>();
		for (int i = 0; i < worldPoints.Count; i++)
		{
			ScpWorldPoint worldPoint = worldPoints[i];
			// The modulo closes the loop: at i = 3 the next index is (3 + 1) % 4 = 0, so the last
			// segment runs from (0,0,4) back to (0,0,0).
			ScpWorldPoint nextWorldPoint = worldPoints[(i + 1) % worldPoints.Count];
			Scp3DSegment segment = Scp3DSegment.Create(null, worldPoint, nextWorldPoint);
			segments.Add(segment);
		}
		return segments;
	}

	private List<Scp3DSegment> CreateRoofTopSegments()
	{
		// The top segment runs from x = 1 to x = 3 at height 2 and z = 2, so it is centred over
		// the 4 by 4 base.
		ScpWorldPoint worldPoint0 = ScpWorldPoint.CreateWorld(null, new Vector3(1, 2, 2));
		ScpWorldPoint worldPoint1 = ScpWorldPoint.CreateWorld(null, new Vector3(3, 2, 2));
		Scp3DSegment s = Scp3DSegment.Create(null, worldPoint0, worldPoint1);
		List<Scp3DSegment> segments = new List<Scp3DSegment>();
		segments.Add(s);

		return segments;
	}

	#endregion

	#region Button events

	private void SaveButtonClicked()
	{
		ScpLibManager.GetLibOfType<ScpRoofPresetLib>().SaveLib();
	}

	private void TakeScreenshot()
	{
		// A preview exists only if it was built from a non-null selected preset, which is why
		// selectedRoofPreset can be read below.
		if (roofPreview == null)
		{
			return;
		}

		if (roofScreenshotter == null)
		{
			throw new System.Exception("Roof screenshotter is null");
		}
		// Example: a resources path "Roofs/Preview" becomes "Roofs/Preview.png" and then
		// "Assets/Resources/Roofs/Preview.png".
		string fullRelativeResourcesPathWithExtension = selectedRoofPreset.GetPreviewTexturePathFromResources() + ".png";
		string correspondingAssetsPath = "Assets/Resources/" + fullRelativeResourcesPathWithExtension;
		roofScreenshotter.CaptureScreenshot(correspondingAssetsPath, "Default", Vector2Int.one, new Vector2Int(400, 400), true, false);
		// Refreshes after the capture so the inspector reads the preview sprite again.
		RefreshUI();
	}

	#endregion
}
