/*
 * Export panel that shows the export folder, lets the user pick a new one in a native folder
 * dialog, and exports a level there. The path is kept per project: a new project selection loads
 * that project's last export path, and later changes are written back and saved. Clicking Export
 * asks the project-manager displayer for its selection. If that level is not the current one, it
 * is opened first and exported one frame later through a coroutine.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpExportUIDisplayer : ScpUIDisplayer {
    private const string DEFAULT_RELATIVE_EXPORT_PATH = "";

    private VisualElement rootElement;
    private Label exportPathLabel;
    private Button changeExportPathButton;
    private Button exportButton;
    
    private string exportPath = DEFAULT_RELATIVE_EXPORT_PATH;
    
    private ScpLevelKeyInfos _selectedProject;

    #region Contants

    private const string ROOT_ELEMENT_NAME = "ExportSection";
    private const string EXPORT_PATH_LABEL_NAME = "ExportPath_Label";
    private const string CHANGE_EXPORT_PATH_BUTTON_NAME = "ChangeExportPath_Button";
    private const string EXPORT_BUTTON_NAME = "Export_Button";

    #endregion

    public override VisualElement[] GetVisualElementsToHide() { 
        return new VisualElement[]{rootElement}; }
    public string GetExportPath() { 
        // A null or empty path is replaced with Application.dataPath combined with the default
        // relative path, and that result is stored.
        if (string.IsNullOrEmpty(exportPath)) {
            exportPath = Path.Combine(Application.dataPath, DEFAULT_RELATIVE_EXPORT_PATH);
        }
        return exportPath; 
    }
    public void SetExportPath(string newExportPath) {
        exportPath = newExportPath;
        // The path is written to the project record and saved only while a project is selected;
        // otherwise it lives only in this displayer.
        if (_selectedProject != null) {
            _selectedProject.SetLastExportPath(exportPath);
            ScpSaveManager.SaveLevel(_selectedProject);
        }
        RefreshUI();
    }
    
    public void OnValidate() {
        // Automatically set the correct displayer type in the OnValidate method so you don't need to do it manually.
        // You don't need to do this normally, this is a special case
        SetDisplayerType(EUIDisplayerType.EXPORT);
    }

    public override void Initialize() {
        base.Initialize();
        
    }

    public override void FindUIReferences() {
        base.FindUIReferences();
        rootElement = FindVisualElement(ROOT_ELEMENT_NAME);
        exportPathLabel = FindVisualElement<Label>(EXPORT_PATH_LABEL_NAME);
        changeExportPathButton = FindVisualElement<Button>(CHANGE_EXPORT_PATH_BUTTON_NAME);
        exportButton = FindVisualElement<Button>(EXPORT_BUTTON_NAME);
    }

    protected override void BindInteractions() {
        base.BindInteractions();
        
        exportButton.clicked += OnExportButtonClicked;
        changeExportPathButton.clicked += OnChangeExportPathButtonClicked;
    }
    
    protected override void UnbindInteractions() {
        base.UnbindInteractions();
        
        exportButton.clicked -= OnExportButtonClicked;
        changeExportPathButton.clicked -= OnChangeExportPathButtonClicked;
    }
    
    public override void RefreshUI() {
        base.RefreshUI();
        // Reads the path through GetExportPath, so the label shows the stored fallback when no
        // path was set.
        exportPathLabel.text = "Path: " + GetExportPath();
    }

    private void OnExportButtonClicked() {

        // Takes the first FILE_MANAGER displayer that is a project manager; the project to export
        // is read from it at click time, not from _selectedProject.
        ScpProjectManagerUIDisplayer projectManager = 
            ScpUIManager.GetRef().GetDisplayersOfType(EUIDisplayerType.FILE_MANAGER).Find(displayer => displayer is ScpProjectManagerUIDisplayer) as ScpProjectManagerUIDisplayer;
            
        if (projectManager == null) {
            Debug.LogError("Project Manager UIDisplayer not found.");
            return;
        }

        // Get the currently selected project from the Project Manager
        ScpLevelKeyInfos selectedProject = projectManager.GetSelectedProject();
        
        if (selectedProject == null) {
            Debug.LogError("No project selected for export.");
            return;
        }

        // Check if the selected project is already opened
        if (ScpLevelManager.GetCurrentLevelName() != selectedProject.GetLevelName()) {
            // Checks whether the level is already open by comparing level names only; when it is
            // not, the export is deferred to the coroutine after OpenLevel.
            ScpLevelManager.OpenLevel(selectedProject);
            // Wait until the next frame to make sure the level is fully loaded
            StartCoroutine(ExportCurrentLevelNextFrame());
        } else {
            // The selected level is already current, so it is exported right away.
            ExportCurrentLevel();
        }
    }

    private void OnChangeExportPathButtonClicked() {
        // Opens a single-select folder dialog that starts at the current export path; a cancelled
        // dialog returns no paths and leaves the export path unchanged.
        string[] paths = SFB.StandaloneFileBrowser.OpenFolderPanel("Open File", GetExportPath(), false);
        if (paths == null || paths.Length == 0) {
            return;
        }
        string newPath = paths[0];
        // An empty first path is ignored, keeping the previous export path.
        if (!string.IsNullOrEmpty(newPath)) {
            SetExportPath(newPath);
        }

    }

    public void OnSelectedProjectChanged(ScpLevelKeyInfos newSelectedProject) {
        // The project is stored first so that SetExportPath writes the loaded path back to that
        // same project and saves it. A null project leaves the current path in place, and later
        // path changes are then no longer saved.
        _selectedProject = newSelectedProject;
        if (_selectedProject != null) {
            SetExportPath(_selectedProject.GetLastExportPath());
        }
    }

    private IEnumerator ExportCurrentLevelNextFrame() {
        yield return null; // Wait for the next frame
        ExportCurrentLevel();
    }

    private void ExportCurrentLevel() { //Export current level
        // Goes through GetExportPath, so a missing path falls back to the default location.
        ScpLevelManager.ExportCurrentLevel(GetExportPath());
    }
    
    
}
