/*
 * Wires the save-level panel's Save, Load and Export buttons to the level manager, after
 * refreshing and saving the material library. Initialize first updates and saves the library, then
 * runs base set-up, then binds the buttons. Export asks for a destination folder and passes it on
 * only when one was chosen.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpSaveLevelDisplayer : ScpUIDisplayer
{
    private Button saveButton;
    private Button loadButton;
    private Button exportButton;
    /// <summary>
    /// Each of these names a parent element that holds its own child button named BUTTON_NAME, so
    /// the three buttons share one inner name and are told apart by parent.
    /// </summary>
    private const string SAVE_BUTTON_PARENT_NAME = "Button_Save";
    private const string LOAD_BUTTON_PARENT_NAME = "Button_Load";
    private const string EXPORT_BUTTON_PARENT_NAME = "Button_Export";
    private const string BUTTON_NAME = "Tool_Button";

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.SAVE_LEVEL);
    }

    public override void Initialize()
    {
        // The material library is updated and written before the panel binds its buttons.
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        materialLib.UpdateMaterialLib();
        materialLib.SaveLib();
        base.Initialize();
        SetupButtons();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();
    }

    private void SetupButtons()
    {
        // Each lookup first finds the named parent, then queries its Tool_Button child.
        saveButton = FindVisualElement(SAVE_BUTTON_PARENT_NAME).Q<Button>(BUTTON_NAME);
        loadButton = FindVisualElement(LOAD_BUTTON_PARENT_NAME).Q<Button>(BUTTON_NAME);
        exportButton = FindVisualElement(EXPORT_BUTTON_PARENT_NAME).Q<Button>(BUTTON_NAME);
        saveButton.clicked += ScpLevelManager.SaveCurrentLevel;
        loadButton.clicked += ScpLevelManager.OpenLastSavedLevel;
        exportButton.clicked += OnExportButtonClicked;
    }

    private void OnExportButtonClicked()
    {
        // The folder picker opens at Application.dataPath with multi-select off, so at most the
        // first returned path is used.
        string[] paths = SFB.StandaloneFileBrowser.OpenFolderPanel("Export", Application.dataPath, false);
        // A cancelled dialog gives a null, empty or blank result, and nothing is exported.
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
        {
            return;
        }
        ScpLevelManager.ExportCurrentLevel(paths[0]);
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }
}
