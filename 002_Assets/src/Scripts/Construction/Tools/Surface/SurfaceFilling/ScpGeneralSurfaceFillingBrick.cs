using System;
using UnityEngine;

/**
 * <summary>Defines a brick element.</summary>
 */
[Serializable]
public class ScpGeneralSurfaceFillingBrick
{
    /**
     * <summary>Whether to allow mirroring the texture horizontally</summary>
     */
    [SerializeField]
    protected bool allowMirrorX;
    /**
     * <summary>Whether to allow mirroring the texture vertically</summary>
     */
    [SerializeField]
    protected bool allowMirrorY;
    
    /**
     * <summary>Whether to allow mirroring the texture horizontally</summary>
     */
    public bool GetAllowMirrorX() { return allowMirrorX; }
    /**
     * <summary>Sets whether to allow mirroring the texture horizontally</summary>
     */
    public void SetAllowMirrorX(bool newAllowMirrorX) { allowMirrorX = newAllowMirrorX; }

    /**
     * <summary>Gets a random value for mirroring the texture horizontally</summary>
     */
    public bool GetRandomMirrorX()
    {
        // With mirroring disallowed the result is always false, and no random value is drawn.
        if(!allowMirrorX)
        {
            return false;
        }
        // The integer Random.Range excludes 2, so this is a 50/50 pick between 0 and 1.
        return UnityEngine.Random.Range(0, 2) == 0;
    }
    
    /**
     * <summary>Whether to allow mirroring the texture vertically</summary>
     */
    public bool GetAllowMirrorY() { return allowMirrorY; }
    /**
     * <summary>Sets whether to allow mirroring the texture vertically</summary>
     */
    public void SetAllowMirrorY(bool newAllowMirrorY) { allowMirrorY = newAllowMirrorY; }
    /**
     * <summary>Gets a random value for mirroring the texture vertically</summary>
     */
    public bool GetRandomMirrorY()
    {
        // With mirroring disallowed the result is always false, and no random value is drawn.
        if(!allowMirrorY)
        {
            return false;
        }
        // The integer Random.Range excludes 2, so this is a 50/50 pick between 0 and 1.
        return UnityEngine.Random.Range(0, 2) == 0;
    }

    /**
     * <summary>Default constructor of the class.</summary>
     */
    public ScpGeneralSurfaceFillingBrick()
    {
        // By default a brick is never mirrored on either axis.
        allowMirrorX = false;
        allowMirrorY = false;
    }

    /**
     * <summary>Custom constructor of the class.</summary>
     * <param name="allowMirrorX">Whether to allow mirroring the texture horizontally</param>
     * <param name="allowMirrorY">Whether to allow mirroring the texture vertically</param>
     */
    public ScpGeneralSurfaceFillingBrick(bool allowMirrorX, bool allowMirrorY)
    {
        this.allowMirrorX = allowMirrorX;
        this.allowMirrorY = allowMirrorY;
    }
}
