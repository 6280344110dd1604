/*
 * Scans the to-import folder under Resources for PNG files whose names carry the main-texture
 * suffix, lists them in a label, and shows the import window only when at least one is found.
 * Clicking the button imports each listed texture under the category typed in the text field. The
 * main, normal and height PNGs are moved with their .meta files into a per-category folder, and
 * the height map is shifted so its lowest red value becomes zero. A material, a texture item and a
 * surface filling param are then created or updated in the libraries. The three libraries are
 * saved once after every texture is processed, and the UI is refreshed so the list reflects the
 * files that were moved. The element fields are set in FindUIReferences, and binding, unbinding
 * and refreshing all dereference them, so they rely on it having run first.
 */
using System.Collections.Generic;
using UnityEngine;  
using UnityEngine.UIElements;

public class ScpFullTextureImporter : ScpUIDisplayer
{
    #region Visual Elements

    private VisualElement _rootElement;
    private VisualElement _textureImportationWindow;
    private Button _importTexturesButton;
    private Label _importTexturesLabel;
    private TextField _textureCategoryTextField;

    #endregion

    #region Constants

    // Resources folder path
    private const string RESOURCES_PATH = "Assets/Resources/";

    // This folder is where the texture has to be directly imported
    private const string TEXTURES_TO_IMPORT_PATH = "MegaTextures/ToImport";
    // This folder is where the imported textures will be saved (after being renamed and individually treated)
    private const string TEXTURE_IMPORTED_PATH = "MegaTextures/Imported";

    // Create a constant set of suffix for the texture names used in the import pipeline
    private const string MAIN_TEXTURE_SUFFIX = "_complete";
    private const string NORMAL_TEXTURE_SUFFIX = "_normal";
    private const string HEIGHT_TEXTURE_SUFFIX = "_height";

    private const string ROOT_ELEMENT_NAME = "FullTextureImporter";
    private const string TEXTURE_IMPORTATION_WINDOW_NAME = "TextureImportation_Window";
    private const string IMPORT_TEXTURES_BUTTON_NAME = "ImportTextures_Button";
    private const string IMPORT_TEXTURES_LABEL_NAME = "ImportTextures_Label";
    private const string TEXTURE_CATEGORY_TEXT_FIELD_NAME = "TextureCategory_TextField";

    #endregion

    #region Display Methods

    /// <summary>
    /// Only the root is returned, so hiding it also hides the import window, the button, the label
    /// and the text field nested under it.
    /// </summary>
    public override VisualElement[] GetVisualElementsToHide() => new VisualElement[] { _rootElement };

    #endregion

    public void OnValidate() { SetDisplayerType(EUIDisplayerType.FULL_TEXTURE_IMPORTER); }

    public override void Initialize()
    {
        base.Initialize();
    }

    #region FindUIReferences

    public override void FindUIReferences()
    {
        base.FindUIReferences();
        // Elements are found by name, and Q returns null when nothing matches. A renamed element
        // in the layout therefore leaves its field null, and later binding or refreshing fails on
        // it.
        _rootElement = uiDocument.rootVisualElement.Q<VisualElement>(ROOT_ELEMENT_NAME);
        _textureImportationWindow = _rootElement.Q<VisualElement>(TEXTURE_IMPORTATION_WINDOW_NAME);
        _importTexturesButton = _rootElement.Q<Button>(IMPORT_TEXTURES_BUTTON_NAME);
        _importTexturesLabel = _rootElement.Q<Label>(IMPORT_TEXTURES_LABEL_NAME);
        _textureCategoryTextField = _rootElement.Q<TextField>(TEXTURE_CATEGORY_TEXT_FIELD_NAME);
    }

    #endregion

