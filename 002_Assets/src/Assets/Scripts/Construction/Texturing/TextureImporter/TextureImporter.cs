/*
 * Drives a texture-region editor over mega texture materials. It loads materials from Resources,
 * tracks the open material, the selected texture item and the selected corner index, and edits
 * items stored in the shared texture library. Each state change is passed to the
 * TextureImporterDisplayer found in Open and is followed by UpdateDisplay, which redraws the UI.
 * Open must run before the selection methods, because they call the displayer directly. Corner
 * moves go through MoveTextureCorner, which checks the selected index and a 0–1 position before
 * SetTextureCorner writes the position to the item.
 */
using UnityEngine;
using System.Collections.Generic;

using Habrador_Computational_Geometry;

using ByteCobra.Logging;
using System;

public class TextureImporter : ScpOpenable
{
    private List<Texture2D> texturesToImport = new List<Texture2D>();
    /// <summary>
    /// These lists are read in parallel with texturesToImport by index: entry i is the height map
    /// for texture i, and a missing entry gives null.
    /// </summary>
    private List<Texture2D> texturesHeightMapToImport = new List<Texture2D>();
    private List<Texture2D> texturesNormalMapToImport = new List<Texture2D>();

    private List<Material> megaTextureMaterials = new List<Material>();

    private TextureImporterDisplayer textureImporterDisplayer = null;

    private Material currentMaterial;


    private ScpTextureItem currentLantavoTextureItem = null;

    /// <summary>
    /// The value -1 means no corner is selected. The displayer receives the same sentinel through
    /// SetCurrentTextureCornerIndex.
    /// </summary>
    private int selectedTexureCorner = -1;
    /// <summary>
    /// Holds the position of the selected corner as it was when selected or last moved, in the 0–1
    /// space of the texture.
    /// </summary>
    private Vector2 selectedTextureCornerPos;


    public Vector2 GetCurrentTextureSize()
    {
        if (currentMaterial == null)
        {
            return Vector2.zero;
        }
        else
        {
            // Gives the pixel size of the open material's main texture, or zero when no material
            // is open.
            return new Vector2(currentMaterial.mainTexture.width, currentMaterial.mainTexture.height);
        }
    }


    public ScpTextureItem GetCurrentTextureItem()
    {
        return currentLantavoTextureItem;
    }
    public void SetCurrentTextureItem(ScpTextureItem lantavoTextureItem)
    {
        currentLantavoTextureItem = lantavoTextureItem;
        // Keeping the displayer in step lets it decide which panels are shown and which corners
        // are drawn on the next UpdateDisplay.
        textureImporterDisplayer.SetCurrentTextureItem(lantavoTextureItem);
    }

    public void SetTextureCorner(int cornerIndex, Vector2 newPos)
    {
        if (currentLantavoTextureItem == null)
        {
            return;
        }

        // Update the new corner pos
        currentLantavoTextureItem.SetTextureCorner(cornerIndex, newPos);

        // If this is the selected corner, update its pos
        if (cornerIndex == selectedTexureCorner)
        {
            selectedTextureCornerPos = newPos;

            // Check if there is another corner with the same pos, if which case, update the selected
            int otherSameCornerID = Array.IndexOf(currentLantavoTextureItem.GetTextureCorners(), newPos);

            if (otherSameCornerID != -1 && otherSameCornerID != selectedTexureCorner)
            {
                SelectTextureCorner(otherSameCornerID);
            }
        }
    }

    #region Open/Update/Close

    public override void Open()
    {
        // The order matters here. The displayer must be found before
        // RefreshMegaTexturesMaterialsList, which hands it the material list and then redraws.
        base.Open();

        // Retreive the displayer
        textureImporterDisplayer = FindObjectOfType<TextureImporterDisplayer>();

        // Import all the textures
        ImportAllTexture();

        RefreshMegaTexturesMaterialsList();

        // Update the material lib
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();

        if (materialLib != null)
        {
            materialLib.UpdateMaterialLib();

            materialLib.SaveLib();
        }

    }

    public void UpdateDisplay()
    {
        if (textureImporterDisplayer)
        {
            textureImporterDisplayer.UpdateDisplay();
        }
    }

    #endregion

    #region Texture Processing
    public void RefreshTexturesToImportList()
    {
        texturesToImport = new List<Texture2D>();
    }

    public void ImportAllTexture()
    {
        RefreshTexturesToImportList();

        for (int i= 0; i < texturesToImport.Count; i++)
        {
            var textureToImport = texturesToImport[i];
            // Textures with no matching height or normal map entry are imported with null for that
            // map.
            var heightMap = (texturesHeightMapToImport.Count > i) ? texturesHeightMapToImport[i] : null;
            var normalMap = (texturesNormalMapToImport.Count > i) ? texturesNormalMapToImport[i] : null;

            ImportTexture(textureToImport, heightMap, normalMap);
        }
    }

    public void ImportTexture(Texture2D textureToImport, Texture2D heightMap, Texture2D normalMap)
    {
        string name = textureToImport.name;

        Material newMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"))
        {
            name = name,
            mainTexture = textureToImport
        };

        newMaterial.SetTexture("_BumpMap", normalMap);
        newMaterial.SetTexture("_ParallaxMap", heightMap);
    }

    public void RefreshMegaTexturesMaterialsList()
    {
        // Loads every Material under a Resources folder named MegaTextures/Materials. The list is
        // replaced on each call, not merged.
        megaTextureMaterials = new List<Material>(Resources.LoadAll<Material>("MegaTextures/Materials"));
        
        if (textureImporterDisplayer)
        {
            textureImporterDisplayer.SetMegaTextureMaterials(megaTextureMaterials);
        }

        UpdateDisplay();
    }

