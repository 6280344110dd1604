/*
 * Describes one candidate brick for row filling: a texture item ID, a brick length range and a
 * probability value. The mirror permissions are handed to ScpGeneralSurfaceFillingBrick. The
 * parameterless constructor repeats the field defaults: ID -1, lengths 0.3 to 0.8 and probability
 * 10.
 */
using UnityEngine;

[System.Serializable]
public class ScpRowSurfaceFillingBrick : ScpGeneralSurfaceFillingBrick
{
    [SerializeField] private int textureItemID = -1;
    [SerializeField] private float minBrickLength = 0.3f;
    [SerializeField] private float maxBrickLength = 0.8f;
    [SerializeField] private float probability = 10f;

    public ScpRowSurfaceFillingBrick()
    {
        textureItemID = -1;
        minBrickLength = 0.3f;
        maxBrickLength = 0.8f;
        probability = 10f;
    }
    
    /// <summary>
    /// allowMirrorX and allowMirrorY go only to the base constructor. No check keeps minBrickLength
    /// at or below maxBrickLength.
    /// </summary>
    public ScpRowSurfaceFillingBrick(int textureItemID, float minBrickLength, float maxBrickLength, bool allowMirrorX, bool allowMirrorY, float probability) 
        : base(allowMirrorX, allowMirrorY)
    {
        this.textureItemID = textureItemID;
        this.minBrickLength = minBrickLength;
        this.maxBrickLength = maxBrickLength;
        this.probability = probability;
    }
    
    public int GetTextureItemID()
    {
        return textureItemID;
    }
    
    public void SetTextureItemID(int newTextureItemID)
    {
        textureItemID = newTextureItemID;
    }

    public float GetMinBrickLength()
    {
        return minBrickLength;
    }
    
    public void SetMinBrickLength(float newMinBrickLength)
    {
        minBrickLength = newMinBrickLength;
    }
    
    public float GetMaxBrickLength()
    {
        return maxBrickLength;
    }
    
    public void SetMaxBrickLength(float newMaxBrickLength)
    {
        maxBrickLength = newMaxBrickLength;
    }
    
    public float GetProbability()
    {
        return probability;
    }
       
    public void SetProbability(float newProbability)
    {
        probability = newProbability;
    }
}