    #region Bind

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // The same method is added here and removed in UnbindInteractions, so the two calls must
        // stay paired or a click would run the import more than once.
        _importTexturesButton.clicked += this.ImportTextureButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        _importTexturesButton.clicked -= this.ImportTextureButtonClicked;
    }

    #endregion

    public override void RefreshUI()
    {
        base.RefreshUI();
        RefreshTexturesToImport();
    }

    #region Textures Import

    private void RefreshTexturesToImport()
    {
        List<string> texturesToImport = GetTexturesToImport();
        // Flex shows the window and None removes it from layout entirely, so an empty folder
        // leaves no blank space.
        _textureImportationWindow.style.display = texturesToImport.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        // Example: with "rock_complete.png" and "sand_complete.png" found, the label reads
        // "Textures to import: 2", a blank line, then one file name per line.
        string textureToImportInfo = "Textures to import: " + texturesToImport.Count + "\n";
        foreach(string textureToImport in texturesToImport)
        {
            textureToImportInfo += "\n" + textureToImport;
        }
        _importTexturesLabel.text = textureToImportInfo;
    }

    private void ImportTextureButtonClicked()
    {
        ImportTextures();
    }

    private List<string> GetTexturesToImport()
    {
        // Get all files in the import folder
        string[] files = System.IO.Directory.GetFiles(RESOURCES_PATH + TEXTURES_TO_IMPORT_PATH, "*.png", System.IO.SearchOption.TopDirectoryOnly);

        // Get all texture names by ignoring the suffix
        List<string> texturesToImport = new List<string>();
        foreach(string file in files)
        {
            // The test runs on the full path, not just the file name. Example: "rock_complete.png"
            // is kept, while "rock_normal.png" and "rock_height.png" are dropped, so each texture
            // set is listed once by its main file.
            if(!file.Contains(NORMAL_TEXTURE_SUFFIX) && !file.Contains(HEIGHT_TEXTURE_SUFFIX) && file.Contains(MAIN_TEXTURE_SUFFIX))
                texturesToImport.Add(System.IO.Path.GetFileName(file));
        }
        return texturesToImport;
    }

    private void ImportTextures()
    {
        // Only an exactly empty string falls back to "Default"; a field holding only spaces is
        // used as typed.
        string textureCategory = _textureCategoryTextField.text; if(textureCategory == "") textureCategory = "Default";

        List<string> texturesToImport = GetTexturesToImport();
        // The list is rescanned at click time rather than reusing the label contents, so files
        // added after the last refresh are included too.
        foreach(string textureNameWithExtension in texturesToImport)
        {
            ImportTexture(textureNameWithExtension, textureCategory);
        }

        #region Save Libs

        // Saving happens once after the loop. The null-conditional calls skip any library that the
        // manager returns as null.
        ScpLibManager.GetLibOfType<ScpMaterialLib>()?.SaveLib();
        ScpLibManager.GetTextureLib()?.SaveTextureLib();
        ScpLibManager.GetLibOfType<ScpSurfaceFillingParamLib>()?.SaveLib();

        #endregion

        #region Refresh UI

        // The rescan no longer finds the moved files, so the window hides once everything is
        // imported.
        RefreshUI();

        #endregion
    }

    #region ImportTexture
    
    private void ImportTexture(string textureFileNameWithExtension, string textureCategory)
    {
        string textureFileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(textureFileNameWithExtension);
 
        // Example: "rock_complete.png" becomes "rock_complete" and then "rock". This base name is
        // used to rebuild all three file names and as the name key in every library. Replace
        // removes every occurrence of the suffix.
        if(textureFileNameWithoutExtension.Contains(MAIN_TEXTURE_SUFFIX))
            textureFileNameWithoutExtension = textureFileNameWithoutExtension.Replace(MAIN_TEXTURE_SUFFIX, "");

        // The order matters. The files must sit in the imported folder before they can be loaded,
        // the material must exist before the texture item refers to it, and the item's ID is
        // needed by the filling param.
        MoveTextureFilesToImportedLocation(textureFileNameWithoutExtension, textureCategory);
        Material material = CreateMaterialsFromTextureName(textureFileNameWithoutExtension, textureCategory);
        int textureItemID = CreateTextureItem(textureFileNameWithoutExtension, material);
        CreateFillingParam(textureFileNameWithoutExtension, textureItemID, material);
    }
    #endregion
    #region MoveTextureFiles

    private void MoveTextureFilesToImportedLocation(string fileNameWithoutExtension, string textureCategory)
    {
        // Example: category "Stone" gives "Assets/Resources/MegaTextures/Imported/Stone".
        string textureImportedPath = RESOURCES_PATH + TEXTURE_IMPORTED_PATH + "/" + textureCategory;
        if(!System.IO.Directory.Exists(textureImportedPath))
            System.IO.Directory.CreateDirectory(textureImportedPath);

        // Each of the three files must exist. File.Move throws for a missing source, which stops
        // the import at that move after the earlier moves have already happened.
        MoveFileFromTo(fileNameWithoutExtension, MAIN_TEXTURE_SUFFIX, ".png", textureCategory);
        MoveFileFromTo(fileNameWithoutExtension, NORMAL_TEXTURE_SUFFIX, ".png", textureCategory);
        MoveFileFromTo(fileNameWithoutExtension, HEIGHT_TEXTURE_SUFFIX, ".png", textureCategory);
    }

    private void MoveFileFromTo(string fileNameWithoutExtension, string fileSuffix, string fileExtension, string textureCategory)
    {
        string absoluteImportFilePath = GetToImportTexturePath(fileNameWithoutExtension, fileSuffix, fileExtension);
        string absoluteExportFilePath = GetImportedTexturePath(fileNameWithoutExtension, fileSuffix, fileExtension, textureCategory);
        
        // File.Move throws when the destination already exists, so deleting it first lets a
        // re-import overwrite the previous files.
        if(System.IO.File.Exists(absoluteExportFilePath))
            System.IO.File.Delete(absoluteExportFilePath);

        System.IO.File.Move(absoluteImportFilePath, absoluteExportFilePath);

        // Moving the .meta alongside the PNG keeps Unity's asset GUID and import settings with the
        // file. File.Move throws if the .meta is absent.
        string initialMetaFilePath = absoluteImportFilePath + ".meta";
        string finalMetaFilePath = absoluteExportFilePath + ".meta";

        if(System.IO.File.Exists(finalMetaFilePath))
            System.IO.File.Delete(finalMetaFilePath);

        System.IO.File.Move(initialMetaFilePath, finalMetaFilePath);

        MakeTextureReadable(absoluteExportFilePath);

        // Only the file with the normal suffix gets the normal-map option.
        if(fileSuffix == NORMAL_TEXTURE_SUFFIX)
            MakeTextureNormalMap(absoluteExportFilePath);
    }
    #region FilePaths

    private string GetToImportTexturePath(string fileNameWithoutExtension, string fileSuffix, string fileExtension, bool fromProjectRoot = true)
    {
        // With true, the result is a file-system path under Assets/Resources. With false, it is
        // relative to the Resources folder, as Resources.Load expects. Example: name "rock",
        // suffix "_height", extension "" and false give "MegaTextures/ToImport/rock_height".
        string finalPath = fromProjectRoot ? RESOURCES_PATH : "";
        finalPath += TEXTURES_TO_IMPORT_PATH + "/" + fileNameWithoutExtension + fileSuffix + fileExtension;
        return finalPath;
    }

    private string GetImportedTexturePath(string fileNameWithoutExtension, string fileSuffix, string fileExtension, string textureCategory, bool fromProjectRoot = true)
    {
        string finalPath = fromProjectRoot ? RESOURCES_PATH : "";
        finalPath += TEXTURE_IMPORTED_PATH + "/" + textureCategory + "/" + fileNameWithoutExtension + fileSuffix + fileExtension;
        return finalPath;
    }
    #endregion

    #region Import Options

    private void MakeTextureReadable(string AbsoluteFilePath)
    {
    }

    private void MakeTextureNormalMap(string AbsoluteFilePath)
    {
    }
    #endregion
    #endregion

    #region CreateLibraryElements

    #region MaterialLib

    private Material CreateMaterialsFromTextureName(string textureFileNameWithoutExtension, string textureCategory)
    {
        // Recalibration rewrites the height PNG on disk before the three textures are loaded for
        // the material.
        RecalibrateTextureHeightMap(textureFileNameWithoutExtension, textureCategory);

        Texture2D mainTexture = LoadTexture(textureFileNameWithoutExtension, MAIN_TEXTURE_SUFFIX, textureCategory);
        Texture2D normalTexture = LoadTexture(textureFileNameWithoutExtension, NORMAL_TEXTURE_SUFFIX, textureCategory);
        Texture2D heightTexture = LoadTexture(textureFileNameWithoutExtension, HEIGHT_TEXTURE_SUFFIX, textureCategory);


        // The array is positional and the height texture fills two slots, so the material library
        // receives four entries in this order.
        Texture2D[] allMaterialTextures = { mainTexture, normalTexture, heightTexture, heightTexture };

        // The material comes from the second tuple item. If that item is null, the method returns
        // null.
        return ScpLibManager.GetLibOfType<ScpMaterialLib>().CreateMaterialLibElementsFromTextures(textureFileNameWithoutExtension, allMaterialTextures).Item2?.GetMaterial();
    }

    private Texture2D LoadTexture(string textureFileNameWithoutExtension, string fileSuffix, string textureCategory)
    {
        // Resources.Load takes a path without an extension, which is why an empty extension and
        // false are passed. It returns null when no asset exists at that path.
        return Resources.Load<Texture2D>(GetImportedTexturePath(textureFileNameWithoutExtension, fileSuffix, "", textureCategory, false));
    }

    private void RecalibrateTextureHeightMap(string textureFileNameWithoutExtension, string textureCategory)
    {
        Texture2D heightMap = LoadTexture(textureFileNameWithoutExtension, HEIGHT_TEXTURE_SUFFIX, textureCategory);
        float minHeightValue = GetTextureMinHeightValue(heightMap);
        // When the minimum is already within epsilon of zero, the file is left untouched.
        if(minHeightValue.AlmostEqual(0.0f, UnityExtensions.DEFAULT_EPSILON)) return;
        // Example: a minimum red of 0.2 gives an offset of -0.2, so a pixel at 0.5 becomes 0.3 in
        // all three colour channels.
        float recalibrationOffset = -minHeightValue;
        Texture2D finalHeightMap = OffsetAllPixels(heightMap, recalibrationOffset);
        System.IO.File.WriteAllBytes(GetImportedTexturePath(textureFileNameWithoutExtension, HEIGHT_TEXTURE_SUFFIX, ".png", textureCategory), finalHeightMap.EncodeToPNG());
    }

    private float GetTextureMinHeightValue(Texture2D heightMap)
    {
        // Only the red channel is inspected. A texture with zero width or height returns
        // float.MaxValue.
        float minHeightValue = float.MaxValue;
        for(int i=0; i<heightMap.width; i++) for(int j=0; j<heightMap.height; j++)
        {
            Color pixel = heightMap.GetPixel(i, j);
            if(pixel.r < minHeightValue) minHeightValue = pixel.r;
        }
        return minHeightValue;
    }

    private Texture2D OffsetAllPixels(Texture2D texture, float offset)
    {
        // The copy is RGBA32 without mipmaps. Alpha is copied unchanged from the source pixels.
        Texture2D newTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        Color[] pixels = texture.GetPixels();
        for(int i=0; i<texture.width; i++) for(int j=0; j<texture.height; j++)
        {
            Color pixel = texture.GetPixel(i, j);
            pixel.r += offset;
            pixel.g += offset;
            pixel.b += offset;
            // GetPixels is row-major starting at the bottom row, so pixel (x=i, y=j) sits at index
            // i + j * width.
            pixels[i + j * texture.width] = pixel;
        }
        newTexture.SetPixels(pixels);
        newTexture.Apply();
        return newTexture;
    }

    #endregion

    #region TextureItemLib

    private int CreateTextureItem(string textureFileNameWithoutExtension, Material tessellatedMaterial)
    {
        ScpTextureLib textureLib = ScpLibManager.GetTextureLib();
        // Lookup is by the base name. An existing item keeps its ID and only its material
        // reference is replaced.
        ScpTextureItem textureItem = textureLib.GetTextureItemByName(textureFileNameWithoutExtension);
        
        if(textureItem != null)
        {
            // If the texture item already exists, we change the tessellated material related to it
            textureItem.SetMaterialRef(tessellatedMaterial);
            return textureItem.GetID();
        }

        // Example: a highest existing ID of 41 gives the new item ID 42. The four UVs are the
        // corners of the unit square.
        textureItem = new ScpTextureItem(textureFileNameWithoutExtension, textureLib.GetMaxID() + 1, new Vector2[] {
            new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) }, tessellatedMaterial);
        
        textureLib.AddTextureItem(textureItem);
        return textureItem.GetID();
    }

    #endregion

    #region SurfaceFillingParamLib

    private void CreateFillingParam(string textureFileNameWithoutExtension, int textureItemID, Material tessellatedMaterial)
    {
        int materialID = ScpLibManager.GetLibOfType<ScpMaterialLib>().GetMaterialLibElementFromMaterial(tessellatedMaterial).GetElementID();
        ScpSurfaceFillingParamLib fillingLib = ScpLibManager.GetLibOfType<ScpSurfaceFillingParamLib>();
        // A result of -1 means no filling param carries this name.
        int fillingParamID = fillingLib.GetSurfaceFillingParamIDByName(textureFileNameWithoutExtension);
        if(fillingParamID != -1)
        {
            // If a filling param already exists with this name, we change the material and texture related to it
            ScpUnifiedSurfaceFillingParam existingFillingParam = fillingLib.GetSurfaceFillingParamByID(fillingParamID) as ScpUnifiedSurfaceFillingParam;
            existingFillingParam?.SetMaterialID(materialID);
            existingFillingParam?.SetTextureID(textureItemID);
            return;
        }
        // The constructor takes the texture item ID, and the material ID is set afterwards, before
        // the param is added to the library.
        ScpUnifiedSurfaceFillingParam newFillingParam = new ScpUnifiedSurfaceFillingParam(textureFileNameWithoutExtension, textureItemID);
        newFillingParam.SetMaterialID(materialID);
        fillingLib.AddSurfaceFillingParam(newFillingParam);
    }

    #endregion

    #endregion

    #endregion
}
