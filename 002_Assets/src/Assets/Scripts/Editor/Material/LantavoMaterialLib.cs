using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpMaterialLib : ScpLib
{
    //Constants
    public const string STANDARD_MATERIAL_SHADER = "Universal Render Pipeline/Lit";
    public const string STANDARD_MATERIAL_SHADER_TESSELLATION = "Universal Render Pipeline/Custom/Lit Tessellation";
    public const int FLOOR_PREVIEW_FILLING_PARAM_ID = 20;
    public const int WALL_PREVIEW_FILLING_PARAM_ID = 21;
    public const int STAIR_PREVIEW_FILLING_PARAM_ID = 22;
    public const int OPENING_PREVIEW_FILLING_PARAM_ID = 23;
    public const int MODIF_PREVIEW_FILLING_PARAM_ID = 24;

    //Fields
    [SerializeField] List<ScpMaterialLibElement> materialLibElements = new List<ScpMaterialLibElement>();

    //Overrides from ScpLib
    public override string GetLibPath()
    {
        return "Assets/Resources/Save/MaterialLib.json";
    }
    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpMaterialLibElement;
    }
    public override List<ScpLibElement> GetLibElements()
    {
        return materialLibElements.ConvertAll<ScpLibElement>(x => x);
    }
    //Specific
    public ScpMaterialLibElement GetMaterialLibElementByName(string materialName)
    {
        foreach (ScpMaterialLibElement materialLibElement in materialLibElements)
        {
            if (materialLibElement.GetMaterialName() == materialName)
            {
                return materialLibElement;
            }
        }
        return null;
    }

    public override void SetLibElements(List<ScpLibElement> elements)
    {
        materialLibElements = elements.ConvertAll<ScpMaterialLibElement>(x => (ScpMaterialLibElement)x);
    }
    public override void AddLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }
        int elementindex = libElementItem.GetElementID();

        if (elementindex == -1)
        {
            elementindex = ++maxID;

            libElementItem.SetElementID(elementindex);
        }
        if (elementindex > maxID)
        {
            maxID = elementindex;
        }

        materialLibElements.Add(libElementItem as ScpMaterialLibElement);
    }
    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }
        ScpMaterialLibElement materialLibElement = libElementItem as ScpMaterialLibElement;
        if (materialLibElement != null)
        {
            if(materialLibElements.Contains(materialLibElement))
                materialLibElements.Remove(materialLibElement);
        }
    }
    //saves and load
    protected override ScpLib GetSavedLib()
    {
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpMaterialLib>(GetLibPath());
    }           
    //lib operations
    public void UpdateMaterialLib()
    {
        Material[] materials = Resources.LoadAll<Material>("MegaTextures/Materials");
        foreach (Material loadedMaterial in materials)
        {
            if (loadedMaterial != null)
            {
                bool bFOund = false;
                foreach (ScpMaterialLibElement existingElement in materialLibElements)
                {
                    if (existingElement.GetMaterialName() == loadedMaterial.name)
                    {
                        MakeSureMaterialNameFitsStandard(existingElement);

                        bFOund = true;
                        if(existingElement.GetTessellationCorrespondanceMaterialID() == -1)
                        {
                            //Create and save 2nd version of the material, with or without tessellation
                            Material tessellationCounterPart = CreateAndSaveMaterialCounterPart(loadedMaterial);
                            //Creates a material lib element from it
                            ScpMaterialLibElement tessellationCounterPartLibElement = CreateMaterialLibElement(tessellationCounterPart);
                            //Makes sure that the 2 material lib elements are the "Tessellation counter part" of one another
                            existingElement.SetTessellationCorrespondanceMaterialID(tessellationCounterPartLibElement.GetElementID());
                            tessellationCounterPartLibElement.SetTessellationCorrespondanceMaterialID(existingElement.GetElementID());
                        }
                        break;
                    }
                }
                //if the material is not in the lib we add it
                if (!bFOund)
                {
                    //Create and save 2nd version of the material, with or without tessellation
                    Material tessellationCounterPart = CreateAndSaveMaterialCounterPart(loadedMaterial);

                    //Create the material lib elements
                    CreateBothMaterialLibElementsTessellationCounterParts(loadedMaterial, tessellationCounterPart);
                }
            }
        }
    }
    public void MakeSureMaterialNameFitsStandard(ScpMaterialLibElement materialLibElement)
    {
        string currentName = materialLibElement.GetMaterialName();
        string standardName = GetMaterialCopyName(materialLibElement.GetMaterial(), materialLibElement.GetHasTessellation());
        if(currentName == standardName)
        {
            return;
        }
        materialLibElement.SetMaterialName(standardName);
        materialLibElement.GetMaterial().name = standardName;
    }
    public bool IsTessellationMaterial(Material material)
    {
        return material.shader.name == STANDARD_MATERIAL_SHADER_TESSELLATION;
    }
    public bool IsNonTessellatedMaterial(Material material)
    {
        return material.shader.name == STANDARD_MATERIAL_SHADER;
    }
    public string[] GetMaterialTextureNames(bool isTessellated)
    {
        if(!isTessellated)
        {
            return new string[] { "_BaseMap", "_BumpMap", "_ParallaxMap" };
        }
        return new string[] { "_BaseMap", "_BumpMap", "_ParallaxMap", "_HeightMap" };
    }
    public void SetMaterialTextures(Material material, Texture2D[] textures)
    {
        string[] materialTextureNames = GetMaterialTextureNames(IsTessellationMaterial(material));
        for (int i = 0; i < materialTextureNames.Length; i++)
        {
            material.SetTexture(materialTextureNames[i], textures[Mathf.Min(i, textures.Length - 1)]);
        }
    }
    public Texture2D[] GetMaterialTextures(Material material)
    {
        string[] textureNames = GetMaterialTextureNames(IsTessellationMaterial(material));
        Texture2D[] textures = new Texture2D[textureNames.Length];
        for (int i = 0; i < textureNames.Length; i++)
        {
            textures[i] = material.GetTexture(textureNames[i]) as Texture2D;
        }
        return textures;
    }
    public ScpMaterialLibElement GetMaterialLibElementFromMaterial(Material material)
    {
        string name = material.name.Replace(" (Instance)", "");
        foreach (ScpMaterialLibElement element in materialLibElements)
        {
            if (element.GetMaterialName() == name)
            {
                return element;
            }
        }
        return null;
    }
    public ScpMaterialLibElement GetMaterialElementTessellationCounterPart(ScpMaterialLibElement materialLibElement)
    {
        if(materialLibElement == null)
        {
            return null;
        }
        int correspondenceMaterialID = materialLibElement.GetTessellationCorrespondanceMaterialID();
        if(correspondenceMaterialID != -1)
        {
            return GetLibElementByID(correspondenceMaterialID) as ScpMaterialLibElement;
        }
        return null;
    }
    public Material GetOrCreateMaterialTessellationCounterPart(Material material)
    {
        ScpMaterialLibElement materialLibElement = GetMaterialLibElementFromMaterial(material);
        if(materialLibElement == null)
        {
            return null;
        }
        int existingCorrespondenceMaterialID = materialLibElement.GetTessellationCorrespondanceMaterialID();
        if (existingCorrespondenceMaterialID != -1)
        {
            ScpMaterialLibElement existingCorrespondenceMaterial = GetLibElementByID(existingCorrespondenceMaterialID) as ScpMaterialLibElement;
            return existingCorrespondenceMaterial?.GetMaterial();
        }
        Material correspondenceMaterial = CreateMaterialTessellationCounterPart(material);
        ScpMaterialLibElement correspondenceMaterialLibElement = new ScpMaterialLibElement(-1, correspondenceMaterial, correspondenceMaterial.name, IsTessellationMaterial(correspondenceMaterial), materialLibElement.GetElementID(), "", new List<int>());
        AddLibElement(correspondenceMaterialLibElement);
        materialLibElement.SetTessellationCorrespondanceMaterialID(correspondenceMaterialLibElement.GetElementID());
        return correspondenceMaterial;
    }
    public ScpMaterialLibElement CreateMaterialLibElement(Material material)
    {
        //Creates an Element for the material
        ScpMaterialLibElement newLantavoMaterialLibElement = new ScpMaterialLibElement( -1, material, material.name, IsTessellationMaterial(material), -1,"",new List<int>());
        AddLibElement(newLantavoMaterialLibElement);
        MakeSureMaterialNameFitsStandard(newLantavoMaterialLibElement);
        return newLantavoMaterialLibElement;
    }
    public void CreateBothMaterialLibElementsTessellationCounterParts(Material material1, Material material2)
    {
        //Creates tessellation counter-part MaterialLibElements
        ScpMaterialLibElement materialLibElement = new ScpMaterialLibElement(-1, material1, material1.name, IsTessellationMaterial(material1), -1, "", new List<int>());
        AddLibElement(materialLibElement);
        MakeSureMaterialNameFitsStandard(materialLibElement);
        ScpMaterialLibElement materialLibElement2 = new ScpMaterialLibElement(-1, material2, material2.name, IsTessellationMaterial(material2), materialLibElement.GetElementID(), "", new List<int>());
        AddLibElement(materialLibElement2);
        MakeSureMaterialNameFitsStandard(materialLibElement2);
        materialLibElement.SetTessellationCorrespondanceMaterialID(materialLibElement2.GetElementID());
    }
    public Material CreateAndSaveMaterialCounterPart(Material materialFrom)
    {
        Material materialMade = CreateMaterialTessellationCounterPart(materialFrom);
        SaveMaterial(materialMade);
        return materialMade;
    }
    public void SaveMaterial(Material materialToSave)
    {
#if UNITY_EDITOR
        UnityEditor.AssetDatabase.CreateAsset(materialToSave, "Assets/Resources/MegaTextures/Materials/" + materialToSave.name + ".mat");
#endif
    }
    public (ScpMaterialLibElement, ScpMaterialLibElement) CreateMaterialLibElementsFromTextures(string materialName, Texture2D[] textures)
    {
        string standardMaterialName = materialName + "_Standard";
        string tessellatedMaterialName = materialName + "_Tessellated";
        ScpMaterialLibElement standardMaterialLibElement = GetMaterialLibElementByName(standardMaterialName);
        ScpMaterialLibElement tessellatedMaterialLibElement = GetMaterialLibElementByName(tessellatedMaterialName);
        if (standardMaterialLibElement != null && tessellatedMaterialLibElement != null)
        {
            SetMaterialTextures(standardMaterialLibElement.GetMaterial(), textures);
            SetMaterialTextures(tessellatedMaterialLibElement.GetMaterial(), textures);
            return (standardMaterialLibElement, tessellatedMaterialLibElement);
        }
        Material standardMaterial = CreateMaterialFromTextures(standardMaterialName, textures, false);
        Material tessellatedMaterial = CreateMaterialFromTextures(tessellatedMaterialName, textures, true);
        SaveMaterial(standardMaterial);
        SaveMaterial(tessellatedMaterial);
        standardMaterialLibElement = CreateMaterialLibElement(standardMaterial);
        tessellatedMaterialLibElement = CreateMaterialLibElement(tessellatedMaterial);
        standardMaterialLibElement.SetTessellationCorrespondanceMaterialID(tessellatedMaterialLibElement.GetElementID());
        tessellatedMaterialLibElement.SetTessellationCorrespondanceMaterialID(standardMaterialLibElement.GetElementID());
        return (standardMaterialLibElement, tessellatedMaterialLibElement);
    }
    public Material CreateMaterialFromTextures(string materialName, Texture2D[] textures, bool withTessellation)
    {
        Material newLantavoMaterial = new Material(Shader.Find(withTessellation ? STANDARD_MATERIAL_SHADER_TESSELLATION : STANDARD_MATERIAL_SHADER));
        SetMaterialTextures(newLantavoMaterial, textures);
        newLantavoMaterial.name = materialName;
        return newLantavoMaterial;
    }
    public void EnableTessellationOn(GameObject targetObject, bool shouldEnableTessellation, bool shouldBeRecursive = true)
    {
        Renderer[] renderers;
        if (shouldBeRecursive)
        {
            renderers = targetObject.GetComponentsInChildren<Renderer>();

        }
        else
        {
            renderers = targetObject.GetComponents<Renderer>();
        }
        foreach (Renderer renderer in renderers)
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                Material materialSample = materials[i];
                if(IsTessellationMaterial(materialSample)!= shouldEnableTessellation)
                {
                    Material tessellationCounterPart = GetOrCreateMaterialTessellationCounterPart(materialSample);
                    if(tessellationCounterPart == null) { continue; }
                    materials[i] = tessellationCounterPart;
                    
                }
            }
            renderer.materials = materials;
        }
    }
    public string GetMaterialCopyName(Material material, bool withTessellation)
    {
        string materialCopyName = material.name;
        if (materialCopyName.EndsWith("_Tessellated"))
        {
            materialCopyName = materialCopyName.Substring(0, materialCopyName.Length - "_Tessellated".Length);
        }
        else if (materialCopyName.EndsWith("_Standard"))
        {
            materialCopyName = materialCopyName.Substring(0, materialCopyName.Length - "_Standard".Length);
        }
        return materialCopyName + (withTessellation ? "_Tessellated" : "_Standard");
    }
    public Material CreateMaterialTessellationCounterPart(Material material)
    {
        Texture2D[] textures = GetMaterialTextures(material);
        string materialCopyName = GetMaterialCopyName(material, !IsTessellationMaterial(material));

        return CreateMaterialFromTextures(materialCopyName, textures, !IsTessellationMaterial(material));
    }

}
