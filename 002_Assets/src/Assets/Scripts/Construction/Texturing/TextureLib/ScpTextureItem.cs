using System;
using System.Collections.Generic;
using UnityEngine;
using ByteCobra.Logging;
using System.IO;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class ScpTextureItem
{
    [SerializeField] private string name;
    [SerializeField] private int id;
    [SerializeField] private string materialName;
    private Material materialRef;
    [SerializeField] private EFaceType faceType;
    [SerializeField] private int geometryDataID;
    public const string cachedTextureFolderFromResources = "MegaTextures/Imported/Cached/";

    private bool isTestTexture;

    [SerializeField] private Vector2[] textureCorners;

    public ScpTextureItem(string newName, int newID, Vector2[] corners, Material mat)
    {
        name = newName;
        id = newID;
        textureCorners = corners;
        materialRef = mat;
        materialName = mat.name;
    }

    public ScpTextureItem(string newName, int newID, string materialName, int geometryDataID = -1)
    {
        name = newName;
        id = newID;
        this.geometryDataID = geometryDataID;
        this.materialName = materialName;
        LoadMaterial();
        textureCorners = new Vector2[4];
        textureCorners[0] = new Vector2(0, 0);
        textureCorners[3] = new Vector2(0, 1);
        textureCorners[2] = new Vector2(1, 1);
        textureCorners[1] = new Vector2(1, 0);
    }

    public bool IsTestTexture()
    {
        return isTestTexture;
    }

    public void SetIsTestTexture(bool isTest)
    {
        isTestTexture = isTest;
    }

    public static string materialPath = "MegaTextures/Materials/";

    #region Texture basic Informations getters and setters
    public string GetName()
    {
        return name;
    }

    public void SetName(string newName)
    {
        name = newName;
    }

    public int GetID()
    {
        return id;
    }

    public void SetID(int newID)
    {
        id = newID;
    }

    public int GetGeometryDataID()
    {
        return geometryDataID;
    }

    public void SetGeometryDataID(int newGeometryDataID)
    {
        geometryDataID = newGeometryDataID;
    }
    #endregion

    #region Position informations and functions
    //*Texture position function

    //Getters and setters
    public Vector2[] GetTextureCorners()
    {
        return textureCorners;
    }

    public Vector2[] Get4TextureCorners()
    {
        if (textureCorners.Length != 4)
        {
            Log.Error("Texture corners length is not 4");
            return null;
        }
        return textureCorners;
    }
    public Vector2[] Get3TextureCorners()
    {
        if (textureCorners.Length != 3)
        {
            Log.Error("Texture corners length is not 3");
            return null;
        }
        return textureCorners;
    }

    //*Texture size functions
    public float GetSizeFactor(Vector2 dir)
    {
        return GetTextureRectSize()[dir.x != 0 ? 0 : 1] / GetTextureRectSize()[dir.x == 0 ? 0 : 1];
    }

    public void SetTextureCorners(Vector2[] corners)
    {
        textureCorners = corners;
        ReorderTextureCorners();
    }

    //Set texture corner position regarding direction (0-3)
    public void SetTextureCorner(int cornerIndex, Vector2 newPos)
    {
        textureCorners[cornerIndex] = newPos;
        ReorderTextureCorners();
    }

    public void ReorderTextureCorners()
    {
        if (faceType == EFaceType.ERectangle)
        {
            ReorderRectTextureCorners();
        }
        else if (faceType == EFaceType.ETriangle)
        {
            ReorderTriangleTextureCorners();
        }
        else if (faceType == EFaceType.EPolygon)
        {
            ReorderPolygonTextureCorners();
        }
    }

    public void ReorderTriangleTextureCorners()
    {
    }

    public void ReorderPolygonTextureCorners()
    {
    }

    public void ReorderRectTextureCorners()
    {
        List<Vector2> allCorners = new List<Vector2>(textureCorners);
        allCorners.Sort((Vector2 a, Vector2 b) => { return a.x.CompareTo(b.x); });
        if (allCorners[0].y > allCorners[1].y)
        {
            Vector2 tmp = allCorners[0];
            allCorners[0] = allCorners[1];
            allCorners[1] = tmp;
        }
        if (allCorners[2].y < allCorners[3].y)
        {
            Vector2 tmp = allCorners[2];
            allCorners[2] = allCorners[3];
            allCorners[3] = tmp;
        }
        textureCorners = allCorners.ToArray();
    }

    public EFaceType GetFaceType()
    {
        return faceType;
    }

    public void SetFaceType(EFaceType newFaceType)
    {
        if (newFaceType == faceType)
        {
            return;
        }
        faceType = newFaceType;

        if (faceType == EFaceType.ERectangle)
        {
            textureCorners = new Vector2[4];
            textureCorners[0] = new Vector2(0, 0);
            textureCorners[3] = new Vector2(0, 1);
            textureCorners[2] = new Vector2(1, 1);
            textureCorners[1] = new Vector2(1, 0);
        }
        else if (faceType == EFaceType.ETriangle)
        {
            textureCorners = new Vector2[3];
            textureCorners[0] = new Vector2(0, 0);
            textureCorners[1] = new Vector2(1, 0);
            textureCorners[2] = new Vector2(0, 1);
        }
        else if (faceType == EFaceType.EPolygon)
        {
            textureCorners = new Vector2[5];
            textureCorners[0] = new Vector2(0, 0);
            textureCorners[1] = new Vector2(1, 0);
            textureCorners[2] = new Vector2(1, 1);
            textureCorners[3] = new Vector2(0, 1);
            textureCorners[4] = new Vector2(0.5f, 0.5f);
        }
    }
    public Vector2 GetTextureRectSize()
    {
        return new Vector2(Mathf.Abs(textureCorners[2].x - textureCorners[0].x), Mathf.Abs(textureCorners[2].y - textureCorners[0].y));
    }
    //Returns the center of the Rect (works for almost all texture types (even not reordered))
    public Vector2 GetTextureRectCenter()
    {
        return (textureCorners[2] + textureCorners[0]) / 2;
    }
    #endregion

    #region Texture getters and setters
    public string GetMaterialName()
    {
        return materialName;
    }

    public void SetMaterialName(string newMaterialName)
    {
        materialName = newMaterialName;
    }

    public void LoadMaterial()
    {
        materialRef = Resources.Load<Material>(materialPath + materialName);
    }

    public Material GetMaterialRef()
    {
        if (materialRef == null)
            LoadMaterial();
        return materialRef;
    }

    public void SetMaterialRef(Material mat)
    {
        materialRef = mat;
    }

    //Usefull when one wants to retrieve the full base map or normal map or any other texture map
    public Texture2D GetFullTexture(ETextureType textureType)
    {
        string textureMapName = "";
        switch (textureType)
        {
            case ETextureType.EMainTexture:
                textureMapName = "_BaseMap";
                break;
            case ETextureType.ENormalMap:
                textureMapName = "_BumpMap";
                break;
            case ETextureType.EMetallicGlossMap:
                textureMapName = "_MetallicGlossMap";
                break;
            case ETextureType.EOcclusionMap:
                textureMapName = "_OcclusionMap";
                break;
            case ETextureType.EHeightMap:
                textureMapName = "_ParallaxMap";
                break;
            default:
                Log.Warning("ScpTextureItem:GetFullTexture: texture type not recognized");
                return null;
        }
        Material mat = GetMaterialRef();
        if (mat == null)
        {
            Log.Warning("ScpTextureItem:GetFullTexture: material not found");
            return null;
        }
        return mat.GetTexture(textureMapName) as Texture2D;
    }

    public string GetTextureName(ETextureType textureType)
    {
        return id.ToString() + "_" + textureType.ToString();
    }

    public string GetTextureFullPathFromResources(ETextureType textureType)
    {
        return cachedTextureFolderFromResources + GetTextureName(textureType);
    }

    public Texture2D TryLoadingTexture(ETextureType textureType)
    {
        Texture2D texture = Resources.Load<Texture2D>(GetTextureFullPathFromResources(textureType));
        if (texture == null)
        {
            Log.Warning("ScpTextureItem:TryLoadingTexture: texture not found");
            return null;
        }
        cachedTextures.Add(textureType, texture);
        return texture;
    }

    public Texture2D GetSubTexture(ETextureType textureType)
    {
        if (cachedTextures == null)
        {
            cachedTextures = new Dictionary<ETextureType, Texture2D>();
        }

        if (cachedTextures.ContainsKey(textureType))
        {
            return cachedTextures[textureType];
        }
        else
        {
            Texture2D loadedTexture = TryLoadingTexture(textureType);
            if (loadedTexture != null)
            {
                return loadedTexture;
            }
            else
            {
                return CreateAndSaveTexture(textureType);
            }
        }
    }

    public Texture2D CreateAndSaveTexture(ETextureType textureType)
    {
        Texture2D fullTexture = GetFullTexture(textureType);
        if (fullTexture == null)
        {
            Log.Warning("ScpTextureItem:GetSubTexture: full texture not found");
            return null;
        }
        Texture2D croppedTexture = Texturer.CropTexture(fullTexture, textureCorners);
        if (cachedTextures == null)
        {
            cachedTextures = new Dictionary<ETextureType, Texture2D>();
        }
        if (cachedTextures.ContainsKey(textureType))
        {
            cachedTextures[textureType] = croppedTexture;
        }
        else
        {
            cachedTextures.Add(textureType, croppedTexture);
        }

        string texturePath = GetTextureFullPathFromResources(textureType);
        string fullPath = "Assets/Resources/" + texturePath + ".png";
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
        File.WriteAllBytes(fullPath, croppedTexture.EncodeToPNG());

        return croppedTexture;
    }

    public Sprite GetPreviewSprite()
    {
        Texture2D texture = GetSubTexture(ETextureType.EMainTexture);
        if (texture == null)
        {
            Log.Warning("ScpTextureItem:GetPreviewSprite: texture not found");
            return null;
        }
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
    #endregion

    #region UV informations
    //Convert relative UV to absolute UV (should be between 0 and 1 for both parameters inputs)
    public Vector2 ConvertRelativeToAbsoluteUV(Vector2 relativeUV)
    {
        return new Vector2(textureCorners[0].x + relativeUV.x * (textureCorners[1].x - textureCorners[0].x), textureCorners[0].y + relativeUV.y * (textureCorners[2].y - textureCorners[0].y));
    }
    public Vector2 ConvertAbsoluteToRelativeUV(Vector2 absoluteUV)
    {
        return new Vector2((absoluteUV.x - textureCorners[0].x) / (textureCorners[1].x - textureCorners[0].x), (absoluteUV.y - textureCorners[0].y) / (textureCorners[2].y - textureCorners[0].y));
    }
    #endregion
    public Dictionary<ETextureType, Texture2D> cachedTextures = new Dictionary<ETextureType, Texture2D>();
}
