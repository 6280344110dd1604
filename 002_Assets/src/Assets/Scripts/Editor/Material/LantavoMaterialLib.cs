using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LantavoMaterialLib : LantavoLib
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
    [SerializeField] List<LantavoMaterialLibElement> materialLibElements = new List<LantavoMaterialLibElement>();

    //Overrides from LantavoLib
    public override string GetLibPath()
    {
        return "Assets/Resources/Save/MaterialLib.json";
    }
    public override bool CanAddElement(LantavoLibElement element)
    {
        return element is LantavoMaterialLibElement;
    }
    public override List<LantavoLibElement> GetLibElements()
    {
        return materialLibElements.ConvertAll<LantavoLibElement>(x => x);
    }
    //Specific
    public LantavoMaterialLibElement GetMaterialLibElementByName(string materialName)
    {
        foreach (LantavoMaterialLibElement materialLibElement in materialLibElements)
        {
            if (materialLibElement.GetMaterialName() == materialName)
            {
                return materialLibElement;
            }
        }
        return null;
    }

    public override void SetLibElements(List<LantavoLibElement> elements)
    {
        materialLibElements = elements.ConvertAll<LantavoMaterialLibElement>(x => (LantavoMaterialLibElement)x);
    }
    public override void AddLibElement(LantavoLibElement libElementItem)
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

        materialLibElements.Add(libElementItem as LantavoMaterialLibElement);
    }
    public override void RemoveLibElement(LantavoLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem))
        {
            return;
        }
        LantavoMaterialLibElement materialLibElement = libElementItem as LantavoMaterialLibElement;
        if (materialLibElement != null)
        {
            if(materialLibElements.Contains(materialLibElement))
                materialLibElements.Remove(materialLibElement);
        }
    }
    //saves and load
    protected override LantavoLib GetSavedLib()
    {
        return LantavoJsonSaver.LoadSavedJsonObjectFromResources<LantavoMaterialLib>(GetLibPath());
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
                foreach (LantavoMaterialLibElement existingElement in materialLibElements)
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
                            LantavoMaterialLibElement tessellationCounterPartLibElement = CreateMaterialLibElement(tessellationCounterPart);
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
    public void MakeSureMaterialNameFitsStandard(LantavoMaterialLibElement materialLibElement)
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
            material.SetTexture(materialTextureNames[i], textures[i]);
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
    public LantavoMaterialLibElement GetMaterialLibElementFromMaterial(Material material)
    {
        string name = material.name.Replace(" (Instance)", "");
        foreach (LantavoMaterialLibElement element in materialLibElements)
        {
            if (element.GetMaterialName() == name)
            {
                return element;
            }
        }
        return null;
    }
    public LantavoMaterialLibElement GetMaterialElementTessellationCounterPart(LantavoMaterialLibElement materialLibElement)
    {
        if(materialLibElement == null)
        {
            return null;
        }
        int correspondenceMaterialID = materialLibElement.GetTessellationCorrespondanceMaterialID();
        if(correspondenceMaterialID != -1)
        {
            return GetLibElementByID(correspondenceMaterialID) as LantavoMaterialLibElement;
        }
        return null;
    }
    public Material GetOrCreateMaterialTessellationCounterPart(Material material)
    {
        LantavoMaterialLibElement materialLibElement = GetMaterialLibElementFromMaterial(material);
        if(materialLibElement == null)
        {
            return null;
        }
        int existingCorrespondenceMaterialID = materialLibElement.GetTessellationCorrespondanceMaterialID();
        if (existingCorrespondenceMaterialID != -1)
        {
            LantavoMaterialLibElement existingCorrespondenceMaterial = GetLibElementByID(existingCorrespondenceMaterialID) as LantavoMaterialLibElement;
            return existingCorrespondenceMaterial?.GetMaterial();
        }
        Material correspondenceMaterial = CreateMaterialTessellationCounterPart(material);
        LantavoMaterialLibElement correspondenceMaterialLibElement = new LantavoMaterialLibElement(-1, correspondenceMaterial, correspondenceMaterial.name, IsTessellationMaterial(correspondenceMaterial), materialLibElement.GetElementID(), "", new List<int>());
        AddLibElement(correspondenceMaterialLibElement);
        materialLibElement.SetTessellationCorrespondanceMaterialID(correspondenceMaterialLibElement.GetElementID());
        return correspondenceMaterial;
    }
    public LantavoMaterialLibElement CreateMaterialLibElement(Material material)
    {
        //Creates an Element for the material
        LantavoMaterialLibElement newLantavoMaterialLibElement = new LantavoMaterialLibElement( -1, material, material.name, IsTessellationMaterial(material), -1,"",new List<int>());
        AddLibElement(newLantavoMaterialLibElement);
        MakeSureMaterialNameFitsStandard(newLantavoMaterialLibElement);
        return newLantavoMaterialLibElement;
    }
    public void CreateBothMaterialLibElementsTessellationCounterParts(Material material1, Material material2)
    {
        //Creates tessellation counter-part MaterialLibElements
        LantavoMaterialLibElement materialLibElement = new LantavoMaterialLibElement(-1, material1, material1.name, IsTessellationMaterial(material1), -1, "", new List<int>());
        AddLibElement(materialLibElement);
        MakeSureMaterialNameFitsStandard(materialLibElement);
        LantavoMaterialLibElement materialLibElement2 = new LantavoMaterialLibElement(-1, material2, material2.name, IsTessellationMaterial(material2), materialLibElement.GetElementID(), "", new List<int>());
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
    }
    public (LantavoMaterialLibElement, LantavoMaterialLibElement) CreateMaterialLibElementsFromTextures(string materialName, Texture2D[] textures)
    {
        string standardMaterialName = materialName + "_Standard";
        string tessellatedMaterialName = materialName + "_Tessellated";
        LantavoMaterialLibElement standardMaterialLibElement = GetMaterialLibElementByName(standardMaterialName);
        LantavoMaterialLibElement tessellatedMaterialLibElement = GetMaterialLibElementByName(tessellatedMaterialName);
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
