/// <summary>
/// Lists five asset library kinds, with NONE as the zero default value.
/// </summary>
public enum EAssetLibraryType 
{
    NONE,
    TEXTURE_ITEMS,
    MATERIAL_ELEMENTS,
    FILLING_PARAMS,
    MAIN_LIBRARY
}
