/*
 * Editor screen for browsing, creating and editing simple column presets, with a 3D preview.
 * selectedColumnPresetID decides which panel shows: -1 opens the library list, any other value
 * opens the properties panel. Every RefreshUI also rebuilds the preview. Clear3D deletes the
 * current column, destroys the children of parent3D and resets ScpEntityManager. Update3D then
 * builds a vertical segment currentColumnLength long and creates a column from the selected preset
 * on it. Setup, called from Awake, hooks up the displayer events, and Save writes the whole preset
 * library.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpSimpleColumnPresetEditor : ScpOpenable
{
  #region Editor Fields
  [Header("█ SCRIPT INITIALIZATION ███████████████████████")]
  [SerializeField] private ScpSimpleColumnPresetPropertiesDisplayer propertiesDisplayer;
  [SerializeField] private ScpSimpleColumnPresetLibDisplayer libDisplayer;

  [Header("█ UI VARIABLES █████████████████████████████████")]
  [SerializeField] private Button saveBtn;

  [Header("█ 3D Setup ███████████████████████████████")]
  [SerializeField] private Transform parent3D;
  [SerializeField] private Button regenerateBtn;
  [SerializeField] private TMP_InputField columnLengthInput;
  #endregion

  #region Script Fields
  private ScpSimpleColumn currentColumn;
  /// <summary>
  /// -1 means no preset is selected. The UI, the preview and the length input all branch on this
  /// value.
  /// </summary>
  private int selectedColumnPresetID = -1;

  /// <summary>
  /// Preview length, starting at 10. It is kept when the selection changes.
  /// </summary>
  private float currentColumnLength = 10;
  #endregion
  #region Awake & Initialization


  protected override void Awake()
  {
    Setup();

    base.Awake();
  }
  public override void Open()
  {
    base.Open();

    RefreshUI();
  }
  public override void Close()
  {
    // Clears the preview only while the screen is open.
    if (GetIsOpen())
      Clear3D();

    base.Close();
  }

  #region Initialization
  public void Setup()
  {
    ScpEntityManager.Reset();

    SetupPropertiesDisplayer();
    SetupLibDisplayer();

    saveBtn.onClick.AddListener(Save);
    // Rebuilds only the preview and leaves the panels as they are. Because the seed is set to -1
    // in Update3D, each rebuild can give a different layout.
    regenerateBtn.onClick.AddListener(Update3D);
    columnLengthInput.onEndEdit.AddListener(OnColumnLengthInputEndEdit);
  }

  private void SetupPropertiesDisplayer()
  {
    propertiesDisplayer.Setup();

    propertiesDisplayer.onBackBtnClicked += UnSelect;
    propertiesDisplayer.onRefreshUI += RefreshUI;
  }
  private void SetupLibDisplayer()
  {
    libDisplayer.Setup();

    libDisplayer.onElementSelected += Select;
    libDisplayer.onCreateElementPressed += CreateNewColumnPreset;
  }
  #endregion

  #endregion
  #region Input Callbacks
  /// <summary>
  /// Ignored when nothing is selected or when the text does not parse. float.TryParse uses the
  /// current culture, so the decimal separator depends on the system locale. Zero and negative
  /// values are accepted. For example, "12.5" sets the length to 12.5 and triggers a full refresh.
  /// </summary>
  public void OnColumnLengthInputEndEdit(string value)
  {
    if (selectedColumnPresetID == -1)
      return;

    float newColumnLength;
    if (!float.TryParse(value, out newColumnLength))
      return;

    currentColumnLength = newColumnLength;

    RefreshUI();
  }
  #endregion
  #region Column Preset Methods

  public void CreateNewColumnPreset()
  {
    ScpSimpleColumnPresetLib simpleColumnPresetLib = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>();

    // For example, if the library's max ID is 4, the new preset gets ID 5. It stays unsaved until
    // Save is called.
    int newColumnPresetID = simpleColumnPresetLib.GetMaxID() + 1;

    // Create a new column preset at the end if the list and select it
    ScpSimpleColumnPreset newColumnPreset = new ScpSimpleColumnPreset(newColumnPresetID, "New Column Preset", "New Column Preset Description", new List<int>(), ERotationMode.FIXED, 0, 0, EColumnDimensionsMode.FREE, new Vector2(0.5f, 0.5f), new Vector2(1.5f, 1.5f), new List<ScpColumnElementPreset>());

    simpleColumnPresetLib.AddLibElement(newColumnPreset);

    Select(newColumnPresetID);
  }
  public void Save()
  {
    // Writes the whole preset library, not just the selected preset.
    ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().SaveLib();
  }
  #endregion

  #region UI Methods
  public void RefreshUI()
  {
    if (selectedColumnPresetID == -1)
    {
      propertiesDisplayer.Close();
      libDisplayer.Open();

      libDisplayer.RefreshUI();
    }
    else
    {
      libDisplayer.Close();
      propertiesDisplayer.Open();

      propertiesDisplayer.RefreshUI();
    }

    Update3D();
  }


  /// <summary>
  /// The lookup result is not checked. An unknown ID passes null to the properties panel, and
  /// Update3D then returns early without building anything.
  /// </summary>
  public void Select(int id)
  {
    selectedColumnPresetID = id;

    ScpSimpleColumnPresetLib libOfType = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>();

    ScpSimpleColumnPreset columnPreset = libOfType.GetLibElementByID(selectedColumnPresetID) as ScpSimpleColumnPreset;

    propertiesDisplayer.SetSelectedColumnPreset(columnPreset);
    RefreshUI();
  }

  public void UnSelect()
  {
    selectedColumnPresetID = -1;
    propertiesDisplayer.SetSelectedColumnPreset(null);

    RefreshUI();
  }
  #endregion

  #region 3D Methods
  /// <summary>
  /// Unity's Destroy is deferred to the end of the frame. The children are therefore still there
  /// for the rest of this frame, and removing them does not change the set this loop walks.
  /// </summary>
  public void Clear3D()
  {
    currentColumn?.Delete();

    foreach (Transform child in parent3D) // Destroy all other children to be sure if some have been added manually
      Destroy(child.gameObject);

    ScpEntityManager.Reset();
  }
  public void Update3D()
  {
    Clear3D();

    // The length input and the regenerate button are shown only while a preset is selected.
    columnLengthInput.gameObject.SetActive(selectedColumnPresetID != -1);
    regenerateBtn.gameObject.SetActive(selectedColumnPresetID != -1);

    if (selectedColumnPresetID == -1)
      return;

    // Writes the stored length back into the input, which replaces any text that failed to parse.
    columnLengthInput.text = currentColumnLength.ToString();

    ScpSimpleColumnPreset simpleColumnPreset = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>()?.GetLibElementByID(selectedColumnPresetID) as ScpSimpleColumnPreset;

    if (simpleColumnPreset == null)
      return;

    // parent3D must carry an ScpMBEntity. It is passed as both entity arguments of each anchor
    // point.
    ScpMBEntity editorElementEntity = parent3D.GetComponent<ScpMBEntity>();

    ScpWorldPoint anchorPoint1 = ScpWorldPoint.CreateLocal(Vector3.zero, editorElementEntity,
      editorElementEntity);
    // Both points are local to parent3D. With length 10, the segment runs from (0,0,0) to
    // (0,10,0).
    ScpWorldPoint anchorPoint2 = ScpWorldPoint.CreateLocal(Vector3.up * currentColumnLength, editorElementEntity,
      editorElementEntity);
    Scp3DSegment columnSegment = Scp3DSegment.Create(null, anchorPoint1, anchorPoint2, null);

    // In FULL_LENGTH mode, ScpColumnElementInstance halves the space taken by end elements.
    currentColumn = ScpSimpleColumn.Create(null, editorElementEntity, simpleColumnPreset, columnSegment,
      0, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0,
      EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, true);

    currentColumn.SetGenerationSeed(-1); // Random seed

    CameraController.GetRef(ECameraMode.PERSPECTIVE).FocusOnObject(parent3D.gameObject, false);
  }
  #endregion
}
