/*
 * Serializable settings for tile-grid filling. The base tile size and size factors are used when
 * dividing a surface. A joint param ID and normal offset are used by the brick step. The param
 * also holds a list of candidate bricks. Its helpers can expand that list with rotated clones and
 * report the largest brick extent in tiles.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpTileSurfaceFillingParam : ScpSurfaceFillingParam
{
    [SerializeField] private Vector2 tileBaseSize = new Vector2(0.1f, 0.1f);
    [SerializeField] private float tileMaxSizeFactor = 1.1f;
    [SerializeField] private float tileMinSizeFactor = 0.3f;
    /// <summary>
    /// ScpTileSurfaceFiller looks this ID up in the surface filling param library. If the ID is not
    /// found, the joint offset is not applied.
    /// </summary>
    [SerializeField] private int jointFillingParamID = 9;
    [SerializeField] private float jointFillingParamOffset = 0.05f;
    [SerializeField] private List<SurfaceFillingBrick> possibleBricks = new List<SurfaceFillingBrick>();

    public ScpTileSurfaceFillingParam()
    {
    }

    /// <summary>
    /// Stores the list reference as given. jointFillingParamOffset keeps its 0.05 default, since
    /// this constructor has no parameter for it and there is no setter.
    /// </summary>
    public ScpTileSurfaceFillingParam(string name, Vector2 tileBaseSize, float tileMaxSizeFactor, float tileMinSizeFactor, List<SurfaceFillingBrick> possibleBricks, int jointFillingParamID) : base(name)
    {
        this.tileBaseSize = tileBaseSize;
        this.tileMaxSizeFactor = tileMaxSizeFactor;
        this.tileMinSizeFactor = tileMinSizeFactor;
        this.possibleBricks = possibleBricks;
        this.jointFillingParamID = jointFillingParamID;
    }
    
    public Vector2 GetTileBaseSize()
    {
        return tileBaseSize;
    }
    
    public void SetTileBaseSize(Vector2 newTileBaseSize)
    {
        tileBaseSize = newTileBaseSize;
    }
    
    public float GetTileMaxSizeFactor()
    {
        return tileMaxSizeFactor;
    }
    
    public void SetTileMaxSizeFactor(float newTileMaxSizeFactor)
    {
        tileMaxSizeFactor = newTileMaxSizeFactor;
    }
    
    public float GetTileMinSizeFactor()
    {
        return tileMinSizeFactor;
    }
    
    public void SetTileMinSizeFactor(float newTileMinSizeFactor)
    {
        tileMinSizeFactor = newTileMinSizeFactor;
    }
    
    public int GetJointFillingParamID()
    {
        return jointFillingParamID;
    }
    
    public void SetJointFillingParamID(int newJointFillingParamID)
    {
        jointFillingParamID = newJointFillingParamID;
    }

    public float GetJointFillingParamOffset()
    {
        return jointFillingParamOffset;
    }
    
    /// <summary>
    /// Returns the stored list itself, so adding or removing through it changes this param.
    /// </summary>
    public List<SurfaceFillingBrick> GetPossibleBricks()
    {
        return possibleBricks;
    }
    
    /// <summary>
    /// Each original brick comes first, followed directly by its rotated clone when GetCanBeRotated
    /// is true. For example, two bricks where only the second can rotate yield three entries.
    /// </summary>
    public List<SurfaceFillingBrick> GetAllPossibleBricks()
    {
        List<SurfaceFillingBrick> allPossibleBricks = new List<SurfaceFillingBrick>();

        foreach (SurfaceFillingBrick brick in possibleBricks)
        {
            allPossibleBricks.Add(brick);
            if (brick.GetCanBeRotated())
            {
                SurfaceFillingBrick rotatedBrick = brick.Clone();
                rotatedBrick.Rotate();
                allPossibleBricks.Add(rotatedBrick);
            }
        }

        return allPossibleBricks;
    }
    
    /// <summary>
    /// Holds only the rotated clones, in the same order as their originals. The list is empty if no
    /// brick can rotate.
    /// </summary>
    public List<SurfaceFillingBrick> GetRotatedPossibleBricks()
    {
        List<SurfaceFillingBrick> rotatedPossibleBricks = new List<SurfaceFillingBrick>();

        foreach (SurfaceFillingBrick brick in possibleBricks)
        {
            if (brick.GetCanBeRotated())
            {
                SurfaceFillingBrick rotatedBrick = brick.Clone();
                rotatedBrick.Rotate();
                rotatedPossibleBricks.Add(rotatedBrick);
            }
        }

        return rotatedPossibleBricks;
    }

    /// <summary>
    /// Takes the maximum of each axis separately, so the result can mix two bricks: maxima of (3,1)
    /// and (1,2) give (3,2). An empty list gives (0,0).
    /// </summary>
    public Vector2 GetMaxBrickSize()
    {
        Vector2 maxSize = Vector2.zero;

        foreach (SurfaceFillingBrick brick in possibleBricks)
        {
            if(brick.GetMaxSizeInTiles().x > maxSize.x)
                maxSize.x = brick.GetMaxSizeInTiles().x;
            if(brick.GetMaxSizeInTiles().y > maxSize.y)
                maxSize.y = brick.GetMaxSizeInTiles().y;
        }

        return maxSize;
    }
    
    public void AddPossibleBrick(SurfaceFillingBrick newBrick)
    {
        possibleBricks.Add(newBrick);
    }
    
    public void RemovePossibleBrick(SurfaceFillingBrick brickToRemove)
    {
        possibleBricks.Remove(brickToRemove);
    }
}
