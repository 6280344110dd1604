/*
 * Shows one material as a list entry in the UI: UpdateDisplay writes the material's name into the
 * label and, when it has a main texture, builds a sprite from that texture, while the open button
 * passes the material to the TextureImporter found in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MegaTextureElement : MonoBehaviour
{
    //Required variables
    private TextureImporter textureImporter;

    [SerializeField] Image textureImageComp;
    [SerializeField] TextMeshProUGUI textureNameTextComp;
    Material megaTextureMaterial;
    //Setters
    public void SetMegaTextureMaterial(Material megaTextureMaterial)
    {
        this.megaTextureMaterial = megaTextureMaterial;
    }
    //Init functions
    void Awake()
    {
        // Takes the first active TextureImporter in the scene; SetMegaTextureMaterial must run
        // before UpdateDisplay or OpenBtnPressed.
        textureImporter = FindObjectOfType<TextureImporter>();
    }

    //Events
    public void OpenBtnPressed()
    {
        textureImporter.OpenTexture(megaTextureMaterial);
    }
    //Update functions

    public void UpdateDisplay()
    {
        textureNameTextComp.text = megaTextureMaterial.name;
        // The sprite spans the whole texture with its pivot at the centre.
        if(megaTextureMaterial != null && megaTextureMaterial.mainTexture != null)
            textureImageComp.sprite = Sprite.Create((Texture2D)megaTextureMaterial.mainTexture, new Rect(0.0f, 0.0f, megaTextureMaterial.mainTexture.width, megaTextureMaterial.mainTexture.height), new Vector2(0.5f, 0.5f));
    }
}
