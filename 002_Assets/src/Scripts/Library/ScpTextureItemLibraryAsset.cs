/*
 * Library asset wrapping a texture item and always typed TEXTURE_ITEM. Its preview, name and asset
 * ID come from the item, and it registers itself in the given folder when constructed.
 */
using UnityEngine;

public class ScpTextureItemLibraryAsset : ScpLibraryAsset {

	private ScpTextureItem textureItem;
	
	public ScpTextureItem GetTextureItem() { return textureItem; }
	public void SetTextureItem(ScpTextureItem textureItem) { this.textureItem = textureItem; }

	public ScpTextureItemLibraryAsset(ScpLibraryFolder parentFolder, ScpTextureItem textureItem) : base(parentFolder, textureItem.GetPreviewSprite, textureItem.GetName, ELibraryAssetType.TEXTURE_ITEM, textureItem.GetID()) {
		this.textureItem = textureItem;
	}
}
