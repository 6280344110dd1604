/*
 * Library element for a concrete asset. It adds an asset ID that is separate from the element ID
 * handed out by the library counter, and a favourite flag that starts false. Both constructors
 * pass through to the matching base constructor, so the asset is already registered at the library
 * root or in its parent folder before assetID is assigned.
 */
using System;
using UnityEngine;

public class ScpLibraryAsset : ScpLibraryElement {
    
    private int assetID = -1;
    private bool isFavourited;

    public int GetAssetID() { return assetID; }
    public void SetAssetID(int assetID) { this.assetID = assetID; }

    public bool GetIsFavourited() { return isFavourited; }
    public void SetIsFavourited(bool isFavourited) { this.isFavourited = isFavourited; }

    /// <summary>
    /// These three drag-drop and creation hooks throw unless a subclass overrides them.
    /// </summary>
    public virtual IScpEntity GetDroppableEntityUnderMouse() { throw new NotImplementedException(); }
    public virtual bool TryDroppingAssetOnEntity(IScpEntity entity) { throw new NotImplementedException(); }
    public virtual void StartCreatingNewAsset() { throw new NotImplementedException(); }
    
    public ScpLibraryAsset(ScpAssetLibrary assetLibrary, GetSpriteDelegate getPreviewSprite, GetNameDelegate getName, ELibraryAssetType assetType, int assetID) : base(assetLibrary, assetType, getPreviewSprite, getName) {
        this.assetID = assetID;
        isFavourited = false;
    }
    
    public ScpLibraryAsset(ScpLibraryFolder parentFolder, GetSpriteDelegate getPreviewSprite, GetNameDelegate getName, ELibraryAssetType assetType, int assetID) : base(parentFolder, assetType, getPreviewSprite, getName) {
        this.assetID = assetID;
        isFavourited = false;
    }
}
