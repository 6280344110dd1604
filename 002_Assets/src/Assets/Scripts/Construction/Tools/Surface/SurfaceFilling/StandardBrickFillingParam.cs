/*
 * Brick param that adds brickSubdivisionCount to the tile settings. ScpStandardBrickFiller uses
 * this count as the length in tiles of a full brick. It is also the upper end of the 1..N cycle
 * for the first brick of each row.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

[System.Serializable]
public class StandardBrickFillingParam : ScpTileSurfaceFillingParam
{
    /// <summary>
    /// With the default of 2, each row's first brick alternates between 1 and 2 tiles from row to
    /// row.
    /// </summary>
    [SerializeField] private int brickSubdivisionCount = 2;

    public override ESurfaceFillingType GetSurfaceFillingType()
    {
        return ESurfaceFillingType.STANDARD_BRICK;
    }

    public StandardBrickFillingParam()
    {
    }

    public StandardBrickFillingParam(string name, Vector2 tileBaseSize, float tileMaxSizeFactor, float tileMinSizeFactor, List<SurfaceFillingBrick> possibleBricks, int jointFillingParamID, int brickSubdivisionCount) : base(name, tileBaseSize, tileMaxSizeFactor, tileMinSizeFactor, possibleBricks, jointFillingParamID)
    {
        this.brickSubdivisionCount = brickSubdivisionCount;
    }
    
    public int GetBrickSubdivisionCount()
    {
       return brickSubdivisionCount;
    }

    public void SetBrickSubdivisionCount(int newBrickSubdivisionCount)
    {
        brickSubdivisionCount = newBrickSubdivisionCount;
    }
}
