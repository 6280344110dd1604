/*
 * Runs the file manager panel, which lists saved projects as clickable rows and shows details for
 * one selected project. Through ScpSaveManager and ScpLevelManager, the user can create, rename,
 * open, reload or delete projects, and deleting needs a confirmation step. Most actions end in
 * SetSelectedProject or RefreshUI. SetSelectedProject stores the selection, hides the delete
 * confirmation, redraws when the selection is non-null and passes the selection to an export
 * displayer. RefreshUI rebuilds every row from ScpSaveManager.GetProjects each time, deleting the
 * old rows and cloning the row template per project. Each row is an ScpProjectUIElement whose
 * button calls back into SetSelectedProject.
 */
using BRIBETOR_FindingLaserFlow;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// HUD displayer that displays the User Interface on the Display UI.
/// </summary>
public class ScpProjectManagerUIDisplayer : ScpUIDisplayer
{
    #region UI Names

    /// <summary>
    /// This element is the only one shown and hidden by the base Open and Close, through
    /// GetVisualElementsToHide.
    /// </summary>
    private const string ROOT_ELEMENT_NAME = "TempProjectManager";

    private const string CLOSE_FILE_MANAGER_BUTTON_NAME = "CloseFileManager_Button";
    private const string OPEN_FILE_MANAGER_BUTTON_NAME = "OpenFileManager_Button";

    private const string PROJECT_NAME_GENERAL_BUTTON_NAME = "ProjectNameGeneral_Button";

    private const string PROJECT_HIERARCHY_SCROLL_VIEW_NAME = "ProjectHierarchy_ScrollView";

    private const string CREATE_PROJECT_BUTTON_NAME = "CreateProject_Button";
    private const string REFRESH_PROJECT_HIERARCHY_BUTTON_NAME = "RefreshProjectHierarchy_Button";

    private const string PROJECT_DETAILS_CONTAINER_NAME = "ProjectDetails_Container";
    private const string PROJECT_NAME_LABEL_NAME = "ProjectName_Label";
    private const string PROJECT_PREVIEW_IMAGE_NAME = "ProjectPreview_Image";
    private const string PROJECT_NAME_INPUT_PARENT_NAME = "ProjectName_InputParent";
    /// <summary>
    /// The text field is looked up by this generic name inside its own parent container, so the
    /// parent is found first.
    /// </summary>
    protected const string INPUT_FIELD_NAME = "TextField";
    private const string LAST_SAVE_DATE_LABEL_NAME = "LastSaveDate_Label";
    private const string OPEN_PROJECT_BUTTON_NAME = "OpenProject_Button";
    private const string DELETE_PROJECT_BUTTON_NAME = "DeleteProject_Button";
    private const string DELETE_VALIDATION_CONTAINER_NAME = "DeleteValidation_Container";
    private const string DELETE_VALIDATION_BUTTON_NAME = "DeleteValidation_Button";
    private const string DELETE_CANCEL_BUTTON_NAME = "DeleteCancel_Button";

    /// <summary>
    /// This CSS class is added to the row whose level name equals the selected project's level
    /// name.
    /// </summary>
    private const string SELECTED_PROJECT_CLASS_NAME = "SelectedProject";

    #endregion

    #region Attributes

    // ---------- VisualTreeAsset ----------

    [SerializeField] private VisualTreeAsset projectUIElementPrefab = null;

    // ---------- Parameters ----------

    private ScpLevelKeyInfos _selectedProject = null;
    /// <summary>
    /// Set only by the delete button; cleared by every SetSelectedProject call, by confirming and
    /// by cancelling, so a new selection never shows a pending confirmation.
    /// </summary>
    private bool isDeleteValidationVisible = false;

    /// <summary>
    /// Holds the rows currently in the scroll view; it is emptied and refilled on every hierarchy
    /// refresh.
    /// </summary>
    private List<ScpProjectUIElement> projectUIElements = new List<ScpProjectUIElement>();

    // ---------- Caches ----------

    VisualElement rootElement = null;

    private Button closeFileManagerButton = null;
    private Button openFileManagerButton = null;

    private Button projectNameGeneralButton = null;

    private ScrollView projectHierarchyScrollView = null;

    private Button createProjectButton = null;
    private Button RefreshProjectHierarchyButton = null;

    private VisualElement ProjectDetailsContainer = null;
    private Label projectNameLabel = null;
    private VisualElement projectPreviewImage = null;
    private TextField projectNameField = null;
    private Label lastSaveDateLabel = null;
    private Button openProjectButton = null;
    private Button deleteProjectButton = null;
    private VisualElement deleteValidationContainer = null;
    private Button deleteValidationButton = null;
    private Button deleteCancelButton = null;

