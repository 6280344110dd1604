/*
 * Folder element that keeps an ordered list of children and a cached set of the asset types found
 * beneath it. Adding a child refreshes that set, and the refresh climbs through every ancestor, so
 * a folder's GetLibraryAssetTypes covers its whole subtree. The folder's name lives in the
 * inherited name delegate.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using Object = UnityEngine.Object;
using Sprite = UnityEngine.Sprite;

public class ScpLibraryFolder : ScpLibraryElement {
    public string GetFolderName() { return getName(); }
    /// <summary>
    /// Replaces the name delegate with a closure over the new string, so GetFolderName returns it
    /// from then on.
    /// </summary>
    public void SetFolderName(string folderName) { getName = () => folderName; }
    
    protected List<ScpLibraryElement> childrenElements = new();

    /// <summary>
    /// Cached union of child types that GetLibraryAssetTypes returns; RefreshChildrenTypes rebuilds
    /// it from scratch.
    /// </summary>
    private HashSet<ELibraryAssetType> childrenTypes = new();
    
    public List<ScpLibraryElement> GetChildrenElements() { return childrenElements; }
    public void AddChildrenElement(ScpLibraryElement childrenElement) {
        if (childrenElements.Contains(childrenElement)) return;
        childrenElements.Add(childrenElement);
        RefreshChildrenTypes();
    }

    public void RefreshChildrenTypes() {
        childrenTypes.Clear();
        foreach (var childrenElement in childrenElements) {
            // Sub-folders add their own cached set rather than FOLDER. For example, a folder
            // holding one texture asset and a sub-folder that holds another texture asset ends
            // with {TEXTURE_ITEM}.
            if (childrenElement is ScpLibraryFolder subFolder) childrenTypes.AddRange(subFolder.GetLibraryAssetTypes());
            else if (childrenElement is ScpLibraryAsset asset) childrenTypes.Add(asset.GetAssetType());

        }
        // Pushes the change upward so every ancestor's cache includes it; the recursion ends at a
        // folder whose parent is null.
        parentFolder?.RefreshChildrenTypes();
    }
    
    /// <summary>
    /// Searches direct children only and returns the first folder whose name matches exactly, or
    /// null if there is none.
    /// </summary>
    public ScpLibraryFolder GetSubFolder(string folderName) {
        foreach (var childrenElement in childrenElements) {
            if (childrenElement is ScpLibraryFolder subFolder && subFolder.GetFolderName() == folderName) return subFolder;
        }
        return null;
    }

    /// <summary>
    /// Follows parent links recursively; a folder built with the library constructor has no parent
    /// and is returned as the root.
    /// </summary>
    public ScpLibraryFolder GetRootFolder() {
        if (parentFolder != null) return parentFolder.GetRootFolder();
        return this;
    }

    public override HashSet<ELibraryAssetType> GetLibraryAssetTypes() {
        // Returns the live cached set rather than a copy, so callers see later refreshes.
        return childrenTypes;
    }
    
    public ScpLibraryFolder(ScpAssetLibrary assetLibrary, GetSpriteDelegate getPreviewSprite, string folderName) : base(assetLibrary, ELibraryAssetType.FOLDER, getPreviewSprite, () => folderName) {
       
    }
    
    public ScpLibraryFolder(ScpLibraryFolder parentFolder, GetSpriteDelegate getPreviewSprite, string folderName) : base(parentFolder, ELibraryAssetType.FOLDER, getPreviewSprite, () => folderName) {
        
    }
    
}
