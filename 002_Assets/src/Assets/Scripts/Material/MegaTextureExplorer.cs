/*
 * Builds a browsable list of materials: SetMegaTextureMaterials stores the list, and UpdateDisplay
 * rebuilds the UI by destroying every entry spawned earlier, then instantiating one
 * MegaTextureElement prefab under the parent transform for each material, in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MegaTextureExplorer : ScpOpenable
{
    //Required variables
    private TextureImporter textureImporter;
    List<MegaTextureElement> megaTextureElements = new List<MegaTextureElement>();
    List<Material> megaTextureMaterials = new List<Material>();

    //prefab reference 
    [SerializeField] MegaTextureElement megaTextureElementPrefab;
    [SerializeField] Transform megaTextureElementsParent;
    
    //Setters
    public void SetMegaTextureMaterials(List<Material> megaTextureMaterials)
    {
        // The list is kept by reference, so later changes to the caller's list appear at the next
        // UpdateDisplay.
        this.megaTextureMaterials = megaTextureMaterials;
    }

    //Update functions
    public void UpdateDisplay()
    {
        UpdateMegaTextureList();
    }

    public void ClearMegaTextureList()
    {
        foreach (MegaTextureElement megaTextureElement in megaTextureElements)
        {
            // Destroy takes effect at the end of the frame, so old entries can still sit under the
            // parent while the new ones are added in the same call.
            Destroy(megaTextureElement.gameObject);
        }
        megaTextureElements.Clear();
    }
    public void AddMegaTextureElement(Material megaTextureMaterial)
    {
        MegaTextureElement createdMegaTextureElement = Instantiate(megaTextureElementPrefab, megaTextureElementsParent);
        createdMegaTextureElement.SetMegaTextureMaterial(megaTextureMaterial);
        megaTextureElements.Add(createdMegaTextureElement);
        // The material is set first because the entry reads it to fill its label and sprite.
        createdMegaTextureElement.UpdateDisplay();
    }
    public void UpdateMegaTextureList()
    {
        ClearMegaTextureList();
        foreach(Material megaTextureMaterial in megaTextureMaterials)
        {
            AddMegaTextureElement(megaTextureMaterial);
        }
    }
}
