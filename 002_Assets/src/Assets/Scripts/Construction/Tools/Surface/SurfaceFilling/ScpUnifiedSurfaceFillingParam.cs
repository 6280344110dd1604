/*
 * Filling param of type UNIFIED that carries one texture ID. It fills the origin surface as is,
 * instead of the rectangular outer surface that the base class returns.
 */
using UnityEngine;

[System.Serializable]
public class ScpUnifiedSurfaceFillingParam : ScpSurfaceFillingParam
{
    [SerializeField] private int textureID;
    
    public override ESurfaceFillingType GetSurfaceFillingType()
    {
        return ESurfaceFillingType.UNIFIED;
    }
    
    public override ScpSurface GetSurfaceToFillFromOriginSurface(ScpSurface surfaceFrom)
    {
        return surfaceFrom;
    }
    
    public int GetTextureID()
    {
        return textureID;
    }
    
    public void SetTextureID(int newTextureID)
    {
        textureID = newTextureID;
    }
    
    public ScpUnifiedSurfaceFillingParam()
    {
    }

    public ScpUnifiedSurfaceFillingParam(string name, int textureID) : base(name)
    {
        this.textureID = textureID;
    }
}
