/*
 * Holds the top-level elements of one library and hands out sequential element IDs. The
 * constructor calls SetupLibrary, which by default calls RefreshLibrary, which clears the root
 * list. Subclasses override RefreshLibrary to rebuild their content. Because this first refresh
 * runs inside the base constructor, a subclass constructor's body has not yet run at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFB;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public class ScpAssetLibrary {
    
    protected EAssetLibraryType libraryType;
    
    /// <summary>
    /// Starts at -1 so the first GetNextID returns 0; ClearLibrary does not reset it, so IDs keep
    /// rising across refreshes.
    /// </summary>
    protected int maxID = -1;
    protected List<ScpLibraryElement> rootLibraryElements = new();

    public int GetNextID() { return ++maxID; }

    public List<ScpLibraryElement> GetRootLibraryElements() { return rootLibraryElements; }

    public void AddRootLibraryElement(ScpLibraryElement libraryElement) {
        // Adding an element already in the list is ignored, so the root list holds no duplicates.
        if (rootLibraryElements.Contains(libraryElement)) return;
        rootLibraryElements.Add(libraryElement);
    }
    public void RemoveRootLibraryElement(ScpLibraryElement libraryElement) {
        if (!rootLibraryElements.Contains(libraryElement)) return;
        rootLibraryElements.Remove(libraryElement);
    }

    public EAssetLibraryType GetLibraryType() { return libraryType; }
    public void SetLibraryType(EAssetLibraryType libraryType) { this.libraryType = libraryType; }

    public ScpAssetLibrary() {
        SetupLibrary();
    }
    
    public virtual void SetupLibrary() {
        RefreshLibrary();
    }
    
    public virtual void ClearLibrary() {
        rootLibraryElements.Clear();
    }
    
    public virtual void RefreshLibrary() {
        ClearLibrary();
    }

    public virtual void OnLibraryAssetClicked(ScpLibraryAsset libraryAsset) {
        
    }
    
}
