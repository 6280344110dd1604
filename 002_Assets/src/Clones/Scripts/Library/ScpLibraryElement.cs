/*
 * Builds the base node of an asset-library tree. Each element holds its asset type, delegates that
 * supply its preview sprite and display name when asked, and an integer ID taken from its
 * library's counter. It is placed either at the library root or under a parent folder.
 * Constructing an element registers it at once: the library constructor adds it to the root list,
 * and the folder constructor adds it to the folder's children.
 */
using System;
using System.Collections.Generic;

using Object = UnityEngine.Object;
using Sprite = UnityEngine.Sprite;

public class ScpLibraryElement {
    private ELibraryAssetType assetType;
    
    public delegate Sprite GetSpriteDelegate();
    public GetSpriteDelegate getPreviewSprite;
    
    public delegate string GetNameDelegate();
    public GetNameDelegate getName;
    
    
    protected ScpAssetLibrary assetLibrary;
    protected ScpLibraryFolder parentFolder;
    
    protected int libraryElementID;

    public ELibraryAssetType GetAssetType() { return assetType; }
    public int GetLibraryElementID() { return libraryElementID; }
    
    public ScpLibraryFolder GetParentFolder() { return parentFolder; }
    public ScpAssetLibrary GetAssetLibrary() { return assetLibrary; }

    /// <summary>
    /// Returns a new one-item set with this element's own type; folders override this to report
    /// their children's types instead.
    /// </summary>
    public virtual HashSet<ELibraryAssetType> GetLibraryAssetTypes() { 
        return new HashSet<ELibraryAssetType>() {assetType}; }

    public ScpLibraryElement(ScpAssetLibrary assetLibrary, ELibraryAssetType assetType, GetSpriteDelegate getPreviewSprite, GetNameDelegate getName) {
        if (assetLibrary == null) {
            throw new ArgumentException("Library cannot be null");
        }
        
        this.assetType = assetType;
        this.assetLibrary = assetLibrary;
        this.getPreviewSprite = getPreviewSprite;
        this.getName = getName;
        // The ID comes from the library's counter; the first element made in a new library gets 0.
        libraryElementID = assetLibrary.GetNextID();
        // Root elements never set parentFolder, so it stays null, which is how GetRootFolder and
        // RefreshChildrenTypes know to stop climbing.
        this.assetLibrary.AddRootLibraryElement(this);
    }
    
    public ScpLibraryElement(ScpLibraryFolder parentFolder, ELibraryAssetType assetType, GetSpriteDelegate getPreviewSprite, GetNameDelegate getName) {
        if (parentFolder == null) {
            throw new ArgumentException("Parent folder cannot be null");
        }

        this.assetType = assetType;
        this.parentFolder = parentFolder;
        this.getPreviewSprite = getPreviewSprite;
        this.getName = getName;
        // A child takes its library from its parent folder, so every element in one tree draws IDs
        // from the same counter.
        assetLibrary = parentFolder.GetAssetLibrary();
        libraryElementID = assetLibrary.GetNextID();
        // Registration comes last because AddChildrenElement refreshes the folder's type cache,
        // which reads this element's type and so needs it already set.
        parentFolder.AddChildrenElement(this);
    }
}
