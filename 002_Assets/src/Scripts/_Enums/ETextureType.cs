/// <summary>
/// Five texture map slots of a material, with the main texture first.
/// </summary>
public enum ETextureType 
{
    EMainTexture,
    ENormalMap,
    EMetallicGlossMap,
    EOcclusionMap,
    EHeightMap
}
