/*
 * Builds a breadcrumb row for a library folder. It shows one clickable element per folder, from
 * the current folder up to the root, plus a leading "..." element. Each element's click passes its
 * folder, or null for "...", to the callback given at construction. Changing the current folder
 * deletes and rebuilds the whole row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpPathDisplayer : ScpUIElement {

    private ScpLibraryFolder currentFolder;

    private VisualTreeAsset pathElementUIElementPrefab;
    
    /// <summary>
    /// Receives the clicked folder; null means the "..." element was clicked.
    /// </summary>
    private Action<ScpLibraryFolder> onPathElementClicked;
    
    /// <summary>
    /// Holds every element made in the last rebuild, so ClearPathElementsList can delete them all.
    /// </summary>
    private List<ScpPathElementUIElement> pathElementsList = new();
    
    public ScpLibraryFolder GetCurrentFolder() { return currentFolder; }
    public void SetCurrentFolder(ScpLibraryFolder newCurrentFolder) {
        // Setting the same folder reference again skips the rebuild.
        if (currentFolder == newCurrentFolder) return;
        
        currentFolder = newCurrentFolder;
        RefreshPathElementsList();
    }
    

    /// <summary>
    /// The fields are assigned before RefreshPathElementsList because the rebuild uses the prefab,
    /// the callback and the current folder.
    /// </summary>
    public ScpPathDisplayer(VisualElement rootElement, ScpLibraryFolder currentFolder, Action<ScpLibraryFolder> onPathElementClicked, VisualTreeAsset pathElementUIElementPrefab) : base(rootElement) {
        this.currentFolder = currentFolder;
        
        this.onPathElementClicked = onPathElementClicked;

        this.pathElementUIElementPrefab = pathElementUIElementPrefab;
        
        RefreshPathElementsList();
    }
    public override void Initialize() {
        base.Initialize();
        
        
    }

    protected override void FindUIReferences() {
        base.FindUIReferences();
        
    }

    protected override void BindInteractions() {
        base.BindInteractions();
        
        
    }

    protected override void UnbindInteractions() {
        base.UnbindInteractions();
        
    }

    public override void Delete() {
        base.Delete();
        
        
    }

    public override void RefreshUI() {
        base.RefreshUI();
        
        
    }

    private void ClearPathElementsList() {
        foreach (var pathElement in pathElementsList) {
            pathElement.Delete();
        }
        pathElementsList.Clear();
    }

    private void RefreshPathElementsList() {
        ClearPathElementsList();

        ScpLibraryFolder folderToCreateElement = currentFolder;

        // Walks from the current folder up to the root, inserting each container at index 0, so
        // the root ends up leftmost. For example, a current folder "Wood" inside "Normal" creates
        // Wood first and then Normal, displaying Normal, Wood. A null current folder creates no
        // folder elements.
        while (folderToCreateElement != null) {
            //Create container
            VisualElement container = pathElementUIElementPrefab.CloneTree();
            //Add it to the visual tree
            rootElement.Insert(0, container);
            
            //Create path element
            ScpLibraryFolder correspondingFolder = folderToCreateElement;
            // The click lambda captures correspondingFolder, which is a new variable each
            // iteration. folderToCreateElement is reassigned and ends as null, so capturing it
            // would make every element report null.
            var pathElement = new ScpPathElementUIElement(container, folderToCreateElement.GetFolderName(),
                () => OnPathElementClicked(correspondingFolder));
            
            pathElement.Initialize();
            pathElement.RefreshUI();
            
            // List order runs from the current folder up to the root, then "...", which is the
            // reverse of the on-screen order.
            pathElementsList.Add(pathElement);
            
            //Move on to the next parent folder
            folderToCreateElement = folderToCreateElement.GetParentFolder();
        }

        
        
        //Create "..." to go back to common types (texture-props-etc.)
        
        VisualElement commonTypesContainer = pathElementUIElementPrefab.CloneTree();
        // The "..." element is inserted at index 0 after the loop, so it always sits before the
        // root folder.
        rootElement.Insert(0, commonTypesContainer);
        
        var commonTypesPathElement = new ScpPathElementUIElement(commonTypesContainer, "...",
            () => OnPathElementClicked(null));
        
        commonTypesPathElement.Initialize();
        commonTypesPathElement.RefreshUI();
        pathElementsList.Add(commonTypesPathElement);
        

    }

    private void OnPathElementClicked(ScpLibraryFolder folder) {
        onPathElementClicked(folder);
    }
}
