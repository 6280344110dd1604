/*
 * Draws the current folder of an asset library as a scroll view of folder cards followed by asset
 * cards, plus a clickable path bar. Initialize loads a library, and each RefreshUI rebuilds every
 * card from the library's current contents. Clicking a folder card or a path element changes
 * currentFolder and refreshes again. Clicking an asset card passes the asset to the library to
 * handle. RefreshUI relies on FindUIReferences having already set pathDisplayer and the scroll
 * view.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpLibraryUIDisplayer : ScpUIDisplayer
{
    /// <summary>
    /// Serialized so the panel can pick its library in the Inspector. LoadLibraryOfType overwrites
    /// it at runtime.
    /// </summary>
    [SerializeField] private EAssetLibraryType currentLibraryType = EAssetLibraryType.MAIN_LIBRARY;

    /// <summary>
    /// Null until a library is loaded. GetCurrentlyDisplayedLibraryElements then returns an empty
    /// list.
    /// </summary>
    protected ScpAssetLibrary currentLibrary = null;
    /// <summary>
    /// Null means the library's root elements are listed instead of a folder's children.
    /// </summary>
    protected ScpLibraryFolder currentFolder = null;

    [SerializeField] private VisualTreeAsset folderUIElementPrefab = null;
    [SerializeField] private VisualTreeAsset assetUIElementPrefab = null;

    [SerializeField] private VisualTreeAsset pathElementUIElementPrefab = null;

    private VisualElement libraryRoot = null;

    private ScpPathDisplayer pathDisplayer = null;

    private const string LIBRARY_ROOT_NAME = "Library";

    private const string PATH_DISPLAYER_ROOT_NAME = "Path_Container";
    private const string LIBRARY_CONTENT_CONTAINER_NAME = "LibraryContent_ScrollView";
    private ScrollView libraryContentScrollView = null;

    private const string DRAGGED_CARD_INSTANCE_NAME = "DraggedCard";
    private VisualElement draggedCardInstance = null;

    /// <summary>
    /// Card wrappers in the order they were inserted into the scroll view. The insert indices
    /// depend on these counts, so they must stay in step with the scroll view's children.
    /// </summary>
    private List<ScpLibraryFolderUIElement> folderUIElements = new List<ScpLibraryFolderUIElement>();
    private List<ScpLibraryAssetUIElement> assetUIElements = new List<ScpLibraryAssetUIElement>();

    public override void Initialize()
    {
        base.Initialize();

        // Loading the library ends with a RefreshUI, so the first content appears here.
        LoadLibraryOfType(currentLibraryType);
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        // Get references
        libraryRoot = FindVisualElement(LIBRARY_ROOT_NAME);

        // Get references - Path displayer
        VisualElement pathContainer = FindVisualElement(PATH_DISPLAYER_ROOT_NAME);

        // The path bar gets the folder current at this moment and is updated with SetCurrentFolder
        // on every refresh. Its clicks reuse OnFolderClicked, so jumping through the path behaves
        // like opening a folder card.
        pathDisplayer = new ScpPathDisplayer(
            rootElement: pathContainer,
            currentFolder: currentFolder,
            onPathElementClicked: OnFolderClicked,
            pathElementUIElementPrefab: pathElementUIElementPrefab);

        // Get references - Library content
        libraryContentScrollView = FindVisualElement<ScrollView>(LIBRARY_CONTENT_CONTAINER_NAME);

        // Get references - Dragged card
        draggedCardInstance = FindVisualElement(DRAGGED_CARD_INSTANCE_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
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

        // Update library content
        List<ScpLibraryElement> libraryElements = GetCurrentlyDisplayedLibraryElements();

        // If no elements, move a folder up
        if (libraryElements.Count == 0)
        {
            // Goes up one step only and does not repeat. If the result is also empty, nothing is
            // shown. When currentFolder is null it stays null, and the same root list is fetched
            // again.
            currentFolder = currentFolder?.GetRootFolder();
            libraryElements = GetCurrentlyDisplayedLibraryElements();
        }

        // Cards are rebuilt before the path bar is updated, so both show the folder chosen after
        // the empty-folder fallback.
        MatchLibraryElementsUIElements(libraryElements);

        // Update path displayer
        pathDisplayer.SetCurrentFolder(currentFolder);
    }

    /// <summary>
    /// Virtual so subclasses can change what is listed. The result is chosen in order: no library
    /// gives an empty list, no folder gives the library's root elements, and otherwise the folder's
    /// children are listed.
    /// </summary>
    protected virtual List<ScpLibraryElement> GetCurrentlyDisplayedLibraryElements()
    {
        if (currentLibrary == null)
            return new List<ScpLibraryElement>();

        if (currentFolder == null)
            return currentLibrary.GetRootLibraryElements();

        return currentFolder.GetChildrenElements();
    }

    /// <summary>
    /// Splits the elements by runtime type, keeping their order inside each group. Elements that
    /// are neither folders nor assets get no card. Folders are matched first, because asset insert
    /// indices count the folder cards.
    /// </summary>
    private void MatchLibraryElementsUIElements(List<ScpLibraryElement> libraryElements)
    {
        List<ScpLibraryFolder> libraryFolders = new List<ScpLibraryFolder>();
        List<ScpLibraryAsset> libraryAssets = new List<ScpLibraryAsset>();

        foreach (ScpLibraryElement libraryElement in libraryElements)
        {
            if (libraryElement is ScpLibraryFolder)
                libraryFolders.Add((ScpLibraryFolder)libraryElement);
            else if (libraryElement is ScpLibraryAsset)
                libraryAssets.Add((ScpLibraryAsset)libraryElement);
        }

        MatchLibraryFoldersUIElements(libraryFolders);
        MatchLibraryAssetsUIElements(libraryAssets);
    }

    private void ClearFoldersUIElements()
    {
        foreach (ScpLibraryFolderUIElement folderUIElement in folderUIElements)
        {
            folderUIElement.Delete();
        }
        folderUIElements.Clear();
    }

    /// <summary>
    /// Deletes every existing folder card and recreates one per folder, so no card is reused
    /// between refreshes.
    /// </summary>
    private void MatchLibraryFoldersUIElements(List<ScpLibraryFolder> libraryFolders)
    {
        // For now we just override the existing ones
        ClearFoldersUIElements();

        for (int i = 0; i < libraryFolders.Count; i++)
        {
            CreateFolder(libraryFolders[i]);
        }
    }

    private void CreateFolder(ScpLibraryFolder folder)
    {
        // Clones a fresh copy of the folder template for each card.
        VisualElement folderUIElement = folderUIElementPrefab.CloneTree();

        // Folder cards go at the front of the scroll view in list order. With two folder cards
        // already present, the third is inserted at index 2.
        int insertIndex = folderUIElements.Count;
        libraryContentScrollView.Insert(insertIndex, folderUIElement);

        // The lambda captures this folder, so each card opens its own folder.
        ScpLibraryFolderUIElement folderUIElementScript = new ScpLibraryFolderUIElement(
            rootElement: folderUIElement,
            libraryFolder: folder,
            onClick: () => OnFolderClicked(folder));

        // Added only after inserting, so the next folder's index is one higher.
        folderUIElements.Add(folderUIElementScript);

        // Initialize runs before RefreshUI, so the card presumably has its references and bindings
        // before it is first drawn.
        folderUIElementScript.Initialize();
        folderUIElementScript.RefreshUI();
    }

    private void ClearAssetsUIElements()
    {
        foreach (ScpLibraryAssetUIElement assetUIElement in assetUIElements)
        {
            assetUIElement.Delete();
        }
        assetUIElements.Clear();
    }

    /// <summary>
    /// Removes cards from the end one at a time, deleting each one before dropping it from the
    /// list. The list ends empty, just as ClearAssetsUIElements leaves it.
    /// </summary>
    private void MatchLibraryAssetsUIElements(List<ScpLibraryAsset> libraryAssets)
    {
        // Better ClearAssetsUIElements
        while (assetUIElements.Count > 0)
        {
            assetUIElements[assetUIElements.Count - 1].Delete();
            assetUIElements.RemoveAt(assetUIElements.Count - 1);
        }

        for (int i = 0; i < libraryAssets.Count; i++)
        {
            CreateAsset(libraryAssets[i]);
        }
    }

    private void CreateAsset(ScpLibraryAsset asset)
    {
        VisualElement assetUIElement = assetUIElementPrefab.CloneTree();

        // Asset cards follow all folder cards. With 3 folder cards and 2 asset cards already
        // present, the next asset goes at index 5.
        int insertIndex = folderUIElements.Count + assetUIElements.Count;
        libraryContentScrollView.Insert(insertIndex, assetUIElement);

        // Each asset card shares the one dragged-card element found in FindUIReferences.
        ScpLibraryAssetUIElement assetUIElementScript = new ScpLibraryAssetUIElement(
            rootElement: assetUIElement,
            libraryAsset: asset,
            onClick: () => OnAssetClicked(asset),
            draggedCardInstance: draggedCardInstance);

        assetUIElements.Add(assetUIElementScript);

        assetUIElementScript.Initialize();
        assetUIElementScript.RefreshUI();
    }

    /// <summary>
    /// Shared by folder cards and path elements. The new folder is shown at once through RefreshUI.
    /// </summary>
    private void OnFolderClicked(ScpLibraryFolder folder)
    {
        currentFolder = folder;
        RefreshUI();
    }

    private void OnAssetClicked(ScpLibraryAsset asset)
    {
        Log.Debug($"Asset clicked: {asset.getName()}");
        // The library decides what a click does. The main library, for example, starts its
        // creation tool.
        currentLibrary.OnLibraryAssetClicked(asset);
    }

    /// <summary>
    /// Stores the type as well as the library, keeping the serialized field in step. The folder is
    /// not reset here.
    /// </summary>
    public void LoadLibraryOfType(EAssetLibraryType libraryType)
    {
        currentLibraryType = libraryType;
        currentLibrary = ScpAssetLibraryManager.GetLibraryOfType(libraryType);

        RefreshUI();
    }
}
