using UnityEngine;

/// <summary>
/// Library of texture items. Non-test items are grouped under the "Normal" folder by material name.
/// </summary>
public class ScpTextureItemsLibrary : ScpAssetLibrary {

	public ScpTextureItemsLibrary() {
		// This runs after the base constructor has already called RefreshLibrary.
		libraryType = EAssetLibraryType.TEXTURE_ITEMS;
	}
	
	public override void RefreshLibrary() {
		// Clears the previous roots first. Each new folder registers itself as a root when it is
		// constructed.
		base.RefreshLibrary();
		//Debug folder
		var debugFolder = new ScpLibraryFolder(this, () => null, "Debug");

		//Normal folder
		var normalFolder = new ScpLibraryFolder(this, () => null, "Normal");

		//Get lib
		ScpTextureLib textureLib = ScpLibManager.GetTextureLib();
		
		// Both folders already exist at this point, so with no texture lib the library shows two
		// empty folders.
		if (textureLib == null) return;
		
		//Fill up lib with texture items
		foreach (var textureItem in textureLib.GetTextureItems()) {
			//Determine parent folder
			ScpLibraryFolder parentFolder = textureItem.IsTestTexture() ? null : normalFolder;

			// Test textures get no parent and are not added, so nothing is placed in the Debug
			// folder here.
			if (parentFolder != null) {
				//Look or create for material folder in parent folder
				string materialName = textureItem.GetMaterialName();

				// If the material is not found in the material lib, the item goes directly into
				// the Normal folder.
				ScpLibraryFolder materialFolder = GetOrCreateMaterialFolderIn(materialName, parentFolder);

				//change parent folder to material folder if it exists
				if (materialFolder != null) parentFolder = materialFolder;
				
				//Create container here and add it to the folder element
				CreateTextureItemAsset(textureItem, parentFolder);
			}
		}
	}

	private ScpLibraryFolder GetOrCreateMaterialFolderIn(string materialName, ScpLibraryFolder parentFolder) {
		// An existing subfolder is reused, so items that share a material end up in one folder.
		ScpLibraryFolder materialFolder = parentFolder.GetSubFolder(materialName);
		if (materialFolder == null) {
			
			//Find material in materials lib with same name
			var materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
			var material = materialLib.GetMaterialLibElementByName(materialName);
			if (material == null) {
				//material wasn't found
				return null;
			}
			
			Texture2D materialTex = material.GetMaterial().mainTexture as Texture2D;
			// The sprite covers the whole texture with a centred pivot. It stays null when the
			// main texture is not a Texture2D.
			Sprite materialSprite = materialTex == null ? null : Sprite.Create(materialTex, 
				new Rect(0, 0, materialTex.width, materialTex.height), new Vector2(0.5f, 0.5f));

			// Constructing the folder adds it to parentFolder.
			materialFolder = new ScpLibraryFolder(parentFolder, () => materialSprite, materialName);
				
		}

		
		return materialFolder;
	}

	private void CreateTextureItemAsset(ScpTextureItem textureItem, ScpLibraryFolder parentFolder) {
		// The constructor registers the asset with parentFolder, so the instance does not need to
		// be kept.
		new ScpTextureItemLibraryAsset(parentFolder, textureItem);
	}
	
}