    #endregion

    /// <inheritdoc/> 
    public override VisualElement[] GetVisualElementsToHide()
    {
        return new VisualElement[] { rootElement };
    }

    #region Getters / Setters

    public ScpLevelKeyInfos GetSelectedProject()
    {
        return _selectedProject;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Called when is loaded or changed
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.FILE_MANAGER);
    }

    public override void Initialize()
    {
        base.Initialize();

        // The handler runs when the file manager shortcut is released, even while the pointer is
        // over a button or scroll view.
        SubscribeToInput(EInputAction.FILE_MANAGER, EInputPressStep.PRESS_END, 5, OnFileManagerShortcutPressed, /*receiveInputOverButton*/true, /*receiveInputOverScrollView*/true);
    }

    /// <inheritdoc/>
    public override void FindUIReferences()
    {
        base.FindUIReferences();

        // Main
        rootElement = FindVisualElement(ROOT_ELEMENT_NAME);

        // File Panel
        closeFileManagerButton = FindVisualElement<Button>(CLOSE_FILE_MANAGER_BUTTON_NAME);
        openFileManagerButton = uiDocument.rootVisualElement.Q<Button>(OPEN_FILE_MANAGER_BUTTON_NAME);

        // Level Panel
        projectNameGeneralButton = uiDocument.rootVisualElement.Q<Button>(PROJECT_NAME_GENERAL_BUTTON_NAME);

        // Project Panel

        projectHierarchyScrollView = FindVisualElement<ScrollView>(PROJECT_HIERARCHY_SCROLL_VIEW_NAME);

        createProjectButton = FindVisualElement<Button>(CREATE_PROJECT_BUTTON_NAME);
        RefreshProjectHierarchyButton = FindVisualElement<Button>(REFRESH_PROJECT_HIERARCHY_BUTTON_NAME);

        ProjectDetailsContainer = FindVisualElement(PROJECT_DETAILS_CONTAINER_NAME);
        projectNameLabel = FindVisualElement<Label>(PROJECT_NAME_LABEL_NAME);
        projectPreviewImage = FindVisualElement(PROJECT_PREVIEW_IMAGE_NAME);
        // A missing parent container makes this line throw, because Q is called on the null
        // result.
        projectNameField = FindVisualElement(PROJECT_NAME_INPUT_PARENT_NAME).Q<TextField>(INPUT_FIELD_NAME);
        lastSaveDateLabel = FindVisualElement<Label>(LAST_SAVE_DATE_LABEL_NAME);
        
        
        openProjectButton = FindVisualElement<Button>(OPEN_PROJECT_BUTTON_NAME);
        deleteProjectButton = FindVisualElement<Button>(DELETE_PROJECT_BUTTON_NAME);
        deleteValidationContainer = FindVisualElement(DELETE_VALIDATION_CONTAINER_NAME);
        deleteValidationButton = FindVisualElement<Button>(DELETE_VALIDATION_BUTTON_NAME);
        deleteCancelButton = FindVisualElement<Button>(DELETE_CANCEL_BUTTON_NAME);
    }

    /// <summary>
    /// This runs from base.Initialize after FindUIReferences, so every cached element used here
    /// must have been found; a null field makes the += or RegisterCallback throw.
    /// </summary>
    protected override void BindInteractions()
    {
        base.BindInteractions();

        closeFileManagerButton.clicked += () => ScpUIManager.GetRef().CloseUIOfType(EUIDisplayerType.FILE_MANAGER);
        openFileManagerButton.clicked += () => ScpUIManager.GetRef().OpenUIOfType(EUIDisplayerType.FILE_MANAGER);

        projectNameGeneralButton.clicked += () => ScpUIManager.GetRef().OpenUIOfType(EUIDisplayerType.FILE_MANAGER);

        createProjectButton.clicked += OnCreateProjectButtonClicked;
        RefreshProjectHierarchyButton.clicked += OnRefreshProjectHierarchyButtonClicked;
        // The rename is applied when the field loses focus, not on each keystroke.
        projectNameField.RegisterCallback<FocusOutEvent>(OnProjectNameFieldValueChanged);
        openProjectButton.clicked += OnOpenProjectButtonClicked;
        deleteProjectButton.clicked += OnDeleteProjectButtonClicked;
        deleteValidationButton.clicked += OnDeleteValidationButtonClicked;
        deleteCancelButton.clicked += OnDeleteCancelButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();

        createProjectButton.clicked -= OnCreateProjectButtonClicked;
        projectNameField.UnregisterCallback<FocusOutEvent>(OnProjectNameFieldValueChanged);
        openProjectButton.clicked -= OnOpenProjectButtonClicked;
        deleteProjectButton.clicked -= OnDeleteProjectButtonClicked;
        deleteValidationButton.clicked -= OnDeleteValidationButtonClicked;
        deleteCancelButton.clicked -= OnDeleteCancelButtonClicked;
    }

    public override void Open()
    {
        // The project for the current level is selected before base.Open shows the root and
        // refreshes; a non-null result also refreshes inside SetSelectedProject, so opening can
        // redraw twice.
        SetSelectedProject(ScpSaveManager.GetProjectByName(ScpLevelManager.GetCurrentLevelName()));
        
        base.Open();
    }

    /// <summary>
    /// Refresh the UI elements with the values from the variables.
    /// </summary>
    public override void RefreshUI()
    {
        // Ensure a selected project
        if (_selectedProject == null)
        {
            SetSelectedProject(ScpSaveManager.GetProjectByName(ScpLevelManager.GetCurrentLevelName()));
        }

        base.RefreshUI();

        // This button shows the currently open level, which can differ from the selected project.
        projectNameGeneralButton.text = ScpLevelManager.GetCurrentLevelName();

        RefreshProjectHierarchy();

        RefreshProjectDetails();

        RefreshDeleteValidation();
    }

    private void RefreshProjectHierarchy()
    {
        ClearProjectHierarchy();

        List<ScpLevelKeyInfos> projects = ScpSaveManager.GetProjects();
        for (int i = 0; i < projects.Count; i++)
        {
            // Because of the full rebuild, the row count always matches the list returned by
            // GetProjects.
            CreateProjectButton(projects[i]);
        }
    }

    private void ClearProjectHierarchy()
    {
        if (projectUIElements == null)
        {
            projectUIElements = new List<ScpProjectUIElement>();
        }

        while (projectUIElements.Count > 0)
        {
            // Deleting unbinds the row and removes its visual tree from the scroll view before the
            // wrapper is dropped from the list.
            projectUIElements[0].Delete();
            projectUIElements.RemoveAt(0);
        }
    }

    private ScpProjectUIElement CreateProjectButton(ScpLevelKeyInfos project)
    {
        VisualElement projectUIElement = projectUIElementPrefab.CloneTree();
        // Each new row is inserted at index 1, behind the first child. For a list A, B, C, the
        // rows therefore end up in the order C, B, A after that child.
        projectHierarchyScrollView.Insert(1, projectUIElement);

        ScpProjectUIElement scpProjectUIElement = new ScpProjectUIElement(projectUIElement, project);
        scpProjectUIElement.Initialize();
        scpProjectUIElement.RefreshUI();
        // Rows are recreated on every refresh, so each subscription lives only as long as its row.
        scpProjectUIElement._onProjectSelected += SetSelectedProject;

        projectUIElements.Add(scpProjectUIElement);

        // Check if selected
        if (project.GetLevelName() == _selectedProject?.GetLevelName())
        {
            // Ajouter la classe CSS pour la sélection
            projectUIElement.AddToClassList(SELECTED_PROJECT_CLASS_NAME);
        }

        return scpProjectUIElement;
    }

    private void RefreshProjectDetails()
    {
        // The details container is hidden when nothing is selected, and the return below keeps the
        // stale field values from being read.
        ProjectDetailsContainer.style.display = _selectedProject == null ? DisplayStyle.None : DisplayStyle.Flex;
        if (_selectedProject == null)
        {
            return;
        }

        projectNameLabel.text = _selectedProject.GetLevelName();
        projectNameField.value = _selectedProject.GetLevelName();
        // The preview background is cleared on every refresh rather than set from the project.
        projectPreviewImage.style.backgroundImage = null;
        lastSaveDateLabel.text = "Last Save: " + _selectedProject.GetLastSaveDate();
    }

    private void RefreshDeleteValidation()
    {
        deleteValidationContainer.style.display = isDeleteValidationVisible ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private void SetSelectedProject(ScpLevelKeyInfos project)
    {
        _selectedProject = project;
        isDeleteValidationVisible = false;

        // A null selection does not redraw here; callers such as the delete confirmation call
        // RefreshUI themselves afterwards.
        if (_selectedProject != null)
        {
            RefreshUI();
        }

        // Only the first EXPORT displayer that is an ScpExportUIDisplayer is notified, and it
        // receives null selections too.
        if (ScpUIManager.GetRef().GetDisplayersOfType(EUIDisplayerType.EXPORT).Find(displayer => displayer is ScpExportUIDisplayer) is ScpExportUIDisplayer exportUIDisplayer)
        {
            exportUIDisplayer.OnSelectedProjectChanged(_selectedProject);
        }
    }

    // Create a new project with optional base project name
    private void OnCreateProjectButtonClicked()
    {
        string baseName = null;
        var newProject = ScpSaveManager.CreateNewLevel(baseName);
        // A null result from CreateNewLevel leaves the current selection unchanged.
        if (newProject != null)
        {
            SetSelectedProject(newProject);
        }
    }

    private void OnRefreshProjectHierarchyButtonClicked()
    {
        // The level list is reloaded from storage first, so the rebuild that follows reflects
        // files changed outside the panel.
        ScpSaveManager.RefreshLevelList();

        RefreshUI();
    }

    private void OnOpenProjectButtonClicked()
    {
        if (_selectedProject != null)
        {
            // The level is opened only if it is not already the current one, but the panel closes
            // in both cases.
            if (ScpLevelManager.GetCurrentLevelName() != _selectedProject.GetLevelName())
            {
                ScpLevelManager.OpenLevel(_selectedProject);
                ScpLog.Info($"Project '{_selectedProject.GetLevelName()}' opened successfully.", LogCategories.SAVE);
            }

            ScpUIManager.GetRef().CloseUIOfType(EUIDisplayerType.FILE_MANAGER);
        }
        else
        {
            ScpLog.Warning("No project selected to open.", LogCategories.SAVE);
        }
    }

    private void OnDeleteProjectButtonClicked()
    {
        // Deleting takes two steps: this only shows the confirmation, and the project is removed
        // by the validation button.
        isDeleteValidationVisible = true;
        RefreshUI();
    }

    private void OnDeleteValidationButtonClicked()
    {
        if (_selectedProject != null)
        {
            // The name is logged before the selection is cleared. Because SetSelectedProject(null)
            // does not redraw, the RefreshUI below does it, and that pass reselects the current
            // level's project. For example, deleting project X while level Y is open leaves Y
            // selected.
            ScpSaveManager.RemoveProject(_selectedProject);
            ScpLog.Info($"Project '{_selectedProject.GetLevelName()}' deleted successfully.", LogCategories.SAVE);
            SetSelectedProject(null);
        }

        isDeleteValidationVisible = false;
        RefreshUI();
    }

    private void OnDeleteCancelButtonClicked()
    {
        isDeleteValidationVisible = false;
        RefreshUI();
    }

    private void OnProjectNameFieldValueChanged(FocusOutEvent evt)
    {
        if (_selectedProject == null)
        {
            return;
        }

        // The old name comes from the selection and the new name from the field; the same call
        // runs even when the name is unchanged.
        var updatedSelectedProject = ScpSaveManager.RenameLevel(
            _selectedProject.GetLevelName(),
            projectNameField.value
        );

        // A null result from RenameLevel clears the selection without a redraw until the next
        // refresh.
        SetSelectedProject(updatedSelectedProject);
    }

    private bool OnFileManagerShortcutPressed()
    {
        ScpUIManager.GetRef().ToggleUIOfType(EUIDisplayerType.FILE_MANAGER);
        return true;
    }

    #endregion
}

