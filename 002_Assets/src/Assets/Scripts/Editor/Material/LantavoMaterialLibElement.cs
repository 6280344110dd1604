/*
 * Holds one material library entry: the material's name, whether it uses tessellation, and the
 * element ID of its tessellated or standard counterpart, all serialized, while the Material object
 * itself lives only at runtime. GetMaterial loads the material lazily from Resources under
 * MATERIAL_PATH by the stored name the first time it is asked for, so the name must match the
 * asset file in that folder.
 */
using UnityEngine;

[System.Serializable]
public class ScpMaterialLibElement : ScpLibElement
{
    public const string MATERIAL_PATH = "MegaTextures/Materials";
    //Material associated at runtime when loaded
    Material material;

    //Saving and Loading

    [SerializeField] string materialName;
    [SerializeField] bool hasTessellation;
    /// <summary>
    /// -1 means no counterpart is linked yet; the library looks the counterpart up by this ID and
    /// creates one when it finds -1.
    /// </summary>
    [SerializeField] int tessellationCorrespondanceMaterialID = -1;

    public Material GetMaterial()
    {
        if(material == null)
        {
            LoadMaterial();
        }
        return material;
    }
    public void LoadMaterial()
    {
        // Resources.Load returns null when no material of that name exists, so GetMaterial then
        // returns null and tries the load again on its next call.
        material = Resources.Load<Material>(MATERIAL_PATH + "/" + materialName);
    }
    public void SetMaterial(Material material)
    {
        this.material = material;
    }
    public string GetMaterialName()
    {
        return materialName;
    }
    public void SetMaterialName(string materialName)
    {
        this.materialName = materialName;
    }
    public bool GetHasTessellation()
    {
        return hasTessellation;
    }
    public void SetHasTessellation(bool hasTessellation)
    {
        this.hasTessellation = hasTessellation;
    }
    public int GetTessellationCorrespondanceMaterialID()
    {
        return tessellationCorrespondanceMaterialID;
    }
    public void SetTessellationCorrespondanceMaterialID(int tessellationCorrespondanceMaterialID)
    {
        this.tessellationCorrespondanceMaterialID = tessellationCorrespondanceMaterialID;
    }
    /// <summary>
    /// The material name is also handed to the base constructor with the ID, description and
    /// category IDs; an ID of -1 is replaced by the library when the element is added.
    /// </summary>
    public ScpMaterialLibElement(int elementID, Material material, string materialName, bool hasTessellation, int tessellationCorrespondanceMaterialID, string description, System.Collections.Generic.List<int> categoryIDs) :base(elementID, materialName, description, categoryIDs)
    {
        this.material = material;
        this.materialName = materialName;
        this.hasTessellation = hasTessellation;
        this.tessellationCorrespondanceMaterialID = tessellationCorrespondanceMaterialID;
    }
}