    public List<ScpTextureItem> GetTexureItemsOfMaterial(Material material)
    {
        // Retreive the texture lib
        ScpTextureLib textureLib = ScpLibManager.GetTextureLib();

        // Returns an empty list instead of null, so callers can iterate over the result without a
        // check.
        if (material == null || textureLib == null)
        {
            return new List<ScpTextureItem>();
        }
        else
        {
            return textureLib.GetTextureItemsOfMaterial(material);
        }
    }
    #endregion

    #region Texture Display Functions

    public void OpenTexture(Material material)
    {
        if (material == null)
        {
            return;
        }

        Log.Debug("open texture " + material.name);

        // The open material is what GetCurrentTextureSize measures and what CreateTextureItem
        // names new items after.
        currentMaterial = material;

        // Update displayer
        textureImporterDisplayer.SetSelectedMegaTextureMaterial(material);

        // Update the display
        UpdateDisplay();
    }

    public void CloseTexture()
    {
        if (currentMaterial == null)
        {
            return;
        }

        currentMaterial = null;

        // The item is deselected before the corner, and both are cleared with the material so no
        // selection outlives it.
        DeselectTextureItem();
        DeselectTextureCorner();

        // Update displayer
        textureImporterDisplayer.SetSelectedMegaTextureMaterial(null);

        // Update the display
        UpdateDisplay();
    }

    public void CreateTextureItem(string textureItemName, bool bSelectAfterCreate = true)
    {
        ScpTextureLib textureLib = ScpLibManager.GetTextureLib();

        if (textureLib == null)
        {
            return;
        }

        // A texture must be open before this is called, since the material name is read without a
        // check.
        string materialName = currentMaterial.name;

        // Create a new texture item
        ScpTextureItem newTextureItem = new ScpTextureItem(textureItemName, textureLib.GetMaxID() + 1, materialName, -1);

        // Add it to the library
        textureLib.AddTextureItem(newTextureItem);

        if (bSelectAfterCreate)
        {
            SelectTextureItem(newTextureItem);
        }

        UpdateDisplay();
    }

    public void SelectTextureItem(ScpTextureItem lantavoTextureItem)
    {
        // If the texture item is already selected, cancel the selction
        if (lantavoTextureItem == currentLantavoTextureItem)
        {
            DeselectTextureItem();

            return;
        }

        SetCurrentTextureItem(lantavoTextureItem);

        // Corner indices belong to the previous item, so the selection is cleared before the
        // displayer repositions the corners for the new item.
        DeselectTextureCorner();

        textureImporterDisplayer.UpdateTextureCornersPos();

        UpdateDisplay();
    }

    public void DeselectTextureItem()
    {
        SetCurrentTextureItem(null);

        DeselectTextureCorner();

        UpdateDisplay();
    }

    public void SetTextureItemFaceType(EFaceType newFaceType)
    {
        if (currentLantavoTextureItem == null)
        {
            return;
        }

        // The corner selection is cleared first, so no corner index from the previous shape stays
        // selected.
        DeselectTextureCorner();

        currentLantavoTextureItem.SetFaceType(newFaceType);

        UpdateDisplay();
    }

    public void SelectTextureCorner(int cornerIndex)
    {
        // If the corner is already selected, deselect it
        if (selectedTexureCorner == cornerIndex)
        {
            DeselectTextureCorner();

            return;
        }

        // Else actually select the corner

        selectedTexureCorner = cornerIndex;
        // Needs a selected texture item and an in-range index, because the item's corner array is
        // read directly.
        selectedTextureCornerPos = currentLantavoTextureItem.GetTextureCorners()[cornerIndex];

        textureImporterDisplayer.SetCurrentTextureCornerIndex(cornerIndex);

        UpdateDisplay();
    }

    public bool IsValidTextureCorner(int cornerIndex, Vector2 newRelativePos)
    {
        // Valid indices run from 0 to one less than the item's corner count, and both coordinates
        // must lie within 0 to 1 inclusive. For example, (1, 0.5) passes and (1.01, 0) fails.
        if (cornerIndex < 0 || cornerIndex >= currentLantavoTextureItem.GetTextureCorners().Length)
        {
            return false;
        }

        if (newRelativePos.x < 0 || newRelativePos.x > 1 || newRelativePos.y < 0 || newRelativePos.y > 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false and changes nothing when no corner is selected or the position fails
    /// validation. Otherwise it stores the position, redraws and returns true.
    /// </summary>
    public bool MoveTextureCorner(Vector2 newRelativePos)
    {
        if (selectedTexureCorner == -1)
        {
            return false;
        }

        if (!IsValidTextureCorner(selectedTexureCorner, newRelativePos))
        {
            return false;
        }

        // update the corner pos
        SetTextureCorner(selectedTexureCorner, newRelativePos);

        UpdateDisplay();
        return true;
    }

    public void DeselectTextureCorner()
    {
        // Returning early when nothing is selected avoids an extra redraw. This matters because
        // several methods call this on every selection change.
        if (selectedTexureCorner == -1)
        {
            return;
        }

        selectedTexureCorner = -1;
        textureImporterDisplayer.SetCurrentTextureCornerIndex(-1);

        UpdateDisplay();
    }

    #endregion


    #region Save System
    public void SaveTextureLib()
    {
        ScpTextureLib textureLib = ScpLibManager.GetTextureLib();

        if (textureLib == null)
        {
            return;
        }

        // Does nothing when the library manager has no texture library.
        textureLib.SaveTextureLib();
    }
    #endregion
}