/// <summary>
/// Represents one clickable project row built from the cloned row template. Its base Initialize
/// finds the selection button and binds its click, and the owning displayer subscribes to the
/// selection callback afterwards.
/// </summary>
public class ScpProjectUIElement : ScpUIElement
{
    #region UI Names

    private const string PROJECT_BUTTON_NAME = "Selection_Button";

    #endregion

    #region Attributes

    // ---------- Parameters ----------
    private ScpLevelKeyInfos _project;
    /// <summary>
    /// Public so the displayer can subscribe after construction; a click passes this row's project
    /// to it.
    /// </summary>
    public Action<ScpLevelKeyInfos> _onProjectSelected;

    // ---------- Caches ----------
    private Button projectButton = null;

    #endregion

    #region Methods

    public ScpProjectUIElement(VisualElement rootElement, ScpLevelKeyInfos project) : base(rootElement)
    {
        _project = project;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    /// <inheritdoc/>
    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        projectButton = FindVisualElement<Button>(PROJECT_BUTTON_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        projectButton.clicked += OnProjectButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // With a null project the button keeps the text from the template.
        if (_project == null)
        {
            return;
        }

        projectButton.text = _project.GetLevelName();
    }

    private void OnProjectButtonClicked()
    {
        // The null-conditional makes a click with no subscriber do nothing.
        _onProjectSelected?.Invoke(_project);
    }

    #endregion
}
